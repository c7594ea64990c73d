/*
 * Carries five one-byte DeviceNet settings and moves them through StructureBase's reader and
 * writer hooks, one byte per property in a fixed order.
 */
namespace SelraNia.USB.Structures
{
    using System.IO;

    public class Config_DeviceNet : StructureBase
    {
        /// <summary>
        /// One byte for each of the five properties.
        /// </summary>
        private const int Config_DeviceNetSize = 5;
        public Config_DeviceNet()
        { }

        public byte MacAddress { get; set; }
        public byte BaudRate { get; set; }
        public byte AutoBaudEnabled { get; set; }
        public byte InputSafeState { get; set; }
        public byte ActiveNodeListEnabled { get; set; }

        /// <summary>
        /// Overwrites every field of an existing destination, which must not be null.
        /// </summary>
        public void CopyTo(ref Config_DeviceNet destination)
        {
            destination.MacAddress = MacAddress;
            destination.BaudRate = BaudRate;
            destination.AutoBaudEnabled = AutoBaudEnabled;
            destination.InputSafeState = InputSafeState;
            destination.ActiveNodeListEnabled = ActiveNodeListEnabled;
        }

        public static int Size
        {
            get { return (Config_DeviceNetSize); }
        }

        /// <summary>
        /// Field order here must stay identical to PackData; reordering either side shifts every
        /// later setting by a byte.
        /// </summary>
        public override void ExtractData(BinaryReader reader)
        {
            MacAddress = reader.ReadByte();
            BaudRate = reader.ReadByte();
            AutoBaudEnabled = reader.ReadByte();
            InputSafeState = reader.ReadByte();
            ActiveNodeListEnabled = reader.ReadByte();
        }

        public override void PackData(BinaryWriter writer)
        {
            writer.Write(MacAddress);
            writer.Write(BaudRate);
            writer.Write(AutoBaudEnabled);
            writer.Write(InputSafeState);
            writer.Write(ActiveNodeListEnabled);
        }
    }
}
