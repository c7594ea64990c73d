/*
 * Clear-faults command; its constructor only assigns the command code.
 */
namespace SelraNia.USB.Cmds
{
    public class CmdClearFaults : BaseExpectsEmptyResponse
    {
        public CmdClearFaults() : base()
        {
            _command = Resources.Constants.BwCmd_ClearFaults;
        }
    }
}
