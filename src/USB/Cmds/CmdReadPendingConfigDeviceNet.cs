/*
 * Reads the pending DeviceNet configuration; only the command code is set here.
 */
namespace SelraNia.USB.Cmds
{
    public class CmdReadPendingConfigDeviceNet : CmdReadConfigDeviceNet
    {
        public CmdReadPendingConfigDeviceNet() : base()
        {
            _command = Resources.Constants.BwCmd_ReadPendingConfig_Devicenet;
        }
    }
}
