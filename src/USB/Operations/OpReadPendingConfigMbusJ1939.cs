/*
 * Builds a command sequence that reads the pending Modbus and J1939 configuration and, when both
 * an image size and a chunk size are given, the pending workspace file in numbered chunks. The
 * constructor sets the chunk count. PrepareCommands queues the commands and keeps references to
 * them. LoadProperties copies their response payloads into the three public streams.
 * LoadProperties reads the command fields directly, so it relies on PrepareCommands having run and
 * on those commands having received responses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using SelraNia.USB.Cmds;

namespace SelraNia.USB.Operations
{
    public class OpReadPendingConfigMbusJ1939 : OperationBase
    {
        #region Private Properties
        /// <summary>
        /// Empty streams are the values the getters return until LoadProperties swaps in the
        /// received data; the workspace stream stays empty when no chunks are read.
        /// </summary>
        private MemoryStream _serverConfig = new MemoryStream();
        private MemoryStream _clientConfig = new MemoryStream();
        private MemoryStream _compressedWorkspaceFile = new MemoryStream();
        private UInt32 _expectedImageSize;
        private UInt16 _expectedChunkSize;
        /// <summary>
        /// A count of zero means no workspace start, chunk or complete commands are queued.
        /// </summary>
        private UInt32 _chunksNeeded;
        CmdReadPendingConfigModbus _readPendingModbus;
        CmdReadPendingConfigJ1939 _readPendingJ1939;
        CmdPendingConfigStartWorkspaceRead _startReadWorkspace;
        CmdReadPendingConfigWorkspaceChunk[] _readWorkspaceChunk;
        CmdPendingConfigCompleteWorkspaceRead _completeReadWorkspace;
        #endregion

        #region Constructors
        public OpReadPendingConfigMbusJ1939(UInt32 imageSize, UInt16 chunkSize)
        {
            _expectedImageSize = imageSize;
            _expectedChunkSize = chunkSize;

            _chunksNeeded = 0;

            // If either size is zero the count stays zero, which also prevents a division by zero
            // below.
            if (_expectedImageSize != 0 && _expectedChunkSize != 0)
            {
                // This rounds up, so a trailing partial chunk is still read: 1000 bytes in
                // 256-byte chunks gives (1000 + 255) / 256 = 4.
                _chunksNeeded = (_expectedImageSize + _expectedChunkSize - 1) / _expectedChunkSize;
            }
        }
        #endregion

        public MemoryStream ServerConfig
        {
            get { return _serverConfig; }
        }

        public MemoryStream ClientConfig
        {
            get { return _clientConfig; }
        }

        public MemoryStream CompressedWorkspaceFile
        {
            get { return _compressedWorkspaceFile; }
        }

        public override bool PrepareCommands()
        {
            // A new list is built on each call; an early false return leaves only the commands
            // added before the failing PreparePayload.
            _commands = new List<BaseUSBCmd>();

            try
            {
                _readPendingModbus = new CmdReadPendingConfigModbus();
                if (!_readPendingModbus.PreparePayload())
                {
                    return false;
                }
                _commands.Add(_readPendingModbus);

                _readPendingJ1939 = new CmdReadPendingConfigJ1939();
                if (!_readPendingJ1939.PreparePayload())
                {
                    return false;
                }
                _commands.Add(_readPendingJ1939);

                // The chunk reads are bracketed by the workspace start and complete commands, with
                // indexes running from 0 to _chunksNeeded - 1.
                if (_chunksNeeded > 0)
                {
                    _startReadWorkspace = new CmdPendingConfigStartWorkspaceRead();
                    if (!_startReadWorkspace.PreparePayload())
                    {
                        return false;
                    }
                    _commands.Add(_startReadWorkspace);

                    _readWorkspaceChunk = new CmdReadPendingConfigWorkspaceChunk[_chunksNeeded];
                    for (UInt16 i = 0; i < _chunksNeeded; i++)
                    {
                        _readWorkspaceChunk[i] = new CmdReadPendingConfigWorkspaceChunk(i);
                        if (!_readWorkspaceChunk[i].PreparePayload())
                        {
                            return false;
                        }
                        _commands.Add(_readWorkspaceChunk[i]);
                    }

                    _completeReadWorkspace = new CmdPendingConfigCompleteWorkspaceRead();
                    if (!_completeReadWorkspace.PreparePayload())
                    {
                        return false;
                    }
                    _commands.Add(_completeReadWorkspace);
                }
                return true;
            }
            catch (Exception ex)
            {
                EventLog.Instance.Log(GetType().Name + ".PrepareCommands: \"{0}\"", ex.Message); return false;
            }
        }

        public override void LoadProperties()
        {
            // Each response payload is copied into a fresh stream, replacing the empty ones from
            // construction.
            _serverConfig = new MemoryStream(_readPendingModbus.ResponsePayload.ToArray());
            _clientConfig = new MemoryStream(_readPendingJ1939.ResponsePayload.ToArray());

            // This matches the condition in PrepareCommands, so the chunk array is read only when
            // it exists.
            if (_chunksNeeded > 0)
            {
                _compressedWorkspaceFile = CmdReadConfigWorkspaceChunk.ChunksToMemoryStream(_readWorkspaceChunk);
            }
        }
    }
}
