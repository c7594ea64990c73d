/*
 * Builds the command sequence that streams a firmware image file to the device: a start command
 * carrying the image ID, total file size and chunk size, then one chunk command per block of the
 * file, then a completion command. The image ID comes from loading the file into
 * BW_FirmwareImageInfo, after which the stream is rewound so chunking begins at byte 0. A failure
 * to open the file, prepare a payload or read a chunk makes PrepareCommands return false, with
 * _commands only partly filled. Both constructors apply the firmware-specific read timeout.
 */
using System;
using System.Collections.Generic;
using System.IO;

using SelraNia.USB;
using SelraNia.USB.Cmds;
using SelraNia.USB.Structures;
using SelraNia.Models;

namespace SelraNia.USB.Operations
{
    public class OpFirmwareDownload : OperationChunkBase
    {
        private string _firmwareFilePath;

        public OpFirmwareDownload(string firmwareFilePath)
            : base()
        {
            _firmwareFilePath = firmwareFilePath;
            ReadTimeoutMs = Resources.Constants.ReadTimeoutMs_FirmwareDownload;
        }

        /// <summary>
        /// The base constructor rounds the given chunk size down to a multiple of 4, so 1023
        /// becomes 1020.
        /// </summary>
        public OpFirmwareDownload(string firmwareFilePath, ushort chunkSize)
            : base(chunkSize)
        {
            _firmwareFilePath = firmwareFilePath;
            ReadTimeoutMs = Resources.Constants.ReadTimeoutMs_FirmwareDownload;
        }

        public override bool PrepareCommands()
        {
            _commands = new List<BaseUSBCmd>();

            try
            {
                using (FileStream fileStream = new FileStream(_firmwareFilePath, FileMode.Open, FileAccess.Read))
                {
                    // Construct the BW_FirmwareImageInfo struct from the current firmware file
                    BW_FirmwareImageInfo structFWImageInfo = new BW_FirmwareImageInfo();
                    structFWImageInfo.Load(fileStream);

                    // Prepare the CmdStartFirmwareDownload command
                    CmdStartFirmwareDownload cmdStartFWDl = new CmdStartFirmwareDownload(
                        new FW_StartDownload()
                        {
                            ImageID = structFWImageInfo.ImageID,
                            ImageSize = Convert.ToUInt32(fileStream.Length),
                            ChunkSize = _chunkSize
                        }
                    );

                    if (!cmdStartFWDl.PreparePayload())
                    {
                        return false;
                    }

                    _commands.Add(cmdStartFWDl);

                    // Prepare the chunks
                    byte[] chunk = new byte[_chunkSize];
                    bool chunkSourceFaulted;
                    ushort bytesRead;
                    // Rewinds after the image info was read from the stream, so the chunks cover
                    // the whole file from its first byte.
                    fileStream.Seek(0, SeekOrigin.Begin);
                    // The loop ends only on a short read. With a chunk size of 1000, a 2500-byte
                    // file gives chunks 0 and 1 of 1000 bytes and chunk 2 of 500. A 2000-byte file
                    // gives two full chunks, then a zero-byte read that adds no command but stops
                    // the loop.
                    for (ushort chunkIndex = 0; ; ++chunkIndex)
                    {
                        bytesRead = ChunkStream(fileStream, chunk, out chunkSourceFaulted);

                        if (chunkSourceFaulted)
                        {
                            return false;
                        }

                        if (bytesRead > 0)
                        {
                            // The same chunk buffer is reused on every iteration and only its
                            // first bytesRead bytes belong to this chunk. The payload is prepared
                            // right away, before the next read overwrites the buffer.
                            CmdDownloadFirmwareChunk cmdDLFWChunk = new CmdDownloadFirmwareChunk(chunkIndex, chunk, bytesRead);

                            if (!cmdDLFWChunk.PreparePayload())
                            {
                                return false;
                            }

                            _commands.Add(cmdDLFWChunk);
                        }

                        if (bytesRead < _chunkSize)
                        {
                            break;
                        }
                    }

                    // Prepare the CmdCompleteFirmwareDownload command
                    CmdCompleteFirmwareDownload cmdCompleteFWDl = new CmdCompleteFirmwareDownload();

                    if (!cmdCompleteFWDl.PreparePayload())
                    {
                        return false;
                    }

                    _commands.Add(cmdCompleteFWDl);
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a missing file, is logged and turned into a false return
                // rather than rethrown.
                EventLog.Instance.Log("{0}.PrepareCommands: \"{1}\"", GetType().Name, ex.Message);
                return false;
            }

            return true;
        }

        public override void LoadProperties()
        {

        }
    }
}
