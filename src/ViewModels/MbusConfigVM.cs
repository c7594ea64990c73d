/*
 * Wraps a Modbus model object for editing in the UI. Each property reads straight from the wrapped
 * model. When a value changes, the property writes it back to the model and marks the workspace as
 * having unsaved changes. Baud rate, parity and stop bits are shown as small selection indices and
 * mapped to and from the model's own constants in both directions. Range and Required attributes
 * declare the allowed limits. IsConfigurationValid checks the inherited IsValid result and logs
 * the inherited Error text when the check fails.
 */
using SelraNia.Interfaces;
using SelraNia.Models;
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace SelraNia.ViewModels
{
    public class MbusConfigVM : UserInputVM
    {
        #region Constants
        /// <summary>
        /// In these DataAnnotations messages, {0} becomes the display name and, for Range, {1} and
        /// {2} become the minimum and maximum passed to the attribute.
        /// </summary>
        private const string _errorModbusAddress = "{0} must be between {1} and {2}.";
        private const string _errorTimeout = "{0} must be between {1} and {2} seconds.";
        /// <summary>
        /// The input and output register messages spell out 0 and 1024 as literal text, so they do
        /// not follow the range constants if those change.
        /// </summary>
        private const string _errorInputRegisters = "{0} must be between 0 and 1024.";
        private const string _errorOutputRegisters = "{0} must be between 0 and 1024.";
        #endregion Constants

        #region Constructors

        /// <summary>
        /// Only the reference is stored, so every property below reads and writes this same model
        /// object and edits show up in it at once.
        /// </summary>
        public MbusConfigVM(Modbus modbus)
        {
            ModbusConfig = modbus;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Indicates if the Modbus configuration has changed.
        /// This allows the UI to be aware of configuration changes.
        /// When changed, this will raise a property change notification
        /// to all properties in the view model.
        /// </summary>
        public bool ConfigurationChanged
        {
            // The assigned value is ignored. Any assignment, true or false, raises a change
            // notification for all properties so that bindings re-read the model.
            set
            {
                // raise property changed for all properties
                RaisePropertyChanged(null);
            }
        }

        /// <summary>
        /// Indicates if a property in the Modbus configuration interface has changed
        /// Tells the WorkspaceManager if the current file has unsaved changes or not.
        /// </summary>
        public bool IsChanged
        {
            // The flag lives in the WorkspaceManager singleton, so it is shared with every other
            // view model that uses it, and setting false here clears it for the whole workspace.
            get { return WorkspaceManager.Instance.HasUnsavedChanges; }
            set { WorkspaceManager.Instance.HasUnsavedChanges = value; }
        }

        /// <summary>
        /// Property for the MbusConfigVM.ModbusConfig property
        /// </summary>
        public Modbus ModbusConfig { get; internal set; }

        /// <summary>
        /// Property for the MbusConfigVM.ModbusAddress property
        /// </summary>
        [Display(Name = "Network Address")]
        [Range(Resources.Constants.Modbus_MinNetworkAddress, Resources.Constants.Modbus_MaxNetworkAddress, ErrorMessage = _errorModbusAddress)]
        [Required(ErrorMessage = "{0} required.")]
        [ValidateOnPropertyChanged]
        public byte ModbusAddress
        {
            get { return ModbusConfig.NetworkAddress; }
            set
            {
                // Set is handed a local copy of the model value, so its ref update only touches
                // that copy. The callback is the step that writes the new value into the model and
                // sets IsChanged.
                byte networkAddress = ModbusConfig.NetworkAddress;
                Set(ref networkAddress,
                    value,
                    (oldVal, newVal) =>
                    {
                        ModbusConfig.NetworkAddress = newVal;
                        IsChanged = true;
                    });
            }
        }

        /// <summary>
        /// Property for the MbusConfigVM.ModbusBaudRate property
        /// </summary>
        public byte ModbusBaudRate
        {
            get
            {
                // Maps the model rate to a selection index: 115200→0, 57600→1, 38400→2, 9600→4,
                // 4800→5. Index 3 stands for 19200 and is also returned for any rate not listed.
                switch(ModbusConfig.BaudRate)
                {
                    case Modbus.BaudRate115200: return 0;
                    case Modbus.BaudRate57600: return 1;
                    case Modbus.BaudRate38400: return 2;
                    // 3 is 19200 baud selection
                    case Modbus.BaudRate9600: return 4;
                    case Modbus.BaudRate4800: return 5;
                    default: return 3; //19200
                }
            }
            set
            {
                byte baudRate = ModbusConfig.BaudRate;
                byte newBaudRate;
                // This is the reverse mapping. For example, value 4 gives BaudRate9600, while 3 or
                // any out-of-range index such as 9 falls to BaudRate19200.
                switch(value)
                {
                    case 0: newBaudRate = Modbus.BaudRate115200; break;
                    case 1: newBaudRate = Modbus.BaudRate57600; break;
                    case 2: newBaudRate = Modbus.BaudRate38400; break;
                    // 3 is 19200 baud selection
                    case 4: newBaudRate = Modbus.BaudRate9600; break;
                    case 5: newBaudRate = Modbus.BaudRate4800; break;
                    default: newBaudRate = Modbus.BaudRate19200; break; //19200
                }
                Set(ref baudRate,
                    newBaudRate,
                    (oldVal, newVal) =>
                    {
                        ModbusConfig.BaudRate = newVal;
                        IsChanged = true;
                    });
            }
        }

        /// <summary>
        /// Property for the MbusConfigVM.Parity property
        /// </summary>
        public byte Parity
        {
            get
            {
                // Odd parity maps to 1 and even to 2. Every other model value, including none,
                // shows as 0.
                switch(ModbusConfig.Parity)
                {
                    case Modbus.ParityOdd: return 1;
                    case Modbus.ParityEven: return 2;
                    default: return 0;
                }
            }
            set
            {
                byte parity = ModbusConfig.Parity;
                byte newParity;
                // Index 1 selects odd and 2 selects even. Any other index, for example 7, stores
                // ParityNone.
                switch(value)
                {
                    case 1: newParity = Modbus.ParityOdd; break;
                    case 2: newParity = Modbus.ParityEven; break;
                    default: newParity = Modbus.ParityNone; break;
                }
                Set(ref parity,
                    newParity,
                    (oldVal, newVal) =>
                    {
                        ModbusConfig.Parity = newVal;
                        IsChanged = true;
                    });
            }
        }

        /// <summary>
        /// Property for the MbusConfigVM.StopBits property
        /// </summary>
        public byte StopBits
        {
            get
            {
                // Only StopBitsTwo maps to index 1; every other model value shows as 0.
                switch(ModbusConfig.StopBits)
                {
                    case Modbus.StopBitsTwo:  return 1;
                    default: return 0;
                }
            }
            set
            {
                byte stopBits = ModbusConfig.StopBits;
                // Exactly 1 selects two stop bits, and any other index stores one stop bit.
                Set(ref stopBits,
                    value == 1 ? Modbus.StopBitsTwo : Modbus.StopBitsOne,
                    (oldVal, newVal) =>
                    {
                        ModbusConfig.StopBits = newVal;
                        IsChanged = true;
                    });
            }
        }

        /// <summary>
        /// Property for the MbusConfigVM.IsSwapBytesEnabled property
        /// </summary>
        public bool IsSwapBytesEnabled
        {
            get { return ModbusConfig.IsSwapBytesEnabled; }
            set
            {
                // Follows the same copy-then-callback pattern as the other setters, so the model
                // flag changes and IsChanged is set only through the callback.
                bool isSwapBytesEnabled = ModbusConfig.IsSwapBytesEnabled;
                Set(ref isSwapBytesEnabled,
                    value,
                    (oldVal, newVal) =>
                    {
                        ModbusConfig.IsSwapBytesEnabled = newVal;
                        IsChanged = true;
                    });
            }
        }

        /// <summary>
        /// Property for the MbusConfigVM.Timeout property
        /// </summary>
        [Range(Resources.Constants.Modbus_MinTimeout, Resources.Constants.Modbus_MaxTimeout, ErrorMessage = _errorTimeout)]
        [Required(ErrorMessage = "{0} required.")]
        [ValidateOnPropertyChanged]
        public UInt16 Timeout
        {
            // According to its error message, the timeout range is in seconds.
            get { return ModbusConfig.Timeout; }
            set
            {
                UInt16 timeout = ModbusConfig.Timeout;
                Set(ref timeout,
                    value,
                    (oldVal, newVal) =>
                    {
                        ModbusConfig.Timeout = newVal;
                        IsChanged = true;
                    });
            }
        }

        /// <summary>
        /// Property for the MbusConfigVM.InputPointsSize property
        /// </summary>
        [Display(Name = "Input Register count")]
        [Range(Resources.Constants.MinInputTable_Modbus, Resources.Constants.MaxInputTable_Modbus, ErrorMessage = _errorInputRegisters)]
        [Required(ErrorMessage = "{0} required.")]
        [ValidateOnPropertyChanged]
        public UInt16 InputPointsSize
        {
            // The Modbus to J1939 container view model listens for the property name
            // "InputPointsSize" and copies the new count to the J1939 input table size, so
            // renaming this property breaks that sync.
            get { return ModbusConfig.InputPointsSize; }
            set
            {
                UInt16 inputPointsSize = ModbusConfig.InputPointsSize;
                Set(ref inputPointsSize,
                    value,
                    (oldVal, newVal) =>
                    {
                        ModbusConfig.InputPointsSize = newVal;
                        IsChanged = true;
                    });
            }
        }

        /// <summary>
        /// Property for the MbusConfigVM.OutputPointsSize property
        /// </summary>
        [Display(Name = "Holding Register count")]
        [Range(Resources.Constants.MinOutputTable_Modbus, Resources.Constants.MaxOutputTable_Modbus, ErrorMessage = _errorOutputRegisters)]
        [Required(ErrorMessage = "{0} required.")]
        [ValidateOnPropertyChanged]
        public UInt16 OutputPointsSize
        {
            // The container view model matches the name "OutputPointsSize" and copies the value to
            // the J1939 output table size.
            get { return ModbusConfig.OutputPointsSize; }
            set
            {
                UInt16 outputPointsSize = ModbusConfig.OutputPointsSize;
                Set(ref outputPointsSize,
                    value,
                    (oldVal, newVal) =>
                    {
                        ModbusConfig.OutputPointsSize = newVal;
                        IsChanged = true;
                    });
            }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Is the Modbus configuration valid before sending it
        /// to the device?
        /// </summary>
        /// <returns>true/false</returns>
        public bool IsConfigurationValid()
        {
            // IsValid and Error come from the UserInputVM base, so this method adds only logging
            // on top of its validation result.
            if (IsValid == false)
            {
                // NOTE: replace line ends with a space on logging:
                string singleLineError = Regex.Replace(Error, Environment.NewLine, " ");
                // The log entry is written as a single line, with each Environment.NewLine in the
                // error text replaced by a space.
                EventLog.Instance.Log(String.Format("Errors in the Modbus interface configuration. {0}", singleLineError));
                return false;      // not valid!
            }
            // When the configuration is valid, nothing is logged.
            return true;
        }
        #endregion Methods
    }
}
