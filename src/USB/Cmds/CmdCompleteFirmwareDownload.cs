/*
 * Complete-firmware-download command; the constructor only assigns its command code and adds no
 * payload fields.
 */
namespace SelraNia.USB.Cmds
{
    public class CmdCompleteFirmwareDownload : BaseExpectsEmptyResponse
    {
        public CmdCompleteFirmwareDownload() : base()
        {
            _command = Resources.Constants.BwCmd_CompleteFirmwareDownload;
        }
    }
}
