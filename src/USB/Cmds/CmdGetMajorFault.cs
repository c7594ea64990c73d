/*
 * Reads the device's major fault as a single byte into MajorFault.
 */
namespace SelraNia.USB.Cmds
{
    using System;

    public class CmdGetMajorFault : BaseUSBCmd
    {
        private byte _majorFault;

        public CmdGetMajorFault()
            : base()
        {
            _command = Resources.Constants.BwCmd_GetMajorFault;
            _expectedResponseLength = 1;
        }

        public byte MajorFault
        {
            get { return _majorFault; }
            set { _majorFault = value; }
        }

        protected override bool LoadResponse()
        {
            _responsePayload.Position = 0;
            // Stores the raw byte without checking it. This relies on the one-byte length check in
            // IsResponseValid having passed first.
            MajorFault = Convert.ToByte(_responsePayload.ReadByte());
            return true;
        }
    }
}
