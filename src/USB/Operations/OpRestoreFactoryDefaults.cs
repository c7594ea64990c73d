/*
 * Queues a single factory defaults command; no result is read back from it.
 */
using System.Collections.Generic;
using SelraNia.USB.Cmds;

namespace SelraNia.USB.Operations
{
    public class OpRestoreFactoryDefaults : OperationBase
    {
        CmdFactoryDefaults _defaultsCmd;

        public OpRestoreFactoryDefaults()
        {
        }

        public override bool PrepareCommands()
        {
            _commands = new List<BaseUSBCmd>();

            _defaultsCmd = new CmdFactoryDefaults();
            if (!_defaultsCmd.PreparePayload()) return false;
            _commands.Add(_defaultsCmd);

            return true;
        }

        /// <summary>
        /// This is left empty because the operation has no properties to fill from a response.
        /// </summary>
        public override void LoadProperties()
        {
        }
    }
}
