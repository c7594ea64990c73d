/*
 * Fixed-size binary layouts used to frame packets. A header holds three 16-bit fields in six
 * bytes: transaction number, options with command, and payload length. A footer holds two check
 * bytes, and an error packet is a header plus one error-code byte, seven bytes in all. Each class
 * stores its fields both as typed values and in a byte array that every setter updates, so ToArray
 * always returns a copy of the current encoding. Read and Write work from the start of the stream,
 * while the footer is appended at its end.
 */
using System;
using System.IO;
using System.Text;
using SelraNia.Models;

namespace SelraNia.USB
{
    public class PacketHeader
    {
        private const int HeaderArrayLength = 6;
        private ushort _tns;
        private ushort _optionsCommand;
        private ushort _payloadLength;
        /// <summary>
        /// Holds the three fields at offsets 0, 2 and 4. Only the property setters keep it in step,
        /// so fields must be assigned through them.
        /// </summary>
        private byte[] _headerArray = new Byte[HeaderArrayLength];

        public PacketHeader()
        {
        }

        public PacketHeader(MemoryStream input)
        {
            Read(input);
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the bytes without going through the fields.
        /// </summary>
        public byte[] ToArray()
        {
            byte[] tmpArray = new byte[_headerArray.Length];
            Array.Copy(_headerArray, tmpArray, _headerArray.Length);
            return tmpArray;
        }

        public static int Length
        {
            get
            {
                return HeaderArrayLength;
            }
        }

        public ushort Tns
        {
            get
            {
                return _tns;
            }
            set
            {
                _tns = value;
                BitConverter.GetBytes(_tns).CopyTo(_headerArray, 0);
            }
        }
        public ushort OptionsCommand
        {
            get
            {
                return _optionsCommand;
            }
            set
            {
                _optionsCommand = value;
                BitConverter.GetBytes(_optionsCommand).CopyTo(_headerArray, 2);
            }
        }
        public ushort CommandOnly
        {
            get {
                // Masks the options word with the command mask from the constants, keeping only
                // the command bits.
                return (ushort)(Resources.Constants.PacketOption_CommandOnly & _optionsCommand);
            }
        }
        public bool IsErrorPacket
        {
            get {
                return (Resources.Constants.PacketOption_Error & _optionsCommand) > 0;
            }
        }
        /// <summary>
        /// Goes through the OptionsCommand setter so the byte array is updated as well.
        /// </summary>
        public void SetErrorPacketOption()
        {
            OptionsCommand |= Resources.Constants.PacketOption_Error;
        }
        public ushort PayloadLength
        {
            get
            {
                return _payloadLength;
            }
            set
            {
                _payloadLength = value;
                BitConverter.GetBytes(_payloadLength).CopyTo(_headerArray, 4);
            }
        }

        /// <summary>
        /// Rewinds the stream first and leaves it open, positioned after the header. A stream
        /// shorter than six bytes is logged; the fields read before the end are set and the rest
        /// keep their old values.
        /// </summary>
        public void Read(MemoryStream packet)
        {
            packet.Position = 0;
            using (BinaryReader reader = new BinaryReader(packet, Encoding.Default, true))
            {
                try
                {
                    Tns = reader.ReadUInt16();
                    OptionsCommand = reader.ReadUInt16();
                    PayloadLength = reader.ReadUInt16();
                }
                catch (Exception ex)
                {
                    EventLog.Instance.Log("PacketHeader.Read: \"{0}\": {1}", ex.Message, BitConverter.ToString(packet.ToArray()));
                }
            }
        }

        /// <summary>
        /// Overwrites the first six bytes from position 0. Bytes past them, such as a payload
        /// already written, stay in place.
        /// </summary>
        public void Write(MemoryStream packet)
        {
            packet.Position = 0;
            using (BinaryWriter writer = new BinaryWriter(packet, Encoding.Default, true))
            {
                writer.Write(Tns);
                writer.Write(OptionsCommand);
                writer.Write(PayloadLength);
            }
        }
    }

    /// <summary>
    /// Only stores and appends the two check bytes; it does not compute them.
    /// </summary>
    public class PacketFooter
    {
        private const int FooterArrayLength = 2;
        private byte[] _footerArray = new Byte[FooterArrayLength];
        private byte _checkByte0;
        private byte _checkByte1;

        public PacketFooter()
        {
        }

        public byte[] ToArray()
        {
            byte[] tmpArray = new byte[_footerArray.Length];
            Array.Copy(_footerArray, tmpArray, _footerArray.Length);
            return tmpArray;
        }

        public static int Length
        {
            get
            {
                return FooterArrayLength;
            }
        }
        public byte CheckByte0
        {
            get
            {
                return _checkByte0;
            }

            set
            {
                _checkByte0 = value;
                _footerArray[0] = _checkByte0;
            }
        }
        public byte CheckByte1
        {
            get
            {
                return _checkByte1;
            }

            set
            {
                _checkByte1 = value;
                _footerArray[1] = _checkByte1;
            }
        }

        /// <summary>
        /// Seeks to the end first, so it must follow writing the header and payload; each call adds
        /// two more bytes.
        /// </summary>
        public void Append(MemoryStream packet)
        {
            packet.Seek(0, SeekOrigin.End);
            using (BinaryWriter writer = new BinaryWriter(packet, Encoding.Default, true))
            {
                writer.Write(CheckByte0);
                writer.Write(CheckByte1);
            }
        }
    }

    public class ErrorPacket
    {
        private const int PacketArrayLength = 7;

        private ushort _tns;
        private ushort _optionsCommand;
        private ushort _payloadLength;
        private byte _errorCode;

        private byte[] _packetArray = new Byte[PacketArrayLength];

        /// <summary>
        /// The payload length starts at 1 because the error code is the only payload byte; a later
        /// Read overwrites it with the received value.
        /// </summary>
        public ErrorPacket()
        {
            PayloadLength = 1;
        }

        public byte[] ToArray()
        {
            byte[] tmpArray = new byte[_packetArray.Length];
            Array.Copy(_packetArray, tmpArray, _packetArray.Length);
            return tmpArray;
        }

        public static int Length
        {
            get
            {
                return PacketArrayLength;
            }
        }

        public ushort Tns
        {
            get
            {
                return _tns;
            }
            set
            {
                _tns = value;
                BitConverter.GetBytes(_tns).CopyTo(_packetArray, 0);
            }
        }
        public ushort OptionsCommand
        {
            get
            {
                return _optionsCommand;
            }
            set
            {
                _optionsCommand = value;
                BitConverter.GetBytes(_optionsCommand).CopyTo(_packetArray, 2);
            }
        }
        public ushort CommandOnly
        {
            get
            {
                return (ushort)(Resources.Constants.PacketOption_CommandOnly & _optionsCommand);
            }
        }
        public bool IsErrorPacket
        {
            get
            {
                // True when any bit under the error mask is set, the same test PacketHeader uses.
                if ((Resources.Constants.PacketOption_Error & _optionsCommand) <= 0)
                    return false;

                return true;
            }
        }
        public void SetErrorPacketOption()
        {
            OptionsCommand |= Resources.Constants.PacketOption_Error;
        }

        public ushort PayloadLength
        {
            get
            {
                return _payloadLength;
            }
            set
            {
                _payloadLength = value;
                BitConverter.GetBytes(_payloadLength).CopyTo(_packetArray, 4);
            }
        }
        public byte ErrorCode
        {
            get
            {
                return _errorCode;
            }
            set
            {
                _errorCode = value;
                _packetArray[6] = _errorCode;
            }
        }

        /// <summary>
        /// Reads all seven bytes from position 0. On a short stream the failure is logged and
        /// unread fields keep their earlier values, so ErrorCode can remain unset and PayloadLength
        /// can remain at its default of 1.
        /// </summary>
        public void Read(MemoryStream packet)
        {
            packet.Position = 0;
            using (BinaryReader reader = new BinaryReader(packet, Encoding.Default, true))
            {
                try
                {
                    Tns = reader.ReadUInt16();
                    OptionsCommand = reader.ReadUInt16();
                    PayloadLength = reader.ReadUInt16();
                    ErrorCode = reader.ReadByte();
                }
                catch (Exception ex)
                {
                    EventLog.Instance.Log("ErrorPacket.Read: \"{0}\": {1}", ex.Message, BitConverter.ToString(packet.ToArray()));
                }
            }
        }

        /// <summary>
        /// Reads only the six header bytes and leaves ErrorCode as it was.
        /// </summary>
        public void ReadHeader(MemoryStream packet)
        {
            packet.Position = 0;
            using (BinaryReader reader = new BinaryReader(packet, Encoding.Default, true))
            {
                try
                {
                    Tns = reader.ReadUInt16();
                    OptionsCommand = reader.ReadUInt16();
                    PayloadLength = reader.ReadUInt16();
                }
                catch (Exception ex)
                {
                    EventLog.Instance.Log("ErrorPacket.ReadHeader: \"{0}\": {1}", ex.Message, BitConverter.ToString(packet.ToArray()));
                }
            }
        }

        /// <summary>
        /// Writes seven bytes from position 0, overwriting whatever the stream held there.
        /// </summary>
        public void Write(MemoryStream packet)
        {
            packet.Position = 0;
            using (BinaryWriter writer = new BinaryWriter(packet, Encoding.Default, true))
            {
                writer.Write(Tns);
                writer.Write(OptionsCommand);
                writer.Write(PayloadLength);
                writer.Write(ErrorCode);
            }
        }
    }
}
