/*
 * Reads the current Modbus configuration; only the command code is set here.
 */
namespace SelraNia.USB.Cmds
{
    public class CmdReadCurrentConfigModbus : CmdReadConfigModbus
    {
        public CmdReadCurrentConfigModbus() : base()
        {
            _command = Resources.Constants.BwCmd_ReadCurrentConfig_ModbusRtu;
        }
    }
}
