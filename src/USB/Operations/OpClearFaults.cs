/*
 * Builds an operation made of a single clear-faults command. PrepareCommands returns false if that
 * command's payload cannot be prepared, and nothing is read back afterwards, so LoadProperties
 * does nothing.
 */
using System.Collections.Generic;

using SelraNia.USB.Cmds;

namespace SelraNia.USB.Operations
{
    public class OpClearFaults : OperationBase
    {
        private CmdClearFaults _clearFaultsCmd;

        public OpClearFaults()
            : base()
        {

        }

        public override bool PrepareCommands()
        {
            _commands = new List<BaseUSBCmd>();

            _clearFaultsCmd = new CmdClearFaults();
            if (!_clearFaultsCmd.PreparePayload())
            {
                return false;
            }

            _commands.Add(_clearFaultsCmd);

            return true;
        }

        public override void LoadProperties()
        {
        }
    }
}
