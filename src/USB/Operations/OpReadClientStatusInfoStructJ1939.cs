/*
 * Reads the client's J1939 status information structure with a single command. The operation keeps
 * its own copy, exposed through J1939StatusInfo.
 */
using System;
using System.Collections.Generic;
using SelraNia.USB.Cmds;
using SelraNia.USB.Structures;

namespace SelraNia.USB.Operations
{
    public class OpReadClientStatusInfoStructJ1939 : OperationBase
    {
        CmdReadClientStatusInfoStructure_J1939 _readJ1939StatusInfoCmd;
        /// <summary>
        /// Created once and never reassigned, so the property always returns this same instance.
        /// </summary>
        StatusInfo_J1939 _j1939StatusInfo = new StatusInfo_J1939();

        public OpReadClientStatusInfoStructJ1939() { }

        public StatusInfo_J1939 J1939StatusInfo { get { return _j1939StatusInfo; } }

        public override bool PrepareCommands()
        {
            _commands = new List<BaseUSBCmd>();
            _readJ1939StatusInfoCmd = new CmdReadClientStatusInfoStructure_J1939();

            if (!_readJ1939StatusInfoCmd.PreparePayload())
                return false;

            _commands.Add(_readJ1939StatusInfoCmd);
            return true;
        }

        public override void LoadProperties()
        {
            // This copies into the held instance instead of replacing it, so J1939StatusInfo
            // returns the same object across loads. It requires PrepareCommands to have run first.
            _readJ1939StatusInfoCmd.J1939StatusInfo.CopyTo(_j1939StatusInfo);
        }
    }
}
