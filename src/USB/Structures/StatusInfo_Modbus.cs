/*
 * Holds a Modbus serial status snapshot of six 32-bit serial link counters followed by five 16-bit
 * Modbus protocol counters, serialized as a 34-byte little-endian block. ExtractData reads the
 * eleven values through the property setters, and PackData writes them in the same order, so the
 * order of statements in those two methods is the wire layout. CopyTo copies the same eleven
 * values onto another instance. The protocol counters carry the same names as the first five in
 * StatusInfo_MbTcp but lack its receive overrun counter.
 */
using System.ComponentModel;
using System.IO;

namespace SelraNia.USB.Structures
{
    public class StatusInfo_Modbus : StructureBase
    {
        #region Constants

        /// <summary>
        /// (6 × 4) + (5 × 2) = 34. The trailing multiplication by sizeof(byte), which is 1, leaves
        /// the value unchanged.
        /// </summary>
        private const int StatusInfo_ModbusSize = (((6 * sizeof(uint)) + (5 * sizeof(ushort))) * sizeof (byte));

        #endregion

        #region Variables

        /// <summary>
        /// Backing fields use shortened names that differ from their properties; for example,
        /// _serialRxQOvfCount backs SerialRxQueueOverflow and _serialParityErrCount backs
        /// SerialParityErrors.
        /// </summary>
        private uint _serialRxCount;
        private uint _serialTxCount;
        private uint _serialRxQOvfCount;
        private uint _serialTxQOvfCount;
        private uint _serialParityErrCount;
        private uint _serialRxOverrunCount;

        /// <summary>
        /// These two-byte counters are read after all six four-byte serial counters.
        /// </summary>
        private ushort _busMsgCounter;
        private ushort _busErrorCounter;
        private ushort _slaveMsgCounter;
        private ushort _exceptionResponseCounter;
        private ushort _noResponseCounter;

        #endregion

        #region Properties

        /// <summary>
        /// DisplayName supplies the label shown in property browsers such as PropertyGrid in place
        /// of the property name.
        /// </summary>
        [Description("Number of received packets")]
        [DisplayName("Receive Count")]
        public uint SerialRxCount { get { return _serialRxCount; } set { Set(ref _serialRxCount, value); } }

        [Description("Number of transmitted packets")]
        [DisplayName("Transmit Count")]
        public uint SerialTxCount { get { return _serialTxCount; } set { Set(ref _serialTxCount, value); } }

        [Description("Receive queue overflows.")]
        [DisplayName("Rx Queue Overflow")]
        public uint SerialRxQueueOverflow { get { return _serialRxQOvfCount; } set { Set(ref _serialRxQOvfCount, value); } }

        [Description("Transmit queue overflows")]
        [DisplayName("Tx Queue Overflow")]
        public uint SerialTxQueueOverflow { get { return _serialTxQOvfCount; } set { Set(ref _serialTxQOvfCount, value); } }

        [Description("Number of parity errors")]
        [DisplayName("Parity Errors")]
        public uint SerialParityErrors { get { return _serialParityErrCount; } set { Set(ref _serialParityErrCount, value); } }

        [Description("Number of receive buffer overruns.")]
        [DisplayName("Receive Overruns")]
        public uint SerialRxOverrun { get { return _serialRxOverrunCount; } set { Set(ref _serialRxOverrunCount, value); } }

        [Description("Number of messages transmitted and received.")]
        [DisplayName("Bus Msgs")]
        public ushort BusMsgCounter { get { return _busMsgCounter; } set { Set(ref _busMsgCounter, value); } }

        [Description("Number of transmit and receive errors.")]
        [DisplayName("Bus Errors")]
        public ushort BusErrorCounter { get { return _busErrorCounter; } set { Set(ref _busErrorCounter, value); } }

        [Description("Number of requests received.")]
        [DisplayName("Slave Msgs")]
        public ushort SlaveMsgCounter { get { return _slaveMsgCounter; } set { Set(ref _slaveMsgCounter, value); } }

        [Description("Number of exception responses transmitted.")]
        [DisplayName("Exception Responses")]
        public ushort ExceptionResponseCounter { get { return _exceptionResponseCounter; } set { Set(ref _exceptionResponseCounter, value); } }

        [Description("Number of received requests that did not have a response.")]
        [DisplayName("No Response Count")]
        public ushort NoResponseCounter { get { return _noResponseCounter; } set { Set(ref _noResponseCounter, value); } }

        #endregion

        #region Public Methods

        /// <summary>
        /// Copies all eleven values through the destination's setters in wire order. A null
        /// destination throws NullReferenceException.
        /// </summary>
        public void CopyTo(StatusInfo_Modbus destination)
        {
            destination.SerialRxCount = SerialRxCount;
            destination.SerialTxCount = SerialTxCount;
            destination.SerialRxQueueOverflow = SerialRxQueueOverflow;
            destination.SerialTxQueueOverflow = SerialTxQueueOverflow;
            destination.SerialParityErrors = SerialParityErrors;
            destination.SerialRxOverrun = SerialRxOverrun;

            destination.BusMsgCounter = BusMsgCounter;
            destination.BusErrorCounter = BusErrorCounter;
            destination.SlaveMsgCounter = SlaveMsgCounter;
            destination.ExceptionResponseCounter = ExceptionResponseCounter;
            destination.NoResponseCounter = NoResponseCounter;
        }

        #endregion

        #region StructureBase Implementation

        /// <summary>
        /// Static and marked new, it hides the base member named Size and is read as
        /// StatusInfo_Modbus.Size. Reading Size through StructureBase does not give 34.
        /// </summary>
        public new static int Size { get { return StatusInfo_ModbusSize; } }

        /// <summary>
        /// The six ReadUInt32 calls consume the first 24 bytes and the five ReadUInt16 calls the
        /// last 10. A shorter stream throws EndOfStreamException, with earlier properties already
        /// assigned.
        /// </summary>
        public override void ExtractData(BinaryReader reader)
        {
            SerialRxCount = reader.ReadUInt32();
            SerialTxCount = reader.ReadUInt32();
            SerialRxQueueOverflow = reader.ReadUInt32();
            SerialTxQueueOverflow = reader.ReadUInt32();
            SerialParityErrors = reader.ReadUInt32();
            SerialRxOverrun = reader.ReadUInt32();

            BusMsgCounter = reader.ReadUInt16();
            BusErrorCounter = reader.ReadUInt16();
            SlaveMsgCounter = reader.ReadUInt16();
            ExceptionResponseCounter = reader.ReadUInt16();
            NoResponseCounter = reader.ReadUInt16();
        }

        /// <summary>
        /// Write picks its overload from each property's type: four bytes for the serial counters
        /// and two for the protocol counters. This mirrors ExtractData exactly.
        /// </summary>
        public override void PackData(BinaryWriter writer)
        {
            writer.Write(SerialRxCount);
            writer.Write(SerialTxCount);
            writer.Write(SerialRxQueueOverflow);
            writer.Write(SerialTxQueueOverflow);
            writer.Write(SerialParityErrors);
            writer.Write(SerialRxOverrun);

            writer.Write(BusMsgCounter);
            writer.Write(BusErrorCounter);
            writer.Write(SlaveMsgCounter);
            writer.Write(ExceptionResponseCounter);
            writer.Write(NoResponseCounter);
        }

        #endregion
    }
}
