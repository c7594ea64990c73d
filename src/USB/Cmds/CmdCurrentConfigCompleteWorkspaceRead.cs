/*
 * Complete-workspace-read for the current configuration; only the command code differs from the
 * pending variant.
 */
namespace SelraNia.USB.Cmds
{
    public class CmdCurrentConfigCompleteWorkspaceRead : CmdConfigCompleteWorkspaceRead
    {
        public CmdCurrentConfigCompleteWorkspaceRead() : base()
        {
            _command = Resources.Constants.BwCmd_CurrentConfig_CompleteWorkspaceRead;
        }
    }
}
