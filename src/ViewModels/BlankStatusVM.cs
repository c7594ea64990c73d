using System;
using System.Linq;
using System.Threading;
using System.Timers;

using SelraNia.Models;
using SelraNia.Mvvm;
using SelraNia.USB;
using SelraNia.USB.Operations;
using static SelraNia.USB.Transaction;
using static SelraNia.Resources.Constants;

namespace SelraNia.ViewModels
{
    /// <summary>
    /// Status view model used when no valid device is attached: instead of polling status, each
    /// tick scans the ports for a device that answers Identify.
    /// </summary>
    public class BlankStatusVM : BaseStatusVM
    {
        #region Methods

        /// <summary>
        /// Replaces the base override entirely, so CallUpdateStatus is never attached and
        /// UpdateStatus never runs for this class.
        /// </summary>
        public override void InitializeUpdateTimer()
        {
            // Initialize the timer.
            _updateTimer.Elapsed += CallConnectToBridgeWay;
            _updateTimer.Interval = StatusUpdateInterval;
        }

        public void CallConnectToBridgeWay(Object sender, ElapsedEventArgs e)
        {
            _updateNotRunning.Reset();
            try
            {
                // Same atomic read gate as the base class; a cleared gate makes the tick do
                // nothing.
                if (Interlocked.CompareExchange(ref _updateCanRun, -1, -1) > 0)
                {
                    // Waits for the whole scan, so the gate below is set only after it ends.
                    ConnectToBridgeWay().GetAwaiter().GetResult();
                }
            }
            catch (Exception ex)
            {
                // Catches exceptions from the whole scan; the scan is tried again unless stopped.
                EventLog.Instance.Log("{0}.ConnectToBridgeWay generated an exception: \"{1}\"",
                                      GetType().Name,
                                      ex.Message);
                if (!_cts.IsCancellationRequested)
                    _updateTimer.Start();
            }

            _updateNotRunning.Set();
        }

        /// <summary>
        /// We have an invalid instance of BridgeWay connected to the PC (either PID or firmware
        /// version did not match expected values). Continue to check for the proper instance
        /// to be connected and then transfer workspaces to the newly connected BridgeWay.
        /// </summary>
        private async System.Threading.Tasks.Task ConnectToBridgeWay()
        {
            CommProcessor processor = WorkspaceManager.Instance.Processor;

            // An empty port list skips the loop and just rearms the timer.
            string[] ports = processor.GetPortList();

            foreach (string port in ports)
            {
                bool failedToOpenPort = false;

                try
                {
                    // Try to connect to a BridgeWay on the port of interest.
                    processor.OpenPort(port);
                }
                catch (Exception)
                {
                    failedToOpenPort = true;
                }

                // If we failed to open the port, see if the next port has a BW or move to the next state
                if (failedToOpenPort)
                {
                    // Clean up, as this port may be left in a half-opened state, which prevents access
                    // to any other port because the above OpenPort() call fails each time until Destroy is
                    // called at some point later in application time.
                    // Make sure that the task is cleaned up even if an exception is thrown
                    using (System.Threading.Tasks.Task closePortTask = processor.ClosePort())
                    {
                        // Awaited before trying the next port, so at most one port is open at a
                        // time.
                        await closePortTask;
                    }
                }
                else
                {
                    // Issue an Identify to check whether a BridgeWay answers on this port.
                    OpIdentity getIdentityOp = new OpIdentity();
                    // Return values are ignored here, unlike UpdateStatus, which skips operations
                    // that fail these steps.
                    getIdentityOp.PrepareCommands();
                    getIdentityOp.GenerateTransactions((byte)0);

                    // Override the default timeout since the BW might not respond on the non-Bootloader USB port.
                    getIdentityOp.ReadTimeoutMs = 2000;
                    // Short timeouts keep a full scan quick when a port does not answer.
                    getIdentityOp.WriteTimeoutMs = 500;

                    // Make sure that the task is cleaned up even if an exception is thrown
                    using (System.Threading.Tasks.Task submitGetIdentityTask =
                                       WorkspaceManager.Instance.SubmitOperation(getIdentityOp
                                                                              , null
                                                                              , _cts.Token
                                                                              ))
                    {
                        await submitGetIdentityTask;
                    }

                    // Only Completed counts as found. Any other status except CancelledByBWConfig
                    // closes the port and moves on to the next one.
                    if (getIdentityOp.Status == CommunicationStatus.Completed)
                    {
                        // Found a valid BW. Fire off the connection event.
                        WorkspaceManager.Instance.OnBridgeWayConnected(this, new BridgeWayConnectionEventArgs()
                        {
                            MaxMessageSize = getIdentityOp.MaxMessageSize,
                            ModelType = getIdentityOp.ModelType,
                            SerialNumber = getIdentityOp.SerialNumber
                        });

                        // No further status updates are required from here.
                        return;
                    }
                    else if (getIdentityOp.Status == CommunicationStatus.CancelledByBWConfig)
                    {
                        // Returns without restarting the timer or closing the port, so scanning
                        // stops.
                        return;
                    }
                    else
                    {
                        // We didn't find a valid BW, so close the port.
                        // Make sure that the task is cleaned up even if an exception is thrown
                        using (System.Threading.Tasks.Task closePortTask = processor.ClosePort())
                        {
                            await closePortTask;
                        }
                    }
                }
            }

            // We didn't connect to a valid BridgeWay, so kick off the timer
            // again until the user transfers workspaces at some point later in time, unless stopped.
            if (!_cts.IsCancellationRequested)
                _updateTimer.Start();
        }

        /// <summary>
        /// Because this is a construct that depends upon a child class' implementation,
        /// we must call this method in the child class' constructor after the contents
        /// of this class' constructor have finished running. That is simply NOT possible,
        /// so this method is called on-demand to activate status updates.
        /// </summary>
        public override void AddStatusOperations()
        {
        }

        #endregion
    }
}
