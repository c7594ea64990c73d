/*
 * Opens a pending workspace write by sending the image size and the chunk size that the later
 * chunk commands follow.
 */
namespace SelraNia.USB.Cmds
{
    using System;
    using System.Text;
    using System.IO;

    public class CmdPendingConfigStartWorkspaceWrite : BaseExpectsEmptyResponse
    {
        public uint ImageSize
        {
            get;
            set;
        }

        public ushort ChunkSize
        {
            get;
            set;
        }

        public CmdPendingConfigStartWorkspaceWrite()
            : base()
        {
            _command = Resources.Constants.BwCmd_PendingConfig_StartWorkspaceWrite;
        }

        public override bool PreparePayload()
        {
            bool payloadIsPrepared = false;

            // Builds fresh streams on each call, so changing the properties and preparing again
            // rebuilds the request.
            InitPayloadBuffers();

            try
            {
                using (BinaryWriter writer = new BinaryWriter(_requestPayload, Encoding.Default, true))
                {
                    // A 6-byte request in the same layout as the start-workspace-read reply.
                    // Example: ImageSize 1000 and ChunkSize 256 give E8 03 00 00 00 01.
                    writer.Write(ImageSize);
                    writer.Write(ChunkSize);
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
