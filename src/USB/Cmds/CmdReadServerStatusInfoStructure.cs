/*
 * Reads a server status info structure from the device. The base class sets only the shared
 * command code. Each subclass (Profinet, Modbus, Ethernet) sets the expected reply length from its
 * own structure and overrides LoadResponse to parse the reply into that structure, which its
 * property then exposes.
 */
using SelraNia.USB.Structures;

namespace SelraNia.USB.Cmds
{
    /// <summary>
    /// Allows host to request a server specific status info structure from device.
    /// </summary>
    public class CmdReadServerStatusInfoStructure_Profinet : CmdReadServerStatusInfoStructure
    {
        private StatusInfo_Profinet _profinetStatusInfo = new StatusInfo_Profinet();

        public CmdReadServerStatusInfoStructure_Profinet() : base()
        {
            // Field initializers run before this constructor body, so the instance already exists
            // when its Size is read. The Modbus variant reads a static Size instead.
            _expectedResponseLength = _profinetStatusInfo.Size;
        }

        public StatusInfo_Profinet ProfinetStatusInfo => _profinetStatusInfo;

        protected override bool LoadResponse()
        {
            // Rewinds the payload so parsing starts at the first reply byte, wherever filling left
            // the position.
            _responsePayload.Position = 0;

            // Success depends entirely on the structure's own Load. A false result is logged with
            // the concrete class name.
            if (_profinetStatusInfo.Load(_responsePayload))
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
    /// Allows host to request a server specific status info structure from device.
    /// </summary>
    public class CmdReadServerStatusInfoStructure_Modbus : CmdReadServerStatusInfoStructure
    {
        private StatusInfo_Modbus _modbusStatusInfo = new StatusInfo_Modbus();

        public CmdReadServerStatusInfoStructure_Modbus() : base()
        {
            // This is the same length rule as the other variants, but here the value is taken from
            // the type rather than from the instance.
            _expectedResponseLength = StatusInfo_Modbus.Size;
        }

        public StatusInfo_Modbus ModbusStatusInfo => _modbusStatusInfo;

        protected override bool LoadResponse()
        {
            _responsePayload.Position = 0;

            if (_modbusStatusInfo.Load(_responsePayload))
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
    /// Allows host to request a server specific status info structure from device.
    /// </summary>
    public class CmdReadServerStatusInfoStructure_Ethernet : CmdReadServerStatusInfoStructure
    {
        private StatusInfo_Ethernet _ethernetStatusInfo = new StatusInfo_Ethernet();

        public CmdReadServerStatusInfoStructure_Ethernet() : base()
        {
            // As with Profinet, the expected length comes from the already-built instance.
            _expectedResponseLength = _ethernetStatusInfo.Size;
        }

        public StatusInfo_Ethernet EthernetStatusInfo => _ethernetStatusInfo;

        protected override bool LoadResponse()
        {
            _responsePayload.Position = 0;

            // If Load fails partway, the structure may hold partially loaded values.
            if (_ethernetStatusInfo.Load(_responsePayload))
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
    /// Allows host to request a server specific status info structure from device.
    /// </summary>
    public class CmdReadServerStatusInfoStructure : BaseUSBCmd
    {
        /// <summary>
        /// No expected response length is set here, so a bare instance keeps whatever BaseUSBCmd
        /// defaults to.
        /// </summary>
        public CmdReadServerStatusInfoStructure()
        {
            _command = Resources.Constants.BwCmd_ReadServerStatusInfoStruct;
        }
    }

}
