using SelraNia.Interfaces;
using SelraNia.Models;
using SelraNia.Resources;
using SelraNia.USB.Operations;
using SelraNia.USB.Structures;
using SelraNia.Views;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace SelraNia.ViewModels
{
    /// <summary>
    /// MbusToJ1939StatusVM is the status view model for the
    ///  Modbus to J1939 BridgeWay
    /// </summary>
    public class MbusToJ1939StatusVM : BaseStatusVM
    {
        #region Member Variables
        private MbusToJ1939StatusView _statusView;
        private PropertyCollection<MbusToJ1939StatusVM>   _bridgewayProps;
        private PropertyCollection<StatusInfo_J1939>      _j1939Props;
        private PropertyCollection<StatusInfo_Modbus>     _modbusProps;
        private StatusInfo_Modbus                   _modbusStatusInfo = new StatusInfo_Modbus();
        private StatusInfo_J1939                    _j1939StatusInfo = new StatusInfo_J1939();
        #endregion Member Variables

        #region Constructor
        public MbusToJ1939StatusVM()
        {
            // selected properties from this class which will be shown in the BridgeWay tab
            _bridgewayProps = new PropertyCollection<MbusToJ1939StatusVM>(this,
                new List<string>()
                {"RunIdleStateDisplay", "BootRevisionDisplay", "ExecRevisionDisplay", "BridgeWayFaultCodeDisplay", "ModbusStatusDisplay",
                 "ModbusFaultCodeDisplay", "J1939StatusDisplay", "J1939FaultCodeDisplay"});
            // selected properties from the StatusInfo_J1939 structure
            _j1939Props = new PropertyCollection<StatusInfo_J1939>(_j1939StatusInfo,
                new List<string>()
                {"CurrentAddress", "ErrorCount", "BusOffCount", "OverrunCount", "RxCount", "TxCount", "TxReqCount", 
                 "RxTpSessions", "MaxRxTpSessions", "BAMSessionCount", "BAMSessionsDropped", "BAMSessionsNotRegistered", 
                 "RTSSessionCount", "RTSSessionsDropped", "RTSSessionsNotRegistered"});
            // selected properties from the StatusInfo_Modbus structure
            _modbusProps = new PropertyCollection<StatusInfo_Modbus>(_modbusStatusInfo,
                new List<string>()
                {"SerialRxCount", "SerialTxCount", "SerialRxQueueOverflow", "SerialTxQueueOverflow", "SerialParityErrors", "SerialRxOverrun",
                 "BusMsgCounter", "BusErrorCounter", "SlaveMsgCounter", "ExceptionResponseCounter", "NoResponseCounter"});

            // The view is created last so that the property collections it binds to already exist.
            _statusView = new MbusToJ1939StatusView(this);
        }

        #endregion Constructor

        #region Properties

        public MbusToJ1939StatusVM CurrentVM => this;
        /// <summary>
        /// The UserControl to be shown in the main window.
        /// </summary>
        public UserControl StatusView  => _statusView;

        /// <summary>
        /// BridgeWayProperties is the collection of properties from this
        /// object that will be shown in the BridgeWay tab
        /// </summary>
        public PropertyCollection<MbusToJ1939StatusVM> BridgeWayProperties
        {
            get { return _bridgewayProps; }
        }

        /// <summary>
        /// J1939Properties is the collection of properties from the StatusInfo_J1939
        /// structure that will be shown in the J1939 tab.
        /// </summary>
        public PropertyCollection<StatusInfo_J1939> J1939Properties
        {
            get { return _j1939Props; }
        }

        /// <summary>
        /// ModbusProperties is the collection of properties from the StatusInfo_Modbus
        /// structure that will be shown in the Modbus tab.
        /// </summary>
        public PropertyCollection<StatusInfo_Modbus> ModbusProperties
        {
            get { return _modbusProps; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Adds the device status operations of the
        /// Modbus to J1939 BridgeWay
        /// </summary>
        public override void AddStatusOperations()
        {
            // The list is rebuilt on each call, so repeated calls do not add duplicate operations.
            // Each entry pairs a device operation with the action that stores its result.
            _updateStatusOps = new List<Tuple<OperationBase, Action<OperationBase>>>();

            _updateStatusOps.Add(new Tuple<OperationBase, Action<OperationBase>>(new OpGetRunIdleState(),
                new Action<OperationBase>((operation) =>
                {
                    // The cast relies on the action being called with the operation from the same
                    // tuple. An operation of a different type would throw InvalidCastException.
                    OpGetRunIdleState op = (OpGetRunIdleState)operation;
                    this.RunIdleState = op.RunIdleState;
                })));

            _updateStatusOps.Add(new Tuple<OperationBase, Action<OperationBase>>(new OpReadFirmwareRevisions(),
                new Action<OperationBase>((operation) =>
                {
                    OpReadFirmwareRevisions op = (OpReadFirmwareRevisions)operation;
                    this.BootRevision = op.BootloaderRevision;
                    this.ExecRevision = op.ExecRevision;
                })));

            _updateStatusOps.Add(new Tuple<OperationBase, Action<OperationBase>>(new OpGetMajorFault(),
                new Action<OperationBase>((operation) =>
                {
                    OpGetMajorFault op = (OpGetMajorFault)operation;
                    this.BridgeWayFaultCode = op.MajorFault;
                })));

            _updateStatusOps.Add(new Tuple<OperationBase, Action<OperationBase>>(new OpReadServerStatus(),
                new Action<OperationBase>((operation) =>
                {
                    OpReadServerStatus op = (OpReadServerStatus)operation;
                    // The raw status is cast straight to the enum. An unknown value stays as an
                    // unnamed enum number and does not throw.
                    this.ServerStatus = (Constants.ServerStatusEnum)op.ServerStatus;
                })));

            _updateStatusOps.Add(new Tuple<OperationBase, Action<OperationBase>>(new OpReadServerErrorCode(),
                new Action<OperationBase>((operation) =>
                {
                    OpReadServerErrorCode op = (OpReadServerErrorCode)operation;
                    this.ModbusFaultCode = op.ServerErrorCode;
                })));

            _updateStatusOps.Add(new Tuple<OperationBase, Action<OperationBase>>(new OpReadClientStatus(),
                new Action<OperationBase>((operation) =>
                {
                    OpReadClientStatus op = (OpReadClientStatus)operation;
                    this.ClientStatus = (Constants.ClientStatusEnum)op.ClientStatus;
                })));

            _updateStatusOps.Add(new Tuple<OperationBase, Action<OperationBase>>(new OpReadClientErrorCode(),
                new Action<OperationBase>((operation) =>
                {
                    OpReadClientErrorCode op = (OpReadClientErrorCode)operation;
                    this.J1939FaultCode = op.ClientErrorCode;
                })));

            _updateStatusOps.Add(new Tuple<OperationBase, Action<OperationBase>>(new OpReadServerStatusInfoStructModbus(),
                new Action<OperationBase>((operation) =>
                {
                    OpReadServerStatusInfoStructModbus op = (OpReadServerStatusInfoStructModbus)operation;
                    // update the properties of the Modbus status info structure:
                    op.ModbusStatusInfo.CopyTo(_modbusStatusInfo);
                })));

            _updateStatusOps.Add(new Tuple<OperationBase, Action<OperationBase>>(new OpReadClientStatusInfoStructJ1939(),
                new Action<OperationBase>((operation) =>
                {
                    OpReadClientStatusInfoStructJ1939 op = (OpReadClientStatusInfoStructJ1939)operation;
                    // update the properties of the J1939 status info structure:
                    op.J1939StatusInfo.CopyTo(_j1939StatusInfo);
                })));
        }

        #endregion Methods
    }
}
