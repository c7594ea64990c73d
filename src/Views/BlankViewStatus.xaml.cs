/*
 * Status-area control with no logic beyond loading its XAML; it implements INotifyPropertyChanged
 * but declares no properties.
 */
using System.ComponentModel;
using System.Windows.Controls;

namespace SelraNia.Views
{
	/// <summary>
	/// Interaction logic for BlankViewStatus.xaml
	/// </summary>
	public partial class BlankViewStatus : UserControl, INotifyPropertyChanged
	{
		public BlankViewStatus()
		{
			InitializeComponent();
		}

		public event PropertyChangedEventHandler PropertyChanged;
		private void NotifyPropertyChanged(string info)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(info));
			}
		}
	}
}
