using System.Windows.Controls;

namespace SelraNia.Views
{
	/// <summary>
	/// Interaction logic for BootloaderViewStatus.xaml
	/// </summary>
	public partial class BootloaderViewStatus : UserControl
	{
		/// <summary>
		/// Code-behind only loads the XAML and keeps no state.
		/// </summary>
		public BootloaderViewStatus()
		{
			InitializeComponent();
		}
	}
}
