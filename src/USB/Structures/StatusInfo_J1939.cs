/*
 * Holds a J1939 CAN status snapshot, serialized as a 53-byte little-endian block. It covers the
 * node's current address, bus and traffic counters, transport session gauges, and broadcast (BAM)
 * and directed (RTS) session statistics. ExtractData reads the fields in a fixed order through the
 * property setters, PackData writes them back in that same order, and CopyTo copies every field
 * onto another instance through its setters. The order of the reads and writes defines the wire
 * layout, so those three methods and the Size constant must change together.
 */
using System.ComponentModel;
using System.IO;

namespace SelraNia.USB.Structures
{
    public class StatusInfo_J1939 : StructureBase
    {
        #region Constants

        /// <summary>
        /// 1 address byte + 12 four-byte counters + 2 two-byte session gauges = 1 + 48 + 4 = 53.
        /// BinaryWriter adds no padding, so the single leading byte shifts every later field off
        /// four-byte boundaries within the block.
        /// </summary>
        private const int StatusInfo_J1939Size = (1 * sizeof(byte)) + (12 * sizeof(uint)) + (2 * sizeof(ushort));

        #endregion

        #region Variables

        /// <summary>
        /// Read and written as a single byte, so the address ranges from 0 to 255.
        /// </summary>
        private byte _currentAddress;
        private uint _errorCount;
        private uint _busOffCount;
        private uint _overrunCount;
        private uint _rxCount;
        private uint _txCount;
        private uint _txReqCount;

        /// <summary>
        /// These are two-byte gauges, unlike the four-byte counters around them; in the binary
        /// block they sit between TxReqCount and BAMSessionCount.
        /// </summary>
        private ushort _rxTpSessions;
        private ushort _maxRxTpSessions;

        private uint _bamSessionCount;
        private uint _bamSessionsDropped;
        private uint _bamSessionsNotRegistered;

        private uint _rtsSessionCount;
        private uint _rtsSessionsDropped;
        private uint _rtsSessionsNotRegistered;

        #endregion

        #region Properties

        /// <summary>
        /// DisplayName gives the label shown in property browsers such as PropertyGrid in place of
        /// the property name, and Description gives the help text.
        /// </summary>
        [Description("Current CAN address.")]
        [DisplayName("CAN Address")]
        public byte CurrentAddress { get { return _currentAddress; } set { Set(ref _currentAddress, value); } }

        [Description("CAN error counter.")]
        [DisplayName("CAN Error Counter")]
        public uint ErrorCount { get { return _errorCount; } set { Set(ref _errorCount, value); } }

        [Description("CAN bus off counter.")]
        [DisplayName("CAN BusOff Counter")]
        public uint BusOffCount { get { return _busOffCount; } set { Set(ref _busOffCount, value); } }

        [Description("CAN receive overrun counter.")]
        [DisplayName("CAN Overrun Counter")]
        public uint OverrunCount { get { return _overrunCount; } set { Set(ref _overrunCount, value); } }

        [Description("CAN received packets counter.")]
        [DisplayName("CAN Rx Counter")]
        public uint RxCount { get { return _rxCount; } set { Set(ref _rxCount, value); } }

        [Description("CAN transmitted packets counter.")]
        [DisplayName("CAN Tx Counter")]
        public uint TxCount { get { return _txCount; } set { Set(ref _txCount, value); } }

        [Description("Number of requests to transmit.")]
        [DisplayName("Tx Request Count")]
        public uint TxReqCount { get { return _txReqCount; } set { Set(ref _txReqCount, value); } }

        [Description("Current number of active, incoming, transport-protocol sessions.")]
        [DisplayName("Rx Transport Sessions")]
        public ushort RxTpSessions { get { return _rxTpSessions; } set { Set(ref _rxTpSessions, value); } }

        /// <summary>
        /// Stored as received; nothing here keeps it at or above RxTpSessions.
        /// </summary>
        [Description("High water mark of active, incoming, transport-protocol sessions.")]
        [DisplayName("Max Rx Transport Sessions")]
        public ushort MaxRxTpSessions { get { return _maxRxTpSessions; } set { Set(ref _maxRxTpSessions, value); } }

        [Description("Number of incoming broadcast transport protocol since the J1939 stack was initialized.")]
        [DisplayName("BAM Session Count")]
        public uint BAMSessionCount { get { return _bamSessionCount; } set { Set(ref _bamSessionCount, value); } }

        [Description("Number of broadcast transport protocol sessions dropped due to concurrent session limit.")]
        [DisplayName("BAM Sessions Dropped")]
        public uint BAMSessionsDropped { get { return _bamSessionsDropped; } set { Set(ref _bamSessionsDropped, value); } }

        [Description("Number of broadcast transport protocol sessions dropped due to unregistered PGN.")]
        [DisplayName("BAM Sessions Not Registered")]
        public uint BAMSessionsNotRegistered { get { return _bamSessionsNotRegistered; } set { Set(ref _bamSessionsNotRegistered, value); } }

        [Description("Number of incoming directed transport protocol since the J1939 stack was initialized.")]
        [DisplayName("RTS Session Count")]
        public uint RTSSessionCount { get { return _rtsSessionCount; } set { Set(ref _rtsSessionCount, value); } }

        [Description("Number of directed transport protocol sessions dropped due to concurrent session limit.")]
        [DisplayName("RTS Sessions Dropped")]
        public uint RTSSessionsDropped { get { return _rtsSessionsDropped; } set { Set(ref _rtsSessionsDropped, value); } }

        [Description("Number of directed transport protocol sessions dropped due to unregistered PGN.")]
        [DisplayName("RTS Sessions Not Registered")]
        public uint RTSSessionsNotRegistered { get { return _rtsSessionsNotRegistered; } set { Set(ref _rtsSessionsNotRegistered, value); } }

        #endregion

        #region Public Methods

        /// <summary>
        /// Copies all fifteen values through the destination's setters in wire order. A null
        /// destination throws NullReferenceException on the first assignment.
        /// </summary>
        public void CopyTo(StatusInfo_J1939 destination)
        {
            destination.CurrentAddress = CurrentAddress;

            destination.ErrorCount = ErrorCount;
            destination.BusOffCount = BusOffCount;
            destination.OverrunCount = OverrunCount;
            destination.RxCount = RxCount;
            destination.TxCount = TxCount;
            destination.TxReqCount = TxReqCount;

            destination.RxTpSessions = RxTpSessions;
            destination.MaxRxTpSessions = MaxRxTpSessions;

            destination.BAMSessionCount = BAMSessionCount;
            destination.BAMSessionsDropped = BAMSessionsDropped;
            destination.BAMSessionsNotRegistered = BAMSessionsNotRegistered;

            destination.RTSSessionCount = RTSSessionCount;
            destination.RTSSessionsDropped = RTSSessionsDropped;
            destination.RTSSessionsNotRegistered = RTSSessionsNotRegistered;
        }

        #endregion

        #region StructureBase Implementation

        /// <summary>
        /// Static and marked new, so it hides the base member named Size and is reached as
        /// StatusInfo_J1939.Size. Reading Size through the StructureBase type does not give 53.
        /// </summary>
        public new static int Size { get { return StatusInfo_J1939Size; } }

        /// <summary>
        /// Assigns through the properties, so each value passes through Set as it is read, starting
        /// with the one address byte. A stream with fewer than 53 bytes left throws
        /// EndOfStreamException, with earlier fields already updated.
        /// </summary>
        public override void ExtractData(BinaryReader reader)
        {
            CurrentAddress = reader.ReadByte();

            ErrorCount = reader.ReadUInt32();
            BusOffCount = reader.ReadUInt32();
            OverrunCount = reader.ReadUInt32();
            RxCount = reader.ReadUInt32();
            TxCount = reader.ReadUInt32();
            TxReqCount = reader.ReadUInt32();

            RxTpSessions = reader.ReadUInt16();
            MaxRxTpSessions = reader.ReadUInt16();

            BAMSessionCount = reader.ReadUInt32();
            BAMSessionsDropped = reader.ReadUInt32();
            BAMSessionsNotRegistered = reader.ReadUInt32();

            RTSSessionCount = reader.ReadUInt32();
            RTSSessionsDropped = reader.ReadUInt32();
            RTSSessionsNotRegistered = reader.ReadUInt32();
        }

        /// <summary>
        /// Each Write overload is chosen by the property's type: CurrentAddress emits one byte, the
        /// session gauges two bytes each and the rest four bytes each. This matches ExtractData's
        /// reads byte for byte.
        /// </summary>
        public override void PackData(BinaryWriter writer)
        {
            writer.Write(CurrentAddress);

            writer.Write(ErrorCount);
            writer.Write(BusOffCount);
            writer.Write(OverrunCount);
            writer.Write(RxCount);
            writer.Write(TxCount);
            writer.Write(TxReqCount);

            writer.Write(RxTpSessions);
            writer.Write(MaxRxTpSessions);

            writer.Write(BAMSessionCount);
            writer.Write(BAMSessionsDropped);
            writer.Write(BAMSessionsNotRegistered);

            writer.Write(RTSSessionCount);
            writer.Write(RTSSessionsDropped);
            writer.Write(RTSSessionsNotRegistered);
        }

        #endregion
    }
}
