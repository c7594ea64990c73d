/*
 * Base for reading a DeviceNet configuration. The reply must be Config_DeviceNet.Size bytes and
 * loads into one Config_DeviceNet; the current and pending subclasses set the command.
 */
namespace SelraNia.USB.Cmds
{
    using SelraNia.USB.Structures;

    public class CmdReadConfigDeviceNet : BaseUSBCmd
    {
        protected Config_DeviceNet _dnetConfiguration = new Config_DeviceNet();

        public CmdReadConfigDeviceNet()
            : base()
        {
            _expectedResponseLength = Config_DeviceNet.Size;
        }

        public Config_DeviceNet DeviceNetConfig
        {
            get { return _dnetConfiguration; }
        }

        protected override bool LoadResponse()
        {
            _responsePayload.Position = 0;

            // A failed Load is logged under the concrete class name and returns false.
            if (_dnetConfiguration.Load(_responsePayload))
            {
                return true;
            }

            EventLog.Instance.Log("{0}.LoadResponse: Failed to load the response.", GetType().Name);
            return false;
        }
    }
}
