/*
 * Reads the current configuration's workspace file size through the inherited operation, using
 * current-config start and complete read commands.
 */
using SelraNia.USB.Cmds;

namespace SelraNia.USB.Operations
{
	public class OpGetCurrentConfigWorkspaceFileSize : OpGetConfigWorkspaceFileSize
	{
		public OpGetCurrentConfigWorkspaceFileSize()
		{
			_startReadCmd = new CmdCurrentConfigStartWorkspaceRead();
			_completeReadCmd = new CmdCurrentConfigCompleteWorkspaceRead();
		}

		public override void LoadProperties()
		{
			// This cast works only while _startReadCmd still holds the object the constructor
			// assigned.
			CmdCurrentConfigStartWorkspaceRead startCmd = _startReadCmd as CmdCurrentConfigStartWorkspaceRead;
			ImageSize = startCmd.ImageSize;
			ChunkSize = startCmd.ChunkSize;
		}
	}
}
