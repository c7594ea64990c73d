/*
 * Runs a modal dialog for adding or editing one J1939 output point, built like the inputs dialog:
 * a filterable grid of SPN definitions and a register list each write their selection into the
 * point given to the constructor. CurrentVM and AvailableRegisters are assigned by the caller
 * after construction. Loading resets the filter and, for an edit, selects the register matching
 * the original point's table offset. Selections, lost focus and OK each call ValidatePoints, and
 * only a point whose IsValid is true lets OK close the window with a true DialogResult.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

using SelraNia.Models;
using SelraNia.ViewModels;
using System.Windows.Controls;


namespace SelraNia.Views
{
    /// <summary>
    /// Interaction logic for J1939ConfigAddEditOutputsView.xaml
    /// </summary>
    public partial class J1939ConfigAddEditOutputsView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Dereferenced by every handler that changes the point, so it must be assigned before
        /// those events can fire.
        /// </summary>
        private J1939ConfigVM _currentVM;
        private Registers _availableRegisters;
        /// <summary>
        /// Edited in place; Point exposes this same object rather than a copy.
        /// </summary>
        private J1939IOPoint _newPoint;
        /// <summary>
        /// Null in add mode, in which case no register is preselected on load.
        /// </summary>
        private J1939IOPoint _originalPoint;

        /// <summary>
        /// Adds a new point: no original point.
        /// </summary>
        public J1939ConfigAddEditOutputsView(J1939IOPoint newPoint) : this(newPoint, null)
        {
        }

        public J1939ConfigAddEditOutputsView(J1939IOPoint newPoint, J1939IOPoint originalPoint)
        {
            _newPoint = newPoint;
            _originalPoint = originalPoint;
            InitializeComponent();
        }

        /// <summary>
        /// Setters notify through CallerMemberName, so XAML bindings pick up a newly assigned
        /// value.
        /// </summary>
        public J1939ConfigVM CurrentVM
        {
            get
            {
                return _currentVM;
            }
            set
            {
                _currentVM = value;
                NotifyPropertyChanged();
            }
        }

        public Registers AvailableRegisters
        {
            get
            {
                return _availableRegisters;
            }
            set
            {
                _availableRegisters = value;
                NotifyPropertyChanged();
            }
        }

        public J1939IOPoint Point
        {
            get
            {
                return _newPoint;
            }
            set
            {
                _newPoint = value;
                NotifyPropertyChanged();
            }
        }
        /// <summary>
        /// Returns the singleton's collection, shared by every dialog instance; it has no setter
        /// and never notifies.
        /// </summary>
        public ObservableCollection<J1939SPNDefinition> Definitions
        {
            get
            {
                return J1939SPNDefinitions.Instance.Definitions;
            }
        }
        /// <summary>
        /// Walks the list for the first register with the original TableOffset; setting
        /// SelectedIndex fires lvTableAddress_SelectionChanged, which writes that register's
        /// offsets into Point.
        /// </summary>
        private void OnEditSelectRegisterAddress()
        {
            if (_originalPoint == null) { return; }

            int index = 0;
            foreach (var reg in lvTableAddress.Items)
            {
                if ((reg as Register).TableOffset == _originalPoint.TableOffset)
                {
                    lvTableAddress.SelectedIndex = index;
                    lvTableAddress.Focus();

                    // Scroll the selected item into view
                    var itemsHost = typeof(ItemsControl).InvokeMember("_itemsHost",
                        System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.GetField | System.Reflection.BindingFlags.NonPublic,
                        null, lvTableAddress, null) as VirtualizingStackPanel;
                    // The hosting panel is read from ItemsControl's non-public _itemsHost field by
                    // reflection; the scroll is proportional to position, so index 10 of 50 items
                    // with ScrollableHeight 500 gives 500 * 10 / 50 = 100.
                    double offset = itemsHost.ScrollOwner.ScrollableHeight * index / lvTableAddress.Items.Count;
                    itemsHost.SetVerticalOffset(offset);
                    break;
                }
                else
                {
                    index++;
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] String info = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// Removing the Filter redisplays all definitions; emptying the boxes keeps the next Apply
        /// from reusing old text.
        /// </summary>
        private void ClearFilter()
        {
            // Clear the old filter function...
            CollectionView cv = (CollectionView)CollectionViewSource.GetDefaultView(dgAddEditOutput.ItemsSource);
            cv.Filter = null;
            // Disable the clear filter button
            btnClearFilter.IsEnabled = false;
            // Clear the items...
            tbPGNFilter.Text = string.Empty;
            tbPGNLabelFilter.Text = string.Empty;
            tbSPNFilter.Text = string.Empty;
            tbSPNNameFilter.Text = string.Empty;
        }

        /// <summary>
        /// The default view from GetDefaultView is shared per collection, so a filter left by
        /// another dialog on these definitions is removed before preselecting.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ClearFilter();
            OnEditSelectRegisterAddress();
        }

        private void btnClearFilter_Click(object sender, RoutedEventArgs e)
        {
            ClearFilter();
        }

        private void btnApplyFilter_Click(object sender, RoutedEventArgs e)
        {
            CollectionView cv = (CollectionView)CollectionViewSource.GetDefaultView(dgAddEditOutput.ItemsSource);
            cv.Filter = FilterFunction;
            btnClearFilter.IsEnabled = true;
        }

        /// <summary>
        /// Each non-empty box must appear, ignoring case, inside its field's text; the first
        /// non-empty box sets isMatch and later boxes AND into it. SPN name box "speed" alone keeps
        /// any definition whose SPNName contains "Speed". With every box empty isMatch is never
        /// set, so all rows are hidden.
        /// </summary>
        private bool FilterFunction(object item)
        {
            // Every non-empty filter must match ('AND' semantics)
            bool isMatch = false;
            bool isFirst = true;
            J1939SPNDefinition definition = item as J1939SPNDefinition;

            if (tbPGNFilter.Text.Length > 0)
            {
                isFirst = false;
                isMatch = definition.PGN.ToString().ToLower().Contains(tbPGNFilter.Text.ToLower());
            }
            if (tbPGNLabelFilter.Text.Length > 0)
            {
                if (isFirst)
                {
                    isFirst = false;
                    isMatch = definition.PGNLabel.ToString().ToLower().Contains(tbPGNLabelFilter.Text.ToLower());
                }
                else
                {
                    isMatch = isMatch && definition.PGNLabel.ToString().ToLower().Contains(tbPGNLabelFilter.Text.ToLower());
                }
            }
            if (tbSPNFilter.Text.Length > 0)
            {
                if (isFirst)
                {
                    isFirst = false;
                    isMatch = definition.SPN.ToString().ToLower().Contains(tbSPNFilter.Text.ToLower());
                }
                else
                {
                    isMatch = isMatch && definition.SPN.ToString().ToLower().Contains(tbSPNFilter.Text.ToLower());
                }
            }
            if (tbSPNNameFilter.Text.Length > 0)
            {
                if (isFirst)
                {
                    isFirst = false;
                    isMatch = definition.SPNName.ToString().ToLower().Contains(tbSPNNameFilter.Text.ToLower());
                }
                else
                {
                    isMatch = isMatch && definition.SPNName.ToString().ToLower().Contains(tbSPNNameFilter.Text.ToLower());
                }
            }

            return isMatch;
        }
        #region Edit Point

        /// <summary>
        /// Writes the selected definition's PGN and SPN values onto Point, converting SPN to a
        /// string; a null selection copies nothing.
        /// </summary>
        private void dgAddEditOutput_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            J1939SPNDefinition definition = dgAddEditOutput.SelectedItem as J1939SPNDefinition;
            if (definition != null)
            {
                Point.Pgn = definition.PGN;
                Point.PgnLabel = definition.PGNLabel;
                Point.PgnAcronym = definition.PGNAcronym;
                Point.Spn = definition.SPN.ToString();
                Point.SpnName = definition.SPNName;
                Point.PgnOffset = definition.PgnOffset;
                Point.BitLength = definition.SPNBitLength;
                Point.Priority = definition.DefaultPriority;
                CurrentVM.ValidatePoints(_newPoint, _originalPoint);
            }
        }

        /// <summary>
        /// Validation is skipped while the list is not visible, so a selection made before the
        /// window shows only updates Point.
        /// </summary>
        private void lvTableAddress_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            Register tableAddress = lvTableAddress.SelectedItem as Register;
            if (tableAddress != null && Point != null)
            {
                Point.TableOffset = tableAddress.TableOffset;
                Point.RegisterBitOffset = tableAddress.RegisterBitOffset;
                if (lvTableAddress.IsVisible)
                {
                    CurrentVM.ValidatePoints(_newPoint, _originalPoint);
                }
            }
        }

        /// <summary>
        /// Pushes the bound Text into its source before validating, so the typed value is checked.
        /// </summary>
        private void ValidateOnLostFocus(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Control control = (System.Windows.Controls.Control)sender;
            control.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).UpdateSource();

            CurrentVM.ValidatePoints(_newPoint, _originalPoint);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Ensure the point is revalidated prior to exiting out the window so that the OK button can be grayed out as needed
            CurrentVM.ValidatePoints(_newPoint, _originalPoint);

            // Allow the edit to proceed
            if (Point.IsValid)
            {
                // Setting the field directly bypasses the AvailableRegisters setter, so no
                // PropertyChanged is raised.
                DialogResult = true;
                _availableRegisters = null;
                Close();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            _availableRegisters = null;
            Close();
        }

        #endregion
    }
}
