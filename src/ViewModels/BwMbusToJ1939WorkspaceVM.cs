using SelraNia.Models;
using SelraNia.USB.Operations;
using SelraNia.USB.Structures;
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;


namespace SelraNia.ViewModels
{
    public class BwMbusToJ1939WorkspaceVM : BaseWorkspaceVM
    {
        /// <summary>
        /// singleton instance access
        /// </summary>
        public static BwMbusToJ1939WorkspaceVM Instance { get { return _instance.Value; } }

        #region Construction

        /// <summary>
        /// constructor
        /// </summary>
        private BwMbusToJ1939WorkspaceVM()
        {
            _bwayModel = Resources.Constants.BwModel_RtuToJ1939;

            // underlying data model storage
            _bridgeWay = new BwModbusToJ1939();

            // viewmodel pointers
            _configVM = new MbusToJ1939ConfigVM();
            _statusVM = new MbusToJ1939StatusVM();

            // single property values injected into style template
            _propertyValues["BillboardConfig"] = string.Format("Modbus-J1939 BridgeWay Configuration");
            _propertyValues["BillboardStatus"] = string.Format("Modbus-J1939 BridgeWay Gateway Status");
            _propertyValues["UserManualTitle"] = string.Format("Modbus-J1939 BridgeWay User Manual");
            _propertyValues["UserManualLocation"] = string.Format("{0}/Resources/XPS/BW2031 RTU-J1939 User Manual.xps", AppDomain.CurrentDomain.BaseDirectory);

            // control definition templates injected into style template subviews
            _propertyValues["ConfigView"] = ((MbusToJ1939ConfigVM)_configVM).ConfigView;
            _propertyValues["StatusView"] = ((MbusToJ1939StatusVM)_statusVM).StatusView;

            // get startup defaults from underlying model
            CurrentVM = _configVM;
            // This runs last because TransferConfigToVM works through _configVM. It also leaves
            // the configuration marked changed.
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

            // The sizes are taken from the view model after Clone, so the order matters. The J1939
            // tables always mirror the Modbus point sizes: for example, OutputPointsSize 32 gives
            // OutputTableSize 32.
            var configVM = (MbusToJ1939ConfigVM)_configVM;
            configVM.J1939Config.InputTableSize = configVM.ModbusConfig.InputPointsSize;
            configVM.J1939Config.OutputTableSize = configVM.ModbusConfig.OutputPointsSize;
            // This is always Modbus for this model, whatever the cloned source held.
            configVM.J1939Config.ServerInterfaceType = J1939ConfigVM.ServerType.Modbus;

            // mark config dirty
            _configVM.ConfigurationChanged = true;
        }

        /// <summary>
        /// check VMs for valid configuration
        /// </summary>
        public override bool IsConfigurationValid()
        {
            return ((MbusToJ1939ConfigVM)_configVM).IsConfigurationValid();
        }

        #endregion

        #region Workspace .bwz File Persistence

        /// <summary>
        /// Serialize workspace config to file
        /// </summary>
        public override void Serialize(XmlWriter writer, XmlSerializerNamespaces xmlNameSpace)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(BwModbusToJ1939), string.Empty);
            xmlSerializer.Serialize(writer, _bridgeWay, xmlNameSpace);
        }

        /// <summary>
        /// Deserialize workspace config from file
        /// </summary>
        public override void Deserialize(XmlReader reader)
        {
            // The type and the empty default namespace must match Serialize, or saved files will
            // not read back.
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(BwModbusToJ1939), string.Empty);
            var _tempConfig = (BwModbusToJ1939)_bridgeWay;
            // The result is copied into the existing model, so _bridgeWay keeps its identity. If
            // Deserialize throws, the model is unchanged.
            _tempConfig.Clone((BwModbusToJ1939)xmlSerializer.Deserialize(reader));

            // mark config dirty
            TransferConfigToVM(_tempConfig);
        }

        #endregion

        /// <summary>
        /// import BW config from connected BW unit
        /// </summary>
        public override bool Import(BinaryReader reader, int version, int serverType, int clientType)
        {
            var bw = (BwModbusToJ1939)_bridgeWay;

            ((MbusToJ1939ConfigVM)_configVM).J1939Config.ServerInterfaceType = J1939ConfigVM.ServerType.Modbus;
            // Unlike the Ethernet-J1939 workspace, both point counts passed to the client import
            // are 0 here.
            int usbClientPointsSending = 0;
            int usbClientPointsReceiving = 0;

            // This Int32 must still be read so that the following fields line up.
            reader.ReadInt32(); // skip past BW code, can ignore
            // Reset first, so settings the stream does not carry keep their defaults.
            bw.StandardConfig();
            var usbServer = bw.ServerInterface;
            // Here the server block comes before the client block, the reverse of the Ethernet
            // workspaces. serverType and clientType go only to this import.
            usbServer.Import(reader, version, serverType, clientType);
            var usbClient = bw.ClientInterface;
            usbClient.Import(reader, version, usbClientPointsSending, usbClientPointsReceiving, out bool usbUnitImportedAsByteSwapped);
            // The byte swap flag is only known after the client import, so it is applied to the
            // server side last.
            usbServer.IsSwapBytesEnabled = usbUnitImportedAsByteSwapped;

            // refresh vm by cloning from source
            TransferConfigToVM(_bridgeWay);

            ((MbusToJ1939ConfigVM)_configVM).J1939Config.InputRegistersOnly = false;
            ((MbusToJ1939ConfigVM)_configVM).J1939Config.OutputRegistersOnly = false;

            // This always reports true. Reader failures surface as exceptions.
            return true;
        }

        /// <summary>
        /// construct and return the operation instance for writing BridgeWay pending config
        /// </summary>
        public override OperationBase WritePendingConfig(string workspacePath)
        {
            var bridgeWay = (BwModbusToJ1939)_bridgeWay;

            Config_Modbus serverConfig = new Config_Modbus();
            bridgeWay.ServerInterface.SaveToStructure(ref serverConfig);

            Config_J1939 clientConfig = new Config_J1939();
            bridgeWay.ClientInterface.SaveToStructure(ref clientConfig);

            var op = new OpWritePendingConfigMbusJ1939(serverConfig, clientConfig, workspacePath);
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

            // Without a reset for a workspace read from the unit, a side whose Load fails keeps
            // the values already in the model.
            var _tempConfig = (BwModbusToJ1939)_bridgeWay;

            Config_Modbus modbusConfig = new Config_Modbus();
            if (modbusConfig.Load(serverConfig))
                _tempConfig.ServerInterface.LoadFromStructure(modbusConfig);

            // PGN switch values come from the CSV only when the workspace was not read from the
            // unit.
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
            ((MbusToJ1939StatusVM)_statusVM).StartStatusUpdates();
        }

        /// <summary>
        /// stop periodic updates
        /// </summary>
        public override void StopStatusUpdates()
        {
            ((MbusToJ1939StatusVM)_statusVM).StopStatusUpdates();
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
        /// access to Instance.
        /// </summary>
        private static readonly Lazy<BwMbusToJ1939WorkspaceVM> _instance = new Lazy<BwMbusToJ1939WorkspaceVM>(
            () => { return new BwMbusToJ1939WorkspaceVM(); });

        #endregion
    }
}
