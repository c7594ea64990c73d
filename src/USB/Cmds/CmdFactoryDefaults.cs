/*
 * Factory-defaults command for the pending configuration; the constructor assigns only the command
 * code.
 */
namespace SelraNia.USB.Cmds
{
    public class CmdFactoryDefaults : BaseExpectsEmptyResponse
    {
        public CmdFactoryDefaults(): base()
        {
            _command = Resources.Constants.BwCmd_PendingConfig_FactoryDefaults;
        }
    }
}
