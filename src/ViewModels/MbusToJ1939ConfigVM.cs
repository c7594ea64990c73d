using SelraNia.Interfaces;
using SelraNia.Models;
using SelraNia.Mvvm;
using SelraNia.Views;
using System.ComponentModel;
using System.Windows.Controls;

namespace SelraNia.ViewModels
{
    /// <summary>
    /// MbusToJ1939ConfigVM is the main view model for configuring the Modbus
    /// to J1939 BridgeWay. This view model is a container for the Modbus and
    /// J1939 interface view models.
    /// </summary>
    public class MbusToJ1939ConfigVM : ObservableObject, IConfigVM, IBridgeWayVM
    {
        #region Member Variables
        private MbusConfigVM            _modbusConfigVM;
        private J1939ConfigVM           _j1939ConfigVM;
        private BwModbusToJ1939         _bridgeWay              = new BwModbusToJ1939();
        private MbusToJ1939ConfigView   _configView             = new MbusToJ1939ConfigView();
        private MbusToJ1939ConfigInterfacesView _interfacesView = new MbusToJ1939ConfigInterfacesView();

        #endregion Member Variables

        #region Constructors

        public MbusToJ1939ConfigVM()
        {
            // Both child view models wrap the sub-objects of the same _bridgeWay instance. This
            // means their edits go straight into the model that is saved and sent.
            _modbusConfigVM  = new MbusConfigVM(_bridgeWay.ServerInterface);
            _j1939ConfigVM   = new J1939ConfigVM(_bridgeWay.ClientInterface);

            // The J1939 client is connecting to a Modbus Server:
            _j1939ConfigVM.ServerInterfaceType = J1939ConfigVM.ServerType.Modbus;

            // The views bind through CurrentVM. They must be assigned after the child view models
            // exist, so that the bindings resolve to non-null objects.
            _configView.CurrentVM = this;
            _interfacesView.CurrentVM = this;

            // Make sure the Modbus input and output point sizes are in line with the J1939 in and out table sizes
            _modbusConfigVM.PropertyChanged += ModbusPropertyChanged;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Indicates if the Modbus to J1939 configuration has changed.
        /// This allows the UI to be aware of configuration changes.
        /// When changed, this will raise a property change notification
        /// to all properties in the view model.
        /// </summary>
        public bool ConfigurationChanged
        {
            set 
            {
                // set the properties of the child VMs
                _modbusConfigVM.ConfigurationChanged = true;
                _j1939ConfigVM.ConfigurationChanged = true;

                // raise property changed for all properties
                RaisePropertyChanged(null);
            }
        }

        /// <summary>
        /// BridgeWay property is returning the current BridgeWay object
        /// in this project of a concrete type
        /// </summary>
        public BwModbusToJ1939 BridgeWay
        {
            get { return _bridgeWay; }
            // Replacing _bridgeWay points _modbusConfigVM and _j1939ConfigVM at the interfaces of
            // the new object.
            set
            {
                Set(ref _bridgeWay, value, (oldVal, newVal) =>
                {
                    _modbusConfigVM.ModbusConfig = newVal.ServerInterface;
                    _j1939ConfigVM.J1939Config = newVal.ClientInterface;
                    ConfigurationChanged = true;
                });
            }
        }

        /// <summary>
        /// Bridgeway property is returning the current BridgeWay object
        /// in this project as an interface.
        /// </summary>
        public IBridgeWay BridgeWayI
        {
            get { return _bridgeWay; }
            // This cast throws InvalidCastException if the value is not a BwModbusToJ1939. It is a
            // direct cast, not an "as" cast.
            set { BridgeWay = (BwModbusToJ1939)value; }
        }

        /// <summary>
        /// Property for the ModbusConfigVM
        /// </summary>
        public MbusConfigVM ModbusConfig => _modbusConfigVM;

        /// <summary>
        /// Property for the J1939ConfigVM
        /// </summary>
        public J1939ConfigVM J1939Config => _j1939ConfigVM;

        /// <summary>
        /// Property for the MbusToJ1939ConfigView
        /// </summary>
        public UserControl ConfigView => _configView;

        /// <summary>
        /// Property for the MbusToJ1939ConfigInterfacesView which
        /// holds the Modbus and J1939 configuration views
        /// </summary>
        public UserControl InterfacesView => _interfacesView;

        /// <summary>
        /// Property for the inputs view of the J1939 configuration
        /// </summary>
        public UserControl InputsView => _j1939ConfigVM.InputsView;

        /// <summary>
        /// Property for the outputs view of the J1939 configuration
        /// </summary>
        public UserControl OutputsView => _j1939ConfigVM.OutputsView;

        /// <summary>
        /// Tells the WorkspaceManager if the current file has unsaved changes or not.
        /// </summary>
        public bool IsChanged
        {
            get { return WorkspaceManager.Instance.HasUnsavedChanges; }
            set { WorkspaceManager.Instance.HasUnsavedChanges = value; }
        }

        #endregion Properties

        #region Methods
        /// <summary>
        /// Used to sync the Modbus input and output points sizes with the J1939 input and output table sizes
        /// </summary>
        /// <param name="sender">the Modbus configuration view model</param>
        /// <param name="e">the name of the changed property</param>
        private void ModbusPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The names must match the MbusConfigVM property names exactly. A rename there
            // silently stops the table size sync.
            switch (e.PropertyName)
            {
                case "InputPointsSize":
                    J1939Config.InputTableSize = ModbusConfig.InputPointsSize;
                    break;
                case "OutputPointsSize":
                    J1939Config.OutputTableSize = ModbusConfig.OutputPointsSize;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Is the overall Modbus to J1939 configuration valid?
        /// </summary>
        /// <returns>true/false</returns>
        public bool IsConfigurationValid()
        {
            // Both checks run, with no short-circuit, so that errors from both interfaces are
            // written to the event log.
            bool modbusOk = _modbusConfigVM.IsConfigurationValid();
            bool j1939Ok = _j1939ConfigVM.IsConfigurationValid();
            return modbusOk && j1939Ok;
        }

        #endregion Methods
    }
}
