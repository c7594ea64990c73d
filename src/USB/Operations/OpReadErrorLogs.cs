/*
 * Reads the device's error log with one CmdReadErrorLog command and exposes its length and
 * characters through a Read_ErrorLogs record. PrepareCommands queues the command. LoadProperties
 * then copies the command's ErrorLogsLength and ErrorLog into the record, overwriting whatever the
 * setters stored.
 */
using System;
using System.Collections.Generic;
using SelraNia.USB.Cmds;
using SelraNia.USB.Structures;

namespace SelraNia.USB.Operations
{
    /// <summary>
    /// The class has no access modifier, so it is internal to its assembly.
    /// </summary>
    class OpReadErrorLogs : OperationBase
    {
        private CmdReadErrorLog _errorLogCmd;
        private Read_ErrorLogs _errorLogsInfo = new Read_ErrorLogs();


        public OpReadErrorLogs() { }

        public UInt16 ErrorLogsLength
        {
            get { return _errorLogsInfo.ErrorLogsLength; }
            set { _errorLogsInfo.ErrorLogsLength = value; }
        }

        public char[] ErrorLog
        {
            get { return _errorLogsInfo.ErrorLog; }
            set { _errorLogsInfo.ErrorLog = value; }
        }

        /// <summary>
        /// No exceptions are caught here. A payload failure returns false with an empty command
        /// list.
        /// </summary>
        public override Boolean PrepareCommands()
        {
            _commands = new List<BaseUSBCmd>();
            
                _errorLogCmd = new CmdReadErrorLog();
                if (!_errorLogCmd.PreparePayload())
                {
                    return false;
                }
                _commands.Add(_errorLogCmd);

                return true;
            
        }

        public override void LoadProperties()
        {
            _errorLogsInfo.ErrorLogsLength = _errorLogCmd.ErrorLogsLength;
            _errorLogsInfo.ErrorLog = _errorLogCmd.ErrorLog;
        }
    }
}
