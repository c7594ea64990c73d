/*
 * Reads the current Ethernet configuration with one CmdReadCurrentConfigEthernet command.
 * PrepareCommands queues that command, and it logs and returns false if preparation throws.
 * LoadProperties copies the command's EthernetConfig into the Config_Ethernet that this operation
 * exposes.
 */
using System;
using System.Collections.Generic;
using SelraNia.USB.Cmds;
using SelraNia.USB.Structures;

namespace SelraNia.USB.Operations
{
    public class OpReadCurrentConfigEnet : OperationBase
    {
        private CmdReadCurrentConfigEthernet _readCurrentEthernet;
        /// <summary>
        /// Created up front, so EthernetConfig never returns null, even before LoadProperties has
        /// run.
        /// </summary>
        private Config_Ethernet _ethernetConfig = new Config_Ethernet();

        public OpReadCurrentConfigEnet()
        {
        }

        public Config_Ethernet EthernetConfig
        {
            get { return _ethernetConfig; }
        }

        public override Boolean PrepareCommands()
        {
            _commands = new List<BaseUSBCmd>();

            try
            {
                _readCurrentEthernet = new CmdReadCurrentConfigEthernet();
                if (!_readCurrentEthernet.PreparePayload())
                {
                    return false;
                }
                _commands.Add(_readCurrentEthernet);

                return true;
            }
            catch (Exception e)
            {
                EventLog.Instance.Log("OpReadCurrentConfigEnet.PrepareCommands: \"{0}\"", e.Message);

                return false;
            }
        }

        public override void LoadProperties()
        {
            // The field is passed by ref, so CopyTo may either fill this instance or replace it
            // with another one. A reference taken from EthernetConfig before loading may therefore
            // not show the loaded values.
            _readCurrentEthernet.EthernetConfig.CopyTo(ref _ethernetConfig);
        }
    }
}
