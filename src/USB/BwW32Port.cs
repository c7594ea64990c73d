/*
 * Drives a Windows serial port through kernel32 calls, using SerialPort only to list port names.
 * Open must run first: it opens the device exclusively, sets 115200 8N1 and gives each read and
 * write a 500 ms limit, and the transfer and purge calls all use the handle it stores.
 * TransmitRequest writes an already framed request in one call. ReceiveResponse then reads one
 * byte at a time, dropping bytes until the start delimiter and collecting them until the end
 * delimiter, and pings after each empty read so a removed device surfaces as an IOException. Close
 * purges and releases the handle; calling it again does nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using SelraNia.Models;
using Microsoft.Win32.SafeHandles;

namespace SelraNia.USB
{
    /// <summary>
    /// Overrides every virtual member of PortBase. Callers pass in streams that are already framed
    /// and escaped, and get back the still-escaped bytes found between the delimiters.
    /// </summary>
    public class BwW32Port : PortBase
    {
        [DllImport("kernel32.dll", EntryPoint = "CreateFile", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle CreateFile(string lpFileName,
                                                        UInt32 dwDesiredAccess,
                                                        UInt32 dwShareMode,
                                                        IntPtr lpSecurityAttributes,
                                                        UInt32 dwCreationDisposition,
                                                        UInt32 dwFlagsAndAttributes,
                                                        IntPtr hTemplateFile);
        [DllImport("kernel32.dll", EntryPoint = "PurgeComm", SetLastError = true)]
        private static extern Boolean PurgeComm(SafeFileHandle hFile, UInt32 dwFlags);
        [DllImport("kernel32.dll", EntryPoint = "WriteFile", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern Boolean WriteFile(SafeFileHandle hFile, Byte[] lpBuffer, UInt32 nNumberOfBytesToWrite, out UInt32 lpNumberOfBytesWritten, IntPtr lpOverlapped);
        [DllImport("kernel32.dll", EntryPoint = "SetCommState", SetLastError = true)]
        private static extern Boolean SetCommState(SafeFileHandle hFile, [In] ref DCB lpDCB);
        [DllImport("kernel32.dll", EntryPoint = "SetCommTimeouts", SetLastError = true)]
        private static extern bool SetCommTimeouts(SafeFileHandle hFile, [In] ref COMMTIMEOUTS lpCommTimeouts);
        [DllImport("kernel32.dll", EntryPoint = "ReadFile", SetLastError = true)]
        private static extern bool ReadFile(SafeFileHandle hFile, [Out] Byte[] lpBuffer, UInt32 nNumberOfBytesToRead, out UInt32 lpNumberOfBytesRead, IntPtr lpOverlapped);
        [DllImport("kernel32.dll", EntryPoint = "CancelIoEx", SetLastError = true)]
        private static extern bool CancelIoEx(SafeFileHandle hFile, IntPtr lpOverlapped);
        [DllImport("kernel32.dll", EntryPoint = "GetCurrentThreadId")]
        private static extern UInt32 GetCurrentThreadId();

        public const Int16 FILE_ATTRIBUTE_NORMAL = 0x00000080;
        public const Int16 INVALID_HANDLE_VALUE = -1;
        public const UInt32 GENERIC_READ = 0x80000000;
        public const UInt32 GENERIC_WRITE = 0x40000000;
        public const UInt32 CREATE_NEW = 1;
        public const UInt32 CREATE_ALWAYS = 2;
        public const UInt32 OPEN_EXISTING = 3;

        /// <summary>
        /// Close and ClearTransmitReceiveBuffers combine all four flags, which aborts pending reads
        /// and writes and discards both driver buffers.
        /// </summary>
        public const UInt32 PURGE_RXABORT = 0x0002;
        public const UInt32 PURGE_RXCLEAR = 0x0008;
        public const UInt32 PURGE_TXABORT = 0x0001;
        public const UInt32 PURGE_TXCLEAR = 0x0004;

        /// <summary>
        /// Set by Open and set to null by Close. Every read, write and purge goes through it, so
        /// those calls need a successful Open first.
        /// </summary>
        private SafeFileHandle _portHandle;

        /// <summary>
        /// Serves as the driver's fixed read and write timeout and as the amount ReceiveResponse
        /// subtracts from its budget for each empty read, so the two uses stay matched.
        /// </summary>
        private const int DefaultReadTimeout = 500;
        /// <summary>
        /// One-byte buffer written as a liveness probe while ReceiveResponse waits; nothing changes
        /// its content.
        /// </summary>
        private byte[] _ping = new byte[1];

        /// <summary>
        /// The logger receives a port name or text, a label such as "Req" or "Rsp", and optional
        /// bytes; a null logger disables logging.
        /// </summary>
        public BwW32Port(Action<string, string, byte[]> logger = null)
        {
            _logger = logger;
        }

        /// <summary>
        /// Keeps only names that begin with COM and digits, cut to that prefix, so "COM12x" becomes
        /// "COM12" and a name without the prefix is dropped. The joined list, or "----" when it is
        /// empty, is logged.
        /// </summary>
        public override string[] GetPortList()
        {
            var comPorts = new List<string>();
            string[] ports = SerialPort.GetPortNames();
            foreach(var port in ports)
            {
                var upper = port.ToUpper();
                var match = Regex.Match(port, @"^(?<ComPort>COM\d+)");
                if (match.Success)
                {
                    comPorts.Add(match.Groups["ComPort"].Value);
                }
            }

            if (comPorts.Count > 0)
            {
                _logger?.Invoke(string.Join(",", comPorts), "Port list", null);
            }
            else
            {
                _logger?.Invoke("----", "Port list", null);
            }
            return comPorts.ToArray();
        }

        public override void Open(string portName)
        {
            _logger?.Invoke(PortName, "Open", null);
            PortName = portName;
            // The \\.\ device-namespace prefix lets ports numbered above 9, such as COM10, be
            // opened by name.
            var deviceName = @"\\.\" + portName;
            // Share mode 0 opens the port exclusively, and with no overlapped flag ReadFile and
            // WriteFile block up to the timeouts set below.
            _portHandle = CreateFile(deviceName, GENERIC_READ | GENERIC_WRITE, 0, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
            if (_portHandle.IsInvalid)
            {
                // On failure this throws the exception for the last Win32 error and leaves an
                // invalid handle stored, which Close skips before setting the field to null.
                Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
            }

            // 115200 8N1. Fields not set here stay zero (no flow control); the byte size and
            // distinct Xon/Xoff characters are set because SetCommState rejects a DCB without them.
            DCB dcb = new DCB();
            // SetCommState requires the length field, so it is filled from the marshalled size of
            // the structure.
            dcb.DCBLength = Convert.ToUInt32(Marshal.SizeOf(typeof(DCB)));
            dcb.Binary = true;
            dcb.BaudRate = 115200;
            dcb.ByteSize = 8;
            dcb.XonChar = 0x11;
            dcb.XoffChar = 0x13;
            dcb.Parity = DcbParity.None;
            dcb.StopBits = DcbStopBits.One;
            dcb.AbortOnError = false;

            if (!SetCommState(_portHandle, ref dcb))
            {
                Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
            }

            // With interval and multiplier at zero, a read returns after DefaultReadTimeout ms
            // when no byte arrives, whatever size was requested; writes get the same fixed limit.
            COMMTIMEOUTS timeouts = new COMMTIMEOUTS();
            timeouts.ReadIntervalTimeout = 0;
            timeouts.ReadTotalTimeoutMultiplier = 0;
            timeouts.ReadTotalTimeoutConstant = DefaultReadTimeout;
            timeouts.WriteTotalTimeoutMultiplier = 0;
            timeouts.WriteTotalTimeoutConstant = DefaultReadTimeout;

            if (!SetCommTimeouts(_portHandle, ref timeouts))
            {
                Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
            }
        }

        /// <summary>
        /// Purge and close failures are swallowed so the field is always cleared, which lets a
        /// later call see null and do nothing.
        /// </summary>
        public override void Close()
        {
            if (_portHandle != null)
            {
                _logger?.Invoke(PortName, "Close", null);

                if (!_portHandle.IsInvalid)
                {
                    try
                    {
                        PurgeComm(_portHandle,
                            PURGE_TXABORT | PURGE_RXABORT | PURGE_TXCLEAR | PURGE_RXCLEAR
                        );
                    }
                    catch(Exception) { }
                    try { _portHandle.Close(); }
                    catch(Exception) { }
                }
                _portHandle = null;
            }
        }

        /// <summary>
        /// No null check here, so this must follow a successful Open.
        /// </summary>
        public override void ClearTransmitReceiveBuffers()
        {
            PurgeComm(_portHandle,
                PURGE_TXABORT | PURGE_RXABORT | PURGE_TXCLEAR | PURGE_RXCLEAR
            );
        }

        /// <summary>
        /// Sends the whole stream in one blocking WriteFile bounded by the driver limit from Open.
        /// A failed or short write is reported as a TimeoutException.
        /// </summary>
        public override void TransmitRequest(MemoryStream encodedRequest, int timeoutMs, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            // MemoryStream.ToArray copies the whole content regardless of Position.
            var arrayToTransmit = encodedRequest.ToArray();
            _logger?.Invoke(PortName, "Req", arrayToTransmit);

            UInt32 bytesWritten;
            var numberOfBytesToWrite = Convert.ToUInt32(arrayToTransmit.Length);
            if (!WriteFile(_portHandle, arrayToTransmit, numberOfBytesToWrite, out bytesWritten, IntPtr.Zero) ||
                bytesWritten != numberOfBytesToWrite)
            {
                throw new TimeoutException();
            }
        }

        /// <summary>
        /// Only empty reads spend the budget; bytes that arrive do not. For example, with timeoutMs
        /// 1200, empty reads leave 700, then 200, then -300, so the third ends the loop with a
        /// TimeoutException. The delimiters are not stored, and escaped bytes are written unchanged
        /// for a later Decode.
        /// </summary>
        public override void ReceiveResponse(byte startOfResponse, byte endOfResponse, MemoryStream encodedResponse, int timeoutMs, CancellationToken ct)
        {
            var inPacket = false;
            var receiveCounter = 0;
            // Counts every byte read, including dropped bytes and the start delimiter, against
            // three times the configured maximum message size.
            var receiveMax = Convert.ToInt32(WorkspaceManager.Instance.MaxMessageSize) * 3;
            var readByte = new byte[1];
            var remainingTimeoutMs = timeoutMs;

            while (remainingTimeoutMs > 0)
            {
                ct.ThrowIfCancellationRequested();

                try
                {
                    UInt32 bytesRead;
                    // A failed call and a read that timed out with no byte both become a
                    // TimeoutException, so they take the same path below.
                    if (!ReadFile(_portHandle, readByte, 1, out bytesRead, IntPtr.Zero) ||
                        bytesRead != 1)
                    {
                        throw new TimeoutException();
                    }
                }
                catch (TimeoutException)
                {
                    remainingTimeoutMs -= DefaultReadTimeout;     // This default would have been the blocking time.
                    // The ping is sent only when more waiting will follow. A failure with one of
                    // the listed error codes ends the receive with an IOException; any other write
                    // error is ignored and waiting goes on.
                    if (remainingTimeoutMs > 0)
                    {
                        UInt32 bytesWritten;
                        var numberOfBytesToWrite = Convert.ToUInt32(_ping.Length);
                        if (!WriteFile(_portHandle, _ping, numberOfBytesToWrite, out bytesWritten, IntPtr.Zero) ||
                            bytesWritten != numberOfBytesToWrite)
                        {
                            var errorCode = Marshal.GetLastWin32Error();
                            switch (errorCode)
                            {
                                case 0x02:          // File not found.
                                case 0x10:
                                case 0x048F:        // Device is not connected.
                                    throw new IOException();
                            }
                        }
                    }
                    continue;
                }

                // Reaching the cap logs the size and returns normally, leaving the partial bytes
                // in encodedResponse and writing no Rsp log entry.
                if (++receiveCounter >= receiveMax)
                {
                    EventLog.Instance.Log("{0}.ReceiveResponse: Response is larger than the maximum allowed: Size={1}",
                        GetType().Name,
                        receiveCounter
                    );
                    return;
                }
                // Inside a packet, another start byte is stored as data; only the end byte closes
                // the packet.
                if (inPacket)
                {
                    if (readByte[0] != endOfResponse)
                    {
                        encodedResponse.WriteByte(readByte[0]);
                    }
                    else
                    {
                        _logger?.Invoke(PortName, "Rsp", encodedResponse.ToArray());
                        return;
                    }
                }
                else if (readByte[0] == startOfResponse)
                {
                    inPacket = true;
                }
            }
            throw new TimeoutException();
        }

        /// <summary>
        /// Replaces the logger given to the constructor; passing null turns logging off.
        /// </summary>
        public override void RegisterLogger(Action<string, string, byte[]> logger)
        {
            _logger = logger;
        }
    }
}
