/*
 * Combines a Profinet server side and a J1939 client side into one configuration page for a single
 * bridgeway object. Two child view models wrap that bridgeway's server and client interfaces, so
 * edits through either land in the same object, and replacing the bridgeway repoints both.
 * Connection sizes are edited here in points or in 128-point modules. Each point write is copied
 * to the J1939 table sizes so both sides match. Validation reuses the Profinet child's size rules,
 * and IsConfigurationValid checks both children before its own errors.
 */
using SelraNia.Interfaces;
using SelraNia.Models;
using SelraNia.Mvvm;
using SelraNia.Views;
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace SelraNia.ViewModels
{
    /// <summary>
    /// View model for Profinet to J1939 configuration page.
    /// </summary>
    public class ProfinetToJ1939ConfigVM : ObservableObject, IDataErrorInfo, IConfigVM, IBridgeWayVM
    {
        /// <summary>
        /// Both child view models wrap the interfaces of the bridgeway held below, so their edits
        /// land in that one object.
        /// </summary>
        private ProfinetConfigVM _profinetConfigVM;
        private J1939ConfigVM _j1939ConfigVM;

        /// <summary>
        /// Field initialisers run before the constructor, so this default bridgeway already exists
        /// when the constructor wraps its interfaces.
        /// </summary>
        private BwProfinetToJ1939 _bridgeWay = new BwProfinetToJ1939();

        ProfinetToJ1939ConfigView _configView = new ProfinetToJ1939ConfigView();
        ProfinetToJ1939ConfigInterfacesView _interfacesView = new ProfinetToJ1939ConfigInterfacesView();

        public ProfinetToJ1939ConfigVM()
        {
            // The Profinet child receives the server interface and the J1939 child the client
            // interface; the J1939 child is then told that its server side is Profinet.
            _profinetConfigVM = new ProfinetConfigVM(_bridgeWay.ServerInterface);
            _j1939ConfigVM = new J1939ConfigVM(_bridgeWay.ClientInterface);
            _j1939ConfigVM.ServerInterfaceType = J1939ConfigVM.ServerType.Profinet;
            // Both views are handed this view model, so they bind to it rather than to the
            // children directly.
            _configView.CurrentVM = this;
            _interfacesView.CurrentVM = this;
        }

        public bool ConfigurationChanged
        {
            set
            {
                // Cascades the refresh: each child re-announces all of its properties, then this
                // view model does the same for its own.
                _profinetConfigVM.ConfigurationChanged = true;
                _j1939ConfigVM.ConfigurationChanged = true;
                RaisePropertyChanged(null);
            }
        }

        /// <summary>
        /// Contains Profinet to J1939 device information for the current workspace/bridgeway loaded.
        /// </summary>
        public BwProfinetToJ1939 BridgeWay
        {
            get
            {
                return _bridgeWay;
            }
            set
            {
                // The child view models are pointed at the interfaces of the new object.
                Set(ref _bridgeWay, value, (oldVal, newVal) =>
                {
                    // Without this repointing, the children would keep editing the old bridgeway's
                    // interfaces while BridgeWay returned the new one.
                    _profinetConfigVM.ProfinetConfig = newVal.ServerInterface;
                    _j1939ConfigVM.J1939Config = newVal.ClientInterface;
                    // Refreshes every binding on this view model and on both children so the page
                    // shows the loaded object's values.
                    ConfigurationChanged = true;
                });
            }
        }


        public IBridgeWay BridgeWayI
        {
            get { return _bridgeWay; }
            // The cast means this setter accepts only a BwProfinetToJ1939; any other bridgeway
            // type throws InvalidCastException.
            set { BridgeWay = (BwProfinetToJ1939)value; }
        }

        /// <summary>
        /// The view-model for the Server (with the Profinet configuration) section of the config setup.
        /// </summary>
        public ProfinetConfigVM ProfinetConfig
        {
            get
            {
                return _profinetConfigVM;
            }
        }

        public J1939ConfigVM J1939Config
        {
            get
            {
                return _j1939ConfigVM;
            }
        }

        public UserControl ConfigView
        {
            get
            {
                return _configView;
            }
        }

        public UserControl InterfacesView
        {
            get
            {
                return _interfacesView;
            }
        }

        public UserControl InputsView
        {
            get
            {
                // These are the J1939 child's own views; this view model only passes them through.
                return _j1939ConfigVM.InputsView;
            }
        }

        public UserControl OutputsView
        {
            get
            {
                return _j1939ConfigVM.OutputsView;
            }
        }

        public bool IsChanged
        {
            get
            {
                return WorkspaceManager.Instance.HasUnsavedChanges;
            }

            set
            {
                WorkspaceManager.Instance.HasUnsavedChanges = value;
            }
        }

        [DependsOn("InputPointsSize")]
        public ushort InputModuleSize
        {
            get
            {
                // Integer division drops any remainder: 300 points give 2 modules, and 127 points
                // give 0.
                return Convert.ToUInt16(InputPointsSize / 128);
            }
            set
            {
                var tmpVal = InputPointsSize;
                // The product is an int checked by Convert.ToUInt16. For example, 511 modules give
                // 65408 points, while 512 give 65536 and throw OverflowException before Set runs.
                ushort setVal = Convert.ToUInt16(value * 128);

                Set(ref tmpVal, setVal,
                    (oldVal, newVal) =>
                    {
                        // Goes through InputPointsSize below rather than the child directly, so
                        // the J1939 input table size is synchronised too.
                        InputPointsSize = newVal;
                        IsChanged = true;
                    },
                    "InputModuleSize");
            }
        }

        public ushort InputPointsSize
        {
            get
            {
                return ProfinetConfig.InputPointsSize;
            }
            set
            {
                var tmpVal = ProfinetConfig.InputPointsSize;
                // The write goes to the Profinet child view model, whose own setter updates the
                // model and marks the workspace changed; that is why this callback does not set
                // IsChanged.
                Set(ref tmpVal, value,
                    (oldVal, newVal) =>
                    {
                        ProfinetConfig.InputPointsSize = newVal;
                    },
                    "InputPointsSize");
                // Runs outside the Set callback, so the J1939 input table size is assigned on each
                // set, keeping both sides at the same point count.
                J1939Config.InputTableSize = value;
            }
        }

        [DependsOn("OutputPointsSize")]
        public ushort OutputModuleSize
        {
            get
            {
                return Convert.ToUInt16(OutputPointsSize / 128);
            }
            set
            {
                var tmpVal = OutputPointsSize;
                ushort setVal = Convert.ToUInt16(value * 128);

                Set(ref tmpVal, setVal,
                    (oldVal, newVal) =>
                    {
                        OutputPointsSize = newVal;
                        IsChanged = true;
                    },
                   "OutputModuleSize");
            }
        }

        public ushort OutputPointsSize
        {
            get
            {
                return ProfinetConfig.OutputPointsSize;
            }
            set
            {
                var tmpVal = ProfinetConfig.OutputPointsSize;
                Set(ref tmpVal, value,
                    (oldVal, newVal) =>
                    {
                        ProfinetConfig.OutputPointsSize = newVal;
                    },
                    "OutputPointsSize");
                // Same pairing for outputs: the J1939 output table size is assigned the Profinet
                // output size on each set.
                J1939Config.OutputTableSize = value;
            }
        }

        #region Validation
        public string Error
        {
            get
            {
                return this[null];
            }
        }

        public string this[string propertyName]
        {
            get
            {
                bool all = String.IsNullOrEmpty(propertyName);
                string delimiter = (all == true) ? Environment.NewLine : string.Empty;
                var error = new StringBuilder();

                if (all || propertyName == "InputPointsSize")
                {
                    // The size rules live in the Profinet child, so its per-property message is
                    // reused; null from it means that size passed.
                    string profErrorStr = _profinetConfigVM["InputPointsSize"];
                    if (profErrorStr != null)
                        error.Append(string.Format("{0}{1}", profErrorStr, delimiter));
                }

                if (all || propertyName == "OutputPointsSize")
                {
                    string profErrorStr = _profinetConfigVM["OutputPointsSize"];
                    if (profErrorStr != null)
                        error.Append(string.Format("{0}{1}", profErrorStr, delimiter));
                }

                // Returns null when neither child message was appended, which HasNoErrors reads as
                // valid.
                if (error.Length > 0)
                    return error.ToString();

                return null;
            }
        }

        public bool HasNoErrors
        {
            get
            {
                return (string.IsNullOrEmpty(Error));
            }
        }

        public bool IsConfigurationValid()
        {
            // Profinet interface configuration does not have the size validation done in J1939 - both interface's tables
            //  need to be the same. We are using the Profinet tables size to sync the J1939 tables size.
            if (!_profinetConfigVM.IsConfigurationValid() || !_j1939ConfigVM.IsConfigurationValid())
            {
                // Short-circuit order: if the Profinet check fails, the J1939 check is not run,
                // and the Profinet child has already logged its errors.
                return false;
            }

            // The same size messages are checked again here and, if present, logged under this
            // view model's type name.
            if (!HasNoErrors)
            {
                string errStr = Regex.Replace(Error, Environment.NewLine, " ");
                EventLog.Instance.Log(string.Format("{0}.IsConfigurationValid: Errors in the Profinet interface configuration. {1}",
                    this.GetType().Name, errStr));
                return false;
            }

            return true;
        }
        #endregion
    }
}
