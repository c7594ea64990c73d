/*
 * Aggregates Ethernet status: IP settings, link state and MAC address as its own fields, plus four
 * nested status blocks that it creates once and never replaces. ExtractData reads the scalar
 * fields and MAC bytes first, then hands the same reader to the interface, media, Eip and MbTcp
 * blocks in that order. PackData writes in the identical order, and Size is the sum of those
 * parts. The Display properties turn raw codes into text, and CopyTo copies the values field by
 * field into another instance, including each nested block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using SelraNia.Mvvm;
using System.ComponentModel;

namespace SelraNia.USB.Structures
{
    public class StatusInfo_Ethernet : StructureBase
    {
        #region Members

        /// <summary>
        /// Set once in the constructor from the nested blocks' static sizes and never changed
        /// afterward.
        /// </summary>
        private int _size;
        private byte _ipConfigState;
        private uint _ipAddress;
        private uint _netmask;
        private uint _gateway;
        private byte _linkState;
        private byte _duplex;
        private byte _speed;
        /// <summary>
        /// Fixed-length buffer allocated once; the MacAddress setter copies bytes into it instead
        /// of replacing it.
        /// </summary>
        private byte[] _macAddress = new byte[Resources.Constants.MacAddressLength];
        /// <summary>
        /// The nested blocks are created with this object and exposed only through getters, so
        /// CopyTo and ExtractData always fill these existing instances.
        /// </summary>
        private StatusInfo_EthInterface _intfStatusInfo = new StatusInfo_EthInterface();
        private StatusInfo_EthMedia _medStatusInfo = new StatusInfo_EthMedia();
        private StatusInfo_Eip _eipStatusInfo = new StatusInfo_Eip();
        private StatusInfo_MbTcp _mbtcpStatusInfo = new StatusInfo_MbTcp();

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a new class object
        /// </summary>
        public StatusInfo_Ethernet() 
        {
            // The 22 bytes cover this class's own fields. IPConfigState, LinkState, Duplex and
            // Speed take one byte each, and IPAddress, Netmask and Gateway take four each, for 16
            // bytes. The remaining 6 are for the MAC address, so the total holds only while
            // MacAddressLength is 6. With the shown sizes, the result is 22 + 48 +
            // StatusInfo_EthMedia.Size + 46 + StatusInfo_MbTcp.Size.
            _size = (
                       22 + StatusInfo_EthInterface.Size + StatusInfo_EthMedia.Size +
                       StatusInfo_Eip.Size + StatusInfo_MbTcp.Size
                   );
        }

        /// <summary>
        /// Size of this structure in bytes
        /// </summary>
        public int Size { get { return _size; } }

        #endregion

        #region Properties

        /// <summary>
        /// IP Configuratiion state
        /// </summary>
        [Category("IP Settings")]
        [DisplayName("IP Address State")]
        [Description("Current IP address state.")]
        [DependsOn("IPConfigState")]
        public string IPConfigStateDisplay
        {
            // Casts the raw byte to the IPConfigState enum and looks up its text in
            // IPConfigStateDescriptions through Utility.GetCodeDescription.
            get { return Utility.GetCodeDescription<SelraNia.Resources.Constants.IPConfigState>(SelraNia.Resources.Constants.IPConfigStateDescriptions, (SelraNia.Resources.Constants.IPConfigState)_ipConfigState); }
        }
        public byte IPConfigState
        {
            get { return _ipConfigState; }
            set { Set(ref _ipConfigState, value); }
        }
        /// <summary>
        /// IP address
        /// </summary>
        [Category("IP Settings")]
        [DisplayName("IP Address")]
        [Description("Current IP address.")]
        [DependsOn("IPAddress")]
        public string IPAddressDisplay
        {
            // Formats the stored uint with Utility.DottedNotation; the uint is exactly what
            // ExtractData read with ReadUInt32, in little-endian order.
            get { return Utility.DottedNotation(_ipAddress); }
        }
        public uint IPAddress
        {
            get { return _ipAddress; }
            set { Set(ref _ipAddress, value); }
        }
        /// <summary>
        /// Netmask
        /// </summary>
        [Category("IP Settings")]
        [DisplayName("Netmask")]
        [Description("Current netmask.")]
        [DependsOn("Netmask")]
        public string NetmaskDisplay
        {
            get { return Utility.DottedNotation(_netmask); }
        }
        public uint Netmask
        {
            get { return _netmask; }
            set { Set(ref _netmask, value); }
        }
        /// <summary>
        /// Gateway address
        /// </summary>
        [Category("IP Settings")]
        [DisplayName("Gateway")]
        [Description("Current gateway address.")]
        [DependsOn("Gateway")]
        public string GatewayDisplay
        {
            get { return Utility.DottedNotation(_gateway); }
        }
        public uint Gateway
        {
            get { return _gateway; }
            set { Set(ref _gateway, value); }
        }
        /// <summary>
        /// Link State
        /// </summary>
        [Category("Link Status")]
        [DisplayName("Link State")]
        [Description("Current link state.")]
        [DependsOn("LinkState")]
        public string LinkStateDisplay
        {
            // Any nonzero byte counts as up; only 0 shows Down.
            get { return _linkState != 0 ? "Up" : "Down"; }
        }
        public byte LinkState
        {
            get { return _linkState; }
            set { Set(ref _linkState, value); }
        }
        /// <summary>
        /// Duplex Mode
        /// </summary>
        [Category("Link Status")]
        [DisplayName("Duplex Mode")]
        [Description("Current duplex mode.")]
        [DependsOn("Duplex")]
        public string DuplexDisplay
        {
            get
            {
                // Only 15 and 255 have names; every other value, including 0, shows Auto.
                switch (_duplex)
                {
                    case 15: return "Half";
                    case 255: return "Full";
                    default: return "Auto";
                }
            }
        }
        public byte Duplex
        {
            get { return _duplex; }
            set { Set(ref _duplex, value); }
        }
        /// <summary>
        /// Speed
        /// </summary>
        [Category("Link Status")]
        [DisplayName("Speed")]
        [Description("Current link speed.")]
        [DependsOn("Speed")]
        public string SpeedDisplay
        {
            get
            {
                // Only 10 and 100 map to a speed; any other byte value shows Auto.
                switch (_speed)
                {
                    case 10: return "10 Mbps";
                    case 100: return "100 Mbps";
                    default: return "Auto";
                }
            }
        }
        public byte Speed
        {
            get { return _speed; }
            set { Set(ref _speed, value); }
        }
        /// <summary>
        /// Mac Address
        /// </summary>
        [Category("Link Status")]
        [DisplayName("MAC Address")]
        [Description("MAC Address.")]
        [DependsOn("MacAddress")]
        public string MacAddressDisplay
        {
            // BitConverter.ToString gives hyphen-separated hex pairs; for example, the bytes 00 1A
            // 2B 3C 4D 5E display as 00-1A-2B-3C-4D-5E.
            get { return BitConverter.ToString(MacAddress); }
        }
        public byte[] MacAddress
        {
            get { return _macAddress; }
            set
            {
                // An array of the wrong length is ignored without an error, and an identical
                // address raises no notification. A null value throws on value.Length. The copy
                // reuses the same buffer, so code holding the array from the getter sees the new
                // bytes.
                if (value.Length == Resources.Constants.MacAddressLength && !_macAddress.SequenceEqual(value))
                {
                    Array.Copy(value, _macAddress, Resources.Constants.MacAddressLength);
                    // Raised by hand because the array copy bypasses Set.
                    RaisePropertyChanged("MacAddress");
                }
            }
        }
        /// <summary>
        /// Ethernet Interface Status
        /// </summary>
        public StatusInfo_EthInterface InterfaceStatusInfo { get { return _intfStatusInfo; } }
        /// <summary>
        /// Ethernet Media Status
        /// </summary>
        public StatusInfo_EthMedia MediaStatusInfo { get { return _medStatusInfo; } }
        /// <summary>
        /// Ethernet/IP Status Data
        /// </summary>
        public StatusInfo_Eip EipStatusInfo { get { return _eipStatusInfo; } }
        /// <summary>
        /// Modbus TCP Status Data
        /// </summary>
        public StatusInfo_MbTcp MbTcpStatusInfo { get { return _mbtcpStatusInfo; } }

        #endregion

        #region Methods

        /// <summary>
        /// Copies the data from the current Ethernet status info to the destination
        /// </summary>
        /// <param name="destination">destination of copied status data</param>
        public void CopyTo(ref StatusInfo_Ethernet destination)
        {
            // The destination is only written through its members and is never reassigned here.
            destination.IPConfigState = IPConfigState;
            destination.IPAddress = IPAddress;
            destination.Netmask = Netmask;
            destination.Gateway = Gateway;
            destination.LinkState = LinkState;
            destination.Duplex = Duplex;
            destination.Speed = Speed;
            // The setter copies the bytes into the destination's own buffer, so the two objects do
            // not end up sharing one array.
            destination.MacAddress = MacAddress;
            // Each nested block is copied into the destination's existing instance rather than by
            // swapping references.
            this.InterfaceStatusInfo.CopyTo(destination.InterfaceStatusInfo);
            this.MediaStatusInfo.CopyTo(destination.MediaStatusInfo);
            this.EipStatusInfo.CopyTo(destination.EipStatusInfo);
            this.MbTcpStatusInfo.CopyTo(destination.MbTcpStatusInfo);
        }

        /// <remarks />
        public override void ExtractData(BinaryReader reader)
        {
            // This field order is the wire order and must match PackData one for one.
            IPConfigState = reader.ReadByte();
            IPAddress = reader.ReadUInt32();
            Netmask = reader.ReadUInt32();
            Gateway = reader.ReadUInt32();
            LinkState = reader.ReadByte();
            Duplex = reader.ReadByte();
            Speed = reader.ReadByte();
            // At the end of the stream, ReadBytes can return fewer bytes than requested. The
            // MacAddress setter then ignores the short array and keeps the previous address, and
            // reading continues into the nested blocks.
            MacAddress = reader.ReadBytes(Resources.Constants.MacAddressLength);
            // The same reader continues into the nested blocks, each consuming its own Size in
            // bytes in turn, so their order here must match PackData and the Size sum.
            this.InterfaceStatusInfo.ExtractData(reader);
            this.MediaStatusInfo.ExtractData(reader);
            this.EipStatusInfo.ExtractData(reader);
            this.MbTcpStatusInfo.ExtractData(reader);
        }
        /// <remarks />
        public override void PackData(BinaryWriter writer)
        {
            writer.Write(IPConfigState);
            writer.Write(IPAddress);
            writer.Write(Netmask);
            writer.Write(Gateway);
            writer.Write(LinkState);
            writer.Write(Duplex);
            writer.Write(Speed);
            // Writes the raw MAC buffer, which is always MacAddressLength bytes because it is
            // allocated at that length and the setter only copies arrays of that length into it.
            writer.Write(MacAddress);
            this.InterfaceStatusInfo.PackData(writer);
            this.MediaStatusInfo.PackData(writer);
            this.EipStatusInfo.PackData(writer);
            this.MbTcpStatusInfo.PackData(writer);
        }


        #endregion

    }
}
