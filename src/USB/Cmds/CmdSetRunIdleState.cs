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
        /// Starts as RunIdle_NotDetected until a valid response overwrites it.
        /// </summary>
        private byte _getState = Resources.Constants.RunIdle_NotDetected;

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

            // Only RunIdle_Idle and RunIdle_Run may be requested; any other value is logged and
            // nothing is sent.
            switch (_setState)
            {
                case Resources.Constants.RunIdle_Idle:
                case Resources.Constants.RunIdle_Run:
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

            // The reply may report any of the four RunIdle_* states, a wider range than the
            // request accepts.
            switch (state)
            {
                case Resources.Constants.RunIdle_Idle:
                case Resources.Constants.RunIdle_Run:
                case Resources.Constants.RunIdle_Faulted:
                case Resources.Constants.RunIdle_NotDetected:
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
