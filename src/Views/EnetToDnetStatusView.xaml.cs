using SelraNia.ViewModels;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace SelraNia.Views
{
    /// <summary>
    /// Interaction logic for EnetToDnetStatusView.xaml
    /// </summary>
    public partial class EnetToDnetStatusView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// CurrentVM is just a holder for the View Model.  THis publically supplied the bindable
        /// property and internall, the normal Get/Set of a Property holding the data is used.
        /// </summary>
        EnetToDnetStatusVM _currentVM;
        public EnetToDnetStatusVM CurrentVM
        {
            get { return _currentVM; }
            set
            {
                // This raises PropertyChanged on every assignment, even when the same view model
                // is assigned again.
                _currentVM = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// EnetToDnetStatusView Constructor.  Sets its VM to the one supplied.
        /// </summary>
        /// <param name="newVM"></param>
        public EnetToDnetStatusView(EnetToDnetStatusVM newVM)
        {
            // The field is set directly, so no PropertyChanged is raised. The view model is
            // already in place before InitializeComponent runs.
            _currentVM = newVM;
            this.InitializeComponent();
        }

        /// <summary>
        /// NotifyPropertyChange notifies that a property changed
        /// </summary>
         public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string info = null)
        {
            // With no subscribers the event is null, so the raise is skipped. CallerMemberName
            // supplies the calling property's name.
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

    }
 }
