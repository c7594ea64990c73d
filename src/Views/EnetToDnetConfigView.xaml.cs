/*
 * Control exposing a settable configuration view model, CurrentVM, whose every assignment is
 * announced through PropertyChanged so bindings can follow it.
 */
using SelraNia.ViewModels;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Windows.Controls;

namespace SelraNia.Views
{
	/// <summary>
	/// Interaction logic for EnetToDnetConfigView.xaml
	/// </summary>
	public partial class EnetToDnetConfigView : UserControl, INotifyPropertyChanged
	{
		EnetToDnetConfigVM _currentVM;

		public EnetToDnetConfigVM CurrentVM
		{
			get { return _currentVM; }
			set
			{
				_currentVM = value;
				// CallerMemberName supplies "CurrentVM" here; there is no equality check, so
				// reassigning the same instance still raises the event.
				NotifyPropertyChanged();
			}
		}

		#region Methods
		public EnetToDnetConfigView()
		{
			InitializeComponent();
		}

		#endregion

		#region Events
		public event PropertyChangedEventHandler PropertyChanged;
		private void NotifyPropertyChanged([CallerMemberName]string info = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
		}

		#endregion
	}
}
