/*
 * Base for port implementations, holding the byte stuffing they share. A frame is the start
 * delimiter, the escaped packet bytes and the end delimiter. Escaping replaces any delimiter or
 * escape byte with the escape byte followed by that byte XORed with a fixed mask, so delimiters
 * never appear inside a frame. Decode only reverses the escaping and expects the delimiters
 * already removed, as ReceiveResponse leaves them. The transport members throw
 * NotImplementedException unless a subclass overrides them.
 */
using System;
using System.IO;
using System.Threading;
using SelraNia.Models;

namespace SelraNia.USB
{
    public class PortBase
    {
        /// <summary>
        /// Shared with subclasses, which set it in their constructors and in RegisterLogger.
        /// </summary>
        protected Action<string, string, byte[]> _logger;
        private string _portName;
        public string PortName
        {
            get
            {
                return _portName;
            }
            set
            {
                _portName = value;
            }
        }
        /// <summary>
        /// Rewinds both streams, then writes the frame over encodedStream from its start. If that
        /// stream held more bytes than the new frame, the extra bytes stay after it.
        /// </summary>
        public void PrepareForTransmission(MemoryStream packet, MemoryStream encodedStream)
        { 
            packet.Position = 0;
            encodedStream.Position = 0;
            encodedStream.WriteByte(Resources.Constants.StartOfMessageDelimiter);
            Encode(packet, encodedStream);
            encodedStream.WriteByte(Resources.Constants.EndOfMessageDelimiter);
        }
        /// <summary>
        /// Reads from the packet's current position to its end. A delimiter or escape byte B
        /// becomes two bytes, the escape byte then B XOR the mask, and every other byte is copied
        /// unchanged, so the output is at most twice the input.
        /// </summary>
        public void Encode(MemoryStream packet, MemoryStream encodedStream)
        {
            for (int byteValue = packet.ReadByte(); byteValue != -1; byteValue = packet.ReadByte())
            {
                switch (byteValue)
                {
                    case Resources.Constants.StartOfMessageDelimiter:
                    case Resources.Constants.EndOfMessageDelimiter:
                    case Resources.Constants.ControlEscape:
                        encodedStream.WriteByte(Resources.Constants.ControlEscape);
                        encodedStream.WriteByte(Convert.ToByte(byteValue ^ Resources.Constants.ControlEscapeXOR));
                        break;
                    default:
                        {
                            encodedStream.WriteByte(Convert.ToByte(byteValue));
                            break;
                        }
                }
            }
        }
        /// <summary>
        /// Reads all of encodedPacket from position 0 and appends to decodedStream at its current
        /// position. An escape byte at the very end has no following byte; it throws
        /// EndOfStreamException, which is logged, and the method returns false while decodedStream
        /// keeps the bytes already written.
        /// </summary>
        public bool Decode(MemoryStream encodedPacket, MemoryStream decodedStream)
        {
            encodedPacket.Position = 0;
            try
            {
                // The loop is bounded by Length, but the escape step moves two bytes per pass, so
                // bytesRead is advanced inside the loop as well.
                for (int bytesRead = 0; bytesRead < encodedPacket.Length; bytesRead++)
                {
                    int byteValue = encodedPacket.ReadByte();
                    if (byteValue == -1)
                        throw new EndOfStreamException();

                    if (byteValue == Resources.Constants.ControlEscape)
                    {
                        bytesRead++;
                        byteValue = encodedPacket.ReadByte();
                        if (byteValue == -1)
                            throw new EndOfStreamException();

                        decodedStream.WriteByte(Convert.ToByte(byteValue ^ Resources.Constants.ControlEscapeXOR));
                    }
                    else
                    {
                        decodedStream.WriteByte(Convert.ToByte(byteValue));
                    }
                }
                return true;
            }
            catch (Exception)
            {
                EventLog.Instance.Log("BasePort.Decode: Failed to decode packet: [{0}]", BitConverter.ToString(encodedPacket.ToArray()));
                return false;
            }
        }

        /// <summary>
        /// These throwing defaults mean a plain PortBase supports only the framing helpers above.
        /// </summary>
        public virtual string[] GetPortList()
		{
            throw new NotImplementedException(this.GetType().Name + ".GetPortList");
		}
        public virtual void Open(string portName)
		{
            throw new NotImplementedException(this.GetType().Name + ".Open(portName)");
		}
        public virtual void Close()
		{
            throw new NotImplementedException(this.GetType().Name + ".Close");
        }
        public virtual void ClearTransmitReceiveBuffers()
		{
            throw new NotImplementedException(this.GetType().Name + ".ClearTransmitReceiveBuffers");
        }
        public virtual void TransmitRequest(MemoryStream encodedRequest, int timeoutMs, CancellationToken ct)
		{
            throw new NotImplementedException(this.GetType().Name + ".TransmitRequest");
        }
        public virtual void ReceiveResponse(byte startOfResponse, byte endOfResponse, MemoryStream encodedResponse, int timeoutMs, CancellationToken ct)
		{
            throw new NotImplementedException(this.GetType().Name + ".ReceiveResponse");
		}
        public virtual void RegisterLogger(Action<string, string, byte[]> logger)
		{
            throw new NotImplementedException(this.GetType().Name + ".RegisterLogger");
		}
    }
}
