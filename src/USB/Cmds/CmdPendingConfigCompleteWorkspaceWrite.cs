namespace SelraNia.USB.Cmds
{
    /// <summary>
    /// Ends a pending workspace write; the write operations queue it after the last workspace
    /// chunk.
    /// </summary>
    public class CmdPendingConfigCompleteWorkspaceWrite : BaseExpectsEmptyResponse
    {
        public CmdPendingConfigCompleteWorkspaceWrite() : base()
        {
            _command = Resources.Constants.BwCmd_PendingConfig_CompleteWorkspaceWrite;
        }
    }
}
