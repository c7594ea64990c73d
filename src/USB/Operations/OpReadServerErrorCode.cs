/*
 * Queues a single command that reads the server error code and, once that command has run, copies
 * the returned byte into ServerErrorCode.
 */
using System;
using System.Collections.Generic;
using SelraNia.USB.Cmds;

namespace SelraNia.USB.Operations
{
    public class OpReadServerErrorCode : OperationBase
    {
        CmdReadServerErrorCode _readErrorCode;

        public OpReadServerErrorCode()
        {
        }

        public Byte ServerErrorCode
        {
            get;
            set;
        }

        public override bool PrepareCommands()
        {
            _commands = new List<BaseUSBCmd>();

            _readErrorCode = new CmdReadServerErrorCode();
            // If the payload cannot be prepared, the method returns false and leaves the list
            // empty.
            if (!_readErrorCode.PreparePayload()) return false;
            _commands.Add(_readErrorCode);

            return true;
        }

        public override void LoadProperties()
        {
            // ServerErrorCode stays at its default of zero until this runs.
            ServerErrorCode = _readErrorCode.ServerErrorCode;
        }
    }
}
