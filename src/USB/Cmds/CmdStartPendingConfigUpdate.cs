namespace SelraNia.USB.Cmds
{
    /// <summary>
    /// Allows host to request device prepare for pending config workspace chunk updates.
    /// </summary>
    public class CmdStartPendingConfigUpdate : BaseExpectsEmptyResponse
    {
        /// <summary>
        /// Should be sent before writing pending workspace chunks.
        /// </summary>
        public CmdStartPendingConfigUpdate()
        {
            _command = Resources.Constants.BwCmd_StartPendingConfigUpdate;
        }
    }
}
