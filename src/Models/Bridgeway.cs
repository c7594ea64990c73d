/*
 * Holds the settings of four protocol-bridge configurations in a shape XmlSerializer can read and
 * write. Each bridge pairs a server side (Ethernet, Modbus or Profinet) with a client side
 * (DeviceNet or a J1939 variant), and hands Clone and StandardConfig on to those two objects,
 * copying values into the existing instances rather than swapping them. The DeviceNet and Ethernet
 * models convert between their observable properties and the Config_DeviceNet and Config_Ethernet
 * structures through SaveToStructure and LoadFromStructure, turning bools into 1/0 bytes and
 * forcing enumerated fields onto known constants. Both also read older binary configuration files
 * through Import, where the version number decides how many fields follow; Ethernet reads its
 * J1939 I/O table sizes in a separate call.
 */
using SelraNia.Mvvm;
using SelraNia.Resources;
using SelraNia.USB.Structures;
using System;
using System.Xml.Serialization;

namespace SelraNia.Models
{
    /// <summary>
    /// Bridge from an Ethernet server side to a DeviceNet client side. The XmlType name, not the
    /// class name, is what appears in serialized files, so renaming the class leaves existing files
    /// readable.
    /// </summary>
    [Serializable, XmlType(TypeName = "EthernetToDeviceNet")]
    public class BwEthernetToDeviceNet : Interfaces.IBridgeWay
    {
        #region Constructor

        /// <summary>
        /// Both sides are created here, so a new bridge never holds null interfaces, including the
        /// instance XmlSerializer builds before filling it. Ethernet starts from its empty
        /// configuration, and DeviceNet starts from its field initializers.
        /// </summary>
        public BwEthernetToDeviceNet()
        {
            ServerInterface = new Ethernet();
            ClientInterface = new DeviceNet();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The getter always returns "1.0" and the setter discards its value. XmlSerializer only
        /// handles read/write properties, so the empty setter lets the attribute be written while
        /// any version read from a file is ignored.
        /// </summary>
        [XmlAttribute("ConfigurationVersion")]
        public string ConfigurationVersion
        {
            get { return "1.0"; }
            set { }
        }

        private Ethernet _serverInterface;
        /// <summary>
        /// Serialized as an &lt;Ethernet&gt; child element; on deserialization the instance read
        /// from the file is assigned through this setter.
        /// </summary>
        [XmlElement("Ethernet")]
        public Ethernet ServerInterface
        {
            get { return _serverInterface; }
            set
            {
                _serverInterface = value;
            }
        }

        private DeviceNet _clientInterface;
        [XmlElement("DeviceNet")]
        public DeviceNet ClientInterface
        {
            get { return _clientInterface; }
            set
            {
                _clientInterface = value;
            }
        }

        #endregion

        #region Members

        /// <summary>
        /// Copies the other bridge's settings field by field into this bridge's existing interface
        /// objects, so references held elsewhere to ServerInterface and ClientInterface stay valid.
        /// A null source or a different bridge type fails the as-cast and throws an Exception whose
        /// message is this class name plus ".Clone".
        /// </summary>
        public void Clone(Interfaces.IBridgeWay source)
        {
            BwEthernetToDeviceNet bwEthernetToDeviceNet = source as BwEthernetToDeviceNet;
            if (null == bwEthernetToDeviceNet) { throw new Exception(this.GetType().Name + ".Clone"); }
            ServerInterface.Clone(bwEthernetToDeviceNet.ServerInterface);
            ClientInterface.Clone(bwEthernetToDeviceNet.ClientInterface);
            return;
        }

        /// <summary>
        /// Resets both sides in place through their Defaults methods; for the Ethernet side that is
        /// the same state its constructor sets up.
        /// </summary>
        public void StandardConfig()
        {
            ServerInterface.Defaults();
            ClientInterface.Defaults();
            return;
        }

        #endregion
    }


    /// <summary>
    /// Same shape as the DeviceNet bridge, but the client side is J1939_EnetJ1939, written as a
    /// &lt;J1939&gt; element.
    /// </summary>
    [Serializable, XmlType(TypeName = "EthernetToJ1939")]
    public class BwEthernetToJ1939 : Interfaces.IBridgeWay
    {
        #region Constructor

        public BwEthernetToJ1939()
        {
            ServerInterface = new Ethernet();
            ClientInterface = new J1939_EnetJ1939();
        }

        #endregion

        #region Properties

        [XmlAttribute("ConfigurationVersion")]
        public string ConfigurationVersion
        {
            get { return "1.0"; }
            set { }
        }

        private Ethernet _serverInterface;
        [XmlElement("Ethernet")]
        public Ethernet ServerInterface
        {
            get { return _serverInterface; }
            set
            {
                _serverInterface = value;
            }
        }

        private J1939_EnetJ1939 _clientInterface;
        [XmlElement("J1939")]
        public J1939_EnetJ1939 ClientInterface
        {
            get { return _clientInterface; }
            set
            {
                _clientInterface = value;
            }
        }

        #endregion

        #region Members

        /// <summary>
        /// As in the other bridges, only another BwEthernetToJ1939 is accepted, and values are
        /// copied rather than references.
        /// </summary>
        public void Clone(Interfaces.IBridgeWay source)
        {
            BwEthernetToJ1939 bwEthernetToJ1939 = source as BwEthernetToJ1939;
            if (null == bwEthernetToJ1939) { throw new Exception(this.GetType().Name + ".Clone"); }
            ServerInterface.Clone(bwEthernetToJ1939.ServerInterface);
            ClientInterface.Clone(bwEthernetToJ1939.ClientInterface);
            return;
        }

        public void StandardConfig()
        {
            ServerInterface.Defaults();
            ClientInterface.Defaults();
            return;
        }

        #endregion
    }

    /// <summary>
    /// Has no constructor: the two sides come from field initializers, which run before
    /// XmlSerializer assigns any property, so a new instance is never left with null sides.
    /// </summary>
    [Serializable, XmlType(TypeName = "ModbusToJ1939")]
    public class BwModbusToJ1939 : Interfaces.IBridgeWay
    {
        #region Properties

        [XmlAttribute("ConfigurationVersion")]
        public string ConfigurationVersion
        {
            get { return "1.0"; }
            set { }
        }

        private Modbus _serverInterface = new Modbus();
        /// <summary>
        /// Serial side connection information
        /// </summary>
        [XmlElement("Modbus")]
        public Modbus ServerInterface
        {
            get { return _serverInterface; }
            set
            {
                _serverInterface = value;
            }
        }

        private J1939_MbusJ1939 _clientInterface = new J1939_MbusJ1939();
        /// <summary>
        /// CAN side connection information
        /// </summary>
        [XmlElement("J1939")]
        public J1939_MbusJ1939 ClientInterface
        {
            get { return _clientInterface; }
            set
            {
                _clientInterface = value;
            }
        }

        #endregion


        #region Members

        /// <summary>
        /// Rejects anything but another BwModbusToJ1939 and copies values into the existing Modbus
        /// and J1939 objects.
        /// </summary>
        public void Clone(Interfaces.IBridgeWay source)
        {
            BwModbusToJ1939 bwModbusToJ1939 = source as BwModbusToJ1939;
            if (null == bwModbusToJ1939) { throw new Exception(this.GetType().Name + ".Clone"); }
            ServerInterface.Clone(bwModbusToJ1939.ServerInterface);
            ClientInterface.Clone(bwModbusToJ1939.ClientInterface);
            return;
        }

        public void StandardConfig()
        {
            ServerInterface.Defaults();
            ClientInterface.Defaults();
            return;
        }

        #endregion

    }

    /// <summary>
    /// Profinet server side paired with a J1939 client side; the pattern is the same as the other
    /// bridges, with both sides created in the constructor.
    /// </summary>
    [Serializable, XmlType(TypeName = "ProfinetToJ1939")]
    public class BwProfinetToJ1939 : Interfaces.IBridgeWay
    {
        #region Constructor

        public BwProfinetToJ1939()
        {
            ServerInterface = new Profinet();
            ClientInterface = new J1939_ProfinetJ1939();
        }

        #endregion

        #region Properties

        [XmlAttribute("ConfigurationVersion")]
        public string ConfigurationVersion
        {
            get { return "1.0"; }
            set { }
        }

        private Profinet _serverInterface;
        [XmlElement("Profinet")]
        public Profinet ServerInterface
        {
            get { return _serverInterface; }
            set
            {
                _serverInterface = value;
            }
        }

        private J1939_ProfinetJ1939 _clientInterface;
        [XmlElement("J1939")]
        public J1939_ProfinetJ1939 ClientInterface
        {
            get { return _clientInterface; }
            set
            {
                _clientInterface = value;
            }
        }

        #endregion

        #region Members

        /// <summary>
        /// The cast guard keeps a Profinet bridge from being filled from an Ethernet or Modbus
        /// bridge, which have different side types.
        /// </summary>
        public void Clone(Interfaces.IBridgeWay source)
        {
            BwProfinetToJ1939 bwProfinetToJ1939 = source as BwProfinetToJ1939;
            if (null == bwProfinetToJ1939) { throw new Exception(this.GetType().Name + ".Clone"); }
            ServerInterface.Clone(bwProfinetToJ1939.ServerInterface);
            ClientInterface.Clone(bwProfinetToJ1939.ClientInterface);
            return;
        }

        public void StandardConfig()
        {
            ServerInterface.Defaults();
            ClientInterface.Defaults();
            return;
        }

        #endregion
    }

    /// <summary>
    /// Observable DeviceNet settings. Every setter goes through Set, and all five values are
    /// serialized as attributes of the element the owning bridge names.
    /// </summary>
    [Serializable]
    public class DeviceNet : ObservableObject
    {
        #region Constructor

        public DeviceNet()
        {}

        #endregion

        #region Properties, Constructor

        #region Public Constants

        /// <summary>
        /// Baud-rate codes as kept in BaudRate and in Config_DeviceNet. The setter accepts any
        /// byte, and only Import folds unknown codes back to the default.
        /// </summary>
        public const byte BaudRate_500K = 2;
        public const byte BaudRate_250K = 1;
        public const byte BaudRate_125K = 0;
        public const byte BaudRate_Default = BaudRate_125K;

        /// <summary>
        /// Input safe-state codes; Import can only produce RetainLastState or ZeroData, never
        /// NegativeOne.
        /// </summary>
        public const byte InputSafeState_RetainLastState = 0;
        public const byte InputSafeState_ZeroData = 1;
        public const byte InputSafeState_NegativeOne = 2;
        public const byte InputSafeState_Default = InputSafeState_RetainLastState;

        /// <summary>
        /// Starting and reset MAC address, used by both the field initializer and Defaults.
        /// </summary>
        private const byte DefaultMacAddress = 63;

        #endregion Constants

        private byte _macAddress = DefaultMacAddress;
        /// <summary>
        /// Mac Address
        /// </summary>
        [XmlAttribute()]
        public byte MacAddress
        {
            get { return _macAddress; }
            set
            {
                Set(ref _macAddress, value);
            }
        }

        private byte _baudRate;
        /// <summary>
        /// BaudRate
        /// </summary>
        [XmlAttribute()]
        public byte BaudRate
        {
            get { return _baudRate; }
            set
            {
                Set(ref _baudRate, value);
            }
        }

        private bool _isAutoBaudEnabled;
        /// <summary>
        /// IsAutoBaudEnabled used in DeviceNet Config
        /// </summary>
        [XmlAttribute()]
        public bool IsAutoBaudEnabled
        {
            get { return _isAutoBaudEnabled; }
            set
            {
                Set(ref _isAutoBaudEnabled, value);
            }
        }

        /// <summary>
        /// Starts true to match Defaults, while Import of a pre-version-3 file sets it false.
        /// </summary>
        private bool _isActiveNodeListEnabled = true;
        /// <summary>
        /// IsActiveNodeListEnabled used in DeviceNet Config
        /// </summary>
        [XmlAttribute()]
        public bool IsActiveNodeListEnabled
        {
            get { return _isActiveNodeListEnabled; }
            set
            {
                Set(ref _isActiveNodeListEnabled, value);
            }
        }

        private byte _inputSafeState;
        /// <summary>
        /// InputSafeState used in DeviceNet Config
        /// </summary>
        [XmlAttribute()]
        public byte InputSafeState
        {
            get { return _inputSafeState; }
            set
            {
                Set(ref _inputSafeState, value);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Copies every property through its setter. newValues is dereferenced without a check, so
        /// a null argument throws NullReferenceException.
        /// </summary>
        public void Clone(DeviceNet newValues)
        {
            MacAddress = newValues.MacAddress;
            BaudRate = newValues.BaudRate;
            IsAutoBaudEnabled = newValues.IsAutoBaudEnabled;
            IsActiveNodeListEnabled = newValues.IsActiveNodeListEnabled;
            InputSafeState = newValues.InputSafeState;

            return;
        }

        /// <summary>
        /// Restores the same values a new instance gets from its field initializers: MAC 63, 125K,
        /// auto-baud off, active node list on, retain last state.
        /// </summary>
        public void Defaults()
        {
            MacAddress = DefaultMacAddress;
            BaudRate = BaudRate_Default;
            IsAutoBaudEnabled = false;
            IsActiveNodeListEnabled = true;
            InputSafeState = InputSafeState_Default;

            return;
        }

        /// <summary>
        /// Writes each property into destination. Bools become 1 or 0, and the byte codes are
        /// copied with no range check.
        /// </summary>
        public void SaveToStructure(ref Config_DeviceNet destination)
        {
            destination.MacAddress = MacAddress;
            destination.BaudRate = BaudRate;
            destination.AutoBaudEnabled = IsAutoBaudEnabled ?
                (byte)1 : (byte)0;
            destination.ActiveNodeListEnabled = IsActiveNodeListEnabled ?
                (byte)1 : (byte)0;
            destination.InputSafeState = InputSafeState;

            return;
        }

        /// <summary>
        /// Reverse of SaveToStructure, except that any nonzero flag byte reads as true, so 1 and
        /// 255 both enable.
        /// </summary>
        public void LoadFromStructure(Config_DeviceNet source)
        {
            MacAddress = source.MacAddress;
            BaudRate = source.BaudRate;
            IsAutoBaudEnabled = (0 != source.AutoBaudEnabled);
            IsActiveNodeListEnabled = (0 != source.ActiveNodeListEnabled);
            InputSafeState = source.InputSafeState;

            return;
        }

        /// <summary>
        /// Reads a DeviceNet block from a binary configuration file. Four Int32 values are always
        /// read (node, rate code, auto-baud, swap), and two more follow only when version is 3 or
        /// higher, which leaves the reader just past the block. The swap flag belongs to no
        /// DeviceNet property and is handed back through isSwapBytesEnabled.
        /// </summary>
        public void Import(System.IO.BinaryReader reader, int version, out bool isSwapBytesEnabled)
        {
            int nodeInt = reader.ReadInt32();
            // Convert.ToByte throws OverflowException for a node number outside 0–255, which
            // leaves the reader partway through the block.
            MacAddress = Convert.ToByte(nodeInt);

            int rateInt = reader.ReadInt32();
            // Rate code 1 gives 250K and 2 gives 500K; any other value, such as 0 or 9, falls back
            // to BaudRate_Default (125K).
            switch (rateInt)
            {
                case 1: // 250k
                    BaudRate = BaudRate_250K;
                    break;
                case 2:
                    BaudRate = BaudRate_500K;
                    break;
                default:
                    BaudRate = BaudRate_Default;
                    break;
            }

            int intBool = reader.ReadInt32();
            IsAutoBaudEnabled = (0 != intBool);
            intBool = reader.ReadInt32();
            isSwapBytesEnabled = (0 != intBool);

            // Set before the version check, so files older than version 3, which carry neither
            // field, get the active node list off and RetainLastState.
            IsActiveNodeListEnabled = false;
            InputSafeState = InputSafeState_Default;
            if (version >= 3)
            {
                intBool = reader.ReadInt32();
                IsActiveNodeListEnabled = (0 != intBool);
                intBool = reader.ReadInt32();
                // Only a stored 1 selects ZeroData; 0, 2 or any other value keeps RetainLastState.
                if (1 == intBool)
                {
                    InputSafeState = InputSafeState_ZeroData;
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Observable Ethernet settings for the server side of a bridge. Speed and duplex values
    /// outside the known constants are narrowed when saved to or loaded from Config_Ethernet.
    /// </summary>
    [Serializable]
    public class Ethernet : ObservableObject
    {
        #region Constructor

        /// <summary>
        /// A new instance starts from EmptyConfig, so deserialization and Defaults begin from the
        /// same state.
        /// </summary>
        public Ethernet()
        {
            EmptyConfig();
        }

        /// <summary>
        /// Every property comes from source, and EmptyConfig is not run first.
        /// </summary>
        public Ethernet(Config_Ethernet source)
        {
            LoadFromStructure(source);
        }

        #endregion

        #region Constants

        /// <summary>
        /// Duplex values as kept in Duplex and written to Config_Ethernet; SaveToStructure and
        /// LoadFromStructure turn any other value into DuplexHalf.
        /// </summary>
        public const int DuplexFull = 255;                      // Mask for byte
        public const int DuplexHalf = 15;                       // Mask for byte
        public const int DuplexAuto = 0;

        /// <summary>
        /// Speed values in Mbps, with 0 meaning auto; any other value is saved and loaded as
        /// SpeedTenMbps.
        /// </summary>
        public const int SpeedTenMbps = 10;
        public const int SpeedHundredMbps = 100;
        public const int SpeedAuto = 0;

        /// <summary>
        /// 65 bytes hold up to 64 hostname characters plus at least one zero terminator.
        /// </summary>
        private const int HostnameArraySize = 65;
        /// <summary>
        /// Default and upper limit for each J1939 I/O table size. ImportJ1939IOTableSizes caps
        /// imported values at these, while the setters accept any UInt16.
        /// </summary>
        private const UInt16 InputPointsSizeDefault = 500;
        private const UInt16 OutputPointsSizeDefault = 496;

        #endregion

        #region Properties, Constructor

        private int _speed;
        /// <summary>
        /// Speed used in ethernet config - Default = 0 = Auto
        /// </summary>
        [XmlAttribute()]
        public int Speed
        {
            get { return _speed; }
            set
            {
                Set(ref _speed, value);
            }
        }

        private int _duplex;
        /// <summary>
        /// Duplex used in ethernet config - Default = 0 = Auto
        /// </summary>
        [XmlAttribute()]
        public int Duplex
        {
            get { return _duplex; }
            set
            {
                Set(ref _duplex, value);
            }
        }

        private bool _isDHCP;
        /// <summary>
        /// IsDHCP used in ethernet config
        /// </summary>
        [XmlAttribute()]
        public bool IsDHCP
        {
            get { return _isDHCP; }
            set
            {
                Set(ref _isDHCP, value);
            }
        }

        private bool _isACD;
        /// <summary>
        /// ACD used in ethernet config
        /// </summary>
        [XmlAttribute()]
        public bool IsACD
        {
            get { return _isACD; }
            set
            {
                Set(ref _isACD, value);
            }
        }

        /// <summary>
        /// Has no XmlAttribute, so XmlSerializer writes IPAddress, SubnetMask and Gateway as child
        /// elements holding the raw UInt32 value.
        /// </summary>
        private UInt32 _ipAddress;
        /// <summary>
        /// IpAddress used in ethernet config
        /// </summary>
        public UInt32 IPAddress
        {
            get { return _ipAddress; }
            set
            {
                Set(ref _ipAddress, value);
            }
        }

        private UInt32 _subnetMask;
        /// <summary>
        /// SubnetMask used in ethernet config
        /// </summary>
        public UInt32 SubnetMask
        {
            get { return _subnetMask; }
            set
            {
                Set(ref _subnetMask, value);
            }
        }

        private UInt32 _gateway;
        /// <summary>
        /// Gateway used in ethernet config - Default = 0
        /// </summary>
        public UInt32 Gateway
        {
            get { return _gateway; }
            set
            {
                Set(ref _gateway, value);
            }
        }

        private bool _isEthernetIP;
        /// <summary>
        /// EthernetIP used in ethernet config
        /// </summary>
        [XmlAttribute()]
        public bool IsEthernetIP
        {

            get { return _isEthernetIP; }
            set
            {
                Set(ref _isEthernetIP, value);
            }
        }

        private bool _isModbusTCP;
        /// <summary>
        /// ModbusTCP used in ethernet config
        /// </summary>
        [XmlAttribute()]
        public bool IsModbusTCP
        {

            get { return _isModbusTCP; }
            set
            {
                Set(ref _isModbusTCP, value);
            }
        }

        private bool _isSwapBytesEnabled;
        /// <summary>
        /// SwapBytes used in ethernet config
        /// </summary>
        [XmlAttribute()]
        public bool IsSwapBytesEnabled
        {

            get { return _isSwapBytesEnabled; }
            set
            {
                Set(ref _isSwapBytesEnabled, value);
            }
        }

        /// <summary>
        /// Import converts this from milliseconds. SaveToStructure throws OverflowException when
        /// converting a negative value to UInt32.
        /// </summary>
        private int _modbusTimeout;
        /// <summary>
        /// ModbusTimeout in seconds
        /// </summary>
        [XmlAttribute()]
        public int ModbusTimeout
        {
            get { return _modbusTimeout; }
            set
            {
                Set(ref _modbusTimeout, value);
            }
        }

        private UInt16 _inputPointsSize;
        /// <summary>
        /// Size of J1939 I/o table
        /// </summary>
        [XmlAttribute()]
        public UInt16 InputPointsSize
        {
            get { return _inputPointsSize; }
            set
            {
                Set(ref _inputPointsSize, value);
            }
        }

        private UInt16 _outputPointsSize;
        /// <summary>
        /// Size of J1939 I/o table
        /// </summary>
        [XmlAttribute()]
        public UInt16 OutputPointsSize
        {
            get { return _outputPointsSize; }
            set
            {
                Set(ref _outputPointsSize, value);
            }
        }

        /// <summary>
        /// Starts empty so the setter's Equals call has an instance to run on before EmptyConfig or
        /// LoadFromStructure assigns it.
        /// </summary>
        private string _hostname = string.Empty;
        /// <summary>
        /// Serialized as an element. The getter hands out a copy and the setter stores one, raising
        /// PropertyChanged only when the value differs. Assigning null makes string.Copy throw
        /// ArgumentNullException.
        /// </summary>
        public string Hostname
        {
            get
            {
                return string.Copy(_hostname);
            }
            set
            {
                if (false == _hostname.Equals(value))
                {
                    _hostname = string.Copy(value);
                    RaisePropertyChanged("Hostname");
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Copies all fourteen properties through their setters; newValues must not be null.
        /// </summary>
        public void Clone(Ethernet newValues)
        {
            Speed = newValues.Speed;
            Duplex = newValues.Duplex;
            IsDHCP = newValues.IsDHCP;
            IsACD = newValues.IsACD;
            IPAddress = newValues.IPAddress;
            SubnetMask = newValues.SubnetMask;
            Gateway = newValues.Gateway;
            IsEthernetIP = newValues.IsEthernetIP;
            IsModbusTCP = newValues.IsModbusTCP;
            IsSwapBytesEnabled = newValues.IsSwapBytesEnabled;
            ModbusTimeout = newValues.ModbusTimeout;
            InputPointsSize = newValues.InputPointsSize;
            OutputPointsSize = newValues.OutputPointsSize;
            Hostname = string.Copy(newValues.Hostname);

            return;
        }

        /// <summary>
        /// Baseline state: auto speed and duplex; DHCP, ACD, IsEthernetIP and byte swapping on;
        /// Modbus TCP off; addresses and timeout from Constants; table sizes 500 and 496; no
        /// hostname.
        /// </summary>
        private void EmptyConfig()
        {
            Speed = SpeedAuto;
            Duplex = DuplexAuto;
            IsDHCP = true;
            IsACD = true;
            IPAddress = Constants.DefaultIPAddress;
            SubnetMask = Constants.DefaultSubnetMask;
            Gateway = Constants.DefaultGateway;
            IsEthernetIP = true;
            IsModbusTCP = false;
            IsSwapBytesEnabled = true;
            ModbusTimeout = Constants.Ethernet_DefaultModbusTimeout;
            InputPointsSize = InputPointsSizeDefault;
            OutputPointsSize = OutputPointsSizeDefault;
            Hostname = string.Empty;

            return;
        }

        /// <summary>
        /// Public entry to EmptyConfig, used by the bridges' StandardConfig.
        /// </summary>
        public void Defaults()
        {
            EmptyConfig();

            return;
        }

        /// <summary>
        /// Writes every setting into destination, normalising enumerated fields and turning bools
        /// into 1/0. The hostname is handled last, so if it is rejected the method returns with
        /// every other field already written and destination.Hostname left as it was.
        /// </summary>
        public void SaveToStructure(ref Config_Ethernet destination)
        {
            #region Duplex
            // For example, a Duplex of 7 is neither DuplexAuto nor DuplexFull, so DuplexHalf is
            // written.
            if (Duplex == DuplexAuto)
            {
                destination.Duplex = DuplexAuto;
            }
            else if (Duplex == DuplexFull)
            {
                destination.Duplex = DuplexFull;
            }
            else
            {
                destination.Duplex = DuplexHalf;
            }
            #endregion duplex

            #region Port Speed
            // For example, a Speed of 1000 matches neither SpeedAuto nor SpeedHundredMbps and is
            // written as SpeedTenMbps.
            if (Speed == SpeedAuto)
            {
                destination.Speed = SpeedAuto;
            }
            else if (Speed == SpeedHundredMbps)
            {
                destination.Speed = SpeedHundredMbps;
            }
            else
            {
                destination.Speed = SpeedTenMbps;
            }
            #endregion portspeed

            #region DHCP Enabled
            if (IsDHCP)
            {
                destination.DhcpEnabled = 1;
            }
            else
            {
                destination.DhcpEnabled = 0;
            }
            #endregion DHCP

            #region ACD Enabled
            if (IsACD)
            {
                destination.AcdEnabled = 1;
            }
            else
            {
                destination.AcdEnabled = 0;
            }
            #endregion acd

            #region IP Address
            destination.IpAddress = IPAddress;
            destination.SubnetMask = SubnetMask;
            destination.Gateway = Gateway;
            #endregion ipaddress

            #region IsEthernetIP
            if (IsEthernetIP)
            {
                destination.EthernetIPEnabled = 1;
            }
            else
            {
                destination.EthernetIPEnabled = 0;
            }
            #endregion ethernetip

            #region IsModbusTCP
            if (IsModbusTCP)
            {
                destination.ModbusTcpEnabled = 1;
            }
            else
            {
                destination.ModbusTcpEnabled = 0;
            }
            #endregion modbustcp

            #region IsSwapEnabled
            if (IsSwapBytesEnabled)
            {
                destination.SwapEnabled = 1;
            }
            else
            {
                destination.SwapEnabled = 0;
            }
            #endregion swap

            #region ModbusTimeout
            {
                // Convert.ToUInt32 throws OverflowException for a negative timeout. This sits
                // outside the hostname try block, so the exception reaches the caller.
                destination.ModbusTimeout = Convert.ToUInt32(ModbusTimeout);
            }
            #endregion modbus timeout

            #region InputPointsSize and OutputPointsSize
            destination.InputPointsSize  = InputPointsSize;
            destination.OutputPointsSize = OutputPointsSize;
            #endregion inputpoints

            #region Hostname
            try
            {
                // A new array is all zeros, so every byte after the name stays a terminator.
                byte[] bytes = new byte[HostnameArraySize];
                char[] hostnameChars = Hostname.ToCharArray();
                // Allows at most 64 characters so the last byte stays zero; a 65-character name is
                // logged and skipped.
                if ((HostnameArraySize - 1) < hostnameChars.Length) // *Note not a bug, array size defined as n+1
                {
                    EventLog.Instance.Log("Ethernet.SaveToStructure: Hostname invalid.");
                    return;
                }

                for (int i = 0; i < hostnameChars.Length; i++)
                {
                    // Each char becomes one byte, so "gw-01" fills bytes 0–4 and leaves 5–64 zero.
                    // Convert.ToByte throws OverflowException for a char above 255, and the catch
                    // below logs it and returns without setting destination.Hostname.
                    bytes[i] = Convert.ToByte(hostnameChars[i]);
                }
                destination.Hostname = bytes;
            }
            catch (Exception ex)
            {
                EventLog.Instance.Log("Ethernet.SaveToStructure: {0}", ex.Message);
                return;
            }

            #endregion hostname

            return;
        }

        /// <summary>
        /// Fills every property from source. Here only an exact 1 counts as true for the flag
        /// bytes, unlike DeviceNet, which treats any nonzero byte as true; a DhcpEnabled of 2 gives
        /// IsDHCP false.
        /// </summary>
        public void LoadFromStructure(Config_Ethernet source)
        {
            #region Duplex
            // Normalises the same way SaveToStructure does, so a stored duplex other than
            // DuplexAuto or DuplexFull loads as DuplexHalf and an unknown speed loads as
            // SpeedTenMbps.
            if (source.Duplex == DuplexAuto)
            {
                Duplex = DuplexAuto;
            }
            else if (source.Duplex == DuplexFull)
            {
                Duplex = DuplexFull;
            }
            else
            {
                Duplex = DuplexHalf;
            }
            #endregion duplex

            #region Port Speed
            if (source.Speed == SpeedAuto)
            {
                Speed = SpeedAuto;
            }
            else if (source.Speed == SpeedHundredMbps)
            {
                Speed = SpeedHundredMbps;
            }
            else
            {
                Speed = SpeedTenMbps;
            }
            #endregion portspeed

            #region DHCP
            if (source.DhcpEnabled == 1)
            {
                IsDHCP = true;
            }
            else
            {
                IsDHCP = false;
            }
            #endregion DHCP

            #region ACD Enabled
            if (source.AcdEnabled == 1)
            {
                IsACD = true;
            }
            else
            {
                IsACD = false;
            }
            #endregion acd

            #region IP Address
            IPAddress = source.IpAddress;
            SubnetMask = source.SubnetMask;
            Gateway = source.Gateway;
            #endregion ipaddress

            #region IsEthernetIP
            if (source.EthernetIPEnabled == 1)
            {
                IsEthernetIP = true;
            }
            else
            {
                IsEthernetIP = false;
            }
            #endregion ethernetip

            #region IsModbusTCP
            if (source.ModbusTcpEnabled == 1)
            {
                IsModbusTCP = true;
            }
            else
            {
                IsModbusTCP = false;
            }
            #endregion modbustcp

            #region IsSwapEnabled
            if (source.SwapEnabled == 1)
            {
                IsSwapBytesEnabled = true;
            }
            else
            {
                IsSwapBytesEnabled = false;
            }
            #endregion swap

            #region  ModbusTimeout
            // Convert.ToInt32 throws OverflowException for a stored timeout above Int32.MaxValue.
            ModbusTimeout = Convert.ToInt32(source.ModbusTimeout);
            #endregion modbus timeout

            #region  Input and Output PointsSize
            InputPointsSize = source.InputPointsSize;
            OutputPointsSize = source.OutputPointsSize;
            #endregion 

            #region Hostname
            {
                // Bytes are read up to the first zero or the end of the array, each taken as the
                // char with the same code.
                var sb = new System.Text.StringBuilder(HostnameArraySize);
                foreach( byte hostnameByte in source.Hostname )
                {
                    if ( 0 == hostnameByte )
                    {
                        break;
                    }
                    sb.Append(System.Convert.ToChar(hostnameByte));
                }

                string hostname = sb.ToString();
                try
                {
                    // Keeps only ASCII letters, digits and hyphens, so "my_gw.local" becomes
                    // "mygwlocal". The 500 ms limit bounds the match time, and on timeout the
                    // hostname is cleared instead.
                    Hostname = System.Text.RegularExpressions.Regex.Replace(hostname, "[^-a-zA-Z0-9]", string.Empty,
                        System.Text.RegularExpressions.RegexOptions.None,
                        TimeSpan.FromMilliseconds(500));
                }
                catch (System.Text.RegularExpressions.RegexMatchTimeoutException)
                {
                    Hostname = String.Empty;
                }
            }
            #endregion hostname

            return;
        }

        /// <summary>
        /// Reads an Ethernet block from a binary configuration file as seven 4-byte values in a
        /// fixed order: IP address, subnet mask, gateway, DHCP flag, speed code, duplex code and
        /// Modbus timeout in milliseconds. ACD, IsEthernetIP, byte swapping, table sizes and
        /// hostname are not in the block and keep their current values.
        /// </summary>
        public void Import(System.IO.BinaryReader reader)
        {
            IPAddress = reader.ReadUInt32();
            SubnetMask = reader.ReadUInt32();
            Gateway = reader.ReadUInt32();

            int intBool = reader.ReadInt32();
            IsDHCP = (0 != intBool);

            // The file codes differ from the stored values: 2 means 100 Mbps, 1 means 10 Mbps and
            // anything else means auto.
            int speedInt = reader.ReadInt32();
            if (2 == speedInt)
            {
                Speed = Ethernet.SpeedHundredMbps;
            }
            else if (1 == speedInt)
            {
                Speed = Ethernet.SpeedTenMbps;
            }
            else
            {
                Speed = Ethernet.SpeedAuto;
            }

            int duplexInt = reader.ReadInt32();
            // Duplex codes work the same way: 2 is half, 1 is full and anything else is auto.
            if (2 == duplexInt)
            {
                Duplex = Ethernet.DuplexHalf;
            }
            else if (1 == duplexInt)
            {
                Duplex = Ethernet.DuplexFull;
            }
            else
            {
                Duplex = Ethernet.DuplexAuto;
            }

            int timout_ms = reader.ReadInt32();
            // A zero timeout doubles as the switch that turns Modbus TCP off; any other value
            // turns it on.
            if (0 == timout_ms)
            {
                IsModbusTCP = false;
            }
            else
            {
                IsModbusTCP = true;
            }
            // Milliseconds become whole seconds by integer division and are raised to at least
            // Constants.Ethernet_MinModbusTimeout. For example, 2500 ms gives 2 before the minimum
            // is applied.
            ModbusTimeout = Math.Max(Constants.Ethernet_MinModbusTimeout, timout_ms / 1000);

            return;

        }

        /// <summary>
        /// Sets both table sizes to their defaults first, so a file older than version 4 or a
        /// failed read leaves them there. A version 4 file carries one Int32, which feeds both
        /// sizes.
        /// </summary>
        public void ImportJ1939IOTableSizes(System.IO.BinaryReader reader, int version)
        {
            InputPointsSize = InputPointsSizeDefault;
            OutputPointsSize = OutputPointsSizeDefault;

            // if version is at least version 4, read I/o tables
            if (version >= 4)
            {
                try
                {
                    int inputPointsSize = reader.ReadInt32();

                    // Clamp to max if larger or min if smaller
                    if (inputPointsSize > UInt16.MaxValue)
                    {
                        // Clamped into the UInt16 range before the cast so the cast cannot wrap:
                        // 70000 becomes 65535 and -5 becomes 0.
                        inputPointsSize = UInt16.MaxValue;
                    }
                    else if (inputPointsSize < 0)
                    {
                        inputPointsSize = 0;
                    }

                    UInt16 inputPointsSize_uint16 = (UInt16)inputPointsSize;

                    // Each size takes the read value capped at its own default: 498 gives Input
                    // 498 and Output 496, and 65535 gives 500 and 496.
                    InputPointsSize = (inputPointsSize_uint16 <= InputPointsSizeDefault) ?
                        inputPointsSize_uint16 : InputPointsSizeDefault;

                    OutputPointsSize =
                        (inputPointsSize_uint16 <= OutputPointsSizeDefault) ?
                        inputPointsSize_uint16 : OutputPointsSizeDefault;
                }
                catch (Exception)
                {
                    // A failed read, such as reading past the end of the stream, is logged, and
                    // the defaults set above remain.
                    EventLog.Instance.Log(this.GetType().Name + ".ImportJ1939IOTableSizes encountered an exception. Using defaults.");
                }
            }
        }

        #endregion
    }


}
