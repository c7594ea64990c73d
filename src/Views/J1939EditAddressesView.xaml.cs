/*
 * Lets the user pick an ordered list of network addresses, up to a given count, from the values 0
 * through 253. The used list starts as a copy of the caller's list. The unused list is rebuilt
 * from every candidate not in use, so it stays in ascending order. Use, Un-Use and the move
 * commands change the used list, while selection and focus handlers set the enabled flags; OK
 * stays off while no address is in use. On OK the caller's list is cleared and refilled with the
 * used addresses in their shown order.
 */
namespace SelraNia.Views
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for J1939EditAddressesView.xaml
    /// </summary>
    public partial class J1939EditAddressesView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Candidates 0 through 253, filled once in the constructor; the unused list is derived
        /// from it.
        /// </summary>
        private ObservableCollection<int> _allAddresses = new ObservableCollection<int>();
        private ObservableCollection<int> _usedAddresses;
        private ObservableCollection<int> _unusedAddresses;
        private bool _isOKEnabled = true;
        private bool _isUseEnabled;
        private bool _isUnUseEnabled;
        private bool _isMoveUpEnabled;
        private bool _isMoveDownEnabled;

        /// <summary>
        /// Track which list has focus; an emptied selection turns buttons off only in the list the
        /// user is in.
        /// </summary>
        private bool _usedAddressesHasFocus;
        private bool _availableAddressesHasFocus;

        /// <summary>
        /// The caller's own list object, kept so OK can overwrite its contents in place.
        /// </summary>
        private List<int> _finalAddresses;
        /// <summary>
        /// Upper limit on used addresses, checked when IsUseEnabled is set.
        /// </summary>
        private int _maxAddresses;

        /// <summary>
        /// Except keeps the order of _allAddresses and drops duplicates, so the unused list comes
        /// out ascending; for example, used 3 and 7 leave 0, 1, 2, 4, 5, 6, 8 and on. Focus returns
        /// whether focus was taken, which sets the available list's focus flag; it must follow
        /// InitializeComponent, which creates the list.
        /// </summary>
        public J1939EditAddressesView(ref List<int> networkAddresses, int maxAddresses)
        {
            this._finalAddresses = networkAddresses;
            this._maxAddresses = maxAddresses;

            for (int n = 0; n < 254; n++)
            {
                this._allAddresses.Add(n);
            }

            this._usedAddresses = new ObservableCollection<int>(networkAddresses);
            this._isOKEnabled = this._usedAddresses.Count > 0;
            this._unusedAddresses = new ObservableCollection<int>(this._allAddresses.Except(this._usedAddresses).ToList());

            this.InitializeComponent();
            this._availableAddressesHasFocus = this.lvAvailableAddresses.Focus();
        }

        public ObservableCollection<int> UnusedAddresses
        {
            get { return this._unusedAddresses; }
            set
            {
                this._unusedAddresses = value;
                this.NotifyPropertyChanged("UnusedAddresses");
            }
        }

        public ObservableCollection<int> UsedAddresses
        {
            get { return this._usedAddresses; }
            set
            {
                this._usedAddresses = value;
                this.NotifyPropertyChanged("UsedAddresses");
            }
        }

        public bool IsOKEnabled
        {
            get { return this._isOKEnabled; }
            private set
            {
                this._isOKEnabled = value;
                this.NotifyPropertyChanged("IsOKEnabled");
            }
        }

        public bool IsUseEnabled
        {
            get { return this._isUseEnabled; }
            private set
            {
                this._isUseEnabled = value;
                this.NotifyPropertyChanged("IsUseEnabled");
            }
        }

        public bool IsUnUseEnabled
        {
            get { return this._isUnUseEnabled; }
            private set
            {
                this._isUnUseEnabled = value;
                this.NotifyPropertyChanged("IsUnUseEnabled");
            }
        }

        public bool IsMoveUpEnabled
        {
            get { return this._isMoveUpEnabled; }
            private set
            {
                this._isMoveUpEnabled = value;
                this.NotifyPropertyChanged("IsMoveUpEnabled");
            }
        }

        public bool IsMoveDownEnabled
        {
            get { return this._isMoveDownEnabled; }
            private set
            {
                this._isMoveDownEnabled = value;
                this.NotifyPropertyChanged("IsMoveDownEnabled");
            }
        }

        private void J1939NetworkAddressUse_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.UseAddress();
        }

        private void J1939NetworkAddressUnUse_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.UnUseAddress();
        }

        /// <summary>
        /// Needs an index above 0, as IsMoveUpEnabled requires; the address is taken out, put back
        /// one place earlier and selected again. Example: index 1 moves to 0.
        /// </summary>
        private void J1939NetworkAddressMoveUp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            int index = this.lvUsedAddresses.SelectedIndex;
            int address = (int)this.lvUsedAddresses.SelectedItem;
            this.UsedAddresses.RemoveAt(index);
            this.UsedAddresses.Insert(--index, address);
            this.lvUsedAddresses.SelectedIndex = index;
        }

        /// <summary>
        /// Needs an index below the last, as IsMoveDownEnabled requires. Example: with three
        /// addresses, index 0 moves to 1.
        /// </summary>
        private void J1939NetworkAddressMoveDown_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            int index = this.lvUsedAddresses.SelectedIndex;
            int address = (int)this.lvUsedAddresses.SelectedItem;
            this.UsedAddresses.RemoveAt(index);
            this.UsedAddresses.Insert(++index, address);
            this.lvUsedAddresses.SelectedIndex = index;
        }

        /// <summary>
        /// The used list's order becomes the caller's result; the list object passed in is cleared
        /// and refilled rather than replaced.
        /// </summary>
        private void J1939NetworkAddressOK_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.DialogResult = true;

            this._finalAddresses.Clear();
            _finalAddresses.AddRange(this.UsedAddresses);

            this.Close();
        }

        /// <summary>
        /// Taking focus clears the used list's selection, so only one list has a selected address
        /// at a time.
        /// </summary>
        private void AvailableAddresses_GotFocus(object sender, RoutedEventArgs e)
        {
            this._availableAddressesHasFocus = true;
            this.lvUsedAddresses.SelectedItem = null;
        }

        private void AvailableAddresses_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this._availableAddressesHasFocus = true;
            this.lvUsedAddresses.SelectedItem = null;
        }

        private void AvailableAddresses_LostFocus(object sender, RoutedEventArgs e)
        {
            this._availableAddressesHasFocus = false;
        }

        private void AvailableAddresses_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this._availableAddressesHasFocus = false;
        }

        private void AvailableAddresses_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.lvAvailableAddresses.SelectedItem != null)
            {
                // Use is allowed only while fewer addresses are in use than the limit. Example: a
                // limit of 2 with two in use keeps Use off.
                this.IsUseEnabled = (this.lvUsedAddresses.Items.Count < this._maxAddresses) ? true : false;
                this.IsUnUseEnabled = false;
                this.IsMoveUpEnabled = false;
                this.IsMoveDownEnabled = false;
            }
            else
            {
                if (this._availableAddressesHasFocus) { this.IsUseEnabled = false; }
            }
        }

        private void UsedAddresses_GotFocus(object sender, RoutedEventArgs e)
        {
            this._usedAddressesHasFocus = true;
            this.lvAvailableAddresses.SelectedItem = null;
        }

        private void UsedAddresses_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this._usedAddressesHasFocus = true;
            this.lvAvailableAddresses.SelectedItem = null;
        }

        private void UsedAddresses_LostFocus(object sender, RoutedEventArgs e)
        {
            this._usedAddressesHasFocus = false;
        }

        private void UsedAddresses_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this._usedAddressesHasFocus = false;
        }

        private void UsedAddresses_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.lvUsedAddresses.SelectedItem != null)
            {
                this.IsUseEnabled = false;
                // Un-Use is allowed even for the last used address; UnUseAddress then turns OK off
                // so the dialog cannot confirm an empty list.
                this.IsUnUseEnabled = (this.lvUsedAddresses.Items.Count > 0) ? true : false;
                this.IsMoveUpEnabled = (this.lvUsedAddresses.SelectedIndex > 0) ? true : false;
                this.IsMoveDownEnabled = (this.lvUsedAddresses.SelectedIndex < (this.lvUsedAddresses.Items.Count) - 1) ? true : false;
            }
            else
            {
                if (this._usedAddressesHasFocus)
                {
                    this.IsUnUseEnabled = false;
                    this.IsMoveUpEnabled = false;
                    this.IsMoveDownEnabled = false;
                }
            }
        }

        /// <summary>
        /// Double-click follows the same rule as the Use button, so the limit and selection checks
        /// apply.
        /// </summary>
        private void lvAvailableAddresses_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if(IsUseEnabled)
            {
                UseAddress();
            }
        }

        private void lvUsedAddresses_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (IsUnUseEnabled)
            {
                UnUseAddress();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] string info = null)
        {
            this.PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// Appends the selected address to the end of the used list and rebuilds the unused list
        /// without it. The selection stays at the old position: with unused 5, 6, 7 and index 2
        /// selected, the rebuilt list has two items, so the index backs off to 1 and 6 is selected.
        /// </summary>
        private void UseAddress()
        {
            int indexAvailable = this.lvAvailableAddresses.SelectedIndex;
            int address = (int)this.lvAvailableAddresses.SelectedItem;
            this.UsedAddresses.Add(address);
            if (!this.IsOKEnabled)
            {
                this.IsOKEnabled = true;
            }

            this.UnusedAddresses = new ObservableCollection<int>(this._allAddresses.Except(this._usedAddresses).ToList());
            
            if (indexAvailable == this.lvAvailableAddresses.Items.Count)
            {
                // remove at end of list
                // back off one
                indexAvailable--;
            }
            
            this.lvAvailableAddresses.SelectedIndex = indexAvailable;
        }

        /// <summary>
        /// Removes the selected address from the used list; the rebuilt unused list puts it back in
        /// its ascending position. The used selection steps back one when the last entry was
        /// removed; emptying the list gives -1 and no selection.
        /// </summary>
        private void UnUseAddress()
        {
            int indexUsed = this.lvUsedAddresses.SelectedIndex;
            int address = (int)this.lvUsedAddresses.SelectedItem;
            this.UsedAddresses.Remove(address);
            if (this.UsedAddresses.Count == 0)
            {
                // got to 0 addresses - cannot allow
                this.IsOKEnabled = false;
            }

            this.UnusedAddresses = new ObservableCollection<int>(this._allAddresses.Except(this._usedAddresses).ToList());
            
            if (indexUsed == this.lvUsedAddresses.Items.Count)
            {
                // remove at end of list
                // back off one
                indexUsed--;
            }

            this.lvUsedAddresses.SelectedIndex = indexUsed;
        }
    }
}
