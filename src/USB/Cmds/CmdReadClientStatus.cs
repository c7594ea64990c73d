/*
 * Reads one client status byte into Status.
 */
namespace SelraNia.USB.Cmds
{
    using System;

    public class CmdReadClientStatus : BaseUSBCmd
    {
        private byte _status;

        public CmdReadClientStatus()
            : base()
        {
            _command = Resources.Constants.BwCmd_ReadClientStatus;
            _expectedResponseLength = 1;
        }

        public byte Status
        {
            get { return _status; }
            set { _status = value; }
        }

        protected override bool LoadResponse()
        {
            _responsePayload.Position = 0;
            // The byte is stored as it is and the method returns true. An empty stream would make
            // Convert.ToByte throw on ReadByte's -1, which the length check rules out.
            Status = Convert.ToByte(_responsePayload.ReadByte());
            return true;
        }
    }
}
