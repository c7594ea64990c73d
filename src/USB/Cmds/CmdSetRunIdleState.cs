using System;

namespace SelraNia.USB.Cmds
{
    /// <summary>
    /// Sets the server run idle state.
    /// </summary>
    public class CmdSetRunIdleState : BaseUSBCmd
    {
        private byte _setState;
        /// <summary>
        /// Starts at 0x03 until a valid response overwrites it.
        /// </summary>
        private byte _getState = 0x03;

        /// <summary>
        /// Initializes a new instance of the <see cref="CmdSetRunIdleState"/> class.
        /// </summary>
        /// <param name="setState">The desired run idle state.</param>
        public CmdSetRunIdleState(byte setState)
        {
            // Expects a one-byte reply that reports the resulting state.
            _command = Resources.Constants.BwCmd_SetRunIdleState;
            _expectedResponseLength = 1;
            _setState = setState;
        }

        /// <summary>
        /// Gets and sets the resulting run idle state.
        /// </summary>
        public byte GetRunIdleState
        {
            get => _getState;
            set => _getState = value;
        }

        /// <summary>
        /// Prepares the request payload.
        /// </summary>
        public override bool PreparePayload()
        {
            InitPayloadBuffers();

            // Only 0x00 and 0x01 may be requested; any other value is logged and nothing is sent.
            switch (_setState)
            {
                case 0x00:
                case 0x01:
                {
                    _requestPayload.WriteByte(_setState);
                    return true;
                }
                default:
                {
                    EventLog.Instance.Log("{0}.PreparePayload: Invalid state: State=0x{1:X}", GetType().Name, _setState);
                    return false;
                }
            }
        }

        /// <summary>
        /// Loads the response payload.
        /// </summary>
        protected override bool LoadResponse()
        {
            _responsePayload.Position = 0;

            // An empty payload gives -1 here, and Convert.ToByte throws on it instead of returning
            // false.
            byte state = Convert.ToByte(_responsePayload.ReadByte());

            // The reply may report 0x00 to 0x03, a wider range than the request accepts.
            switch (state)
            {
                case 0x00:
                case 0x01:
                case 0x02:
                case 0x03:
                {
                    GetRunIdleState = state;
                    return true;
                }
                default:
                {                    
                    EventLog.Instance.Log("{0}.LoadResponse: Invalid state: State=0x{1:X}", GetType().Name, state);
                    return false;
                }
            }
        }

    }

}
