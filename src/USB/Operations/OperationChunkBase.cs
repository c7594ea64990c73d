/*
 * Base for operations that split a stream into fixed-size chunks for transfer. The constructors
 * fix _chunkSize, always rounded down to a multiple of 4. ChunkStream reads the next chunk into a
 * buffer the caller owns and reports read failures through an out flag instead of throwing.
 */
using System;
using System.IO;

using SelraNia.Models;
using SelraNia.USB.Cmds;

namespace SelraNia.USB.Operations
{
    public class OperationChunkBase : OperationBase
    {
        protected UInt16 _chunkSize;
        private const UInt16 ChunkPayloadHeaderSize = 4;

        #region Constructor
        public OperationChunkBase()
            : base()
        {
            // The chunk size is what remains of the maximum message after the packet header, the
            // packet footer and the 4-byte chunk header. If that is below 32 or above 65535, the
            // default is used instead. Either way the result is then rounded down to a multiple of
            // 4, so 1023 becomes 1020.
            int maxChunkSize = (UInt16)WorkspaceManager.Instance.MaxMessageSize - PacketHeader.Length - PacketFooter.Length - ChunkPayloadHeaderSize;
            if (maxChunkSize < 32 || maxChunkSize > UInt16.MaxValue)
            {
                _chunkSize = Resources.Constants.DefaultChunkSize;
            }
            else
            {
                _chunkSize = Convert.ToUInt16(maxChunkSize);
            }

            _chunkSize = (UInt16)((_chunkSize >> 2) << 2);
        }

        public OperationChunkBase(UInt16 chunkSize)
            : base()
        {
            _chunkSize = chunkSize;

            _chunkSize = (UInt16)((_chunkSize >> 2) << 2);
        }
        #endregion


        protected UInt16 ChunkStream(Stream source, byte[] chunk, out bool faulted)
        {
            faulted = false;
            UInt16 bytesRead = 0;

            try
            {
                // Read returns 0 at the end of the stream. The caller treats any count below
                // _chunkSize as the last chunk.
                bytesRead = Convert.ToUInt16(source.Read(chunk, 0, _chunkSize));
            }
            catch (EndOfStreamException)    { }
            catch (Exception ex)
            {
                EventLog.Instance.Log(GetType().Name + ".ChunkStream: Faulted copying stream: \"{0}\"", ex.Message);
                faulted = true;
            }

            return bytesRead;
        }

    }
}
