/*
 * Start-workspace-read base that parses a 6-byte reply into the workspace image size and chunk
 * size. The current and pending subclasses supply the command code.
 */
namespace SelraNia.USB.Cmds
{
    using System;
    using System.IO;
    using System.Text;

    public class CmdConfigStartWorkspaceRead : BaseUSBCmd
    {
        /// <summary>
        /// 4 bytes of UInt32 image size plus 2 bytes of UInt16 chunk size.
        /// </summary>
        private const int ReplyLength = 6;

        protected uint _imageSize;
        protected ushort _chunkSize;

        public CmdConfigStartWorkspaceRead() : base()
        {
            _expectedResponseLength = ReplyLength;
        }

        public uint ImageSize
        {
            get { return _imageSize; }
        }

        public ushort ChunkSize
        {
            get { return _chunkSize; }
        }

        protected override bool LoadResponse()
        {
            _responsePayload.Position = 0;

            try
            {
                // Passing leaveOpen as true keeps _responsePayload open after the reader is
                // disposed.
                using (BinaryReader reader = new BinaryReader(_responsePayload, Encoding.Default, true))
                {
                    // The reply is little-endian: 00 10 00 00 00 02 gives ImageSize 4096 and
                    // ChunkSize 512. A short stream throws, which is logged and returns false.
                    _imageSize = reader.ReadUInt32();
                    _chunkSize = reader.ReadUInt16();
                }

                return true;
            }
            catch (Exception ex)
            {
                EventLog.Instance.Log("{0}.LoadResponse: \"{1}\"", GetType().Name, ex.Message);
            }

            return false;
        }
    }
}
