/*
 * Code-behind for a user control that keeps a single ProfinetToJ1939ConfigVM reference. The host
 * sets it, and PropertyChanged reports each assignment.
 */
using System.Windows.Controls;
using SelraNia.ViewModels;
using System.Windows;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SelraNia.Views
{
    public partial class ProfinetToJ1939ConfigView : UserControl, INotifyPropertyChanged
    {
        public ProfinetToJ1939ConfigView()
        {
            InitializeComponent();
        }

        public ProfinetToJ1939ConfigVM CurrentVM
        {
            get { return _currentVM; }
            set { _currentVM = value; NotifyPropertyChanged(); }
        }

        ProfinetToJ1939ConfigVM _currentVM;

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The CallerMemberName attribute supplies the calling member's name, so the setter above
        /// raises "CurrentVM" with no literal string.
        /// </summary>
        void NotifyPropertyChanged([CallerMemberName]string info = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        #endregion INotifyPropertyChanged
    } // end class definition
} // end namespace
