/*
 * Queries the device's RunIdleState with a single CmdGetRunIdleState command. PrepareCommands
 * builds a one-entry command list, and LoadProperties copies the command's RunIdleState into the
 * RunIdleState property. LoadProperties reads the command object that PrepareCommands creates, so
 * PrepareCommands must be called first.
 */
using System;
using System.Collections.Generic;
using SelraNia.USB.Cmds;

namespace SelraNia.USB.Operations
{
    public class OpGetRunIdleState : OperationBase
    {
        private CmdGetRunIdleState _getRunIdleState;
        /// <summary>
        /// Holds RunIdle_NotDetected until LoadProperties copies in the value the device reported.
        /// </summary>
        private Byte _runIdleState = Resources.Constants.RunIdle_NotDetected;

        public OpGetRunIdleState()
        {
        }

        public Byte RunIdleState
        {
            get
            {
                return _runIdleState;
            }

            set
            {
                _runIdleState = value;
            }
        }

        /// <summary>
        /// If the payload cannot be prepared, this returns false with an empty command list.
        /// Exceptions are not caught here, so they reach the caller.
        /// </summary>
        public override Boolean PrepareCommands()
        {
            _commands = new List<BaseUSBCmd>();

            _getRunIdleState = new CmdGetRunIdleState();
            if (!_getRunIdleState.PreparePayload())
            {
                return false;
            }
            _commands.Add(_getRunIdleState);

            return true;
        }

        public override void LoadProperties()
        {
            RunIdleState = _getRunIdleState.RunIdleState;
        }
    }
}
