/*
 * Reads the client error code as one byte into ClientErrorCode.
 */
namespace SelraNia.USB.Cmds
{
    using System;

    public class CmdReadClientErrorCode : BaseUSBCmd
    {
        private byte _clientErrorCode;

        public CmdReadClientErrorCode()
            : base()
        {
            _command = Resources.Constants.BwCmd_ReadClientErrorCode;
            _expectedResponseLength = 1;
        }

        public byte ClientErrorCode
        {
            get { return _clientErrorCode; }
            set { _clientErrorCode = value; }
        }

        protected override bool LoadResponse()
        {
            _responsePayload.Position = 0;
            // Any byte value is accepted. The read is guarded by the one-byte length check that
            // IsResponseValid runs first.
            ClientErrorCode = Convert.ToByte(_responsePayload.ReadByte());
            return true;
        }
    }
}
