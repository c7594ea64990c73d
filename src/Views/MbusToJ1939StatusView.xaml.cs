/*
 * Code-behind for a user control that displays an MbusToJ1939StatusVM, which it takes through its
 * constructor and can later replace through CurrentVM.
 */
using System.Windows.Controls;
using SelraNia.ViewModels;
using System.Windows;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SelraNia.Views
{
    public partial class MbusToJ1939StatusView : UserControl, INotifyPropertyChanged
    {
        public MbusToJ1939StatusView(MbusToJ1939StatusVM newVM)
        {
            // The view model is stored before InitializeComponent, so it is already in place while
            // the markup loads. Because it is written to the field directly, no PropertyChanged is
            // raised here.
            _currentVM = newVM;
            InitializeComponent();
        }

        public MbusToJ1939StatusVM CurrentVM
        {
            get { return _currentVM; }
            set { _currentVM = value; NotifyPropertyChanged(); }
        }

        MbusToJ1939StatusVM _currentVM;

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        void NotifyPropertyChanged([CallerMemberName]string info = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        #endregion INotifyPropertyChanged
    } // end class definition
} // end namespace
