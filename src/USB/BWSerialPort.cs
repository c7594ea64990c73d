namespace SelraNia.USB
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using SysSerial = System.IO.Ports;
    using System.Reflection;
    using System.Threading;
    using SelraNia.Models;

    /// <summary>
    /// Real serial-port transport: fixed 115200 8N1 with no handshake, and reads a byte at a time
    /// with a short timeout so cancellation and the overall timeout are checked between reads.
    /// </summary>
    public class BWSerialPort : PortBase
    {
        private SysSerial.SerialPort _serialPort;
        private const int DefaultReadTimeout = 500;
        private byte[] _ping = new byte[1];

        public BWSerialPort(System.Action<string, string, byte[]> logger = null)
        {
            _logger = logger;
        }

        /// <summary>
        /// Gets the PortList
        /// </summary>
        /// <returns></returns>
        public override string[] GetPortList()
        {
            List<string> comPorts = new List<string>();

            string[] portNames = SysSerial.SerialPort.GetPortNames();
            foreach(string port in portNames)
            {
                string upperPort = port.ToUpper();

                // Keeps only a leading COMn from each name, so any suffix after the digits is
                // dropped.
                Match comPortMatch = Regex.Match(upperPort, @"^(?<ComPort>COM\d+)");
                if (comPortMatch.Success)
                {
                    comPorts.Add(comPortMatch.Groups["ComPort"].Value);
                }
            }

            if (comPorts.Count > 0)
            {
                if (_logger != null)
                {
                    _logger(string.Join(",", comPorts), "Port list", null);
                }
            }
            else
            {
                if (_logger != null)
                {
                    _logger("----", "Port list", null);
                }
            }

            return (comPorts.ToArray());
        }

        /// <summary>
        /// Opens the serial port
        /// </summary>
        /// <param name="portName"></param>
        public override void Open(string portName)
        {
            _serialPort = new System.IO.Ports.SerialPort()
                                {
                                        BaudRate = 115200,
                                        DataBits = 8,
                                        Parity = SysSerial.Parity.None,
                                        StopBits = SysSerial.StopBits.One,
                                        Handshake = SysSerial.Handshake.None,
                                        ReadTimeout = DefaultReadTimeout,
                                        Encoding = System.Text.Encoding.GetEncoding(1252)
                                };

            PortName = portName;
            _serialPort.PortName = portName;

            if (_logger != null)
            {
                _logger(PortName, "Open", null);
            }

            // PortName is set before Open, so it still holds the requested name even if Open
            // throws.
            _serialPort.Open();
        }

        public override void Close()
        {
            if (_serialPort != null)
            {
                if (_logger != null)
                {
                    _logger(PortName, "Close", null);
                }

                System.IO.Stream serialStream = null;
                // Reaches SerialPort's private stream so it can be shut down by hand before
                // Dispose; if the field is not found this step is skipped and only Dispose runs.
                FieldInfo streamField = typeof(System.IO.Ports.SerialPort).GetField("internalSerialStream", BindingFlags.Instance | BindingFlags.NonPublic);
                if (streamField != null)
                {
                    serialStream = (System.IO.Stream)streamField.GetValue(_serialPort);
                    try
                    {
                        // This bypasses the serial port issues in .net 4.0 and related to the 
                        // truncated stack trace causing problems.
                        if (serialStream != null)
                        {
                            SafeDisconnect(_serialPort, serialStream);
                        }
                    }
                    catch (Exception) { }
                }
                
                try
                {
                    _serialPort.Dispose();
                }
                catch (Exception)
                {
                    // We tried but it is ok, we will let GC release it
                }

                _serialPort = null;
            }
        }

        /// <summary>
        /// Discards the buffers
        /// </summary>
        public override void ClearTransmitReceiveBuffers()
        {
            _serialPort.DiscardOutBuffer();
            _serialPort.DiscardInBuffer();
        }

        /// <summary>
        /// Transmits encoded request to the serial port
        /// </summary>
        /// <param name="encodedRequest"></param>
        /// <param name="timeoutMs"></param>
        /// <param name="ct"></param>
        public override void TransmitRequest(System.IO.MemoryStream encodedRequest, int timeoutMs, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();

            // Write to the port
            byte[] data = encodedRequest.ToArray();
            if (_logger != null)
            {
                _logger(_serialPort.PortName, "Req", data);
            }

            _serialPort.WriteTimeout = timeoutMs;
            _serialPort.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Receives response data from serial port
        /// </summary>
        /// <param name="startOfResponse"></param>
        /// <param name="endOfResponse"></param>
        /// <param name="encodedResponse"></param>
        /// <param name="timeoutMs"></param>
        /// <param name="ct"></param>
        public override void ReceiveResponse(byte startOfResponse, byte endOfResponse, System.IO.MemoryStream encodedResponse, int timeoutMs, CancellationToken ct)
        {
            bool responseStart = false;
            int length = 0;

            // Three times max message size should be enough to ensure we will eventually get a
            // response packet as large as the maximum message size supported by BW.
            int maxSize = (Convert.ToInt32(WorkspaceManager.Instance.MaxMessageSize)) * 3;

            int read;
            int remainingTimeout = timeoutMs;

            // The overall timeout is spent in DefaultReadTimeout steps of 500 ms, so a 2000 ms
            // budget allows four silent reads.
            while (remainingTimeout > 0)
            {
                ct.ThrowIfCancellationRequested();

                // Read from the serial port
                try
                {
                    read = _serialPort.ReadByte();
                }
                catch (TimeoutException)
                {
                    // Adjust the remaining timeout
                    remainingTimeout -= DefaultReadTimeout;

                    if (remainingTimeout > 0)
                    {
                        // Ping BW to ensure connection is replying.
                        // Use try/catch because closing the port sometimes ...
                        try
                        {
                            // A one-byte write while waiting; an IOException other than the
                            // port-closing code is rethrown, so a lost port surfaces here instead
                            // of after the whole timeout.
                            _serialPort.Write(_ping, 0, _ping.Length);
                        }
                        catch (TimeoutException)
                        {
                            // Ping writes should timeout, they are not acknowledged error responses.
                        }
                        catch (System.IO.IOException wex)
                        {
                            // ... the catch here but that is ok, 
                            // the port is closing so we don't want to re-throw the exception.
                            if (wex.HResult != -2147024775 /*0x80070079*/)
                            {
                                // It is another exception, e.g. access denied
                                throw;
                            }
                        }
                    }

                    continue;
                }

                // Check for largest response allowed
                if (++length >= maxSize)
                {
                    EventLog.Instance.Log("{0}.ReceiveResponse: Response is larger than the maximum allowed: Size={1}", this.GetType().Name, length);
                    return;
                }

                // Process read data, and filter out protocol control codes
                if (responseStart == true)
                {
                    // The start and end bytes are framing only and never reach encodedResponse.
                    if (read != endOfResponse)
                    {
                        encodedResponse.WriteByte(Convert.ToByte(read));
                    }
                    else
                    {
                        if (_logger != null)
                        {
                            _logger(_serialPort.PortName, "Rsp", encodedResponse.ToArray());
                        }

                        return;
                    }
                }
                else if (read == startOfResponse)
                {
                    responseStart = true;
                }
                    
            }

            // Reached only when the time budget runs out before an end byte arrives.
            throw new TimeoutException();
        }

        public override void RegisterLogger(Action<string, string, byte[]> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Suppresses finalizers first, so a later finalizer does not touch the half-closed stream;
        /// the event loop is then stopped before the stream and port are closed.
        /// </summary>
        private static void SafeDisconnect(System.IO.Ports.SerialPort port, System.IO.Stream internalSerialStream)
        {
            GC.SuppressFinalize(port);
            GC.SuppressFinalize(internalSerialStream);

            ShutdownEventLoopHandler(internalSerialStream);

            try
            {
                internalSerialStream.Close();
            }
            catch (Exception) { }

            try
            {
                port.Close();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Uses reflection to gain access to SerialPort's private members and methods.
        /// We do this because there is a bug in SerialPort where if the device 
        /// is physically unplugged, pins the bus and causes a Disconnect request to hang.
        /// This happens 50% of the tine with Unplug request scenario.
        /// BTW: SerialPort.Dispose hangs as well, that's why we call this method here.
        /// </summary>
        /// <param name="internalSerialStream"></param>
        static void ShutdownEventLoopHandler(System.IO.Stream internalSerialStream)
        {
            try
            {
                FieldInfo eventRunnerField = internalSerialStream.GetType().GetField("eventRunner", BindingFlags.NonPublic | BindingFlags.Instance);
                if (eventRunnerField != null)
                {
                    object eventRunner = eventRunnerField.GetValue(internalSerialStream);
                    var type = eventRunner.GetType();

                    // We are not using the method "EndEventLoop()" because it closes the port,
                    // which reduces the time of serial port closing from 2 sec to 2 ms, not enough for 
                    // SerialStream.WinIOError to set the IsOpen field to false. This causes SerialPort
                    // to hang later when the app is closed because SerialPort.IsOpen=True, and _stream=null

                    FieldInfo endEventLoopField = type.GetField("endEventLoop", BindingFlags.NonPublic | BindingFlags.Instance);
                    FieldInfo eventLoopEndedSignalField = type.GetField("eventLoopEndedSignal", BindingFlags.NonPublic | BindingFlags.Instance);
                    FieldInfo waitCommEventWaitHandleField = type.GetField("waitCommEventWaitHandle", BindingFlags.NonPublic | BindingFlags.Instance);

                    if (endEventLoopField != null && eventLoopEndedSignalField != null && waitCommEventWaitHandleField != null)
                    {
                        WaitHandle eventLoopEndedSignal = (WaitHandle)eventLoopEndedSignalField.GetValue(eventRunner);
                        ManualResetEvent waitCommEventWaitHandle = (ManualResetEvent)waitCommEventWaitHandleField.GetValue(eventRunner);

                        //Lets tell the event loop to end. This however doesn't mean its going to actually end.
                        endEventLoopField.SetValue(eventRunner, true);

                        // Up to five rounds of a 2-second wait, about 10 seconds at most, and
                        // every round signals the wait handle again.
                        int retry = 5;
                        do
                        {
                            // We need to unblock the event loop from the WaitEvent call because it could be blocked by here wating.
                            waitCommEventWaitHandle.Set();

                            //We wait up to 2 seconds for the event loop to end
                            if (eventLoopEndedSignal.WaitOne(2000))
                            {
                                //success, the event loop is ended and reset
                                break;
                            }
                        } while (--retry > 0);
                    }
                }
            }
            catch (Exception) { }
        }
    }
}
