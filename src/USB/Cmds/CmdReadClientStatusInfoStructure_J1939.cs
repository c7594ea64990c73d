/*
 * Status-info read for J1939. It requires exactly StatusInfo_J1939.Size bytes and parses them into
 * one reused StatusInfo_J1939.
 */
namespace SelraNia.USB.Cmds
{
    using SelraNia.USB.Structures;

    public class CmdReadClientStatusInfoStructure_J1939 : CmdReadClientStatusInfoStructure
    {
        private StatusInfo_J1939 _j1939StatusInfo = new StatusInfo_J1939();

        public CmdReadClientStatusInfoStructure_J1939()
            : base()
        {
            this._expectedResponseLength = StatusInfo_J1939.Size;
        }

        public StatusInfo_J1939 J1939StatusInfo
        {
            get { return _j1939StatusInfo; }
        }

        protected override bool LoadResponse()
        {
            _responsePayload.Position = 0;

            // J1939StatusInfo returns this same instance, so a later load overwrites what callers
            // already hold.
            if (_j1939StatusInfo.Load(_responsePayload))
            {
                return true;
            }

            EventLog.Instance.Log("{0}.LoadResponse: Failed to load the response.", GetType().Name);
            return false;
        }
    }
}
