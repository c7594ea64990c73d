/*
 * Status-info read for DeviceNet. It requires exactly StatusInfo_DeviceNet.Size bytes and parses
 * them into one reused StatusInfo_DeviceNet.
 */
namespace SelraNia.USB.Cmds
{
    using SelraNia.USB.Structures;

    public class CmdReadClientStatusInfoStructure_DeviceNet : CmdReadClientStatusInfoStructure
    {
        private StatusInfo_DeviceNet _dnetStatusInfo = new StatusInfo_DeviceNet();

        public CmdReadClientStatusInfoStructure_DeviceNet()
            : base()
        {
            this._expectedResponseLength = StatusInfo_DeviceNet.Size;
        }

        public StatusInfo_DeviceNet DeviceNetStatusInfo
        {
            get { return _dnetStatusInfo; }
        }

        protected override bool LoadResponse()
        {
            _responsePayload.Position = 0;

            // DeviceNetStatusInfo returns this same instance, so callers holding it see it
            // refilled by each later load.
            if (_dnetStatusInfo.Load(_responsePayload))
            {
                return true;
            }

            EventLog.Instance.Log("{0}.LoadResponse: Failed to load the response.", GetType().Name);
            return false;
        }
    }
}
