/*
 * Queues one command that reads the Profinet server status structure and, after the command has
 * run, copies the structure into a field owned by this operation. The ProfinetStatusInfo getter
 * exposes that field.
 */
using System;
using System.Collections.Generic;
using SelraNia.USB.Cmds;
using SelraNia.USB.Structures;

namespace SelraNia.USB.Operations
{
    public class OpReadServerStatusInfoStructProfinet : OperationBase
    {
        CmdReadServerStatusInfoStructure_Profinet _readProfinetStatusInfoCmd;

        /// <summary>
        /// The field is created at declaration so LoadProperties has an instance to pass by ref to
        /// CopyTo.
        /// </summary>
        private StatusInfo_Profinet _profinetStatusInfo = new StatusInfo_Profinet();

        public OpReadServerStatusInfoStructProfinet()
        {
        }

        public StatusInfo_Profinet ProfinetStatusInfo
        {
            get
            {
                return _profinetStatusInfo;
            }
        }

        public override bool PrepareCommands()
        {
            _commands = new List<BaseUSBCmd>();

            _readProfinetStatusInfoCmd = new CmdReadServerStatusInfoStructure_Profinet();
            if (!_readProfinetStatusInfoCmd.PreparePayload()) return false;
            _commands.Add(_readProfinetStatusInfoCmd);

            return true;
        }

        public override void LoadProperties()
        {
            // This depends on PrepareCommands having set the command field.
            _readProfinetStatusInfoCmd.ProfinetStatusInfo.CopyTo(ref _profinetStatusInfo);
        }
    }
}
