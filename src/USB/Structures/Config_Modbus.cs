/*
 * Holds the Modbus settings block and converts it to and from its 11-byte binary form by
 * overriding ExtractData and PackData. Both methods visit the fields in the same order, so a
 * packed block that is read back gives the same values. CopyTo copies all eight fields into
 * another instance.
 */
namespace SelraNia.USB.Structures
{
    using System.IO;

    /// <summary>
    /// Five single bytes, then three ushorts: 5+6 = 11 bytes = Size. The field order is the wire
    /// layout.
    /// </summary>
    public class Config_Modbus : StructureBase
    {
        private const int Config_ModbusSize = 11;
        public Config_Modbus()
        { }

        public byte NetworkAddress { get; set; }
        public byte BaudRate { get; set; }
        public byte Parity { get; set; }
        public byte StopBits { get; set; }
        public byte SwapEnabled { get; set; }
        public ushort Timeout { get; set; }
        public ushort InputPointsSize { get; set; }
        public ushort OutputPointsSize { get; set; }

        /// <summary>
        /// Assigns field by field into the caller's instance; a null destination throws at the
        /// first assignment, before anything is copied.
        /// </summary>
        public void CopyTo(ref Config_Modbus destination)
        {
            destination.NetworkAddress = NetworkAddress;
            destination.BaudRate = BaudRate;
            destination.Parity = Parity;
            destination.StopBits = StopBits;
            destination.SwapEnabled = SwapEnabled;
            destination.Timeout = Timeout;
            destination.InputPointsSize = InputPointsSize;
            destination.OutputPointsSize = OutputPointsSize;
        }

        public static int Size
        {
            get { return (Config_ModbusSize); }
        }

        public override void ExtractData(BinaryReader reader)
        {
            NetworkAddress = reader.ReadByte();
            BaudRate = reader.ReadByte();
            Parity = reader.ReadByte();
            StopBits = reader.ReadByte();
            SwapEnabled = reader.ReadByte();
            // The ushorts follow the five bytes with no padding: Timeout sits at offset 5,
            // InputPointsSize at 7 and OutputPointsSize at 9. BinaryReader reads them
            // little-endian.
            Timeout = reader.ReadUInt16();
            InputPointsSize = reader.ReadUInt16();
            OutputPointsSize = reader.ReadUInt16();
        }

        public override void PackData(BinaryWriter writer)
        {
            writer.Write(NetworkAddress);
            writer.Write(BaudRate);
            writer.Write(Parity);
            writer.Write(StopBits);
            writer.Write(SwapEnabled);
            writer.Write(Timeout);
            writer.Write(InputPointsSize);
            writer.Write(OutputPointsSize);
        }
    }
}
