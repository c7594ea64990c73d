/*
 * DeviceNet start-auto-scan command. It sends the per-slave I/O size and the scan time as two
 * bytes, and a one-byte reply sets AutoScanStarted.
 */
namespace SelraNia.USB.Cmds
{
    using System;
    using System.Text;
    using System.IO;

    public class CmdDnetStartAutoScan : BaseUSBCmd
    {
        private bool _autoScanStarted;

        public byte IOSizePerSlave
        {
            get;
            set;
        }

        public byte AutoScanTimeSecs
        {
            get;
            set;
        }

        public bool AutoScanStarted
        {
            get { return _autoScanStarted; }
            set { _autoScanStarted = value; }
        }

        public CmdDnetStartAutoScan() : base()
        {
            _command = Resources.Constants.BwCmd_DevNet_StartAutoScan;
            _expectedResponseLength = 1;
        }

        public override bool PreparePayload()
        {
            bool payloadIsPrepared = false;

            // Resets both streams first, so a repeated call builds the request from scratch with
            // the current property values.
            InitPayloadBuffers();

            try
            {
                // Passing leaveOpen as true keeps _requestPayload open after the writer is
                // disposed, so the built request can still be sent.
                using (BinaryWriter writer = new BinaryWriter(_requestPayload, Encoding.Default, true))
                {
                    // The write order is the wire order. Example: IOSizePerSlave 8 and
                    // AutoScanTimeSecs 30 give the request bytes 08 1E.
                    writer.Write(this.IOSizePerSlave);
                    writer.Write(this.AutoScanTimeSecs);
                }
                payloadIsPrepared = true;
            }
            catch (Exception ex)
            {
                EventLog.Instance.Log(
                    "{0}.PreparePayload: \"{1}\"", this.GetType().Name, ex.Message);
            }

            return payloadIsPrepared;
        }

        protected override bool LoadResponse()
        {
            _responsePayload.Position = 0;
            // A 0 byte sets AutoScanStarted and any other byte clears it. The result is true once
            // the one-byte length check has passed.
            if (Convert.ToByte(_responsePayload.ReadByte()) == 0)
            {
                AutoScanStarted = true;
            }
            else
            {
                AutoScanStarted = false;
            }
            return true;
        }
    }
}
