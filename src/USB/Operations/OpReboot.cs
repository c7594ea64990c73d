/*
 * Queues a single reboot command; the operation reads nothing back.
 */
using System.Collections.Generic;
using SelraNia.USB.Cmds;

namespace SelraNia.USB.Operations
{
    public class OpReboot : OperationBase
    {
        CmdReboot _rebootCmd;

        public OpReboot()
        {
        }

        public override bool PrepareCommands()
        {
            _commands = new List<BaseUSBCmd>();

            _rebootCmd = new CmdReboot();
            if (!_rebootCmd.PreparePayload()) return false;
            _commands.Add(_rebootCmd);

            return true;
        }

        /// <summary>
        /// This is left empty because the operation exposes no result to load.
        /// </summary>
        public override void LoadProperties()
        {
        }
    }
}
