/*
 * Reads the current Profinet configuration; only the command code is set here.
 */
namespace SelraNia.USB.Cmds
{
    public class CmdReadCurrentConfigProfinet : CmdReadConfigProfinet
    {
        public CmdReadCurrentConfigProfinet() : base()
        {
            _command = Resources.Constants.BwCmd_ReadCurrentConfig_Profinet;
        }
    }
}
