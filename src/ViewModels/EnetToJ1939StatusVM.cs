/*
 * Shows live status for a device that bridges Ethernet and J1939. The constructor wraps status
 * objects in property collections, each given a list of property names for display. The view is
 * created last and receives this model. AddStatusOperations builds a list that pairs each device
 * operation with a callback. Each callback casts the finished operation to its own type and copies
 * the result into this model's properties or into the shared Ethernet and J1939 status objects.
 * Those status objects, and the sub-objects read from the Ethernet one at construction, are what
 * the collections expose.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using SelraNia.Models;
using SelraNia.Mvvm;
using static SelraNia.Resources.Constants;
using SelraNia.USB.Operations;
using SelraNia.USB.Structures;
using SelraNia.Views;

namespace SelraNia.ViewModels
{
    /// <summary>
    /// Status model for the Ethernet-to-J1939 bridge. It is used as the view's data source and
    /// exposes its own instance, its view and its grouped status collections.
    /// </summary>
    public class EnetToJ1939StatusVM : BaseStatusVM
    {
        #region Fields

        /// <summary>
        /// Built in the constructor with this model passed in, and returned through StatusView.
        /// </summary>
        private EnetToJ1939StatusView _statusView;

        /// <summary>
        /// Both flags are set from the device's current Ethernet configuration when the
        /// OpReadCurrentConfigEnet callback runs. Set is used so that changes are announced to
        /// bindings.
        /// </summary>
        private Boolean _isEthernetIP;
        private Boolean _isModbusTCP;

        /// <summary>
        /// This collection wraps this model itself. Its names therefore refer to display properties
        /// reachable on this class, such as the fault code and revision displays.
        /// </summary>
        private PropertyCollection<EnetToJ1939StatusVM>    _bridgewayProps;
        private PropertyCollection<StatusInfo_Ethernet>    _enetStatusProps;
        private PropertyCollection<StatusInfo_J1939>       _j1939Props;
        private PropertyCollection<StatusInfo_EthInterface> _enetIntfProps;
        private PropertyCollection<StatusInfo_EthMedia>    _enetMediaProps;
        private PropertyCollection<StatusInfo_Eip>         _eipProps;
        private PropertyCollection<StatusInfo_MbTcp>       _mbtcpProps;

        /// <summary>
        /// Created at field initialisation, which runs before the constructor body. The constructor
        /// can therefore wrap these objects and their interface, media, EIP and Modbus TCP
        /// sub-objects.
        /// </summary>
        private StatusInfo_Ethernet    _ethernetStatusInfo = new StatusInfo_Ethernet();
        private StatusInfo_J1939       _j1939StatusInfo    = new StatusInfo_J1939();

        #endregion // Fields

        #region Constructors

        public EnetToJ1939StatusVM()
        {
            // Property names are given as strings. Renaming a property on the wrapped type is not
            // caught by the compiler, so these lists must be updated with it.
            _bridgewayProps = new PropertyCollection<EnetToJ1939StatusVM>(this, new List<String> {
                "RunIdleStateDisplay", "BootRevisionDisplay", 
                "ExecRevisionDisplay", "BridgeWayFaultCodeDisplay",
                "EthernetStatusDisplay", "EthernetFaultCodeDisplay", 
                "J1939StatusDisplay", "J1939FaultCodeDisplay"
            });

            _enetStatusProps = new PropertyCollection<StatusInfo_Ethernet>(_ethernetStatusInfo, new List<String>
            {
                "IPConfigStateDisplay", "IPAddressDisplay", "NetmaskDisplay", "GatewayDisplay", 
                "LinkStateDisplay", "DuplexDisplay", "SpeedDisplay", "MacAddressDisplay"
            });

            _j1939Props = new PropertyCollection<StatusInfo_J1939>(_j1939StatusInfo, new List<String>
            {
                "CurrentAddress", "ErrorCount", "BusOffCount", "OverrunCount", 
                "RxCount", "TxCount", "TxReqCount", 
                "RxTpSessions", "MaxRxTpSessions", "BAMSessionCount", "BAMSessionsDropped",
                "BAMSessionsNotRegistered", "RTSSessionCount", "RTSSessionsDropped", "RTSSessionsNotRegistered"
            });

            // The sub-object is read from _ethernetStatusInfo here, once. This collection keeps
            // the instance that existed at construction.
            _enetIntfProps = new PropertyCollection<StatusInfo_EthInterface>(_ethernetStatusInfo.InterfaceStatusInfo, new List<String>
            {
                "InOctets", "InUnicastPackets", "InNonUnicastPackets", "InDiscards",
                "InErrors", "InUnknownProtocols", "OutOctets", "OutUnicastPackets",
                "OutNonUnicastPackets", "OutDiscards", "OutErrors", "LinkDown"
            });

            _enetMediaProps = new PropertyCollection<StatusInfo_EthMedia>(_ethernetStatusInfo.MediaStatusInfo, new List<String>
            {
                "AlignmentErrors", "FCSErrors", "SingleCollisions", "MultipleCollisions", 
                "SQETestErrors", "DeferredTransmissions", "LateCollisions", "ExcessiveCollisions",
                "MACTransmitErrors", "CarrierSenseErrors", "FrameTooLong", "MACReceiveErrors"
            });
            
            _eipProps = new PropertyCollection<StatusInfo_Eip>(_ethernetStatusInfo.EipStatusInfo, new List<String>
            {
                "MaxActiveIOConnections", "NumCurrentIOConnections", "MaxActiveExplicitIOConnections", 
                "NumCurrentExplicitIOConnections", "NumFailedConnections", "NumTimedOutConnections", 
                "NumTCPConnectionsUsed", "MaxTCPConnectionsUsed", "NumCurrentTCPConnections", 
                "NumSuccessfulSentIOMessages", "MaxSuccessfulRecvIOMessages", "NumFailedSentIOMessages", 
                "NumFailedRecvIOMessages", "NumSentClass3Messages", "NumRecvClass3Messages", 
                "NumSentUCMMMessages", "NumRecvUCMMMessages"
            });

            _mbtcpProps = new PropertyCollection<StatusInfo_MbTcp>(_ethernetStatusInfo.MbTcpStatusInfo, new List<String>
            {
                "BusMsgCounter", "BusErrorCounter", "SlaveMsgCounter", 
                "ExceptionResponseCounter", "NoResponseCounter", "RxOverrunCounter"
            });

            // The view is created after every collection is assigned. Anything the view reads from
            // this model while it is being constructed is already set.
            _statusView = new EnetToJ1939StatusView(this);
        }

        #endregion // Constructors

        #region Properties

        public Boolean IsEthernetIP
        {
            get { return _isEthernetIP; }
            set { Set(ref _isEthernetIP, value); }
        }

        public Boolean IsModbusTCP
        {
            get { return _isModbusTCP; }
            set { Set(ref _isModbusTCP, value); }
        }

        /// <summary>
        /// Returns the model itself, so a binding can take the whole model as its value.
        /// </summary>
        public EnetToJ1939StatusVM CurrentVM
        {
            get { return this; }
        }

        public UserControl StatusView
        {
            get { return _statusView; }
        }

        public PropertyCollection<EnetToJ1939StatusVM> BridgeWayProperties
        {
            get { return _bridgewayProps; }
        }

        public PropertyCollection<StatusInfo_Ethernet> EnetStatusProperties
        {
            get { return _enetStatusProps; }
        }

        public PropertyCollection<StatusInfo_J1939> J1939Properties
        {
            get { return _j1939Props; }
        }

        public PropertyCollection<StatusInfo_EthInterface> EnetIntfProperties
        {
            get { return _enetIntfProps; }
        }

        public PropertyCollection<StatusInfo_EthMedia> EnetMediaProperties
        {
            get { return _enetMediaProps; }
        }

        public PropertyCollection<StatusInfo_Eip> EipProperties
        {
            get { return _eipProps; }
        }

        public PropertyCollection<StatusInfo_MbTcp> MbTcpProperties
        {
            get { return _mbtcpProps; }
        }

        #endregion // Properties

        #region Methods

        /// <summary>
        /// Replaces any earlier list with a new one on each call. Each entry pairs an operation
        /// instance with a callback that receives the completed operation and stores its results
        /// here. Callbacks only assign values and never issue further operations.
        /// </summary>
        public override void AddStatusOperations()
        {
            _updateStatusOps = new List<Tuple<OperationBase, Action<OperationBase>>>();

            _updateStatusOps.Add(new Tuple<OperationBase, Action<OperationBase>>(
                new OpGetRunIdleState(), 
                operation =>
                        {
                            // The cast matches the operation created in the same tuple. Moving a
                            // callback to a different operation would make this throw
                            // InvalidCastException.
                            var op = (OpGetRunIdleState)operation;
                            RunIdleState = op.RunIdleState;
                        }
                        ));

            _updateStatusOps.Add(new Tuple<OperationBase, Action<OperationBase>>(
                new OpReadFirmwareRevisions(),
                operation =>
                        {
                            var op = (OpReadFirmwareRevisions)operation;
                            // One operation supplies both the bootloader and executable revisions,
                            // so both are updated together.
                            BootRevision = op.BootloaderRevision;
                            ExecRevision = op.ExecRevision;
                        }
                        ));

            _updateStatusOps.Add(new Tuple<OperationBase, Action<OperationBase>>(
                new OpGetMajorFault(), 
                operation =>
                        {
                            var op = (OpGetMajorFault)operation;
                            BridgeWayFaultCode = op.MajorFault;
                        }
                        ));


            _updateStatusOps.Add(new Tuple<OperationBase, Action<OperationBase>>(
                new OpReadServerStatus(), 
                operation =>
                        {
                            var op = (OpReadServerStatus)operation;
                            // The raw value is cast to the enum without a range check. A value
                            // with no named member still becomes an enum value and does not throw.
                            ServerStatus = (ServerStatusEnum)op.ServerStatus;
                        }
                        ));

            _updateStatusOps.Add(new Tuple<OperationBase, Action<OperationBase>>(
                new OpReadServerErrorCode(),
                operation =>
                        {
                            var op = (OpReadServerErrorCode)operation;
                            // The server error code feeds the Ethernet fault code, and the client
                            // error code below feeds the J1939 fault code.
                            EthernetFaultCode = op.ServerErrorCode;
                        }
                        ));

            _updateStatusOps.Add(new Tuple<OperationBase, Action<OperationBase>>(
                new OpReadClientStatus(),
                operation =>
                        {
                            var op = (OpReadClientStatus)operation;
                            ClientStatus = (ClientStatusEnum)op.ClientStatus;
                        }
                        ));
            
            _updateStatusOps.Add(new Tuple<OperationBase, Action<OperationBase>>(
                new OpReadClientErrorCode(),
                operation =>
                        {
                            var op = (OpReadClientErrorCode)operation;
                            J1939FaultCode = op.ClientErrorCode;
                        }
                        ));

            _updateStatusOps.Add(new Tuple<OperationBase, Action<OperationBase>>(
                new OpReadCurrentConfigEnet(),
                operation =>
                        {
                            var op = (OpReadCurrentConfigEnet)operation;
                            // Any nonzero field counts as enabled. For example, 1 or 255 gives
                            // true and 0 gives false. The two protocols are tested separately, so
                            // both can be true at once.
                            IsEthernetIP = (op.EthernetConfig.EthernetIPEnabled  == 0) ? false : true;
                            IsModbusTCP  = (op.EthernetConfig.ModbusTcpEnabled  == 0)  ? false : true;
                        }
                        ));

            _updateStatusOps.Add(new Tuple<OperationBase, Action<OperationBase>>(
                new OpReadServerStatusInfoStructEthernet(),
                operation =>
                        {
                            var op = (OpReadServerStatusInfoStructEthernet)operation;
                            // The Ethernet status is copied into the field passed by ref.
                            op.EthernetStatusInfo.CopyTo(ref _ethernetStatusInfo);
                        }
                        ));

            _updateStatusOps.Add(new Tuple<OperationBase, Action<OperationBase>>(
                new OpReadClientStatusInfoStructJ1939(),
                operation =>
                        {
                            var op = (OpReadClientStatusInfoStructJ1939)operation;
                            // Copies the read values into _j1939StatusInfo, the object given to
                            // the J1939 property collection in the constructor.
                            op.J1939StatusInfo.CopyTo(_j1939StatusInfo);
                        }
                        ));
        }

        #endregion // Methods
    }
}
