/*
 * Carries the unit's identity block (maximum message size, model type and serial number) and moves
 * it through StructureBase's reader and writer hooks in one fixed order.
 */
using System.IO;

namespace SelraNia.USB.Structures
{
    public class BW_Identity : StructureBase
    {
        /// <summary>
        /// Two 2-byte fields plus a 4-byte serial number.
        /// </summary>
        private const int BW_IdentitySize = 8;
        public BW_Identity()
        { }

        public BW_Identity(ushort maxMessageSize, ushort modelType, uint serialNumber)
        {
            MaxMessageSize = maxMessageSize;
            ModelType = modelType;
            SerialNumber = serialNumber;
        }

        public ushort MaxMessageSize { get; set; }
        public ushort ModelType { get; set; }
        public uint SerialNumber { get; set; }

        public void CopyTo(ref BW_Identity destination)
        {
            destination.MaxMessageSize = MaxMessageSize;
            destination.ModelType = ModelType;
            destination.SerialNumber = SerialNumber;
        }

        public static int Size
        {
            get { return (BW_IdentitySize); }
        }

        /// <summary>
        /// Reads in the same order PackData writes, so both sides agree on the 8-byte layout; the
        /// reader throws if fewer than 8 bytes remain.
        /// </summary>
        public override void ExtractData(BinaryReader reader)
        {
            MaxMessageSize = reader.ReadUInt16();
            ModelType = reader.ReadUInt16();
            SerialNumber = reader.ReadUInt32();
        }

        public override void PackData(BinaryWriter writer)
        {
            writer.Write(MaxMessageSize);
            writer.Write(ModelType);
            writer.Write(SerialNumber);
        }
    }
}
