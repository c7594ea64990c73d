using SelraNia.ViewModels;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Net.NetworkInformation;
using System.Windows;

namespace SelraNia.Views
{
    /// <summary>
    /// Tab for editing the Network Configuration information (IP settings, modbus timeout)
    /// </summary>
    public partial class EnetToJ1939ConfigInterfacesView : UserControl, INotifyPropertyChanged
    {
        EnetToJ1939ConfigVM _currentVM;
        public EnetToJ1939ConfigVM EnetJ1939VM
        {
            get { return _currentVM; }
            set
            {
                _currentVM = value;                
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// EnetToJ1939ConfigInterfacesView Constructor.
        /// </summary>
        public EnetToJ1939ConfigInterfacesView()
        {
            // No view model is assigned here. EnetJ1939VM stays null until a caller sets it, and
            // the edit handlers below need it set.
            this.InitializeComponent();
        }

        #region Edit dialog

        /// <summary>
        /// Event handler to open up the device name edit dialog when the Rename Device ... menu is clicked.
        /// </summary>
        private void J1939DeviceNameEdit_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Window.GetWindow returns the window hosting this control, or null when it is not
            // inside a window. That window is handed to the VM as the dialog's owner.
            _currentVM.J1939Config.EditJ1939DeviceName(Window.GetWindow(this));
        }

        /// <summary>
        /// Event handler to open up the network address edit dialog when the Edit Network Addresses ... menu is clicked.
        /// </summary>
        private void J1939NetworkAddressEdit_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _currentVM.J1939Config.EditJ1939NetworkAddresses(Window.GetWindow(this));
        }

        #endregion Edit dialog

        #region IPv4 Editing enabling control

        private void HostnameTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled drops the typed text. Only letters, digits and hyphens get through.
            e.Handled = !IsCharAllowed(e.Text);
        }

        private static bool IsCharAllowed(string text)
        {
            // The pattern is anchored, so every character of a multi-character composition must
            // be allowed.
            Regex regex = new Regex("^[-a-zA-Z0-9]+$");
            return regex.IsMatch(text);
        }

        #endregion IPv4 Editing enabling control

        /// <summary>
        /// NotifyPropertyChange notifies that a property changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string info = null)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
