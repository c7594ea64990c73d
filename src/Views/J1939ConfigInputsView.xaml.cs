using System.Windows.Controls;
using SelraNia.ViewModels;
using System.Windows;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Windows.Data;
using SelraNia.Models;

namespace SelraNia.Views
{
    public partial class J1939ConfigInputsView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Positions of the register size choices, from 8 bit at 0 to 32 bit at 2.
        /// </summary>
        public const int RegisterSizeCombo8bit = 0;
        public const int RegisterSizeCombo16bit = 1;
        public const int RegisterSizeCombo32bit = 2;

        public J1939ConfigInputsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting Handled stops the typed text from reaching the box, so only digit entry gets
        /// through.
        /// </summary>
        private void IntTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Replace the input if we don't allow it
            e.Handled = !IsCharAllowed(e.Text);
        }

        // Returns true if the input should be allowed, which is only
        // true for characters that are digits
        private static bool IsCharAllowed(string text)
        {
            // The text passes only when every character is 0 to 9.
            Regex regex = new Regex("^[0-9]+$");
            return regex.IsMatch(text);
        }

        public J1939ConfigVM CurrentVM
        {
            get { return _currentVM; }
            set { _currentVM = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// Exposes the inputs grid so code outside the view can reach it.
        /// </summary>
        public DataGrid InputsDataGrid
        {
            get { return dgInputs; }
        }

        J1939ConfigVM _currentVM;

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        void NotifyPropertyChanged([CallerMemberName]string info = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        #endregion INotifyPropertyChanged

        /// <summary>
        /// Orders the grid rows by TableOffset, lowest first.
        /// </summary>
        private void SortInputs(object sender, RoutedEventArgs e)
        {
            CurrentVM.SortControlByProperty(dgInputs, "TableOffset", System.ComponentModel.ListSortDirection.Ascending);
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
            CurrentVM.PointEditedInGrid(CurrentVM.Inputs);
        }
    } // end class definition
} // end namespace
