/*
 * Wraps a single identity command as an operation that reports the device's serial number, model
 * type and maximum message size. PrepareCommands creates and queues the command. LoadProperties
 * then copies the command's three values into a held structure, and the public properties read and
 * write that structure.
 */
using System.Collections.Generic;
using SelraNia.USB.Cmds;
using SelraNia.USB.Structures;

namespace SelraNia.USB.Operations
{
    public class OpIdentity : OperationBase
    {
        CmdIdentity _identityCmd;
        /// <summary>
        /// Created at construction, so the properties can be read or set before any command runs.
        /// </summary>
        BW_Identity _identityInfo = new BW_Identity();

        public OpIdentity() { }

        public uint SerialNumber
        {
            get { return _identityInfo.SerialNumber; }
            set { _identityInfo.SerialNumber = value; }
        }

        public ushort ModelType
        {
            get { return _identityInfo.ModelType; }
            set { _identityInfo.ModelType = value; }
        }

        public ushort MaxMessageSize
        {
            get { return _identityInfo.MaxMessageSize; }
            set { _identityInfo.MaxMessageSize = value; }
        }

        public override bool PrepareCommands()
        {
            _commands = new List<BaseUSBCmd>();
            _identityCmd = new CmdIdentity();
            if (!_identityCmd.PreparePayload())
                return false;

            _commands.Add(_identityCmd);
            return true;
        }

        public override void LoadProperties()
        {
            // _identityCmd is assigned only in PrepareCommands, so calling this first throws a
            // NullReferenceException.
            _identityInfo.MaxMessageSize = _identityCmd.MaxMessageSize;
            _identityInfo.ModelType = _identityCmd.ModelType;
            _identityInfo.SerialNumber = _identityCmd.SerialNumber;
        }

    }
}
