/*
 * Queues one command that reads the Ethernet server status structure and, after the command has
 * run, copies the structure into a field owned by this operation. The EthernetStatusInfo getter
 * exposes that field.
 */
using System;
using System.Collections.Generic;
using SelraNia.USB.Cmds;
using SelraNia.USB.Structures;

namespace SelraNia.USB.Operations
{
    public class OpReadServerStatusInfoStructEthernet : OperationBase
    {
        CmdReadServerStatusInfoStructure_Ethernet _readEthernetStatusInfoCmd;

        /// <summary>
        /// The field is created at declaration so LoadProperties has an instance to pass by ref to
        /// CopyTo.
        /// </summary>
        private StatusInfo_Ethernet _ethernetStatusInfo = new StatusInfo_Ethernet();

        public OpReadServerStatusInfoStructEthernet()
        {
        }

        public StatusInfo_Ethernet EthernetStatusInfo
        {
            get
            {
                return _ethernetStatusInfo;
            }
        }

        public override bool PrepareCommands()
        {
            _commands = new List<BaseUSBCmd>();

            _readEthernetStatusInfoCmd = new CmdReadServerStatusInfoStructure_Ethernet();
            if (!_readEthernetStatusInfoCmd.PreparePayload()) return false;
            _commands.Add(_readEthernetStatusInfoCmd);

            return true;
        }

        public override void LoadProperties()
        {
            // This needs PrepareCommands to have run first, because it reads the command field.
            _readEthernetStatusInfoCmd.EthernetStatusInfo.CopyTo(ref _ethernetStatusInfo);
        }
    }
}
