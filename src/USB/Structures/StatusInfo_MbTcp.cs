/*
 * Holds six 16-bit Modbus TCP message and error counters, read from and written to a 12-byte
 * little-endian block in declaration order. CopyTo moves all six onto another instance through its
 * setters.
 */
using System.ComponentModel;
using System.IO;

namespace SelraNia.USB.Structures
{
    public class StatusInfo_MbTcp : StructureBase
    {
        #region Constants

        /// <summary>
        /// Six two-byte counters give 12 bytes. For this to hold, ExtractData and PackData must
        /// touch exactly these six counters, in the same order.
        /// </summary>
        private const int StatusInfo_MbTcpSize = (6 * sizeof(ushort));

        #endregion

        #region Variables

        /// <summary>
        /// Each counter is 16-bit, so any value held here is between 0 and 65535.
        /// </summary>
        private ushort _busMsgCounter;
        private ushort _busErrorCounter;
        private ushort _slaveMsgCounter;
        private ushort _exceptionResponseCounter;
        private ushort _noResponseCounter;
        private ushort _rxOverrunCounter;

        #endregion

        #region Properties

        [Description("Number of messages transmitted and received.")]
        public ushort BusMsgCounter { get { return _busMsgCounter; } set { Set(ref _busMsgCounter, value); } }

        [Description("Number of transmit and receive errors.")]
        public ushort BusErrorCounter { get { return _busErrorCounter; } set { Set(ref _busErrorCounter, value); } }

        [Description("Number of requests received.")]
        public ushort SlaveMsgCounter { get { return _slaveMsgCounter; } set { Set(ref _slaveMsgCounter, value); } }

        [Description("Number of exception responses transmitted.")]
        public ushort ExceptionResponseCounter { get { return _exceptionResponseCounter; } set { Set(ref _exceptionResponseCounter, value); } }

        [Description("Number of received requests that did not have a response.")]
        public ushort NoResponseCounter { get { return _noResponseCounter; } set { Set(ref _noResponseCounter, value); } }

        [Description("Number of times the receive queue overflowed.")]
        public ushort RxOverrunCounter { get { return _rxOverrunCounter; } set { Set(ref _rxOverrunCounter, value); } }

        #endregion

        #region Public Methods

        /// <summary>
        /// Copies in wire order through the destination's setters. A null destination throws
        /// NullReferenceException.
        /// </summary>
        public void CopyTo(StatusInfo_MbTcp destination)
        {
            destination.BusMsgCounter = BusMsgCounter;
            destination.BusErrorCounter = BusErrorCounter;
            destination.SlaveMsgCounter = SlaveMsgCounter;
            destination.ExceptionResponseCounter = ExceptionResponseCounter;
            destination.NoResponseCounter = NoResponseCounter;
            destination.RxOverrunCounter = RxOverrunCounter;
        }

        #endregion

        #region StructureBase Implementation

        /// <summary>
        /// Static and marked new, it hides the base member named Size and is read as
        /// StatusInfo_MbTcp.Size. Reading Size through StructureBase does not give 12.
        /// </summary>
        public new static int Size { get { return StatusInfo_MbTcpSize; } }

        /// <summary>
        /// Reads six UInt16 values through the setters. A stream with fewer than 12 bytes left
        /// throws EndOfStreamException, after the counters already read have been assigned.
        /// </summary>
        public override void ExtractData(BinaryReader reader)
        {
            BusMsgCounter = reader.ReadUInt16();
            BusErrorCounter = reader.ReadUInt16();
            SlaveMsgCounter = reader.ReadUInt16();
            ExceptionResponseCounter = reader.ReadUInt16();
            NoResponseCounter = reader.ReadUInt16();
            RxOverrunCounter = reader.ReadUInt16();
        }

        /// <summary>
        /// Writes the same six values in the same order at two bytes each, so the output is exactly
        /// Size bytes.
        /// </summary>
        public override void PackData(BinaryWriter writer)
        {
            writer.Write(BusMsgCounter);
            writer.Write(BusErrorCounter);
            writer.Write(SlaveMsgCounter);
            writer.Write(ExceptionResponseCounter);
            writer.Write(NoResponseCounter);
            writer.Write(RxOverrunCounter);
        }

        #endregion
    }
}
