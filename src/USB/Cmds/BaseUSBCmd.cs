/*
 * Base class for one USB request/reply exchange. A subclass assigns the command code, and an
 * expected reply length if it has one, in its constructor. PreparePayload builds a fresh request
 * stream, and StoreResponse copies the reply bytes in. IsResponseValid then checks the length and
 * lets the subclass parse the reply. Both streams are replaced rather than reused on each prepare
 * or store.
 */
namespace SelraNia.USB.Cmds
{
    using System;
    using System.IO;

    public class BaseUSBCmd
    {
        /// <summary>
        /// Sentinel for _expectedResponseLength that means a reply of any length is accepted.
        /// </summary>
        private const int IgnoreLength = -1;

        /// <summary>
        /// Subclasses set this in their constructor. If it stays at -1, ValidateResponseLength
        /// skips the length check.
        /// </summary>
        protected int _expectedResponseLength = IgnoreLength;

        protected ushort _command;
        protected byte _errorCode;
        protected MemoryStream _requestPayload;
        protected MemoryStream _responsePayload;

        public BaseUSBCmd()
        {
        }

        public ushort Command
        {
            get
            {
                return _command;
            }
        }

        public MemoryStream RequestPayload
        {
            get
            {
                return _requestPayload;
            }
        }

        public MemoryStream ResponsePayload
        {
            get
            {
                return _responsePayload;
            }
        }

        public byte ErrorCode
        {
            get
            {
                return _errorCode;
            }
            set
            {
                _errorCode = value;
            }
        }

        public virtual bool PreparePayload()
        {
            // Each command must call this.
            InitPayloadBuffers();

            return true;
        }

        protected virtual bool LoadResponse()
        {
            // IsResponseValid reaches this on any subclass that does not override it, and it
            // throws with the concrete type's name.
            throw new NotImplementedException(GetType().Name + ".LoadResponse");
        }

        protected virtual bool IsErrorResponse(out byte responseCode)
        {
            throw new NotImplementedException(GetType().Name + ".IsErrorResponse");
        }

        /// <summary>
        /// Disposes both old streams before replacing them. Any reference taken earlier from
        /// RequestPayload or ResponsePayload then points at a disposed stream.
        /// </summary>
        protected void InitPayloadBuffers()
        {
            if (_requestPayload != null)
            {
                _requestPayload.Dispose();
                _requestPayload = null;
            }

            if (_responsePayload != null)
            {
                _responsePayload.Dispose();
                _responsePayload = null;
            }

            _requestPayload = new MemoryStream();
            _responsePayload = new MemoryStream();
        }

        /// <summary>
        /// Example: with 1 expected, a 2-byte reply is logged as "Expected 1, Actual 2" and fails.
        /// With -1, any length passes, including zero.
        /// </summary>
        protected bool ValidateResponseLength()
        {
            if (_responsePayload.Length == _expectedResponseLength || _expectedResponseLength == IgnoreLength)
            {
                return true; // return success
            }

            EventLog.Instance.Log(
                "{0}.ValidateResponseLength: Wrong length. Expected {1}, Actual {2}",
                GetType().Name, _expectedResponseLength, _responsePayload.Length);
            return false; // return failure
        }

        public bool IsResponseValid()
        {
            // The && short-circuits, so LoadResponse runs only after the length has matched. The
            // fixed-size parsers in the subclasses rely on this and do no bounds checks of their
            // own.
            if (ValidateResponseLength() && LoadResponse())
            {
                return true;
            }

            return false;
        }

        public void StoreResponse(byte[] data, int dataOffset, int dataLength)
        {
            if (_responsePayload != null)
            {
                _responsePayload.Dispose();
                _responsePayload = null;
            }

            // Writing leaves Position at dataLength, which is why each LoadResponse seeks back to
            // 0 before reading.
            _responsePayload = new MemoryStream();
            _responsePayload.Write(data, dataOffset, dataLength);
        }
    }
}
