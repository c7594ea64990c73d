namespace SelraNia.USB.Cmds
{
    /// <summary>
    /// Current-config version of the workspace read start.
    /// </summary>
    public class CmdCurrentConfigStartWorkspaceRead : CmdConfigStartWorkspaceRead
    {
        public CmdCurrentConfigStartWorkspaceRead() : base()
        {
            _command = 0x5B;
        }
    }
}
