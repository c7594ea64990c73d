using System;

namespace SelraNia.USB.Cmds
{
    /// <summary>
    /// Allows device to communicate the protocol server status.
    /// </summary>
    public class CmdReadServerStatus : BaseUSBCmd
    {
        private byte _status;

        /// <summary>
        /// Initializes a new instance of the <see cref="CmdReadServerStatus"/> class.
        /// </summary>
        public CmdReadServerStatus()
        {
            _command = Resources.Constants.BwCmd_ReadServerStatus;
            _expectedResponseLength = 1;
        }

        /// <summary>
        /// Gets and sets the server status.
        /// </summary>
        public byte Status
        {
            get => _status;
            set => _status = value;
        }

        protected override bool LoadResponse()
        {
            // Rewind before reading the single status byte.
            _responsePayload.Position = 0;

            // On an empty payload ReadByte gives -1, which Convert.ToByte rejects with an
            // exception rather than a false result.
            Status = Convert.ToByte(_responsePayload.ReadByte());

            return true;
        }

    }

}
