using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using SelraNia.Mvvm;
using SelraNia.Resources;
using SelraNia.USB;
using SelraNia.USB.Operations;
using SelraNia.USB.Structures;
using SelraNia.ViewModels;
using SelraNia.Views;

namespace SelraNia.Models
{
    public sealed class WorkspaceManager : ObservableObject
    {
        /// <summary>
        /// ExitProcess ends the process at once, without WPF's orderly shutdown. It is used below
        /// as a last resort after the grace period.
        /// </summary>
        [DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void ExitProcess(uint uExitCode);

        #region SINGLETON
        /// <summary>
        /// Lazy makes creation happen exactly once, even from several threads. The first access
        /// must still come from the UI thread, because the constructor captures
        /// SynchronizationContext.Current. Without a context there, _syncContext is null and every
        /// later Post fails.
        /// </summary>
        private static readonly Lazy<WorkspaceManager> _instance = new Lazy<WorkspaceManager>(() => new WorkspaceManager());
        public static WorkspaceManager Instance { get { return _instance.Value; } }
        private readonly SynchronizationContext _syncContext;

        private WorkspaceManager()
        {
            // this will be called from the UI thread, so save the SynchronizationContext
            _syncContext = SynchronizationContext.Current;

            // Setup to communicate with a locally connected USB BridgeWay.
            InitiateCommProcessor();

            // Initialize our commands.
            _openCommand = new RelayCommand(WorkspaceOpen);
            // Save and Save As stay disabled while the blank workspace is current.
            _saveCommand = new RelayCommand(WorkspaceSave, WorkspaceCanSave);
            _saveAsCommand = new RelayCommand(WorkspaceSaveAs, WorkspaceCanSave);
            _importCommand = new RelayCommand(WorkspaceImport);
            _exitCommand = new RelayCommand(WorkspaceExit);
            _uploadCurrentConfigCommand = new RelayCommand(WorkspaceUploadCurrentConfig);
            _uploadPendingConfigCommand = new RelayCommand(WorkspaceUploadPendingConfig);
            _downloadConfigCommand = new RelayCommand(WorkspaceDownloadConfig);
            _factoryDefaultsCommand = new RelayCommand(WorkspaceFactoryDefaults);
            _clearFaultsCommand = new RelayCommand(WorkspaceClearFaults);
            _setRunIdleStateCommand = new RelayCommand(WorkspaceSetRunIdleState);
            _updateFirmwareCommand = new RelayCommand(WorkspaceUpdateFirmware);
            _rebootCommand = new RelayCommand(WorkspaceRebootAsync);
            _readErrorLogsCommand = new RelayCommand(WorkspaceReadErrorLogsAsync);
            _userManualCommand = new RelayCommand(WorkspaceUserManual);
            _aboutCommand = new RelayCommand(WorkspaceAbout);
            _autoScanCommand = new RelayCommand(DeviceNetAutoScan);
            _newEnetJ1939Command = new RelayCommand(WorkspaceNewEnetJ1939);
            _newEnetJ1939CommonCommand = new RelayCommand(WorkspaceNewEnetJ1939CommonParams);
            _newMbusJ1939Command = new RelayCommand(WorkspaceNewMbusJ1939);
            _newMbusJ1939CommonCommand = new RelayCommand(WorkspaceNewMbusJ1939CommonParams);
            _newEnetDnetCommand = new RelayCommand(WorkspaceNewEnetDnet);
            _newProfinetJ1939Command = new RelayCommand(WorkspaceNewProfinetJ1939);
            _newProfinetJ1939CommonCommand = new RelayCommand(WorkspaceNewProfinetJ1939CommonParams);

            // Get the status polling mechanism going.
            CurrentStatus.StartStatusUpdates();
        }

        public void Shutdown()
        {
            // Shutting down.
            // Make sure we stop trace logging.
            EnableTraceLogging = false;

            // The handler is unhooked before the processor is stopped. Otherwise the shutdown
            // would look like a device disconnect, and ProcessDisconnect would build a fresh
            // processor during exit.
            _processor.Disconnected -= OnBridgeWayDisconnected;

            // Force any blocked operation threads/tasks that have been
            // created by the operations (e.g. await operation.doneEvent.WaitAsync())
            // to unblock without another callback.
            _masterCts.Cancel();

            // Terminate the status polling loop.
            _currentStatus.StopStatusUpdates();

            // Terminate any communication.
            _processor.PrepareForShutdown();

            // Schedule a callback to terminate the application.
            Task.Run(() =>
                {
                    // This is a 6000 ms grace period for the processor and the trace logger to
                    // finish. After it, the process is killed no matter what is still running, so
                    // a stuck ShutdownAsync cannot keep the application alive.
                    Thread.Sleep(6000);

                    ExitProcess(0);
                });

            // Shutdown at the convenience of the operation processor
            Task processorShutdown = _processor.ShutdownAsync();

            // close port logger thread -- dispose ok
            PortTrace.Instance.Shutdown(true).Wait();
            // Returns once the port is closed, so the caller can wait for it before exiting.
            processorShutdown.Wait();
        }
        #endregion SINGLETON

        #region COMMS
        /// <summary>
        /// The object that manages the actual communication.
        /// </summary>
        public CommProcessor Processor { get { return _processor; } }

        private CommProcessor _processor;
        private bool _enableTraceLogging = false;
        private PortTraceView _traceView = null;
        public bool EnableTraceLogging
        {
            get { return _enableTraceLogging; }
            set { Set(ref _enableTraceLogging, value); }
        }

        private bool _viewTraceLog=false;
        public bool ViewTraceLog
        {
            get { return _viewTraceLog; }
            set
            {
                Set(ref _viewTraceLog, value);
                TraceLogVisibility(_viewTraceLog);
            }
        }
        public void TraceLogVisibility(bool makeVisible)
        {
            try
            {
                // _traceView starts as null, so the first call throws. That is caught below and
                // the window is created then. A window that has been closed also throws here and
                // gets replaced.
                if (makeVisible)
                    _traceView.Show();
                else
                    _traceView.Hide();
            }
            catch (Exception)
            {
                // A new window is created only on this path, so the view is built lazily on first
                // use.
                _traceView = new PortTraceView();
                if(makeVisible)
                    _traceView.Show();
                else
                    _traceView.Hide();    
            }
        }
        #endregion

        #region STATE
        [DependsOn("CurrentWorkspace")]
        [DependsOn("CurrentStatus")]
        public bool ShowConfigView
        {
            get { return _showConfigView; }
            set { Set(ref _showConfigView, value); }
        }
        private bool _showConfigView = true;

        /// <summary>
        /// Theworkspce that's being configured.
        /// </summary>
        public BaseWorkspaceVM CurrentWorkspace
        {
            get { return _currentWorkspace; }
            set
            {
                // Whether Save can run depends on which workspace is current, so the Save commands
                // are re-queried whenever it changes.
                Set(ref _currentWorkspace, value,
                    (oldVal, newVal) => ReevaluateSaveCommands());
            }
        }
        private BaseWorkspaceVM _currentWorkspace = BwBlankWorkspaceVM.Instance;

        /// <summary>
        /// The current status workspace.
        /// </summary>
        public BaseWorkspaceVM CurrentStatus
        {
            get { return _currentStatus; }
            set { Set(ref _currentStatus, value); }
        }
        private BaseWorkspaceVM _currentStatus = BwBlankWorkspaceVM.Instance;
        
        /// <summary>
        /// Returns a display representation of the workspace - file name with the ugly path elements removed.
        /// </summary>
        [DependsOn("WorkspaceFilePath")]
        [DependsOn("HasUnsavedChanges")]
        public string WorkspaceDisplayTitle
        {
            get
            {
                StringBuilder bld = new StringBuilder();
                // An unsaved new workspace shows as "New workspace*". A saved file
                // C:\a\plant.bwnxg with later edits shows as "plant.bwnxg*".
                if (string.IsNullOrWhiteSpace(WorkspaceFilePath))
                    bld.Append("New workspace");
                else
                    bld.Append(Path.GetFileName(WorkspaceFilePath));

                if (HasUnsavedChanges)
                    bld.Append("*");

                return bld.ToString();
            }
        }

        public string WorkspaceFilePath
        {
            get { return _workspaceFilePath; }
            set { Set(ref _workspaceFilePath, value); }
        }
        private string _workspaceFilePath = string.Empty;

        public bool HasUnsavedChanges
        {
            get { return _hasUnsavedChanges; }
            set { Set(ref _hasUnsavedChanges, value); }
        }
        private bool _hasUnsavedChanges = false;

        /// <summary>
        /// Set to false to prevent OnConnect/OnDisconnect code from running.
        /// </summary>
        private int _isDisconnected = 1;

        /// <summary>
        /// Set to true if a BridgeWay has been recognized.
        /// </summary>
        public bool IsConnectedToBridgeWay
        {
            get { return _isConnectedToBridgeWay; }
            set { Set(ref _isConnectedToBridgeWay, value); }
        }
        private bool _isConnectedToBridgeWay = false;

        /// <summary>
        /// A descriptive tool tip to show when the mouse cursor is hovered over the
        /// BridgeWay connected status indicator.
        /// </summary>
        public string ConnectionToolTip
        {
            get { return _connectionToolTip; }
            set { Set(ref _connectionToolTip, value); }
        }
        private string _connectionToolTip = "No BridgeWay connected.";

        /// <summary>
        /// The identity of the connected BridgeWay.
        /// </summary>
        public BW_Identity BwIdentity
        {
            get { return _bwIdentity; }
            set
            {
                Set(ref _bwIdentity, value, (oldVal, newVal) =>
                        {
                            // The transport packet size follows the identity, so packets never
                            // exceed what the connected device accepts.
                            Transaction.MaxPacketSize = newVal.MaxMessageSize;
                        });
            }
        }
        /// <summary>
        /// Values used before any device has identified itself.
        /// </summary>
        private BW_Identity _bwIdentity = new BW_Identity(Constants.DefaultMaxPacketSize, Constants.BwModel_Uninitialized, 0xffffffff);

        /// <summary>
        /// The maximum message size of the connected BridgeWay.
        /// </summary>
        public uint MaxMessageSize { get { return _bwIdentity.MaxMessageSize; } }

        /// <summary>
        /// The mechanism used to signal a thread blocked on operations that what
        /// we've disconnected from the BridgeWay.
        /// </summary>
        private CancellationTokenSource _masterCts = new CancellationTokenSource();

        /// <summary>
        /// Indicate a BridgeWay was connected.
        /// </summary>
        public void OnBridgeWayConnected(object sender, BridgeWayConnectionEventArgs e)
        {
            // Only the first connect event after a disconnect gets through, because it atomically
            // flips _isDisconnected from 1 to 0. Repeated connect events while already connected
            // do nothing until OnBridgeWayDisconnected sets the flag back to 1.
            if (Interlocked.CompareExchange(ref _isDisconnected, 0, 1) == 1)
            {
                // Everything that changes bound properties is posted to the SynchronizationContext
                // captured in the constructor, so the changes happen on the UI thread whatever
                // thread raised the event.
                _syncContext.Post((o) =>
                {
                    // prevent race condition between connect and disconnect
                    if (!IsConnectedToBridgeWay)
                    {
                        // Setting BwIdentity also updates Transaction.MaxPacketSize, so this must
                        // happen before any operation is built for the new device.
                        BwIdentity = new BW_Identity(e.MaxMessageSize, e.ModelType, e.SerialNumber);
                        IsConnectedToBridgeWay = true;
                        string modelDescription = ModelTypeToDescription(e.ModelType);
                        ConnectionToolTip =
                            string.Format("BridgeWay (Model={0}, Serial Number={1:X8}) connected on {2} {3}.",
                            modelDescription,
                            e.SerialNumber,
                            e.Timestamp.ToShortDateString(), e.Timestamp.ToLongTimeString());

                        switch (BwIdentity.ModelType)
                        {
                            case Constants.BwModel_EnetToJ1939:
                                CurrentStatus = BwEnetToJ1939WorkspaceVM.Instance;
                                break;

                            case Constants.BwModel_RtuToJ1939:
                                CurrentStatus = BwMbusToJ1939WorkspaceVM.Instance;
                                break;

                            case Constants.BwModel_EnetToDeviceNet:
                                CurrentStatus = BwEnetToDnetWorkspaceVM.Instance;
                                break;

                            case Constants.BwModel_ProfinetToJ1939:
                                CurrentStatus = BwProfinetToJ1939WorkspaceVM.Instance;
                                break;

                            case Constants.BwModel_BootloaderOnly:
                                CurrentStatus = BwBootloaderOnlyWorkspaceVM.Instance;
                                break;

                            default:
                                EventLog.Instance.Log(string.Format("WorkspaceManager.OnBridgeWayConnected: Unknown BridgeWay type={0}", modelDescription));
                                CurrentStatus = BwBlankWorkspaceVM.Instance;
                                break;
                        }

                        // The status workspace chosen above starts polling only after
                        // CurrentStatus has been replaced.
                        CurrentStatus.StartStatusUpdates();
                        EventLog.Instance.Log(string.Format("BridgeWay connected: Model={0}, Serial Number={1:X8}.",
                                                modelDescription, e.SerialNumber));
                    }
                },
                null);
            }
        }

        /// <summary>
        /// Indicate the BridgeWay was disconnected.
        /// </summary>
        public void OnBridgeWayDisconnected(object sender, BridgeWayConnectionEventArgs e)
        {
            // This is the mirror of the check in OnBridgeWayConnected. Only the first disconnect
            // after a connect flips the flag from 0 to 1 and runs ProcessDisconnect. A manual
            // reboot and the real USB disconnect can both arrive, and only one of them tears the
            // processor down.
            if (Interlocked.CompareExchange(ref _isDisconnected, 1, 0) == 0)
            {
                // The teardown runs on a pool thread, not the caller's thread. Any exception is
                // swallowed there, so a failed teardown shows nothing to the user; the only sign
                // is that the state is left as it was.
                Task.Run(() =>
                {
                    try
                    {
                        ProcessDisconnect(e);
                    }
                    catch (Exception)
                    {
                        // Ignore exceptions.  There are situations where we don't care and we can't unwind the Task.Run anyway.
                    }
                });
            }
        }
        /// <summary>
        /// The order matters here. The handler is unhooked first, then polling is stopped, then the
        /// old processor is quiesced. A new processor is built before the old one is shut down, so
        /// _processor is never left pointing at a processor that is already shut down.
        /// </summary>
        private void ProcessDisconnect(BridgeWayConnectionEventArgs e)
        {
            // Stop listening for a disconnect.
            _processor.Disconnected -= OnBridgeWayDisconnected;

            // Terminate the status polling so there are no more requests going out.
            _currentStatus.StopStatusUpdates();

            // Terminate any communication.
            CommProcessor oldProcessor = _processor;
            // The old processor is held in a local because InitiateCommProcessor overwrites
            // _processor on the next step.
            oldProcessor.PrepareForShutdown();

            // Make a new processor.  Might as well do it now while we're not started.
            InitiateCommProcessor();

            // Shutdown at the convenience of the operation processor
            // Everything for this object that was going on has been aborted.
            oldProcessor.ShutdownAsync();

            // Send an update request to indicate we've disconnected (and so
            // that the GUI has a chance to update).
            _syncContext.Post((o) =>
            {
                // This runs on the UI thread. Together with the check in OnBridgeWayConnected, it
                // keeps the connected flag, the tool tip and CurrentStatus consistent even when
                // the posts for a connect and a disconnect arrive close together.
                if (IsConnectedToBridgeWay)
                {
                    IsConnectedToBridgeWay = false;
                    ConnectionToolTip =
                    string.Format("BridgeWay disconnected on {0} {1}.",
                        e.Timestamp.ToShortDateString(), e.Timestamp.ToLongTimeString());

                    EventLog.Instance.Log("BridgeWay disconnected.");
                    // The blank status workspace is swapped in and restarted, so status polling
                    // keeps running while no device is attached.
                    CurrentStatus = BwBlankWorkspaceVM.Instance;
                    CurrentStatus.StartStatusUpdates();
                }
            }, null);
        }
        public void InitiateCommProcessor()
        {
            CommProcessor processor = new CommProcessor(new BwW32Port(PortTraceLogger));
            processor.Disconnected += OnBridgeWayDisconnected;
            _processor = processor;
        }

        /// <summary>
        /// Send an operation (through a series of stages) to the BridgeWay.
        /// </summary>
        /// <remarks>\
        /// Once a BridgeWay has been disconnected all existing operations will fail.
        /// Even if a BridgeWay is reconnected the existing operations will still
        /// fail.
        /// </remarks>
        /// <param name="operation">The operation to send.</param>
        /// <param name="progress">An optional progress provider.</param>
        /// <param name="parentTokens">An optional list of CancelationTokens that may be signalled from the parent
        ///                            to cancel the submitted operation</param>
        /// <returns>A Task that can be awaited to </returns>
        public Task SubmitOperation(OperationBase operation, IProgress<float> progress = null, params CancellationToken[] parentTokens)
        {
            // When no device is recognized, only OpIdentity operations are scheduled; every other
            // operation is refused.
            if (IsConnectedToBridgeWay || operation is OpIdentity)
            {
                // Every scheduled operation also watches _masterCts.Token, so Shutdown can cancel
                // all waiting operations with one call.
                Task retTask = null;
                // The operation will get a master linked CancelationToken
                // so that if we are disconnect that we can signal any waiting
                // thread of the disconnect.
                // This could be a list with more parent CancellationTokens to be watched.
                if (parentTokens.Length == 0)
                    retTask = _processor.Schedule(operation, progress, _masterCts.Token);
                else
                {
                    // The master token is always placed first, and the caller's tokens follow it.
                    // For example, one token from the progress view gives a two-element array:
                    // [master, viewToken].
                    CancellationToken[] tmpParentTokens = new CancellationToken[parentTokens.Length + 1];
                    tmpParentTokens[0] = _masterCts.Token;
                    Array.Copy(parentTokens, 0, tmpParentTokens, 1, parentTokens.Length);
                    retTask = _processor.Schedule(operation, progress, tmpParentTokens);
                }
                return retTask;
            }
            else
            {
                // The operation hasn't (technically) been submitted, but force it into
                // a disconnected state so everyone knows what's going on.
                operation.Status=Transaction.CommunicationStatus.Disconnected;
                // return a canceled task for Awaits
                return Task.FromResult(false);
            }
        }
        #endregion COMMS

        #region COMMANDS
        /// <summary>
        /// Return the OPEN workspace click command.
        /// </summary>
        public RelayCommand OpenCommand { get { return _openCommand; } }
        private readonly RelayCommand _openCommand;

        /// <summary>
        /// Return the SAVE workspace click command.
        /// </summary>
        public RelayCommand SaveCommand { get { return _saveCommand; } }
        private readonly RelayCommand _saveCommand;

        /// <summary>
        /// Return the SAVE AS workspace click command.
        /// </summary>
        public RelayCommand SaveAsCommand { get { return _saveAsCommand; } }
        private readonly RelayCommand _saveAsCommand;

        /// <summary>
        /// Return the IMPORT workspace click command.
        /// </summary>
        public RelayCommand ImportCommand { get { return _importCommand; } }
        private readonly RelayCommand _importCommand;

        /// <summary>
        /// Return the EXIT workspace click command.
        /// </summary>
        public RelayCommand ExitCommand { get { return _exitCommand; } }
        private readonly RelayCommand _exitCommand;

        /// <summary>
        /// Return the UPLOAD CURRENT CONFIG click command.
        /// </summary>
        public RelayCommand UploadCurrentConfigCommand { get { return _uploadCurrentConfigCommand; } }
        private readonly RelayCommand _uploadCurrentConfigCommand;

        /// <summary>
        /// Return the UPLOAD PENDING CONFIG click command.
        /// </summary>
        public RelayCommand UploadPendingConfigCommand { get { return _uploadPendingConfigCommand; } }
        private readonly RelayCommand _uploadPendingConfigCommand;

        /// <summary>
        /// Return the DOWNLOAD CONFIG click command.
        /// </summary>
        public RelayCommand DownloadConfigCommand { get { return _downloadConfigCommand; } }
        private readonly RelayCommand _downloadConfigCommand;

        /// <summary>
        /// Return the FACTORY DEFAULTS click command.
        /// </summary>
        public RelayCommand FactoryDefaultsCommand { get { return _factoryDefaultsCommand; } }
        private readonly RelayCommand _factoryDefaultsCommand;

        /// <summary>
        /// Return the CLEAR FAULTS click command.
        /// </summary>
        public RelayCommand ClearFaultsCommand { get { return _clearFaultsCommand; } }
        private readonly RelayCommand _clearFaultsCommand;

        /// <summary>
        /// Return the SET RUN IDLE STATE click command.
        /// </summary>
        public RelayCommand SetRunIdleStateCommand { get { return _setRunIdleStateCommand; } }
        private readonly RelayCommand _setRunIdleStateCommand;

        /// <summary>
        /// Return the UPDATE FIRMWARE click command.
        /// </summary>
        public RelayCommand UpdateFirmwareCommand { get { return _updateFirmwareCommand; } }
        private readonly RelayCommand _updateFirmwareCommand;

        /// <summary>
        /// Return the BRIDGEWAY REBOOT click command.
        /// </summary>
        public RelayCommand RebootCommand { get { return _rebootCommand; } }
        private readonly RelayCommand _rebootCommand;
        
        /// <summary>
        /// Return the BRIDGEWAY Read Error Logs click command.
        /// </summary>
        public RelayCommand ReadErrorLogs { get { return _readErrorLogsCommand; } }
        private readonly RelayCommand _readErrorLogsCommand;

        /// <summary>
        /// Return the USER MANUAL click command.
        /// </summary>
        public RelayCommand UserManualCommand { get { return _userManualCommand; } }
        private readonly RelayCommand _userManualCommand;

        /// <summary>
        /// Return the ABOUT click command.
        /// </summary>
        public RelayCommand AboutCommand { get { return _aboutCommand; } }
        private readonly RelayCommand _aboutCommand;

        /// <summary>
        /// Return the AUTO SCAN click command.
        /// </summary>
        public RelayCommand AutoScanCommand { get { return _autoScanCommand; } }
        private readonly RelayCommand _autoScanCommand;

        /// <summary>
        /// Return the NEW ENET->J1939 click command.
        /// </summary>
        public RelayCommand NewEnetToJ1939Command { get { return _newEnetJ1939Command; } }
        private readonly RelayCommand _newEnetJ1939Command;

        /// <summary>
        /// Return the doanload of common ENET->J1939 configuration.
        /// </summary>
        public RelayCommand NewEnetToJ1939CommonCommand { get { return _newEnetJ1939CommonCommand; } }
        private readonly RelayCommand _newEnetJ1939CommonCommand;

        /// <summary>
        /// Return the NEW Mbus->J1939 click command.
        /// </summary>
        public RelayCommand NewMbusToJ1939Command { get { return _newMbusJ1939Command; } }
        private readonly RelayCommand _newMbusJ1939Command;

        /// <summary>
        /// Return the NEW Mbus->J1939 Common click command.
        /// </summary>
        public RelayCommand NewMbusToJ1939CommonCommand { get { return _newMbusJ1939CommonCommand; } }
        private readonly RelayCommand _newMbusJ1939CommonCommand;

        /// <summary>
        /// Return the NEW ENET->DNET click command.
        /// </summary>
        public RelayCommand NewEnetToDnetCommand { get { return _newEnetDnetCommand; } }
        private readonly RelayCommand _newEnetDnetCommand;

        /// <summary>
        /// Return the NEW PROFINET->J1939 click command.
        /// </summary>
        public RelayCommand NewProfinetToJ1939Command { get { return _newProfinetJ1939Command; } }
        private readonly RelayCommand _newProfinetJ1939Command;

        /// <summary>
        /// Return the NEW PROFINET->J1939 Common->click command.
        /// </summary>
        public RelayCommand NewProfinetToJ1939CommonCommand { get { return _newProfinetJ1939CommonCommand; } }
        private readonly RelayCommand _newProfinetJ1939CommonCommand;
        #endregion COMMANDS

        #region WORKSPACE FILE COMMANDS
        /// <summary>
        /// Handle the NEW command.
        /// </summary>
        /// <param name="changeWorkspace">The action to call to change the workspace <i>after</i> any unsaved changes have been dealt with.</param>
        public void WorkspaceNew(Action changeWorkspace)
        {
            ShowConfigView = true;
            // Unsaved changes are handled before changeWorkspace runs. A cancel leaves the current
            // workspace and its flags as they were.
            if (HasUnsavedChanges)
            {
                bool cancel = false;
                PromptForUnsavedWorkspace(ref cancel);
                if (cancel)
                    return;
            }

            // Execute the workspace change.
            changeWorkspace();
            // A new workspace counts as unsaved and has no path, so the first Save goes to Save
            // As.
            HasUnsavedChanges = true;
            WorkspaceFilePath = null;
        }

        /// <summary>
        /// Handle the NEW ENET->J1939 command.
        /// </summary>
        public void WorkspaceNewEnetJ1939()
        {
            WorkspaceNew(() =>
                {
                    BwEnetToJ1939WorkspaceVM ws = BwEnetToJ1939WorkspaceVM.Instance;
                    ws.StandardConfig();
                    CurrentWorkspace = ws;
                });
        }
        public void WorkspaceNewEnetJ1939CommonParams()
        {
            ShowConfigView = true;
            if (HasUnsavedChanges)
            {
                bool cancel = false;
                PromptForUnsavedWorkspace(ref cancel);
                if (cancel)
                    return;
            }

            // The shipped template is only read. The path is cleared afterwards so Save cannot
            // overwrite the file in the install folder.
            if (LoadWorkspace(AppDomain.CurrentDomain.BaseDirectory + "/Resources/Default Configurations/EnetToJ1939-CommonParameters.bwnxg"))
            {
                HasUnsavedChanges = true;
                WorkspaceFilePath = null;
            }
            else
            {
                // Fallback when the template cannot be loaded. LoadWorkspace has already shown its
                // own error box before this message.
                WorkspaceNewEnetJ1939();
                MessageBox.Show("Creating a default Ethernet-J1939 workspace.", "Default workspace",
                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Handle the NEW Mbus->J1939 command.
        /// </summary>
        public void WorkspaceNewMbusJ1939()
        {
            WorkspaceNew(() =>
            {
                BwMbusToJ1939WorkspaceVM ws = BwMbusToJ1939WorkspaceVM.Instance;
                ws.StandardConfig();
                CurrentWorkspace = ws;
            });
        }

        /// <summary>
        /// Handle the NEW Mbus->J1939 Common command.
        /// </summary>
        public void WorkspaceNewMbusJ1939CommonParams()
        {
            ShowConfigView = true;
            if (HasUnsavedChanges)
            {
                bool cancel = false;
                PromptForUnsavedWorkspace(ref cancel);
                if (cancel)
                    return;
            }

            // Same template pattern as the Ethernet-J1939 variant: load the shipped file, then
            // detach it from its path.
            if (LoadWorkspace(AppDomain.CurrentDomain.BaseDirectory + "/Resources/Default Configurations/MbusToJ1939-CommonParameters.bwnxg"))
            {
                HasUnsavedChanges = true;
                WorkspaceFilePath = null;
            }
            else
            {
                WorkspaceNewMbusJ1939();
                MessageBox.Show("Creating a default Modbus-J1939 workspace.", "Default workspace",
                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
        /// <summary>
        /// Handle the NEW ENET->DNET command.
        /// </summary>
        public void WorkspaceNewEnetDnet()
        {
            WorkspaceNew(() =>
            {
                BwEnetToDnetWorkspaceVM ws = BwEnetToDnetWorkspaceVM.Instance;
                ws.StandardConfig();
                CurrentWorkspace = ws;
            });
        }

        /// <summary>
        /// Handle the NEW PROFINET->J1939 command.
        /// </summary>
        public void WorkspaceNewProfinetJ1939()
        {
            WorkspaceNew(() =>
            {
                BwProfinetToJ1939WorkspaceVM ws = BwProfinetToJ1939WorkspaceVM.Instance;
                ws.StandardConfig();
                CurrentWorkspace = ws;
            });
        }

        /// <summary>
        /// Handle the NEW PROFINET->J1939 Common command.
        /// </summary>
        public void WorkspaceNewProfinetJ1939CommonParams()
        {
            ShowConfigView = true;
            if (HasUnsavedChanges)
            {
                bool cancel = false;
                PromptForUnsavedWorkspace(ref cancel);
                if (cancel)
                    return;
            }

            // Same template pattern: load the shipped file, then clear the path so the template
            // file stays untouched.
            if (LoadWorkspace(AppDomain.CurrentDomain.BaseDirectory + "/Resources/Default Configurations/ProfinetToJ1939-CommonParameters.bwnxg"))
            {
                HasUnsavedChanges = true;
                WorkspaceFilePath = null;
            }
            else
            {
                WorkspaceNewProfinetJ1939();
                MessageBox.Show("Creating a default Profinet-J1939 workspace.", "Default workspace",
                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
        /// <summary>
        /// Handle the OPEN command.
        /// </summary>
        public void WorkspaceOpen()
        {
            ShowConfigView = true;
            if (HasUnsavedChanges)
            {
                bool cancel = false;
                PromptForUnsavedWorkspace(ref cancel);
                if (cancel)
                    return;
            }

            // Pop the FileOpen dialog.
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Title = "Open workspace...",
                Filter = string.Join("|",
                    new string[] {
                        "BridgeWay Workspace|*.bwnxg"
                    }),
                CheckFileExists = true,
                DefaultExt = "*.bwnxg",
                FilterIndex = 0,
                ValidateNames = true,
            };
            bool? result = openFileDialog.ShowDialog();
            // Only an explicit false is treated as a cancel. Both true and null carry on with the
            // chosen file name.
            if (result != null && result == false)
                // Cancel button was hit.
                return;

            // Open the file.
            string filePath = openFileDialog.FileName;
            LoadWorkspace(filePath);
        }

        /// <summary>
        /// Can the current workspace be saved?
        /// All except the one should be saved as a workspace.
        /// </summary>
        /// <returns></returns>
        public bool WorkspaceCanSave()
        {
            // This is a reference comparison with the blank singleton. Every other workspace may
            // be saved.
            return (_currentWorkspace != BwBlankWorkspaceVM.Instance);
        }

        /// <summary>
        /// Handle the SAVE workspace command.
        /// </summary>
        public void WorkspaceSave()
        {
            ShowConfigView = true;
            // Null, empty or whitespace paths mean the workspace has never been saved.
            // WorkspaceSaveAs sets the path and calls back into this method.
            if (string.IsNullOrWhiteSpace(WorkspaceFilePath))
            {
                // No file name specified so must be new.  Do a SaveAs.
                // NOTE: This never saves an IMPORTED configuration.
                WorkspaceSaveAs();
                return;
            }

            // Save it.
            try
            {
                // If the configuration is not valid, do not save.
                if (!CurrentWorkspace.IsConfigurationValid())
                    throw new Exception("Can't save the workspace because of configuration errors. See the Event Log for more details.");

                // Because the workspace and the bridgeway configs are
                // independent instances, synchronize them before saving
                // the workspace.
                CurrentWorkspace.BridgeWayI.Clone(CurrentWorkspace.ConfigVMI.BridgeWayI);

                XmlWriterSettings settings = new XmlWriterSettings();
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                // The empty prefix and namespace stop the serializer from writing xmlns attributes
                // on the root element. LoadWorkspace identifies the file by the root element name.
                ns.Add("", "");
                settings.IndentChars = "    ";
                settings.Indent = true;

                // XmlWriter.Create overwrites any existing file at this path.
                using (XmlWriter xmlWriter = XmlWriter.Create(WorkspaceFilePath, settings))
                    CurrentWorkspace.Serialize(xmlWriter, ns);

                // The flag is cleared only after the write completes. The unsaved-change prompts
                // use this flag to tell whether the save succeeded.
                HasUnsavedChanges = false;
                EventLog.Instance.Log(string.Format("Saved workspace \"{0}\".", WorkspaceFilePath));
            }

            catch (Exception ex)
            {
                EventLog.Instance.Log(string.Format("Error saving workspace to \"{0}\": {1}", WorkspaceFilePath, ex.Message));

                MessageBox.Show(string.Format("Unable to save workspace:{0}{0}{1}", Environment.NewLine, ex.Message),
                    "Error saving workspace", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Handle the SAVE AS workspace command.
        /// NOTE: This never saves an IMPORTED configuration.
        /// </summary>
        public void WorkspaceSaveAs()
        {
            ShowConfigView = true;
            // If the configuration is not valid, do not save.
            if (!CurrentWorkspace.IsConfigurationValid())
            {
                string msg = "Can't save the workspace because of configuration errors. See the Event Log for more details.";
                EventLog.Instance.Log(msg);

                MessageBox.Show(string.Format("Unable to save workspace:{0}{0}{1}", Environment.NewLine, msg),
                    "Error saving workspace", MessageBoxButton.OK, MessageBoxImage.Error);

                return;
            }


            // Pop the FileSave dialog.
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                AddExtension = true,
                CheckPathExists = true,
                DefaultExt = "*.bwnxg",
                Filter = "BridgeWay Workspace|*.bwnxg",
                FilterIndex = 0,
                OverwritePrompt = true,
                Title = "Save workspace as...",
                ValidateNames = true
            };
            bool? result = saveFileDialog.ShowDialog();
            if (result != null && result == true)
            {
                // Save the workspace.
                string filePath = saveFileDialog.FileName;
                // The chosen path is kept even if the save below fails, so a later Save writes to
                // it without asking again.
                WorkspaceFilePath = filePath;
                WorkspaceSave();
            }
        }
        
        /// <summary>
        /// Handle the IMPORT workspace command.
        /// </summary>
        public void WorkspaceImport()
        {
            ShowConfigView = true;
            if (HasUnsavedChanges)
            {
                bool cancel = false;
                PromptForUnsavedWorkspace(ref cancel);
                if (cancel)
                    return;
            }

            // Pop the FileOpen dialog.
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Title = "Import configuration file...",
                Filter = string.Join("|",
                    new string[] {
                        "BridgeWay Configuration|*.cfg",
                        "All files|*.*" 
                    }),
                CheckFileExists = true,
                DefaultExt = "*.cfg",
                FilterIndex = 0,
                ValidateNames = true,
            };
            bool? result = openFileDialog.ShowDialog();
            if (result != null && result == false)
                // Cancel button was hit.
                return;

            // Import the file.
            string filePath = openFileDialog.FileName;
            try
            {
                using (BinaryReader reader = new BinaryReader(new FileStream(filePath, FileMode.Open)))
                {
                    int uniqueness;
                    // The file is checked for the 0xBADF00D1 marker. If it is absent, the reader
                    // rewinds to 0 so the two type integers are read from the start of the file,
                    // and uniqueness defaults to 1. Layout with the marker: marker, uniqueness,
                    // server type, client type, four bytes each. Layout without it: server type at
                    // offset 0, client type at offset 4.
                    if (reader.ReadUInt32() != Constants.BwConfigSignature)
                    {
                        // This is a state file.
                        uniqueness = 1;
                        reader.BaseStream.Seek(0, SeekOrigin.Begin);
                    }
                    else
                        // This is a standalone file.  Read the uniqueness.
                        uniqueness = reader.ReadInt32(); // only every 1 - we don't care.

                    // Verify the data types.
                    int serverType = reader.ReadInt32();
                    int clientType = reader.ReadInt32();

                    BaseWorkspaceVM workspace = null;
                    // Each accepted pair of type codes matches in either order. For example, 9
                    // with 6 and 6 with 9 both pick the Ethernet-J1939 workspace. Any other pair,
                    // including every Profinet combination, reaches the FileFormatException below.
                    if ((serverType == Constants.BwConfigType_J1939 && clientType == Constants.BwConfigType_EtherNetIPSlave)
                    || (serverType == Constants.BwConfigType_EtherNetIPSlave && clientType == Constants.BwConfigType_J1939))
                        workspace = BwEnetToJ1939WorkspaceVM.Instance;
                    else if ((serverType == Constants.BwConfigType_J1939 && clientType == Constants.BwConfigType_ModbusSlave)
                    || (serverType == Constants.BwConfigType_ModbusSlave && clientType == Constants.BwConfigType_J1939)
                    || (serverType == Constants.BwConfigType_J1939 && clientType == Constants.BwConfigType_ModbusSlaveEnh)
                    || (serverType == Constants.BwConfigType_ModbusSlaveEnh && clientType == Constants.BwConfigType_J1939))
                        workspace = BwMbusToJ1939WorkspaceVM.Instance;
                    else if ((serverType == Constants.BwConfigType_DeviceNetMaster && clientType == Constants.BwConfigType_EtherNetIPSlave)
                    || (serverType == Constants.BwConfigType_EtherNetIPSlave && clientType == Constants.BwConfigType_DeviceNetMaster)
                    || (serverType == Constants.BwConfigType_DeviceNetSlave && clientType == Constants.BwConfigType_EtherNetIPSlave)
                    || (serverType == Constants.BwConfigType_EtherNetIPSlave && clientType == Constants.BwConfigType_DeviceNetSlave))
                        workspace = BwEnetToDnetWorkspaceVM.Instance;

                    if (workspace == null)
                        throw new FileFormatException(
                            string.Format("Unsupported BridgeWay configuration format. Client type = {0}; Server type = {1}.",
                                ImportTypeToDescription(clientType), ImportTypeToDescription(serverType)));

                    // Load the workspace up with the data we just read in.
                    if (workspace.Import(reader, uniqueness, clientType, serverType))
                    {
                        // Path is set to null so a later Save asks for a .bwnxg name and never
                        // writes over the binary .cfg file.
                        CurrentWorkspace = workspace;
                        HasUnsavedChanges = true;
                        WorkspaceFilePath = null;
                        EventLog.Instance.Log(string.Format("Imported configuration file \"{0}\"", filePath));
                    }
                }
            }

            catch (Exception ex)
            {
                string msg = string.Format("Error importing BridgeWay configuration file \"{0}\": {1}", filePath, ex.Message);
                EventLog.Instance.Log(msg);

                MessageBox.Show(msg, "Error loading workspace", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Handle the EXIT command.
        /// </summary>
        public void WorkspaceExit()
        {
            // Closing the main window goes through the window closing handler, which calls
            // CanExit, so unsaved changes are still prompted for.
            Application.Current.MainWindow.Close();
        }
        #endregion WORKSPACE FILE COMMANDS

        #region BRIDGEWAY COMMANDS
        /// <summary>
        /// Handle the UPLOAD CURRENT CONFIG command.
        /// </summary>
        public async void WorkspaceUploadCurrentConfig()
        {
            using (UploadProgressView uploadProgress = new UploadProgressView() { Owner = Application.Current.MainWindow })
            {
                ShowConfigView = true;
                string errorText = null;
                if (!IsConnectedToBridgeWay)
                    errorText = "No BridgeWay connected.";
                else
                {
                    // The model type is copied before the first await. The casts in the second
                    // switch must match the operation type chosen in the first switch, even if
                    // BwIdentity changes while the read is running.
                    ushort bwType = _bwIdentity.ModelType;

                    // If we have a workspace, we need to make sure it's been saved (or at least it's been thought about).
                    // We can't complicate this functionality with messages when we want to leave Home screen.
                    if (HasUnsavedChanges)
                    {
                        bool cancel = false;
                        PromptForUnsavedWorkspace(ref cancel);
                        if (cancel)
                            return;
                    }

                    // Create an uploader.
                    OpGetCurrentConfigWorkspaceFileSize getWorkspaceSize = new OpGetCurrentConfigWorkspaceFileSize();
                    if (getWorkspaceSize == null)
                        errorText = "Error creating the operation to read the current workspace size.";

                    else if (!getWorkspaceSize.PrepareCommands())
                        errorText = "Error generating the commands to read the current workspace size.";

                    else if (!getWorkspaceSize.GenerateTransactions())
                        errorText = "Error generating the transactions to read the current workspace size.";

                    else
                    {
                        // Get the size of the workspace in the BridgeWay.
                        uploadProgress.Show();
                        // The progress view's token lets the user cancel the read. The master
                        // token is added by SubmitOperation.
                        using (Task theTask = SubmitOperation(getWorkspaceSize, null, uploadProgress.CancelToken))
                            await theTask;

                        // Check the status of the stage 1 upload.
                        // If there is a size, continue.
                        uint workspaceImageSize = 0;
                        ushort workspaceChunkSize = 0;
                        // If the size query fails, the image size and chunk size stay 0 and the
                        // read is still attempted. The status of the read operation then decides
                        // between success and the error path.
                        if (getWorkspaceSize.Status == Transaction.CommunicationStatus.Completed)
                        {
                            workspaceImageSize = getWorkspaceSize.ImageSize;
                            workspaceChunkSize = getWorkspaceSize.ChunkSize;
                        }

                        //  Do the workspace read.
                        OperationBase readConfig = null;
                        switch (bwType)
                        {
                            case Constants.BwModel_EnetToJ1939:
                                readConfig = new OpReadCurrentConfigEnetJ1939(workspaceImageSize, workspaceChunkSize);
                                break;

                            case Constants.BwModel_RtuToJ1939:
                                readConfig = new OpReadCurrentConfigMbusJ1939(workspaceImageSize, workspaceChunkSize);
                                break;

                            case Constants.BwModel_EnetToDeviceNet:
                                readConfig = new OpReadCurrentConfigEnetDnet(workspaceImageSize, workspaceChunkSize);
                                break;

                            case Constants.BwModel_ProfinetToJ1939:
                                readConfig = new OpReadCurrentConfigProfinetJ1939(workspaceImageSize, workspaceChunkSize);
                                break;

                            default:
                                break;
                        }

                        if (readConfig == null)
                            errorText = string.Format("Error reading configuration. Unsupported BridgeWay type: {0}", ModelTypeToDescription(bwType));

                        else if (!readConfig.PrepareCommands())
                            errorText = "Error generating the commands to read the current BridgeWay configuration.";

                        else if (!readConfig.GenerateTransactions())
                            errorText = "Error generating the transactions to read the current BridgeWay configuration.";

                        else
                        {
                            using (Task theTask = SubmitOperation(readConfig, null, uploadProgress.CancelToken))
                                await theTask;

                            // A cancel from the progress view or a disconnect ends up here as a
                            // status other than Completed.
                            if (readConfig.Status != Transaction.CommunicationStatus.Completed)
                                errorText = "Error reading the current configuration from the BridgeWay.";

                            else
                            {
                                // Done with progress view.
                                uploadProgress.Close();

                                // We got the configuration - strip it out of the operation.
                                MemoryStream serverConfig = null;
                                MemoryStream clientConfig = null;
                                MemoryStream compressedWorkspace = null;
                                BaseWorkspaceVM workspace = null;

                                switch (bwType)
                                {
                                    case Constants.BwModel_EnetToJ1939:
                                        serverConfig = ((OpReadCurrentConfigEnetJ1939)readConfig).ServerConfig;
                                        clientConfig = ((OpReadCurrentConfigEnetJ1939)readConfig).ClientConfig;
                                        compressedWorkspace = ((OpReadCurrentConfigEnetJ1939)readConfig).CompressedWorkspaceFile;
                                        workspace = BwEnetToJ1939WorkspaceVM.Instance;
                                        break;

                                    case Constants.BwModel_RtuToJ1939:
                                        serverConfig = ((OpReadCurrentConfigMbusJ1939)readConfig).ServerConfig;
                                        clientConfig = ((OpReadCurrentConfigMbusJ1939)readConfig).ClientConfig;
                                        compressedWorkspace = ((OpReadCurrentConfigMbusJ1939)readConfig).CompressedWorkspaceFile;
                                        workspace = BwMbusToJ1939WorkspaceVM.Instance;
                                        break;

                                    case Constants.BwModel_EnetToDeviceNet:
                                        serverConfig = ((OpReadCurrentConfigEnetDnet)readConfig).ServerConfig;
                                        clientConfig = ((OpReadCurrentConfigEnetDnet)readConfig).ClientConfig;
                                        compressedWorkspace = ((OpReadCurrentConfigEnetDnet)readConfig).CompressedWorkspaceFile;
                                        workspace = BwEnetToDnetWorkspaceVM.Instance;
                                        break;
                                    case Constants.BwModel_ProfinetToJ1939:
                                        serverConfig = ((OpReadCurrentConfigProfinetJ1939)readConfig).ServerConfig;
                                        clientConfig = ((OpReadCurrentConfigProfinetJ1939)readConfig).ClientConfig;
                                        compressedWorkspace = ((OpReadCurrentConfigProfinetJ1939)readConfig).CompressedWorkspaceFile;
                                        workspace = BwProfinetToJ1939WorkspaceVM.Instance;
                                        break;
                                    default:
                                        // Can never get here because we already validated the BW type in the logic above.
                                        break;
                                }

                                // Set the current workspace to what we loaded.
                                // This sets the HasUnsavedChanges flag and will open the MESSAGE tab.
                                bool compressedWorkspaceLoaded = false;
                                // When a compressed workspace file was restored,
                                // LoadCompressedWorkspace has already replaced CurrentWorkspace.
                                // LoadConfig is told whether that happened so it can combine the
                                // binary configuration with the restored workspace.
                                if (LoadCompressedWorkspace(compressedWorkspace))
                                    compressedWorkspaceLoaded = true;

                                EventLog.Instance.Log("Loading workspace from binary configuration.");
                                // An empty compressed buffer is reported as not loaded, and the
                                // workspace is then built from the binary server and client
                                // configurations only.
                                workspace.LoadConfig(serverConfig, clientConfig, compressedWorkspaceLoaded);
                                CurrentWorkspace = workspace;
                                // The path is cleared so Save goes through Save As and does not
                                // write back over the temporary file that was loaded.
                                HasUnsavedChanges = true;
                                WorkspaceFilePath = null;
                                // This return skips the failure report below. The using block
                                // still disposes the progress view.
                                return;
                            }
                        }
                    }
                }

                // If we got here, we had a failure.
                uploadProgress.Close();
                string msg = string.Format("Unable to read the current configuration from the BridgeWay. {0}", errorText);
                EventLog.Instance.Log(msg);
                MessageBox.Show(msg, "Unable to read current configuration.", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Handle the UPLOAD PENDING CONFIG command.
        /// </summary>
        public async void WorkspaceUploadPendingConfig()
        {
            using (UploadProgressView uploadProgress = new UploadProgressView() { Owner = Application.Current.MainWindow })
            {
                ShowConfigView = true;
                string errorText = null;
                if (!IsConnectedToBridgeWay)
                    errorText = "No BridgeWay connected.";
                else
                {
                    // The model type is copied before the awaits so both switches stay consistent,
                    // as in WorkspaceUploadCurrentConfig.
                    ushort bwType = _bwIdentity.ModelType;

                    // If we have a workspace, we need to make sure it's been saved (or at least it's been thought about).
                    // We can't complicate this functionality with messages when we want to leave Home screen.
                    if (HasUnsavedChanges)
                    {
                        bool cancel = false;
                        PromptForUnsavedWorkspace(ref cancel);
                        if (cancel)
                            return;
                    }
                    // Create an uploader.
                    OpGetPendingConfigWorkspaceFileSize getWorkspaceSize = new OpGetPendingConfigWorkspaceFileSize();
                    if (getWorkspaceSize == null)
                        errorText = "Error creating the operation to read the pending workspace size.";

                    else if (!getWorkspaceSize.PrepareCommands())
                        errorText = "Error generating the commands to read the pending workspace size.";

                    else if (!getWorkspaceSize.GenerateTransactions())
                        errorText = "Error generating the transactions to read the pending workspace size.";

                    else
                    {
                        // Get the size of the workspace in the BridgeWay.
                        uploadProgress.Show();
                        // Uses the same steps as the current-configuration upload, but with the
                        // pending-configuration operations.
                        using (Task theTask = SubmitOperation(getWorkspaceSize, null, uploadProgress.CancelToken))
                            await theTask;

                        // Check the status of the stage 1 upload.
                        // If there is a size, continue.
                        uint workspaceImageSize = 0;
                        ushort workspaceChunkSize = 0;
                        // On failure the size and chunk stay 0. The read's own status decides the
                        // outcome.
                        if (getWorkspaceSize.Status == Transaction.CommunicationStatus.Completed)
                        {
                            workspaceImageSize = getWorkspaceSize.ImageSize;
                            workspaceChunkSize = getWorkspaceSize.ChunkSize;
                        }

                        //  Do the workspace read.
                        OperationBase readConfig = null;
                        switch (bwType)
                        {
                            case Constants.BwModel_EnetToJ1939:
                                readConfig = new OpReadPendingConfigEnetJ1939(workspaceImageSize, workspaceChunkSize);
                                break;

                            case Constants.BwModel_RtuToJ1939:
                                readConfig = new OpReadPendingConfigMbusJ1939(workspaceImageSize, workspaceChunkSize);
                                break;

                            case Constants.BwModel_EnetToDeviceNet:
                                readConfig = new OpReadPendingConfigEnetDnet(workspaceImageSize, workspaceChunkSize);
                                break;

                            case Constants.BwModel_ProfinetToJ1939:
                                readConfig = new OpReadPendingConfigProfinetJ1939(workspaceImageSize, workspaceChunkSize);
                                break;

                            default:
                                break;
                        }

                        if (readConfig == null)
                            errorText = string.Format("Error reading configuration. Unsupported BridgeWay type: {0}", ModelTypeToDescription(bwType));

                        else if (!readConfig.PrepareCommands())
                            errorText = "Error generating the commands to read the pending BridgeWay configuration.";

                        else if (!readConfig.GenerateTransactions())
                            errorText = "Error generating the transactions to read the pending BridgeWay configuration.";

                        else
                        {
                            using (Task theTask = SubmitOperation(readConfig, null, uploadProgress.CancelToken))
                                await theTask;

                            if (readConfig.Status != Transaction.CommunicationStatus.Completed)
                                errorText = "Error reading the pending configuration from the BridgeWay.";

                            else
                            {
                                // Done with progress view.
                                uploadProgress.Close();

                                MemoryStream serverConfig = null;
                                MemoryStream clientConfig = null;
                                MemoryStream compressedWorkspace = null;
                                BaseWorkspaceVM workspace = null;

                                switch (bwType)
                                {
                                    case Constants.BwModel_EnetToJ1939:
                                        serverConfig = ((OpReadPendingConfigEnetJ1939)readConfig).ServerConfig;
                                        clientConfig = ((OpReadPendingConfigEnetJ1939)readConfig).ClientConfig;
                                        compressedWorkspace = ((OpReadPendingConfigEnetJ1939)readConfig).CompressedWorkspaceFile;
                                        workspace = BwEnetToJ1939WorkspaceVM.Instance;
                                        break;

                                    case Constants.BwModel_RtuToJ1939:
                                        serverConfig = ((OpReadPendingConfigMbusJ1939)readConfig).ServerConfig;
                                        clientConfig = ((OpReadPendingConfigMbusJ1939)readConfig).ClientConfig;
                                        compressedWorkspace = ((OpReadPendingConfigMbusJ1939)readConfig).CompressedWorkspaceFile;
                                        workspace = BwMbusToJ1939WorkspaceVM.Instance;
                                        break;

                                    case Constants.BwModel_EnetToDeviceNet:
                                        serverConfig = ((OpReadPendingConfigEnetDnet)readConfig).ServerConfig;
                                        clientConfig = ((OpReadPendingConfigEnetDnet)readConfig).ClientConfig;
                                        compressedWorkspace = ((OpReadPendingConfigEnetDnet)readConfig).CompressedWorkspaceFile;
                                        workspace = BwEnetToDnetWorkspaceVM.Instance;
                                        break;
                                    case Constants.BwModel_ProfinetToJ1939:
                                        serverConfig = ((OpReadPendingConfigProfinetJ1939)readConfig).ServerConfig;
                                        clientConfig = ((OpReadPendingConfigProfinetJ1939)readConfig).ClientConfig;
                                        compressedWorkspace = ((OpReadPendingConfigProfinetJ1939)readConfig).CompressedWorkspaceFile;
                                        workspace = BwProfinetToJ1939WorkspaceVM.Instance;
                                        break;
                                    default:
                                        // Can never get here because we already validated the BW type in the logic above.
                                        break;
                                }

                                // Set the current workspace to what we loaded.
                                // This sets the HasUnsavedChanges flag and will open the MESSAGE tab.
                                bool compressedWorkspaceLoaded = false;
                                // The temporary workspace file is loaded first, if there is one.
                                // The binary configuration is then applied on top of it.
                                if(LoadCompressedWorkspace(compressedWorkspace))
                                    compressedWorkspaceLoaded = true;

                                EventLog.Instance.Log("Loading workspace from binary configuration.");
                                workspace.LoadConfig(serverConfig, clientConfig, compressedWorkspaceLoaded);
                                CurrentWorkspace = workspace;
                                HasUnsavedChanges = true;
                                WorkspaceFilePath = null;
                                // Returning here skips the failure message. The progress view is
                                // disposed by the using block.
                                return;
                            }
                        }
                    }
                }

                // If we got here, we had a failure.
                uploadProgress.Close();
                string msg = string.Format("Unable to read the pending configuration from the BridgeWay. {0}", errorText);
                EventLog.Instance.Log(msg);
                MessageBox.Show(msg, "Unable to read the pending configuration.", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        /// <summary>
        /// Hanlde the DOWNLOAD CONFIG command.
        /// </summary>
        public void WorkspaceDownloadConfig()
        {
            ShowConfigView = true;
            // Cursory sanity checks.
            string errorText;
            if (!IsConnectedToBridgeWay)
                errorText = "No BridgeWay connected.";
            else if (CurrentWorkspace.BridgeWayModel != _bwIdentity.ModelType)
                errorText = string.Format("Connected BridgeWay type ({0}) doesn't match the workspace type ({1}).",
                    ModelTypeToDescription(_bwIdentity.ModelType), ModelTypeToDescription(CurrentWorkspace.BridgeWayModel));
            else if (!CurrentWorkspace.IsConfigurationValid())
                errorText = "The current workspace has configuration errors that need to be corrected.  See the Event Log for more details.";
            else
            {
                if (HasUnsavedChanges)
                {
                    bool cancel = false;
                    // This prompt differs from PromptForUnsavedWorkspace. Only Yes followed by a
                    // successful save lets the download go ahead. No cancels the download.
                    DownloadConfigPromptForUnsavedWorkspace(ref cancel);
                    if (cancel)
                        return;
                }

                // Because the workspace and the bridgeway configs are
                // independent instances, synchronize them before creating
                // the write operation.
                CurrentWorkspace.BridgeWayI.Clone(CurrentWorkspace.ConfigVMI.BridgeWayI);

                // Create an operation to write the configuration
                // to the BridgeWay.
                OperationBase opWrite = CurrentWorkspace.WritePendingConfig(WorkspaceFilePath);
                if (opWrite == null)
                    errorText = "Error creating the write operation.";

                else if (!opWrite.GenerateTransactions())
                    errorText = "Error generating the write operation transactions.";

                else
                {
                    // The view will actually run the operation.
                    RebootNowRebootLaterView tmp = new RebootNowRebootLaterView(opWrite)
                    {
                        Title = "Download Configuration to BridgeWay",
                        StartText = "Click Download to write the configuration to the BridgeWay.",
                        SuccessText = "Download complete. Updated configuration will take effect on reboot.",
                        FailText = "Download didn't complete successfully. Existing configuration still in place.",
                        ButtonLabel = "Download",
                        Owner = Application.Current.MainWindow
                    };
                    // The dialog runs the write operation itself, and UserChoice records what the
                    // user chose afterwards.
                    tmp.ShowDialog();
                    switch (tmp.UserChoice)
                    {
                        case RebootNowOrLaterChoice.RebootNow:
                            // This is async void and not awaited. It returns at its first await,
                            // and it asks for confirmation again before rebooting.
                            WorkspaceRebootAsync();
                            break;
                        case RebootNowOrLaterChoice.RebootLater:
                            MessageBox.Show("Remember configuration changes won't take effect until the BridgeWay is rebooted.",
                                "Reboot Later", MessageBoxButton.OK, MessageBoxImage.Information);
                            break;
                        case RebootNowOrLaterChoice.Cancel:
                            // Nothing to do.
                            break;
                    }
                    return;
                }
            }

            // We failed.
            string msg = string.Format("Unable to write the configuration to the BridgeWay. {0}", errorText);
            EventLog.Instance.Log(msg);
            MessageBox.Show(msg, "Unable to write configuration.", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Handle the FACTORY DEFAULT command.
        /// </summary>
        public void WorkspaceFactoryDefaults()
        {
            ShowConfigView = true;
            string errorText;
            if (!IsConnectedToBridgeWay)
                errorText = "No BridgeWay connected.";
            else
            {
                // Create an operation to restore factory defaults.
                OpRestoreFactoryDefaults opDefaults = new OpRestoreFactoryDefaults();
                if (opDefaults == null)
                    errorText = "Error creating the factory default operation.";

                else if (!opDefaults.PrepareCommands())
                    errorText = "Error generating the factory default operation commands.";

                else if (!opDefaults.GenerateTransactions())
                    errorText = "Error generating the factory default operation transactions.";

                else
                {
                    // The view will actually run the operation.
                    RebootNowRebootLaterView tmp = new RebootNowRebootLaterView(opDefaults)
                    {
                        Title = "Restore Factory Defaults",
                        StartText = "Click Restore to restore factory defaults on the BridgeWay.",
                        SuccessText = "Restore complete. Default configuration will take effect on reboot.",
                        FailText = "Restore didn't complete successfully. Existing configuration still in place.",
                        ButtonLabel = "Restore",
                        Owner = Application.Current.MainWindow
                    };
                    tmp.ShowDialog();
                    switch (tmp.UserChoice)
                    {
                        case RebootNowOrLaterChoice.RebootNow:
                            // Same behavior as after a download: the reboot asks for confirmation
                            // and runs without being awaited.
                            WorkspaceRebootAsync();
                            break;
                        case RebootNowOrLaterChoice.RebootLater:
                            MessageBox.Show("Remember configuration changes won't take effect until the BridgeWay is rebooted.",
                                "Reboot Later", MessageBoxButton.OK, MessageBoxImage.Information);
                            break;
                        case RebootNowOrLaterChoice.Cancel:
                            // Nothing to do.
                            break;
                    }
                    return;
                }
            }

            // We failed.
            string msg = string.Format("Unable to send factory default request to the BridgeWay. {0}", errorText);
            EventLog.Instance.Log(msg);
            MessageBox.Show(msg, "Unable to send factory default request.", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Handle the CLEAR FAULTS command.
        /// </summary>
        public void WorkspaceClearFaults()
        {
            string errorText;
            if (!IsConnectedToBridgeWay)
                errorText = "No BridgeWay connected.";
            else
            {
                // Create an operation to clear faults.
                OpClearFaults opClear = new OpClearFaults();
                if (opClear == null)
                    errorText = "Error creating the clear faults operation.";

                else if (!opClear.PrepareCommands())
                    errorText = "Error generating the clear faults operation commands.";

                else if (!opClear.GenerateTransactions())
                    errorText = "Error generating the clear faults operation transactions.";

                else
                {
                    // The view will actually run the operation.
                    OperationProgressView tmp = new OperationProgressView(opClear)
                    {
                        Title = "Clear BridgeWay Faults",
                        StartText = "Click Clear to clear any faults on the BridgeWay.",
                        SuccessText = "Faults have been successfully cleared on the BridgeWay.",
                        FailText = "Clear didn't complete successfully. Existing faults are still in place.",
                        ButtonLabel = "Clear",
                        Owner = Application.Current.MainWindow
                    };
                    tmp.ShowDialog();
                    return;
                }
            }

            // We failed.
            string msg = string.Format("Unable to send clear faults request to the BridgeWay. {0}", errorText);
            EventLog.Instance.Log(msg);
            MessageBox.Show(msg, "Unable to send clear faults request.", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Handle the SET RUN/IDLE STATE command.
        /// </summary>
        public void WorkspaceSetRunIdleState()
        {
            string errorText;
            if (!IsConnectedToBridgeWay)
                errorText = "No BridgeWay connected.";
            else
            {
                // The dialog builds and runs its own operation. This method only checks that a
                // device is connected.
                SetRunIdleStateView v = new SetRunIdleStateView() { Owner = Application.Current.MainWindow };
                v.ShowDialog();
                return;
            }

            // We failed.
            string msg = string.Format("Unable to send the set run/idle request to the BridgeWay. {0}", errorText);
            EventLog.Instance.Log(msg);
            MessageBox.Show(msg, "Unable to send the set run/idle request.", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Handle the FIRMWARE UPDATE command.
        /// </summary>
        public void WorkspaceUpdateFirmware()
        {
            string errorText = null;
            if (!IsConnectedToBridgeWay)
                errorText = "No BridgeWay connected.";
            else if (CurrentStatus.StatusVM.RunIdleState == Constants.RunIdle_Run)
                errorText = "To update firmware its firmware, the BridgeWay must not be in the running state.";
            else
            {
                OpenFileDialog dlg = new OpenFileDialog
                {
                    Title = "Select firmware file...",
                    Filter = string.Join("|",
                        new string[] {
                            "All files|*.*" }),
                    CheckFileExists = true,
                    FilterIndex = 0,
                    ValidateNames = true
                };
                bool? result = dlg.ShowDialog();
                if (result != null && result == false)
                    // Cancel was hit.
                    return;

                // Validate the firmware file provided.
                string filePath = dlg.FileName;
                BW_FirmwareImageInfo firmwareInfo = new BW_FirmwareImageInfo();
                // firmwareInfo is passed by ref so the image info read from the file reaches
                // DownloadFirmwareView. A null return means the file was accepted.
                errorText = ValidateFirmware(filePath, ref firmwareInfo);
                if (errorText == null)
                {
                    // Create a firmware update operation and submit it.
                    OpFirmwareDownload opDnld = new OpFirmwareDownload(filePath);
                    // Only PrepareCommands is called here. The download view receives the prepared
                    // operation and runs it.
                    if (opDnld.PrepareCommands())
                    {
                        DownloadFirmwareView dlgFirmwareDnld = new DownloadFirmwareView(opDnld, firmwareInfo)
                        {
                            Owner = Application.Current.MainWindow
                        };
                        dlgFirmwareDnld.ShowDialog();
                        return;
                    }
                    else
                        errorText = "Preparing the download firmware operation failed unexpectedly.";
                }
            }

            // We failed.
            string msg = string.Format("Unable to update firmware. {0}", errorText);
            EventLog.Instance.Log(msg);
            MessageBox.Show(msg, "Unable to update firmware.", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        
        /// <summary>
        /// Handle the Error Log READ command.
        /// </summary>
        public async void WorkspaceReadErrorLogsAsync()
        {
            string errorText = null;

            if (!IsConnectedToBridgeWay)
                errorText = "No BridgeWay connected.";
            else
            {
                OpReadErrorLogs readErrorLogsOp = new OpReadErrorLogs();

                // errorText is set in advance so that a failure in PrepareCommands or
                // GenerateTransactions reports this text.
                errorText = "Reading the error logs operation failed unexpectedly.";

                if (readErrorLogsOp.PrepareCommands() && readErrorLogsOp.GenerateTransactions())
                {
                    // No parent token is passed, so only Shutdown can cancel the read, through the
                    // master token.
                    using (Task theTask = SubmitOperation(readErrorLogsOp))
                        await theTask;

                    if (readErrorLogsOp.Status == Transaction.CommunicationStatus.Completed)
                    {
                        EventLog.Instance.Log("BridgeWay Error Logs Read by command.");
                        string  msg= string.Empty;
                        // A length of 0 is shown as a success message. A positive length turns the
                        // ErrorLog characters into the text shown.
                        if (readErrorLogsOp.ErrorLogsLength > 0)
                            msg = new string(readErrorLogsOp.ErrorLog);
                        else
                            msg = "No Errors, BridgeWay Initialized successfully!";
                        MessageBox.Show(msg, "Error Logs from BridgeWay", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                    else
                        errorText = "Problem reading the BridgeWay error logs.";
                }
            }

            // We failed.
            string msg2 = string.Format("Unable to read error logs. {0}", errorText);
            EventLog.Instance.Log(msg2);
            MessageBox.Show(msg2, "Unable to read error logs.", MessageBoxButton.OK, MessageBoxImage.Error);
        }


        /// <summary>
        /// Handle the REBOOT command.
        /// </summary>
        public async void WorkspaceRebootAsync()
        {
            string errorText = null;
            if (!IsConnectedToBridgeWay)
                errorText = "No BridgeWay connected.";
            else
            {
                // The default button is No, so pressing Enter does not reboot.
                if (MessageBoxResult.No == MessageBox.Show(
                        "Rebooting the BridgeWay will disrupt any active communications. Do you wish to reboot the BridgeWay?",
                        "Communication Disruption", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No))
                    return;

                OpReboot rebootOp = new OpReboot();

                // Preset for the case where preparing the operation fails. It is replaced below if
                // the reboot status fails.
                errorText = "Preparing the reboot operation failed unexpectedly.";

                if (rebootOp.PrepareCommands() && rebootOp.GenerateTransactions())
                {
                    using (Task theTask = SubmitOperation(rebootOp))
                        await theTask;

                    if (rebootOp.Status == Transaction.CommunicationStatus.Completed)
                    {
                        EventLog.Instance.Log("BridgeWay rebooted by command.");
                        // Because the device restarts, the disconnect is raised here. The
                        // interlocked check in OnBridgeWayDisconnected makes a later USB
                        // disconnect event a no-op, and it also makes this call a no-op if the USB
                        // event came first.
                        OnBridgeWayDisconnected(this, new BridgeWayConnectionEventArgs());
                        return;
                    }
                    else
                        errorText = "Problem rebooting the BridgeWay.";
                }
            }

            // We failed.
            string msg = string.Format("Unable to reboot the BridgeWay. {0}", errorText);
            EventLog.Instance.Log(msg);
            MessageBox.Show(msg, "Unable to reboot the BridgeWay.", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Handle the USER MANUAL command.
        /// </summary>
        public void WorkspaceUserManual()
        {
            ShowConfigView = true;
            // The blank workspace has no user manual, so nothing opens for it.
            if (CurrentWorkspace != BwBlankWorkspaceVM.Instance)
            {
                UserManualView uView = new UserManualView(CurrentWorkspace.UserManualTitle, CurrentWorkspace.UserManualLocation);
                uView.Show();
            }
        }

        /// <summary>
        /// Handle the ABOUT command.
        /// </summary>
        public void WorkspaceAbout()
        {
            AboutView tmp = new AboutView
            {
                Owner = Application.Current.MainWindow
            };
            tmp.ShowDialog();
        }

        /// <summary>
        /// Handle the DeviceNet AUTO SCAN command.
        /// </summary>
        private void DeviceNetAutoScan()
        {
            string errorText = null;
            if (!IsConnectedToBridgeWay)
                errorText = "No BridgeWay connected.";
            else if (BwIdentity.ModelType != Constants.BwModel_EnetToDeviceNet)
                errorText = "The connected BridgeWay does not have a DeviceNet interface.";
            else if (CurrentStatus.StatusVM.RunIdleState == Constants.RunIdle_Run)
                errorText = "To perform an Autoscan, the BridgeWay must not be in the running state.";
            else if (CurrentStatus.StatusVM.DeviceNetFaultCode !=
                        (byte)Constants.DeviceNetErrorNum.DeviceNetError_Online)
                errorText = string.Format("The BridgeWay must be online on the DeviceNet network. The current status is \"{0}\".",
                    CurrentStatus.StatusVM.DeviceNetFaultCodeDisplay);
            else
                using (DnetAutoScanVM scanVM = new DnetAutoScanVM())
                {
                    DnetAutoScan scanView = new DnetAutoScan()
                    {
                        DataContext = scanVM,
                        Owner = Application.Current.MainWindow
                    };
                    scanView.ShowDialog();
                    return;
                }

            // We failed.
            string msg = string.Format("Unable to perform Autoscan. {0}", errorText);
            EventLog.Instance.Log(msg);
            MessageBox.Show(msg, "Unable to perform Autoscan.", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        #endregion BRIDGEWAY COMMANDS

        #region UTILITY METHODS
        /// <summary>
        /// Check if is OK to exit.
        /// Called from the window closing event handler.
        /// </summary>
        /// <param name="cancel">Indicate if the shut down can proceed.</param>
        public void CanExit(ref bool cancel)
        {
            // cancel is reset first, so the window closes unless the prompt sets it.
            cancel = false;
            if (HasUnsavedChanges)
                // There are unsaved changes.
                PromptForUnsavedWorkspace(ref cancel);
        }

        /// <summary>
        /// Check if there are unsaved changes to the workspace and do the right thing.
        /// </summary>
        /// <param name="cancel">Indicate if the shut down can proceed.</param>
        private void DownloadConfigPromptForUnsavedWorkspace(ref bool cancel)
        {
            MessageBoxResult result = MessageBox.Show(
                "Workspace has unsaved changes that must be saved before the new configuration can be downloaded to the BridgeWay. Would you like to save them?",
                "Unsaved changes", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
            
            if (result == MessageBoxResult.Yes)
            {
                WorkspaceSave();
                // If the flag is still set, the save failed or the Save As dialog was cancelled,
                // so the download is cancelled.
                if (HasUnsavedChanges)
                    // Save failed or was cancelled.
                    cancel = true;
            }
            else
                // User elected not to save - cancel the shut down.
                cancel = true;
        }
        private void PromptForUnsavedWorkspace(ref bool cancel)
        {
            // Cancel is the default button. Closing the box with the window's close button also
            // returns Cancel for YesNoCancel.
            MessageBoxResult result = MessageBox.Show("Workspace has unsaved changes; would you like to save them?",
                "Unsaved changes", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
            // After Yes, the save counts as successful only if HasUnsavedChanges is now false. A
            // failed save or a cancelled Save As leaves it true and cancels the caller.
            if (result == MessageBoxResult.Yes)
            {
                WorkspaceSave();
                if (HasUnsavedChanges)
                    // Save failed or was cancelled.
                    cancel = true;
            }
            else if (result == MessageBoxResult.No)
            {
                // Nothing to do.
            }
            else if (result == MessageBoxResult.Cancel)
                // User elected not to save - cancel the shut down.
                cancel = true;
        }

        /// <summary>
        /// Load a workspace from a path.
        /// </summary>
        /// <param name="filePath">The path to load from.</param>
        public bool LoadWorkspace(string filePath)
        {
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                // IsStartElement moves past the XML declaration and whitespace to the root
                // element, so the root name alone picks the workspace type.
                using (XmlReader xmlReader = XmlReader.Create(filePath, settings))
                {
                    BaseWorkspaceVM workspace = null;
                    if (xmlReader.IsStartElement("EthernetToJ1939"))
                        workspace = BwEnetToJ1939WorkspaceVM.Instance;
                    else if (xmlReader.IsStartElement("ModbusToJ1939"))
                        workspace = BwMbusToJ1939WorkspaceVM.Instance;
                    else if (xmlReader.IsStartElement("EthernetToDeviceNet"))
                        workspace = BwEnetToDnetWorkspaceVM.Instance;
                    else if (xmlReader.IsStartElement("ProfinetToJ1939"))
                        workspace = BwProfinetToJ1939WorkspaceVM.Instance;

                    // A root element with any other name is rejected before anything is
                    // deserialized, so the current workspace stays unchanged.
                    if (workspace == null)
                        throw new FileFormatException("Unsupported workspace format.");

                    workspace.Deserialize(xmlReader);

                    CurrentWorkspace = workspace;
                    // A load from a path counts as clean. Callers that load templates or temporary
                    // files overwrite these two properties afterwards.
                    HasUnsavedChanges = false;
                    WorkspaceFilePath = filePath;
                    EventLog.Instance.Log(string.Format("Loaded workspace \"{0}\"", filePath));
                    return true;
                }
            }

            catch (Exception ex)
            {
                string msg = string.Format("Error loading workspace \"{0}\": {1}", filePath, ex.Message);
                EventLog.Instance.Log(msg);
                // Every failure is reported here in a message box, so callers that fall back to
                // something else add a second message.
                MessageBox.Show(msg, "Error loading workspace", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Reevaluate the SAVE commands' ability to be clicked.
        /// </summary>
        private void ReevaluateSaveCommands()
        {
            SaveCommand.RaiseCanExecuteChanged();
            SaveAsCommand.RaiseCanExecuteChanged();
        }
        
        private string ValidateFirmware(string firmwareUpdatePath, ref BW_FirmwareImageInfo firmwareInfo)
        {
            // Extract the image info from the firmware file.
            try
            {
                using (FileStream str = new FileStream(firmwareUpdatePath, FileMode.Open, FileAccess.Read))
                    firmwareInfo.Load(str);
            }
            catch (Exception ex)
            {
                return string.Format("Trouble reading file. \"{0}\": {1}", firmwareUpdatePath, ex.Message);
            }

            // Check the image signature.
            if (!firmwareInfo.IsValid)
                return string.Format("Firmware signature is invalid. \"{0}\"", firmwareUpdatePath);

            // A boot image can't be installed while the BridgeWay is running its bootloader.
            if (firmwareInfo.IsBootImage)
            {
                // A boot image is accepted unless the device is already running its bootloader.
                // The model comparison below never applies to boot images.
                return _bwIdentity.ModelType != Constants.BwModel_BootloaderOnly
                    ? null
                    : string.Format("Bootloader firmware can not be updated on a {0} BridgeWay.", ModelTypeToDescription(Constants.BwModel_BootloaderOnly));
            }

            // Check if our BridgeWay is a boot loader.  If so, we don't care what the firmware is.
            switch (_bwIdentity.ModelType)
            {
                case Constants.BwModel_BootloaderOnly:
                // In boot or error mode the device reports no application model, so any non-boot
                // image is accepted.
                case Constants.BwModel_Uninitialized:
                    return null;

                default: 
                    break;
            }

            // Check if this firmware is not compatible with our currently loaded BridgeWay.
            if (_bwIdentity.ModelType != firmwareInfo.ModelType)
                return string.Format("Firmware not compatible with this BridgeWay. BridgeWay model={0}; Firmware model={1}",
                    ModelTypeToDescription(_bwIdentity.ModelType), ModelTypeToDescription(firmwareInfo.ModelType));

            return null;
        }

        /// <summary>
        /// Try and recreate the workspace file from the streaming binary buffer returned from the BridgeWay.
        /// </summary>
        /// <param name="compressedWorkspace">The streaming buffer to recreate the file from.</param>
        /// <returns>True if successful; false if anything failed.</returns>
        private bool LoadCompressedWorkspace(MemoryStream compressedWorkspace)
        {
            // If there is no compressed workspace, get out.
            if (compressedWorkspace.Length == 0)
            {
                EventLog.Instance.Log("No compressed workspace available.");
                return false;
            }

            bool retCode = true;
            try
            {
                // Create a temporary file in the temp directory.
                string fileName = Path.GetTempPath() + System.Guid.NewGuid().ToString()
                                                    + ".bwnxg";
                try
                {
                    // Use GZIP to decompress the file and load it out to a workspace file.
                    using (FileStream tempFile = File.Create(fileName))
                    {
                        // This constructor closes compressedWorkspace when the GZipStream is
                        // disposed, so the caller cannot read the stream after this method
                        // returns.
                        using (var decompressionStream = new GZipStream(compressedWorkspace,
                                                            System.IO.Compression.CompressionMode.Decompress))
                        {
                            // The stream is rewound before the first read, because a buffer that
                            // has just been filled is positioned at its end.
                            compressedWorkspace.Position = 0;
                            decompressionStream.CopyTo(tempFile);
                        }
                    }
                }
                catch (Exception)
                {
                    // Something failed.
                    retCode = false;
                    EventLog.Instance.Log("Error accessing compressed workspace.");
                }

                // A partly written temporary file is removed before returning, so failed
                // decompressions leave nothing behind.
                if (!retCode)
                {
                    // Delete the temporary file and get out.
                    DeleteFile(fileName);
                    return false;
                }

                // Use the existing API to load up the workspace file.
                retCode = LoadWorkspace(fileName);

                //Delete the temporary file.
                DeleteFile(fileName);

                // If we loaded the workspace OK, set the flags.
                if (retCode)
                {
                    HasUnsavedChanges = true;
                    WorkspaceFilePath = null;
                }
            }

            catch (Exception e)
            {
                EventLog.Instance.Log(string.Format("Error loading compressed workspace: \"{0}\"", e.Message));
            }

            return retCode;
        }

        /// <summary>
        /// Deletion errors are ignored, so cleanup of the temporary file never hides the result of
        /// the load.
        /// </summary>
        private void DeleteFile(string doomedFilePath)
        {
            try
            {
                File.Delete(doomedFilePath);
            }
            catch { }
        }
        
        private string ModelTypeToDescription(ushort modelType)
        {
            string retVal;
            // Unknown model codes show as four lowercase hex digits. For example, 258 becomes
            // "0x0102".
            if (!Constants.BridgeWayModelToDescription.TryGetValue(modelType, out retVal))
                retVal = string.Format("0x{0:x4}", modelType);

            return retVal;
        }
        private string ImportTypeToDescription(int importType)
        {
            string retVal;
            // Unknown import codes show as plain decimal text, for example "7".
            if (!Constants.BridgeWayImportToDescription.TryGetValue(importType, out retVal))
                retVal = string.Format("{0}", importType);

            return retVal;
        }
        /// <summary>
        /// This is static because it is handed to the port at construction. Packets are dropped
        /// unless tracing is turned on.
        /// </summary>
        private static void PortTraceLogger(string portName, string prefix, byte[] packet)
        {
            if (Instance.EnableTraceLogging)
                PortTrace.Instance.Log(portName, prefix, packet);
        }
        #endregion
    }
}
