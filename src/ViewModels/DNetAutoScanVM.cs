/*
 * Drives a DeviceNet autoscan from a WPF view. It validates the scan time and per-slave I/O size,
 * sends start and stop operations through WorkspaceManager, and polls the device every 500 ms for
 * its client error code and node status. Startup hooks GetAutoscanStatus to a one-shot timer that
 * rearms itself after each poll. Shutdown unhooks it, cancels the shared token and waits for a
 * running poll to finish. Poll results arrive on a timer thread and are posted to the
 * SynchronizationContext captured at construction, where ClientErrorCode sets IsScanning and
 * UpdateScanStatus rebuilds the per-node display array. Dispose nulls the timer that Shutdown
 * uses, so Shutdown must be called first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Timers;
using System.Threading;
using System.Collections;
using System.Windows;

using SelraNia.Mvvm;
using SelraNia.USB.Structures;
using SelraNia.USB.Operations;
using SelraNia.Models;
using static SelraNia.USB.Transaction;
using static SelraNia.Resources.Constants;

namespace SelraNia.ViewModels
{
    /* Used to start a DeviceNet AutoScan.
    */
    public class DnetAutoScanVM : ObservableObject, IDataErrorInfo, IDisposable
    {
        /* DataErrorInfo implementation.
        */
        public string Error
        {
            get{
                // Passing null asks for global validation, so every rule runs and each message
                // ends in a newline.
                return this[null];
            }
        }
            
        /* IDataErrorInfo indexer implementation. Contains the validation logic for when settings are changed.
        */
        public string this[string propertyName]
        {
            get
            {
                // A null or empty name means a whole-object check, as requested by Error;
                // otherwise only the rule for the named property runs.
                bool isGlobalValidation = String.IsNullOrEmpty(propertyName);
                // Build a string containing all error messages that is useful to be shown to the user.
                StringBuilder errors = new StringBuilder();
                // Only global results can join several messages, so only they get a separator; a
                // single-property message has no trailing newline.
                string errorDelimiter = (isGlobalValidation) ? Environment.NewLine : String.Empty;

                if (isGlobalValidation || propertyName == "AutoScanTime")
                {
                    // The bounds are inclusive: a value equal to either limit passes.
                    if (AutoScanTime < DeviceNet_MinAutoScanTimeout || AutoScanTime > DeviceNet_MaxAutoScanTimeout)
                    {
                        errors.Append(String.Format("Autoscan time must be between {0} and {1}.{2}", 
                                                    DeviceNet_MinAutoScanTimeout, 
                                                    DeviceNet_MaxAutoScanTimeout,
                                                    errorDelimiter));
                    }
                }

                if (isGlobalValidation || propertyName == "IOBytesPerSlave")
                {
                    if (IOBytesPerSlave < DeviceNet_MinIoBytesPerSlave || IOBytesPerSlave > DeviceNet_MaxIoBytesPerSlave)
                    {
                        errors.Append(String.Format("I/O Bytes Per Slave must be between {0} and {1}.{2}",
                                                    DeviceNet_MinIoBytesPerSlave,
                                                    DeviceNet_MaxIoBytesPerSlave,
                                                    errorDelimiter));
                    }
                }

                // Null rather than an empty string means no error, which is what HasNoErrors tests
                // with IsNullOrEmpty.
                return errors.Length == 0 ? null : errors.ToString();
            }
        }

        public RelayCommand StartScanningCommand
        {
            get
            {
                return _startScanningCommand;
            }

        }

        public RelayCommand StopScanningCommand
        {
            get
            {
                return _stopScanningCommand;
            }
        }

        public int AutoScanTime
        {
            get
            {
                return _autoscanTime;
            }

            set
            {
                Set(ref _autoscanTime, value);
            }
        }

        public int IOBytesPerSlave
        {
            get
            {
                return _ioBytesPerSlave;
            }

            set
            {
                Set(ref _ioBytesPerSlave, value);
            }
        }

        /* The status text to display while an autoscan command is being sent. Binds to the UI.
        */
        public string StatusText
        {
            get
            {
                return _statusText;
            }
            set
            {
                Set(ref _statusText, value);
            }
        }

        public byte ClientErrorCode
        {
            get
            {
                return _clientErrorCode;
            }

            set
            {
                // The callback derives IsScanning from the new code: true only for
                // AutoScanInProgress, and false for any other code, including zero.
                Set(ref _clientErrorCode, value,
                    (oldVal, newVal) =>
                    {
                        if (newVal == (byte)DeviceNetErrorNum.DeviceNetError_AutoScanInProgress)
                        {
                            IsScanning = true;
                        }
                        else
                        {
                            IsScanning = false;
                        }
                    });
            }
        }

        [DependsOn("ClientErrorCode")]
        public bool IsScanning
        {
            get
            {
                return _isScanning;
            }

            set
            {
                Set(ref _isScanning, value);
            }
        }

        public byte[] AutoScanStatus
        {
            get
            {
                return _displayStatus;
            }
        }

        [DependsOn("AutoScanTime")]
        [DependsOn("IOBytesPerSlave")]
        public bool HasNoErrors
        {
            get
            {
                // Runs the global validation on every read, so it is true only when neither
                // AutoScanTime nor IOBytesPerSlave is out of range.
                return String.IsNullOrEmpty(this.Error);
            }
        }


        public DnetAutoScanVM()
        {
            // Captured here so that timer callbacks, which run on thread-pool threads, can post
            // property changes back to the thread that built the view model.
            _syncContext = SynchronizationContext.Current;
            _startScanningCommand = new RelayCommand(StartScanning);
            _stopScanningCommand = new RelayCommand(StopScanning);
        }
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only managed objects are held, so the finalizer path (disposing false) has nothing to
        /// do. Each field is nulled after disposal, which makes a second call a no-op.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            if (this._updateTimer != null)
            {
                this._updateTimer.Dispose();
                this._updateTimer = null;
            }

            if (this._cts != null)
            {
                this._cts.Dispose();
                this._cts = null;
            }

            if (this._elapsedMethodComplete != null)
            {
                this._elapsedMethodComplete.Dispose();
                this._elapsedMethodComplete = null;
            }
        }

        public void Shutdown()
        {
            // Unhooking first stops new ticks from starting another poll. Setting the interval to
            // Int32.MaxValue milliseconds pushes any pending elapse about 24.8 days out.
            this._updateTimer.Elapsed -= this.GetAutoscanStatus;
            this._updateTimer.Interval = Int32.MaxValue;

            // Cancels every operation submitted with this token, including Start and Stop. A
            // CancellationTokenSource cannot be reset, so later commands from this instance also
            // get a cancelled token.
            this._cts.Cancel();

            // Swapping 0 for -1 makes any poll that starts later return at once. If the old value
            // was 1, a poll is mid-flight, and this thread blocks on the event until that poll's
            // finally block signals it.
            if (Interlocked.CompareExchange(ref this._elapsedMethodRunning, -1, 0) == 1)
            {
                /* The elapsed method is running and the transfer was cancelled.
                 * Must wait for the elapsed method to complete or it might try to run
                 * again after the interval was set to 'Max'. */
                this._elapsedMethodComplete.WaitOne();
            }
            /* Now that the elapsed method is done stop the timer
             * doesn't matter if it does another transfer. */
            this._updateTimer.Stop();
        }

        public void Startup()
        {
            // The handler is added on each call, so calling Startup twice without a Shutdown
            // between runs two polls per tick.
            this._updateTimer.Elapsed += this.GetAutoscanStatus;
            this._updateTimer.Start();
        }

        /* This method does the work. It calls the USB Communications module to get the data.
        */
        private async void GetAutoscanStatus(Object sender, ElapsedEventArgs e)
        {
            // Cleared before the flag check so that Shutdown's WaitOne blocks while this poll
            // runs; every exit path sets it again.
            this._elapsedMethodComplete.Reset();

            // Returns early only when Shutdown has already marked the flag -1.
            if (Interlocked.CompareExchange(ref this._elapsedMethodRunning, 1, 0) == -1)
            {
                /* Method got a cancel from somewhere else. */
                this._elapsedMethodComplete.Set();
                return;
            }
            try
            {
                OpReadClientErrorCode opClientError = new OpReadClientErrorCode();
                OpReadClientStatusInfoStructDeviceNet opStatus = new OpReadClientStatusInfoStructDeviceNet();

                // Each operation is prepared and has its transactions generated before submission,
                // the same sequence used for start and stop.
                opClientError.PrepareCommands();
                opClientError.GenerateTransactions();

                opStatus.PrepareCommands();
                opStatus.GenerateTransactions();
                
                using (var clientErrorTask = WorkspaceManager.Instance.SubmitOperation(opClientError, null, this._cts.Token))
                {
                    await clientErrorTask;

                    // The status read is submitted only after the error code read completes, so a
                    // failed first read skips the node status for this tick.
                    if (opClientError.Status == CommunicationStatus.Completed)
                    {
                        // Posted so the property change and its IsScanning update run on the
                        // captured context rather than the timer thread. The code is set after
                        // every completed read, so IsScanning drops to false once the device
                        // reports anything but AutoScanInProgress.
                        this._syncContext.Post(new SendOrPostCallback(o =>
                        {
                            // Make sure the error code gets updated regardless what error code, even none.
                            this.ClientErrorCode = opClientError.ClientErrorCode;
                        }), null);

                        using (var statusTask = WorkspaceManager.Instance.SubmitOperation(opStatus, null, this._cts.Token))
                        {
                            await statusTask;

                            if (opStatus.Status == CommunicationStatus.Completed)
                            {
                                // Queued after the error code post, so, with posts run in order,
                                // UpdateScanStatus sees this poll's code when it chooses between
                                // per-node status and the active-slave bits.
                                this._syncContext.Post(new SendOrPostCallback(o =>
                                {
                                    opStatus.DeviceNetStatusInfo.CopyTo(this._autoScanStatus);
                                    this.UpdateScanStatus();
                                }), null);
                            }
                        }
                    }
                }

                // Rearms the one-shot timer for the next poll. This line is reached only when no
                // exception was thrown, so after a logged exception the timer stays stopped until
                // Startup runs again.
                this._updateTimer.Start();
            }
            catch (Exception ex)
            {
                // Exceptions, including cancellation from Shutdown, are logged rather than
                // rethrown, since an async void handler has no caller to catch them.
                EventLog.Instance.Log(String.Format("{0}.GetAutoScanStatus: {1}", this.GetType().Name, ex.Message));
            }
            finally
            {
                this._elapsedMethodComplete.Set();
                // Resets the flag to idle so the next tick can claim it.
                Interlocked.Exchange(ref this._elapsedMethodRunning, 0);
            }
        }

        /* Update the scan status display.
        */
        public void UpdateScanStatus()
        {
            // While autoscan runs, each node's status byte is used. Otherwise only the
            // active-slave bitmap is used, and active nodes show as Configured.
            if (this._clientErrorCode == (byte)DeviceNetErrorNum.DeviceNetError_AutoScanInProgress)
            {
                int i = 0;
                // Each node keeps Configured or Discovered, and any other status shows as 0. One
                // entry is written per element, so SlaveStatus must not be longer than
                // DeviceNet_MaxNodes or the index runs past _displayStatus.
                foreach (byte status in this._autoScanStatus.SlaveStatus)
                {
                    if (status == (byte)DeviceNetNodeStatus.DnNodeStatus_AutoScan_Configured)
                    {
                        this._displayStatus[i] = (byte)DeviceNetNodeStatus.DnNodeStatus_AutoScan_Configured;
                    }
                    else if (status == (byte)DeviceNetNodeStatus.DnNodeStatus_AutoScan_Discovered)
                    {
                        this._displayStatus[i] = (byte)DeviceNetNodeStatus.DnNodeStatus_AutoScan_Discovered;
                    }
                    else
                    {
                        this._displayStatus[i] = 0;
                    }

                    ++i;
                }
            }
            else
            {
                // BitArray enumerates bits least significant first within each element. If
                // ActiveSlaves holds bytes, a first byte of 0x05 marks nodes 0 and 2 as Configured
                // and node 1 as 0. The total bit count must not exceed DeviceNet_MaxNodes.
                var statusBits = new BitArray(this._autoScanStatus.ActiveSlaves);

                int i = 0;
                foreach (var bit in statusBits)
                {
                    if ((bool)bit)
                    {
                        this._displayStatus[i] = (byte)DeviceNetNodeStatus.DnNodeStatus_AutoScan_Configured;
                    }
                    else
                    {
                        this._displayStatus[i] = 0;
                    }

                    ++i;
                }
            }

            // _displayStatus is changed in place, so the notification is raised by name to make
            // the binding reread it.
            RaisePropertyChanged("AutoScanStatus");
        }

        private async void StartScanning()
        {
            this.StatusText = "Initiating Autoscan...";

            // The byte casts keep only the low 8 bits, so a value of 300 would be sent as 44.
            var opStart = new OpDnetAutoScanStart()
            {
                IOSizePerSlave = (byte)this.IOBytesPerSlave,
                AutoScanTimeSecs = (byte)this.AutoScanTime
            };

            opStart.PrepareCommands();
            opStart.GenerateTransactions();

            using (var theTask = WorkspaceManager.Instance.SubmitOperation(opStart, null, this._cts.Token))
            {
                await theTask;

                // A completed transfer still fails if the device reports that the scan did not
                // start. In the switch, Completed therefore means a refusal, BridgeWayFault
                // carries the device error code, and any other status is reported by name.
                if (opStart.Status != CommunicationStatus.Completed || !opStart.AutoScanStarted)
                {
                    String errorText;

                    switch (opStart.Status)
                    {
                        case CommunicationStatus.Completed:
                            errorText = "The Bridgeway refused to start autoscan. Make sure the BridgeWay is connected, not in run mode, and online on the DeviceNet network.";
                            break;
                        case CommunicationStatus.BridgeWayFault:
                            errorText = String.Format("Unable to start autoscan. Error code: {0}", opStart.ErrorCode);
                            break;
                        default: 
                            errorText = String.Format("Unable to start autoscan. Operation status: {0}", opStart.Status);
                            break;
                    }

                    MessageBox.Show(errorText, "Start Autoscan Failed", MessageBoxButton.OK, MessageBoxImage.Error);

                    EventLog.Instance.Log(errorText);
                }
            }

            // Cleared once the awaited operation returns, whatever its outcome, so the text shows
            // only while the request is pending.
            this.StatusText = String.Empty;
        }

        private async void StopScanning()
        {
            this.StatusText = "Aborting Autoscan...";

            var opStop = new OpDnetAutoScanStop();

            opStop.PrepareCommands();
            opStop.GenerateTransactions();

            using (var theTask = WorkspaceManager.Instance.SubmitOperation(opStop, null, this._cts.Token))
            {
                // Starts as the failure title and is replaced only on a confirmed stop.
                String title = "Stop Autoscan Failed";
                await theTask;
                String msg;
                
                // Success needs both a completed transfer and the device confirming the stop;
                // Completed without that confirmation means no scan was running.
                if ((opStop.Status == CommunicationStatus.Completed) && opStop.AutoScanStopped)
                {
                    title = "Autoscan Stopped";
                    msg = "Autoscan was successfully aborted. Previous scanlist still in place.";
                }
                else
                {
                    switch (opStop.Status)
                    {
                        case CommunicationStatus.Completed:
                            msg = "Unable to cancel Autoscan because it's not running.";
                            break;
                        case CommunicationStatus.BridgeWayFault:
                            msg = String.Format("Unable to stop autoscan. Error code: {0}", opStop.ErrorCode);
                            break;
                        default:
                            msg = String.Format("Unable to stop autoscan. Operation status: {0}", opStop.Status);
                            break;
                    }
                }
                
                // Shown and logged for every outcome, including a successful stop.
                MessageBox.Show(msg, title, MessageBoxButton.OK, MessageBoxImage.Error);
                
                EventLog.Instance.Log(msg);
            }

            this.StatusText = String.Empty;
        }

        private byte _clientErrorCode;
        private bool _isScanning;
        private readonly RelayCommand _startScanningCommand;
        private readonly RelayCommand _stopScanningCommand;
        /// <summary>
        /// Both defaults are checked against the min and max constants in the indexer.
        /// </summary>
        private int _autoscanTime = DeviceNet_DefaultAutoScanTimeout;
        private int _ioBytesPerSlave = Devicenet_DefaultIoBytesPerSlave;

        private String _statusText = String.Empty;

        /// <summary>
        /// One display byte per node, holding 0, Configured or Discovered, filled by
        /// UpdateScanStatus.
        /// </summary>
        private byte[] _displayStatus = new byte[DeviceNet_MaxNodes];
        private StatusInfo_DeviceNet _autoScanStatus = new StatusInfo_DeviceNet();

        /// <summary>
        /// AutoReset false makes each elapse fire once, and GetAutoscanStatus restarts the timer
        /// when it finishes. A single handler's polls therefore do not overlap, and the 500 ms gap
        /// counts from the end of each poll.
        /// </summary>
        private System.Timers.Timer _updateTimer = new System.Timers.Timer()
        {
            AutoReset = false,
            Enabled = false,
            Interval = 500
        };

        /// <summary>
        /// Holds 0 when idle, 1 while a poll runs and -1 after shutdown. It is changed only through
        /// Interlocked, so Shutdown and the timer thread agree on its value.
        /// </summary>
        private int _elapsedMethodRunning;
        /// <summary>
        /// Starts signaled so that Shutdown does not block if no poll has ever run.
        /// </summary>
        private ManualResetEvent _elapsedMethodComplete = new ManualResetEvent(true);
        /// <summary>
        /// One source shared by polls and commands; only Shutdown cancels it.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();
        private SynchronizationContext _syncContext;
    }
}
