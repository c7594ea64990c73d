/*
 * Holds twelve 32-bit interface counters in one array and exposes each counter as a named property
 * indexed by a private enum. ExtractData and PackData loop over the array in enum order, so the
 * enum's member order is the wire order, and IndexCount sets both the array length and the 48-byte
 * size. CopyTo moves each counter into another instance through its property setters.
 */
using System.IO;
using SelraNia.Mvvm;
using System.ComponentModel;

namespace SelraNia.USB.Structures
{
    public class StatusInfo_EthInterface : StructureBase
    {
        #region Members

        /// <summary>
        /// Size of this structure in bytes.
        /// </summary>
        private const int StatusInfo_EthInterfaceSize = 48;

        /// <summary>
        /// Interface index enum.
        /// </summary>
        enum InterfaceIndex
        {
            /// <summary>
            /// Each value serves both as an array index and as a position in the read/write order:
            /// InOctets is element 0 at bytes 0–3, and LinkDown is element 11 at bytes 44–47.
            /// Inserting or reordering a member moves every later counter in the binary layout.
            /// </summary>
            InOctets = 0,
            InUnicastPackets,
            InNonUnicastPackets,
            InDiscards,
            InErrors,
            InUnknownProtocols,
            OutOctets,
            OutUnicastPackets,
            OutNonUnicastPackets,
            OutDiscards,
            OutErrors,
            LinkDown,
            /// <summary>
            /// Not a counter. As the last member its value is 12, the number of counters, and it
            /// sizes the array and bounds both loops.
            /// </summary>
            IndexCount
        }

        /// <summary>
        /// Allocated once at construction and never replaced, so the array reference stays the same
        /// for the object's lifetime.
        /// </summary>
        private uint[] _interfaceCounters = new uint[(int)InterfaceIndex.IndexCount];

        #endregion

        #region Properties

        /// <summary>
        /// Interface counters array.
        /// </summary>
        [Browsable(false)]
        public uint[] InterfaceCounters
        {
            // Returns the live array, not a copy; writing into it changes the counters without
            // going through Set.
            get { return _interfaceCounters; }
        }
        /// <summary>
        /// Octets received.
        /// </summary>
        [Description("Octets received.")]
        public uint InOctets
        {
            get { return _interfaceCounters[(int)InterfaceIndex.InOctets]; }
            // Set receives a ref to the array element itself, so the update lands in the same
            // array that ExtractData and PackData loop over.
            set { Set(ref _interfaceCounters[(int)InterfaceIndex.InOctets], value); }
        }
        /// <summary>
        /// Unicast packets received.
        /// </summary>
        [Description("Unicast packets received.")]
        public uint InUnicastPackets
        {
            get { return _interfaceCounters[(int)InterfaceIndex.InUnicastPackets]; }
            set { Set(ref _interfaceCounters[(int)InterfaceIndex.InUnicastPackets], value); }
        }
        /// <summary>
        /// Non-unicast packets received.
        /// </summary>
        [Description("Non-unicast packets received.")]
        public uint InNonUnicastPackets
        {
            get { return _interfaceCounters[(int)InterfaceIndex.InNonUnicastPackets]; }
            set { Set(ref _interfaceCounters[(int)InterfaceIndex.InNonUnicastPackets], value); }
        }
        /// <summary>
        /// Inbound packets received but discarded.
        /// </summary>
        [Description("Inbound packets received but discarded.")]
        public uint InDiscards
        {
            get { return _interfaceCounters[(int)InterfaceIndex.InDiscards]; }
            set { Set(ref _interfaceCounters[(int)InterfaceIndex.InDiscards], value); }
        }
        /// <summary>
        /// Inbound packets received with errors.
        /// </summary>
        [Description("Inbound packets received with errors.")]
        public uint InErrors
        {
            get { return _interfaceCounters[(int)InterfaceIndex.InErrors]; }
            set { Set(ref _interfaceCounters[(int)InterfaceIndex.InErrors], value); }
        }
        /// <summary>
        /// Inbound packets with an unknown protocol.
        /// </summary>
        [Description("Inbound packets with an unknown protocol.")]
        public uint InUnknownProtocols
        {
            get { return _interfaceCounters[(int)InterfaceIndex.InUnknownProtocols]; }
            set { Set(ref _interfaceCounters[(int)InterfaceIndex.InUnknownProtocols], value); }
        }
        /// <summary>
        /// Octets transmitted.
        /// </summary>
        [Description("Octets transmitted.")]
        public uint OutOctets
        {
            get { return _interfaceCounters[(int)InterfaceIndex.OutOctets]; }
            set { Set(ref _interfaceCounters[(int)InterfaceIndex.OutOctets], value); }
        }
        /// <summary>
        /// Unicast packets transmitted.
        /// </summary>
        [Description("Unicast packets transmitted.")]
        public uint OutUnicastPackets
        {
            get { return _interfaceCounters[(int)InterfaceIndex.OutUnicastPackets]; }
            set { Set(ref _interfaceCounters[(int)InterfaceIndex.OutUnicastPackets], value); }
        }
        /// <summary>
        /// Non-unicast packets transmitted.
        /// </summary>
        [Description("Non-unicast packets transmitted.")]
        public uint OutNonUnicastPackets
        {
            get { return _interfaceCounters[(int)InterfaceIndex.OutNonUnicastPackets]; }
            set { Set(ref _interfaceCounters[(int)InterfaceIndex.OutNonUnicastPackets], value); }
        }
        /// <summary>
        /// Outbound packets that were discarded.
        /// </summary>
        [Description("Outbound packets that were discarded.")]
        public uint OutDiscards
        {
            get { return _interfaceCounters[(int)InterfaceIndex.OutDiscards]; }
            set { Set(ref _interfaceCounters[(int)InterfaceIndex.OutDiscards], value); }
        }
        /// <summary>
        /// Outbound packets with errors.
        /// </summary>
        [Description("Outbound packets with errors.")]
        public uint OutErrors
        {
            get { return _interfaceCounters[(int)InterfaceIndex.OutErrors]; }
            set { Set(ref _interfaceCounters[(int)InterfaceIndex.OutErrors], value); }
        }
        /// <summary>
        /// Link down count.
        /// </summary>
        [Description("Number of times the link has dropped.")]
        public uint LinkDown
        {
            get { return _interfaceCounters[(int)InterfaceIndex.LinkDown]; }
            set { Set(ref _interfaceCounters[(int)InterfaceIndex.LinkDown], value); }
        }

        /// <summary>
        /// Size of this structure in bytes.
        /// </summary>
        public static int Size { get { return StatusInfo_EthInterfaceSize; } }

        #endregion

        #region Methods

        /// <summary>
        /// Copies by property so that the destination's setter runs for each counter, unlike
        /// ExtractData, which stores into the array directly. The destination keeps its own array.
        /// A null destination throws at the first assignment.
        /// </summary>
        public void CopyTo(StatusInfo_EthInterface destination)
        {
            destination.InOctets = InOctets;
            destination.InUnicastPackets = InUnicastPackets;
            destination.InNonUnicastPackets = InNonUnicastPackets;
            destination.InDiscards = InDiscards;
            destination.InErrors = InErrors;
            destination.InUnknownProtocols = InUnknownProtocols;
            destination.OutOctets = OutOctets;
            destination.OutUnicastPackets = OutUnicastPackets;
            destination.OutNonUnicastPackets = OutNonUnicastPackets;
            destination.OutDiscards = OutDiscards;
            destination.OutErrors = OutErrors;
            destination.LinkDown = LinkDown;
        }

        /// <remarks />
        public override void ExtractData(BinaryReader reader)
        {
            // Stores straight into the array, bypassing the property setters and Set. It consumes
            // 48 bytes; a short stream throws EndOfStreamException after filling only the elements
            // read so far.
            for (int i = 0; i < (int)InterfaceIndex.IndexCount; ++i)
            {
                _interfaceCounters[i] = reader.ReadUInt32();
            }
        }
        /// <remarks />
        public override void PackData(BinaryWriter writer)
        {
            for (int i = 0; i < (int)InterfaceIndex.IndexCount; ++i)
            {
                // Each element is a uint, so Write emits four bytes per counter in the same order
                // ExtractData reads them.
                writer.Write(_interfaceCounters[i]);
            }
        }
        #endregion
    }
}
