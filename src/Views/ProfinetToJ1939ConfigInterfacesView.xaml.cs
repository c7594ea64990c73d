/*
 * Code-behind for a user control that holds a ProfinetToJ1939ConfigVM for binding and forwards two
 * routed commands to its J1939Config part. Each handler passes the edit method the window that
 * contains this control. The handlers read the field without a null check, so CurrentVM must be
 * assigned before these commands can run.
 */
using System.Windows.Controls;
using SelraNia.ViewModels;
using System.Windows;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace SelraNia.Views
{
    public partial class ProfinetToJ1939ConfigInterfacesView : UserControl, INotifyPropertyChanged
    {
        public ProfinetToJ1939ConfigInterfacesView()
        {
            InitializeComponent();
        }

        public ProfinetToJ1939ConfigVM CurrentVM
        {
            get { return _currentVM; }
            // Raises PropertyChanged for "CurrentVM" through CallerMemberName, so bindings that
            // depend on it refresh.
            set { _currentVM = value; NotifyPropertyChanged(); }
        }

        ProfinetToJ1939ConfigVM _currentVM;

        private void J1939DeviceNameEdit_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Window.GetWindow finds the window hosting this control, and gives null if the
            // control has not been placed in one.
            this._currentVM.J1939Config.EditJ1939DeviceName(Window.GetWindow(this));
        }

        private void J1939NetworkAddressEdit_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this._currentVM.J1939Config.EditJ1939NetworkAddresses(Window.GetWindow(this));
        }


        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        void NotifyPropertyChanged([CallerMemberName]string info = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        #endregion INotifyPropertyChanged
    } // end class definition
} // end namespace
