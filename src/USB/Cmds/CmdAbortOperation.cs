/*
 * Abort-operations command; its constructor only assigns the command code.
 */
namespace SelraNia.USB.Cmds
{
    public class CmdAbortOperation : BaseExpectsEmptyResponse
    {
        public CmdAbortOperation() : base()
        {
            _command = Resources.Constants.BwCmd_AbortOperations;
        }
    }
}
