/*
 * Firmware-download chunk command. It holds a private copy of one chunk and writes it out as chunk
 * number, byte count and data.
 */
namespace SelraNia.USB.Cmds
{
    using System;
    using System.IO;
    using System.Text;

    public class CmdDownloadFirmwareChunk : BaseExpectsEmptyResponse
    {
        private byte[] _chunkData;

        public ushort ChunkNumber
        {
            get;
            set;
        }

        public CmdDownloadFirmwareChunk()
            : base()
        {
            _command = Resources.Constants.BwCmd_DownloadFirmwareChunk;
        }

        /// <summary>
        /// Copies only the first chunkDataLength bytes, so the caller may pass and then reuse a
        /// larger buffer. Array.Copy throws if chunkData is shorter than that count.
        /// </summary>
        public CmdDownloadFirmwareChunk(ushort chunkNumber, byte[] chunkData, ushort chunkDataLength)
            : base()
        {
            _command = Resources.Constants.BwCmd_DownloadFirmwareChunk;

            _chunkData = new byte[chunkDataLength];
            Array.Copy(chunkData, _chunkData, chunkDataLength);

            ChunkNumber = chunkNumber;
        }

        public override bool PreparePayload()
        {
            bool payloadIsPrepared = false;

            InitPayloadBuffers();

            try
            {
                using (BinaryWriter writer = new BinaryWriter(_requestPayload, Encoding.Default, true))
                {
                    // The layout is little-endian. Example: chunk 3 with 4 data bytes gives 03 00
                    // 04 00 followed by the 4 bytes, 8 bytes in all.
                    writer.Write(ChunkNumber);
                    writer.Write(Convert.ToUInt16(_chunkData.Length));
                    writer.Write(_chunkData);
                }
                payloadIsPrepared = true;
            }
            catch (Exception ex)
            {
                EventLog.Instance.Log(
                    "{0}.PreparePayload: \"{1}\"", GetType().Name, ex.Message);
            }

            return payloadIsPrepared;
        }
    }
}
