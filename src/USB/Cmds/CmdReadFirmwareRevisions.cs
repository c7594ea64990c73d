/*
 * Requests the bootloader and executive firmware revisions from the device and parses the 4-byte
 * reply into two ushort properties.
 */
using System;
using System.IO;
using System.Text;

namespace SelraNia.USB.Cmds
{
    public class CmdReadFirmwareRevisions : BaseUSBCmd
    {
        private ushort _bootloaderRevision;
        private ushort _execRevision;

        public CmdReadFirmwareRevisions()
        {
            _command = Resources.Constants.BwCmd_ReadFirmwareRevisions;
            _expectedResponseLength = 4;
        }

        public ushort BootloaderRevision
        {
            get => _bootloaderRevision;
            set => _bootloaderRevision = value;
        }

        public ushort ExecRevision
        {
            get => _execRevision;
            set => _execRevision = value;
        }

        protected override bool LoadResponse()
        {
            _responsePayload.Position = 0;
            using (var br = new BinaryReader(_responsePayload, Encoding.Default, true))
            {
                try
                {
					// Bytes 0-1 give the bootloader revision and bytes 2-3 the executive revision,
					// both little-endian. A short payload throws, and the exception is logged and
					// reported as false, although BootloaderRevision may already have been
					// updated.
					BootloaderRevision = br.ReadUInt16();
                    ExecRevision = br.ReadUInt16();
                    return true;
                }
                catch (Exception ex)
                {
                    EventLog.Instance.Log("{0}.LoadResponse: {1}", GetType().Name, ex.Message);
                    return false;
                }
            }
        }
    }
}
