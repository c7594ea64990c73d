/*
 * Reads the current DeviceNet configuration; only the command code is set here.
 */
namespace SelraNia.USB.Cmds
{
    public class CmdReadCurrentConfigDeviceNet : CmdReadConfigDeviceNet
    {
        public CmdReadCurrentConfigDeviceNet() : base()
        {
            _command = Resources.Constants.BwCmd_ReadCurrentConfig_Devicenet;
        }
    }
}
