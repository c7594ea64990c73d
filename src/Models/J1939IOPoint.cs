/*
 * Represents one mapping between part of a J1939 message and a position in a gateway table, as a
 * view-model with validation. Setters go through Set, and data-annotation and custom checks
 * attached to the properties report range, address, update-rate, overlap and pair-count problems.
 * The overlap and overflow flags are only reset or copied here; nothing in this class computes
 * them. The table offset and its register text live in a Register object rather than in their own
 * fields. SaveToStructure and LoadFromStructure convert to and from the Config_J1939Point record,
 * mapping the enum to codes 0 to 3.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

using SelraNia.Mvvm;
using SelraNia.Resources;
using SelraNia.ViewModels;
using SelraNia.USB.Structures;

namespace SelraNia.Models
{
    [Serializable()]
    public class J1939IOPoint : UserInputVM
    {
        /// <summary>
        /// The enum values are not the device codes. Input (2) is saved as 0, Output (5) as 1,
        /// InputDM1 (3) as 2 and InputDM2 (4) as 3, and the reserved types have no code.
        /// </summary>
        public enum J1939IO_Type : int
        {
            InputReserved = 0,
            OutputReserved = 1,
            Input = 2,
            InputDM1 = 3,
            InputDM2 = 4,
            Output = 5
        }

        private const string _errorTableOffset = "{0} must be between {1} and {2}.";
        private const string _errorPGN = "{0} must be between {1} and {2}.";
        private const string _errorPGNOffset = "{0} must be between {1} and {2}.";
        private const string _errorPriority = "{0} is ranges from {1} to {2}. A lower number is a higher priority.";

        /// <summary>
        /// Placeholder for PGN, update rate, target address and priority on reserved points.
        /// </summary>
        public const int PgnSpnUnused = -1;

        private J1939IO_Type _ioType;
        private int _pgn;
        private int _pgnOffset;
        private int _bitLength;
        private int _updateRateMs;
        private int _targetAddress;
        private int _priority;
        private string _pgnLabel;
        private string _pgnAcronym;
        private string _spn;
        private string _spnName;
        private string _description;
        private bool _overlappedOrOutOfBounds;
        private string _statusText;
        private bool _pgnTargetAddressOverflow;
        private bool _warningStatus;

        /// <summary>
        /// NonSerialized keeps this out of binary serialization. XML serialization still reaches
        /// TableOffset through its public property.
        /// </summary>
        [NonSerialized]
        private Register _tableOffset = new Register();

        /// <summary>
        /// StatusText is computed while IoType still has its default value 0, which is
        /// InputReserved, so it reads "Reserved input" until it is set again. A target address of
        /// 0xFF is the one value above 253 that ValidateTargetAddress accepts.
        /// </summary>
        public J1939IOPoint()
        {
            this.StatusText = DefaultStatusText;
            this.Oooob = false;
            this.PgnOffset = 0;
            this.BitLength = 1;
            this.UpdateRateMs = 0;
            this.Priority = 6;
            this.TargetAddress = 0xFF;
            this.PgnTargetAddressOverflow = false;
        }

        public J1939IOPoint(J1939IOPoint source)
        {
            Copy(source);
        }

        /// <summary>
        /// As in the default constructor, StatusText is taken before LoadFromStructure sets the
        /// type, so it reflects InputReserved.
        /// </summary>
        public J1939IOPoint(Config_J1939Point source)
        {
            this.StatusText = DefaultStatusText;
            this.Oooob = false;
            this.PgnTargetAddressOverflow = false;

            LoadFromStructure(source);
        }

        public void Copy(J1939IOPoint source)
        {
            // IoType is copied first so that DefaultStatusText on the next line matches the
            // source's type. The source's StatusText and WarningStatus are not copied.
            this.IoType = source.IoType;
            this.StatusText = DefaultStatusText;
            this.TableOffset = source.TableOffset;
            this.Oooob = source.Oooob;
            this.BitLength = source.BitLength;
            // The register text is copied as it is rather than recomputed from the offset.
            this.RegisterBitOffset = source.RegisterBitOffset;
            this.Pgn = source.Pgn;
            this.PgnOffset = source.PgnOffset;
            this.UpdateRateMs = source.UpdateRateMs;
            this.TargetAddress = source.TargetAddress;
            this.Priority = source.Priority;
            this.PgnLabel = source.PgnLabel;
            this.PgnAcronym = source.PgnAcronym;
            this.Spn = source.Spn;
            this.SpnName = source.SpnName;
            this.Description = source.Description;
        }

        [XmlIgnore()]
        [DependsOn("IoType")]
        public bool IsOutput
        {
            get { return ((IoType == J1939IO_Type.Output) || (IoType == J1939IO_Type.OutputReserved)); }
        }

        [XmlIgnore()]
        [DependsOn("IoType")]
        public bool IsReserved
        {
            get { return ((IoType == J1939IO_Type.InputReserved) || (IoType == J1939IO_Type.OutputReserved)); }
        }

        [XmlIgnore()]
        [DependsOn("IoType")]
        public string DefaultStatusText
        {
            get
            {
                // Reserved points get their own text; every other type shows "Entry OK".
                string reservedStatus = "Entry OK";
                if (this.IoType == J1939IO_Type.InputReserved)
                    reservedStatus = "Reserved input";
                else if (this.IoType == J1939IO_Type.OutputReserved)
                    reservedStatus = "Reserved output";

                return reservedStatus;
            }
        }

        [XmlIgnore()]
        public string StatusText
        {
            get { return _statusText; }
            set { Set(ref _statusText, value); }
        }

        [XmlIgnore()]
        public Boolean WarningStatus
        {
            get { return _warningStatus; }
            set { Set(ref _warningStatus, value); }
        }

        /// <summary>
        /// Shares ValidateBitLength with BitLength, and the result is reported against both
        /// members.
        /// </summary>
        [XmlIgnore()]
        [CustomValidation(typeof(J1939IOPoint), "ValidateBitLength")]
        [ValidateOnPropertyChanged()]
        public Boolean Oooob
        {
            get { return _overlappedOrOutOfBounds; }
            set { Set(ref _overlappedOrOutOfBounds, value); }
        }

        [XmlIgnore()]
        [CustomValidation(typeof(J1939IOPoint), "ValidatePgnTargetAddressOverflow")]
        [ValidateOnPropertyChanged()]
        public Boolean PgnTargetAddressOverflow
        {
            get { return _pgnTargetAddressOverflow; }
            set { Set(ref _pgnTargetAddressOverflow, value); }
        }

        /// <summary>
        /// Properties saved and loaded to xml project file
        /// </summary>
        /// <remarks>
        /// Unique names are needed to differentiate variables for Serializable code generator. 
        /// Attribute names can be reused.
        /// </remarks>
        #region SerializableProperties

        [XmlAttribute("Type")]
        public J1939IO_Type IoType
        {
            get { return _ioType; }
            set { Set(ref _ioType, value); }
        }

        [XmlAttribute()]
        [Range(0, 0x3FFF, ErrorMessage = _errorTableOffset)]
        [ValidateOnPropertyChanged()]
        public int TableOffset
        {
            get { return _tableOffset.TableOffset; }
            set
            {
                int origVal = _tableOffset.TableOffset;
                // Set gets a local copy because the value lives in _tableOffset, so the delegate
                // is what actually stores the new value.
                Set(ref origVal, value, delegate (int oldVal, int newVal)
                {
                    _tableOffset.TableOffset = newVal;
                });
            }
        }

        [XmlIgnore()]
        public string RegisterBitOffset
        {
            get { return _tableOffset.RegisterBitOffset; }
            set
            {
                string origVal = _tableOffset.RegisterBitOffset;
                // Uses the same local-copy pattern as TableOffset, with the delegate storing the
                // text into the Register.
                Set(ref origVal, value, delegate (string oldVal, string newVal)
                {
                    _tableOffset.RegisterBitOffset = newVal;
                });
            }
        }

        [XmlAttribute()]
        [DependsOn("PgnTargetAddressOverflow")]
        [Range(Constants.J1939_PgnMin, Constants.J1939_PgnMax, ErrorMessage = _errorPGN)]
        [Required(ErrorMessage = "{0} required.")]
        [Display(Name = "PGN")]
        [ValidateOnPropertyChanged()]
        public int Pgn
        {
            get { return _pgn; }
            set { Set(ref _pgn, value); }
        }

        [XmlAttribute()]
        [Range(0, UInt16.MaxValue, ErrorMessage = _errorPGNOffset)]
        [ValidateOnPropertyChanged()]
        public int PgnOffset
        {
            get { return _pgnOffset; }
            set { Set(ref _pgnOffset, value); }
        }

        [XmlAttribute()]
        [DependsOn("Oooob")]
        [CustomValidation(typeof(J1939IOPoint), "ValidateBitLength")]
        [ValidateOnPropertyChanged()]
        public int BitLength
        {
            get { return _bitLength; }
            set { Set(ref _bitLength, value); }
        }

        [XmlAttribute()]
        [CustomValidation(typeof(J1939IOPoint), "ValidateUpdateRate")]
        [ValidateOnPropertyChanged()]
        public int UpdateRateMs
        {
            get { return _updateRateMs; }
            set { Set(ref _updateRateMs, value); }
        }

        [XmlAttribute()]
        [DependsOn("PgnTargetAddressOverflow")]
        [CustomValidation(typeof(J1939IOPoint), "ValidateTargetAddress")]
        [ValidateOnPropertyChanged()]
        public int TargetAddress
        {
            get { return _targetAddress; }
            set { Set(ref _targetAddress, value); }
        }

        [XmlAttribute()]
        [Range(0, 7, ErrorMessage = _errorPriority)]
        [ValidateOnPropertyChanged()]
        public int Priority
        {
            get { return _priority; }
            set { Set(ref _priority, value); }
        }

        public string PgnLabel
        {
            get { return _pgnLabel; }
            set { Set(ref _pgnLabel, value); }
        }

        public string PgnAcronym
        {
            get { return _pgnAcronym; }
            set { Set(ref _pgnAcronym, value); }
        }

        public string Spn
        {
            get { return _spn; }
            set { Set(ref _spn, value); }
        }

        public string SpnName
        {
            get { return _spnName; }
            set { Set(ref _spnName, value); }
        }

        public string Description
        {
            get { return _description; }
            set { Set(ref _description, value); }
        }

        #endregion SerializableProperties

        #region Validation Methods

        /// <summary>
        /// This validator has a side effect: it raises a BitLength below 1 to 1 through the setter
        /// while validating. The overlap message reuses StatusText.
        /// </summary>
        public static ValidationResult ValidateBitLength(object value, ValidationContext validationContext)
        {
            J1939IOPoint instance = validationContext.ObjectInstance as J1939IOPoint;

            // Ensure min bit length in case entry is missing or below minimum
            // Let other datatype range check assist with max bit length checking as this is also checked dynamically.
            if (instance.BitLength < 1)
                instance.BitLength = 1;

            // Determine if point overlaps or is out of bounds...
            if (instance.Oooob)
            {
                return new ValidationResult(string.Format("{0}", instance.StatusText), new[] { "BitLength", "Oooob" });
            }

            return null;
        }

        public static ValidationResult ValidateUpdateRate(object value, ValidationContext validationContext)
        {
            J1939IOPoint instance = validationContext.ObjectInstance as J1939IOPoint;
            int minimumUpdateRate = Constants.J1939_MinUpdateRate;
            int maximumUpdateRate = Constants.J1939_MaxUpdateRate;
            int noneUpdateRateMs = Constants.J1939_NoUpdates_UpdateRate;

            // The no-updates value passes even though it is outside the min to max range; any
            // other value must fall within that range.
            if (instance.UpdateRateMs != noneUpdateRateMs)
                if (instance.UpdateRateMs < minimumUpdateRate || instance.UpdateRateMs > maximumUpdateRate)
                    return new ValidationResult(string.Format("Update Rate must be {0} or between {1} and {2}.", noneUpdateRateMs, minimumUpdateRate, maximumUpdateRate), new[] { "UpdateRateMs" });

            return null;
        }

        public static ValidationResult ValidateTargetAddress(object value, ValidationContext validationContext)
        {
            J1939IOPoint instance = validationContext.ObjectInstance as J1939IOPoint;

            // Accepts 0 to 253 and 255. Example: 254 (0xFE) and any negative value are rejected.
            if (instance.TargetAddress < 0 || (instance.TargetAddress > 0xFD && instance.TargetAddress != 0xFF))
                return new ValidationResult("Target Address must be 255 or between 0 to 253.", new[] { "TargetAddress" });

            return null;
        }

        public static ValidationResult ValidatePgnTargetAddressOverflow(object value, ValidationContext validationContext)
        {
            J1939IOPoint instance = validationContext.ObjectInstance as J1939IOPoint;

            if (instance.PgnTargetAddressOverflow)
            {
                return new ValidationResult("Too many unique Pgn/Target Address pairs.", new[] { "PgnTargetAddressOverflow" });
            }

            return null;
        }

        #endregion Validation Methods

        /// <summary>
        /// Turns the offset into "register.bit" text. Example: TableOffset 37, RegisterSize 8 and
        /// BeginningRegister 100 give 37/8 = 4, so register 104, and 37%8 = 5, so the result is
        /// "104.5".
        /// </summary>
        internal void UpdateRegisterBitAddress(int BeginningRegister, int RegisterSize)
        {
            this.RegisterBitOffset = String.Format("{0}.{1}",
                this.TableOffset / RegisterSize + BeginningRegister,
                this.TableOffset % RegisterSize);
        }

        /// <summary>
        /// Treats each point as the inclusive range from TableOffset to TableOffset+BitLength-1.
        /// Two ranges overlap unless one ends before the other begins. Example: 0..31 and 32..39 do
        /// not overlap, while 0..31 and 31..38 do.
        /// </summary>
        public bool Overlaps(J1939IOPoint testPoint)
        {
            int endTableOffThis = this.TableOffset + this.BitLength - 1;
            int endTableOffTest = testPoint.TableOffset + testPoint.BitLength - 1;

            if (endTableOffThis < testPoint.TableOffset)
                return false;

            if (endTableOffTest < this.TableOffset)
                return false;

            return true;
        }

        /// <summary>
        /// Each Convert call throws OverflowException for a value outside the target type, such as
        /// the -1 placeholders on reserved points. J1939.SaveToStructure does not pass reserved
        /// points here.
        /// </summary>
        public void SaveToStructure(ref Config_J1939Point destination)
        {
            destination.Pgn = Convert.ToUInt32(this.Pgn);
            destination.TableOffset = Convert.ToUInt16(this.TableOffset);
            destination.MsgOffset = Convert.ToUInt16(this.PgnOffset);
            destination.BitLength = Convert.ToUInt16(this.BitLength);
            destination.UpdateRate = Convert.ToUInt16(this.UpdateRateMs);
            destination.TargetAddress = Convert.ToByte(this.TargetAddress);
            destination.Priority = Convert.ToByte(this.Priority);

            // Reserved types match no case and leave PointType as it was in destination.
            switch (this.IoType)
            {
                case J1939IOPoint.J1939IO_Type.Input:
                    destination.PointType = 0;
                    break;
                case J1939IOPoint.J1939IO_Type.Output:
                    destination.PointType = 1;
                    break;
                case J1939IOPoint.J1939IO_Type.InputDM1:
                    destination.PointType = 2;
                    break;
                case J1939IOPoint.J1939IO_Type.InputDM2:
                    destination.PointType = 3;
                    break;
            }
        }

        /// <summary>
        /// An unknown PointType leaves IoType unchanged. For a point built by the structure
        /// constructor, that means InputReserved.
        /// </summary>
        public void LoadFromStructure(Config_J1939Point source)
        {
            this.Pgn = Convert.ToInt32(source.Pgn);
            this.TableOffset = source.TableOffset;
            this.PgnOffset = source.MsgOffset;
            this.BitLength = source.BitLength;
            this.UpdateRateMs = source.UpdateRate;
            this.TargetAddress = source.TargetAddress;
            this.Priority = source.Priority;

            switch (source.PointType)
            {
                case 0:
                    this.IoType = J1939IOPoint.J1939IO_Type.Input;
                    break;
                case 1:
                    this.IoType = J1939IOPoint.J1939IO_Type.Output;
                    break;
                case 2:
                    this.IoType = J1939IOPoint.J1939IO_Type.InputDM1;
                    break;
                case 3:
                    this.IoType = J1939IOPoint.J1939IO_Type.InputDM2;
                    break;
            }
        }
    }
}
