/*
 * Builds the full sequence for writing a pending configuration. It starts the update, writes the
 * Ethernet and DeviceNet settings, sends a compressed workspace file in numbered chunks, completes
 * the workspace write and then commits the update. The compression helpers and _chunkSize come
 * from the base class. The constructor copies the configurations into fields, and PrepareCommands
 * queues every command in that order. If compression produces nothing usable, a placeholder value
 * is sent in place of the workspace. LoadProperties has nothing to read back.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using SelraNia.USB.Cmds;
using SelraNia.USB.Structures;

namespace SelraNia.USB.Operations
{
    public class OpWritePendingConfigEnetDnet : OperationCompressionBase
    {
        private string _workspaceFilePath;

        /// <summary>
        /// These fields are created at declaration so the constructor has target instances for
        /// CopyTo.
        /// </summary>
        private Config_Ethernet _ethernetConfig = new Config_Ethernet();
        private Config_DeviceNet _dnetConfig = new Config_DeviceNet();


        public OpWritePendingConfigEnetDnet(Config_Ethernet ethernetConfig, Config_DeviceNet dnetConfig, string workspaceFilePath)
        {
            ethernetConfig.CopyTo(ref _ethernetConfig);
            dnetConfig.CopyTo(ref _dnetConfig);
            _workspaceFilePath = workspaceFilePath;
        }

        public override bool PrepareCommands()
        {
            _commands = new List<BaseUSBCmd>();

            try
            {
                CmdStartPendingConfigUpdate startCmd = new CmdStartPendingConfigUpdate();
                if (!startCmd.PreparePayload()) return false;
                _commands.Add(startCmd);

                CmdWritePendingConfigEthernet enetCmd = new CmdWritePendingConfigEthernet(_ethernetConfig);
                if (!enetCmd.PreparePayload()) return false;
                _commands.Add(enetCmd);

                CmdWritePendingConfigDeviceNet dnetCmd = new CmdWritePendingConfigDeviceNet(_dnetConfig);
                if (!dnetCmd.PreparePayload()) return false;
                _commands.Add(dnetCmd);

                MemoryStream compressedStream = CompressFile(_workspaceFilePath);
                // An empty or oversized compressed workspace is replaced by a stream holding only
                // the Config_WorkspaceFileUnused value, so the workspace start, chunk and complete
                // commands are still sent.
                if (compressedStream.Length == 0 || compressedStream.Length > Resources.Constants.PendingConfig_MaxWorkspaceFileSize)
                {
                    EventLog.Instance.Log(GetType().Name + ".PrepareCommands: Workspace file will not be stored on BridgeWay: Compressed size: {0}, Path: \"{1}\""
                        , compressedStream.Length, _workspaceFilePath);
                    compressedStream = new MemoryStream();
                    // Passing leaveOpen as true keeps compressedStream usable after the writer is
                    // disposed at the end of the using block.
                    using (BinaryWriter writer = new BinaryWriter(compressedStream, Encoding.Default, true))
                    {
                        writer.Write(Resources.Constants.Config_WorkspaceFileUnused);
                    }
                }

                CmdPendingConfigStartWorkspaceWrite startWorkspaceCommand = new CmdPendingConfigStartWorkspaceWrite();
                // Convert.ToUInt32 throws OverflowException for a length outside the UInt32 range,
                // which the catch below logs before returning false.
                startWorkspaceCommand.ImageSize = Convert.ToUInt32(compressedStream.Length);
                startWorkspaceCommand.ChunkSize = _chunkSize;
                if (!startWorkspaceCommand.PreparePayload()) return false;
                _commands.Add(startWorkspaceCommand);

                // Send the workspace file in as many chunks as required
                bool chunkSourceFaulted;
                byte[] chunk = new byte[_chunkSize];
                // This rewinds the stream so chunking starts at the first byte, wherever
                // compression or the BinaryWriter left the position.
                compressedStream.Position = 0;
                ushort chunkId = 0;
                while (true)
                {
                    UInt16 bytesRead = ChunkStream(compressedStream, chunk, out chunkSourceFaulted);

                    // ChunkStream reports an error through chunkSourceFaulted being true.
                    if (chunkSourceFaulted == true)
                    {
                        return false;
                    }
                    // A zero count occurs when the data length is an exact multiple of _chunkSize;
                    // no empty chunk command is queued in that case.
                    if (bytesRead > 0)
                    {
                        CmdPendingConfigWriteWorkspaceChunk cmdWorkspaceChunk;
                        cmdWorkspaceChunk = new CmdPendingConfigWriteWorkspaceChunk(chunkId, chunk, bytesRead);
                        if (!cmdWorkspaceChunk.PreparePayload()) return false;
                        _commands.Add(cmdWorkspaceChunk);
                    }
                    // If ChunkStream returns 256, 256 and then 88 for a 600-byte stream with
                    // 256-byte chunks, chunks 0, 1 and 2 are queued; for exactly 512 bytes, the
                    // third read returns 0 and only chunks 0 and 1 are queued.
                    if (bytesRead < _chunkSize) break; // We reached the end of the stream
                    chunkId++;
                }

                // And then complete the update sequence
                CmdPendingConfigCompleteWorkspaceWrite completeWorkspaceCommand = new CmdPendingConfigCompleteWorkspaceWrite();
                if (!completeWorkspaceCommand.PreparePayload()) return false;
                _commands.Add(completeWorkspaceCommand);

                // The commit is queued last, after the workspace write has been completed.
                CmdCommitPendingConfigUpdate commitCmd = new CmdCommitPendingConfigUpdate();
                if (!commitCmd.PreparePayload()) return false;
                _commands.Add(commitCmd);

                return true;
            }
            catch (Exception ex)
            {
                EventLog.Instance.Log(GetType().Name + ".PrepareCommands: \"{0}\"", ex.Message); return false;
            }
        }

        public override void LoadProperties()
        {
        }
    }
}
