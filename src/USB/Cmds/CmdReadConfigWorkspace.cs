/*
 * Reads one numbered chunk of the pending or current config workspace from the device. The two
 * subclasses share the base class and differ only in the command code they set. PreparePayload
 * sends the chunk number as the request. LoadResponse checks that the reply repeats that number
 * and declares a length that matches the rest of the payload, and only then copies the bytes into
 * Data. ChunksToMemoryStream joins the Data of several chunk commands, in array order, into one
 * stream.
 */
using System;
using System.IO;
using System.Text;

namespace SelraNia.USB.Cmds
{
    /// <summary>
    /// Allows host to request pending config workspace chunk from device.
    /// </summary>
    public class CmdReadPendingConfigWorkspaceChunk : CmdReadConfigWorkspaceChunk
    {
        public CmdReadPendingConfigWorkspaceChunk(ushort chunkNumber) : base(chunkNumber)
        {
            _command = Resources.Constants.BwCmd_PendingConfig_ReadWorkspaceChunk;
        }
    }

    /// <summary>
    /// Allows host to request current config workspace chunk from device.
    /// </summary>
    public class CmdReadCurrentConfigWorkspaceChunk : CmdReadConfigWorkspaceChunk
    {
        public CmdReadCurrentConfigWorkspaceChunk(ushort chunkNumber) : base(chunkNumber)
        {
            _command = Resources.Constants.BwCmd_CurrentConfig_ReadWorkspaceChunk;
        }
    }

    /// <summary>
    /// Allows host to request workspace chunk from device.
    /// </summary>
    public class CmdReadConfigWorkspaceChunk : BaseUSBCmd
    {
        /// <summary>
        /// Used both to build the request and to check that the reply is for the same chunk.
        /// </summary>
        protected ushort _chunkNumber;
        /// <summary>
        /// Stays empty until a reply passes both checks in LoadResponse, which then swaps in a new
        /// stream holding only the chunk bytes.
        /// </summary>
        protected MemoryStream _data = new MemoryStream();

        /// <summary>
        /// Allows host to request workspace chunk from device.
        /// </summary>
        /// <param name="chunkNumber"></param>
        public CmdReadConfigWorkspaceChunk(ushort chunkNumber)
        {
            _chunkNumber = chunkNumber;
        }

        public ushort ChunkNumber => _chunkNumber;
        public MemoryStream Data => _data;

        /// <summary>
        /// Prepares the request payload.
        /// </summary>
        public override bool PreparePayload()
        {
            var returnValue = false;

            InitPayloadBuffers();

            try
            {
                // leaveOpen is true so disposing the writer does not close _requestPayload before
                // it is sent.
                using (var bw = new BinaryWriter(_requestPayload, Encoding.Default, true))
                {
                    // The ushort is written as two little-endian bytes.
                    bw.Write(_chunkNumber);
                }

                returnValue = true;
            }
            catch (Exception ex)
            {
                EventLog.Instance.Log("{0}.PreparePayload: \"{1}\"", GetType().Name, ex.Message);
            }

            return returnValue;
        }

        /// <summary>
        /// Loads the response payload.
        /// </summary>
        protected override bool LoadResponse()
        {
            _responsePayload.Position = 0;

            try
            {
                using (var br = new BinaryReader(_responsePayload, Encoding.Default, true))
                {
                    // The reply layout is a 2-byte chunk number, a 2-byte data size, then the data
                    // bytes.
                    ushort chunkNumber = br.ReadUInt16();

                    if (chunkNumber != _chunkNumber)
                    {
                        EventLog.Instance.Log("{0}.LoadResponse: Requested chunk {1}, received chunk {2}",
                            GetType().Name, _chunkNumber, chunkNumber);
                        return false;
                    }

                    ushort dataSize = br.ReadUInt16();
                    // The 4 header bytes are excluded, so for example a 132-byte reply must
                    // declare exactly 128 data bytes.
                    long payloadSize = _responsePayload.Length - 4;

                    if (dataSize != payloadSize)
                    {
                        EventLog.Instance.Log("{0}.LoadResponse: Expected data size {1}, actual data size {2}",
                            GetType().Name, dataSize, payloadSize);
                        return false;
                    }

                    // On any failure before this point, _data keeps whatever it held before.
                    byte[] bytes = br.ReadBytes(dataSize);
                    _data = new MemoryStream();
                    _data.Write(bytes, 0, bytes.Length);
                }

                return true;
            }
            catch (Exception ex)
            {
                EventLog.Instance.Log("{0}.LoadResponse: \"{1}\"", GetType().Name, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Chunks whose Data is empty, for example because they were never loaded, add nothing. The
        /// returned stream's Position is left at its end, so a reader must rewind it first.
        /// </summary>
        public static MemoryStream ChunksToMemoryStream(CmdReadConfigWorkspaceChunk[] chunks)
        {
            MemoryStream combinedData = new MemoryStream();

            foreach (CmdReadConfigWorkspaceChunk configWorkspaceChunk in chunks)
            {
                byte[] tempBytes = configWorkspaceChunk.Data.ToArray();
                if (tempBytes.Length > 0)
                {
                    combinedData.Write(tempBytes, 0, tempBytes.Length);
                }
            }

            return combinedData;
        }
    }
}
