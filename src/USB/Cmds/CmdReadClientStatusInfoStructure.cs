/*
 * Assigns the status-info command code only; the DeviceNet and J1939 subclasses add the length and
 * the parsing.
 */
namespace SelraNia.USB.Cmds
{
    using SelraNia.USB.Structures;

    public class CmdReadClientStatusInfoStructure : BaseUSBCmd
    {
        public CmdReadClientStatusInfoStructure() : base()
        {
            _command = Resources.Constants.BwCmd_ReadClientStatusInfoStruct;
        }
    }
}
