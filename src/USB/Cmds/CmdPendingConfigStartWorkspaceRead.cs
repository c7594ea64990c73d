namespace SelraNia.USB.Cmds
{
    /// <summary>
    /// Start-workspace-read for the pending configuration, inheriting the 6-byte image-size and
    /// chunk-size reply parsing.
    /// </summary>
    public class CmdPendingConfigStartWorkspaceRead : CmdConfigStartWorkspaceRead
    {
        public CmdPendingConfigStartWorkspaceRead() : base()
        {
            _command = Resources.Constants.BwCmd_PendingConfig_StartWorkspaceRead;
        }
    }
}
