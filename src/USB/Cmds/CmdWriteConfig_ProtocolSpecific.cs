/*
 * Sends a Modbus, DeviceNet or Profinet configuration to the device as pending config, with no
 * reply payload expected. Each command keeps its own configuration structure. The parameter
 * constructor fills it through CopyTo by ref, and the parameterless one leaves it at its defaults.
 * PreparePayload serializes the structure into the request buffer with its Save method. Any
 * exception from Save is logged with the class name and makes PreparePayload return false.
 */
using SelraNia.USB.Structures;
using System;

namespace SelraNia.USB.Cmds
{
    /// <summary>
    /// Allows host to write validated Modbus config to device.
    /// </summary>
    public class CmdWritePendingConfigModbus : BaseExpectsEmptyResponse
    {
        /// <summary>
        /// Default-constructed, so the parameterless constructor sends default Modbus values.
        /// </summary>
        private Config_Modbus _modbusConfiguration = new Config_Modbus();

        public CmdWritePendingConfigModbus()
        {
            // Both constructors select the same ModbusRtu write command code.
            _command = Resources.Constants.BwCmd_WritePendingConfig_ModbusRtu;
        }


        public CmdWritePendingConfigModbus(Config_Modbus modbusConfiguration)
        {
            _command = Resources.Constants.BwCmd_WritePendingConfig_ModbusRtu;

            // Passes the field by ref so CopyTo fills or replaces this command's own structure.
            modbusConfiguration.CopyTo(ref _modbusConfiguration);
        }

        /// <summary>
        /// Prepares the request payload.
        /// </summary>
        public override bool PreparePayload()
        {
            var returnValue = false;

            InitPayloadBuffers();

            try
            {
                // The byte layout is set entirely by Config_Modbus.Save.
                _modbusConfiguration.Save(_requestPayload);
                returnValue = true;
            }
            catch (Exception ex)
            {
                EventLog.Instance.Log("{0}.PreparePayload: \"{1}\"", GetType().Name, ex.Message);
            }

            return returnValue;
        }    
    }


    /// <summary>
    /// Allows host to write validated DeviceNet config to device.
    /// </summary>
    public class CmdWritePendingConfigDeviceNet : BaseExpectsEmptyResponse
    {
        /// <summary>
        /// Default-constructed, so the parameterless constructor sends default DeviceNet values.
        /// </summary>
        private Config_DeviceNet _dnetConfiguration = new Config_DeviceNet();

        public CmdWritePendingConfigDeviceNet()
        {
            _command = Resources.Constants.BwCmd_WritePendingConfig_Devicenet;
        }


        public CmdWritePendingConfigDeviceNet(Config_DeviceNet dnetConfiguration)
        {
            _command = Resources.Constants.BwCmd_WritePendingConfig_Devicenet;

            dnetConfiguration.CopyTo(ref _dnetConfiguration);
        }

        /// <summary>
        /// Prepares the request payload.
        /// </summary>
        public override bool PreparePayload()
        {
            var returnValue = false;

            InitPayloadBuffers();

            try
            {
                // Config_DeviceNet.Save decides the request bytes; a throw leaves returnValue
                // false.
                _dnetConfiguration.Save(_requestPayload);
                returnValue = true;
            }
            catch (Exception ex)
            {
                EventLog.Instance.Log("{0}.PreparePayload: \"{1}\"", GetType().Name, ex.Message);
            }

            return returnValue;
        }    
    }

    /// <summary>
    /// Allows host to write validated Profinet config to device.
    /// </summary>
    public class CmdWritePendingConfigProfinet : BaseExpectsEmptyResponse
    {
        /// <summary>
        /// Default-constructed, so the parameterless constructor sends default Profinet values.
        /// </summary>
        private Config_Profinet _profinetConfiguration = new Config_Profinet();

        public CmdWritePendingConfigProfinet()
        {
            _command = Resources.Constants.BwCmd_WritePendingConfig_Profinet;
        }


        public CmdWritePendingConfigProfinet(Config_Profinet profinetConfiguration)
        {
            _command = Resources.Constants.BwCmd_WritePendingConfig_Profinet;

            // As in the other variants, the Profinet structure is populated through CopyTo by ref.
            profinetConfiguration.CopyTo(ref _profinetConfiguration);
        }

        /// <summary>
        /// Prepares the request payload.
        /// </summary>
        public override bool PreparePayload()
        {
            var returnValue = false;

            InitPayloadBuffers();

            try
            {
                // Config_Profinet.Save decides the request bytes; a throw leaves returnValue
                // false.
                _profinetConfiguration.Save(_requestPayload);
                returnValue = true;
            }
            catch (Exception ex)
            {
                EventLog.Instance.Log("{0}.PreparePayload: \"{1}\"", GetType().Name, ex.Message);
            }

            return returnValue;
        }    
    }
}
