/*
 * Stands in for a serial port so transaction code can run without hardware. The constructor
 * creates ports COM1 to COMn, each with an open or closed state and an attached or detached
 * device. TransmitRequest sends nothing: it only checks that state and, for a detached device,
 * waits out the timeout. Replies come from a queue filled beforehand by StoreResponse or
 * EncodeThenStoreResponse, and ReceiveResponse drains one entry per call after that entry's delay.
 */
namespace SelraNia.USB
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using SelraNia.Models;

    public class TransactionPortSimulator : PortBase
    {
        private string _currentPort;
        /// <summary>
        /// Each entry pairs an encoded reply with the delay in milliseconds that ReceiveResponse
        /// waits before returning it; the concurrent queue lets replies be added from another
        /// thread while a receive is polling.
        /// </summary>
        private ConcurrentQueue<Tuple<MemoryStream, int>> _responses = new ConcurrentQueue<Tuple<MemoryStream, int>>();
        private Dictionary<string, SimulatedPort> _simulatedPorts = new Dictionary<string, SimulatedPort>();
        private const string PortNameFormat = "COM{0}";
        /// <summary>
        /// When false, ClearTransmitReceiveBuffers keeps queued replies, so responses stored before
        /// a caller clears the buffers still get delivered.
        /// </summary>
        private bool _clearBuffers = true;

        public TransactionPortSimulator(int simulatedPortCount, Action<string, string, byte[]> logger = null, bool clearBuffers = true)
        {
            // A simulatedPortCount of 3 gives the keys COM1, COM2 and COM3; zero or less creates
            // no ports.
            for (int port = 1; port <= simulatedPortCount; port++)
            {
                _simulatedPorts[string.Format(PortNameFormat, port)] = new SimulatedPort
                {
                    State = SimulatedPort.PortState.Closed,
                    BwState = SimulatedPort.BridgeWayState.Detached
                };
            }

            _logger = logger;
            _clearBuffers = clearBuffers;
        }

        /// <summary>
        /// Gets the PortList
        /// </summary>
        /// <returns></returns>
        public override string[] GetPortList()
        {
            return _simulatedPorts.Keys.ToArray();
        }

        public override void Open(string portName)
        {
            // The name is upper-cased here, but AttachBridgeWay and DetachBridgeWay look keys up
            // as given, so they need the exact COMn form.
            _currentPort = portName.ToUpper();

            PortName = _currentPort;

            Open();
        }

        private void Open()
        {
            if (_logger != null)
            {
                _logger(PortName, "SimOpen", null);
            }

            if (_simulatedPorts.ContainsKey(_currentPort) == false)
            {
                throw new ArgumentException();
            }

            if (_simulatedPorts[_currentPort].State == SimulatedPort.PortState.Open)
            {
                throw new UnauthorizedAccessException();
            }

            _simulatedPorts[_currentPort].State = SimulatedPort.PortState.Open;
        }

        /// <summary>
        /// Open must have run first, because _currentPort is null until then and the dictionary
        /// lookup throws on a null key.
        /// </summary>
        public override void Close()
        {
            if (_logger != null)
            {
                _logger(PortName, "SimClose", null);
            }

            if (_simulatedPorts.ContainsKey(_currentPort) == false)
            {
                throw new ArgumentException();
            }

            _simulatedPorts[_currentPort].State = SimulatedPort.PortState.Closed;
        }

        public override void ClearTransmitReceiveBuffers()
        {
            if (_clearBuffers)
            {
                _responses = new ConcurrentQueue<Tuple<MemoryStream, int>>();
            }
        }

        public override void TransmitRequest(MemoryStream encodedRequest, int timeoutMs, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();

            if (_simulatedPorts.ContainsKey(_currentPort) == false)
            {
                throw new InvalidOperationException();
            }

            if (_logger != null)
            {
                _logger(PortName, "SimReq", encodedRequest.ToArray());
            }

            var port = _simulatedPorts[_currentPort];

            // Past these checks an attached device returns at once; the request is only logged,
            // and any reply must already be queued.
            if (port.State == SimulatedPort.PortState.Closed)
            {
                throw new InvalidOperationException();
            }

            // A detached device behaves like a silent one: the full timeout elapses, then a
            // TimeoutException is thrown, unless the token is cancelled first.
            if (port.BwState == SimulatedPort.BridgeWayState.Detached)
            {
                ct.WaitHandle.WaitOne(timeoutMs);
                ct.ThrowIfCancellationRequested();

                // This process appears to take 2 seconds by default, but Unplugged BW usually times out and
                // we need a disconnect notification
                throw new TimeoutException();
            }
        }

        public override void ReceiveResponse(byte startOfResponse, byte endOfResponse, MemoryStream encodedResponse, int timeoutMs, CancellationToken ct)
        {
            Tuple<MemoryStream, int> response = null;

            // Two countdowns run in 100 ms steps: simulatedTimeout bounds the whole call, and
            // simulatedResponseTimeout bounds the delay of the dequeued reply, holding timeoutMs
            // until a reply is found.
            int simulatedTimeout = timeoutMs;
            int simulatedResponseTimeout = timeoutMs;

            while (simulatedTimeout > 0)
            {
                ct.ThrowIfCancellationRequested();

                if (response == null)
                {
                    // A reply queued while this loop waits is picked up on a later pass, and its
                    // delay starts then; its bytes go into encodedResponse at once.
                    if (_responses.TryDequeue(out response))
                    {
                        // Good match at adding delays artificially when simulating responses
                        byte[] responseBytes  = response.Item1.ToArray();
                        encodedResponse.Write(responseBytes, 0, responseBytes.Length);
                        simulatedResponseTimeout = response.Item2;
                    }
                }

                // With timeoutMs 1000 and a delay of 250, the passes leave 150, 50 and -50 ms, so
                // it returns after three sleeps, about 300 ms. A delay of 0 returns on the first
                // pass without sleeping.
                if (simulatedResponseTimeout <= 0)
                {
                    if (_logger != null)
                    {
                        _logger(PortName, "SimRsp", encodedResponse.ToArray());
                    }
                    return;
                }

                Thread.Sleep(100);
                simulatedTimeout -= 100;
                simulatedResponseTimeout -= 100;
            }

            // Reached when the call timeout runs out first, including when a dequeued reply's
            // delay exceeds it; that reply has then already been removed and written to
            // encodedResponse. A timeoutMs of zero or less throws without dequeuing.
            if (simulatedTimeout <= 0)
            {
                throw new TimeoutException();
            }
        }

        public override void RegisterLogger(Action<string, string, byte[]> logger)
        {
            _logger = logger;
        }

        public void AttachBridgeWay(string comPort)
        {
            if (_simulatedPorts.ContainsKey(comPort) == false)
            {
                throw new ArgumentException();
            }

            _simulatedPorts[comPort].BwState = SimulatedPort.BridgeWayState.Attached;
        }

        public void DetachBridgeWay(string comPort)
        {
            if (_simulatedPorts.ContainsKey(comPort) == false)
            {
                throw new ArgumentException();
            }

            _simulatedPorts[comPort].BwState = SimulatedPort.BridgeWayState.Detached;
        }

        /// <summary>
        /// The stream itself is queued, not a copy; its contents are read only when ReceiveResponse
        /// dequeues it.
        /// </summary>
        public void StoreResponse(MemoryStream response, int responseDelayMs = 0)
        {
            _responses.Enqueue(new Tuple<MemoryStream, int>(response, responseDelayMs));
        }

        public void EncodeThenStoreResponse(MemoryStream response, int responseDelayMs = 0)
        {
            MemoryStream encodedPacket = new MemoryStream();
            // Rewinds the source so Encode reads it from the first byte, then queues the encoded
            // result.
            response.Position = 0;
            Encode(response, encodedPacket);

            StoreResponse(encodedPacket, responseDelayMs);
        }

        public void UnconditionallyClearTransmitReceiveBuffers()
        {
            // Ignores the clearBuffers flag and drops pending replies every time.
            _responses = new ConcurrentQueue<Tuple<MemoryStream, int>>();
        }
    }

    public class SimulatedPort
    {
        public SimulatedPort()
        {
        }

        public enum PortState
        {
            Closed,
            Open,
        }

        public PortState State { get; set; }

        public enum BridgeWayState
        {
            Detached,           // No communication
            Attached,
        }

        public BridgeWayState BwState { get; set; }
    }
}
