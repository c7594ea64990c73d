/*
 * Edits the configuration of an Ethernet-to-DeviceNet gateway by pairing an Ethernet sub-model and
 * a DeviceNet sub-model, each bound to one side of the gateway held in _bridgeWay. Assigning a new
 * gateway points both sub-models at it and forces a full refresh. Validation asks both sub-models,
 * and the unsaved-changes flag is kept in the shared WorkspaceManager singleton. Both views get
 * this instance as CurrentVM, so they bind to the same state.
 */
using System.Windows.Controls;
using SelraNia.Interfaces;
using SelraNia.Mvvm;
using SelraNia.Views;
using SelraNia.Models;

namespace SelraNia.ViewModels
{
    public class EnetToDnetConfigVM : UserInputVM, IConfigVM, IBridgeWayVM
    {
        //private Instance to VM we are going to use 
        private EnetConfigVM _ethernetConfigVM;
        private DnetConfigVM _dnetConfigVM;

        //private instance holders
        private BwEthernetToDeviceNet _bridgeWay = new BwEthernetToDeviceNet();

        //Views
        private EnetToDnetConfigView _configView = new EnetToDnetConfigView();
        private EnetToDnetConfigInterfacesView _interfacesView = new EnetToDnetConfigInterfacesView();

        public EnetToDnetConfigVM()
        {
            // Sub-models are built on the current _bridgeWay's interfaces; the BridgeWay setter
            // points them at the interfaces of a gateway assigned later.
            _ethernetConfigVM = new EnetConfigVM(_bridgeWay.ServerInterface);
            _dnetConfigVM = new DnetConfigVM(_bridgeWay.ClientInterface);

            _configView.CurrentVM = this;
            _interfacesView.CurrentVM = this;
            // This is set only here. The BridgeWay setter reuses this same EnetConfigVM instance,
            // so the flag stays true after a gateway swap.
            _ethernetConfigVM.HasDeviceNetClient = true;
        }

        public WorkspaceManager TheWorkspaceManager => WorkspaceManager.Instance;

        
        public bool ConfigurationChanged
        {
            // Whatever value is assigned, both sub-models are marked changed. A null property name
            // is then raised, which WPF bindings treat as every property on this object changing.
            set
            {
                _ethernetConfigVM.ConfigurationChanged = true;
                _dnetConfigVM.ConfigurationChanged = true;
                RaisePropertyChanged(null);
            }
        }


        public BwEthernetToDeviceNet BridgeWay
        {
            get { return _bridgeWay; }
            set
            {
                Set(ref _bridgeWay, value, (oldVal, newVal) =>
                {
                    _ethernetConfigVM.EthernetConfig = newVal.ServerInterface;
                    _dnetConfigVM.DeviceNetConfig = newVal.ClientInterface;
                    ConfigurationChanged = true;
                });
            }
        }

        public IBridgeWay BridgeWayI
        {
            get { return _bridgeWay; }
            // The cast throws InvalidCastException when given any other IBridgeWay implementation.
            set { BridgeWay = (BwEthernetToDeviceNet)value; }
        }

        public EnetConfigVM EthernetConfig
        {
            get { return _ethernetConfigVM; }
        }

        public DnetConfigVM DeviceNetConfig
        {
            get { return _dnetConfigVM; }
        }

        public UserControl ConfigView
        {
            get { return _configView; }
        }

        public UserControl InterfacesView
        { get { return _interfacesView; } }

        public bool IsChanged
        {
            // This reads and writes the workspace-wide flag, which is shared with everything else
            // that uses WorkspaceManager.Instance.
            get { return WorkspaceManager.Instance.HasUnsavedChanges; }
            set { WorkspaceManager.Instance.HasUnsavedChanges = value; }
        }

        public bool IsConfigurationValid()
        {
            // Both results are taken before the &&, so the DeviceNet validation runs even when the
            // Ethernet one fails.
            var enetIsValid = _ethernetConfigVM.IsConfigurationValid();
            var dnetIsValid = _dnetConfigVM.IsConfigurationValid();

            return enetIsValid && dnetIsValid;
        }
    }
}
