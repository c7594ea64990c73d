namespace SelraNia.USB.Structures
{
    using System.IO;

    /// <summary>
    /// One J1939 I/O point, in the field order of the legacy point record: type, target address,
    /// PGN, bit length, table offset, update rate, message offset, priority: 1+1+4+2+2+2+2+1 = 15
    /// bytes = Size. PointType is 0 input, 1 output, 2 DM1, 3 DM2.
    /// </summary>
    public class Config_J1939Point : StructureBase
    {
        private const int Config_J1939PointSize = 15;
        public Config_J1939Point()
        { }

        public byte PointType { get; set; }
        public byte TargetAddress { get; set; }
        public uint Pgn { get; set; }
        public ushort BitLength { get; set; }
        public ushort TableOffset { get; set; }
        public ushort UpdateRate { get; set; }
        public ushort MsgOffset { get; set; }
        public byte Priority { get; set; }

        public static int Size
        {
            get { return (Config_J1939PointSize); }
        }

        /// <summary>
        /// Reads and writes follow the same order as the wire layout; change both together.
        /// </summary>
        public override void ExtractData(BinaryReader reader)
        {
            PointType = reader.ReadByte();
            TargetAddress = reader.ReadByte();
            Pgn = reader.ReadUInt32();
            BitLength = reader.ReadUInt16();
            TableOffset = reader.ReadUInt16();
            UpdateRate = reader.ReadUInt16();
            MsgOffset = reader.ReadUInt16();
            Priority = reader.ReadByte();
        }

        public override void PackData(BinaryWriter writer)
        {
            writer.Write(PointType);
            writer.Write(TargetAddress);
            writer.Write(Pgn);
            writer.Write(BitLength);
            writer.Write(TableOffset);
            writer.Write(UpdateRate);
            writer.Write(MsgOffset);
            writer.Write(Priority);
        }
    }
}
