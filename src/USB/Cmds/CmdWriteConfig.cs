/*
 * Sends an Ethernet or J1939 configuration to the device as pending config, with no reply payload
 * expected. Each command holds its own configuration structure. That structure is filled through
 * CopyTo in the parameter constructor, or left at its default values by the parameterless one.
 * PreparePayload serializes the structure into the request buffer with its Save method. An
 * exception from Save is logged and makes PreparePayload return false.
 */
using SelraNia.USB.Structures;
using System;

namespace SelraNia.USB.Cmds
{
    /// <summary>
    /// Allows host to write validated Ethernet config to device.
    /// </summary>
    public class CmdWritePendingConfigEthernet : BaseExpectsEmptyResponse
    {
        /// <summary>
        /// Because this is default-constructed, the parameterless constructor sends default
        /// configuration values.
        /// </summary>
        private Config_Ethernet _ethernetConfiguration = new Config_Ethernet();

        public CmdWritePendingConfigEthernet()
        {
            _command = Resources.Constants.BwCmd_WritePendingConfig_Ethernet;
        }


        public CmdWritePendingConfigEthernet(Config_Ethernet ethernetConfiguration)
        {
            _command = Resources.Constants.BwCmd_WritePendingConfig_Ethernet;

            // The field is handed by ref, so CopyTo fills or replaces this command's own
            // structure.
            ethernetConfiguration.CopyTo(ref _ethernetConfiguration);
        }

        /// <summary>
        /// Prepares the request payload.
        /// </summary>
        public override bool PreparePayload()
        {
            var returnValue = false;

            InitPayloadBuffers();

            try
            {
                // The byte layout of the request is decided entirely by Config_Ethernet.Save.
                _ethernetConfiguration.Save(_requestPayload);
                returnValue = true;
            }
            catch (Exception ex)
            {
                EventLog.Instance.Log("{0}.PreparePayload: \"{1}\"", GetType().Name, ex.Message);
            }

            return returnValue;
        }    
    }

    /// <summary>
    /// Allows host to write validated J1939 config to device.
    /// </summary>
    public class CmdWritePendingConfigJ1939 : BaseExpectsEmptyResponse
    {
        private Config_J1939 _j1939Configuration = new Config_J1939();

        public CmdWritePendingConfigJ1939()
        {
            _command = Resources.Constants.BwCmd_WritePendingConfig_J1939;
        }


        public CmdWritePendingConfigJ1939(Config_J1939 j1939Configuration)
        {
            _command = Resources.Constants.BwCmd_WritePendingConfig_J1939;

            // As with Ethernet, the J1939 structure is populated through CopyTo by ref.
            j1939Configuration.CopyTo(ref _j1939Configuration);
        }

        /// <summary>
        /// Prepares the request payload.
        /// </summary>
        public override bool PreparePayload()
        {
            var returnValue = false;

            InitPayloadBuffers();

            try
            {
                // Config_J1939.Save decides the request bytes; a throw leaves returnValue false.
                _j1939Configuration.Save(_requestPayload);
                returnValue = true;
            }
            catch (Exception ex)
            {
                EventLog.Instance.Log("{0}.PreparePayload: \"{1}\"", GetType().Name, ex.Message);
            }

            return returnValue;
        }    
    }   

}
