using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using SelraNia.ViewModels;
using System.Windows.Input;

namespace SelraNia.Views
{
	/// <summary>
	/// Interaction logic for EnetToDnetConfigInterfacesView.xaml
	/// </summary>
	public partial class EnetToDnetConfigInterfacesView : UserControl, INotifyPropertyChanged
	{
		EnetToDnetConfigVM _currentVM;

		public EnetToDnetConfigVM CurrentVM
		{
			get { return _currentVM; }
			set
			{
				_currentVM = value;
				NotifyPropertyChanged();
			}
		}

		#region Methods
		public EnetToDnetConfigInterfacesView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Restricts the input text to only be those valid for a hostname.
		/// Prevents entering a '.'
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HostnameTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			// Setting Handled to true drops the typed text before the TextBox inserts it.
			e.Handled = !IsCharAllowed(e.Text);
		}

		/// <summary>
		/// Checks if a character is allowed to be entered into a hostname field.
		/// </summary>
		/// <param name="text"></param>
		/// <returns></returns>
		private static bool IsCharAllowed(string text)
		{
			// The pattern is anchored, so every character of a multi-character composition must
			// be allowed. Example: "a" and "-" pass, while "." and "_" are rejected.
			Regex reg = new Regex(@"^[-a-zA-Z0-9]+$");
			return reg.IsMatch(text);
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
