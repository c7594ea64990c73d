using SelraNia.Mvvm;
using SelraNia.Models;
using SelraNia.USB.Operations;
using SelraNia.USB.Structures;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace SelraNia.Views
{
	/// <summary>
	/// Interaction logic for DownloadFirmwareView.xaml
	/// </summary>
	public partial class DownloadFirmwareView : Window, INotifyPropertyChanged
	{
		/// <summary>
		/// Captured in the constructor, so this window must be created on the UI thread. Background
		/// work posts every UI update through it.
		/// </summary>
		private readonly SynchronizationContext _syncContext;
		OpReadFirmwareRevisions _readFirmwareVersionsOp = new OpReadFirmwareRevisions();
		private readonly RelayCommand _updateFirmwareCommand;
		private readonly RelayCommand _cancelUpdateCommand;
		private readonly RelayCommand _closeCommand;
		/// <summary>
		/// Replaced after every cancel because a cancelled source can't be reset. Later operations
		/// get a fresh token.
		/// </summary>
		private CancellationTokenSource _cts = new CancellationTokenSource();

		bool _isUpdateButtonEnabled = true;
		/// <summary>
		/// Stays false until the device revision is read successfully, which keeps the Update
		/// button disabled.
		/// </summary>
		bool _canUpdateFirmware = false;
		bool _isUpdating = false;
		bool _isCancelButtonEnabled = false;
		float _progress = 0;
		string _bwFirmwareVersion = "Reading...";
		string _progressText = "Reading BridgeWay firmware revision...";

		OpFirmwareDownload _downloadFirmwareOp;
		BW_FirmwareImageInfo _firmwareInfo;

		public DownloadFirmwareView(OpFirmwareDownload downloadFirmware, BW_FirmwareImageInfo firmwareInfo)
		{
			this._syncContext = SynchronizationContext.Current;

			// CanExecute reads _canUpdateFirmware, which changes without notification. Any change
			// must be followed by RaiseCanExecuteChanged.
			this._updateFirmwareCommand = new RelayCommand(() => UpdateFirmware(), () => CanUpdateFirmware());
			this._cancelUpdateCommand = new RelayCommand(() => CancelUpdate());
			this._closeCommand = new RelayCommand(() => UpdateAttemptCompleted());
			this._downloadFirmwareOp = downloadFirmware;
			this._firmwareInfo = firmwareInfo;
			InitializeComponent();
			// IsExecUpdate reads _firmwareInfo, so the assignment above must come first and
			// firmwareInfo must not be null.
			if (IsExecUpdate)
			{
				this.Title = "Update Exec Firmware";
			}
			else
			{
				this.Title = "Update Boot Firmware";
			}
		}

		#region Properties

		/// <summary>
		/// Indicates if this device is trying to update the exec firmware. Otherwise it is updating the bootloader image.
		/// </summary>
		public Boolean IsExecUpdate
		{
			get
			{
				return _firmwareInfo.IsExecImage;
			}
		}

		/// <summary>
		/// The new firmware version that is in the selected firmware file.
		/// </summary>
		public string FileVersion
		{
			get
			{
				return Utility.VersionToString(_firmwareInfo.SoftwareVersion);
			}
		}

		/// <summary>
		/// The firmware version on the currently connected BridgeWay.
		/// </summary>
		public string BridgeWayVersion
		{
			get { return _bwFirmwareVersion; }
			set
			{
				_bwFirmwareVersion = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// The current progress of the firmware update operation.
		/// </summary>
		public float Progress
		{
			get { return _progress; }
			set
			{
				_progress = value;
				// The percentage replaces the instruction text only while updating. Example: 42.36
				// shows as "42.4%", with the culture's decimal separator.
				if (IsUpdating == true)
				{
					ProgressText = String.Format("{0:F1}%", _progress);
				}
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// The progress bar contains a message prior to the firmware update operation starts.
		/// This property holds that message.
		/// </summary>
		public string ProgressText
		{
			get { return _progressText; }
			set
			{
				_progressText = value;
				OnPropertyChanged();
			}
		}

		public Boolean IsUpdating
		{
			get { return _isUpdating; }
			set
			{
				_isUpdating = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Indicates if the update button is enabled.
		/// </summary>
		public Boolean IsUpdateButtonEnabled
		{
			get { return _isUpdateButtonEnabled; }
			set
			{
				_isUpdateButtonEnabled = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Indicates if the cancel button is enabled.
		/// </summary>
		public Boolean IsCancelButtonEnabled
		{
			get { return _isCancelButtonEnabled; }
			set
			{
				_isCancelButtonEnabled = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Used to bind the RelayCommand to the GUI's button.
		/// </summary>
		public RelayCommand UpdateFirmwareCommand
		{
			get { return this._updateFirmwareCommand; }
		}

		/// <summary>
		/// Used to bind the RelayCommand to the GUI's button.
		/// </summary>
		public RelayCommand CancelUpdateCommand
		{
			get { return this._cancelUpdateCommand; }
		}

		/// <summary>
		/// Used to bind the RelayCommand to the GUI's button.
		/// </summary>
		public RelayCommand CloseCommand
		{
			get { return this._closeCommand; }
		}

		#endregion


		/// <summary>
		/// CanExecute for the UpdateFirmwareCommand.
		/// </summary>
		/// <returns>True if the command should be allowed to execute. False if it shouldn't.</returns>
		private Boolean CanUpdateFirmware()
		{
			return _canUpdateFirmware;
		}

		/// <summary>
		/// Executes the update firmware command.
		/// </summary>
		private void UpdateFirmware()
		{
			// The downgrade check runs only if the revision read completed. Otherwise the update
			// proceeds without comparing.
			if (_readFirmwareVersionsOp.Status == USB.Transaction.CommunicationStatus.Completed)
			{
				//If the current firmware version is higher than what we're about to write, notify and allow a choice to cancel.
				ushort fileVersion = _firmwareInfo.SoftwareVersion;
				ushort currentFirmwareOnDevice = 0;
				if (_firmwareInfo.IsExecImage == true)
				{
					currentFirmwareOnDevice = _readFirmwareVersionsOp.ExecRevision;
				}
				else
				{
					currentFirmwareOnDevice = _readFirmwareVersionsOp.BootloaderRevision;
				}
				// Versions compare as raw ushort values. An equal version is written without
				// asking.
				if (fileVersion < currentFirmwareOnDevice)
				{
					if (MessageBoxResult.No == MessageBox.Show("You are attempting to write an older version of firmware than what is currently on the BridgeWay. Do you wish to continue?",
						"Update with older firmware?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No))
					{
						return;
					}
				}
			}

			// Offload onto a new Thread
			Task.Run(() =>
			{
				try
				{
					// UpdateBridgeWayFirmwareAsync is async void, so this catch only sees
					// exceptions thrown before its first await.
					UpdateBridgeWayFirmwareAsync();
				}
				catch (Exception)
				{
				}

			});
		}

		/// <summary>
		/// Asynchronously performs the operations necessary to read the firmware version from the device.
		/// </summary>
		private async void WindowLoadedAsync(object sender, EventArgs e)
		{
			using (Task theTask = Task.Run(() =>
			{
				try
				{
					// ReadBridgeWayVersionAsync is async void, so the awaited task ends at its
					// first await rather than when the read finishes.
					ReadBridgeWayVersionAsync();
				}
				catch (Exception)
				{
				}

			}))
			{
				await theTask;
			}
		}

		/// <summary>
		/// Asynchronously performs the operations necessary to write the firmware file to the device.
		/// </summary>
		private async void UpdateBridgeWayFirmwareAsync()
		{
			// This runs on a pool thread, so UI-bound properties are set through _syncContext.Post
			// rather than directly.
			_syncContext.Post(o =>
			{
				ProgressText = "Generating the necessary transactions...";
			}, null);
			var progress = new Progress<float>(percent =>
			{
				Progress = percent;
			});

			// Generate the necessary transactions
			_downloadFirmwareOp.GenerateTransactions(0);

			// The buttons switch only after transactions are generated, so Cancel isn't offered
			// during that step.
			_syncContext.Post(o =>
			{
				IsUpdating = true;
				IsUpdateButtonEnabled = false;
				IsCancelButtonEnabled = true;
			}, null);
			// Offload the blocking call onto a new Thread, awaiting 
			// its completion without blocking the UI thread.
			using (Task theTask = WorkspaceManager.Instance.SubmitOperation(_downloadFirmwareOp, progress, _cts.Token))
			{
				await theTask; //First this and then the continuation (or whatever is after the using) will occur.
			}

			_syncContext.Post(o =>
			{
				IsUpdating = false;
				IsCancelButtonEnabled = false;
				// Posted lambdas run later on the UI thread, so Status is read there after the
				// operation has ended.
				if (_downloadFirmwareOp.Status == USB.Transaction.CommunicationStatus.Completed)
				{
					ProgressText = "Download was successful. BridgeWay is automatically rebooting.";
					//Don't allow future operations to proceed...
					IsUpdateButtonEnabled = false; //...but do request for the connection to be closed.
				}
				else
				{
					Progress = 0;
					ProgressText = "Download didn't complete successfully. Existing firmware still in place.";
					IsUpdateButtonEnabled = true;
				}
			},
			null);

			// On success the device reboots, so the connection is reported closed. This runs on
			// the background thread right after posting the UI update.
			if (_downloadFirmwareOp.Status == USB.Transaction.CommunicationStatus.Completed)
			{
				WorkspaceManager.Instance.OnBridgeWayDisconnected(this, new BridgeWayConnectionEventArgs());
			}

			
		}
		private async void ReadBridgeWayVersionAsync()
		{
			//On first connection the device needs to be read for all the necessary data.
			_readFirmwareVersionsOp.PrepareCommands();
			_readFirmwareVersionsOp.GenerateTransactions(0);

			// Offload the blocking call onto a new Thread, awaiting 
			// its completion without blocking the UI thread.
			using (Task theTask = WorkspaceManager.Instance.SubmitOperation(_readFirmwareVersionsOp, null, _cts.Token))
			{
				await theTask; //First this and then the continuation (or whatever is after the using) will occur.
			}

			// Shown if the read fails. _canUpdateFirmware is then never set, so Update stays
			// disabled.
			string version = "Unknown";
			if (_readFirmwareVersionsOp.Status == USB.Transaction.CommunicationStatus.Completed)
			{
				if (IsExecUpdate)
				{
					version = Utility.VersionToString(_readFirmwareVersionsOp.ExecRevision);
				}
				else
				{
					version = Utility.VersionToString(_readFirmwareVersionsOp.BootloaderRevision);
				}

                _syncContext.Post(o =>
				{
					this.BridgeWayVersion = version;
					// The flag is set and RaiseCanExecuteChanged is called together on the UI
					// thread so the button re-queries CanUpdateFirmware.
					_canUpdateFirmware = true;
					ProgressText = "Click Update Firmware to start the update.\nThe BridgeWay will automatically reboot after the update.";
					this.UpdateFirmwareCommand.RaiseCanExecuteChanged();
				}, null);
			}
			else
			{
				_syncContext.Post(o =>
				{
					this.BridgeWayVersion = version;
					ProgressText = "Unable to read firmware revisions from the BridgeWay.";
				}, null);
			}
		}

		/// <summary>
		/// Triggers the cancellaton token to immediately stop anything in progress.
		/// </summary>
		public void CancelUpdate()
		{
			// Cancel signals the token the running operation holds. The new source only affects
			// operations submitted afterward.
			_cts.Cancel();
			_cts = new CancellationTokenSource();
		}

		/// <summary>
		/// Code to execute when we're done.
		/// </summary>
		public void UpdateAttemptCompleted()
		{
			// DialogResult can only be set when the window was shown with ShowDialog. Otherwise
			// WPF throws InvalidOperationException.
			this.DialogResult = true;
			Close();
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			//Prevent the user from closing this window if it's in the middle of an update.
			if (IsUpdating == true)
			{
				// Closing mid-update cancels the operation instead. The window can close once
				// IsUpdating is cleared after the operation ends.
				e.Cancel = true;
				CancelUpdate();
				return;
			}

			base.OnClosing(e);
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
