/*
 * Edits the configuration of an Ethernet-to-J1939 gateway through an Ethernet sub-model and a
 * J1939 sub-model, built over the server and client interfaces of the gateway in _bridgeWay. It
 * listens to the Ethernet sub-model and copies its input and output point sizes into the J1939
 * table sizes, so both sides describe tables of the same size. Assigning a new gateway points both
 * sub-models at it and raises a full refresh. The J1939 inputs and outputs pages are passed
 * through from the J1939 sub-model, and unsaved state lives in the WorkspaceManager singleton.
 */
using System.ComponentModel;
using System.Windows.Controls;
using SelraNia.Interfaces;
using SelraNia.Models;
using SelraNia.Mvvm;
using SelraNia.Resources;
using SelraNia.Views;

namespace SelraNia.ViewModels
{
    public class EnetToJ1939ConfigVM : UserInputVM, IConfigVM, IBridgeWayVM
    {

        //private Instance to VM we are going to use 
        private EnetConfigVM _ethernetConfigVM;
        private J1939ConfigVM _j1939ConfigVM;


        //private instance holders
        private BwEthernetToJ1939 _bridgeWay = new BwEthernetToJ1939();
        
        //Views
        private EnetToJ1939ConfigView _configView = new EnetToJ1939ConfigView();
        
        
        private EnetToJ1939ConfigInterfacesView _interfacesView = new EnetToJ1939ConfigInterfacesView();

        public EnetToJ1939ConfigVM()
        {
            _ethernetConfigVM = new EnetConfigVM(_bridgeWay.ServerInterface);
            _j1939ConfigVM = new J1939ConfigVM(_bridgeWay.ClientInterface);
            // The server type is taken once, when the screen is built. A Modbus TCP interface maps
            // to ModbusTCP and anything else maps to EtherNetIP.
            _j1939ConfigVM.ServerInterfaceType = _bridgeWay.ServerInterface.IsModbusTCP ?
                                            J1939ConfigVM.ServerType.ModbusTCP : J1939ConfigVM.ServerType.EtherNetIP;

            _configView.EnetJ1939VM = this;
            _interfacesView.EnetJ1939VM = this;

            // The handler is subscribed once. The BridgeWay setter only changes EthernetConfig on
            // this same instance, so the handler stays attached after a gateway swap.
            _ethernetConfigVM.PropertyChanged += EthernetPropertyChanged;
        }


        public bool ConfigurationChanged
        {
            set
            {
                // Whatever value is given, both sub-models are marked changed and a null property
                // name is raised, which WPF treats as every property changing.
                _ethernetConfigVM.ConfigurationChanged = true;
                _j1939ConfigVM.ConfigurationChanged = true;
                RaisePropertyChanged(null);
            }
        }

        public BwEthernetToJ1939 BridgeWay
        {
            get { return _bridgeWay; }
            set
            {
                Set(ref _bridgeWay, value, (oldVal, newVal) =>
                {
                    _ethernetConfigVM.EthernetConfig = newVal.ServerInterface;
                    _j1939ConfigVM.J1939Config = newVal.ClientInterface;
                    ConfigurationChanged = true;
                });
            }
        }

        public IBridgeWay BridgeWayI
        {
            get { return _bridgeWay; }
            // The cast throws InvalidCastException for any IBridgeWay that is not a
            // BwEthernetToJ1939.
            set { BridgeWay = (BwEthernetToJ1939)value; }
        }

        public EnetConfigVM EthernetConfig
        {
            get { return _ethernetConfigVM; }
        }

        public J1939ConfigVM J1939Config
        {
            get { return _j1939ConfigVM; }
        }

        public UserControl ConfigView
        {
            get { return _configView; }
        }

        public UserControl InterfacesView
        {
            get
            {
                return _interfacesView;
            }
        }
        //pass these sub page views to the main view
        public UserControl InputsView
        { get { return _j1939ConfigVM.InputsView; } }

        public UserControl OutputsView
        { get { return _j1939ConfigVM.OutputsView; } }

        public bool IsChanged
        {
            // This is the workspace-wide flag, so it is shared with every other user of
            // WorkspaceManager.Instance.
            get { return WorkspaceManager.Instance.HasUnsavedChanges; }
            set { WorkspaceManager.Instance.HasUnsavedChanges = value; }
        }

        void EthernetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the two size names are acted on. For example, InputPointsSize becoming 16 sets
            // J1939Config.InputTableSize to 16, and any other name is ignored. The strings must
            // match the names the Ethernet sub-model raises.
            switch (e.PropertyName)
            {
                case "InputPointsSize":
                    J1939Config.InputTableSize = EthernetConfig.InputPointsSize;
                    break;
                case "OutputPointsSize":
                    J1939Config.OutputTableSize = EthernetConfig.OutputPointsSize;
                    break;
            }
        }

        public bool IsConfigurationValid()
        {
            //we must check Enet before checking J1939 so that the ServerInterfaceType will be set.
            var enetIsValid = _ethernetConfigVM.IsConfigurationValid();
            // Both results are computed before the &&, so the J1939 check runs even when the
            // Ethernet one fails.
            var j1939IsValid = _j1939ConfigVM.IsConfigurationValid();

            return enetIsValid && j1939IsValid;
        }
    }
}
