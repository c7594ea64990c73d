/*
 * Shared base for the complete-workspace-read commands; the current and pending subclasses assign
 * the command code.
 */
namespace SelraNia.USB.Cmds
{
    public class CmdConfigCompleteWorkspaceRead : BaseExpectsEmptyResponse
    {
        public CmdConfigCompleteWorkspaceRead() : base()
        {
        }
    }
}
