namespace SelraNia.USB
{
    using System;
    using System.IO;
    using SelraNia.USB.Cmds;

    /// <summary>
    /// One request/response exchange: builds the numbered, checksummed request for a command and
    /// turns each reported status into either a retry or a final result.
    /// </summary>
    public class Transaction
    {
        public enum CommunicationStatus
        {
            Completed = 0,      // Transaction successfully closed
            Corrupted,          // Response have an invalid header or an invalid checksum
            Resending,          // Response is an error packet with error code 1, resend request
            BridgeWayFault,     // BW faulted and cannot be recovered
            BWConfigFaulted,    // BW configurator faulted and cannot be recovered
            TimedOut,           // BW configurator did not receive a response before the timeout expired
            Disconnected,       // Lost connection with BW unit
            CancelledByBridgeWay,   // BW sent an error packet with error code 2, Transaction 
                                    // cannot start another BW configurator is running.
            CancelledByBWConfig,
        }

        private const byte ErrorCodeResend = 1;
        private const byte ErrorCodeCancel = 2;
        private const byte ErrorCodeChangeStateFailed = 4;

        protected static ushort _nextTns = 1;
        protected static object _tnsLock = new object();
        protected static uint _maxPacketSize = Resources.Constants.SmallestMaxPacketSize;

        protected CommunicationStatus _finalStatus;
        protected int _retriesLeft;
        protected int _retriesAllowed = Resources.Constants.RetriesAllowed;
        protected BaseUSBCmd _cmd;
        protected MemoryStream _request;

        /// <summary>
        /// Hands out sequence numbers 1..0xFFFE and wraps back to 1, so 0 and 0xFFFF are never produced; the
        /// lock keeps concurrent transactions from getting the same number.
        /// </summary>
        static private ushort NextTns()
        {
            lock (_tnsLock)
            {
                // TNS = 0x0000 is reserved for when BWC sends an error packet to BW,
                // because it could not parse the packet correctly (invalid header).
                // TNS = 0xFFFF is also reserved because BW may use it in the future.

                if (_nextTns != 0xFFFF)
                {
                    return (_nextTns++);
                }
                else
                {
                    // At 0xFFFF the counter restarts at 1, skipping both reserved numbers.
                    _nextTns = 2;
                    return (1);
                }
            }
        }
        //--------------------------------------------------------------------------
        static public uint MaxPacketSize
        {
            get { return (_maxPacketSize); }
            set 
            {
                // Clamped to 32..0xFFFF: 0x1FFFF becomes 0xFFFF and 10 becomes 32, so the
                // conversion to ushort cannot overflow.
                uint temp = value > Resources.Constants.LargestMaxPacketSize ? Resources.Constants.LargestMaxPacketSize : value;

                _maxPacketSize = Convert.ToUInt16(temp < Resources.Constants.SmallestMaxPacketSize ? Resources.Constants.SmallestMaxPacketSize : temp); 
            }
        }
        //--------------------------------------------------------------------------

        public Transaction(BaseUSBCmd cmd)
        {
            _cmd = cmd;
            // Goes through the setter so the retry budget starts full.
            Retries = Resources.Constants.RetriesAllowed;
        }

        /// <summary>
        /// Returns the encoded packet with header && footer && checksum
        /// </summary>
        public MemoryStream Request
        {
            get { return (_request); }
        }

        /// <summary>
        /// Gets or sets the maximum number of retries this transaction
        /// will consider before a transaction will close with an Error status.
        /// 
        /// But the user could close it for other reasons. 
        /// 
        /// Setting this value also resets the _retriesLeft to the new value of Retries
        /// </summary>
        public int Retries
        {
            get { return (_retriesAllowed); }

            set
            {
                _retriesAllowed = value;
                // Refills the remaining retries, so setting this mid-transaction restarts the
                // retry count.
                _retriesLeft = _retriesAllowed; 
            }
        }

        public int RetriesLeft
        {
            get { return (_retriesLeft); }
        }

        public byte ErrorCode
        {
            get { return (_cmd.ErrorCode); }
            set { _cmd.ErrorCode = value; }
        }

        public BaseUSBCmd Command
        {
            get { return (_cmd); }
            set { _cmd = value; }
        }

        public CommunicationStatus Status
        {
            get { return (_finalStatus); }
            set { _finalStatus = value; }
        }

        /// <summary>
        /// Sets the transmit write timeout in milliseconds. 
        /// This property is used by SerialPort.Write() operation to timeout in case
        /// its output queue is full, and is not emptying fast enough. 
        /// Once expired a write operation throws a TimeOutException
        /// </summary>
        public int WriteTimeoutMs { get; set; }

        /// <summary>
        /// Sets the receive port read timeout in milliseconds. 
        /// This property specifies the time interval SerialPort read operation will block
        /// waiting for the port to receive a stream of bytes. 
        /// This stream includes: A possible error packet, 
        /// Payload, and checksum.  .Once expired a read operation throws a TimeOutException</summary>
        public int ReadTimeoutMs { get; set; }

        //--------------------------------------------------------------------------

        public bool BuildRequest(ushort tns = 0)
        {
            // A tns of 0 asks for a fresh sequence number; any other value is reused as is, for
            // example when a request is sent again.
            MemoryStream payload = Command.RequestPayload;

            // Build the Header
            PacketHeader header = new PacketHeader();
            PacketFooter footer = new PacketFooter();

            // The limit covers header, payload and footer together; an oversized command is
            // refused before any sequence number is used.
            if ((payload.Length + PacketHeader.Length + PacketFooter.Length) > MaxPacketSize)
            {
                EventLog.Instance.Log("Transaction.BuildRequest: Payload too large for this packet size: Max size allowed={0}, Packet size needed={1}", MaxPacketSize, payload.Length + PacketHeader.Length + PacketFooter.Length);
                return (false);
            }

            MemoryStream packet = new MemoryStream();

            header.OptionsCommand = Command.Command;
            header.PayloadLength = Convert.ToUInt16(payload.Length);

            if (tns == 0)
            {
                header.Tns = NextTns();
            }
            else
            {
                header.Tns = tns;
            }

            packet.Write(header.ToArray(), 0, PacketHeader.Length);

            // Build the Payload
            packet.Write(payload.ToArray(), 0, payload.ToArray().Length);

            // Calculate the Checksum
            AppendFletcherCheckBytes(packet);

            _request = packet;
            return true;
        }

        /// <summary>
        /// Returns true when the transaction is finished, false when the caller should send the
        /// request again. Only Resending, Corrupted and a change-state fault use up a retry; when
        /// none are left they end the transaction with that status.
        /// </summary>
        public bool OnStatusChange(CommunicationStatus packetStatus, MemoryStream response)
        {
            bool finalized = false;

            // Recorded first, so a nested call from ProcessResponse can overwrite it with the
            // status that actually ended the transaction.
            _finalStatus = packetStatus;

            switch (packetStatus)
            {
                case CommunicationStatus.Completed:
                    ErrorCode = 0;
                    // Process the Response
                    finalized = ProcessResponse(response);
  
                    break;

                case CommunicationStatus.CancelledByBridgeWay:

                    ErrorCode = ErrorCodeCancel;
                    finalized = true;

                    break;

                case CommunicationStatus.CancelledByBWConfig:

                    ErrorCode = ErrorCodeCancel;
                    finalized = true;

                    break;

                case CommunicationStatus.Disconnected: // Probably unplugged, finalize and close the transaction

                    finalized = true;

                    break;

                case CommunicationStatus.BridgeWayFault:

                    // Only the change-state-failed error is retried; every other fault code ends
                    // the transaction at once.
                    if ((ErrorCode == ErrorCodeChangeStateFailed) && (_retriesLeft > 0))
                    {
                        _retriesLeft--;
                    }
                    else
                    {
                        finalized = true;
                    }

                    break;

                case CommunicationStatus.BWConfigFaulted:

                    ErrorCode = ErrorCodeCancel;
                    finalized = true;

                    break;

                case CommunicationStatus.TimedOut:

                    finalized = true;

                    break;

                case CommunicationStatus.Resending:

                    if (_retriesLeft > 0)
                    {
                        _retriesLeft--;
                    }
                    else
                    {
                        //Cannot retry anymore, close transaction as is
                        finalized = true;
                    }

                    break;

                case CommunicationStatus.Corrupted:

                    if (_retriesLeft > 0)
                    {
                        _retriesLeft--;
                    }
                    else
                    {
                        finalized = true;
                    }

                    break;
            }

            return (finalized);
        }

        /// <summary>
        /// Order matters: checksum and header are checked before the error flag, and the payload is
        /// stored only for a well-formed, non-error reply.
        /// </summary>
        private bool ProcessResponse(MemoryStream response)
        {
            PacketHeader requestHeader;
            PacketHeader responseHeader;

            // Validate the Header and the Footer
            if (ValidateHeaderAndFooter(response, out requestHeader, out responseHeader) == false)
            {
                return (OnStatusChange(CommunicationStatus.Corrupted, response));
            }

            if (responseHeader.IsErrorPacket == true)
            {
                return (ProcessErrorPacket(response));
            }

            // Store it in the payload member
            Command.StoreResponse(response.ToArray(), PacketHeader.Length, responseHeader.PayloadLength);

            // Validate it per command specifications
            if (Command.IsResponseValid() == false)
            {
                return (OnStatusChange(CommunicationStatus.Corrupted, response)); // Command Corrupted
            }
            else
            {
                return true; // Validation success, Transaction completed successfully
            }
        }

        private bool ProcessErrorPacket(MemoryStream response)
        {
            ErrorPacket errorPacket = new ErrorPacket();

            // Extract the ErrorCode from the response payload
            errorPacket.Read(response);

            // An error packet must carry exactly one byte, the error code.
            if (errorPacket.PayloadLength != 1)
            {
                return (OnStatusChange(CommunicationStatus.Corrupted, response)); // Error code length mismatch, packet corrupted
            }

            // Stored before dispatch so the BridgeWayFault case can check for change-state-failed.
            ErrorCode = errorPacket.ErrorCode;

            switch (errorPacket.ErrorCode)
            {
                case ErrorCodeResend:
                    return OnStatusChange(CommunicationStatus.Resending, response);
                case ErrorCodeCancel:
                    return OnStatusChange(CommunicationStatus.CancelledByBridgeWay, response);
                default:
                    return OnStatusChange(CommunicationStatus.BridgeWayFault, response);
            }
        }

        private bool ValidateHeaderAndFooter(MemoryStream response, out PacketHeader outputRequestHeader, out PacketHeader outputResponseHeader)
        {
            outputRequestHeader = null;
            outputResponseHeader = null;

            // Check the checksum first, Fletcher's algorithm
            byte s0;
            byte s1;

            // Footer check bytes are chosen so that the running sums over the whole packet, footer
            // included, come out as zero; any other result means corruption.
            CalculateFletcherChecksum(response, out s0, out s1);

            if ((s0 != 0) || (s1 != 0))
            {
                return (false);
            }

            // Extract the Tns and the Command from Request and Response
            PacketHeader requestHeader = new PacketHeader(_request);
            PacketHeader responseHeader = new PacketHeader(response);

            // The response command must match the request
            // The only time the TNS of the response does not match the TNS of the request
            // is when the response is an error packet. BridgeWay needed the original
            // packet header data but could not get it completely. Then it uses the "special"
            // tns value of 0x0000. Not sure if the command value would be meaningful so that
            // is checked in the header check as well.
            if (((responseHeader.Tns == requestHeader.Tns)
                && (responseHeader.CommandOnly == requestHeader.CommandOnly))
                    ||
                    ((responseHeader.Tns == 0 /* Special TNS  when Error Packet is sent */)
                        && (responseHeader.CommandOnly == 0) && (responseHeader.IsErrorPacket)))

            {
                // Make sure the payload length is consistent with the real packet being received
                if (responseHeader.PayloadLength == (response.Length - (PacketHeader.Length + PacketFooter.Length)))
                {
                    outputRequestHeader = requestHeader;
                    outputResponseHeader = responseHeader;

                    return (true);
                }
            }

            return (false);
        }


        /// <summary>
        /// Fletcher sums modulo 255 over the whole stream, read from position 0; the stream is left
        /// positioned at its end. Example: bytes 01 02 give s0=3, s1=4.
        /// </summary>
        public static void CalculateFletcherChecksum(MemoryStream dataStream, out byte s0, out byte s1)
        {
            uint sum0 = 0;
            uint sum1 = 0;

            long length = dataStream.Length;

            dataStream.Position = 0;

            while (length-- > 0)
            {
                int value = dataStream.ReadByte();

                if (value >= 0)
                {
                    sum0 = (sum0 + (byte)value) % 0xFF;
                    sum1 = (sum1 + sum0) % 0xFF;
                }
                else
                {
                    EventLog.Instance.Log("Transaction.CalculateChecksum: {0}", "Unexpect end of stream.");
                    break;
                }
            }

            s0 = (byte)(sum0 & 0xFF);
            s1 = (byte)(sum1 & 0xFF);
        }

        public static void AppendFletcherCheckBytes(MemoryStream dataStream)
        {
            byte s0;
            byte s1;

            CalculateFletcherChecksum(dataStream, out s0, out s1);

            PacketFooter footer = new PacketFooter();

            // Solves for two bytes that bring both sums to 0 modulo 255. With s0=3 and s1=4:
            // CheckByte0=0xF8, CheckByte1=0x04, since 3+0xF8=0xFB=251 and 251+4=255.
            footer.CheckByte0 = (byte)(0xFF - (s0 + s1) % 0xFF);
            footer.CheckByte1 = (byte)(0xFF - (s0 + footer.CheckByte0) % 0xFF);
            // Written at the stream's current end, which the checksum pass has just reached.
            footer.Append(dataStream);
        }
    }
}
