/*
 * Reads the pending Ethernet and DeviceNet configurations and, when a workspace image is expected,
 * a compressed pending workspace image, as one ordered batch of USB commands. The constructor
 * computes the number of workspace chunks from the image size and chunk size. PrepareCommands
 * queues the Ethernet read and the DeviceNet read, then, for a nonzero count, a start-workspace
 * command, one chunk read per index and a complete-workspace command. LoadProperties wraps the
 * responses as ServerConfig and ClientConfig and joins the chunks into CompressedWorkspaceFile. It
 * reads the commands PrepareCommands created, so the two calls must come in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SelraNia.USB.Cmds;
using SelraNia.USB.Structures;

namespace SelraNia.USB.Operations
{
    public class OpReadPendingConfigEnetDnet : OperationBase
    {
        private UInt32 _expectedImageSize;
        private UInt16 _expectedChunkSize;
        /// <summary>
        /// This is the image size over the chunk size, rounded up, or 0 if either is 0. At 0, no
        /// workspace commands are queued and none are read back.
        /// </summary>
        private UInt32 _chunksNeeded;
        private CmdReadPendingConfigEthernet _readPendingEthernet;
        private CmdReadPendingConfigDeviceNet _readPendingDeviceNet;
        private CmdPendingConfigStartWorkspaceRead _startReadWorkspace;
        private CmdReadPendingConfigWorkspaceChunk[] _readWorkspaceChunk;
        private CmdPendingConfigCompleteWorkspaceRead _completeReadWorkspace;
        /// <summary>
        /// These are initialized empty so the getters never return null. LoadProperties replaces
        /// the instances, so a stream fetched before loading keeps its old, empty content.
        /// </summary>
        private MemoryStream _serverConfig = new MemoryStream();
        private MemoryStream _clientConfig = new MemoryStream();
        private MemoryStream _compressedWorkspaceFile = new MemoryStream();

        public OpReadPendingConfigEnetDnet(UInt32 imageSize, UInt16 chunkSize)
        {
            _expectedImageSize = imageSize;
            _expectedChunkSize = chunkSize;
            _chunksNeeded = 0;
            if(_expectedImageSize != 0 && _expectedChunkSize != 0)
            {
                // Rounding up covers a partial final chunk. For example, 1000 bytes in 512-byte
                // chunks gives (1000 + 511) / 512 = 2 chunks.
                _chunksNeeded = (_expectedImageSize + _expectedChunkSize - 1) / _expectedChunkSize;
            }
        }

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

        public override Boolean PrepareCommands()
        {
            _commands = new List<BaseUSBCmd>();

            // Exceptions are logged under the runtime type name and reported as false. An early
            // false leaves _commands holding only the commands added so far.
            try
            {
                _readPendingEthernet = new CmdReadPendingConfigEthernet();
                if (!_readPendingEthernet.PreparePayload())
                {
                    return false;
                }
                _commands.Add(_readPendingEthernet);

                _readPendingDeviceNet = new CmdReadPendingConfigDeviceNet();
                if (!_readPendingDeviceNet.PreparePayload())
                {
                    return false;
                }
                _commands.Add(_readPendingDeviceNet);

                if (_chunksNeeded > 0)
                {
                    _startReadWorkspace = new CmdPendingConfigStartWorkspaceRead();
                    if (!_startReadWorkspace.PreparePayload())
                    {
                        return false;
                    }
                    _commands.Add(_startReadWorkspace);

                    // Chunk commands are created for indices 0 to _chunksNeeded - 1 and are queued
                    // in order between the start and complete commands.
                    _readWorkspaceChunk = new CmdReadPendingConfigWorkspaceChunk[_chunksNeeded];
                    for (UInt16 i = 0; i < _chunksNeeded; ++i)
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
            catch (Exception e)
            {
                EventLog.Instance.Log(GetType().Name + ".PrepareCommands: \"{0}\"", e.Message);

                return false;
            }
        }

        public override void LoadProperties()
        {
            _serverConfig = new MemoryStream(_readPendingEthernet.ResponsePayload.ToArray());
            _clientConfig = new MemoryStream(_readPendingDeviceNet.ResponsePayload.ToArray());
            if (_chunksNeeded > 0)
            {
                // The chunk commands are passed in index order. With no chunks,
                // CompressedWorkspaceFile stays the empty initial stream.
                _compressedWorkspaceFile = CmdReadConfigWorkspaceChunk.ChunksToMemoryStream(_readWorkspaceChunk);
            }
        }
    }
}
