/*
 * Wraps a single abort-auto-scan command. Once Perform has completed it, LoadProperties exposes
 * the command's AutoScanStopped result.
 */
using System.Collections.Generic;

using SelraNia.USB.Cmds;

namespace SelraNia.USB.Operations
{
    public class OpDnetAutoScanStop : OperationBase
    {
        private CmdDnetAbortAutoScan _abortAutoScanCmd;

        public OpDnetAutoScanStop()
            : base()
        {

        }

        public bool AutoScanStopped { get; set; }

        public override bool PrepareCommands()
        {
            _commands = new List<BaseUSBCmd>();

            _abortAutoScanCmd = new CmdDnetAbortAutoScan();
            if (!_abortAutoScanCmd.PreparePayload())
            {
                return false;
            }

            _commands.Add(_abortAutoScanCmd);

            return true;
        }

        public override void LoadProperties()
        {
            // Relies on PrepareCommands having created _abortAutoScanCmd; before that call the
            // field is null.
            this.AutoScanStopped = _abortAutoScanCmd.AutoScanStopped;
        }
    }
}
