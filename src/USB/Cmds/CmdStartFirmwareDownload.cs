/*
 * Tells the device to begin a firmware download by sending the image ID, image size and chunk
 * size, and expects no reply payload. The three properties read and write directly through to the
 * FW_StartDownload held by the command.
 */
using SelraNia.USB.Structures;
using System;
using System.IO;
using System.Text;

namespace SelraNia.USB.Cmds
{
    public class CmdStartFirmwareDownload : BaseExpectsEmptyResponse
    {
        public UInt32 ImageID
        {
            get => _startDownload.ImageID;
            set => _startDownload.ImageID = value;
        }

        public UInt32 ImageSize
        {
            get => _startDownload.ImageSize;
            set => _startDownload.ImageSize = value;
        }

        public UInt16 ChunkSize
        {
            get => _startDownload.ChunkSize;
            set => _startDownload.ChunkSize = value;
        }

        private FW_StartDownload _startDownload = new FW_StartDownload();

        public CmdStartFirmwareDownload()
        {
            _command = Resources.Constants.BwCmd_StartFirmwareDownload;
        }

        public CmdStartFirmwareDownload(FW_StartDownload startDownload)
        {
            _command = Resources.Constants.BwCmd_StartFirmwareDownload;
            // Passes the field by ref to the caller's CopyTo, which fills or replaces the
            // command's own structure.
            startDownload.CopyTo(ref _startDownload);
        }

        /// <summary>
        /// Prepares the request payload.
        /// </summary>
        public override bool PreparePayload()
        {
            bool returnValue = false;

            InitPayloadBuffers();

            try
            {
                // Write offered data into request buffer
                using (var bw = new BinaryWriter(_requestPayload, Encoding.Default, true))
                {
                    // The request layout is a 4-byte ID, a 4-byte size and a 2-byte chunk size,
                    // all little-endian, for 10 bytes in total.
                    bw.Write(ImageID);
                    bw.Write(ImageSize);
                    bw.Write(ChunkSize);
                }

                returnValue = true;
            }
            catch (Exception ex)
            {
                EventLog.Instance.Log("{0}.PreparePayload: \"{1}\"", GetType().Name, ex.Message);
            }

            return returnValue;
        }
    }

}
