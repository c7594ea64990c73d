/*
 * Base for reading a Profinet configuration. The reply must be Config_Profinet.Size bytes and
 * loads into one Config_Profinet; the current and pending subclasses set the command.
 */
namespace SelraNia.USB.Cmds
{
    using SelraNia.USB.Structures;

    public class CmdReadConfigProfinet : BaseUSBCmd
    {
        protected Config_Profinet _profinetConfiguration = new Config_Profinet();

        public CmdReadConfigProfinet()
            : base()
        {
            _expectedResponseLength = Config_Profinet.Size;
        }

        public Config_Profinet ProfinetConfig
        {
            get { return _profinetConfiguration; }
        }

        protected override bool LoadResponse()
        {
            _responsePayload.Position = 0;

            // A failed Load is logged under the concrete class name and returns false.
            if (_profinetConfiguration.Load(_responsePayload))
            {
                return true;
            }

            EventLog.Instance.Log("{0}.LoadResponse: Failed to load the response.", GetType().Name);
            return false;
        }
    }
}
