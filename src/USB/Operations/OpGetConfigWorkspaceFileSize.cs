/*
 * Base for queries that read a workspace's image size and chunk size by sending a start-read
 * command followed by a complete-read command. A subclass assigns both commands and fills
 * ImageSize and ChunkSize in LoadProperties.
 */
using System;
using System.Collections.Generic;

using SelraNia.USB.Cmds;

namespace SelraNia.USB.Operations
{
    public class OpGetConfigWorkspaceFileSize : OperationBase
    {
        protected BaseUSBCmd _startReadCmd;
        protected BaseUSBCmd _completeReadCmd;

        public OpGetConfigWorkspaceFileSize()
            : base()
        {

        }

        public uint ImageSize   { get; set; }
        public UInt16 ChunkSize    { get; set; }


        public override bool PrepareCommands()
        {
            _commands = new List<BaseUSBCmd>();

            // Both commands must already be assigned by a subclass constructor. Both payloads are
            // prepared before either is queued.
            if (!_startReadCmd.PreparePayload() || !_completeReadCmd.PreparePayload())
            {
                return false;
            }

            _commands.Add(_startReadCmd);
            _commands.Add(_completeReadCmd);
            return true;
        }
    }
}
