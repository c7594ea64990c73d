/*
 * Holds the J1939 gateway settings as an observable model and moves them between three forms. The
 * first is the XML project file, through the serializer attributes. The second is the Config_J1939
 * device structure, through SaveToStructure and LoadFromStructure. The third is a binary stream,
 * through Import. Each subclass supplies EmptyConfig, which sets starting values and builds new
 * address lists and point tables with its own sizes, and CreateReservedPoints, which clears the
 * tables and adds any fixed points. Defaults runs both in that order, and LoadFromStructure with
 * points recreates the reserved points before appending loaded ones, so reserved points come first
 * in each table.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.IO;

using SelraNia.Mvvm;
using SelraNia.Resources;
using SelraNia.USB.Structures;

namespace SelraNia.Models
{
    /// <summary>
    /// Base settings model for the gateway. EmptyConfig and CreateReservedPoints throw here, so
    /// only a subclass that overrides both can be constructed or call Defaults.
    /// </summary>
    [Serializable()]
    public class J1939 : ObservableObject
    {
        /// <summary>
        /// Baud rate values as held in BaudRate. The structure methods map them to device codes 1
        /// for 250 and 0 for 500, with every other value written as 2. Code 2 reads back as 125, so
        /// a value outside these three constants does not survive a round trip.
        /// </summary>
        public const int BaudRate125K = 125;
        public const int BaudRate250K = 250;
        public const int BaudRate500K = 500;

        /// <summary>
        /// Starting device name that each shown EmptyConfig override assigns.
        /// </summary>
        public const UInt64 DefaultDeviceName = 9223402827473223681UL;

        private UInt64 _deviceName;
        private int _baudRate;
        private Boolean _isBusOffCANResetEnabled;
        private Boolean _isOfflineDetectionEnabled;
        private int _offlineTimeoutMs;
        /// <summary>
        /// EmptyConfig replaces this list with a new one rather than clearing it, so a reference
        /// taken before Defaults or a constructor call still points at the old list.
        /// </summary>
        private List<int> _networkAddresses;
        /// <summary>
        /// The tables belong to this model. EmptyConfig assigns new ones, while Clone copies into
        /// the existing objects instead of swapping references.
        /// </summary>
        private J1939IOPoints _inputTable;
        private J1939IOPoints _outputTable;

        public J1939()
        {
            // EmptyConfig is virtual, so the subclass override runs here before the subclass
            // constructor body. It must not depend on anything that body sets.
            EmptyConfig();
        }

        /// <summary>
        /// Loads I/O points too, into the empty tables that EmptyConfig creates first.
        /// </summary>
        public J1939(Config_J1939 source)
        {
            EmptyConfig();
            LoadFromStructure(source, true);
        }

        [XmlAttribute()]
        public UInt64 DeviceName
        {
            get { return _deviceName; }
            set { Set(ref _deviceName, value); }
        }

        [XmlAttribute()]
        public int BaudRate
        {
            get { return _baudRate; }
            set { Set(ref _baudRate, value); }
        }

        [XmlAttribute()]
        public Boolean IsBusOffCANResetEnabled
        {
            get { return _isBusOffCANResetEnabled; }
            set { Set(ref _isBusOffCANResetEnabled, value); }
        }

        [XmlAttribute()]
        public Boolean IsOfflineDetectionEnabled
        {
            get { return _isOfflineDetectionEnabled; }
            set { Set(ref _isOfflineDetectionEnabled, value); }
        }

        [XmlAttribute()]
        public int OfflineTimeoutMs
        {
            get { return _offlineTimeoutMs; }
            set { Set(ref _offlineTimeoutMs, value); }
        }

        [XmlArray()]
        [XmlArrayItem("Address")]
        public List<int> NetworkAddresses
        {
            get { return _networkAddresses; }
            set { Set(ref _networkAddresses, value); }
        }

        public J1939IOPoints Inputs
        {
            get { return _inputTable; }
            set { Set(ref _inputTable, value); }
        }

        public J1939IOPoints Outputs
        {
            get { return _outputTable; }
            set { Set(ref _outputTable, value); }
        }

        /// <summary>
        /// Copies every setting from newValues into this instance through the setters, so each
        /// change raises its notification. The address list becomes a new copy, so later edits to
        /// one object do not show up in the other. The point tables are filled through Clone on the
        /// existing table objects, so this model keeps its own tables. newValues needs non-null
        /// lists and tables.
        /// </summary>
        public void Clone(J1939 newValues)
        {
            DeviceName = newValues.DeviceName;
            BaudRate = newValues.BaudRate;
            IsBusOffCANResetEnabled = newValues.IsBusOffCANResetEnabled;
            IsOfflineDetectionEnabled = newValues.IsOfflineDetectionEnabled;
            OfflineTimeoutMs = newValues.OfflineTimeoutMs;

            NetworkAddresses = new List<int>(newValues.NetworkAddresses);

            Inputs.Clone(newValues.Inputs);
            Outputs.Clone(newValues.Outputs);
        }

        /// <summary>
        /// Gives a subclass its starting state: fresh empty tables and lists, the three network
        /// addresses 128, 129 and 130, then any fixed points. Without an EmptyConfig override that
        /// assigns NetworkAddresses, the Clear call below would fail on a null list.
        /// </summary>
        public void Defaults()
        {
            EmptyConfig();

            NetworkAddresses.Clear();
            NetworkAddresses.Add(128);
            NetworkAddresses.Add(129);
            NetworkAddresses.Add(130);

            CreateReservedPoints();
        }

        public void SaveToStructure(ref Config_J1939 destination)
        {
            destination.DeviceName = DeviceName;

            // Example: 250 gives 1 and 500 gives 0, while 125 or any other number gives 2.
            if (BaudRate == J1939.BaudRate250K)
                destination.BaudRate = 1;
            else if (BaudRate == J1939.BaudRate500K)
                destination.BaudRate = 0;
            else
                destination.BaudRate = 2;

            if (IsBusOffCANResetEnabled)
                destination.BusOffResetEnabled = 1;
            else
                destination.BusOffResetEnabled = 0;

            destination.Spare = 0;

            if (this.IsOfflineDetectionEnabled)
                destination.OfflineDetectionEnabled = 1;
            else
                destination.OfflineDetectionEnabled = 0;

            // Convert.ToUInt32 throws OverflowException for a negative timeout.
            destination.OfflineTimeout = Convert.ToUInt32(this.OfflineTimeoutMs);

            destination.NetworkAddresses.Clear();
            foreach (int item in this.NetworkAddresses)
            {
                // Convert.ToByte throws OverflowException for an address outside 0 to 255. By then
                // the destination addresses have already been cleared and partly refilled.
                destination.NetworkAddresses.Add(Convert.ToByte(item));
            }

            // Inputs and outputs go into one flat list, inputs first. Reserved points are left out
            // because CreateReservedPoints recreates them on load. Each point carries its own type
            // code, which is what LoadFromStructure uses to split them again.
            destination.Points.Clear();
            foreach (var point in this.Inputs.Points)
            {
                if (point.IoType != J1939IOPoint.J1939IO_Type.InputReserved)
                {
                    var dest = new Config_J1939Point();
                    point.SaveToStructure(ref dest);
                    destination.Points.Add(dest);
                }
            }

            foreach (var point in this.Outputs.Points)
            {
                if (point.IoType != J1939IOPoint.J1939IO_Type.OutputReserved)
                {
                    var dest = new Config_J1939Point();
                    point.SaveToStructure(ref dest);
                    destination.Points.Add(dest);
                }
            }
        }

        /// <summary>
        /// Copies the settings from the device structure and replaces the contents of the address
        /// list. The point tables are touched only when loadIoPoints is true; otherwise the current
        /// points stay as they are.
        /// </summary>
        public void LoadFromStructure(Config_J1939 source, Boolean loadIoPoints)
        {
            this.DeviceName = source.DeviceName;

            // Reverse of the mapping in SaveToStructure: 1 gives 250, 0 gives 500, and any other
            // code gives 125.
            if (source.BaudRate == 1)
                BaudRate = BaudRate250K;
            else if (source.BaudRate == 0)
                BaudRate = BaudRate500K;
            else
                BaudRate = BaudRate125K;

            // Only exactly 1 counts as enabled; any other value reads as disabled.
            if (1 == source.BusOffResetEnabled)
                IsBusOffCANResetEnabled = true;
            else
                IsBusOffCANResetEnabled = false;

            if (1 == source.OfflineDetectionEnabled)
                IsOfflineDetectionEnabled = true;
            else
                IsOfflineDetectionEnabled = false;

            OfflineTimeoutMs = Convert.ToInt32(source.OfflineTimeout);

            NetworkAddresses.Clear();
            foreach (var item in source.NetworkAddresses)
            {
                NetworkAddresses.Add(item);
            }

            if (loadIoPoints)
            {
                // Add default J1939I/O points
                CreateReservedPoints();

                // Codes 0, 2 and 3 go to Inputs, and every other code, including 1, goes to
                // Outputs. The points are appended after the reserved ones in the order the
                // structure holds them.
                foreach (Config_J1939Point point in source.Points)
                {
                    if (0 == point.PointType || 2 == point.PointType || 3 == point.PointType) // [Input|DM1|DM2]
                        Inputs.Points.Add(new J1939IOPoint(point));
                    else
                        Outputs.Points.Add(new J1939IOPoint(point));
                }
            }
        }

        /// <summary>
        /// Reads settings and points from a binary stream whose layout depends on version. Points
        /// are appended to the existing tables without clearing them. Their table offsets are
        /// shifted by baseInputsOffset or baseOutputsOffset. isSwapBytesEnabled starts true and
        /// changes only when the stream carries that setting.
        /// </summary>
        public void Import(BinaryReader reader, int version, int baseInputsOffset, int baseOutputsOffset, out bool isSwapBytesEnabled)
        {
            isSwapBytesEnabled = true;

            // Read J1939+ Settings
            DeviceName = reader.ReadUInt64();
            int networkAddressesSize;
            int offlineTimeout;
            int numberOfPoints;

            if (version >= 3)
            {
                // From version 3 on, six Int32 fields follow the device name. The baud rate and
                // the two reserved fields are read only to advance the stream.
                reader.ReadInt32(); // J1939.CanBaudRate

                int busReset = reader.ReadInt32();
                IsBusOffCANResetEnabled = (busReset == 0 ? false : true);

                reader.ReadInt32(); // J1939.ReservedTransaction

                int swapBytes = reader.ReadInt32();
                isSwapBytesEnabled = (swapBytes == 0 ? false : true);

                reader.ReadInt32(); // J1939.Reserved

                networkAddressesSize = reader.ReadInt32();
            }
            else
            {
                // Old backwards compatibility for BusReset setting
                int sizeOrBusReset = reader.ReadInt32();
                // Before version 3, the first Int32 is either the address count or the marker
                // 0xFFFF, which means a bus-off reset flag follows. Example: a value of 3 means
                // three address bytes come next. A value of 0xFFFF means the bus reset flag is
                // read, followed by another count or marker.
                if (sizeOrBusReset != 0xFFFF)
                {
                    // Old J1939+ config, no more settings
                    networkAddressesSize = sizeOrBusReset;
                }
                else
                {
                    int busReset = reader.ReadInt32();
                    IsBusOffCANResetEnabled = (busReset == 0 ? false : true);

                    // Backwards compatibility for SwapBytes setting or TransactionMode
                    int sizeOrSwapBytesOrTrans = reader.ReadInt32();
                    // A second 0xFFFF marker means a swap-bytes flag comes before the real count.
                    // Any other value is the count itself, and swap bytes is turned off.
                    if (sizeOrSwapBytesOrTrans != 0xFFFF)
                    {
                        // Backwards Compatibility for invalid previously used 0xFFFF SwapBytes setting
                        isSwapBytesEnabled = false;
                        networkAddressesSize = sizeOrSwapBytesOrTrans;
                    }
                    else
                    {
                        // Backwards Compatibility for previously added SwapBytes setting
                        // Not backwards compatible to MILELOR-NXG versions earlier than 0.7.0.2
                        int swapBytes = reader.ReadInt32();
                        isSwapBytesEnabled = (swapBytes == 0 ? false : true);

                        networkAddressesSize = reader.ReadInt32();
                    }
                }
            }

            // A count of zero or less keeps the current addresses rather than clearing them.
            if (networkAddressesSize > 0)
            {
                // Network Addresses
                NetworkAddresses.Clear();
                for (int loop = 0; loop < networkAddressesSize; loop++)
                {
                    byte address = reader.ReadByte();
                    NetworkAddresses.Add(Convert.ToInt32(address));
                }
            }

            offlineTimeout = 0;
            // Streams before version 5 carry no timeout, so it stays 0, which turns offline
            // detection off.
            if (version >= 5)
                offlineTimeout = reader.ReadInt32();

            IsOfflineDetectionEnabled = (offlineTimeout == 0 ? false : true);

            // The clamp happens after the enabled flag is taken from the raw value. So 0 still
            // means disabled, but it is stored as the minimum timeout.
            if (offlineTimeout < Constants.J1939_MinOfflineTimeout)
                offlineTimeout = Constants.J1939_MinOfflineTimeout;
            else if (offlineTimeout > Constants.J1939_MaxOfflineTimeout)
                offlineTimeout = Constants.J1939_MaxOfflineTimeout;
            OfflineTimeoutMs = offlineTimeout;

            // Before version 6 the baud rate keeps its current value. From version 6 on, 1 selects
            // 500 and any other value selects 250.
            if (version >= 6)
            {
                int baudRate250 = reader.ReadInt32();
                if (baudRate250 == 1)
                {
                    BaudRate = J1939.BaudRate500K;
                }
                else
                {
                    BaudRate = J1939.BaudRate250K;
                }
            }

            // Points
            numberOfPoints = reader.ReadInt32();

            // Each record is 1+1+4+2+2+2+2 = 14 bytes, plus a priority byte from version 2.
            // Records from older streams get priority 6.
            for (int loop = 0; loop < numberOfPoints; loop++)
            {
                int priority = 6; // Version 1

                int pointType = Convert.ToInt32(reader.ReadByte());
                int targetAddress = Convert.ToInt32(reader.ReadByte());
                int pgn = Convert.ToInt32(reader.ReadUInt32());
                int bitLength = Convert.ToInt32(reader.ReadUInt16());
                int tableOffset = Convert.ToInt32(reader.ReadUInt16());
                int updateRateMs = Convert.ToInt32(reader.ReadUInt16());
                int pgnOffset = Convert.ToInt32(reader.ReadUInt16());

                if (version >= 2)
                {
                    priority = Convert.ToInt32(reader.ReadByte());  // Version 2
                }

                // Type 1 is an output and every other type is an input. Types 2 and 3 mark DM1 and
                // DM2 table points, which also get a fixed acronym.
                if (pointType == 1)
                {
                    Outputs.Add(new J1939IOPoint
                    {
                        IoType = J1939IOPoint.J1939IO_Type.Output,
                        TargetAddress = targetAddress,
                        Pgn = pgn,
                        BitLength = bitLength,
                        TableOffset = tableOffset + baseOutputsOffset,
                        UpdateRateMs = updateRateMs,
                        PgnOffset = pgnOffset,
                        Priority = priority
                    });
                }
                else
                {
                    J1939IOPoint.J1939IO_Type ioType;
                    string pgnAcro = null;

                    ioType = J1939IOPoint.J1939IO_Type.Input;
                    if (pointType == 2) // DM
                    {
                        ioType = J1939IOPoint.J1939IO_Type.InputDM1;
                        pgnAcro = "DM1 Table";
                    }
                    else if (pointType == 3) // DM
                    {
                        ioType = J1939IOPoint.J1939IO_Type.InputDM2;
                        pgnAcro = "DM2 Table";
                    }

                    Inputs.Add(new J1939IOPoint
                    {
                        IoType = ioType,
                        TargetAddress = targetAddress,
                        Pgn = pgn,
                        PgnAcronym = pgnAcro,
                        BitLength = bitLength,
                        TableOffset = tableOffset + baseInputsOffset,
                        UpdateRateMs = updateRateMs,
                        PgnOffset = pgnOffset,
                        Priority = priority
                    });
                }
            }
        }

        /// <summary>
        /// Throws unless overridden. An override has to assign NetworkAddresses, Inputs and
        /// Outputs, because the constructors, Defaults and the load methods use them right
        /// afterwards.
        /// </summary>
        virtual protected void EmptyConfig()
        {
            throw new NotImplementedException(this.GetType().Name + ".EmptyConfig");
        }

        /// <summary>
        /// Throws unless overridden. Defaults and LoadFromStructure with points call it only after
        /// EmptyConfig has created the tables.
        /// </summary>
        virtual protected void CreateReservedPoints()
        {
            throw new NotImplementedException(this.GetType().Name + ".CreateReservedPoints");
        }
    }

    /// <summary>
    /// Variant whose input table size is 500 and output table size is 496, using 8-bit registers.
    /// Each table starts with a 32-bit reserved point.
    /// </summary>
    public class J1939_EnetJ1939 : J1939
    {
        public J1939_EnetJ1939()
        {
        }

        protected override void EmptyConfig()
        {
            this.DeviceName = DefaultDeviceName;
            this.BaudRate = J1939.BaudRate250K;
            this.IsBusOffCANResetEnabled = false;

            this.IsOfflineDetectionEnabled = false;
            this.OfflineTimeoutMs = Constants.J1939_DefaultOfflineTimeout;

            NetworkAddresses = new List<int>();
            Inputs = new J1939IOPoints
            {
                ID = "Inputs",
                TableSize = 500,
                RegisterSize = 8,
                RegistersOnly = true
            };

            Outputs = new J1939IOPoints
            {
                ID = "Outputs",
                TableSize = 496,
                RegisterSize = 8,
                RegistersOnly = true
            };
        }

        protected override void CreateReservedPoints()
        {
            // Clearing first stops repeated calls from duplicating the reserved point. It covers
            // offsets 0 to 31, so a user point starting below 32 overlaps it according to
            // Overlaps. The value -1 fills the fields that have no meaning for a reserved point.
            Inputs.Clear();
            Inputs.Add(new J1939IOPoint
            {
                IoType = J1939IOPoint.J1939IO_Type.InputReserved,
                TableOffset = 0,
                Pgn = J1939IOPoint.PgnSpnUnused,
                BitLength = 32,
                UpdateRateMs = J1939IOPoint.PgnSpnUnused,
                TargetAddress = J1939IOPoint.PgnSpnUnused,
                Priority = J1939IOPoint.PgnSpnUnused,
                Description = "Reserved for status register"
            });

            Outputs.Clear();
            Outputs.Add(new J1939IOPoint
            {
                IoType = J1939IOPoint.J1939IO_Type.OutputReserved,
                TableOffset = 0,
                Pgn = J1939IOPoint.PgnSpnUnused,
                BitLength = 32,
                UpdateRateMs = J1939IOPoint.PgnSpnUnused,
                TargetAddress = J1939IOPoint.PgnSpnUnused,
                Priority = J1939IOPoint.PgnSpnUnused,
                Description = "Reserved for command register"
            });
        }

    }

    /// <summary>
    /// Variant with tables of 128*16 = 2048 and 16-bit registers, and no reserved points.
    /// </summary>
    public class J1939_MbusJ1939 : J1939
    {
        public J1939_MbusJ1939()
        {
        }

        protected override void EmptyConfig()
        {
            this.DeviceName = DefaultDeviceName;
            this.BaudRate = J1939.BaudRate250K;
            this.IsBusOffCANResetEnabled = false;

            this.IsOfflineDetectionEnabled = false;
            this.OfflineTimeoutMs = Constants.J1939_DefaultOfflineTimeout;

            NetworkAddresses = new List<int>();
            // Modbus table of 2k x 16 bit registers
            Inputs = new J1939IOPoints
            {
                ID = "Inputs",
                TableSize = 128 * 16,
                RegisterSize = 16,
                RegistersOnly = true
            };

            // Modbus table of 2k x 16 bit registers
            Outputs = new J1939IOPoints
            {
                ID = "Outputs",
                TableSize = 128 * 16,
                RegisterSize = 16,
                RegistersOnly = true
            };
        }

        protected override void CreateReservedPoints()
        {
            // No reserved registers
            Inputs.Clear();
            Outputs.Clear();
        }
    }

    /// <summary>
    /// Variant with tables of 512 and 8-bit registers, and no reserved points.
    /// </summary>
    public class J1939_ProfinetJ1939 : J1939
    {
        public J1939_ProfinetJ1939()
        {
        }

        protected override void EmptyConfig()
        {
            this.DeviceName = DefaultDeviceName;
            this.BaudRate = J1939.BaudRate250K;
            this.IsBusOffCANResetEnabled = false;

            this.IsOfflineDetectionEnabled = false;
            this.OfflineTimeoutMs = Constants.J1939_DefaultOfflineTimeout;

            NetworkAddresses = new List<int>();
            Inputs = new J1939IOPoints
            {
                ID = "Inputs",
                TableSize = 512,
                RegisterSize = 8,
                RegistersOnly = true
            };

            Outputs = new J1939IOPoints
            {
                ID = "Outputs",
                TableSize = 512,
                RegisterSize = 8,
                RegistersOnly = true
            };
        }

        protected override void CreateReservedPoints()
        {
            Inputs.Clear();
            Outputs.Clear();
        }
    }
}
