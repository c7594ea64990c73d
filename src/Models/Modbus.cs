/*
 * Holds a Modbus serial configuration as observable properties and moves it between three forms:
 * the device structure Config_Modbus (SaveToStructure and LoadFromStructure), another Modbus
 * instance (Clone), and a binary stream in an older layout (Import). Every property is set through
 * Set, so each assignment can raise a change notification. The BaudRate setter normalizes its
 * input on every path, including loads and imports. The parameterless constructor fills defaults
 * through EmptyConfig, while the structure constructor takes every value from the structure.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using SelraNia.Mvvm;
using SelraNia.Resources;
using SelraNia.USB.Structures;

namespace SelraNia.Models
{
    [Serializable]
    public class Modbus : ObservableObject
    {
        #region -- Backing fields --
        private byte _networkAddress;
        private byte _baudRate;
        private byte _parity;
        private byte _stopBits;
        private bool _swapBytesEnabled;
        private UInt16 _timeout;
        private UInt16 _inputPointsSize;
        private UInt16 _outputPointsSize;
        #endregion // -- Backing fields --

        #region -- Public constants --
        /// <summary>
        /// Baud rates are stored as small codes from 1 to 6, not as bit rates, and the BaudRate
        /// setter treats exactly this range as valid.
        /// </summary>
        public const byte BaudRate4800 = 1;
        public const byte BaudRate9600 = 2;
        public const byte BaudRate19200 = 3;
        public const byte BaudRate38400 = 4;
        public const byte BaudRate57600 = 5;
        public const byte BaudRate115200 = 6;

        public const byte ParityNone = 0;
        public const byte ParityOdd = 1;
        public const byte ParityEven = 2;

        public const byte StopBitsOne = 1;
        public const byte StopBitsTwo = 2;
        #endregion

        #region -- Constructors --
        public Modbus()
        {
            EmptyConfig();
        }

		public Modbus(Config_Modbus source)
		{
			LoadFromStructure(source);
		}
		#endregion // -- Constructors --

        #region -- Public properties --
		[XmlAttribute]
		public byte NetworkAddress { 
			get { return _networkAddress; } 
			set { Set(ref _networkAddress, value);} 
		}
		
		[XmlAttribute]
		public byte BaudRate {
            get { return _baudRate; }
            // Codes 1 to 6 are kept as given. Any other byte is remapped before it is stored: 0x30
            // becomes the 4800 code, 0x60 the 9600 code, and everything else, such as 0 or 7,
            // falls back to the 19200 code. The stored value is therefore always within 1 to 6.
            set
            {
                byte baudRate = value;

                if (baudRate < BaudRate4800 || baudRate > BaudRate115200)
                {
                    switch (baudRate)
                    {
                        case 0x30: // '0' 48
                            baudRate = BaudRate4800;
                            break;
                        case 0x60: // '`' 96
                            baudRate = BaudRate9600;
                            break;
                        default:
                            baudRate = BaudRate19200;
                            break;
                    }
                }

                Set(ref _baudRate, baudRate);
            }
        }

		[XmlAttribute]
		public byte Parity { 
			get { return _parity; } 
			set { Set(ref _parity, value);} 
		}
		
		[XmlAttribute]
		public byte StopBits { 
			get { return _stopBits; } 
			set { Set(ref _stopBits, value);} 
		}
		
		[XmlAttribute]
		public bool IsSwapBytesEnabled { 
			get { return _swapBytesEnabled; } 
			set { Set(ref _swapBytesEnabled, value);} 
		}
		
		[XmlAttribute]
		public UInt16 Timeout { 
			get { return _timeout; } 
			set { Set(ref _timeout, value);} 
		}
		
		[XmlAttribute]
		public UInt16 InputPointsSize { 
			get { return _inputPointsSize; } 
			set { Set(ref _inputPointsSize, value);} 
		}
		
		[XmlAttribute]
		public UInt16 OutputPointsSize { 
			get { return _outputPointsSize; } 
			set { Set(ref _outputPointsSize, value);} 
		}
		#endregion
        #region -- Public methods --
        public void Clone(Modbus newValues)
        {
            NetworkAddress = newValues.NetworkAddress;
            BaudRate = newValues.BaudRate;
            Parity = newValues.Parity;
            StopBits = newValues.StopBits;
            IsSwapBytesEnabled = newValues.IsSwapBytesEnabled;
            Timeout = newValues.Timeout;
            InputPointsSize = newValues.InputPointsSize;
            OutputPointsSize = newValues.OutputPointsSize;
        }

        /// <summary>
        /// Used by the parameterless constructor and by Defaults, and sets every property, so no
        /// value from an earlier configuration is left behind.
        /// </summary>
        private void EmptyConfig()
        {
            NetworkAddress = Constants.Modbus_DefaultNetworkAddress;
            BaudRate = BaudRate19200;
            Parity = ParityNone;
            StopBits = StopBitsOne;
            IsSwapBytesEnabled = true;
            Timeout = Constants.Modbus_DefaultTimeout;
            InputPointsSize = 2048;
            OutputPointsSize = 2048;
        }

        public void Defaults()
        {
            EmptyConfig();
        }

        public void SaveToStructure(ref Config_Modbus destination)
        {
            destination.NetworkAddress = NetworkAddress;
            destination.BaudRate = BaudRate;
            destination.Parity = Parity;
            destination.StopBits = StopBits;
            if (IsSwapBytesEnabled)
            {
                destination.SwapEnabled = 1;
            }
            else
            {
                destination.SwapEnabled = 0;
            }
            destination.Timeout = Timeout;
            destination.InputPointsSize = InputPointsSize;
            destination.OutputPointsSize = OutputPointsSize;
        }

        /// <summary>
        /// Only a SwapEnabled value of exactly 1 turns swapping on; 0, 2 or any other value reads
        /// as off. The baud rate passes through the normalizing setter, so an out-of-range code in
        /// the structure is stored remapped rather than as read.
        /// </summary>
        public void LoadFromStructure(Config_Modbus source)
        {
            NetworkAddress = source.NetworkAddress;
            BaudRate = source.BaudRate;
            Parity = source.Parity;
            StopBits = source.StopBits;
            if (source.SwapEnabled == 1)
            {
                IsSwapBytesEnabled = true;
            }
            else
            {
                IsSwapBytesEnabled = false;
            }
            Timeout = source.Timeout;
            InputPointsSize = source.InputPointsSize;
            OutputPointsSize = source.OutputPointsSize;
        }

        /// <summary>
        /// Import a .net modbus config
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="version"></param>
        public void Import(BinaryReader reader, int version, int serverType, int clientType)
        {
            // Values are read as consecutive 32-bit integers in a fixed order: network address,
            // baud rate, parity, stop bits, timeout, then two more for the enhanced slave type.
            // Reordering these reads misaligns every later field. Convert.ToByte throws
            // OverflowException if the address is negative or above 255.
            this.NetworkAddress = Convert.ToByte(reader.ReadInt32());

            // The stream holds the actual bit rate, which is mapped to a code. Only 4800 and 9600
            // are recognized, so 19200, 38400 or any other value becomes the 19200 code.
            int baudrate = reader.ReadInt32();
            switch (baudrate)
            {
                case 4800:
                    this.BaudRate = Modbus.BaudRate4800;
                    break;

                case 9600:
                    this.BaudRate = Modbus.BaudRate9600;
                    break;

                default:
                    this.BaudRate = Modbus.BaudRate19200;
                    break;
            }

            // Parity 1 and 2 map to odd and even, and any other number, including 0, means none.
            // Stop bits are two only for the value 2 and one otherwise.
            int parity = reader.ReadInt32();
            switch (parity)
            {
                case 1:
                    this.Parity = Modbus.ParityOdd;
                    break;

                case 2:
                    this.Parity = Modbus.ParityEven;
                    break;

                default:
                    this.Parity = Modbus.ParityNone;
                    break;
            }

            int stopbits = reader.ReadInt32();
            if (stopbits == 2)
            {
                this.StopBits = Modbus.StopBitsTwo;
            }
            else
            {
                this.StopBits = Modbus.StopBitsOne;
            }

            // Convert from ms to s
            int timeout = reader.ReadInt32() / 1000;
            // Integer division truncates the millisecond value, so 2500 becomes 2 seconds and 999
            // becomes 0. The result is then raised to at least Modbus_MinTimeout, and
            // Convert.ToUInt16 throws OverflowException if the seconds exceed 65535.
            this.Timeout = Convert.ToUInt16(Math.Max(Constants.Modbus_MinTimeout, timeout));

            // For the enhanced slave type, on either the client or the server side, two more
            // integers follow in the stream. They are read so the reader ends past them, and their
            // values are not kept.
            if (clientType == Constants.BwConfigType_ModbusSlaveEnh || serverType == Constants.BwConfigType_ModbusSlaveEnh)
            {
                int dummyPointsCount = reader.ReadInt32();
                int dummyPointsOffset = reader.ReadInt32();
            }
        }

		#endregion // -- Public methods --
    }
}
