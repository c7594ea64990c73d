using SelraNia.Models;
using SelraNia.USB.Operations;
using SelraNia.USB.Structures;
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;


namespace SelraNia.ViewModels
{
    public sealed class BwEnetToJ1939WorkspaceVM : BaseWorkspaceVM
    {
        /// <summary>
        /// singleton instance access
        /// </summary>
        public static BwEnetToJ1939WorkspaceVM Instance { get { return _instance.Value; } }

        #region Construction

        /// <summary>
        /// constructor
        /// </summary>
        private BwEnetToJ1939WorkspaceVM()
        {
            _bwayModel = Resources.Constants.BwModel_EnetToJ1939;
            
            // underlying data model storage
            _bridgeWay = new BwEthernetToJ1939();

            // viewmodel pointers
            _configVM = new EnetToJ1939ConfigVM();
            _statusVM = new EnetToJ1939StatusVM();

            // single property values injected into style template
            _propertyValues["BillboardConfig"] = string.Format("Ethernet-J1939 BridgeWay Configuration");
            _propertyValues["BillboardStatus"] = string.Format("Ethernet-J1939 BridgeWay Status");
            _propertyValues["UserManualTitle"] = string.Format("Ethernet-J1939 BridgeWay User Manual");
            _propertyValues["UserManualLocation"] = string.Format("{0}/Resources/XPS/BW4031 Enet-J1939 User Manual.xps", AppDomain.CurrentDomain.BaseDirectory);

            // control definition templates injected into style template subviews
            _propertyValues["ConfigView"] = ((EnetToJ1939ConfigVM)_configVM).ConfigView;
            _propertyValues["StatusView"] = ((EnetToJ1939StatusVM)_statusVM).StatusView;

            // get startup defaults from underlying model
            CurrentVM = _configVM;
            // This runs last because TransferConfigToVM reads _configVM. It also leaves the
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

            // The sizes are read from the view model after the clone, so this must follow Clone.
            // The J1939 tables always mirror the Ethernet point sizes: for example,
            // InputPointsSize 64 gives InputTableSize 64.
            var configVM = (EnetToJ1939ConfigVM)_configVM;
            configVM.J1939Config.InputTableSize = configVM.EthernetConfig.InputPointsSize;
            configVM.J1939Config.OutputTableSize = configVM.EthernetConfig.OutputPointsSize;

            // Any Ethernet setup that is not EtherNet/IP is treated as Modbus TCP.
            if (configVM.EthernetConfig.IsEthernetIP)
                configVM.J1939Config.ServerInterfaceType = J1939ConfigVM.ServerType.EtherNetIP;
            else
                configVM.J1939Config.ServerInterfaceType = J1939ConfigVM.ServerType.ModbusTCP;

            // mark config dirty
            _configVM.ConfigurationChanged = true;
        }

        /// <summary>
        /// check VMs for valid configuration
        /// </summary>
        public override bool IsConfigurationValid()
        {
            return ((EnetToJ1939ConfigVM)_configVM).IsConfigurationValid();
        }

        #endregion

        #region Workspace .bwz File Persistence

        /// <summary>
        /// Serialize workspace config to file
        /// </summary>
        public override void Serialize(XmlWriter writer, XmlSerializerNamespaces xmlNameSpace)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(BwEthernetToJ1939), string.Empty);
            xmlSerializer.Serialize(writer, _bridgeWay, xmlNameSpace);
        }

        /// <summary>
        /// Deserialize workspace config from file
        /// </summary>
        public override void Deserialize(XmlReader reader)
        {
            // The type and the empty default namespace must match Serialize, or saved files will
            // not read back.
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(BwEthernetToJ1939), string.Empty);
            var _tempConfig = (BwEthernetToJ1939)_bridgeWay;
            // The result is copied into the existing model, so _bridgeWay keeps its identity. If
            // Deserialize throws, the model is left as it was.
            _tempConfig.Clone((BwEthernetToJ1939)xmlSerializer.Deserialize(reader));
            TransferConfigToVM(_tempConfig);
        }

        #endregion

        /// <summary>
        /// import BW config from connected BW unit
        /// </summary>
        public override bool Import(BinaryReader reader, int version, int serverType, int clientType)
        {
            var bw = (BwEthernetToJ1939)_bridgeWay;

            // Both point counts passed to the client import are fixed at 32 here, whereas the
            // Modbus-J1939 workspace passes 0.
            int usbClientPointsSending = 32;
            int usbClientPointsReceiving = 32;

            // This Int32 must still be read so that the following fields line up.
            reader.ReadInt32(); // skip past BW code, can ignore
            // Reset first, so settings the stream does not carry keep their defaults.
            bw.StandardConfig();
            var usbClient = bw.ClientInterface;
            var usbServer = bw.ServerInterface;
            // The client block comes first in this stream. It also yields the byte swap flag that
            // the server side takes below.
            usbClient.Import(reader, version, usbClientPointsSending, usbClientPointsReceiving, out bool usbUnitImportedAsByteSwapped);
            usbServer.Import(reader);
            usbServer.IsSwapBytesEnabled = usbUnitImportedAsByteSwapped;
            // The J1939 table sizes follow the server block in the stream, so this call must stay
            // after usbServer.Import.
            usbServer.ImportJ1939IOTableSizes(reader, version);

            // refresh vm by cloning from source
            TransferConfigToVM(_bridgeWay);

            ((EnetToJ1939ConfigVM)_configVM).J1939Config.InputRegistersOnly = false;
            ((EnetToJ1939ConfigVM)_configVM).J1939Config.OutputRegistersOnly = false;

            // This always reports true. Reader failures surface as exceptions.
            return true;
        }

        /// <summary>
        /// construct and return the operation instance for writing BridgeWay pending config
        /// </summary>
        public override OperationBase WritePendingConfig(string workspacePath)
        {
            var bridgeWay = (BwEthernetToJ1939)_bridgeWay;

            Config_Ethernet serverConfig = new Config_Ethernet();
            bridgeWay.ServerInterface.SaveToStructure(ref serverConfig);

            Config_J1939 clientConfig = new Config_J1939();
            bridgeWay.ClientInterface.SaveToStructure(ref clientConfig);

            var op = new OpWritePendingConfigEnetJ1939(serverConfig, clientConfig, workspacePath);
            // Null means the commands could not be prepared, and callers must check for it.
            if (op.PrepareCommands())
                return op;

            return null;
        }

        /// <summary>
        /// load workspace configuration from BridgeWay unit
        /// </summary>
        public override void LoadConfig(MemoryStream serverConfig, MemoryStream clientConfig, bool workspaceLoadedFromBridgeWay)
        {
            // will load pgn switch values from CSV file only if workspace not loaded from BridgeWay
            if (!workspaceLoadedFromBridgeWay)
                StandardConfig();

            // When the workspace came from the unit, no reset is done, so a side whose Load fails
            // keeps the values already in the model.
            var _tempConfig = (BwEthernetToJ1939)_bridgeWay;

            Config_Ethernet ethernetConfig = new Config_Ethernet();
            if (ethernetConfig.Load(serverConfig))
                _tempConfig.ServerInterface.LoadFromStructure(ethernetConfig);

            // PGN switch values are taken from the CSV only for workspaces not read from the unit.
            bool loadPgnSwitchesFromCsv = !workspaceLoadedFromBridgeWay;
            Config_J1939 j1939Config = new Config_J1939();
            if (j1939Config.Load(clientConfig))
                _tempConfig.ClientInterface.LoadFromStructure(j1939Config, loadPgnSwitchesFromCsv);
            
            // refresh vm by cloning from source
            TransferConfigToVM(_bridgeWay);
        }

        /// <summary>
        /// start periodic updates
        /// </summary>
        public override void StartStatusUpdates()
        {
            ((EnetToJ1939StatusVM)_statusVM).StartStatusUpdates();
        }

        /// <summary>
        /// stop periodic updates
        /// </summary>
        public override void StopStatusUpdates()
        {
            ((EnetToJ1939StatusVM)_statusVM).StopStatusUpdates();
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
        /// Lazy&lt;T&gt; in its default mode is thread-safe, so exactly one instance is built, on
        /// first access.
        /// </summary>
        private static readonly Lazy<BwEnetToJ1939WorkspaceVM> _instance = new Lazy<BwEnetToJ1939WorkspaceVM>(
            () => { return new BwEnetToJ1939WorkspaceVM(); });

        #endregion
    }
}
