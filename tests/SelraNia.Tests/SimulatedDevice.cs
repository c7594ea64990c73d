/*
 * Stands a fake device behind the real transport: the constructor opens the simulator port and
 * wraps it in a CommProcessor, and Run takes an operation through prepare, generate, timeouts and
 * schedule, then blocks until it finishes. Each outgoing request reaches OnLog, which decodes it,
 * records its command and payload in Requests, and builds a reply: a queued ErrorReplies code
 * first, otherwise Answer. The reply is framed with the request's transaction number, an options
 * word, a length and Fletcher check bytes before being stored as the port's response. Requests and
 * ErrorReplies live as long as the instance and carry over between Runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using SelraNia.USB;
using SelraNia.USB.Operations;

namespace SelraNia.Tests
{
    /// <summary>
    /// A device on the project's TransactionPortSimulator: each request is decoded as it is sent
    /// and answered through Answer (a reply payload, or null for no reply), as PROTOCOL.md 4.1 says.
    /// </summary>
    public class SimulatedDevice
    {
        public const string PortName = "COM1";

        public TransactionPortSimulator Port { get; }
        public CommProcessor Processor { get; }
        public List<Tuple<ushort, byte[]>> Requests { get; } = new List<Tuple<ushort, byte[]>>();
        public Func<ushort, byte[], byte[]> Answer { get; set; } = (cmd, payload) => new byte[0];
        /// <summary>An error code for the next replies, one per entry (PROTOCOL.md: 1 resend, 2 cancel).</summary>
        public Queue<byte> ErrorReplies { get; } = new Queue<byte>();

        /// <summary>
        /// Runs once for the type. It puts a plain SynchronizationContext in place while
        /// EventLog.Instance is first touched, then restores the previous context, and it raises
        /// Transaction.MaxPacketSize to 4096 for every instance.
        /// </summary>
        static SimulatedDevice()
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            var touch = EventLog.Instance;
            SynchronizationContext.SetSynchronizationContext(previous);
            Transaction.MaxPacketSize = 4096;
        }

        public SimulatedDevice()
        {
            Port = new TransactionPortSimulator(1, OnLog);
            Port.Open(PortName);
            Port.AttachBridgeWay(PortName);
            Processor = new CommProcessor(Port);
        }

        /// <summary>
        /// Throws InvalidOperationException if preparing or generating fails. The same value serves
        /// as both read and write timeout, and Wait blocks the test thread until the processor has
        /// finished with the operation.
        /// </summary>
        public Transaction.CommunicationStatus Run(OperationBase operation, int readTimeoutMs = 1000)
        {
            Assert(operation.PrepareCommands());
            Assert(operation.GenerateTransactions((byte)0));
            operation.ReadTimeoutMs = readTimeoutMs;
            operation.WriteTimeoutMs = readTimeoutMs;
            Processor.Schedule(operation).Wait();
            return operation.Status;
        }

        private static void Assert(bool ok)
        {
            if (!ok)
                throw new InvalidOperationException("The operation could not be prepared.");
        }

        /// <summary>
        /// Only entries logged as "SimReq", the requests going out, get an answer; all other log
        /// traffic is ignored.
        /// </summary>
        private void OnLog(string port, string direction, byte[] data)
        {
            if (direction != "SimReq")
                return;
            var request = new MemoryStream();
            // Drops the first and last byte of the logged frame and decodes the rest into the raw
            // request.
            Port.Decode(new MemoryStream(data, 1, data.Length - 2), request);
            byte[] bytes = request.ToArray();
            // Reads the request as: 2-byte transaction number, 2-byte command word with its top
            // four bits masked off, 2-byte payload length, and the payload from offset 6.
            ushort tns = BitConverter.ToUInt16(bytes, 0);
            ushort command = (ushort)(BitConverter.ToUInt16(bytes, 2) & 0x0FFF);
            byte[] payload = new byte[BitConverter.ToUInt16(bytes, 4)];
            Array.Copy(bytes, 6, payload, 0, payload.Length);
            Requests.Add(Tuple.Create(command, payload));

            byte[] reply;
            // The reply's options word repeats the command. An error reply adds bit 0x8000 and
            // sends the dequeued code as a one-byte payload, using one queue entry per request.
            ushort options = command;
            if (ErrorReplies.Count > 0)
            {
                reply = new[] { ErrorReplies.Dequeue() };
                options |= 0x8000;
            }
            else
                reply = Answer(command, payload);
            // Null stores no response, so the operation waits until its read timeout.
            if (reply == null)
                return;
            var packet = new MemoryStream();
            var writer = new BinaryWriter(packet);
            writer.Write(tns);
            writer.Write(options);
            writer.Write((ushort)reply.Length);
            writer.Write(reply);
            writer.Flush();
            // The check bytes cover the header and payload already written, so the writer must be
            // flushed before they are appended.
            Transaction.AppendFletcherCheckBytes(packet);
            Port.EncodeThenStoreResponse(packet);
        }
    }
}
