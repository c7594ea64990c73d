/*
 * Holds a 16-byte PROFINET status record: IP configuration state, IP address, netmask, gateway,
 * link state, duplex and speed. ExtractData and PackData read and write these fields in that fixed
 * order. Each raw property updates through Set, and a paired read-only Display property, tied to
 * it by DependsOn, turns the raw value into text.
 */
using System;
using System.ComponentModel;
using System.IO;

using SelraNia.Mvvm;
using SelraNia.Resources;

namespace SelraNia.USB.Structures
{
    public class StatusInfo_Profinet : StructureBase
    {
        /// <summary>
        /// 1 + 4 + 4 + 4 + 1 + 1 + 1 bytes, matching the fields that ExtractData reads.
        /// </summary>
        private const int StatusInfo_ProfinetSize = 16;

        #region Propertys
        [Category("IP Settings"), Description("Current IP address state."), DisplayName("IP Address State"),
        DependsOn("IPConfigState")]
        public string IPConfigStateDisplay
        {
            // The raw byte is cast to Constants.IPConfigState and looked up in the descriptions
            // table.
            get { return Utility.GetCodeDescription(Constants.IPConfigStateDescriptions, (Constants.IPConfigState)_ipConfigState); }
        }
        private byte _ipConfigState;
        public byte IPConfigState
        {
            get { return _ipConfigState; }
            set { Set(ref _ipConfigState, value); }
        }

        [Category("IP Settings"), Description("Current IP address."), DisplayName("IP Address"),
        DependsOn("IPAddress")]
        public string IPAddressDisplay
        {
            // The uint was read little-endian by BinaryReader, and that value is what gets
            // formatted as a dotted address.
            get { return Utility.DottedNotation(_ipAddress); }
        }
        private uint _ipAddress;
        public uint IPAddress
        {
            get { return _ipAddress; }
            set { Set(ref _ipAddress, value); }
        }

        [Category("IP Settings"), Description("Current netmask."), DisplayName("Netmask"),
        DependsOn("Netmask")]
        public string NetmaskDisplay
        {
            get { return Utility.DottedNotation(_netmask); }
        }
        private uint _netmask;
        public uint Netmask
        {
            get { return _netmask; }
            set { Set(ref _netmask, value); }
        }

        [Category("IP Settings"), Description("Current gateway address."), DisplayName("Gateway"),
        DependsOn("Gateway")]
        public string GatewayDisplay
        {
            get { return Utility.DottedNotation(_gateway); }
        }
        private uint _gateway;
        public uint Gateway
        {
            get { return _gateway; }
            set { Set(ref _gateway, value); }
        }

        [Category("Link Status"), Description("Current link state."), DisplayName("Link State"),
        DependsOn("LinkState")]
        public string LinkStateDisplay
        {
            // Any nonzero value shows as Up.
            get { return ((_linkState != 0) ? "Up" : "Down"); }
        }
        private byte _linkState;
        public byte LinkState
        {
            get { return _linkState; }
            set { Set(ref _linkState, value); }
        }

        [Category("Link Status"), Description("Current duplex mode."), DisplayName("Duplex Mode"),
        DependsOn("Duplex")]
        public string DuplexDisplay
        {
            get 
            {
                // Only 0x0F and 0xFF have names; every other value, including 0, shows as Auto.
                switch (_duplex)
                {
                    default:
                        return "Auto";

                    case 15:    // i.e. 0xF
                        return "Half";

                    case 0xFF:
                        return "Full";
                }
            }
        }
        private byte _duplex;
        public byte Duplex
        {
            get { return _duplex; }
            set { Set(ref _duplex, value); }
        }

        [Category("Link Status"), Description("Current link speed."), DisplayName("Speed"),
        DependsOn("Speed")]
        public string SpeedDisplay
        {
            get
            {
                // Only 10 and 100 have names; every other value, including 0, shows as Auto.
                switch (_speed)
                {
                    default:
                        return "Auto";

                    case 10:
                        return "10 Mbps";

                    case 100:
                        return "100 Mbps";
                }
            }
        }
        private byte _speed;
        public byte Speed
        {
            get { return _speed; }
            set { Set(ref _speed, value); }
        }



        /// <summary>
        /// A fixed 16, not computed from the fields.
        /// </summary>
        public int Size
        {
            get { return StatusInfo_ProfinetSize; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Copies the raw values through the destination's setters, so that object's change
        /// notifications run as for any assignment.
        /// </summary>
        public void CopyTo(ref StatusInfo_Profinet destination)
        {
            destination.IPConfigState   = IPConfigState;
            destination.IPAddress       = IPAddress;
            destination.Netmask         = Netmask;
            destination.Gateway         = Gateway;
            destination.LinkState       = LinkState;
            destination.Duplex          = Duplex;
            destination.Speed           = Speed;
        }
        #endregion


        #region Packet Transmission Methods
        /// <summary>
        /// Reads one byte, three little-endian uint32 values, then three bytes. The order and
        /// widths must match PackData and the 16-byte Size.
        /// </summary>
        public override void ExtractData(BinaryReader reader)
        {
            IPConfigState   = reader.ReadByte();
            IPAddress       = reader.ReadUInt32();
            Netmask         = reader.ReadUInt32();
            Gateway         = reader.ReadUInt32();
            LinkState       = reader.ReadByte();
            Duplex          = reader.ReadByte();
            Speed           = reader.ReadByte();
        }

        /// <summary>
        /// Writes the same 16 bytes in the order ExtractData reads them, so a Save followed by a
        /// Load restores every field.
        /// </summary>
        public override void PackData(BinaryWriter writer)
        {
            writer.Write(IPConfigState);
            writer.Write(IPAddress);
            writer.Write(Netmask);
            writer.Write(Gateway);
            writer.Write(LinkState);
            writer.Write(Duplex);
            writer.Write(Speed);
        }
        #endregion
    }
}
