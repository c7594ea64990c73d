/*
 * Wraps a single client status read command as an operation. LoadProperties copies the command's
 * Status byte into ClientStatus.
 */
using System.Collections.Generic;
using SelraNia.USB.Cmds;

namespace SelraNia.USB.Operations
{
    public class OpReadClientStatus : OperationBase
    {
        CmdReadClientStatus _readStatus;
        public OpReadClientStatus() { }

        public byte ClientStatus { get; set; }

        public override bool PrepareCommands()
        {
            _commands = new List<BaseUSBCmd>();
            _readStatus = new CmdReadClientStatus();
            if (!_readStatus.PreparePayload())
                return false;

            _commands.Add(_readStatus);
            return true;
        }

        public override void LoadProperties()
        {
            // This relies on PrepareCommands having assigned _readStatus; otherwise it throws a
            // NullReferenceException.
            ClientStatus = _readStatus.Status;
        }
    }
}
