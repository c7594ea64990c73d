namespace SelraNia.USB.Cmds
{
    using SelraNia.USB.Structures;

    /// <summary>
    /// Command 0x07 with an empty request. The reply must be Read_ErrorLogs.Size bytes.
    /// </summary>
    public class CmdReadErrorLog : BaseUSBCmd
    {
        private Read_ErrorLogs _readerrorlogs = new Read_ErrorLogs();

        public CmdReadErrorLog() : base()
        {
            _command = Resources.Constants.BWCmd_ReadErrorLogs;
            _expectedResponseLength = Read_ErrorLogs.Size;
        }

        public ushort ErrorLogsLength
        {
            get { return _readerrorlogs.ErrorLogsLength; }
            set { _readerrorlogs.ErrorLogsLength = value; }
        }

        public char[] ErrorLog
        {
            get { return _readerrorlogs.ErrorLog; }
            set { _readerrorlogs.ErrorLog = value; }
        }

        public override bool PreparePayload()
        {
            bool payloadIsPrepared = true;

            InitPayloadBuffers();

            return payloadIsPrepared;
        }

        protected override bool LoadResponse()
        {
            _responsePayload.Position = 0;

            // A reported log length above 700 is rejected even when parsing succeeds.
            if (_readerrorlogs.Load(_responsePayload) && _readerrorlogs.ErrorLogsLength <= 700)
            {
                return true;
            }
            return false;
        }
    }
}
