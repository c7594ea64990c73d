/*
 * Identity query. It sends a fixed 16-bit value and parses the reply into a BW_Identity, accepting
 * it only when the model type is one of the listed models. MaxMessageSize, ModelType and
 * SerialNumber read and write straight through to that one structure, so they show the last loaded
 * reply.
 */
namespace SelraNia.USB.Cmds
{
    using System;
    using System.Text;
    using System.IO;
    using SelraNia.USB.Structures;

    public class CmdIdentity : BaseUSBCmd
    {
        /// <summary>
        /// This is the whole request; BinaryWriter writes it little-endian as the two bytes FF FF.
        /// </summary>
        private const ushort RequestedPacketSize = 0xFFFF;

        private BW_Identity _identity = new BW_Identity();

        public CmdIdentity()
            : base()
        {
            _command = Resources.Constants.BwCmd_Identity;
            // The reply must be exactly BW_Identity.Size bytes before parsing runs.
            _expectedResponseLength = BW_Identity.Size;
        }

        public ushort MaxMessageSize
        {
            get { return _identity.MaxMessageSize; }
            set { _identity.MaxMessageSize = value; }
        }

        public ushort ModelType
        {
            get { return _identity.ModelType; }
            set { _identity.ModelType = value; }
        }

        public uint SerialNumber
        {
            get { return _identity.SerialNumber; }
            set { _identity.SerialNumber = value; }
        }

        public override bool PreparePayload()
        {
            bool payloadIsPrepared = false;

            InitPayloadBuffers();

            try
            {
                using (BinaryWriter writer = new BinaryWriter(_requestPayload, Encoding.Default, true))
                {
                    writer.Write(RequestedPacketSize);
                }
                payloadIsPrepared = true;
            }
            catch (Exception ex)
            {
                EventLog.Instance.Log(
                    "{0}.PreparePayload: \"{1}\"", GetType().Name, ex.Message);
            }

            return payloadIsPrepared;
        }

        protected override bool LoadResponse()
        {
            _responsePayload.Position = 0;

            // If Load reports failure, the method returns false without logging; only an unknown
            // model type gets a log entry.
            if (_identity.Load(_responsePayload))
            {
                // Load has already filled _identity, so after a rejected model ModelType still
                // shows the unknown value.
                switch (_identity.ModelType)
                {
                    case Resources.Constants.BwModel_EnetToJ1939:
                    case Resources.Constants.BwModel_ProfinetToJ1939:
                    case Resources.Constants.BwModel_RtuToJ1939:
                    case Resources.Constants.BwModel_CCEnetToJ1939:
                    case Resources.Constants.BwModel_CCProfinetToJ1939:
                    case Resources.Constants.BwModel_EnetToDeviceNet:
                    case Resources.Constants.BwModel_ProfinetToDeviceNet:
                    case Resources.Constants.BwModel_RtuToDeviceNet:
                    case Resources.Constants.BwModel_CCEnetToDeviceNet:
                    case Resources.Constants.BwModel_CCProfinetToDeviceNet:
                    case Resources.Constants.BwModel_BootloaderOnly:
                        return true;
                    default:
                        EventLog.Instance.Log(
                            "{0}.LoadResponse: Invalid ModelType: ModelType=0x{1:X}",
                            GetType().Name, _identity.ModelType);
                        break;
                }
            }

            return false;
        }
    }
}
