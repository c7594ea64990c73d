/*
 * Sends a requested run/idle state in a single command and, after that command has run, stores the
 * run/idle state the command reports. RequestedRunIdleState is the input and RunIdleState is the
 * result.
 */
using System;
using System.Collections.Generic;
using SelraNia.USB.Cmds;

namespace SelraNia.USB.Operations
{
    public class OpSetRunIdleState : OperationBase
    {
        public OpSetRunIdleState()
        {
        }

        private Byte _requestedRunIdleState;
        /// <summary>
        /// Starts as RunIdle_NotDetected so a caller can tell no reply has been loaded yet.
        /// </summary>
        private Byte _runIdleState = Resources.Constants.RunIdle_NotDetected;

        /// <summary>
        /// This must be set before PrepareCommands, which passes the value to the command's
        /// constructor.
        /// </summary>
        public Byte RequestedRunIdleState
        {
            get { return _requestedRunIdleState; }
            set { _requestedRunIdleState = value; }
        }

        public Byte RunIdleState
        {
            get { return _runIdleState; }
            set { _runIdleState = value; }
        }


        CmdSetRunIdleState _setRunIdleState;

        public override bool PrepareCommands()
        {
            _commands = new List<BaseUSBCmd>();

            _setRunIdleState = new CmdSetRunIdleState(_requestedRunIdleState);
            if (!_setRunIdleState.PreparePayload()) return false;
            _commands.Add(_setRunIdleState);

            return true;
        }

        public override void LoadProperties()
        {
            // This overwrites the RunIdle_NotDetected starting value with the state the command
            // reports.
            RunIdleState = _setRunIdleState.GetRunIdleState;
        }
    }
}
