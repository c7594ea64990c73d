using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using SelraNia.Models;
using SelraNia.ViewModels;

namespace SelraNia.Views
{
    /// <summary>
    /// Interaction logic for J1939ConfigAddEditDMxView.xaml
    /// </summary>
    public partial class J1939ConfigAddEditDMxView : Window, INotifyPropertyChanged
    {
        #region Fields

        private J1939ConfigVM _currentVM;
        private Registers _availableRegisters;
        private J1939IOPoint _newPoint;
        private J1939IOPoint _originalPoint;
        /// <summary>
        /// The func that tests the point for overlap or out of bounds.
        /// </summary>
        private Func<J1939IOPoint, J1939IOPoint, bool> _overlapOrOutOfBoundsFunc;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Adds a new point: no original point.
        /// </summary>
        public J1939ConfigAddEditDMxView(Func<J1939IOPoint, J1939IOPoint, bool> overlapOrOutOfBoundsFunc, J1939IOPoint newPoint) : this(overlapOrOutOfBoundsFunc, newPoint, null)
        {
        }

        /// <summary>
        /// Constructor with an original point is for editing an existing point.
        /// </summary>
        /// <param name="overlapOrOutOfBoundsFunc"></param>
        /// <param name="newPoint"></param>
        /// <param name="originalPoint"></param>
        public J1939ConfigAddEditDMxView(Func<J1939IOPoint, J1939IOPoint, bool> overlapOrOutOfBoundsFunc, J1939IOPoint newPoint, J1939IOPoint originalPoint)
        {
            _newPoint = newPoint;
            // A null original point means a new point is being added. OnEditSelectRegisterAddress
            // then preselects nothing.
            _originalPoint = originalPoint;
            _overlapOrOutOfBoundsFunc = overlapOrOutOfBoundsFunc;
            this.InitializeComponent();
        }

        #endregion Constructors

        #region Bindable properties

        /// <summary>
        /// CurrentVM is just a holder for the View Model.  THis publically supplied the bindable
        /// property and internall, the normal Get/Set of a Property holding the data is used.
        /// </summary>
        public J1939ConfigVM CurrentVM
        {
            get { return _currentVM; }
            set
            {
                _currentVM = value;
                NotifyPropertyChanged();
            }
        }

        public Registers AvailableRegisters
        {
            get { return _availableRegisters; }
            set
            {
                _availableRegisters = value;
                NotifyPropertyChanged();
            }
        }

        public J1939IOPoint Point
        {
            get { return _newPoint; }
            set
            {
                _newPoint = value;
                NotifyPropertyChanged();
            }
        }

        #endregion Bindable properties

        #region Methods
        private void OnEditSelectRegisterAddress()
        {
            // When adding, there is no existing register to select or scroll to.
            if (_originalPoint == null)
                return;

            int pos = 0;
            foreach (var item in (this.lvTableAddress.Items))
            {
                // Every list item is expected to be a Register. Any other item would leave register
                // null and fail on the next line.
                var register = item as Register;

                // Matching uses TableOffset only, and the first matching row wins.
                if (register.TableOffset == _originalPoint.TableOffset)
                {
                    lvTableAddress.SelectedIndex = pos;
                    lvTableAddress.Focus();

                    // Code below is required to force the boxes to show the selected items
                    VirtualizingStackPanel panel = (VirtualizingStackPanel)typeof(ItemsControl).InvokeMember("_itemsHost", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.GetField, null, lvTableAddress, null);
                    var scrollableHeight = panel.ScrollOwner.ScrollableHeight;
                    // The scroll offset is proportional to the row position. For example, a
                    // scrollable height of 900 with row 30 of 100 gives 900 * 30 / 100 = 270.
                    var yValue = (scrollableHeight) * pos / this.lvTableAddress.Items.Count;
                    panel.SetVerticalOffset(yValue);

                    break;
                }

                pos++;
            }
        }

        #endregion Methods
        #region NotifyPropertyChange notifies that a property changed
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] string info = null)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

        #region Selection changed
        private void lvTableAddress_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The pattern match skips a cleared selection and a null Point.
            if (lvTableAddress.SelectedItem is Register selectedRegister && Point != null)
            {
                // Both the table offset and the bit offset are copied so the point matches the
                // chosen register exactly.
                Point.TableOffset = selectedRegister.TableOffset;
                Point.RegisterBitOffset = selectedRegister.RegisterBitOffset;

                // Don't test for any warnings if we're still initializing.
                if (lvTableAddress.IsVisible)
                    TestForOverlapOrOutOfBounds();
            }
        }

        private void DiagEntriesTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Trigger the update so the validation binding can trigger
            (sender as Control).GetBindingExpression(TextBox.TextProperty).UpdateSource();

            TestForOverlapOrOutOfBounds();
        }
        #endregion Selection changed

        #region Button Clicks

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // The function's bool result is discarded. The OK decision relies only on
            // Point.IsValid after the test has run.
            TestForOverlapOrOutOfBounds();

            // An invalid point leaves the dialog open so the user can correct it.
            if (Point.IsValid)
            {
                // Tell the caller that editing is done
                DialogResult = true;

                // Set the available registers to null
                // just tp ensure we release the memory for it.
                _availableRegisters = null;

                //Close the edit dialog
                this.Close();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Tell the caller that they should abort 
            // the edit, since the user cancel ed the edit.
            DialogResult = false;

            // Set the available registers to null
            // just tp ensure we release the memory for it.
            _availableRegisters = null;

            // Close the edit dialog
            this.Close();
        }

        /// <summary>
        /// Runs the overlap and out-of-bounds test on the point being edited.
        /// </summary>
        private void TestForOverlapOrOutOfBounds()
        {
            // The point being edited and the original point (null when adding) are both passed, so
            // an edited point can be told apart from its own earlier position.
            this._overlapOrOutOfBoundsFunc.Invoke(_newPoint, _originalPoint);
        }

        #endregion Button Clicks

        #region Window events

        /// <summary>
        /// Executed when the window has finished loading.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // By Loaded the list has its items and scroll host. Selecting here also raises
            // SelectionChanged, which copies the offsets into Point.
            this.OnEditSelectRegisterAddress();
        }

        #endregion Window events
    }
}
