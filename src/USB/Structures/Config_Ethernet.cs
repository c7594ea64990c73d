/*
 * Carries the Ethernet settings block (link settings, addressing, protocol switches, Modbus
 * timeout, I/O sizes and a fixed-length hostname buffer) and moves it through StructureBase's
 * reader and writer hooks. ExtractData and PackData walk the fields in the same order. CopyTo
 * gives the destination its own hostname array, so the two instances never share one.
 */
using System;

namespace SelraNia.USB.Structures
{
    using System.IO;

    public class Config_Ethernet : StructureBase
    {
        /// <summary>
        /// The fixed fields take 27 bytes (four single bytes, three 4-byte addresses, three more
        /// bytes, a 4-byte timeout and two 2-byte sizes), and the hostname array follows them.
        /// </summary>
        private const int Config_EthernetSize = 92;

        /// <summary>
        /// Starts zero-filled at the full length including the terminator, so PackData can write it
        /// before any hostname is set.
        /// </summary>
        private byte[] _hostname = new byte[Resources.Constants.HostnameWithTerminatorLength];

        public Config_Ethernet()
        {
            
        }

        public byte   Duplex { get; set; }
        public byte   Speed { get; set; }
        public byte   DhcpEnabled { get; set; }
        public byte   AcdEnabled { get; set; }
        public UInt32 IpAddress { get; set; }
        public UInt32 SubnetMask { get; set; }
        public UInt32 Gateway { get; set; }
        public byte   EthernetIPEnabled { get; set; }
        public byte   ModbusTcpEnabled { get; set; }
        public byte   SwapEnabled { get; set; }
        public UInt32 ModbusTimeout { get; set; }
        public UInt16 InputPointsSize { get; set; }
        public UInt16 OutputPointsSize { get; set; }
        public byte[] Hostname 
        { 
            get { return (_hostname); }
            
            // The setter takes any array without a length check; PackData needs at least
            // HostnameWithTerminatorLength bytes in it, and CopyTo at most that many.
            set { _hostname = value; }
        }

        public void CopyTo(ref Config_Ethernet destination)
        {
            destination.Duplex = Duplex;
            destination.Speed = Speed;
            destination.DhcpEnabled = DhcpEnabled;
            destination.AcdEnabled = AcdEnabled;
            destination.IpAddress = IpAddress;
            destination.SubnetMask = SubnetMask;
            destination.Gateway = Gateway;
            destination.EthernetIPEnabled = EthernetIPEnabled;
            destination.ModbusTcpEnabled = ModbusTcpEnabled;
            destination.SwapEnabled = SwapEnabled;
            destination.ModbusTimeout = ModbusTimeout;
            destination.InputPointsSize = InputPointsSize;
            destination.OutputPointsSize = OutputPointsSize;
            // The destination gets a fresh array, so later edits to either hostname do not reach
            // the other. A shorter source leaves the tail zero, and a longer one makes Array.Copy
            // throw.
            byte[] copy = new byte[Resources.Constants.HostnameWithTerminatorLength];
            Array.Copy(Hostname, copy, Hostname.Length);
            destination.Hostname = copy;
        }

        public static int Size
        {
            get { return (Config_EthernetSize); }
        }

        public override void ExtractData(BinaryReader reader)
        {
            Duplex = reader.ReadByte();
            Speed = reader.ReadByte();
            DhcpEnabled = reader.ReadByte();
            AcdEnabled = reader.ReadByte();
            IpAddress = reader.ReadUInt32();
            SubnetMask = reader.ReadUInt32();
            Gateway = reader.ReadUInt32();
            EthernetIPEnabled = reader.ReadByte();
            ModbusTcpEnabled = reader.ReadByte();
            SwapEnabled = reader.ReadByte();
            ModbusTimeout = reader.ReadUInt32();
            InputPointsSize = reader.ReadUInt16();
            OutputPointsSize = reader.ReadUInt16();

            // ReadBytes returns fewer bytes at end of stream rather than throwing; in that case
            // the previous Hostname is kept and only a log entry records it.
            byte[] hostname = reader.ReadBytes(Resources.Constants.HostnameWithTerminatorLength);
            if (hostname.Length == Resources.Constants.HostnameWithTerminatorLength)
            {
                Hostname = hostname;
            }
            else
            {
                EventLog.Instance.Log(string.Format("{0}.ExtractData: Invalid hostname", this.GetType().Name));
            }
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
            writer.Write(EthernetIPEnabled);
            writer.Write(ModbusTcpEnabled);
            writer.Write(SwapEnabled);
            writer.Write(ModbusTimeout);
            writer.Write(InputPointsSize);
            writer.Write(OutputPointsSize);

            // HACK: Some older drivers are looking for hostnameArray.length rather than
            // the value defined in the specification which is hostnameArray.length - 1
            writer.Write(Hostname, 0, Resources.Constants.HostnameWithTerminatorLength);
        }
    }
}
