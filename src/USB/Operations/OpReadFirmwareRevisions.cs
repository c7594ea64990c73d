/*
 * Reads the BootloaderRevision and ExecRevision values with a single CmdReadFirmwareRevisions
 * command. PrepareCommands queues the command, and LoadProperties copies both values into the
 * public properties.
 */
using System;
using System.Collections.Generic;
using SelraNia.USB.Cmds;

namespace SelraNia.USB.Operations
{
    public class OpReadFirmwareRevisions : OperationBase
    {
        private CmdReadFirmwareRevisions _readFirmwareRevisions;

        public OpReadFirmwareRevisions()
        {
        }

        /// <summary>
        /// Both revisions read 0 until LoadProperties copies them in. The public setters let
        /// callers overwrite them before or after that.
        /// </summary>
        public UInt16 BootloaderRevision { get; set; }
        public UInt16 ExecRevision { get; set; }

        public override Boolean PrepareCommands()
        {
            _commands = new List<BaseUSBCmd>();

            _readFirmwareRevisions = new CmdReadFirmwareRevisions();
            if(!_readFirmwareRevisions.PreparePayload())
            {
                return false;
            }
            _commands.Add(_readFirmwareRevisions);

            return true;
        }

        public override void LoadProperties()
        {
            BootloaderRevision = _readFirmwareRevisions.BootloaderRevision;
            ExecRevision = _readFirmwareRevisions.ExecRevision;
        }
    }
}
