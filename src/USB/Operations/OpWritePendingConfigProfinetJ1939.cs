/*
 * Builds, without sending, the ordered command list that writes a Profinet and a J1939
 * configuration plus a compressed workspace file as a pending configuration update. _commands is
 * filled with start update, Profinet config, J1939 config, start workspace write, numbered chunks,
 * complete workspace write and commit. Each command's payload is prepared as it is added. The
 * configs are taken through CopyTo at construction; the workspace file is compressed only inside
 * PrepareCommands.
 */
namespace SelraNia.USB.Operations
{
    using System;
    using System.IO;
    using System.Text;

    using SelraNia.USB.Cmds;
    using SelraNia.USB.Structures;

    public class OpWritePendingConfigProfinetJ1939 : OperationCompressionBase
    {
        private Config_Profinet _profinetConfig = new Config_Profinet();
        private Config_J1939 _j1939Config = new Config_J1939();
        private string _workspaceFilePath;

        public OpWritePendingConfigProfinetJ1939(
            Config_Profinet profinetConfig, Config_J1939 j1939Config, string workspaceFilePath)
        {
            profinetConfig.CopyTo(ref _profinetConfig);
            j1939Config.CopyTo(ref _j1939Config);
            _workspaceFilePath = workspaceFilePath;
        }

        public override bool PrepareCommands()
        {
            // Replaced on each call. A false return leaves only the commands prepared so far, so
            // callers must not send a partial list.
            _commands = new System.Collections.Generic.List<BaseUSBCmd>();

            try
            {
                CmdStartPendingConfigUpdate startPendingConfigUpdate = new CmdStartPendingConfigUpdate();
                if (!startPendingConfigUpdate.PreparePayload())
                {
                    return false;
                }
                _commands.Add(startPendingConfigUpdate);

                CmdWritePendingConfigProfinet writePendingConfigProfinet = new CmdWritePendingConfigProfinet(
                    _profinetConfig);
                if (!writePendingConfigProfinet.PreparePayload())
                {
                    return false;
                }
                _commands.Add(writePendingConfigProfinet);

                CmdWritePendingConfigJ1939 writePendingConfigJ1939 = new CmdWritePendingConfigJ1939(
                    _j1939Config);
                if (!writePendingConfigJ1939.PreparePayload())
                {
                    return false;
                }
                _commands.Add(writePendingConfigJ1939);

                // If the compressed image is empty or larger than
                // PendingConfig_MaxWorkspaceFileSize, it is swapped for a placeholder below and
                // the file's contents are not sent.
                MemoryStream zippedImage = CompressFile(_workspaceFilePath);

                // do not send workspace with insufficient size.
                if (zippedImage.Length == 0 || zippedImage.Length > Resources.Constants.PendingConfig_MaxWorkspaceFileSize)
                {
                    // The prefix comes from GetType().Name, so a subclass would log under its own
                    // name.
                    EventLog.Instance.Log(
                        GetType().Name + ".PrepareCommands: Workspace file will not be stored "
                        + "on BridgeWay: Compressed size: {0}, Path: \"{1}\"",
                        zippedImage.Length, _workspaceFilePath);

                    zippedImage = new MemoryStream(); // empty set...
                    using (BinaryWriter writer = new BinaryWriter(zippedImage, Encoding.Default, true))
                    {
                        writer.Write(Resources.Constants.Config_WorkspaceFileUnused); // Dummy, non-zero length
                    }
                }

                // The size sent is that of the stream actually chunked, whether real or
                // placeholder, and the chunk size matches the readData buffer below.
                CmdPendingConfigStartWorkspaceWrite startWorkspaceWrite = new CmdPendingConfigStartWorkspaceWrite
                {
                    ImageSize = Convert.ToUInt32(zippedImage.Length),
                    ChunkSize = this._chunkSize
                };
                if (!startWorkspaceWrite.PreparePayload())
                {
                    return false;
                }
                _commands.Add(startWorkspaceWrite);

                ushort chunkNumber = 0;
                // Reused for every read; the copy made in each chunk command's constructor keeps
                // earlier chunks intact.
                byte[] readData = new byte[this._chunkSize];
                // Start chunking at the beginning; the placeholder writer left Position at the end
                // of its stream.
                zippedImage.Position = 0;
                ushort chunkDataLength;
                bool errorEncountered;
                // The loop ends on a 0 return or an error flag. Example: with _chunkSize 512 and
                // returns of 512 then 100, chunks 0 and 1 are queued and the 100-byte one breaks
                // out.
                while ((chunkDataLength = ChunkStream(zippedImage, readData, out errorEncountered)) > 0 && !errorEncountered)
                {
                    CmdPendingConfigWriteWorkspaceChunk writeWorkspaceChunk = new CmdPendingConfigWriteWorkspaceChunk(
                        chunkNumber, readData, chunkDataLength);
                    if (!writeWorkspaceChunk.PreparePayload())
                    {
                        return false;
                    }
                    _commands.Add(writeWorkspaceChunk);

                    // A short chunk marks the end of the image, so chunkNumber is not advanced
                    // past it.
                    if (chunkDataLength < this._chunkSize)
                    {
                        break;
                    }

                    chunkNumber++;
                }

                // A ChunkStream error discards the result even though chunk commands may already
                // be in the list.
                if (errorEncountered)
                {
                    return false;
                }

                CmdPendingConfigCompleteWorkspaceWrite completeWorkspaceWrite =
                    new CmdPendingConfigCompleteWorkspaceWrite();
                if (!completeWorkspaceWrite.PreparePayload())
                {
                    return false;
                }
                _commands.Add(completeWorkspaceWrite);

                CmdCommitPendingConfigUpdate commitPendingConfigUpdate = new CmdCommitPendingConfigUpdate();
                if (!commitPendingConfigUpdate.PreparePayload())
                {
                    return false;
                }
                _commands.Add(commitPendingConfigUpdate);
            }
            catch (Exception ex)
            {
                EventLog.Instance.Log(
                    GetType().Name + ".PrepareCommands: \"{0}\"", ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Nothing from the replies is read back into this operation.
        /// </summary>
        public override void LoadProperties()
        {
        }
    }
}
