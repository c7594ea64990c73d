namespace SelraNia.USB.Cmds
{
    /// <summary>
    /// Allows host to request device reboot operation.
    /// </summary>
    public class CmdReboot : BaseExpectsEmptyResponse
    {
        /// <summary>
        /// No payload is sent and an empty reply is expected.
        /// </summary>
        public CmdReboot()
        {
            _command = Resources.Constants.BwCmd_Reboot;
        }
    }
}
