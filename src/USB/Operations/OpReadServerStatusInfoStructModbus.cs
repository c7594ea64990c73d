/*
 * Queues one command that reads the Modbus server status structure and, after the command has run,
 * copies that structure into a field owned by this operation. The ModbusStatusInfo getter exposes
 * the field.
 */
using System;
using System.Collections.Generic;
using SelraNia.USB.Cmds;
using SelraNia.USB.Structures;

namespace SelraNia.USB.Operations
{
    public class OpReadServerStatusInfoStructModbus : OperationBase
    {
        CmdReadServerStatusInfoStructure_Modbus _readModbusStatusInfoCmd;

        /// <summary>
        /// The field is created at declaration so there is an instance to pass to CopyTo in
        /// LoadProperties.
        /// </summary>
        private StatusInfo_Modbus _modbusStatusInfo = new StatusInfo_Modbus();

        public OpReadServerStatusInfoStructModbus()
        {
        }

        public StatusInfo_Modbus ModbusStatusInfo
        {
            get
            {
                return _modbusStatusInfo;
            }
        }

        public override bool PrepareCommands()
        {
            _commands = new List<BaseUSBCmd>();

            _readModbusStatusInfoCmd = new CmdReadServerStatusInfoStructure_Modbus();
            if (!_readModbusStatusInfoCmd.PreparePayload()) return false;
            _commands.Add(_readModbusStatusInfoCmd);

            return true;
        }

        public override void LoadProperties()
        {
            // This reads the command field, so PrepareCommands must have run first.
            _readModbusStatusInfoCmd.ModbusStatusInfo.CopyTo(_modbusStatusInfo);
        }
    }
}
