/*
 * Reads the client's DeviceNet status information structure with a single command. The operation
 * keeps its own copy, exposed through DeviceNetStatusInfo.
 */
using System;
using System.Collections.Generic;
using SelraNia.USB.Cmds;
using SelraNia.USB.Structures;

namespace SelraNia.USB.Operations
{
    public class OpReadClientStatusInfoStructDeviceNet : OperationBase
    {
        CmdReadClientStatusInfoStructure_DeviceNet _readDnetStatusInfoCmd;
        /// <summary>
        /// Created once and never reassigned, so the property always returns this same instance.
        /// </summary>
        StatusInfo_DeviceNet _dnetStatusInfo = new StatusInfo_DeviceNet();

        public OpReadClientStatusInfoStructDeviceNet() { }

        public StatusInfo_DeviceNet DeviceNetStatusInfo { get { return _dnetStatusInfo; } }

        public override bool PrepareCommands()
        {
            _commands = new List<BaseUSBCmd>();
            _readDnetStatusInfoCmd = new CmdReadClientStatusInfoStructure_DeviceNet();

            if (!_readDnetStatusInfoCmd.PreparePayload())
                return false;

            _commands.Add(_readDnetStatusInfoCmd);
            return true;
        }

        public override void LoadProperties()
        {
            // This copies into the held instance instead of replacing it, so DeviceNetStatusInfo
            // returns the same object across loads. It requires PrepareCommands to have run first.
            _readDnetStatusInfoCmd.DeviceNetStatusInfo.CopyTo(_dnetStatusInfo);
        }
    }
}
