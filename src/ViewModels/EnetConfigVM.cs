/*
 * Exposes an Ethernet model object to the UI as bindable properties, and each property follows the
 * same pattern. The getter reads the wrapped Ethernet object, and the setter passes a local copy
 * to the base Set with a callback that writes the model and flags the shared workspace as unsaved.
 * Speed and duplex are shown as indexes mapped to model constants. Validation comes from
 * DataAnnotations attributes and static CustomValidation methods that read sibling properties, so
 * the protocol flags and the DeviceNet client flag decide which I/O size ranges apply.
 * IsConfigurationValid logs the combined errors and reports the outcome.
 */
using SelraNia.Models;
using System;
using System.Text.RegularExpressions;
using System.Windows;

namespace SelraNia.ViewModels
{
    public class EnetConfigVM : UserInputVM
    {
        #region Constants
        /// <summary>
        /// Returned by ValidateNetworkProtocols when both protocol flags are off.
        /// </summary>
        private const string _errorNetworkProtocol = "At least one network protocol must be selected.";
        private const string _errorHostNameFormat = "Hostname must begin with a letter and cannot end with a hyphen.";
        /// <summary>
        /// StringLength fills {0} with the property name, since Hostname has no Display attribute,
        /// and {1} with the maximum length, 64.
        /// </summary>
        private const string _errorHostNameLength = "{0} must be between {1} characters or less.";
        /// <summary>
        /// Range fills {0} with the display name and {1} and {2} with the minimum and maximum
        /// timeout.
        /// </summary>
        private const string _errorModbusTcpTimeout = "{0} must be between {1} and {2} seconds.";
        #endregion

        public EnetConfigVM(Ethernet ethernet)
        {
            EthernetConfig = ethernet;
        }

        /// <summary>
        /// Write-only trigger: the value is discarded, and a notification with a null property name
        /// asks bindings to refresh every property.
        /// </summary>
        public bool ConfigurationChanged
        {
            set
            {
                RaisePropertyChanged(null);
            }
        }

        /// <summary>
        /// Reads and writes the global WorkspaceManager flag, so it is shared with every other view
        /// model using it.
        /// </summary>
        public bool IsChanged
        {
            get { return WorkspaceManager.Instance.HasUnsavedChanges; }
            set { WorkspaceManager.Instance.HasUnsavedChanges = value; }
        }

        public Ethernet EthernetConfig { get; internal set; }

        /// <summary>
        /// Indicates whether the device is also a device net scanner.  This flag is used
        /// for I/O size validation.
        /// </summary>
        public bool HasDeviceNetClient
        {
            get { return _hasDeviceNetClient; }
            set { Set(ref _hasDeviceNetClient, value); }
        }
        /// <summary>
        /// Backed by its own field instead of the model, so it lives only in this view model, and
        /// its setter does not touch IsChanged.
        /// </summary>
        private bool _hasDeviceNetClient;

        /// <summary>
        /// Both protocol flags carry the same rule and each names the other in DependsOn, because
        /// the rule concerns the pair.
        /// </summary>
        [System.ComponentModel.DataAnnotations.CustomValidation(typeof(EnetConfigVM), "ValidateNetworkProtocols")]
        [ViewModels.ValidateOnPropertyChanged]
        [Mvvm.DependsOn("IsModbusTCP")]
        public bool IsEthernetIP
        {
            get { return EthernetConfig.IsEthernetIP; }
            set
            {
                // Set gets a local copy because the value lives in the model; the callback is what
                // stores the new flag in EthernetConfig and marks the workspace unsaved.
                Mvvm.ObservableObject.PropertyChangedCallback<bool> action = (oldVal, newVal) => { EthernetConfig.IsEthernetIP = newVal; IsChanged = true; };
                bool current = EthernetConfig.IsEthernetIP;
                Set<bool>(ref current, value, action, "IsEthernetIP");
            }
        }

        [System.ComponentModel.DataAnnotations.CustomValidation(typeof(EnetConfigVM), "ValidateNetworkProtocols")]
        [ViewModels.ValidateOnPropertyChanged]
        [Mvvm.DependsOn("IsEthernetIP")]
        public bool IsModbusTCP
        {
            get { return EthernetConfig.IsModbusTCP; }
            set
            {
                Mvvm.ObservableObject.PropertyChangedCallback<bool> action = (oldVal, newVal) => { EthernetConfig.IsModbusTCP = newVal; IsChanged = true; };
                bool current = EthernetConfig.IsModbusTCP;
                Set<bool>(ref current, value, action, "IsModbusTCP");
            }
        }
        /// <summary>
        /// Checks the pair rather than the value argument. It fails only when IsEthernetIP and
        /// IsModbusTCP are both false, and reports the error against both member names; returning
        /// null means success.
        /// </summary>
        public static System.ComponentModel.DataAnnotations.ValidationResult ValidateNetworkProtocols(object value, System.ComponentModel.DataAnnotations.ValidationContext validationContext)
        {
            // The instance under validation comes from the context, because the rule needs the
            // other flag, which value does not carry.
            EnetConfigVM vm = validationContext.ObjectInstance as EnetConfigVM;
            if (!vm.IsEthernetIP && !vm.IsModbusTCP)
            {
                return new System.ComponentModel.DataAnnotations.ValidationResult(_errorNetworkProtocol, new string[] { "IsEthernetIP", "IsModbusTCP" });
            }
            return null;
        }

        public bool IsSwapBytesEnabled
        {
            get { return EthernetConfig.IsSwapBytesEnabled; }
            set
            {
                Mvvm.ObservableObject.PropertyChangedCallback<bool> action = (oldVal, newVal) => { EthernetConfig.IsSwapBytesEnabled = newVal; IsChanged = true; };
                bool current = EthernetConfig.IsSwapBytesEnabled;
                Set<bool>(ref current, value, action, "IsSwapBytesEnabled");
            }
        }

        public bool IsDHCP
        {
            get { return EthernetConfig.IsDHCP; }
            set
            {
                Mvvm.ObservableObject.PropertyChangedCallback<bool> action = (oldVal, newVal) => { EthernetConfig.IsDHCP = newVal; IsChanged = true; };
                bool current = EthernetConfig.IsDHCP;
                Set<bool>(ref current, value, action, "IsDHCP");
            }
        }

        public bool IsACD
        {
            get { return EthernetConfig.IsACD; }
            set
            {
                Mvvm.ObservableObject.PropertyChangedCallback<bool> action = (oldVal, newVal) => { EthernetConfig.IsACD = newVal; IsChanged = true; };
                bool current = EthernetConfig.IsACD;
                Set<bool>(ref current, value, action, "IsACD");
            }
        }

        public int EthernetSpeed
        {
            get
            {
                // Index 0 is auto, 1 is 100 Mbps and 2 is 10 Mbps; any stored value other than the
                // two fixed speeds reads as 0.
                switch (EthernetConfig.Speed)
                {
                    case Ethernet.SpeedTenMbps:
                        return 2;
                    case Ethernet.SpeedHundredMbps:
                        return 1;
                    default:
                        return 0;
                }
            }
            set
            {
                int newValue;
                // Unknown indexes fall to auto; for example, 3 stores SpeedAuto and reads back as
                // 0.
                switch (value)
                {
                    case 1:
                        newValue = Ethernet.SpeedHundredMbps;
                        break;

                    case 2:
                        newValue = Ethernet.SpeedTenMbps;
                        break;

                    default:
                        newValue = Ethernet.SpeedAuto;
                        break;
                }

                Mvvm.ObservableObject.PropertyChangedCallback<int> action = (oldVal, newVal) => { EthernetConfig.Speed = newVal; IsChanged = true; };
                int current = EthernetConfig.Speed;
                // The notification uses the view model's property name, EthernetSpeed, not the
                // model's Speed, so bindings on this property see the change.
                Set<int>(ref current, newValue, action, "EthernetSpeed");
            }
        }

        public int DuplexMode
        {
            get
            {
                // Index 0 is auto, 1 is full and 2 is half duplex; any other stored value reads as
                // 0.
                switch (EthernetConfig.Duplex)
                {
                    case Ethernet.DuplexHalf:
                        return 2;
                    case Ethernet.DuplexFull:
                        return 1;
                    default:
                        return 0;
                }
            }
            set
            {
                int newValue;
                // Unknown indexes fall to DuplexAuto, mirroring the speed mapping.
                switch (value)
                {
                    case 1:
                        newValue = Ethernet.DuplexFull;
                        break;

                    case 2:
                        newValue = Ethernet.DuplexHalf;
                        break;

                    default:
                        newValue = Ethernet.DuplexAuto;
                        break;
                }

                Mvvm.ObservableObject.PropertyChangedCallback<int> action = (oldVal, newVal) => { EthernetConfig.Duplex = newVal; IsChanged = true; };
                int current = EthernetConfig.Duplex;
                Set<int>(ref current, newValue, action, "DuplexMode");
            }
        }

        [System.ComponentModel.DataAnnotations.Range(Resources.Constants.Ethernet_MinModbusTimeout, Resources.Constants.Ethernet_MaxModbusTimeout, ErrorMessage = _errorModbusTcpTimeout)]
        [System.ComponentModel.DataAnnotations.Required(ErrorMessage = "{0} required.")]
        [System.ComponentModel.DataAnnotations.Display(Name = "Modbus TCP Timeout")]
        [ViewModels.ValidateOnPropertyChanged]
        public int ModbusTimeout
        {
            get { return EthernetConfig.ModbusTimeout; }
            set
            {
                Mvvm.ObservableObject.PropertyChangedCallback<int> action = (oldVal, newVal) => { EthernetConfig.ModbusTimeout = newVal; IsChanged = true; };
                int current = EthernetConfig.ModbusTimeout;
                Set<int>(ref current, value, action, "ModbusTimeout");
            }
        }

        /// <summary>
        /// Addresses are held as 32-bit values and passed through to the model unchanged, with no
        /// validation in this class.
        /// </summary>
        public uint IPAddress
        {
            get { return EthernetConfig.IPAddress; }
            set
            {
                Mvvm.ObservableObject.PropertyChangedCallback<uint> action = (oldVal, newVal) => { EthernetConfig.IPAddress = newVal; IsChanged = true; };
                uint current = EthernetConfig.IPAddress;
                Set<uint>(ref current, value, action, "IPAddress");
            }
        }

        public uint SubnetMask
        {
            get { return EthernetConfig.SubnetMask; }
            set
            {
                Mvvm.ObservableObject.PropertyChangedCallback<uint> action = (oldVal, newVal) => { EthernetConfig.SubnetMask = newVal; IsChanged = true; };
                uint current = EthernetConfig.SubnetMask;
                Set<uint>(ref current, value, action, "SubnetMask");
            }
        }

        public uint Gateway
        {
            get { return EthernetConfig.Gateway; }
            set
            {
                Mvvm.ObservableObject.PropertyChangedCallback<uint> action = (oldVal, newVal) => { EthernetConfig.Gateway = newVal; IsChanged = true; };
                uint current = EthernetConfig.Gateway;
                Set<uint>(ref current, value, action, "Gateway");
            }
        }

        /// <summary>
        /// The first character may be anything except a hyphen, digit or space; the rest must be
        /// letters, digits or hyphens, and the lookbehind rejects a trailing hyphen. For example,
        /// "plc-1" and "a" pass, while "1plc" and "plc-" fail. RegularExpressionAttribute and
        /// StringLengthAttribute both treat an empty or null string as valid.
        /// </summary>
        [System.ComponentModel.DataAnnotations.RegularExpression("^[^-0-9 ][-a-zA-Z0-9]*(?<!-)$", ErrorMessage = _errorHostNameFormat)]
        [System.ComponentModel.DataAnnotations.StringLength(64, ErrorMessage = _errorHostNameLength)]
        [ViewModels.ValidateOnPropertyChanged]
        public string Hostname
        {
            get { return EthernetConfig.Hostname; }
            set
            {
                Mvvm.ObservableObject.PropertyChangedCallback<string> action = (oldVal, newVal) => { EthernetConfig.Hostname = newVal; IsChanged = true; };
                string current = EthernetConfig.Hostname;
                Set<string>(ref current, value, action, "Hostname");
            }
        }

        /// <summary>
        /// The allowed range depends on the protocol flags and HasDeviceNetClient, so those are
        /// listed in DependsOn.
        /// </summary>
        [System.ComponentModel.DataAnnotations.CustomValidation(typeof(EnetConfigVM), "ValidateInputPointsSize")]
        [ViewModels.ValidateOnPropertyChanged]
        [Mvvm.DependsOn("IsEthernetIP")]
        [Mvvm.DependsOn("IsModbusTCP")]
        [Mvvm.DependsOn("HasDeviceNetClient")]
        public ushort InputPointsSize
        {
            get { return EthernetConfig.InputPointsSize; }
            set
            {
                Mvvm.ObservableObject.PropertyChangedCallback<ushort> action = (oldVal, newVal) => { EthernetConfig.InputPointsSize = newVal; IsChanged = true; };
                ushort current = EthernetConfig.InputPointsSize;
                Set<ushort>(ref current, value, action, "InputPointsSize");
            }
        }

        public static System.ComponentModel.DataAnnotations.ValidationResult ValidateInputPointsSize(object value, System.ComponentModel.DataAnnotations.ValidationContext validationContext)
        {
            EnetConfigVM vm = validationContext.ObjectInstance as EnetConfigVM;

            // EtherNet/IP limits are the default and are replaced only in the single case tested
            // below.
            ushort minInputSize = Resources.Constants.MinInputTable_EIP;
            ushort maxInputSize = Resources.Constants.MaxInputTable_EIP;

            // Modbus TCP limits apply only when Modbus TCP is the sole protocol and there is no
            // DeviceNet client. Modbus with EtherNet/IP, Modbus alone with a DeviceNet client, and
            // no protocol at all all keep the EtherNet/IP limits.
            if (vm.IsModbusTCP && (!vm.IsEthernetIP && !vm.HasDeviceNetClient) )
            {
                minInputSize = Resources.Constants.MinInputTable_ModbusTCP;
                maxInputSize = Resources.Constants.MaxInputTable_ModbusTCP;
            }

            // Reads the property from the instance instead of the value argument; both bounds are
            // inclusive, and the message shows whichever pair was chosen.
            if (vm.InputPointsSize < minInputSize || vm.InputPointsSize > maxInputSize)
            {
                return new System.ComponentModel.DataAnnotations.ValidationResult(string.Format("Input size must be between {0} and {1}.", minInputSize, maxInputSize));
            }
            return null;
        }

        [System.ComponentModel.DataAnnotations.CustomValidation(typeof(EnetConfigVM), "ValidateOutputPointsSize")]
        [ViewModels.ValidateOnPropertyChanged]
        [Mvvm.DependsOn("IsEthernetIP")]
        [Mvvm.DependsOn("IsModbusTCP")]
        [Mvvm.DependsOn("HasDeviceNetClient")]
        public ushort OutputPointsSize
        {
            get { return EthernetConfig.OutputPointsSize; }
            set
            {
                Mvvm.ObservableObject.PropertyChangedCallback<ushort> action = (oldVal, newVal) => { EthernetConfig.OutputPointsSize = newVal; IsChanged = true; };
                ushort current = EthernetConfig.OutputPointsSize;
                Set<ushort>(ref current, value, action, "OutputPointsSize");
            }
        }

        public static System.ComponentModel.DataAnnotations.ValidationResult ValidateOutputPointsSize(object value, System.ComponentModel.DataAnnotations.ValidationContext validationContext)
        {
            EnetConfigVM vm = validationContext.ObjectInstance as EnetConfigVM;
            // Same defaults as the input size, using the output table limits.
            ushort minOutputSize = Resources.Constants.MinOutputTable_EIP;
            ushort maxOutputSize = Resources.Constants.MaxOutputTable_EIP;

            // Uses the same protocol test as ValidateInputPointsSize, so input and output sizes
            // always switch limits together.
            if (vm.IsModbusTCP && (!vm.IsEthernetIP && !vm.HasDeviceNetClient) )
            {
                minOutputSize = Resources.Constants.MinOutputTable_ModbusTCP;
                maxOutputSize = Resources.Constants.MaxOutputTable_ModbusTCP;
            }

            if (vm.OutputPointsSize < minOutputSize || vm.OutputPointsSize > maxOutputSize)
            {
                return new System.ComponentModel.DataAnnotations.ValidationResult(string.Format("Output size must be between {0} and {1}.", minOutputSize, maxOutputSize));
            }
            return null;
        }

        /// <summary>
        /// Returns false and logs when the base validation reports any error; nothing is corrected
        /// here.
        /// </summary>
        public bool IsConfigurationValid()
        {
            if (!IsValid)
            {
                // Joins the multi-line Error text with spaces so the event log entry stays on one
                // line.
                string errors = Regex.Replace(Error, Environment.NewLine, " ");
                EventLog.Instance.Log(string.Format("Errors in the Ethernet interface configuration. {0}", errors));
                return false;
            }

            return true;
        }
    }
}
