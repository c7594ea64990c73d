namespace SelraNia.USB.Cmds
{
    /// <summary>
    /// Complete-workspace-read for the pending configuration; only the command code differs from
    /// the current variant.
    /// </summary>
    public class CmdPendingConfigCompleteWorkspaceRead : CmdConfigCompleteWorkspaceRead
    {
        public CmdPendingConfigCompleteWorkspaceRead() : base()
        {
            _command = Resources.Constants.BwCmd_PendingConfig_CompleteWorkspaceRead;
        }
    }
}
