/*
 * Start screen control offering five commands: three create new workspaces of different kinds, one
 * opens a workspace and one imports. Each command's action calls a trigger method that only
 * forwards to the shared WorkspaceManager instance, so the control keeps no workspace state of its
 * own.
 */
using SelraNia.Mvvm;
using SelraNia.Models;
using Microsoft.Win32;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace SelraNia.Views
{
	/// <summary>
	/// Interaction logic for BlankView.xaml
	/// </summary>
	public partial class BlankView : UserControl, INotifyPropertyChanged
	{
		public BlankView()
		{
			// The commands are built before InitializeComponent and their properties never raise
			// change notification, so bindings set up while the XAML loads read finished objects
			// instead of null.
			this._newEnetJ1939Command = new RelayCommand(() => TriggerNewEnetJ1939());
			this._newModbusJ1939Command = new RelayCommand(() => TriggerNewModbusJ1939());
			this._newEnetDnetCommand = new RelayCommand(() => TriggerNewEnetDnet());
			this._openCommand = new RelayCommand(() => TriggerOpen());
			this._importCommand = new RelayCommand(() => TriggerImport());
			InitializeComponent();
		}

		/// <summary>
		/// Public, so the same workspace actions can also be started directly without going through
		/// the commands.
		/// </summary>
		public void TriggerNewEnetJ1939()
		{
			WorkspaceManager.Instance.WorkspaceNewEnetJ1939();
		}

		public void TriggerNewModbusJ1939()
		{
			WorkspaceManager.Instance.WorkspaceNewMbusJ1939();
		}

		public void TriggerNewEnetDnet()
		{
			WorkspaceManager.Instance.WorkspaceNewEnetDnet();
		}

		private readonly RelayCommand _newEnetJ1939Command;
		public RelayCommand NewEnetJ1939Command
		{
			get { return this._newEnetJ1939Command; }
		}
		private readonly RelayCommand _newModbusJ1939Command;
		public RelayCommand NewModbusJ1939Command
		{
			get { return this._newModbusJ1939Command; }
		}
		private readonly RelayCommand _newEnetDnetCommand;
		public RelayCommand NewEnetDnetCommand
		{
			get { return this._newEnetDnetCommand; }
		}
		//_openCommand
		public void TriggerOpen()
		{
			WorkspaceManager.Instance.WorkspaceOpen();
		}
		private readonly RelayCommand _openCommand;
		public RelayCommand OpenCommand
		{
			get { return this._openCommand; }
		}
		//_importCommand
		public void TriggerImport()
		{
			WorkspaceManager.Instance.WorkspaceImport();
		}
		private readonly RelayCommand _importCommand;
		public RelayCommand ImportCommand
		{
			get { return this._importCommand; }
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
