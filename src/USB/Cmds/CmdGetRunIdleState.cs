/*
 * Queries the run/idle state as a one-byte reply and accepts only the four known RunIdle_* values.
 */
namespace SelraNia.USB.Cmds
{
    using System;

    public class CmdGetRunIdleState : BaseUSBCmd
    {
        /// <summary>
        /// Starts as RunIdle_NotDetected until a reply has been loaded.
        /// </summary>
        private byte _runIdleState = Resources.Constants.RunIdle_NotDetected;

        public CmdGetRunIdleState() : base()
        {
            _command = Resources.Constants.BwCmd_GetRunIdleState;
            _expectedResponseLength = 1;
        }

        public byte RunIdleState
        {
            get { return _runIdleState; }
            set { _runIdleState = value; }
        }

        protected override bool LoadResponse()
        {
            _responsePayload.Position = 0;

            // Convert.ToByte throws if ReadByte returned -1, so this relies on IsResponseValid
            // having run the length check first.
            byte state = Convert.ToByte(_responsePayload.ReadByte());

            // Only known RunIdle_* values are accepted; anything else is logged and rejected.
            switch (state)
            {
                case Resources.Constants.RunIdle_Idle:
                case Resources.Constants.RunIdle_Run:
                case Resources.Constants.RunIdle_Faulted:
                case Resources.Constants.RunIdle_NotDetected:
                    // A rejected value leaves RunIdleState unchanged. It keeps RunIdle_NotDetected
                    // or the last accepted state.
                    RunIdleState = state;
                    return true;
                default:
                    EventLog.Instance.Log("{0}.LoadResponse: Invalid state: State=0x{1:X}", GetType().Name, state);
                    return false;
            }
        }
    }
}
