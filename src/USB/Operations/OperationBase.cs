/*
 * Runs one device operation as an ordered series of request/response transactions over a port. A
 * subclass fills _commands in PrepareCommands. GenerateTransactions turns each command into a
 * numbered Transaction, and Perform sends them in order through ProcessTransaction, stopping at
 * the first one that does not complete. If all complete, Perform calls LoadProperties so the
 * subclass can copy results out of its commands. Commands and transactions are matched by index,
 * so the calls must come in the order PrepareCommands, GenerateTransactions, Perform. A
 * cancellation source owned by the operation, which can be linked to outer tokens, lets callers
 * abort sending or receiving.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using SelraNia.Models;
using SelraNia.USB.Cmds;

namespace SelraNia.USB.Operations
{
    public class OperationBase
    {
        #region Protected Member Variables
        /// <summary>
        /// Filled by PrepareCommands; entry i pairs with _transactions[i].
        /// </summary>
        protected List<BaseUSBCmd> _commands;

        protected List<Transaction> _transactions;

        /// <summary>
        /// Status of the last transaction Perform ran. ErrorCode is only updated when that status
        /// is BridgeWayFault.
        /// </summary>
        protected Transaction.CommunicationStatus _status;
        protected byte _errorCode;

        /// <summary>
        /// ParentCancellationToken replaces this source rather than resetting it. A token taken
        /// from CancelToken before that call belongs to the old source, which gets cancelled.
        /// </summary>
        protected CancellationTokenSource _cts = new CancellationTokenSource();
        #endregion

        #region Public Properties
        /// <summary>
        /// A value of 0 is passed to each transaction as is, and ProcessTransaction then replaces
        /// it with the default from Resources.Constants.
        /// </summary>
        public int WriteTimeoutMs { get; set; }
        public int ReadTimeoutMs { get; set; }

        public Transaction.CommunicationStatus Status
        {
            get { return _status; }
            set { _status = value; }
        }
        public byte ErrorCode
        {
            get { return _errorCode; }
            set { _errorCode = value; }
        }

        public List<Transaction> Transactions
        {
            get { return _transactions; }
        }

        public CancellationToken CancelToken
        {
            get { return _cts.Token; }
        }

        public delegate void OnDisconnectHandler(BridgeWayConnectionEventArgs e);
        /// <summary>
        /// Invoked when a transaction ends as TimedOut, Disconnected or BWConfigFaulted.
        /// </summary>
        public OnDisconnectHandler DisconnectHandler { get; set; }
        #endregion

        #region Constructor
        public OperationBase()
        {

        }
        #endregion

        #region Destructor
        /// <summary>
        /// Disposes whichever token source is current at finalization, and ignores any exception
        /// from that disposal.
        /// </summary>
        ~OperationBase()
        {
            if (_cts != null)
            {
                try
                {
                    _cts.Dispose();
                }
                catch (Exception) { }   // ignore disposal failure
            }
        }
        #endregion

        #region Public Methods
        public bool Perform(PortBase port, IProgress<float> progress)
        {
            // The token is read once here. ParentCancellationToken cancels the source it came
            // from, so calling it during Perform cancels this token too.
            CancellationToken ct = _cts.Token;

            if (progress != null)
            {
                progress.Report(0f);
            }

            // Loops over _transactions and indexes _commands with the same i, so both lists must
            // line up as GenerateTransactions builds them.
            for (int i = 0; i < _transactions.Count; ++i)
            {
                BaseUSBCmd currentCmd = _commands[i];
                Transaction transaction = _transactions[i];

                // Set Transaction/Port specific timeouts
                transaction.ReadTimeoutMs = this.ReadTimeoutMs;
                // The operation-level timeouts overwrite any per-transaction value before each
                // send.
                transaction.WriteTimeoutMs = this.WriteTimeoutMs;

                // Attempt to perform this transaction
                ProcessTransaction(port, transaction, ct);

                _status = transaction.Status;

                switch (_status)
                {
                    case Transaction.CommunicationStatus.Completed:
                        if (progress != null)
                        {
                            // Percentage of transactions finished: the 2nd of 4 reports 50.
                            float progressed = ((float)(i + 1) * 100f) / ((float)_transactions.Count);
                            progress.Report(progressed);
                            continue;
                        }
                        else
                        {
                            continue;
                        }

                    case Transaction.CommunicationStatus.BWConfigFaulted:
                    case Transaction.CommunicationStatus.TimedOut:
                    case Transaction.CommunicationStatus.Disconnected:
                        if (DisconnectHandler != null)
                        {
                            DisconnectHandler(new BridgeWayConnectionEventArgs());
                        }
                        break;

                    case Transaction.CommunicationStatus.BridgeWayFault:
                        ErrorCode = transaction.ErrorCode;
                        break;

                    case Transaction.CommunicationStatus.CancelledByBridgeWay:
                        break;

                    case Transaction.CommunicationStatus.CancelledByBWConfig:
                        break;
                }

                // Reached for every status except Completed, including Corrupted and statuses with
                // no case above. The first transaction that does not complete therefore ends the
                // operation, and neither later transactions nor LoadProperties run.
                return false;
            }

            // All operations were performed successfully
            // Update class properties based on responses
            LoadProperties();
            return true;
        }

        /// <summary>
        /// Sends one transaction and repeats the attempt until the transaction's OnStatusChange
        /// returns true. Each attempt clears the port buffers, encodes and transmits the request,
        /// waits for a delimited response and decodes it. The outcome, or the exception raised, is
        /// mapped to a communication status. Whether a status such as Corrupted or TimedOut leads
        /// to another attempt is decided by OnStatusChange, not here.
        /// </summary>
        public void ProcessTransaction(PortBase port, Transaction transaction, CancellationToken ct)
        {
            bool transactionComplete = false;

            // Check for Transaction/Port specific read timeout; set to default if none provided
            if (transaction.ReadTimeoutMs == 0)
            {
                transaction.ReadTimeoutMs = Resources.Constants.ReadTimeoutMs;
            }

            // Check for Transaction/Port specific Write timeout; set to default if none provided
            if (transaction.WriteTimeoutMs == 0)
            {
                transaction.WriteTimeoutMs = Resources.Constants.WriteTimeoutMs;
            }

            while (!transactionComplete)
            {
                // Get request stream
                MemoryStream requestStream = transaction.Request;

                // Initialize statue to BridgeWayFault until we're successful or another status is assigned
                Transaction.CommunicationStatus status = Transaction.CommunicationStatus.BridgeWayFault;

                // Declare memory streams
                MemoryStream encodedPacketStream = null;
                MemoryStream responsePayloadEncodedStream = null;
                MemoryStream responsePayloadStream = null;

                try
                {
                    // Initialize memory streams
                    encodedPacketStream = new MemoryStream();
                    responsePayloadEncodedStream = new MemoryStream();
                    responsePayloadStream = new MemoryStream();

                    // Clear port buffers, encode and transmit request over port
                    port.ClearTransmitReceiveBuffers();
                    port.PrepareForTransmission(requestStream, encodedPacketStream);
                    port.TransmitRequest(encodedPacketStream, transaction.WriteTimeoutMs, ct);

                    // Wait for response and capture it into responsePayloadEncodedStream
                    port.ReceiveResponse(
                        Resources.Constants.StartOfMessageDelimiter,
                        Resources.Constants.EndOfMessageDelimiter,
                        responsePayloadEncodedStream,
                        transaction.ReadTimeoutMs,
                        ct
                    );

                    // Decode received packets payload and copy into responsePayloadStream
                    if (port.Decode(responsePayloadEncodedStream, responsePayloadStream))
                    {
                        // Operation completed successfully
                        status = Transaction.CommunicationStatus.Completed;
                    }
                    else
                    {
                        // Responded packet may be corrupted, or invalid
                        status = Transaction.CommunicationStatus.Corrupted;
                    }

                }
                catch (OperationCanceledException)
                {
                    // Cancellation through ct arrives as OperationCanceledException from the
                    // transmit or receive call.
                    status = Transaction.CommunicationStatus.CancelledByBWConfig;
                }
                catch (TimeoutException)
                {
                    status = Transaction.CommunicationStatus.TimedOut;
                }
                catch (IOException) // Covers System.IO.FileNotFoundException as well
                {
                    status = Transaction.CommunicationStatus.Disconnected;
                }
                catch (InvalidOperationException)
                {
                    // InvalidOperationException from the port is treated the same as an I/O
                    // failure, as a disconnect.
                    status = Transaction.CommunicationStatus.Disconnected;
                }
                catch (Exception ex)  // Log any unexpected exceptions
                {
                    status = Transaction.CommunicationStatus.BWConfigFaulted;
                    EventLog.Instance.Log("An unexpected exception occured in {0}.ProcessTransaction: {1}: \"{2}\"", GetType().Name, ex.GetType().Name, ex.Message);
                }
                finally
                {
                    // Notify transaction status change
                    transactionComplete = transaction.OnStatusChange(status, responsePayloadStream);

                    // Dispose of streams
                    encodedPacketStream.Dispose();
                    responsePayloadEncodedStream.Dispose();
                    responsePayloadStream.Dispose();
                }
            }
        }

        /// <summary>
        /// Links this operation's cancellation to the given outer tokens. The current source is
        /// cancelled and disposed, and a new linked source takes its place. If a parent token's
        /// source is already disposed, the new source is created already cancelled, so the
        /// operation behaves as cancelled.
        /// </summary>
        public void ParentCancellationToken(params CancellationToken[] parentTokens)
        {
            using (CancellationTokenSource parentCts = _cts)
            {
                parentCts.Cancel();

                try
                {
                    _cts = CancellationTokenSource.CreateLinkedTokenSource(parentTokens);
                }
                catch (ObjectDisposedException)
                {
                    // We're likely using a Sleep() method that makes use of our 
                    // token, and since we've been disposed, we can assume we're
                    // done using it and just create a locally pre-cancelled token
                    _cts = new CancellationTokenSource();
                    _cts.Cancel();
                }
            }
        }

        /// <summary>
        /// Builds one Transaction per prepared command, in order. When tns is 0, every transaction
        /// number stays 0. Otherwise the numbers run tns, tns+1 and so on, wrapping past 65535 to 1
        /// so that 0 is skipped: tns 65534 with three commands gives 65534, 65535, 1. Returns false
        /// at the first request that cannot be built, leaving _transactions holding only the ones
        /// before it.
        /// </summary>
        public bool GenerateTransactions(ushort tns = 0)
        {
            _transactions = new List<Transaction>();

            // Transaction number holding variable
            ushort[] transactionNumbers = new ushort[_commands.Count];

            // Generate our transaction numbers
            if (tns != 0)
            {
                // Get an array of valid transaction numbers offset from the passed in value
                for (int i = 0; i < _commands.Count; ++i)
                {
                    int holding = tns + i;
                    if (holding > ushort.MaxValue)
                    {
                        holding = holding - (ushort.MaxValue + 1) + 1;
                    }
                    transactionNumbers[i] = System.Convert.ToUInt16(holding);
                }
            }

            // Generate all of the transactions for this operation
            for (int i = 0; i < _commands.Count; ++i)
            {
                BaseUSBCmd currentCommand = _commands[i];
                Transaction transaction = new Transaction(currentCommand);

                if (transaction.BuildRequest(transactionNumbers[i]))
                {
                    _transactions.Add(transaction);
                }
                else
                {
                    EventLog.Instance.Log("{0}.GenerateTransactions: Error generating requests: Cmd={1}", GetType().Name, currentCommand.Command);
                    return false;
                }
            }

            return true;
        }

        public virtual bool PrepareCommands()
        {
            // Prepare the commands required for this operation
            throw new NotImplementedException(GetType().Name + ".PrepareCommands");
        }

        /// <summary>
        /// Perform calls this only after every transaction has completed. The base version throws,
        /// so every concrete operation that is performed must override it, even with an empty body.
        /// </summary>
        public virtual void LoadProperties()
        {
            // This method should load any properties that have been read via responses from the
            // command set of the implemented Operation.
            throw new NotImplementedException(GetType().Name + ".LoadProperties");
        }
        #endregion

    }
}
