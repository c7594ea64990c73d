using SelraNia.USB.Structures;

namespace SelraNia.USB.Cmds
{
    /// <summary>
    /// Allows host to request pending Ethernet config from device.
    /// </summary>
    public class CmdReadPendingConfigEthernet : CmdReadConfigEthernet
    {
        /// <summary>
        /// Differs from the current variant only in its command code.
        /// </summary>
        public CmdReadPendingConfigEthernet() : base()
        {
            _command = Resources.Constants.BwCmd_ReadPendingConfig_Ethernet;
        }
    }

    /// <summary>
    /// Allows host to request current Ethernet config from device.
    /// </summary>
    public class CmdReadCurrentConfigEthernet : CmdReadConfigEthernet
    {
        public CmdReadCurrentConfigEthernet() : base()
        {
            _command = Resources.Constants.BwCmd_ReadCurrentConfig_Ethernet;
        }
    }

    /// <summary>
    /// Allows host to request Ethernet config from device.
    /// </summary>
    public class CmdReadConfigEthernet : BaseUSBCmd
    {
        /// <summary>
        /// Protected so the pending and current subclasses share one parsed result.
        /// </summary>
        protected Config_Ethernet _ethernetConfiguration = new Config_Ethernet();

        public CmdReadConfigEthernet()
        {
            // The base class sets no command, so only the pending and current subclasses produce a
            // complete request.
            _expectedResponseLength = Config_Ethernet.Size;
        }

        public Config_Ethernet EthernetConfig => _ethernetConfiguration;

        protected override bool LoadResponse()
        {
            _responsePayload.Position = 0;

            // A false result is only logged here, with no details of the failure.
            if (_ethernetConfiguration.Load(_responsePayload))
            {
                return true;
            }
            else
            {
                EventLog.Instance.Log("{0}.LoadResponse: Failed to load the response.", GetType().Name);
                return false;
            }
        }
    }

    /// <summary>
    /// Allows host to request pending J1939 config from device.
    /// </summary>
    public class CmdReadPendingConfigJ1939 : CmdReadConfigJ1939
    {
        /// <summary>
        /// Differs from the current J1939 read only in its command code.
        /// </summary>
        public CmdReadPendingConfigJ1939() : base()
        {
            _command = Resources.Constants.BwCmd_ReadPendingConfig_J1939;
        }
    }

    /// <summary>
    /// Allows host to request current J1939 config from device.
    /// </summary>
    public class CmdReadCurrentConfigJ1939 : CmdReadConfigJ1939
    {
        public CmdReadCurrentConfigJ1939() : base()
        {
            _command = Resources.Constants.BwCmd_ReadCurrentConfig_J1939;
        }
    }

    /// <summary>
    /// Allows host to request J1939 config from device.
    /// </summary>
    public class CmdReadConfigJ1939 : BaseUSBCmd
    {
        /// <summary>
        /// Protected so both subclasses expose the same parsed result.
        /// </summary>
        protected Config_J1939 _j1939Configuration = new Config_J1939();

        public CmdReadConfigJ1939()
        {
            // The base class sets no command; only the subclasses assign one.
            _expectedResponseLength = Config_J1939.Size;
        }

        public Config_J1939 J1939Config => _j1939Configuration;

        protected override bool LoadResponse()
        {
            _responsePayload.Position = 0;
            
            // Parsing is left to Config_J1939.Load; a failure is only logged here.
            if (_j1939Configuration.Load(_responsePayload))
            {
                return true;
            }
            else
            {
                EventLog.Instance.Log("{0}.LoadResponse: Failed to load the response.", GetType().Name);
                return false;
            }
        }
    }                 

}
