/*
 * Pending-configuration form of the workspace file-size query. It sets up the pending start-read
 * and complete-read commands, then takes the image and chunk sizes from the start-read command's
 * response.
 */
using SelraNia.USB.Cmds;

namespace SelraNia.USB.Operations
{
    public class OpGetPendingConfigWorkspaceFileSize : OpGetConfigWorkspaceFileSize
    {
        public OpGetPendingConfigWorkspaceFileSize()
            : base()
        {
            _startReadCmd = new CmdPendingConfigStartWorkspaceRead();
            _completeReadCmd = new CmdPendingConfigCompleteWorkspaceRead();
        }

        public override void LoadProperties()
        {
            CmdPendingConfigStartWorkspaceRead srCmd = _startReadCmd as CmdPendingConfigStartWorkspaceRead;
            ImageSize = srCmd.ImageSize;
            ChunkSize = srCmd.ChunkSize;
        }
    }
}
