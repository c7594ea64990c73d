/*
 * Backs the J1939 configuration screen by wrapping one J1939 model object. Bindable properties
 * read straight from the model, and their setters write back to it, most of them also raising the
 * workspace-wide unsaved flag through IsChanged. The view model creates two views, one holding the
 * inputs grid and one the outputs grid, and passes itself to each as CurrentVM. The relay commands
 * built in the constructor act on those grids' current selection. Add and edit open modal dialogs
 * on a new point or on a copy; only when the dialog returns true is the point put into Inputs or
 * Outputs, which is then re-tested, re-sorted by TableOffset and announced through InputCount or
 * OutputCount. The selection-changed commands re-query the add, edit and delete commands, whose
 * enable state depends on the grid's selection and on a point limit shared by both tables.
 */
using SelraNia.Models;
using SelraNia.Mvvm;
using SelraNia.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace SelraNia.ViewModels
{
    /// <summary>
    /// Keeps a reference to the caller's J1939 object rather than a copy, so the setters that store
    /// configuration write straight into that object. The configuration getters read it live on
    /// each call.
    /// </summary>
    public class J1939ConfigVM : UserInputVM
    {
        /// <summary>
        /// Server interface choices. Setting ServerInterfaceType to one of them resets the
        /// beginning register of both tables and, for the two Modbus types, the register width as
        /// well.
        /// </summary>
        public enum ServerType
        {
            EtherNetIP,
            ModbusTCP,
            /// <summary>
            /// Serial Modbus differs from ModbusTCP only in where the output table starts: 400001
            /// here, against 401027 for ModbusTCP.
            /// </summary>
            Modbus,
            Profinet
        };

        /// <summary>
        /// Composite format for the Range attribute on OfflineTimeoutMs. RangeAttribute fills {0}
        /// with the Display name, {1} with the minimum and {2} with the maximum.
        /// </summary>
        private const string _errorOfflineDetectionTimeout = "{0} must be between {1} and {2} milliseconds.";

        /// <summary>
        /// Backing field for ServerInterfaceType. It is not stored on J1939Config, so it holds the
        /// enum's zero value, EtherNetIP, until it is assigned.
        /// </summary>
        private ServerType _serverInterfaceType;

        /// <summary>
        /// Commands are created once in the constructor and exposed through read-only properties.
        /// The input commands act on the inputs view's grid.
        /// </summary>
        private readonly RelayCommand _inputSelectionChangedCommand;
        private readonly RelayCommand _inputAddCommand;
        private readonly RelayCommand _inputAddDM1Command;
        private readonly RelayCommand _inputAddDM2Command;
        private readonly RelayCommand _inputDeleteCommand;
        private readonly RelayCommand _inputDeleteAllCommand;
        private readonly RelayCommand _inputEditCommand;
        private readonly RelayCommand _inputCustomizeColumnsCommand;
        /// <summary>
        /// Output-side commands, wired the same way against the outputs view's grid.
        /// </summary>
        private readonly RelayCommand _outputSelectionChangedCommand;

        private readonly RelayCommand _outputAddCommand;
        private readonly RelayCommand _outputDeleteCommand;
        private readonly RelayCommand _outputDeleteAllCommand;
        private readonly RelayCommand _outputEditCommand;
        private readonly RelayCommand _outputCustomizeColumnsCommand;
        /// <summary>
        /// Cap on network addresses that is handed to the address editor dialog. It is read once
        /// from the constants at construction.
        /// </summary>
        private int _maxNetworkAddresses;

        /// <summary>
        /// Both views are built together with the view model and are given it as CurrentVM in the
        /// constructor. The commands reach the DataGrids through these two fields.
        /// </summary>
        private J1939ConfigInputsView _inputsView = new J1939ConfigInputsView();
        private J1939ConfigOutputsView _outputsView = new J1939ConfigOutputsView();

        /// <summary>
        /// The j1939 argument is kept by reference, not copied, so every edit made through this
        /// view model changes the caller's object.
        /// </summary>
        public J1939ConfigVM(J1939 j1939)
        {
            J1939Config = j1939;
            _maxNetworkAddresses = Resources.Constants.J1939_MaxNetworkAddresses;
            _inputsView.CurrentVM = this;
            _outputsView.CurrentVM = this;

            // The selection-changed commands have no can-execute check; their only job is to
            // re-query the others. The three input add commands share CanAddInput, so a single
            // check gates plain, DM1 and DM2 adds.
            _inputSelectionChangedCommand = new RelayCommand(ReevaluateInputCommands);
            _inputAddCommand = new RelayCommand(AddInput, CanAddInput);
            _inputAddDM1Command = new RelayCommand(AddInputDM1, CanAddInput);
            _inputAddDM2Command = new RelayCommand(AddInputDM2, CanAddInput);
            _inputDeleteCommand = new RelayCommand(DeleteInput, CanDeleteInput);
            // Delete-all and customize-columns get no can-execute check, so they stay enabled
            // whatever is selected.
            _inputDeleteAllCommand = new RelayCommand(DeleteAllInputs);
            _inputEditCommand = new RelayCommand(EditInput, CanEditInput);
            _inputCustomizeColumnsCommand = new RelayCommand(CustomizeInputColumns);

            _outputSelectionChangedCommand = new RelayCommand(ReevaluateOutputCommands);
            _outputAddCommand = new RelayCommand(AddOutput, CanAddOutput);
            _outputDeleteCommand = new RelayCommand(DeleteOutput, CanDeleteOutput);
            _outputDeleteAllCommand = new RelayCommand(DeleteAllOutputs);
            _outputEditCommand = new RelayCommand(EditOutput, CanEditOutput);
            _outputCustomizeColumnsCommand = new RelayCommand(CustomizeOutputColumns);
        }

        #region Properties

        /// <summary>
        /// Write-only trigger. The assigned value is ignored, and a change notification with a null
        /// name is raised, which by the INotifyPropertyChanged convention tells bindings that every
        /// property may have changed.
        /// </summary>
        public bool ConfigurationChanged
        {
            set
            {
                RaisePropertyChanged(null);
            }
        }
        /// <summary>
        /// Proxies the workspace-wide unsaved-changes flag instead of keeping state here. Setting
        /// it true from any property marks the whole workspace unsaved, and clearing it elsewhere
        /// clears it here too.
        /// </summary>
        public bool IsChanged
        {
            get { return WorkspaceManager.Instance.HasUnsavedChanges; }
            set { WorkspaceManager.Instance.HasUnsavedChanges = value; }
        }

        public System.Windows.Controls.UserControl InputsView => _inputsView;
        public System.Windows.Controls.UserControl OutputsView => _outputsView;

        /// <summary>
        /// Choosing a server type rewrites the beginning register of both tables. The two Modbus
        /// types also force both tables to 16-bit registers by assigning index 1 to the
        /// register-size properties.
        /// </summary>
        public ServerType ServerInterfaceType
        {
            get { return _serverInterfaceType; }
            set
            {
                // The callback handed to Set carries all the side effects, and none of them sets
                // IsChanged. The register-size writes go through the InputTableRegisterSize and
                // OutputTableRegisterSize setters, which map index 1 to Register16bit.
                Set(ref _serverInterfaceType, value, (oldVal, newVal) =>
                {
                    switch (newVal)
                    {
                        case ServerType.EtherNetIP:
                            Inputs.BeginningRegister = 0;
                            Outputs.BeginningRegister = 0;
                            break;
                        case ServerType.Modbus:
                            InputTableRegisterSize = 1;
                            OutputTableRegisterSize = 1;
                            Inputs.BeginningRegister = 300001;
                            Outputs.BeginningRegister = 400001;
                            break;
                        // Example: choosing ModbusTCP leaves input registers starting at 300001
                        // and output registers at 401027, with both tables at 16-bit width.
                        case ServerType.ModbusTCP:
                            InputTableRegisterSize = 1;
                            OutputTableRegisterSize = 1;
                            Inputs.BeginningRegister = 300001;
                            Outputs.BeginningRegister = 401027;
                            break;
                        // Profinet, like EtherNetIP, zeroes both starts but keeps whatever
                        // register width each table already has.
                        case ServerType.Profinet:
                            Inputs.BeginningRegister = 0;
                            Outputs.BeginningRegister = 0;
                            break;
                        default:
                            break;
                    }
                });
            }
        }

        /// <summary>
        /// Tied to ServerInterfaceType through DependsOn. It is true for ModbusTCP alone, so serial
        /// Modbus gives false.
        /// </summary>
        [DependsOn("ServerInterfaceType")]
        public bool IsModbusTCP
        {
            get
            {
                if (_serverInterfaceType != ServerType.ModbusTCP)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// The setter is internal, so only code in this assembly can swap the model; the
        /// constructor sets it.
        /// </summary>
        public J1939 J1939Config { get; internal set; }
        /// <summary>
        /// Inputs and Outputs are fetched from J1939Config on each access, so they follow a
        /// replaced model object.
        /// </summary>
        public J1939IOPoints Inputs { get { return J1939Config.Inputs; } }
        public J1939IOPoints Outputs { get { return J1939Config.Outputs; } }
        /// <summary>
        /// A single ceiling for input and output entries together, enforced by CanAddPoint before
        /// any add dialog opens.
        /// </summary>
        public int MaximumPoints { get { return Resources.Constants.J1939_MaxPoints; } }

        /// <summary>
        /// Per-direction PGN limits, passed to TestPgnCount when ValidatePoints checks a point.
        /// </summary>
        public int MaximumInputPgns { get { return Resources.Constants.J1939_MaxInputs; } }
        public int MaximumOutputPgns { get { return Resources.Constants.J1939_MaxOutputs; } }


        #region General properties
        /// <summary>
        /// Declared dependent on InputCount, so code that changes the input table raises InputCount
        /// rather than this name. PointEditedInGrid relies on that after a recount.
        /// </summary>
        [DependsOn("InputCount")]
        public int InputPgnCount
        {
            get { return Inputs.PgnTargetAddressCount;  }
        }

        /// <summary>
        /// Output counterpart of InputPgnCount, refreshed whenever OutputCount is raised.
        /// </summary>
        [DependsOn("OutputCount")]
        public int OutputPgnCount
        {
            get { return Outputs.PgnTargetAddressCount; }
        }

        /// <summary>
        /// Exposes the model's baud constant as a selector index: 0 is 500K, 1 is 250K and 2 is
        /// 125K. A model value matching neither 125K nor 500K reads back as 1.
        /// </summary>
        public int BaudRate
        {
            get
            {
                switch (J1939Config.BaudRate)
                {
                    case J1939.BaudRate125K:
                        return 2;
                    case J1939.BaudRate500K:
                        return 0;
                    default:
                        return 1;
                }
            }
            set
            {
                // Set compares and updates this local copy, not the model. The callback is what
                // stores the mapped constant into J1939Config and flags the workspace.
                int currentBaudRate = J1939Config.BaudRate;

                int newBaudRate;
                // Any index other than 0 or 2 stores 250K. For example, index 1 and an
                // out-of-range 7 both become J1939.BaudRate250K.
                switch (value)
                {
                    case 0:
                        newBaudRate = J1939.BaudRate500K;
                        break;

                    case 2:
                        newBaudRate = J1939.BaudRate125K;
                        break;

                    default:
                        newBaudRate = J1939.BaudRate250K;
                        break;

                }
                Set(ref currentBaudRate, newBaudRate, (oldVal, newVal) =>
                {
                    J1939Config.BaudRate = newVal;
                    IsChanged = true;
                });
            }
        }

        /// <summary>
        /// The Range bounds come from the constants, and the Display name fills the {0} slot of the
        /// error text, as in "Offline Detection Timeout must be between ..." followed by both
        /// bounds.
        /// </summary>
        [Range(Resources.Constants.J1939_MinOfflineTimeout, Resources.Constants.J1939_MaxOfflineTimeout, ErrorMessage = _errorOfflineDetectionTimeout)]
        [Display(Name = "Offline Detection Timeout")]
        [ValidateOnPropertyChanged]
        public int OfflineTimeoutMs
        {
            get { return J1939Config.OfflineTimeoutMs; }
            set
            {
                // Same pattern as BaudRate: the local copy lets Set compare against the model's
                // current value, and the callback writes the new timeout through.
                int offlineTimeout = J1939Config.OfflineTimeoutMs;
                Set(ref offlineTimeout, value, (oldVal, newVal) =>
                {
                    J1939Config.OfflineTimeoutMs = newVal;
                    IsChanged = true;
                });
            }
        }

        /// <summary>
        /// A plain flag on the model. Changing it marks the workspace unsaved, like the other
        /// general settings.
        /// </summary>
        public bool IsBusOffCANResetEnabled
        {
            get { return J1939Config.IsBusOffCANResetEnabled; }
            set
            {
                bool busOffCanReset = J1939Config.IsBusOffCANResetEnabled;
                Set(ref busOffCanReset, value, (oldVal, newVal) =>
                {
                    J1939Config.IsBusOffCANResetEnabled = newVal;
                    IsChanged = true;
                });
            }
        }

        /// <summary>
        /// Nothing here ties OfflineTimeoutMs to this flag, so the timeout is stored whether
        /// detection is on or off.
        /// </summary>
        public bool IsOfflineDetectionEnabled
        {
            get { return J1939Config.IsOfflineDetectionEnabled; }
            set
            {
                bool offlineDetection = J1939Config.IsOfflineDetectionEnabled;
                Set(ref offlineDetection, value, (oldVal, newVal) =>
                {
                    J1939Config.IsOfflineDetectionEnabled = newVal;
                    IsChanged = true;
                });
            }
        }
        #endregion General properties

        #region Device Name / Addresses
        /// <summary>
        /// The name is held as one unsigned 64-bit number. EditJ1939DeviceName edits it in a dialog
        /// and writes the result back through this setter.
        /// </summary>
        public ulong DeviceName
        {
            get { return J1939Config.DeviceName; }
            set
            {
                ulong deviceName = J1939Config.DeviceName;
                Set(ref deviceName, value, (oldVal, newVal) =>
                {
                    J1939Config.DeviceName = newVal;
                    IsChanged = true;
                });
            }
        }

        /// <summary>
        /// The getter hands out the model's own list, not a copy. Callers that change it in place
        /// go around the setter and never set IsChanged, which is why EditJ1939NetworkAddresses
        /// copies it first.
        /// </summary>
        public List<int> Addresses
        {
            get
            {
                return J1939Config.NetworkAddresses;
            }
            set
            {
                var existingList = J1939Config.NetworkAddresses;
                // The count test is a quick exit before the element-by-element SequenceEqual.
                // Order counts, so [1,2] and [2,1] differ. A null value throws here on
                // value.Count.
                if (existingList.Count != value.Count || !existingList.SequenceEqual(value))
                {
                    J1939Config.NetworkAddresses = value;
                    IsChanged = true;
                    RaisePropertyChanged();
                }
            }
        }
        #endregion Device Name / Addresses

        #region Input/Output table sizes
        /// <summary>
        /// Table size, register width and RegistersOnly, for both tables, write to the model
        /// without setting IsChanged, unlike the general settings above. DependsOn links this
        /// property to ServerInterfaceType.
        /// </summary>
        [DependsOn("ServerInterfaceType")]
        public ushort InputTableSize
        {
            get { return J1939Config.Inputs.TableSize; }
            set
            {
                ushort size = J1939Config.Inputs.TableSize;
                Set(ref size, value, (oldVal, newVal) =>
                {
                    J1939Config.Inputs.TableSize = newVal;
                });
            }
        }

        /// <summary>
        /// Index mapping for the register-width selector: 0 is 8-bit, 1 is 16-bit and 2 is 32-bit.
        /// Any other stored width reads as 1, and any other index stores 16-bit.
        /// </summary>
        public int InputTableRegisterSize
        {
            get
            {
                switch (J1939Config.Inputs.RegisterSize)
                {
                    case J1939IOPoints.Register8bit:
                        return 0;
                    case J1939IOPoints.Register32bit:
                        return 2;
                    default:
                        return 1;
                }
            }
            set
            {
                int size = J1939Config.Inputs.RegisterSize;
                int regSize = J1939IOPoints.Register16bit;

                switch (value)
                {
                    case 0:
                        regSize = J1939IOPoints.Register8bit;
                        break;
                    case 2:
                        regSize = J1939IOPoints.Register32bit;
                        break;
                    default:
                        regSize = J1939IOPoints.Register16bit;
                        break;
                }

                Set(ref size, regSize, (oldVal, newVal) =>
                {
                    J1939Config.Inputs.RegisterSize = newVal;
                });
            }
        }

        /// <summary>
        /// Number of entries in the input table. Raising this name is how add, edit and delete
        /// refresh InputPgnCount and TotalPointCount.
        /// </summary>
        public int InputCount
        {
            get { return J1939Config.Inputs.Entries; }
        }

        /// <summary>
        /// Stored straight on the input table. The point routines here never read it.
        /// </summary>
        public bool InputRegistersOnly
        {
            get { return J1939Config.Inputs.RegistersOnly; }
            set
            {
                bool val = J1939Config.Inputs.RegistersOnly;
                Set(ref val, value, (oldVal, newVal) =>
                {
                    J1939Config.Inputs.RegistersOnly = newVal;
                });
            }
        }

        /// <summary>
        /// Output table size, handled exactly like InputTableSize, including the missing IsChanged.
        /// </summary>
        [DependsOn("ServerInterfaceType")]
        public ushort OutputTableSize
        {
            get { return J1939Config.Outputs.TableSize; }
            set
            {
                ushort size = J1939Config.Outputs.TableSize;
                Set(ref size, value, (oldVal, newVal) =>
                {
                    J1939Config.Outputs.TableSize = newVal;
                });
            }
        }

        /// <summary>
        /// Mirrors InputTableRegisterSize for the output table, with the same index mapping and the
        /// same 16-bit fallback.
        /// </summary>
        public int OutputTableRegisterSize
        {
            get
            {
                switch (J1939Config.Outputs.RegisterSize)
                {
                    case J1939IOPoints.Register8bit:
                        return 0;
                    case J1939IOPoints.Register32bit:
                        return 2;
                    default:
                        return 1;
                }
            }
            set
            {
                int size = J1939Config.Outputs.RegisterSize;
                int regSize = J1939IOPoints.Register16bit;

                switch (value)
                {
                    case 0:
                        regSize = J1939IOPoints.Register8bit;
                        break;
                    case 2:
                        regSize = J1939IOPoints.Register32bit;
                        break;
                    default:
                        regSize = J1939IOPoints.Register16bit;
                        break;
                }

                Set(ref size, regSize, (oldVal, newVal) =>
                {
                    J1939Config.Outputs.RegisterSize = newVal;
                });
            }
        }

        /// <summary>
        /// Output entry count. DeletePoint, AddPoint and EditPoint raise this name for output
        /// changes.
        /// </summary>
        public int OutputCount
        {
            get { return J1939Config.Outputs.Entries; }
        }

        /// <summary>
        /// Output counterpart of InputRegistersOnly, also written without flagging the workspace.
        /// </summary>
        public bool OutputRegistersOnly
        {
            get { return J1939Config.Outputs.RegistersOnly; }
            set
            {
                bool val = J1939Config.Outputs.RegistersOnly;
                Set(ref val, value, (oldVal, newVal) =>
                {
                    J1939Config.Outputs.RegistersOnly = newVal;
                });
            }
        }
        #endregion Input/Output table sizes

        #region Validation Routines
        /// <summary>
        /// Sum of both entry counts. Its two DependsOn attributes tie it to both count names, so it
        /// follows either table.
        /// </summary>
        [DependsOn("InputCount")]
        [DependsOn("OutputCount")]
        public int TotalPointCount
        {
            get
            {
                return InputCount + OutputCount;
            }
        }

        /// <summary>
        /// Stops at the first failing stage and logs it: property-level validation first, then the
        /// input table, then the output table. Once one stage fails, the later ones are not run.
        /// </summary>
        public bool IsConfigurationValid()
        {
            if (!IsValid)
            {
                // Error can span several lines. Replacing Environment.NewLine with a space puts
                // the whole message on a single log line.
                var flattened = Regex.Replace(Error, Environment.NewLine, " ");
                EventLog.Instance.Log("Errors in the J1939 interface configuration. {0}", flattened);
                return false;
            }

            // A true result from TestPointStatus is read here as errors found. The add, edit and
            // delete paths call it too but discard the result.
            if (Inputs.TestPointStatus())
            {
                EventLog.Instance.Log("Errors in the input points configuration.");
                return false;
            }

            if (Outputs.TestPointStatus())
            {
                EventLog.Instance.Log("Errors in the output points configuration.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Routes both checks to the table that matches the new point's direction and forwards the
        /// point under edit as originalPoint. Both return values are discarded here;
        /// IsOverlappedOrOutOfBounds below is the variant that returns a result.
        /// </summary>
        public void ValidatePoints(J1939IOPoint newPoint, J1939IOPoint originalPoint)
        {
            if (newPoint.IsOutput)
            {
                Outputs.TestPgnCount(MaximumOutputPgns, newPoint, originalPoint);
                Outputs.IsOverlappedOrOutOfBounds(newPoint, originalPoint);
            }
            else
            {
                Inputs.TestPgnCount(MaximumInputPgns, newPoint, originalPoint);
                Inputs.IsOverlappedOrOutOfBounds(newPoint, originalPoint);
            }
        }

        /// <summary>
        /// Handed as a delegate to the DM1 and DM2 dialogs so that they test placement against the
        /// table matching the point's direction.
        /// </summary>
        public bool IsOverlappedOrOutOfBounds(J1939IOPoint newPoint, J1939IOPoint originalPoint)
        {
            if (newPoint.IsOutput)
                return Outputs.IsOverlappedOrOutOfBounds(newPoint, originalPoint);
            else
                return Inputs.IsOverlappedOrOutOfBounds(newPoint, originalPoint);
        }
        #endregion Validation routines

        /// <summary>
        /// Works on a separate view model seeded with the current name. Only when the dialog
        /// returns true is the new name assigned, through the DeviceName setter, which flags the
        /// workspace.
        /// </summary>
        public void EditJ1939DeviceName(Window owner)
        {
            J1939EditDeviceNameVM vm = new J1939EditDeviceNameVM();
            vm.DeviceName = DeviceName;
            J1939EditDeviceNameView editDeviceNameView = new J1939EditDeviceNameView();
            editDeviceNameView.CurrentVM = vm;
            editDeviceNameView.Owner = owner;
            bool? dialogResult = editDeviceNameView.ShowDialog();
            // ShowDialog gives null or false for cancel or close, and both leave DeviceName
            // unchanged.
            if (dialogResult.HasValue && dialogResult == true)
            {
                DeviceName = vm.DeviceName;
            }
        }

        /// <summary>
        /// The dialog receives a copy of the address list by ref, plus the address cap. The result
        /// is assigned only when the dialog returns true.
        /// </summary>
        public void EditJ1939NetworkAddresses(Window owner)
        {
            // The copy matters. If the dialog edited the model's own list, the Addresses setter
            // would compare that list with itself, see no difference and never set IsChanged. A
            // cancel would also leave partial edits in the model.
            List<int> tempAddresses = new List<int>(Addresses);
            J1939EditAddressesView editAddressesView = new J1939EditAddressesView(ref tempAddresses, _maxNetworkAddresses);
            editAddressesView.Owner = owner;
            bool? dialogResult = editAddressesView.ShowDialog();
            // Assigning through the setter flags the workspace only when the list actually
            // differs.
            if (dialogResult.HasValue && dialogResult == true)
            {
                // Update the IsChanged flag.
                Addresses = tempAddresses;
            }
        }

        #region I/O Config DataGrid

        /// <summary>
        /// Returns a point only when exactly one row is selected and that row is a J1939IOPoint.
        /// Multi-selection, no selection, a null grid or a non-point row all give null, which
        /// disables edit and delete.
        /// </summary>
        J1939IOPoint SelectedPoint(DataGrid dg)
        {
            J1939IOPoint selectedPoint = null;

            if (dg != null && dg.SelectedItems.Count == 1)
            {
                selectedPoint = dg.SelectedItem as J1939IOPoint;
            }

            return selectedPoint;
        }


        /// <summary>
        /// Replaces any existing sort with a single key and refreshes the default view. A grid
        /// without an ItemsSource yields no view and is left alone.
        /// </summary>
        public void SortControlByProperty(DataGrid dg, string propToSortBy, ListSortDirection direction)
        {
            CollectionView source = (CollectionView)CollectionViewSource.GetDefaultView(dg.ItemsSource);

            if (source != null)
            {
                source.SortDescriptions.Clear();
                source.SortDescriptions.Add(new SortDescription(propToSortBy, direction));
                source.Refresh();
            }
        }
        
        #region Edit I/O routines
        /// <summary>
        /// Reserved points cannot be edited. EditPoint repeats both of these tests itself before
        /// opening a dialog.
        /// </summary>
        bool CanEditPoint(DataGrid dg)
        {
            J1939IOPoint point = SelectedPoint(dg);
            if (point == null)
            {
                return false;
            }

            if (point.IsReserved)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Edits a copy, so a cancelled dialog leaves the original untouched. When the dialog
        /// returns true, the original is removed and the copy added in its place, so the collection
        /// afterwards holds a different object.
        /// </summary>
        void EditPoint(DataGrid dg)
        {
            J1939IOPoint point = SelectedPoint(dg);
            if (point == null)
            {
                return;
            }

            if (point.IsReserved)
            {
                return;
            }

            J1939IOPoint tempPoint = new J1939IOPoint(point);
            Window editPointWindow;

            switch (tempPoint.IoType)
            {
                case J1939IOPoint.J1939IO_Type.Input:
                    // The edit path passes the point being edited to FreeRegisters, whereas the
                    // add path calls it with no argument.
                    editPointWindow = new J1939ConfigAddEditInputsView(tempPoint, point) { Title = "Edit J1939 Input Point", CurrentVM = this, AvailableRegisters = Inputs.FreeRegisters(point) };
                    break;

                case J1939IOPoint.J1939IO_Type.InputDM1:
                case J1939IOPoint.J1939IO_Type.InputDM2: 
                    // DM1 and DM2 share one dialog class; only the title differs by type.
                    editPointWindow = new J1939ConfigAddEditDMxView(this.IsOverlappedOrOutOfBounds, tempPoint, point) 
                    { 
                        Title = tempPoint.IoType == J1939IOPoint.J1939IO_Type.InputDM1 ? "Edit J1939 Active DTC Table" : "Edit J1939 Previously Active DTC Table", CurrentVM = this, AvailableRegisters = Inputs.FreeRegisters(point) 
                    };
                    break;

                case J1939IOPoint.J1939IO_Type.Output:
                    editPointWindow = new J1939ConfigAddEditOutputsView(tempPoint, point) { Title = "Edit J1939 Output Point", CurrentVM = this, AvailableRegisters = Outputs.FreeRegisters(point) };
                    break;

                // Any other point type returns without opening a dialog.
                default:
                    return;
            }
            // The dialog is owned by the window that contains the grid, so it stays in front of
            // that window.
            editPointWindow.Owner = Window.GetWindow(dg);

            bool? dialogResult = editPointWindow.ShowDialog();
            if (dialogResult.HasValue && dialogResult == true)
            {
                // Replace the point in the point collection.
                if (point.IsOutput)
                {
                    // The update is a remove followed by an add, not an in-place change.
                    // TestPointStatus then re-checks the table, and raising the count name
                    // refreshes the properties declared dependent on it.
                    Outputs.Remove(point);
                    Outputs.Add(tempPoint);
                    Outputs.TestPointStatus();
                    RaisePropertyChanged("OutputCount");
                }
                else
                {
                    Inputs.Remove(point);
                    Inputs.Add(tempPoint);
                    Inputs.TestPointStatus();
                    RaisePropertyChanged("InputCount");
                }
                
                // Re-sort by register offset.
                SortControlByProperty(dg, "TableOffset", ListSortDirection.Ascending);

                // Update the IsChanged flag.
                IsChanged = true;
            }
            editPointWindow = null;
            // Focus returns to the grid whether or not the dialog was accepted.
            dg.Focus();
        }

        /// <summary>
        /// A committed cell edit changed the point in place: its PGN and target address pair is
        /// counted again, the table re-tested and the workspace marked unsaved, as after the edit
        /// dialog.
        /// </summary>
        public void PointEditedInGrid(J1939IOPoints pointCollection)
        {
            pointCollection.RecountPgnTargetAddressPairs();
            pointCollection.TestPointStatus();
            // Any collection other than Outputs is reported as InputCount.
            RaisePropertyChanged(pointCollection == Outputs ? "OutputCount" : "InputCount");
            IsChanged = true;
        }
        #endregion Edit I/O routines

        #region Delete I/O routines
        /// <summary>
        /// Same rule as for editing: exactly one selected point, and it must not be reserved.
        /// </summary>
        bool CanDeletePoint(DataGrid dg)
        {
            J1939IOPoint point = SelectedPoint(dg);
            if (point == null)
            {
                return false;
            }

            if (point.IsReserved)
            {
                return false;
            }
            return true;
        }

        void DeletePoint(DataGrid dg)
        {
            J1939IOPoint point = SelectedPoint(dg);
            if (point == null)
            {
                return;
            }

            if (point.IsReserved)
            {
                return;
            }

            // The index is captured before removal so that the selection can stay at the same row
            // position after the delete and the re-sort.
            int selectedIndex = dg.SelectedIndex;

            J1939IOPoints pointCollection;
            string propertyToUpdate;

            if (point.IsOutput)
            {
                pointCollection = Outputs;
                propertyToUpdate = "OutputCount";
            }
            else
            {
                pointCollection = Inputs;
                propertyToUpdate = "InputCount";
            }

            // Delete the point from the collection.
            pointCollection.Remove(point);
            // The re-test runs before the re-sort, so the table's status reflects the point being
            // gone.
            pointCollection.TestPointStatus();

            // Re-sort by register offset.
            SortControlByProperty(dg, "TableOffset", ListSortDirection.Ascending);

            // After deleting the last row, we need to move the current selection to the new last row
            if (selectedIndex == dg.Items.Count)
                selectedIndex--;

            // Example: with five rows and the last one (index 4) deleted, four rows remain, so 4
            // equals Count and the selection moves to 3. Deleting the only row gives -1, which
            // clears the selection.
            dg.SelectedIndex = selectedIndex;
            dg.Focus();

            // Update the IsChanged flag.
            IsChanged = true;
            RaisePropertyChanged(propertyToUpdate);
        }

        /// <summary>
        /// Removes every non-reserved point from one table; reserved points stay where they are.
        /// </summary>
        private void DeleteAllPoints(J1939IOPoints pointCollection, DataGrid dg)
        {
            // ToList takes a snapshot first, so the removals below do not alter the sequence being
            // enumerated.
            List<J1939IOPoint> list = pointCollection.Points.Where(x => !x.IsReserved).ToList();
            foreach (var point in list)
            {
                pointCollection.Remove(point);
            }

            // Log the changes.
            if (list.Count == 1)
            {
                // Logs even when nothing was removed, writing "Deleted 0 points." in that case.
                // The status check, sort and IsChanged below run only when something was removed.
                EventLog.Instance.Log("{0}: Deleted 1 point.", pointCollection.ID);
            }
            else
            {
                EventLog.Instance.Log("{0}: Deleted {1} points.", pointCollection.ID, list.Count);
            }

            // Update the DataGrid, IsChanged flag, etc
            if (list.Count > 0)
            {
                pointCollection.TestPointStatus();
                SortControlByProperty(dg, "TableOffset", ListSortDirection.Ascending);
                // Both count names are raised, whichever table was cleared.
                RaisePropertyChanged("InputCount");
                RaisePropertyChanged("OutputCount");
                IsChanged = true;
            }

            dg.Focus();        
        }
        #endregion Delete I/O routines

        #region Add I/O routines
        /// <summary>
        /// Enabled when a grid exists and one more point would keep inputs plus outputs within
        /// MaximumPoints. This one shared limit gates input, DM1, DM2 and output adds alike.
        /// </summary>
        bool CanAddPoint(DataGrid dg)
        {
            if (dg == null)
            {
                return false;
            }

            // Example: were the limit 100, 60 inputs and 39 outputs give 60 + 39 + 1 = 100, which
            // is still allowed. At 60 and 40 the sum is 101, and adding is disabled.
            if (Inputs.Entries + Outputs.Entries + 1 <= MaximumPoints)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a new point of the requested type together with its dialog, checks for free
        /// registers in the target table, and adds the point only if the dialog returns true. A
        /// cancelled dialog simply drops the new point.
        /// </summary>
        void AddPoint(DataGrid dg, J1939IOPoint.J1939IO_Type IoType)
        {
            if (dg == null)
            {
                return;
            }

            J1939IOPoint newPoint = null;
            J1939IOPoints pointCollection = null;
            Window addPointWindow = null;
            int numAvailableRegisters = 0;

            switch (IoType)
            {
                case J1939IOPoint.J1939IO_Type.Input:
                    pointCollection = Inputs;
                    // The dialog edits newPoint itself, not a copy, because the point is in no
                    // collection until the dialog is accepted.
                    newPoint = new J1939IOPoint() { IoType = J1939IOPoint.J1939IO_Type.Input };
                    J1939ConfigAddEditInputsView _addInputView = new J1939ConfigAddEditInputsView(newPoint) { Title = "Add J1939 Input Point", CurrentVM = this, AvailableRegisters = pointCollection.FreeRegisters() };
                    numAvailableRegisters = _addInputView.AvailableRegisters.Count;
                    addPointWindow = _addInputView;
                    break;

                case J1939IOPoint.J1939IO_Type.InputDM1:
                    pointCollection = Inputs;
                    // DM1 and DM2 points come preset with their PGN constant, a table label, a bit
                    // length of 48 and target address 0. Only the PGN constant, the label and the
                    // title differ between the two.
                    newPoint = new J1939IOPoint() { IoType = J1939IOPoint.J1939IO_Type.InputDM1, Pgn = Resources.Constants.Pgn_DM1, PgnAcronym = "DM1 Table", BitLength = 48, TargetAddress = 0 };
                    J1939ConfigAddEditDMxView _addDM1View = new J1939ConfigAddEditDMxView(this.IsOverlappedOrOutOfBounds, newPoint) 
                    { 
                        Title = "Add J1939 Active DTC Table", CurrentVM = this, AvailableRegisters = pointCollection.FreeRegisters() 
                    };
                    numAvailableRegisters = _addDM1View.AvailableRegisters.Count;
                    addPointWindow = _addDM1View;
                    break;

                case J1939IOPoint.J1939IO_Type.InputDM2:
                    pointCollection = Inputs;
                    newPoint = new J1939IOPoint() { IoType = J1939IOPoint.J1939IO_Type.InputDM2, Pgn = Resources.Constants.Pgn_DM2, PgnAcronym = "DM2 Table", BitLength = 48, TargetAddress = 0 };
                    J1939ConfigAddEditDMxView _addDM2View = new J1939ConfigAddEditDMxView(this.IsOverlappedOrOutOfBounds, newPoint) 
                    { 
                        Title = "Add J1939 Previously Active DTC Table", CurrentVM = this, AvailableRegisters = pointCollection.FreeRegisters() 
                    };
                    numAvailableRegisters = _addDM2View.AvailableRegisters.Count;
                    addPointWindow = _addDM2View;
                    break;

                case J1939IOPoint.J1939IO_Type.Output:
                    pointCollection = Outputs;
                    newPoint = new J1939IOPoint() { IoType = J1939IOPoint.J1939IO_Type.Output };
                    J1939ConfigAddEditOutputsView _addOutputView = new J1939ConfigAddEditOutputsView(newPoint) 
                    { 
                        Title = "Add J1939 Output Point", CurrentVM = this, AvailableRegisters = pointCollection.FreeRegisters() 
                    };
                    numAvailableRegisters = _addOutputView.AvailableRegisters.Count;
                    addPointWindow = _addOutputView;
                    break;

                default:
                    // Unknown types are logged, and the method returns before any window is shown
                    // or the grid is focused.
                    EventLog.Instance.Log("AddPoint called with an invalid I/O Type: {0}.", IoType);
                    return;
            }

            // The owner is set before the free-register check, even though the window is never
            // shown when no register is free.
            addPointWindow.Owner = Window.GetWindow(dg);

            // Display the Add/Edit Window only if there is a free register.
            if (numAvailableRegisters > 0)
            {
                // Display the Add/Edit Window.
                bool? dialogResult = addPointWindow.ShowDialog();
                // When the dialog returns true, the point is added, the table re-tested, the grid
                // re-sorted by TableOffset and the matching count raised, and then the workspace
                // is flagged.
                if (dialogResult.HasValue && dialogResult == true)
                {
                    // Add the point to the point collection.
                    pointCollection.Add(newPoint);
                    pointCollection.TestPointStatus();
                    SortControlByProperty(dg, "TableOffset", ListSortDirection.Ascending);
                    if (newPoint.IsOutput)
                    {
                        RaisePropertyChanged("OutputCount");
                    }
                    else
                    {
                        RaisePropertyChanged("InputCount");
                    }

                    // Update the IsChanged Flag.
                    IsChanged = true;
                }
            }
            else
            {
                // Bailout if there aren't any free registers to use.
                string msg = string.Format("{0}: Unable to add a new point. No free registers available.", pointCollection.ID);
                // With no free register in the target table, the dialog is never shown; the reason
                // goes both to a message box and to the event log.
                MessageBox.Show(msg, "Unable To Add Point", MessageBoxButton.OK, MessageBoxImage.Error);
                EventLog.Instance.Log(msg);
            }

            // Cleanup and set the focus.
            addPointWindow = null;
            dg.Focus();
        }


        #endregion Add I/O routines

        #region CustomizeColumns routines
        /// <summary>
        /// Lets the user rearrange the grid's columns except the last two, which stay fixed at the
        /// end.
        /// </summary>
        public void CustomizeColumns(DataGrid dg)
        {
            if (dg == null)
            {
                return;
            }

            // Retrieve the currently available columns.
            ObservableCollection<DataGridColumn> observableDataGridColumns = new ObservableCollection<DataGridColumn>(dg.Columns);

            // Remove the I/O and Pool Columns since these are handled internally by the IO and Pool tabs themselves.
            observableDataGridColumns.RemoveAt(observableDataGridColumns.Count - 1);
            // The grid needs at least two columns; with fewer, RemoveAt is called with a negative
            // index and throws.
            observableDataGridColumns.RemoveAt(observableDataGridColumns.Count - 1);

            // Pass the columns to the custom column window.
            J1939ConfigColumns customColumnView = new J1939ConfigColumns();
            customColumnView.Owner = Window.GetWindow(dg);
            customColumnView.Columns = observableDataGridColumns;

            // Display the window and retrieve the updated columns if the OK button is pressed.
            bool? dialogResult = customColumnView.ShowDialog();
            // The two trailing columns are read from dg.Columns before the grid is cleared;
            // reversing that order would lose them. Whatever the dialog leaves in its Columns
            // collection, in that order, becomes the grid's column list ahead of those two.
            if (dialogResult.HasValue && dialogResult == true)
            {
                // Readd the I/O and Pool columns to the end.
                customColumnView.Columns.Add(dg.Columns[dg.Columns.Count - 2]);
                customColumnView.Columns.Add(dg.Columns[dg.Columns.Count - 1]);

                // Delete the existing columns and replaced them with the new ones.
                dg.Columns.Clear();
                foreach (DataGridColumn dataGridColumn in customColumnView.Columns)
                {
                    dg.Columns.Add(dataGridColumn);
                }
            }
            dg.Focus();
        }
        #endregion CustomizeColumns routines
        #endregion I/O config DataGrid

        #region Inputs
        /// <summary>
        /// Executing this runs ReevaluateInputCommands, which re-queries the input commands whose
        /// enable state depends on the selection or on the point count.
        /// </summary>
        public RelayCommand InputSelectionChangedCommand
        {
            get { return _inputSelectionChangedCommand; }
        }
        /// <summary>
        /// Delete-all and customize-columns are left out because they have no can-execute check to
        /// re-query.
        /// </summary>
        public void ReevaluateInputCommands()
        {
            InputAddCommand.RaiseCanExecuteChanged();
            InputAddDM1Command.RaiseCanExecuteChanged();
            InputAddDM2Command.RaiseCanExecuteChanged();
            InputDeleteCommand.RaiseCanExecuteChanged();
            InputEditCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// The input commands delegate to the shared point routines with the inputs view's grid,
        /// which is read from _inputsView at call time.
        /// </summary>
        public RelayCommand InputEditCommand { get { return _inputEditCommand; } }
        public bool CanEditInput() { return CanEditPoint(_inputsView.InputsDataGrid); }
        public void EditInput() { EditPoint(_inputsView.InputsDataGrid); }

        public RelayCommand InputDeleteCommand { get { return _inputDeleteCommand; } }
        public bool CanDeleteInput() { return CanDeletePoint(_inputsView.InputsDataGrid); }
        public void DeleteInput() { DeletePoint(_inputsView.InputsDataGrid); }

        public RelayCommand InputsDeleteAllCommand { get { return _inputDeleteAllCommand; } }
        /// <summary>
        /// Clears only the input table, leaving reserved input points and all output points in
        /// place.
        /// </summary>
        public void DeleteAllInputs() { DeleteAllPoints(Inputs, _inputsView.InputsDataGrid); }

        public RelayCommand InputAddCommand { get { return _inputAddCommand; } }
        public RelayCommand InputAddDM1Command { get { return _inputAddDM1Command; } }
        public RelayCommand InputAddDM2Command { get { return _inputAddDM2Command; } }
        /// <summary>
        /// One can-execute check serves all three input add commands.
        /// </summary>
        public bool CanAddInput() { return CanAddPoint(_inputsView.InputsDataGrid); }
        public void AddInput() { AddPoint(_inputsView.InputsDataGrid, J1939IOPoint.J1939IO_Type.Input); }
        public void AddInputDM1() { AddPoint(_inputsView.InputsDataGrid, J1939IOPoint.J1939IO_Type.InputDM1); }
        public void AddInputDM2() { AddPoint(_inputsView.InputsDataGrid, J1939IOPoint.J1939IO_Type.InputDM2); }

        public RelayCommand InputCustomizeColumnsCommand { get { return _inputCustomizeColumnsCommand; } }
        public void CustomizeInputColumns() { CustomizeColumns(_inputsView.InputsDataGrid); }
        #endregion Inputs

        #region Outputs
        /// <summary>
        /// Output counterpart of InputSelectionChangedCommand. There are no DM commands on this
        /// side to re-query.
        /// </summary>
        public RelayCommand OutputSelectionChangedCommand
        {
            get { return _outputSelectionChangedCommand; }
        }
        public void ReevaluateOutputCommands()
        {
            OutputAddCommand.RaiseCanExecuteChanged();
            OutputDeleteCommand.RaiseCanExecuteChanged();
            OutputEditCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// The output commands mirror the input ones, acting on the outputs view's grid.
        /// </summary>
        public RelayCommand OutputEditCommand { get { return _outputEditCommand; } }
        public bool CanEditOutput() { return CanEditPoint(_outputsView.OutputsDataGrid); }
        public void EditOutput() { EditPoint(_outputsView.OutputsDataGrid); }

        public RelayCommand OutputDeleteCommand { get { return _outputDeleteCommand; } }
        public bool CanDeleteOutput() { return CanDeletePoint(_outputsView.OutputsDataGrid); }
        public void DeleteOutput() { DeletePoint(_outputsView.OutputsDataGrid); }

        public RelayCommand OutputsDeleteAllCommand { get { return _outputDeleteAllCommand; } }
        /// <summary>
        /// Clears only the output table; the same reserved-point rule applies.
        /// </summary>
        public void DeleteAllOutputs() { DeleteAllPoints(Outputs, _outputsView.OutputsDataGrid); }
        
        public RelayCommand OutputAddCommand { get { return _outputAddCommand; } }
        public bool CanAddOutput() { return CanAddPoint(_outputsView.OutputsDataGrid); }
        public void AddOutput() { AddPoint(_outputsView.OutputsDataGrid, J1939IOPoint.J1939IO_Type.Output); }

        public RelayCommand OutputCustomizeColumnsCommand { get { return _outputCustomizeColumnsCommand; } }
        /// <summary>
        /// Column customisation for the output grid, which needs the same two trailing columns as
        /// the input grid.
        /// </summary>
        public void CustomizeOutputColumns() { CustomizeColumns(_outputsView.OutputsDataGrid); }

        #endregion Outputs

        #endregion Properties
    }
}
