/*
 * Wraps a single start-auto-scan command. PrepareCommands copies the I/O size per slave and the
 * scan time from this operation into the command. After a successful Perform, LoadProperties
 * copies the command's AutoScanStarted result back.
 */
using System.Collections.Generic;

using SelraNia.USB.Cmds;

namespace SelraNia.USB.Operations
{
    public class OpDnetAutoScanStart : OperationBase
    {
        private CmdDnetStartAutoScan _startAutoScanCmd;

        public OpDnetAutoScanStart()
            : base()
        {

        }

        /// <summary>
        /// Set IOSizePerSlave and AutoScanTimeSecs before calling PrepareCommands, because their
        /// byte values are copied into the command at that point.
        /// </summary>
        public byte IOSizePerSlave { get; set; }
        public byte AutoScanTimeSecs { get; set; }
        public bool AutoScanStarted { get; set; }

        public override bool PrepareCommands()
        {
            _commands = new List<BaseUSBCmd>();

            _startAutoScanCmd = new CmdDnetStartAutoScan()
                {
                    IOSizePerSlave = this.IOSizePerSlave,
                    AutoScanTimeSecs = this.AutoScanTimeSecs
                };

            if (!_startAutoScanCmd.PreparePayload())
            {
                return false;
            }

            _commands.Add(_startAutoScanCmd);

            return true;
        }

        public override void LoadProperties()
        {
            // _startAutoScanCmd is only assigned by PrepareCommands, so this must run after it.
            this.AutoScanStarted = _startAutoScanCmd.AutoScanStarted;
        }

    }
}
