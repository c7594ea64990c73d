/*
 * Lets the user choose which data grid columns are shown and in what order. Assigning Columns
 * splits the given columns into a visible and a hidden list by their Visibility, then empties the
 * given collection. The command handlers move columns between the two lists or reorder the visible
 * one. Selection and focus handlers keep the four Is...Enabled flags in step with what is
 * selected, and a list clears the other list's selection when it takes focus. On OK the columns go
 * back into Columns, visible ones first, with new display indexes.
 */
namespace SelraNia.Views
{
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for J1939ConfigColumns.xaml
    /// </summary>
    public partial class J1939ConfigColumns : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The caller's collection; it stays empty while the dialog is open and is refilled only by
        /// the OK handler.
        /// </summary>
        private ObservableCollection<DataGridColumn> _columns;
        private ObservableCollection<DataGridColumn> _hidden = new ObservableCollection<DataGridColumn>();
        private ObservableCollection<DataGridColumn> _visible = new ObservableCollection<DataGridColumn>();
        private bool _isVisibleEnabled;
        private bool _isHideEnabled;
        private bool _isMoveUpEnabled;
        private bool _isMoveDownEnabled;

        /// <summary>
        /// Track which list has focus, so an emptied selection turns buttons off only in the list
        /// the user is working in.
        /// </summary>
        private bool _hiddenColumnsHasFocus;
        private bool _visibleColumnsHasFocus;

        public J1939ConfigColumns()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Set this before showing the dialog; the setter moves every column into VisibleColumns or
        /// HiddenColumns and clears the collection it was given.
        /// </summary>
        public ObservableCollection<DataGridColumn> Columns
        {
            get { return this._columns; }
            set
            {
                this._columns = value;
                this.SeparateColumns();
                this.NotifyPropertyChanged("Columns");
            }
        }

        public ObservableCollection<DataGridColumn> HiddenColumns
        {
            get { return this._hidden; }
            set
            {
                this._hidden = value;
                this.NotifyPropertyChanged("HiddenColumns");
            }
        }

        public ObservableCollection<DataGridColumn> VisibleColumns
        {
            get { return this._visible; }
            set
            {
                this._visible = value;
                this.NotifyPropertyChanged("VisibleColumns");
            }
        }

        public bool IsVisibleEnabled
        {
            get { return this._isVisibleEnabled; }
            private set
            {
                this._isVisibleEnabled = value;
                this.NotifyPropertyChanged("IsVisibleEnabled");
            }
        }

        public bool IsHideEnabled
        {
            get { return this._isHideEnabled; }
            private set
            {
                this._isHideEnabled = value;
                this.NotifyPropertyChanged("IsHideEnabled");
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

        /// <summary>
        /// Moves the selected hidden column to the end of the visible list, then selects the hidden
        /// entry now at the same position. Example: three hidden columns with index 2 selected
        /// leave two, so the index equals the count and backs off to 1; emptying the list gives -1,
        /// which means no selection.
        /// </summary>
        private void J1939ColumnsVisible_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            int indexHidden = this.lvHiddenColumns.SelectedIndex;
            DataGridColumn columnToMove = (DataGridColumn)this.lvHiddenColumns.SelectedItem;

            this.VisibleColumns.Add(columnToMove);
            this.HiddenColumns.Remove(columnToMove);

            if (indexHidden == this.lvHiddenColumns.Items.Count)
            {
                // remove at end of list
                // back off one
                indexHidden--;
            }

            this.lvHiddenColumns.SelectedIndex = indexHidden;
        }

        /// <summary>
        /// Mirror of the handler above: the selected visible column goes to the end of the hidden
        /// list, and the selection stays at the same place in the visible list, stepping back one
        /// when the last entry was removed.
        /// </summary>
        private void J1939ColumnsHide_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            int indexVisible = this.lvVisibleColumns.SelectedIndex;
            DataGridColumn columnToMove = (DataGridColumn)this.lvVisibleColumns.SelectedItem;

            this.HiddenColumns.Add(columnToMove);
            this.VisibleColumns.Remove(columnToMove);

            if (indexVisible == this.lvVisibleColumns.Items.Count)
            {
                // remove at end of list
                // back off one
                indexVisible--;
            }

            this.lvVisibleColumns.SelectedIndex = indexVisible;
        }

        /// <summary>
        /// Removes the column, reinserts it one place earlier and selects it again, since removing
        /// it drops the selection. It needs an index above 0, the same rule that sets
        /// IsMoveUpEnabled; for example, index 2 goes to index 1.
        /// </summary>
        private void J1939ColumnsMoveUp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            int index = this.lvVisibleColumns.SelectedIndex;
            DataGridColumn column = (DataGridColumn)this.lvVisibleColumns.SelectedItem;
            this.VisibleColumns.RemoveAt(index);
            this.VisibleColumns.Insert(--index, column);
            this.lvVisibleColumns.SelectedIndex = index;
        }

        /// <summary>
        /// Same as Move Up but one place later; it needs an index below the last, as
        /// IsMoveDownEnabled checks. Example: with four columns, index 1 goes to 2.
        /// </summary>
        private void J1939ColumnsMoveDown_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            int index = this.lvVisibleColumns.SelectedIndex;
            DataGridColumn column = (DataGridColumn)this.lvVisibleColumns.SelectedItem;
            this.VisibleColumns.RemoveAt(index);
            this.VisibleColumns.Insert(++index, column);
            this.lvVisibleColumns.SelectedIndex = index;
        }

        /// <summary>
        /// Writes the result back into Columns: visible columns in their list order, then hidden
        /// ones, all numbered by one running index. Example: visible A and B with hidden C get
        /// display indexes 0, 1 and 2, with C set to Hidden.
        /// </summary>
        private void J1939ColumnsOK_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            int index = 0;
            foreach (DataGridColumn column in this.VisibleColumns)
            {
                column.DisplayIndex = index++;
                column.Visibility = Visibility.Visible;
                this.Columns.Add(column);
            }
            foreach (DataGridColumn column in this.HiddenColumns)
            {
                column.DisplayIndex = index++;
                column.Visibility = Visibility.Hidden;
                this.Columns.Add(column);
            }

            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Taking focus clears the other list's selection, so that list's SelectionChanged handler
        /// runs with nothing selected if it had a selection.
        /// </summary>
        private void HiddenColumns_GotFocus(object sender, RoutedEventArgs e)
        {
            this._hiddenColumnsHasFocus = true;
            this.lvVisibleColumns.SelectedItem = null;
        }

        private void HiddenColumns_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this._hiddenColumnsHasFocus = true;
            this.lvVisibleColumns.SelectedItem = null;
        }

        private void HiddenColumns_LostFocus(object sender, RoutedEventArgs e)
        {
            this._hiddenColumnsHasFocus = false;
        }

        private void HiddenColumns_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this._hiddenColumnsHasFocus = false;
        }

        /// <summary>
        /// A selected hidden column allows only Show; the move buttons apply to visible columns
        /// only.
        /// </summary>
        private void HiddenColumns_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.lvHiddenColumns.SelectedItem != null)
            {
                this.IsVisibleEnabled = true;
                this.IsHideEnabled = false;
                this.IsMoveUpEnabled = false;
                this.IsMoveDownEnabled = false;
            }
            else
            {
                if (this._hiddenColumnsHasFocus) { this.IsVisibleEnabled = false; }
            }
        }

        private void VisibleColumns_GotFocus(object sender, RoutedEventArgs e)
        {
            this._visibleColumnsHasFocus = true;
            this.lvHiddenColumns.SelectedItem = null;
        }

        private void VisibleColumns_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this._visibleColumnsHasFocus = true;
            this.lvHiddenColumns.SelectedItem = null;
        }

        private void VisibleColumns_LostFocus(object sender, RoutedEventArgs e)
        {
            this._visibleColumnsHasFocus = false;
        }

        private void VisibleColumns_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this._visibleColumnsHasFocus = false;
        }

        private void VisibleColumns_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.lvVisibleColumns.SelectedItem != null)
            {
                this.IsVisibleEnabled = false;
                // Hide needs more than one visible column, so the last visible column cannot be
                // hidden this way; Move Up needs a row above and Move Down a row below. Example:
                // four columns with index 3 selected enable Up but not Down.
                this.IsHideEnabled = (this.lvVisibleColumns.Items.Count > 1) ? true : false;
                this.IsMoveUpEnabled = (this.lvVisibleColumns.SelectedIndex > 0) ? true : false;
                this.IsMoveDownEnabled = (this.lvVisibleColumns.SelectedIndex < (this.lvVisibleColumns.Items.Count) - 1) ? true : false;
            }
            else
            {
                if (_visibleColumnsHasFocus)
                {
                    this.IsHideEnabled = false;
                    this.IsMoveUpEnabled = false;
                    this.IsMoveDownEnabled = false;
                }
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the calling member's name when no argument is given; the
        /// setters here pass the name explicitly.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string info = null)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Columns that are Hidden or Collapsed both land in HiddenColumns. The lists are not
        /// cleared first, so each Columns assignment adds to what they already hold. Clearing
        /// Columns afterwards keeps each column in one place until OK adds it back.
        /// </summary>
        private void SeparateColumns()
        {
            foreach (DataGridColumn column in Columns)
            {
                if (column.Visibility == Visibility.Visible)
                {
                    this.VisibleColumns.Add(column);
                }
                else
                {
                    this.HiddenColumns.Add(column);
                }
            }

            this.Columns.Clear();
        }
    }
}
