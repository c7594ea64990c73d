/*
 * Runs operations one at a time against a single port through a dataflow ActionBlock. Schedule
 * gives each operation the processor's cancellation token and disconnect callback, posts it, and
 * returns a task. That task completes with true after the operation has run, or with false at once
 * if the block refuses the post. An exception thrown by an operation marks it BWConfigFaulted
 * instead of faulting the queue. Shutdown takes two calls: PrepareForShutdown stops new posts and
 * cancels the shared token, then ShutdownAsync waits for queued work to finish and closes the
 * port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using SelraNia.Models;
using SelraNia.USB.Operations;

namespace SelraNia.USB
{
    public class CommProcessor
    {
        public delegate void BridgeWayConnectionEventHandler(object sender, BridgeWayConnectionEventArgs e);

        public event BridgeWayConnectionEventHandler Disconnected;

        private readonly PortBase _port;
        private CancellationTokenSource _cts = new CancellationTokenSource();
        private readonly ActionBlock<Tuple<OperationBase, Action, IProgress<float>>> _processor;

        public CommProcessor(PortBase port)
        {
            _port = port;
            // With default options the block processes one item at a time, so operations never
            // overlap on the port.
            _processor = new ActionBlock<Tuple<OperationBase, Action, IProgress<float>>>(async tuple =>
            {
                var operation = tuple.Item1;
                var completedAction = tuple.Item2;
                var progress = tuple.Item3;

                using (Task theTask = Task.Run(() =>
                {
                    try
                    {
                        operation.Perform(port, progress);
                    }
                    catch (Exception)
                    {
                        operation.Status = Transaction.CommunicationStatus.BWConfigFaulted;
                    }
                    // Runs after success or failure alike, so the task from Schedule always
                    // completes once the operation is dequeued.
                    completedAction();
                }))
                {
                    await theTask;
                }
            });
        }

        public void PrepareForShutdown()
        {
            _processor.Complete();
            // Completing first means nothing new can be posted once running operations see the
            // cancelled token. Items already queued still run, with the token already cancelled.
            _cts.Cancel();
        }

        /// <summary>
        /// The port is closed only after the queue has drained; the returned task completes then.
        /// </summary>
        public async Task ShutdownAsync()
        {
            // Attempt to gracefully shutdown.
            using (Task theTask = _processor.Completion)     // Wait for stop
            {
                await theTask;
            }
            // Attempt to close the port.
            using (Task theTask = ClosePort())
            {
                await theTask;
            }
        }

        public Task Schedule(OperationBase operation,
                             IProgress<float> progress = null,
                             params CancellationToken[] parentTokens)
        {
            // params yields an empty array when no tokens are given, so this check fails only when
            // null is passed explicitly.
            if(parentTokens != null)
            {
                var listTokens = new List<CancellationToken>(parentTokens);
                listTokens.Add(_cts.Token);
                operation.ParentCancellationToken(listTokens.ToArray());
            }
            else
            {
                var listTokens = new List<CancellationToken>();
                listTokens.Add(_cts.Token);
                operation.ParentCancellationToken(listTokens.ToArray());
            }
            operation.DisconnectHandler = OnDisconnected;

            var tcs = new TaskCompletionSource<bool>();
            Action setComplete = () =>
            {
                tcs.SetResult(true);
            };

            // Post fails after PrepareForShutdown; the operation is then marked Disconnected and
            // never runs.
            if (!_processor.Post(new Tuple<OperationBase, Action, IProgress<float>>(operation, setComplete, progress)))
            {
                operation.Status = Transaction.CommunicationStatus.Disconnected;
                tcs.SetResult(false);
            }
            return tcs.Task;
        }

        public string[] GetPortList()
        {
            return _port.GetPortList();
        }

        public void OpenPort(string portName)
        {
            _port.Open(portName);
        }

        public Task ClosePort()
        {
            return Task.Run(() =>
            {
                try
                {
                    _port.Close();
                }
                catch (Exception)
                {
                    // Ignore since we are closing.
                }
            });

        }

        /// <summary>
        /// Operations call this through DisconnectHandler, and subscribers run on that calling
        /// thread.
        /// </summary>
        public void OnDisconnected(BridgeWayConnectionEventArgs e)
        {
            if (Disconnected != null)
            {
                Disconnected(this, e);
            }
        }
    }
}
