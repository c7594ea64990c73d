/*
 * Reads the error log into a Read_ErrorLogs structure, sending an empty request payload.
 */
namespace SelraNia.USB.Cmds
{
    using SelraNia.USB.Structures;

    public class CmdReadErrorLog : BaseUSBCmd
    {
        private Read_ErrorLogs _errorLogs = new Read_ErrorLogs();

        public CmdReadErrorLog() : base()
        {
            _command = Resources.Constants.BWCmd_ReadErrorLogs;
            _expectedResponseLength = Read_ErrorLogs.Size;
        }

        public ushort ErrorLogsLength
        {
            get { return _errorLogs.ErrorLogsLength; }
            set { _errorLogs.ErrorLogsLength = value; }
        }

        public char[] ErrorLog
        {
            get { return _errorLogs.ErrorLog; }
            set { _errorLogs.ErrorLog = value; }
        }

        /// <summary>
        /// Acts like the base PreparePayload: it creates fresh empty streams and returns true.
        /// </summary>
        public override bool PreparePayload()
        {
            bool payloadIsPrepared = true;

            InitPayloadBuffers();

            return payloadIsPrepared;
        }

        protected override bool LoadResponse()
        {
            _responsePayload.Position = 0;

            // A successful Load is not enough on its own. A reported ErrorLogsLength above 700
            // also returns false, with no log entry.
            if (_errorLogs.Load(_responsePayload) && _errorLogs.ErrorLogsLength <= 700)
            {
                return true;
            }
            return false;
        }
    }
}
