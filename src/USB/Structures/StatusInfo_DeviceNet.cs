using System;
using System.ComponentModel;
using System.IO;

namespace SelraNia.USB.Structures
{
    /// <summary>
    /// DeviceNet scanner status: the MAC ID, seven bus counters, the active-node bit mask and one
    /// status byte per node, packed in the order ExtractData reads them.
    /// </summary>
    public class StatusInfo_DeviceNet : StructureBase
    {
        #region Constants

        /// <summary>
        /// 1 + 7*4 + 8 + 64 = 101 bytes, with no padding after the leading byte.
        /// </summary>
        private const int StatusInfo_DeviceNetSize = (1 * sizeof(byte)) + (7 * sizeof(uint)) + 8 + 64;

        #endregion

        #region Variables

        private byte _currentAddress;
        private uint _errorCount;
        private uint _busOffCount;
        private uint _overrunCount;
        private uint _rxCount;
        private uint _txCount;
        private uint _txReqCount;
        private uint _scanCount;

        /// <summary>
        /// Created once and filled in place by ExtractData and CopyTo, so their lengths never
        /// change: bit n of the mask (bit 0 of byte 0 first) is node n; SlaveStatus holds one code
        /// per node 0 to 63 (Constants.DeviceNetNodeStatus).
        /// </summary>
        private byte[] _activeSlaves = new byte[8];
        private byte[] _slaveStatus = new byte[64];

        #endregion

        #region Properties

        [Description("Current DeviceNet MAC ID.")]
        [DisplayName("MAC ID")]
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

        [Description("Scan counter.")]
        [DisplayName("Scan Count")]
        public uint ScanCount { get { return _scanCount; } set { Set(ref _scanCount, value); } }

        public byte[] ActiveSlaves { get { return _activeSlaves; } }

        public byte[] SlaveStatus { get { return _slaveStatus; } }

        #endregion

        #region Public Methods

        /// <summary>
        /// Assigns through the destination's properties, so each value passes through its Set, and
        /// copies the node arrays into the destination's own arrays. A null destination throws
        /// before anything is copied.
        /// </summary>
        public void CopyTo(StatusInfo_DeviceNet destination)
        {
            destination.CurrentAddress = CurrentAddress;

            destination.ErrorCount = ErrorCount;
            destination.BusOffCount = BusOffCount;
            destination.OverrunCount = OverrunCount;
            destination.RxCount = RxCount;
            destination.TxCount = TxCount;
            destination.TxReqCount = TxReqCount;
            destination.ScanCount = ScanCount;

            Array.Copy(ActiveSlaves, destination.ActiveSlaves, 8);
            Array.Copy(SlaveStatus, destination.SlaveStatus, 64);
        }

        #endregion

        #region StructureBase Implementation

        public static int Size { get { return StatusInfo_DeviceNetSize; } }

        /// <summary>
        /// Field order here is the binary order and must match PackData and the size constant.
        /// Offsets are: address 0, counters 1 to 28, active mask 29 to 36, node status 37 to 100.
        /// A short stream throws with the earlier fields already replaced.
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
            ScanCount = reader.ReadUInt32();

            Array.Copy(reader.ReadBytes(8), ActiveSlaves, 8);
            Array.Copy(reader.ReadBytes(64), SlaveStatus, 64);
        }

        /// <summary>
        /// Mirrors ExtractData and writes exactly 101 bytes.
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
            writer.Write(ScanCount);

            writer.Write(ActiveSlaves);
            writer.Write(SlaveStatus);
        }

        #endregion
    }
}
