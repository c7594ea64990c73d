/*
 * Wraps a single major-fault read command as an operation. PrepareCommands builds and queues the
 * command, and LoadProperties afterward copies the command's MajorFault byte into the public
 * property.
 */
using System.Collections.Generic;
using SelraNia.USB.Cmds;
using SelraNia.USB.Structures;

namespace SelraNia.USB.Operations
{
    public class OpGetMajorFault : OperationBase
    {
        CmdGetMajorFault _getMajorFaultCmd;

        public OpGetMajorFault() { }

        public byte MajorFault { get; set; }

        public override bool PrepareCommands()
        {
            _commands = new List<BaseUSBCmd>();
            _getMajorFaultCmd = new CmdGetMajorFault();
            // If the payload cannot be prepared, this returns false and leaves _commands empty.
            if (!_getMajorFaultCmd.PreparePayload())
                return false;

            _commands.Add(_getMajorFaultCmd);
            return true;
        }

        public override void LoadProperties()
        {
            MajorFault = _getMajorFaultCmd.MajorFault;
        }
    }
}
