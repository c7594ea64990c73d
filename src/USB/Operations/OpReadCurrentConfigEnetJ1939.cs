/*
 * Reads the current Ethernet and J1939 configurations and, if an image size was given, a
 * compressed workspace image, as one ordered batch of USB commands. The constructor computes how
 * many workspace chunks to request. PrepareCommands queues the Ethernet read and the J1939 read,
 * then, for a nonzero chunk count, a start-workspace command, each chunk read and a
 * complete-workspace command. LoadProperties turns the Ethernet response into ServerConfig, the
 * J1939 response into ClientConfig and the chunks into CompressedWorkspaceFile. It uses the
 * command fields set by PrepareCommands, so it must not be called before them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SelraNia.USB.Cmds;
using SelraNia.USB.Structures;

namespace SelraNia.USB.Operations
{
    public class OpReadCurrentConfigEnetJ1939 : OperationBase
    {
        private UInt32 _expectedImageSize;
        private UInt16 _expectedChunkSize;
        /// <summary>
        /// This is 0 when the image size or the chunk size is 0, and otherwise their quotient
        /// rounded up. Both PrepareCommands and LoadProperties skip all workspace work at 0.
        /// </summary>
        private UInt32 _chunksNeeded;
        private CmdReadCurrentConfigEthernet _readCurrentEthernet;
        private CmdReadCurrentConfigJ1939 _readCurrentJ1939;
        private CmdCurrentConfigStartWorkspaceRead _startReadWorkspace;
        private CmdReadCurrentConfigWorkspaceChunk[] _readWorkspaceChunk;
        private CmdCurrentConfigCompleteWorkspaceRead _completeReadWorkspace;
        /// <summary>
        /// These are initialized empty so the getters are never null. LoadProperties assigns new
        /// streams, so references taken before loading still point to the empty ones.
        /// </summary>
        private MemoryStream _serverConfig = new MemoryStream();
        private MemoryStream _clientConfig = new MemoryStream();
        private MemoryStream _compressedWorkspaceFile = new MemoryStream();

        public OpReadCurrentConfigEnetJ1939(UInt32 imageSize, UInt16 chunkSize)
        {
            _expectedImageSize = imageSize;
            _expectedChunkSize = chunkSize;
            _chunksNeeded = 0;
            if(_expectedImageSize != 0 && _expectedChunkSize != 0)
            {
                // The division rounds up. For example, 512 bytes in 256-byte chunks gives (512 +
                // 255) / 256 = 2, and 513 bytes gives 3.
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

            // Exceptions thrown while building commands are logged with the runtime type name and
            // turned into false. A false return at any step leaves the commands queued before it
            // in _commands.
            try
            {
                _readCurrentEthernet = new CmdReadCurrentConfigEthernet();
                if (!_readCurrentEthernet.PreparePayload())
                {
                    return false;
                }
                _commands.Add(_readCurrentEthernet);

                _readCurrentJ1939 = new CmdReadCurrentConfigJ1939();
                if (!_readCurrentJ1939.PreparePayload())
                {
                    return false;
                }
                _commands.Add(_readCurrentJ1939);

                if (_chunksNeeded > 0)
                {
                    _startReadWorkspace = new CmdCurrentConfigStartWorkspaceRead();
                    if (!_startReadWorkspace.PreparePayload())
                    {
                        return false;
                    }
                    _commands.Add(_startReadWorkspace);

                    // Each chunk command gets its index, from 0 upward, and is queued in that
                    // order after the start command.
                    _readWorkspaceChunk = new CmdReadCurrentConfigWorkspaceChunk[_chunksNeeded];
                    for (UInt16 i = 0; i < _chunksNeeded; ++i)
                    {
                        _readWorkspaceChunk[i] = new CmdReadCurrentConfigWorkspaceChunk(i);
                        if (!_readWorkspaceChunk[i].PreparePayload())
                        {
                            return false;
                        }
                        _commands.Add(_readWorkspaceChunk[i]);
                    }

                    _completeReadWorkspace = new CmdCurrentConfigCompleteWorkspaceRead();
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
            _serverConfig = new MemoryStream(_readCurrentEthernet.ResponsePayload.ToArray());
            _clientConfig = new MemoryStream(_readCurrentJ1939.ResponsePayload.ToArray());
            if (_chunksNeeded > 0)
            {
                // The chunk commands go in index order. With no chunks, CompressedWorkspaceFile
                // keeps its empty initial stream.
                _compressedWorkspaceFile = CmdReadConfigWorkspaceChunk.ChunksToMemoryStream(_readWorkspaceChunk);
            }
        }
    }
}
