/*
 * Carries one pending-configuration workspace chunk. The chunk is copied at construction and
 * written out as chunk number, byte count and data.
 */
namespace SelraNia.USB.Cmds
{
    using System;
    using System.IO;
    using System.Text;

    public class CmdPendingConfigWriteWorkspaceChunk : BaseExpectsEmptyResponse
    {
        private byte[] _chunkData;

        public ushort ChunkNumber
        {
            get;
            set;
        }

        public CmdPendingConfigWriteWorkspaceChunk()
            : base()
        {
            _command = Resources.Constants.BwCmd_PendingConfig_WriteWorkspaceChunk;
        }

        /// <summary>
        /// Copies only the first chunkDataLength bytes. A full-size reused buffer, such as the
        /// operations' readData, can therefore be passed for a short last chunk.
        /// </summary>
        public CmdPendingConfigWriteWorkspaceChunk(ushort chunkNumber, byte[] chunkData, ushort chunkDataLength)
            : base()
        {
            _command = Resources.Constants.BwCmd_PendingConfig_WriteWorkspaceChunk;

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
                    // Little-endian layout. Example: chunk 0 with 232 data bytes becomes 00 00 E8
                    // 00 followed by those 232 bytes.
                    writer.Write(ChunkNumber);
                    // The array was sized from a ushort, so its length always fits UInt16 and this
                    // conversion cannot overflow.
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
