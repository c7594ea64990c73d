using SelraNia.Models;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SelraNia
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window, INotifyPropertyChanged
	{
		bool _isEventLogVisible = false;

		public MainWindow()
		{

			EventLog.Instance.Log("Application started.");
			PortTrace.Instance.Log("App", "Started", null);
			// DataContext is set before InitializeComponent so bindings declared in the XAML
			// resolve against WorkspaceManager from their first evaluation.
			DataContext = WorkspaceManager.Instance;
			InitializeComponent(); // Load all GUI elements
		}

		public bool IsEventLogVisible
		{
			get { return _isEventLogVisible; }
			set
			{
				_isEventLogVisible = value;
				NotifyPropertyChanged("IsEventLogVisible");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(string info)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(info));
			}
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			Boolean isCanceled = false;
			CommitFocusedTextBox(this, null);
			// CanExit may set isCanceled. When it does, closing stops before base.OnClosing and
			// before the background shutdown, so the workspace stays live.
			WorkspaceManager.Instance.CanExit(ref isCanceled);
			if (isCanceled == true)
			{
				//e.Cancel suppresses closing with no more logic necessary.
				e.Cancel = true;
				return;
			}

			base.OnClosing(e);

			// Shutdown runs off the UI thread, and closing waits for it, so the application does not
			// exit before the port is closed; the exit that Shutdown schedules bounds the wait. Its
			// exceptions only reach debug output.
			Task.Run(() =>
			{
				try
				{
					WorkspaceManager.Instance.Shutdown();
				}
				catch (Exception ex)
				{
					Debug.WriteLine(ex.Message);
					Debug.WriteLine(ex.StackTrace);
				}

			}).Wait();
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);

			Application.Current.Shutdown(); // Close any other open helper windows / exit app.
		}

		/// <summary>
		/// The menu is a focus scope of its own, so the TextBox being typed in keeps logical focus
		/// and its LostFocus binding never updates: its text is pushed to the workspace here,
		/// before any menu command runs and before closing asks about unsaved changes.
		/// </summary>
		private void CommitFocusedTextBox(object sender, RoutedEventArgs e)
		{
			(FocusManager.GetFocusedElement(this) as TextBox)?.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
		}

		private void mnuEventLog_Click(object sender, RoutedEventArgs e)
		{
			MenuItem mi = sender as MenuItem;
			if (mi != null)
			{
				// The growth here and the shrink in the else branch must stay symmetric or
				// MinHeight drifts. Example: MinHeight 400 with a 150 log becomes 550, then
				// returns to 400.
				if (mi.IsChecked == true)
				{
					//Increase the app height by the fixed console height.
					Height = ActualHeight + viewEventLog.MinHeight;

					//Increase the app height by the fixed console height otherwise the console will be much too large.
					MinHeight += viewEventLog.MinHeight;
					IsEventLogVisible = true;
				}
				else
				{
					IsEventLogVisible = false;

					//Remove the extra height from the Grid so the console doesn't look huge.
					MinHeight -= viewEventLog.MinHeight;

					//Decrease the app height by the fixed console height.
					Height = this.ActualHeight - viewEventLog.MinHeight;
				}
			}
		}
		/// <summary>
		/// Trace log visibility is held by WorkspaceManager, while event log visibility is tracked
		/// by this window.
		/// </summary>
		private void mnuTraceLog_Click(object sender, RoutedEventArgs e)
		{
			MenuItem mi = sender as MenuItem;
			if (mi != null)
			{
				if (mi.IsChecked == true)
				{
					WorkspaceManager.Instance.TraceLogVisibility(true);
				}
				else
				{
					WorkspaceManager.Instance.TraceLogVisibility(false);
				}
			}
		}
	}
}
