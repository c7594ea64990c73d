/*
 * Start-workspace-read for the current configuration, reusing the inherited 6-byte reply parsing.
 */
namespace SelraNia.USB.Cmds
{
    public class CmdCurrentConfigStartWorkspaceRead : CmdConfigStartWorkspaceRead
    {
        public CmdCurrentConfigStartWorkspaceRead() : base()
        {
            _command = Resources.Constants.BwCmd_CurrentConfig_StartWorkspaceRead;
        }
    }
}
