/*
 * Window whose Loaded and Closing handlers call Startup and Shutdown on the DnetAutoScanVM set as
 * its DataContext.
 */
using SelraNia.ViewModels;
using System.ComponentModel;
using System.Windows;

namespace SelraNia.Views
{
	/// <summary>
	/// Interaction logic for DnetAutoScan.xaml
	/// </summary>
	public partial class DnetAutoScan : Window
	{
		public DnetAutoScan()
		{
			InitializeComponent();
		}

		public DnetAutoScanVM CurrentVM
		{
			get
			{
				return this.DataContext as DnetAutoScanVM;
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// DataContext must already be a DnetAutoScanVM here, since CurrentVM is null
			// otherwise.
			this.CurrentVM.Startup();
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			this.CurrentVM.Shutdown();
		}
	}
}
