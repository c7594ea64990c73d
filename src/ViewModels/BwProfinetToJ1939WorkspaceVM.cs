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
    public sealed class BwProfinetToJ1939WorkspaceVM : BaseWorkspaceVM
    {
        /// <summary>
        /// singleton instance access
        /// </summary>
        public static BwProfinetToJ1939WorkspaceVM Instance { get { return _instance.Value; } }

        #region Construction

        /// <summary>
        /// constructor
        /// </summary>
        private BwProfinetToJ1939WorkspaceVM()
        {
            _bwayModel = Resources.Constants.BwModel_ProfinetToJ1939;

            // underlying data model storage
            _bridgeWay = new BwProfinetToJ1939();

            // viewmodel pointers
            _configVM = new ProfinetToJ1939ConfigVM();
            _statusVM = new ProfinetToJ1939StatusVM();

            // single property values injected into style template
            _propertyValues["BillboardConfig"] = string.Format("PROFINET-J1939 BridgeWay Configuration");
            _propertyValues["BillboardStatus"] = string.Format("PROFINET-J1939 BridgeWay Status");
            _propertyValues["UserManualTitle"] = string.Format("PROFINET-J1939 BridgeWay User Manual");
            _propertyValues["UserManualLocation"] = string.Format("{0}/Resources/XPS/Profinet To J1939 Next Gen BridgeWay User Manual.xps", AppDomain.CurrentDomain.BaseDirectory);

            // control definition templates injected into style template subviews
            _propertyValues["ConfigView"] = ((ProfinetToJ1939ConfigVM)_configVM).ConfigView;
            _propertyValues["StatusView"] = ((ProfinetToJ1939StatusVM)_statusVM).StatusView;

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

            // The sizes are read from the view model after the clone, so this must follow Clone.
            // The J1939 tables always mirror the PROFINET point sizes: for example,
            // InputPointsSize 16 gives InputTableSize 16.
            var configVM = (ProfinetToJ1939ConfigVM)_configVM;
            configVM.J1939Config.InputTableSize = configVM.ProfinetConfig.InputPointsSize;
            configVM.J1939Config.OutputTableSize = configVM.ProfinetConfig.OutputPointsSize;

            // mark config dirty
            _configVM.ConfigurationChanged = true;
        }

        /// <summary>
        /// check VMs for valid configuration
        /// </summary>
        public override bool IsConfigurationValid()
        {
            return ((ProfinetToJ1939ConfigVM)_configVM).IsConfigurationValid();
        }

        #endregion

        #region Workspace .bwz File Persistence

        /// <summary>
        /// Serialize workspace config to file
        /// </summary>
        public override void Serialize(XmlWriter writer, XmlSerializerNamespaces xmlNameSpace)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(BwProfinetToJ1939), string.Empty);
            xmlSerializer.Serialize(writer, _bridgeWay, xmlNameSpace);
        }

        /// <summary>
        /// Deserialize workspace config from file
        /// </summary>
        public override void Deserialize(XmlReader reader)
        {
            // The type and the empty default namespace must match Serialize, or saved files will
            // not read back.
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(BwProfinetToJ1939), string.Empty);
            var _tempConfig = (BwProfinetToJ1939)_bridgeWay;
            // The result is copied into the existing model, so _bridgeWay keeps its identity. If
            // Deserialize throws on bad XML, the model is unchanged.
            _tempConfig.Clone((BwProfinetToJ1939)xmlSerializer.Deserialize(reader));
            TransferConfigToVM(_tempConfig);
        }

        #endregion

        /// <summary>
        /// construct and return the operation instance for writing BridgeWay pending config
        /// </summary>
        public override OperationBase WritePendingConfig(string workspacePath)
        {
            var bridgeWay = (BwProfinetToJ1939)_bridgeWay;

            Config_Profinet serverConfig = new Config_Profinet();
            bridgeWay.ServerInterface.SaveToStructure(ref serverConfig);

            Config_J1939 clientConfig = new Config_J1939();
            bridgeWay.ClientInterface.SaveToStructure(ref clientConfig);

            var op = new OpWritePendingConfigProfinetJ1939(serverConfig, clientConfig, workspacePath);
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
            // Reset only when no workspace was read from the unit, as the Ethernet-J1939 and
            // Modbus-J1939 workspaces do, so the restored J1939 points are kept.
            if (!workspaceLoadedFromBridgeWay)
                StandardConfig();

            var _tempConfig = (BwProfinetToJ1939)_bridgeWay;
            Config_Profinet profinetConfig = new Config_Profinet();
            if (profinetConfig.Load(serverConfig))
                _tempConfig.ServerInterface.LoadFromStructure(profinetConfig);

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
            ((ProfinetToJ1939StatusVM)_statusVM).StartStatusUpdates();
        }

        /// <summary>
        /// stop periodic updates
        /// </summary>
        public override void StopStatusUpdates()
        {
            ((ProfinetToJ1939StatusVM)_statusVM).StopStatusUpdates();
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
        private static readonly Lazy<BwProfinetToJ1939WorkspaceVM> _instance = new Lazy<BwProfinetToJ1939WorkspaceVM>(
            () => { return new BwProfinetToJ1939WorkspaceVM(); });

        #endregion
    }
}
