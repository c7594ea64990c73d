/*
 * Holds the Profinet settings block and converts it to and from its 21-byte binary form.
 * ExtractData reads and PackData writes the ten fields in one order, so changing a field or its
 * type means changing both methods and the size constant together. CopyTo copies all ten fields
 * into another instance.
 */
using System;

namespace SelraNia.USB.Structures
{
    using System.IO;

    /// <summary>
    /// Config_Ethernet's order without its Ethernet-only fields: 4 single bytes, 3 uints (12
    /// bytes), 1 byte and 2 ushorts: 4+12+1+4 = 21 = Size.
    /// </summary>
    public class Config_Profinet : StructureBase
    {
        private const int Config_ProfinetSize = 21;

        public Config_Profinet()
        {

        }

        public byte   Duplex { get; set; }
        public byte   Speed { get; set; }
        public byte   DhcpEnabled { get; set; }
        public byte   AcdEnabled { get; set; }
        public UInt32 IpAddress { get; set; }
        public UInt32 SubnetMask { get; set; }
        public UInt32 Gateway { get; set; }
        public byte   SwapEnabled { get; set; }
        public UInt16 InputPointsSize { get; set; }
        public UInt16 OutputPointsSize { get; set; }

        /// <summary>
        /// A null destination throws at the first assignment, before any field is copied.
        /// </summary>
        public void CopyTo(ref Config_Profinet destination)
        {
            destination.Duplex = Duplex;
            destination.Speed = Speed;
            destination.DhcpEnabled = DhcpEnabled;
            destination.AcdEnabled = AcdEnabled;
            destination.IpAddress = IpAddress;
            destination.SubnetMask = SubnetMask;
            destination.Gateway = Gateway;
            destination.SwapEnabled = SwapEnabled;
            destination.InputPointsSize = InputPointsSize;
            destination.OutputPointsSize = OutputPointsSize;
        }

        public static int Size
        {
            get { return (Config_ProfinetSize); }
        }

        public override void ExtractData(BinaryReader reader)
        {
            Duplex = reader.ReadByte();
            Speed = reader.ReadByte();
            DhcpEnabled = reader.ReadByte();
            AcdEnabled = reader.ReadByte();
            // The four flag bytes sit at offsets 0 to 3, IpAddress at 4 to 7, SubnetMask at 8 to
            // 11, Gateway at 12 to 15, SwapEnabled at 16, and the two sizes at 17 and 19. The
            // addresses are read little-endian, low byte first, as Utility.DottedNotation expects.
            IpAddress = reader.ReadUInt32();
            SubnetMask = reader.ReadUInt32();
            Gateway = reader.ReadUInt32();
            SwapEnabled = reader.ReadByte();
            InputPointsSize = reader.ReadUInt16();
            OutputPointsSize = reader.ReadUInt16();
        }

        public override void PackData(BinaryWriter writer)
        {
            writer.Write(Duplex);
            writer.Write(Speed);
            writer.Write(DhcpEnabled);
            writer.Write(AcdEnabled);
            writer.Write(IpAddress);
            writer.Write(SubnetMask);
            writer.Write(Gateway);
            writer.Write(SwapEnabled);
            writer.Write(InputPointsSize);
            writer.Write(OutputPointsSize);
        }
    }
}
