/*
 * Polls a BridgeWay for status on a one-shot timer and exposes the results as bindable raw values
 * and display strings. StartStatusUpdates creates a cancellation source, sets the run flag and
 * starts the timer. Each Elapsed tick goes through CallUpdateStatus, which runs UpdateStatus only
 * while the flag is positive. UpdateStatus asks the derived class for a fresh list of operations,
 * submits them one at a time through WorkspaceManager, and posts each successful result's handler
 * to the synchronization context captured at construction, where the handler sets properties here.
 * The timer is restarted only after an uncancelled pass finishes. StopStatusUpdates clears the
 * flag, cancels and then waits on a reset event for the handler.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

using SelraNia.USB;
using SelraNia.USB.Operations;
using static SelraNia.USB.Transaction;
using SelraNia.Mvvm;
using SelraNia.Models;
using SelraNia.Resources;
using static SelraNia.Resources.Constants;

namespace SelraNia.ViewModels
{
    /// <summary>
    /// Derived classes must override AddStatusOperations and fill _updateStatusOps there; the base
    /// version throws, so a pass on a bare BaseStatusVM ends in the exception that CallUpdateStatus
    /// logs.
    /// </summary>
    public class BaseStatusVM : ObservableObject
    {
        #region Fields

        //
        // Status update block
        //
        protected System.Timers.Timer _updateTimer = new System.Timers.Timer
        {
            AutoReset = false,
            Enabled = false,
            Interval = int.MaxValue
        };

        /// <summary>
        /// List of Tuples whose 1st item is the operation to perform and the second the method
        /// that will be invoked when the operation completes.
        /// </summary>
        protected List<Tuple<OperationBase, Action<OperationBase>>> _updateStatusOps;

        /// <summary>
        /// Captured in the constructor. Completion handlers are posted to it, so property setters
        /// run through the context that was current when the object was built, not on the timer's
        /// thread.
        /// </summary>
        protected readonly SynchronizationContext _syncContext;
        /// <summary>
        /// Created by InitCancellationToken and read by UpdateStatus and StopStatusUpdates, so
        /// StartStatusUpdates or InitCancellationToken must run before either of them.
        /// </summary>
        protected CancellationTokenSource _cts;
        /// <summary>
        /// Gate that is signalled while no Elapsed handler is inside its body. It starts signalled,
        /// so StopStatusUpdates does not block when no tick has run yet.
        /// </summary>
        protected ManualResetEvent _updateNotRunning = new ManualResetEvent(true);
        /// <summary>
        /// Run flag: 1 lets ticks call UpdateStatus and 0 makes them do nothing. It is written with
        /// Interlocked.Exchange and read with Interlocked.CompareExchange, so the timer thread sees
        /// the latest value.
        /// </summary>
        protected int _updateCanRun = 1;

        //
        // Firmware/run-idle state
        //
        private byte _runIdleState = Constants.RunIdle_NotDetected;
        /// <summary>
        /// Raw values written by completion handlers; each has a matching Display property that
        /// turns it into text.
        /// </summary>
        private ushort _bootRevision;
        private ushort _execRevision;
        private byte _bridgewayFaultCode;


        /// <summary>
        /// Per-protocol fault bytes; each display property casts its byte to that protocol's own
        /// enum before looking up a description.
        /// </summary>
        private byte _ethernetFaultCode;
        private byte _modbusFaultCode;
        private byte _j1939FaultCode;
        private byte _deviceNetFaultCode;
        private byte _profinetFaultCode;
        /// <summary>
        /// One server status and one client status, each shared by two display properties below.
        /// </summary>
        private ServerStatusEnum _serverStatus;
        private ClientStatusEnum _clientStatus;

        #endregion

        #region Constructor

        /// <summary>
        /// InitializeUpdateTimer is virtual, so a derived override runs here, before the derived
        /// constructor body. The base version attaches CallUpdateStatus to Elapsed.
        /// </summary>
        public BaseStatusVM()
        {
            _syncContext = SynchronizationContext.Current;
            InitializeUpdateTimer();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Replaces the current source; tokens already taken from the earlier source are not
        /// affected when the new one is cancelled.
        /// </summary>
        public void InitCancellationToken()
        {
            _cts = new CancellationTokenSource();
        }

        /// <summary>
        /// Order matters: the token exists before the timer can fire, and the flag is 1 before the
        /// first tick reads it.
        /// </summary>
        public void StartStatusUpdates()
        {
            InitCancellationToken();
            Interlocked.Exchange(ref _updateCanRun, 1);
            _updateTimer.Start();
        }

        /// <summary>
        /// Order matters. Clearing the flag makes a tick that is already queued skip its pass, and
        /// stopping the timer prevents new ticks. Cancelling makes a running pass exit at its next
        /// check and reaches the submitted operation through the token. WaitOne then blocks until
        /// the handler sets the gate.
        /// </summary>
        public void StopStatusUpdates()
        {
            Interlocked.Exchange(ref _updateCanRun, 0);
            _updateTimer.Stop();
            _cts.Cancel();
            _updateNotRunning.WaitOne();
        }

        /// <summary>
        /// Because AutoReset is false, each Start gives at most one tick; UpdateStatus starts the
        /// timer again itself at the end of a pass.
        /// </summary>
        public void CallUpdateStatus(Object sender, ElapsedEventArgs e)
        {
            _updateNotRunning.Reset();
            try
            {
	        // CompareExchange with the same comparand and new value never changes the field, so it
	        // acts as an atomic read. A 0 written by StopStatusUpdates makes this tick skip the
	        // pass.
	        if (Interlocked.CompareExchange(ref _updateCanRun, -1, -1) > 0)
		{
            	    UpdateStatus();
		}
            }
            catch (Exception ex)
            {
                // The exception is logged, not rethrown, so the gate below is still set; the timer
                // is not restarted on this path.
                EventLog.Instance.Log(string.Format("{0}.UpdateStatus generated an exception: \"{1}\"",
                                                    GetType().Name,
                                                    ex.Message));
            }

            _updateNotRunning.Set();
        }

        /// <summary>
        /// Overrides that do not call this version must attach their own Elapsed handler and set
        /// the interval themselves.
        /// </summary>
        public virtual void InitializeUpdateTimer()
        {
            // Initialize the timer.
            _updateTimer.Elapsed += CallUpdateStatus;
            // Replaces the int.MaxValue interval from the field initializer with
            // Constants.StatusUpdateInterval.
            _updateTimer.Interval = Constants.StatusUpdateInterval;
        }

        /// <summary>
        /// Runs one pass over the status operations. Every early return leaves the timer stopped,
        /// whether it comes from cancellation or from a TimedOut, Disconnected or
        /// CancelledByBWConfig status. Polling then resumes only when StartStatusUpdates is called
        /// again.
        /// </summary>
        public async void UpdateStatus()
        {
            // Read once, so every check and submission in this pass uses the same token.
            CancellationToken ct = _cts.Token;

            if (ct.IsCancellationRequested)
            {
                return;
            }

            // Create the operations for this pass of updating status
            AddStatusOperations();

            // Each operation will invoke a Action method after successfully completing.
            foreach (Tuple<OperationBase, Action<OperationBase>> t in _updateStatusOps)
            {
                // Checked before each operation, so a stop takes effect between operations without
                // working through the rest of the list.
                if (ct.IsCancellationRequested)
                {
                    return;
                }

                OperationBase op = t.Item1;
                Action<OperationBase> completionAction = t.Item2;

                // An operation whose PrepareCommands or GenerateTransactions returns false is
                // skipped silently, and the loop moves on to the next one.
                if (op.PrepareCommands())
                {
                    if (op.GenerateTransactions(0))
                    {
                        // Make sure that the task is cleaned up even if an exception is thrown
                        using (Task theTask =
                                      WorkspaceManager.Instance.SubmitOperation(
                                                                           op
                                                                         , null
                                                                         , ct
                                                                       ))
                        { 
                            // After the await, the method resumes on a timer or thread-pool
                            // thread; handlers therefore go through _syncContext.Post below
                            // instead of being called directly.
                            await theTask;
                        }

                        // Statuses not listed here leave the handler uncalled and let the loop
                        // continue with the next operation.
                        switch (op.Status)
                        {
                            // Drops only this result; the remaining operations in the list still
                            // run.
                            case CommunicationStatus.CancelledByBridgeWay:
                                break;

                            // Post does not wait, so the handler may run after the loop has moved
                            // on. op and completionAction are declared inside the loop, so each
                            // closure keeps its own pair.
                            case CommunicationStatus.Completed:
                                // Invoke the provided lambda. 
                                _syncContext.Post(o => 
                                                  {
                                                      completionAction(op);
                                                  }
                                                , null);
                                break;

                            // These three statuses end the pass at once, without restarting the
                            // timer.
                            case CommunicationStatus.TimedOut:
                            case CommunicationStatus.Disconnected:
                            case CommunicationStatus.CancelledByBWConfig:
                                // Don't loop into any more operations if there is a problem
                                // communicating with the BW (most likely a disconnect).
                                return;
                        }
                    }
                }
            }

            // Kick the timer off again, if not cancelled.
            if (!ct.IsCancellationRequested)
            {
                // Restarts the one-shot timer, so the next tick comes one interval after this pass
                // ends rather than after it began.
                _updateTimer.Start();
            }
        }

        /// <summary>
        /// Because this is a construct that depends upon a child class' implementation,
        /// we must call this method in the child class' constructor after the contents
        /// of this class' constructor have finished running. That is simply NOT possible,
        /// so this method is called on-demand to activate status updates.
        /// </summary>
        public virtual void AddStatusOperations()
        {
            // The message uses the runtime type's name: a class named FooVM that does not override
            // this method reports "FooVM.AddStatusOperations".
            throw (new NotImplementedException(string.Format("{0}.AddStatusOperations"
                                                             , GetType().Name)));
        }

        #endregion

        #region Properties
        
        /// <summary>
        /// Set by BootloaderStatusVM's handler for OpGetRunIdleState; every setter in this region
        /// assigns through ObservableObject.Set.
        /// </summary>
        public byte RunIdleState
        {
            get { return _runIdleState; }
            set
            {
                this.Set(ref _runIdleState, value);
            }
        }

        [System.ComponentModel.Description("Current Run/Idle state.")]
        [System.ComponentModel.DisplayName("Run/Idle State")]
        [DependsOn("RunIdleState")]
        public string RunIdleStateDisplay
        {
            get 
            {
                // The four named constants map to words, and any other byte falls to the default
                // case. For example, a value of 200 that matches none of them gives "State code
                // 0xC8".
                switch (RunIdleState)
                {
                    case Constants.RunIdle_Idle:
                        return "Idle";

                    case Constants.RunIdle_Run:
                        return "Running";

                    case Constants.RunIdle_Faulted:
                        return "Faulted";

                    case Constants.RunIdle_NotDetected:
                        return "Not detected";

                    default:
                        return string.Format("State code 0x{0:X}", RunIdleState);
                }
            }
        }

        /// <summary>
        /// Set together with ExecRevision by the handler for OpReadFirmwareRevisions.
        /// </summary>
        public ushort BootRevision
        {
            get { return _bootRevision; }
            set
            {
                this.Set(ref _bootRevision, value);
            }
        }

        [System.ComponentModel.Description("Boot firmware revision.")]
        [System.ComponentModel.DisplayName("Boot Firmware")]
        [DependsOn("BootRevision")]
        public string BootRevisionDisplay
        {
            // Reads the backing field, not the property; both hold the same value.
            get { return Utility.VersionToString(_bootRevision); }
        }

        public ushort ExecRevision
        {
            get { return _execRevision; }
            set
            {
                this.Set(ref _execRevision, value);
            }
        }

        [System.ComponentModel.Description("Exec firmware revision.")]
        [System.ComponentModel.DisplayName("Exec Firmware")]
        [DependsOn("ExecRevision")]
        public string ExecRevisionDisplay
        {
            get { return Utility.VersionToString(_execRevision); }
        }

        /// <summary>
        /// Gets/sets the BridgeWay's current error code.
        /// </summary>
        public byte BridgeWayFaultCode
        {
            get { return _bridgewayFaultCode; }
            set
            {
                this.Set(ref _bridgewayFaultCode, value);
            }
        }

        [System.ComponentModel.Description("Current BridgeWay fault code.")]
        [System.ComponentModel.DisplayName("BridgeWay Error")]
        [DependsOn("BridgeWayFaultCode")]
        public string BridgeWayFaultCodeDisplay
        {
            // Casting a byte to BWErrorCodeEnum always succeeds, even when no member is named for
            // that value, so unknown codes reach GetCodeDescription unchanged.
            get { return Utility.GetCodeDescription(Constants.BWErrorCodeDescriptions,
                                                    (Constants.BWErrorCodeEnum) _bridgewayFaultCode); }
        }

        /// <summary>
        /// Gets/sets the statuses for server and client protocols.
        /// </summary>
        public ServerStatusEnum ServerStatus
        {
            get { return _serverStatus; }
            set
            {
                this.Set(ref _serverStatus, value);
            }
        }

        /// <summary>
        /// Used by both EthernetStatusDisplay and ModbusStatusDisplay, so those two always show the
        /// same text for a given ServerStatus.
        /// </summary>
        private string ServerStatusToDescription(ServerStatusEnum serverStatus)
        {
            return Utility.GetCodeDescription(Constants.ServerStatusDescriptions,
                                              serverStatus);
        }

        [System.ComponentModel.Description("Current state of the Ethernet interface.")]
        [System.ComponentModel.DisplayName("Ethernet Interface State")]
        [DependsOn("ServerStatus")]
        public string EthernetStatusDisplay
        {
            get { return ServerStatusToDescription(_serverStatus); }
        }

        [System.ComponentModel.Description("Current state of the Modbus interface.")]
        [System.ComponentModel.DisplayName("Modbus Interface State")]
        [DependsOn("ServerStatus")]
        public string ModbusStatusDisplay
        {
            get { return ServerStatusToDescription(_serverStatus); }
        }

        /// <summary>
        /// A single client status backs both the J1939 and the DeviceNet display.
        /// </summary>
        public ClientStatusEnum ClientStatus
        {
            get { return _clientStatus; }
            set
            {
                this.Set(ref _clientStatus, value);
            }
        }

        /// <summary>
        /// Used by both J1939StatusDisplay and DeviceNetStatusDisplay, so those two always show the
        /// same text for a given ClientStatus.
        /// </summary>
        private string ClientStatusToDescription(ClientStatusEnum clientStatus)
        {
            return Utility.GetCodeDescription(Constants.ClientStatusDescriptions,
                                              clientStatus);
        }

        [System.ComponentModel.Description("Current state of the J1939 interface.")]
        [System.ComponentModel.DisplayName("J1939 Interface State")]
        [DependsOn("ClientStatus")]
        public string J1939StatusDisplay
        {
            get { return ClientStatusToDescription(_clientStatus); }
        }

        [System.ComponentModel.Description("Current state of the DeviceNet interface.")]
        [System.ComponentModel.DisplayName("DeviceNet Interface State")]
        [DependsOn("ClientStatus")]
        public string DeviceNetStatusDisplay
        {
            get { return ClientStatusToDescription(_clientStatus); }
        }

        /// <summary>
        /// Gets/sets an error code for the device protocol.
        /// </summary>
        public byte EthernetFaultCode
        {
            get { return _ethernetFaultCode; }
            set
            {
                this.Set(ref _ethernetFaultCode, value);
            }
        }

        /// <summary>
        /// Looks the Ethernet byte up in EnetErrorNumDescriptions; each fault display below follows
        /// the same cast-then-lookup pattern with its own enum and table.
        /// </summary>
        [System.ComponentModel.Description("Current Ethernet status.")]
        [System.ComponentModel.DisplayName("Ethernet Status")]
        [DependsOn("EthernetFaultCode")]
        public string EthernetFaultCodeDisplay
        {
            get 
            {
                return Utility.GetCodeDescription(Constants.EnetErrorNumDescriptions,
                                                  (Constants.EnetErrorNum) _ethernetFaultCode);
            }
        }

        /// <summary>
        /// Gets/sets an error code for the device protocol.
        /// </summary>
        public byte ModbusFaultCode
        {
            get { return _modbusFaultCode; }
            set
            {
                this.Set(ref _modbusFaultCode, value);
            }
        }

        /// <summary>
        /// Same pattern, using MbusErrorNum and MbusErrorNumDescriptions.
        /// </summary>
        [System.ComponentModel.Description("Current Modbus status.")]
        [System.ComponentModel.DisplayName("Modbus RTU Status")]
        [DependsOn("ModbusFaultCode")]
        public string ModbusFaultCodeDisplay
        {
            get
            {
                return Utility.GetCodeDescription(Constants.MbusErrorNumDescriptions,
                                                  (Constants.MbusErrorNum) _modbusFaultCode);
            }
        }

        /// <summary>
        /// Gets/sets an error code for the client protocol.
        /// </summary>
        public byte J1939FaultCode
        {
            get { return _j1939FaultCode; }
            set
            {
                this.Set(ref _j1939FaultCode, value);
            }
        }

        /// <summary>
        /// Same pattern, using J1939ErrorNum and J1939ErrorNumDescriptions.
        /// </summary>
        [System.ComponentModel.Description("Current J1939 status.")]
        [System.ComponentModel.DisplayName("J1939 Status")]
        [DependsOn("J1939FaultCode")]
        public string J1939FaultCodeDisplay
        {
            get
            {
                return Utility.GetCodeDescription(Constants.J1939ErrorNumDescriptions,
                                                  (Constants.J1939ErrorNum) _j1939FaultCode);
            }
        }

        /// <summary>
        /// Gets/sets an error code for the client protocol.
        /// </summary>
        public byte DeviceNetFaultCode
        {
            get { return _deviceNetFaultCode; }
            set
            {
                this.Set(ref _deviceNetFaultCode, value);
            }
        }

        /// <summary>
        /// Same pattern, using DeviceNetErrorNum and DeviceNetErrorNumDescriptions.
        /// </summary>
        [System.ComponentModel.Description("Current DeviceNet status.")]
        [System.ComponentModel.DisplayName("DeviceNet Status")]
        [DependsOn("DeviceNetFaultCode")]
        public string DeviceNetFaultCodeDisplay
        {
            get
            {
                return Utility.GetCodeDescription(Constants.DeviceNetErrorNumDescriptions,
                                                  (Constants.DeviceNetErrorNum) _deviceNetFaultCode);
            }
        }

        /// <summary>
        /// Gets/sets an error code for the device protocol.
        /// </summary>
        public byte ProfinetFaultCode
        {
            get { return _profinetFaultCode; }
            set
            {
                this.Set(ref _profinetFaultCode, value);
            }
        }

        /// <summary>
        /// Same pattern, using ProfinetErrorNum and ProfinetErrorNumDescriptions.
        /// </summary>
        [System.ComponentModel.Description("Current Profinet status.")]
        [System.ComponentModel.DisplayName("Profinet Status")]
        [DependsOn("ProfinetFaultCode")]
        public string ProfinetFaultCodeDisplay
        {
            get
            {
                return Utility.GetCodeDescription(Constants.ProfinetErrorNumDescriptions,
                                                  (Constants.ProfinetErrorNum) _profinetFaultCode);
            }
        }

        #endregion
    }
}
