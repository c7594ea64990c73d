/*
 * Holds twelve 32-bit Ethernet media error and collision counters in one array indexed by
 * MediaIndex, and moves them to and from a 48-byte little-endian binary block. ExtractData fills
 * the array from a BinaryReader in enum order, and PackData writes it back in the same order, so
 * the enum's ordinal values define the wire layout. Each named property reads or assigns one array
 * slot, with assignments going through the base class Set and the slot passed by reference. CopyTo
 * transfers all twelve counters onto another instance through its setters.
 */
using System.ComponentModel;
using System.IO;

namespace SelraNia.USB.Structures
{
    public class StatusInfo_EthMedia : StructureBase
    {
        #region Constants

        /// <summary>
        /// 12 counters of 4 bytes each gives 48. This constant is not derived from
        /// MediaIndex.IndexCount, so adding or removing an enum entry needs a matching change here.
        /// </summary>
        private const int StatusInfo_EthMediaSize = (12 * sizeof(uint));

        #endregion

        #region Enumerations

        /// <summary>
        /// Members take ordinals 0 through 11 in declaration order. Each ordinal is both the array
        /// slot and the position of that counter in the binary block, so reordering entries changes
        /// which wire value lands in which property.
        /// </summary>
        private enum MediaIndex
        {
            AlignmentErrors,
            FCSErrors,
            SingleCollisions,
            MultipleCollisions,
            SQETestErrors,
            DeferredTransmissions,
            LateCollisions,
            ExcessiveCollisions,
            MACTransmitErrors,
            CarrierSenseErrors,
            FrameTooLong,
            MACReceiveErrors,
            /// <summary>
            /// This is a sentinel, not a counter: its value 12 sizes the array and bounds the
            /// ExtractData and PackData loops, so it must stay last.
            /// </summary>
            IndexCount,
        }

        #endregion

        #region Variables

        private uint[] _mediaCounters = new uint[(int)MediaIndex.IndexCount];

        #endregion

        #region Properties

        /// <summary>
        /// Hidden from property browsers such as PropertyGrid, which show the named counters
        /// instead. The getter hands out the live array, so writes through it change this object's
        /// counters without going through Set.
        /// </summary>
        [Browsable(false)]
        public uint[] MediaCounters { get { return _mediaCounters; } }

        [Description("Frames received that are not an integral number of octets in length.")]
        public uint AlignmentErrors
        {
            get { return _mediaCounters[(int)MediaIndex.AlignmentErrors]; }
            set { Set(ref _mediaCounters[(int)MediaIndex.AlignmentErrors], value); }
        }

        [Description("Frames received that do not pass the FCS check.")]
        public uint FCSErrors
        {
            get { return _mediaCounters[(int)MediaIndex.FCSErrors]; }
            set { Set(ref _mediaCounters[(int)MediaIndex.FCSErrors], value); }
        }

        [Description("Successfully transmitted frames which experienced exactly one collision.")]
        public uint SingleCollisions
        {
            get { return _mediaCounters[(int)MediaIndex.SingleCollisions]; }
            set { Set(ref _mediaCounters[(int)MediaIndex.SingleCollisions], value); }
        }

        [Description("Successfully transmitted frames which experienced more than one collision.")]
        public uint MultipleCollisions
        {
            get { return _mediaCounters[(int)MediaIndex.MultipleCollisions]; }
            set { Set(ref _mediaCounters[(int)MediaIndex.MultipleCollisions], value); }
        }

        [Description("Number of times SQE test error message is generated.")]
        public uint SQETestErrors
        {
            get { return _mediaCounters[(int)MediaIndex.SQETestErrors]; }
            set { Set(ref _mediaCounters[(int)MediaIndex.SQETestErrors], value); }
        }

        [Description("Frames for which the first transmission attempt is delayed because the medium is busy.")]
        public uint DeferredTransmissions
        {
            get { return _mediaCounters[(int)MediaIndex.DeferredTransmissions]; }
            set { Set(ref _mediaCounters[(int)MediaIndex.DeferredTransmissions], value); }
        }

        [Description("Number of times a collision is detected later than 512 bit-times into the transmission of a packet.")]
        public uint LateCollisions
        {
            get { return _mediaCounters[(int)MediaIndex.LateCollisions]; }
            set { Set(ref _mediaCounters[(int)MediaIndex.LateCollisions], value); }
        }

        [Description("Frames for which transmission fails due to excessive collisions.")]
        public uint ExcessiveCollisions
        {
            get { return _mediaCounters[(int)MediaIndex.ExcessiveCollisions]; }
            set { Set(ref _mediaCounters[(int)MediaIndex.ExcessiveCollisions], value); }
        }

        [Description("Frames for which transmissions fails due to an internal MAC sublayer transmission error.")]
        public uint MACTransmitErrors
        {
            get { return _mediaCounters[(int)MediaIndex.MACTransmitErrors]; }
            set { Set(ref _mediaCounters[(int)MediaIndex.MACTransmitErrors], value); }
        }

        [Description("Times that the carrier sense condition was lost or never asserted when attempting to transmit a frame.")]
        public uint CarrierSenseErrors
        {
            get { return _mediaCounters[(int)MediaIndex.CarrierSenseErrors]; }
            set { Set(ref _mediaCounters[(int)MediaIndex.CarrierSenseErrors], value); }
        }

        [Description("Frames received that exceed the maximum permitted frame size.")]
        public uint FrameTooLong
        {
            get { return _mediaCounters[(int)MediaIndex.FrameTooLong]; }
            set { Set(ref _mediaCounters[(int)MediaIndex.FrameTooLong], value); }
        }

        [Description("Frames for which reception on an interface fails due to an internal MAC sublayer reception error.")]
        public uint MACReceiveErrors
        {
            get { return _mediaCounters[(int)MediaIndex.MACReceiveErrors]; }
            set { Set(ref _mediaCounters[(int)MediaIndex.MACReceiveErrors], value); }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Copies the counters one by one through the destination's setters, so each assignment
        /// passes through the destination's Set. A null destination throws NullReferenceException
        /// before anything is copied.
        /// </summary>
        public void CopyTo(StatusInfo_EthMedia destination)
        {
            destination.AlignmentErrors = AlignmentErrors;
            destination.FCSErrors = FCSErrors;
            destination.SingleCollisions = SingleCollisions;
            destination.MultipleCollisions = MultipleCollisions;
            destination.SQETestErrors = SQETestErrors;
            destination.DeferredTransmissions = DeferredTransmissions;
            destination.LateCollisions = LateCollisions;
            destination.ExcessiveCollisions = ExcessiveCollisions;
            destination.MACTransmitErrors = MACTransmitErrors;
            destination.CarrierSenseErrors = CarrierSenseErrors;
            destination.FrameTooLong = FrameTooLong;
            destination.MACReceiveErrors = MACReceiveErrors;
        }

        #endregion

        #region StructureBase Implementation

        /// <summary>
        /// Declared static with new, this hides the base member named Size and is reached as
        /// StatusInfo_EthMedia.Size. Code that reads Size through the StructureBase type does not
        /// get 48.
        /// </summary>
        public new static int Size { get { return StatusInfo_EthMediaSize; } }

        /// <summary>
        /// Reads IndexCount little-endian UInt32 values in enum order straight into the array,
        /// bypassing the property setters and Set. A stream that ends early throws
        /// EndOfStreamException, with the earlier slots already overwritten.
        /// </summary>
        public override void ExtractData(BinaryReader reader)
        {
            for (int i = 0; i < (int)MediaIndex.IndexCount; i++)
                _mediaCounters[i] = reader.ReadUInt32();
        }

        /// <summary>
        /// Writes the twelve slots in the same order ExtractData reads them, producing exactly Size
        /// bytes, so a packed block read back with ExtractData restores identical counters.
        /// </summary>
        public override void PackData(BinaryWriter writer)
        {
            for (int i = 0; i < (int)MediaIndex.IndexCount; i++)
                writer.Write(_mediaCounters[i]);
        }

        #endregion
    }
}
