using SelraNia.Models;
using SelraNia.USB.Operations;
using SelraNia.USB.Structures;
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;


namespace SelraNia.ViewModels
{
    /// <summary>
    /// Only one instance per gateway type exists: the constructor is private, so code gets it
    /// through Instance.
    /// </summary>
    public sealed class BwEnetToDnetWorkspaceVM : BaseWorkspaceVM
    {
        /// <summary>
        /// singleton instance access
        /// </summary>
        public static BwEnetToDnetWorkspaceVM Instance { get { return _instance.Value; } }

        #region Construction

        /// <summary>
        /// constructor
        /// </summary>
        private BwEnetToDnetWorkspaceVM()
        {
            _bwayModel = Resources.Constants.BwModel_EnetToDeviceNet;

            // underlying data model storage
            _bridgeWay = new BwEthernetToDeviceNet();

            // viewmodel pointers
            _configVM = new EnetToDnetConfigVM();
            // Both sub view models must exist before their views are copied into _propertyValues
            // below, and before StandardConfig, which works through _configVM.
            _statusVM = new EnetToDnetStatusVM();

            // single property values injected into style template
            _propertyValues["BillboardConfig"] = string.Format("Ethernet-DeviceNet BridgeWay Configuration");
            _propertyValues["BillboardStatus"] = string.Format("Ethernet-DeviceNet BridgeWay Status");
            _propertyValues["UserManualTitle"] = string.Format("Ethernet-DeviceNet BridgeWay User Manual");
            _propertyValues["UserManualLocation"] = string.Format("{0}/Resources/XPS/BW4030 Enet-DNet User Manual.xps", AppDomain.CurrentDomain.BaseDirectory);

            // control definition templates injected into style template subviews
            _propertyValues["ConfigView"] = ((EnetToDnetConfigVM)_configVM).ConfigView;
            _propertyValues["StatusView"] = ((EnetToDnetStatusVM)_statusVM).StatusView;

            // get startup defaults from underlying model
            CurrentVM = _configVM;
            // This runs last because TransferConfigToVM needs _configVM. It also leaves the
            // configuration marked changed from the start.
            StandardConfig();
        }

        #endregion

        #region _VM Usage

        /// <summary>
        /// transfer config from underlying model to view models
        /// </summary>
        public override void TransferConfigToVM(SelraNia.Interfaces.IBridgeWay source)
        {
            // refresh vm by cloning from source
            _configVM.BridgeWayI.Clone(source);

            // mark config dirty
            _configVM.ConfigurationChanged = true;
        }

        /// <summary>
        /// check VMs for valid configuration
        /// </summary>
        public override bool IsConfigurationValid()
        {
            return ((EnetToDnetConfigVM)_configVM).IsConfigurationValid();
        }

        #endregion

        #region Workspace .bwz File Persistence

        /// <summary>
        /// Serialize workspace config to file
        /// </summary>
        public override void Serialize(XmlWriter writer, XmlSerializerNamespaces xmlNameSpace)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(BwEthernetToDeviceNet), string.Empty);
            xmlSerializer.Serialize(writer, _bridgeWay, xmlNameSpace);
        }

        /// <summary>
        /// Deserialize workspace config from file
        /// </summary>
        public override void Deserialize(XmlReader reader)
        {
            // The type and the empty default namespace must match Serialize, or files written
            // there will not read back.
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(BwEthernetToDeviceNet), string.Empty);
            var _tempConfig = (BwEthernetToDeviceNet)_bridgeWay;
            // The result is copied into the existing model instead of replacing it, so _bridgeWay
            // stays the same object. If Deserialize throws on bad XML, Clone is never reached and
            // the model is unchanged.
            _tempConfig.Clone((BwEthernetToDeviceNet)xmlSerializer.Deserialize(reader));
            TransferConfigToVM(_tempConfig);
        }

        #endregion

        /// <summary>
        /// import BW config from connected BW unit
        /// </summary>
        public override bool Import(BinaryReader reader, int version, int serverType, int clientType)
        {
            var usbBridgeWay = (BwEthernetToDeviceNet)_bridgeWay;

            // Fields are read in stream order. This Int32 must be consumed even though it is
            // unused, or every later field is read four bytes early.
            reader.ReadInt32(); // skip past BW code, can ignore
            // Reset first, so any setting the unit's data does not supply keeps its default.
            usbBridgeWay.StandardConfig();
            // load client config and determine endian order
            usbBridgeWay.ClientInterface.Import(reader, version, out bool usbUnitImportedAsByteSwapped);
            // The server block follows the client block in the stream. The byte swap flag is only
            // known after the client import, so it is copied to the server side afterwards.
            usbBridgeWay.ServerInterface.Import(reader);
            usbBridgeWay.ServerInterface.IsSwapBytesEnabled = usbUnitImportedAsByteSwapped;

            // refresh vm by cloning from source
            TransferConfigToVM(_bridgeWay);

            // This always reports true. A short stream shows up as an exception from the reader,
            // not as false.
            return true;
        }

        /// <summary>
        /// construct and return the operation instance for writing BridgeWay pending config
        /// </summary>
        public override OperationBase WritePendingConfig(string workspacePath)
        {
            var bridgeWay = (BwEthernetToDeviceNet)_bridgeWay;

            Config_Ethernet serverConfig = new Config_Ethernet();
            bridgeWay.ServerInterface.SaveToStructure(ref serverConfig);

            Config_DeviceNet clientConfig = new Config_DeviceNet();
            bridgeWay.ClientInterface.SaveToStructure(ref clientConfig);

            var op = new OpWritePendingConfigEnetDnet(serverConfig, clientConfig, workspacePath);
            // Null is returned when the commands cannot be prepared, so callers must check before
            // running the operation.
            if (op.PrepareCommands())
                return op;

            return null;
        }

        /// <summary>
        /// load workspace configuration from BridgeWay unit
        /// </summary>
        public override void LoadConfig(MemoryStream serverConfig, MemoryStream clientConfig, bool workspaceLoadedFromBridgeWay)
        {
            // The model is reset every time, so a side whose structure fails to Load keeps
            // standard values rather than earlier ones.
            StandardConfig();
            var _tempConfig = (BwEthernetToDeviceNet)_bridgeWay;

            Config_Ethernet ethernetConfig = new Config_Ethernet();
            if (ethernetConfig.Load(serverConfig))
                _tempConfig.ServerInterface.LoadFromStructure(ethernetConfig);

            Config_DeviceNet dnetConfig = new Config_DeviceNet();
            if (dnetConfig.Load(clientConfig))
                _tempConfig.ClientInterface.LoadFromStructure(dnetConfig);

            // refresh vm by cloning from source
            TransferConfigToVM(_bridgeWay);
        }

        /// <summary>
        /// start periodic updates
        /// </summary>
        public override void StartStatusUpdates()
        {
            ((EnetToDnetStatusVM)_statusVM).StartStatusUpdates();
        }

        /// <summary>
        /// stop periodic updates
        /// </summary>
        public override void StopStatusUpdates()
        {
            ((EnetToDnetStatusVM)_statusVM).StopStatusUpdates();
        }

        /// <summary>
        /// reset underlying model and sub-VMs to their standard configurations
        /// </summary>
        public void StandardConfig()
        {
            _bridgeWay.StandardConfig();
            TransferConfigToVM(_bridgeWay);
        }

        #region Member Data

        /// <summary>
        /// Lazy&lt;T&gt; in its default mode is thread-safe, so the constructor runs once, on first
        /// access to Instance, even under concurrent access.
        /// </summary>
        private static readonly Lazy<BwEnetToDnetWorkspaceVM> _instance = new Lazy<BwEnetToDnetWorkspaceVM>(
            () => { return new BwEnetToDnetWorkspaceVM(); });

        #endregion
    }
}
