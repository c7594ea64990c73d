/*
 * Wraps a single client error-code read command as an operation. LoadProperties copies the
 * command's ClientErrorCode byte into the public property.
 */
using System.Collections.Generic;
using SelraNia.USB.Cmds;

namespace SelraNia.USB.Operations
{
    public class OpReadClientErrorCode : OperationBase
    {
        CmdReadClientErrorCode _readErrorCode;

        public OpReadClientErrorCode() { }

        public byte ClientErrorCode { get; set; }

        public override bool PrepareCommands()
        {
            _commands = new List<BaseUSBCmd>();
            _readErrorCode = new CmdReadClientErrorCode();
            // On a failed payload preparation, this returns false and leaves _commands empty.
            if (!_readErrorCode.PreparePayload())
                return false;

            _commands.Add(_readErrorCode);
            return true;
        }

        public override void LoadProperties()
        {
            ClientErrorCode = _readErrorCode.ClientErrorCode;
        }
    }
}
