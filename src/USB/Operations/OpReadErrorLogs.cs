using System;
using System.Collections.Generic;
using SelraNia.USB.Cmds;
using SelraNia.USB.Structures;

namespace SelraNia.USB.Operations
{
    /// <summary>
    /// Reads the device error log with one command and exposes its length and characters.
    /// </summary>
    class OpReadErrorLogs : OperationBase
    {
        private CmdReadErrorLog _errorlogCmd;
        private Read_ErrorLogs _errorlogsinfo = new Read_ErrorLogs();


        public OpReadErrorLogs() { }

        public UInt16 ErrorLogsLength
        {
            get { return _errorlogsinfo.ErrorLogsLength; }
            set { _errorlogsinfo.ErrorLogsLength = value; }
        }

        public char[] ErrorLog
        {
            get { return _errorlogsinfo.ErrorLog; }
            set { _errorlogsinfo.ErrorLog = value; }
        }

        /// <summary>
        /// Unlike the config reads, an exception here is not caught and reaches the caller.
        /// </summary>
        public override Boolean PrepareCommands()
        {
            _commands = new List<BaseUSBCmd>();
            
                _errorlogCmd = new CmdReadErrorLog();
                if (!_errorlogCmd.PreparePayload())
                {
                    return false;
                }
                _commands.Add(_errorlogCmd);

                return true;
            
        }

        public override void LoadProperties()
        {
            _errorlogsinfo.ErrorLogsLength = _errorlogCmd.ErrorLogsLength;
            // The array is assigned by reference, not copied, so the command and this operation
            // share it.
            _errorlogsinfo.ErrorLog = _errorlogCmd.ErrorLog;
        }
    }
}
