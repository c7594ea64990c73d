/*
 * Commit-pending-configuration command; the write operations queue it last in their command lists.
 */
namespace SelraNia.USB.Cmds
{
    public class CmdCommitPendingConfigUpdate : BaseExpectsEmptyResponse
    {
        public CmdCommitPendingConfigUpdate() : base()
        {
            _command = Resources.Constants.BwCmd_CommitPendingConfigUpdate;
        }
    }
}
