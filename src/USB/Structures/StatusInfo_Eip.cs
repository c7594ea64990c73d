/*
 * Holds a block of connection, session and message counters as properties and converts it to and
 * from its binary form. ExtractData fills the properties from a BinaryReader, and PackData writes
 * them back in the same field order, so together the two methods define the 46-byte layout that
 * Size reports. CopyTo moves every value into another instance through that instance's property
 * setters. All fields are fixed-width unsigned integers, which BinaryReader and BinaryWriter
 * handle in little-endian byte order.
 */
using System.Linq;
using System.IO;
using SelraNia.Mvvm;
using System.Windows;
using System.ComponentModel;

namespace SelraNia.USB.Structures
{
    /// <summary>
    /// Overrides StructureBase's ExtractData and PackData, so an enclosing structure such as
    /// StatusInfo_Ethernet can read or write this block by passing in its own reader or writer.
    /// </summary>
    public class StatusInfo_Eip : StructureBase
    {
        /// <summary>
        /// Must equal the bytes consumed by ExtractData and emitted by PackData: nine ushorts (18)
        /// + two uints (8) + two ushorts (4) + four uints (16) = 46. StatusInfo_Ethernet adds this
        /// Size into its own total, so adding, removing or resizing a field without updating this
        /// shifts everything after this block in the enclosing layout.
        /// </summary>
        private const int StatusInfo_EipSize = 46;

        /// <summary>
        /// The width of each backing field decides which BinaryWriter.Write overload PackData
        /// picks, so changing a field's type here also changes the wire layout and must be matched
        /// by the ReadUInt16/ReadUInt32 call in ExtractData.
        /// </summary>
        private ushort _maxActiveIOConnections;
        private ushort _numCurrentIOConnections;
        private ushort _maxActiveExplicitIOConnections;
        private ushort _numCurrentExplicitIOConnections;
        private ushort _numFailedConnections;
        private ushort _numTimedOutConnections;
        private ushort _numTCPConnectionsUsed;
        private ushort _maxTCPConnectionsUsed;
        private ushort _numCurrentTCPConnections;
        /// <summary>
        /// First 32-bit field, at byte offset 18 right after the nine 16-bit counters; the next one
        /// sits at offset 22.
        /// </summary>
        private uint _numSuccessfulSentIOMessages;
        private uint _maxSuccessfulRecvIOMessages;
        /// <summary>
        /// These two 16-bit counters fall between 32-bit fields at offsets 26 and 28; there is no
        /// alignment padding because the reader and writer process the fields one by one.
        /// </summary>
        private ushort _numFailedSentIOMessages;
        private ushort _numFailedRecvIOMessages;
        /// <summary>
        /// The last four 32-bit counters occupy offsets 30, 34, 38 and 42, ending exactly at byte
        /// 46.
        /// </summary>
        private uint _numSentClass3Messages;
        private uint _numRecvClass3Messages;
        private uint _numSentUCMMMessages;
        private uint _numRecvUCMMMessages;

        /// <summary>
        /// Number of maximum active IO connections
        /// </summary>
        [DisplayName("MaxActiveIOConns")]
        [Description("Maximum number of I/O connections open at one time.")]
        public ushort MaxActiveIOConnections
        {
            get { return _maxActiveIOConnections; }
            // Every setter in this class goes through the base class's Set, so assignments made by
            // ExtractData and CopyTo take the same path as any other caller.
            set { Set(ref _maxActiveIOConnections, value); }
        }
        /// <summary>
        /// Number of current IO connections
        /// </summary>   
        [DisplayName("NumCurrentIOConns")]
        [Description("Current number of I/O connections.")]
        public ushort NumCurrentIOConnections
        {
            get { return _numCurrentIOConnections; }
            set { Set(ref _numCurrentIOConnections, value); }
        }
        /// <summary>
        /// Number of maximum active explicit IO connections
        /// </summary>
        [DisplayName("MaxActiveExplicitIOConns")]
        [Description("Maximum number of class 3 (explicit) connections open at one time.")]
        public ushort MaxActiveExplicitIOConnections
        {
            get { return _maxActiveExplicitIOConnections; }
            set { Set(ref _maxActiveExplicitIOConnections, value); }
        }
        /// <summary>
        /// Number of curren explicit IO connections
        /// </summary>
        [DisplayName("NumCurrentExplicitIOConns")]
        [Description("Current number of class 3 (explicit) connections.")]
        public ushort NumCurrentExplicitIOConnections
        {
            get { return _numCurrentExplicitIOConnections; }
            set { Set(ref _numCurrentExplicitIOConnections, value); }
        }
        /// <summary>
        /// Number of failed connections
        /// </summary>
        [DisplayName("NumFailedConns")]
        [Description("Total number of target and initiated connections that responded with an error.")]
        public ushort NumFailedConnections
        {
            get { return _numFailedConnections; }
            set { Set(ref _numFailedConnections, value); }
        }
        /// <summary>
        /// Number of timed out connections
        /// </summary>
        [DisplayName("NumTimedOutConns")]
        [Description("Total number of connections that have timed out.")]
        public ushort NumTimedOutConnections
        {
            get { return _numTimedOutConnections; }
            set { Set(ref _numTimedOutConnections, value); }
        }
        /// <summary>
        /// Number of used TCP connections
        /// </summary>
        [DisplayName("NumTCPConnsUsed")]
        [Description("Total number of sessions established.")]
        public ushort NumTCPConnectionsUsed
        {
            get { return _numTCPConnectionsUsed; }
            set { Set(ref _numTCPConnectionsUsed, value); }
        }
        /// <summary>
        /// Number of maximum used TCP connections
        /// </summary>
        [DisplayName("MaxTCPConnsUsed")]
        [Description("Maximum number of sessions established at one time.")]
        public ushort MaxTCPConnectionsUsed
        {
            get { return _maxTCPConnectionsUsed; }
            set { Set(ref _maxTCPConnectionsUsed, value); }
        }
        /// <summary>
        /// Number of current TCP connections
        /// </summary>
        [DisplayName("NumCurrentTCPConns")]
        [Description("Current number of sessions established.")]
        public ushort NumCurrentTCPConnections
        {
            get { return _numCurrentTCPConnections; }
            set { Set(ref _numCurrentTCPConnections, value); }
        }
        /// <summary>
        /// Number of successfylly sent IO messages
        /// </summary>
        [DisplayName("NumSuccessfulSentIOMsgs")]
        [Description("Total number of successfully sent I/O messages.")]
        public uint NumSuccessfulSentIOMessages
        {
            get { return _numSuccessfulSentIOMessages; }
            set { Set(ref _numSuccessfulSentIOMessages, value); }
        }
        /// <summary>
        /// Maximum number of successfully received IO messages
        /// </summary>
        [DisplayName("MaxSuccessfulRecvIOMsgs")]
        [Description("Total number of successfully received I/O messages.")]
        public uint MaxSuccessfulRecvIOMessages
        {
            get { return _maxSuccessfulRecvIOMessages; }
            set { Set(ref _maxSuccessfulRecvIOMessages, value); }
        }
        /// <summary>
        /// Number of failed sent IO messages
        /// </summary>
        [DisplayName("NumFailedSentIOMsgs")]
        [Description("Total number of I/O packets that failed to send.")]
        public ushort NumFailedSentIOMessages
        {
            get { return _numFailedSentIOMessages; }
            set { Set(ref _numFailedSentIOMessages, value); }
        }
        /// <summary>
        /// Number of failed received IO messages
        /// </summary>
        [DisplayName("NumFailedRecvIOMsgs")]
        [Description("Total number of received I/O packets that resulted in an error.")]
        public ushort NumFailedRecvIOMessages
        {
            get { return _numFailedRecvIOMessages; }
            set { Set(ref _numFailedRecvIOMessages, value); }
        }
        /// <summary>
        /// Number of sent class 3 IO messages
        /// </summary>
        [DisplayName("NumSentClass3Msgs")]
        [Description("Total number of sent class 3 messages.")]
        public uint NumSentClass3Messages
        {
            get { return _numSentClass3Messages; }
            set { Set(ref _numSentClass3Messages, value); }
        }
        /// <summary>
        /// Number of received class 3 IO messages
        /// </summary>
        [DisplayName("NumRecvClass3Msgs")]
        [Description("Total number of received class 3 messages.")]
        public uint NumRecvClass3Messages
        {
            get { return _numRecvClass3Messages; }
            set { Set(ref _numRecvClass3Messages, value); }
        }
        /// <summary>
        /// Number of sent UCMM IO messages
        /// </summary>
        [DisplayName("NumSentUCMMMsgs")]
        [Description("Total number of sent UCMM messages.")]
        public uint NumSentUCMMMessages
        {
            get { return _numSentUCMMMessages; }
            set { Set(ref _numSentUCMMMessages, value); }
        }
        /// <summary>
        /// Number of received UCMM IO messages
        /// </summary>
        [DisplayName("NumRecvUCMMMsgs")]
        [Description("Total number of received UCMM messages.")]
        public uint NumRecvUCMMMessages
        {
            get { return _numRecvUCMMMessages; }
            set { Set(ref _numRecvUCMMMessages, value); }
        }
        /// <summary>
        /// Copies the data from the current EIP status info to the destination
        /// </summary>
        /// <param name="destination">destination of copied status data</param>
        public void CopyTo(StatusInfo_Eip destination)
        {
            // Assigns through the destination's public setters, not its fields, so each value
            // takes the destination's Set path; the fields are independent, so the order does not
            // matter. A null destination throws NullReferenceException at this first assignment,
            // before anything is copied.
            destination.MaxActiveIOConnections = MaxActiveIOConnections;
            destination.NumCurrentIOConnections = NumCurrentIOConnections;
            destination.MaxActiveExplicitIOConnections = MaxActiveExplicitIOConnections;
            destination.NumCurrentExplicitIOConnections = NumCurrentExplicitIOConnections;
            destination.NumFailedConnections = NumFailedConnections;
            destination.NumTimedOutConnections = NumTimedOutConnections;
            destination.NumTCPConnectionsUsed = NumTCPConnectionsUsed;
            destination.MaxTCPConnectionsUsed = MaxTCPConnectionsUsed;
            destination.NumCurrentTCPConnections = NumCurrentTCPConnections;
            destination.NumSuccessfulSentIOMessages = NumSuccessfulSentIOMessages;
            destination.MaxSuccessfulRecvIOMessages = MaxSuccessfulRecvIOMessages;
            destination.NumFailedSentIOMessages = NumFailedSentIOMessages;
            destination.NumFailedRecvIOMessages = NumFailedRecvIOMessages;
            destination.NumSentClass3Messages = NumSentClass3Messages;
            destination.NumRecvClass3Messages = NumRecvClass3Messages;
            destination.NumSentUCMMMessages = NumSentUCMMMessages;
            destination.NumRecvUCMMMessages = NumRecvUCMMMessages;
        }
        /// <summary>
        /// Size of this structure in bytes
        /// </summary>
        public static int Size { get { return StatusInfo_EipSize; } }
        /// <remarks />
        public override void ExtractData(BinaryReader reader)
        {
            // Consumes exactly 46 bytes from the reader's current position in PackData's order. If
            // the stream ends early, ReadUInt16 or ReadUInt32 throws EndOfStreamException partway
            // through, leaving the properties read so far updated and the rest holding their
            // previous values.
            MaxActiveIOConnections = reader.ReadUInt16();
            NumCurrentIOConnections = reader.ReadUInt16();
            MaxActiveExplicitIOConnections = reader.ReadUInt16();
            NumCurrentExplicitIOConnections = reader.ReadUInt16();
            NumFailedConnections = reader.ReadUInt16();
            NumTimedOutConnections = reader.ReadUInt16();
            NumTCPConnectionsUsed = reader.ReadUInt16();
            MaxTCPConnectionsUsed = reader.ReadUInt16();
            NumCurrentTCPConnections = reader.ReadUInt16();
            // Switches to 32-bit reads here; reading these with ReadUInt16 would shift every later
            // field by two bytes and leave the stream misaligned for whatever follows this block.
            NumSuccessfulSentIOMessages = reader.ReadUInt32();
            MaxSuccessfulRecvIOMessages = reader.ReadUInt32();
            // Back to 16-bit reads for the two failed-message counters before the final four
            // 32-bit counters.
            NumFailedSentIOMessages = reader.ReadUInt16();
            NumFailedRecvIOMessages = reader.ReadUInt16();
            NumSentClass3Messages = reader.ReadUInt32();
            NumRecvClass3Messages = reader.ReadUInt32();
            NumSentUCMMMessages = reader.ReadUInt32();
            NumRecvUCMMMessages = reader.ReadUInt32();
        }
        /// <remarks />
        public override void PackData(BinaryWriter writer)
        {
            // Write resolves its overload from each property's static type, so ushort properties
            // emit two bytes and uint properties four. The sequence mirrors ExtractData exactly,
            // so output from here reads back with the same values when passed to ExtractData.
            writer.Write(MaxActiveIOConnections);
            writer.Write(NumCurrentIOConnections);
            writer.Write(MaxActiveExplicitIOConnections);
            writer.Write(NumCurrentExplicitIOConnections);
            writer.Write(NumFailedConnections);
            writer.Write(NumTimedOutConnections);
            writer.Write(NumTCPConnectionsUsed);
            writer.Write(MaxTCPConnectionsUsed);
            writer.Write(NumCurrentTCPConnections);
            // From here the 32-bit and 16-bit writes alternate the same way as the reads in
            // ExtractData, ending at byte 46.
            writer.Write(NumSuccessfulSentIOMessages);
            writer.Write(MaxSuccessfulRecvIOMessages);
            writer.Write(NumFailedSentIOMessages);
            writer.Write(NumFailedRecvIOMessages);
            writer.Write(NumSentClass3Messages);
            writer.Write(NumRecvClass3Messages);
            writer.Write(NumSentUCMMMessages);
            writer.Write(NumRecvUCMMMessages);
        }
    }
}
