using SelraNia.ViewModels;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace SelraNia.Views
{
    /// <summary>
    /// Interaction logic for EnetToJ1939StatusView.xaml
    /// </summary>
    public partial class EnetToJ1939StatusView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// CurrentVM is just a holder for the View Model.  THis publically supplied the bindable
        /// property and internall, the normal Get/Set of a Property holding the data is used.
        /// </summary>
        EnetToJ1939StatusVM _currentVM;
        public EnetToJ1939StatusVM CurrentVM
        {
            get { return _currentVM; }
            set
            {
                // Every assignment raises PropertyChanged, even if the same instance is set again.
                _currentVM = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// EnetToJ1939StatusView Constructor.  Sets its VM to the one supplied.
        /// </summary>
        /// <param name="newVM"></param>
        public EnetToJ1939StatusView(EnetToJ1939StatusVM newVM)
        {
            // The field is set without raising PropertyChanged, so the view model is present
            // before InitializeComponent builds the view.
            _currentVM = newVM;
            this.InitializeComponent();
        }

        /// <summary>
        /// NotifyPropertyChange notifies that a property changed
        /// </summary>
         public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string info = null)
        {
            // The event is null when no one has subscribed, so the raise is skipped.
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

    }
 }
