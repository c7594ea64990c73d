/*
 * Base for reading a Modbus configuration. The reply must be Config_Modbus.Size bytes and loads
 * into one Config_Modbus; the current and pending subclasses set the command.
 */
namespace SelraNia.USB.Cmds
{
    using SelraNia.USB.Structures;

    public class CmdReadConfigModbus : BaseUSBCmd
    {
        protected Config_Modbus _modbusConfiguration = new Config_Modbus();

        public CmdReadConfigModbus()
            : base()
        {
            _expectedResponseLength = Config_Modbus.Size;
        }

        public Config_Modbus ModbusConfig
        {
            get { return _modbusConfiguration; }
        }

        protected override bool LoadResponse()
        {
            _responsePayload.Position = 0;

            // A failed Load is logged under the concrete class name and returns false.
            if (_modbusConfiguration.Load(_responsePayload))
            {
                return true;
            }

            EventLog.Instance.Log("{0}.LoadResponse: Failed to load the response.", GetType().Name);
            return false;
        }
    }
}
