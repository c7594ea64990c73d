/*
 * DeviceNet abort-auto-scan command that expects a one-byte reply, which is mapped to
 * AutoScanStopped.
 */
namespace SelraNia.USB.Cmds
{
    using System;

    public class CmdDnetAbortAutoScan : BaseUSBCmd
    {
        private bool _autoScanStopped;

        public CmdDnetAbortAutoScan() : base()
        {
            _command = Resources.Constants.BwCmd_DevNet_AbortAutoScan;
            _expectedResponseLength = 1;
        }

        public bool AutoScanStopped
        {
            get { return _autoScanStopped; }
            set { _autoScanStopped = value; }
        }

        protected override bool LoadResponse()
        {
            _responsePayload.Position = 0;
            // A 0 byte means stopped and any other value means not stopped; the method returns
            // true whenever it reads a byte. The earlier length check ensures the byte exists,
            // since the -1 that ReadByte returns at the end of the stream would make
            // Convert.ToByte throw.
            if (Convert.ToByte(_responsePayload.ReadByte()) == 0)
            {
                AutoScanStopped = true;
            }
            else
            {
                AutoScanStopped = false;
            }
            return true;
        }
    }
}
