/*
 * Hosts the outputs data grid for a J1939ConfigVM and forwards grid events to it. The sort handler
 * orders rows by TableOffset, finished cell edits call PointEditedInGrid with the Outputs
 * collection, and edits of reserved points are cancelled before they start. Integer text boxes
 * accept typed text only when it is all digits.
 */
namespace SelraNia.Views
{
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Data;
    using SelraNia.Models;
    using SelraNia.ViewModels;
    using System.Windows.Controls;
    using System.Text.RegularExpressions;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Interaction logic for J1939ConfigOutputsView.xaml
    /// </summary>
    public partial class J1939ConfigOutputsView : UserControl, INotifyPropertyChanged
    {
        // J1939Config magic numbers
        public const int RegisterSizeCombo8bit = 0;
        public const int RegisterSizeCombo16bit = 1;
        public const int RegisterSizeCombo32bit = 2;

        private J1939ConfigVM _currentVM;

        public J1939ConfigOutputsView()
        {
            this.InitializeComponent();
        }

        public J1939ConfigVM CurrentVM
        {
            get { return this._currentVM; }
            set
            {
                this._currentVM = value;
                this.NotifyPropertyChanged("CurrentVM");
            }
        }

        /// <summary>
        /// Exposes the grid named in the XAML to code outside this control.
        /// </summary>
        public DataGrid OutputsDataGrid 
        {
            get { return this.dgOutputs; }
        }

        /// <summary>
        /// Setting Handled rejects the input, so typed text that is not all digits never reaches
        /// the box; a letter or a minus sign is refused.
        /// </summary>
        private void IntTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsCharAllowed(e.Text);
        }

        private static bool IsCharAllowed(string text)
        {
            // IsMatch succeeds only if every character of the text is a digit.
            Regex regex = new Regex("^[0-9]+$");
            return regex.IsMatch(text);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] string info = null)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        private void SortOutputs(object sender, RoutedEventArgs e)
        {
            // Sorting is done by the view model on the grid itself, ascending by the TableOffset
            // property.
            this.CurrentVM.SortControlByProperty(this.dgOutputs, "TableOffset", ListSortDirection.Ascending);
        }

        /// <summary>
        /// Reserved points are not edited in a cell either, as the Edit command leaves them alone.
        /// </summary>
        private void Point_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            e.Cancel = ((J1939IOPoint)e.Row.Item).IsReserved;
        }

        private void Point_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            // Runs after a binding pushes a grid edit to its source; the view model gets the whole
            // Outputs collection rather than the changed row.
            this.CurrentVM.PointEditedInGrid(this.CurrentVM.Outputs);
        }
    }
}
