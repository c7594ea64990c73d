/*
 * Reads the pending Modbus configuration; only the command code is set here.
 */
namespace SelraNia.USB.Cmds
{
    public class CmdReadPendingConfigModbus : CmdReadConfigModbus
    {
        public CmdReadPendingConfigModbus() : base()
        {
            _command = Resources.Constants.BwCmd_ReadPendingConfig_ModbusRtu;
        }
    }
}
