using SelraNia.ViewModels;

using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace SelraNia.Views
{
    /// <summary>
    /// Interaction logic for EnetToJ1939ConfigView.xaml
    /// </summary>
    public partial class EnetToJ1939ConfigView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// CurrentVM is just a holder for the View Model.  THis publically supplied the bindable
        /// property and internall, the normal Get/Set of a Property holding the data is used.
        /// </summary>
        EnetToJ1939ConfigVM _currentVM;
        public EnetToJ1939ConfigVM EnetJ1939VM
        {
            get { return _currentVM; }
            set
            {
                // This raises PropertyChanged on every assignment, including when the value is
                // unchanged.
                _currentVM = value;                
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// EnetToJ1939ConfigView Constructor.
        /// </summary>
        public EnetToJ1939ConfigView()
        {
            // No view model is set here. EnetJ1939VM returns null until a caller assigns it.
            this.InitializeComponent();
        }

        /// <summary>
        /// NotifyPropertyChange notifies that a property changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string info = null)
        {
            // With no subscribers the event is null and nothing is raised. CallerMemberName fills
            // in the property name.
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
 }
