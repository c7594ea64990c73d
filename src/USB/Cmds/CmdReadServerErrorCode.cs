using System;

namespace SelraNia.USB.Cmds
{
    /// <summary>
    /// Allows device to communicate the server error code for the last received query.
    /// </summary>
    public class CmdReadServerErrorCode : BaseUSBCmd
    {
        private byte _serverErrorCode;

        /// <summary>
        /// Initializes a new instance of the <see cref="CmdReadServerErrorCode"/> class.
        /// </summary>
        public CmdReadServerErrorCode()
        {
            _command = Resources.Constants.BwCmd_ReadServerErrorCode;
            _expectedResponseLength = 1;
        }

        /// <summary>
        /// Gets and sets the server error code.
        /// </summary>
        public byte ServerErrorCode
        {
            get => _serverErrorCode;
            set => _serverErrorCode = value;
        }

        protected override bool LoadResponse()
        {
            // Rewind before reading; the receive step may leave the position at the end.
            _responsePayload.Position = 0;

            // ReadByte returns -1 on an empty stream, and Convert.ToByte then throws
            // OverflowException instead of returning false.
            ServerErrorCode = Convert.ToByte(_responsePayload.ReadByte());

            return true;
        }
    }
}
