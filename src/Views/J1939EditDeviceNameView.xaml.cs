/*
 * Code-behind for a modal dialog that holds a J1939EditDeviceNameVM for its bindings and reports
 * how it was closed through DialogResult. The caller sets CurrentVM, shows the window, and reads
 * DialogResult afterwards: true after OK, false after Cancel.
 */
using System.Windows;
using SelraNia.ViewModels;
using SelraNia.Models;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SelraNia.Views
{
    public partial class J1939EditDeviceNameView : Window, INotifyPropertyChanged
    {
        public J1939EditDeviceNameView()
        {
            InitializeComponent();
        }

        public J1939EditDeviceNameVM CurrentVM
        {
            get { return _currentVM; }
            // Raises PropertyChanged for "CurrentVM", so bindings that go through this property
            // pick up a newly assigned view model.
            set { _currentVM = value; NotifyPropertyChanged(); }
        }

        J1939EditDeviceNameVM _currentVM;

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        void NotifyPropertyChanged([CallerMemberName]string info = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        #endregion INotifyPropertyChanged


        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // The value set here is what ShowDialog returns to the code that opened the dialog.
            this.DialogResult = true;
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

    } // end class definition
} // end namespace
