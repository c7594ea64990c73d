/*
 * Reads the pending Profinet configuration; only the command code is set here.
 */
namespace SelraNia.USB.Cmds
{
    public class CmdReadPendingConfigProfinet : CmdReadConfigProfinet
    {
        public CmdReadPendingConfigProfinet() : base()
        {
            _command = Resources.Constants.BwCmd_ReadPendingConfig_Profinet;
        }
    }
}
