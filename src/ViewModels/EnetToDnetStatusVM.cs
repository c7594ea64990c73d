/*
 * Gathers live status from an Ethernet-to-DeviceNet gateway and exposes it for binding. The
 * constructor wraps this view model and several status objects in PropertyCollections keyed by
 * property name, then creates the view over them. AddStatusOperations fills the inherited
 * _updateStatusOps list with pairs of a device operation and a callback. Each callback casts its
 * operation back to the concrete type and writes the results into properties or into the status
 * objects the collections wrap. The slave arrays are fixed buffers that are updated in place and
 * raise a notification only when their contents differ.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using SelraNia.Models;
using SelraNia.Resources;
using SelraNia.USB.Operations;
using SelraNia.USB.Structures;
using SelraNia.Views;

namespace SelraNia.ViewModels
{
    public class EnetToDnetStatusVM : BaseStatusVM
    {
        #region PRIVATEPROPERTIES
        private EnetToDnetStatusView _statusView;
        private StatusInfo_Ethernet _ethernetStatusInfo = new StatusInfo_Ethernet();
        private StatusInfo_DeviceNet _dnetStatusInfo = new StatusInfo_DeviceNet();

        private bool _isEthernetIP;
        private bool _isModbusTCP;

        /// <summary>
        /// Both buffers stay at DeviceNet_MaxNodes entries for the object's lifetime. The setters
        /// below copy into them instead of replacing them.
        /// </summary>
        private bool[] _slaveActive = new bool[Constants.DeviceNet_MaxNodes];
        private byte[] _slaveStatus = new byte[Constants.DeviceNet_MaxNodes];


		private PropertyCollection<EnetToDnetStatusVM> _bridgewayProps;
		private PropertyCollection<StatusInfo_Ethernet> _enetStatusProps;
		private PropertyCollection<StatusInfo_DeviceNet> _dnetProps;
		private PropertyCollection<StatusInfo_EthInterface> _enetIntfProps;
		private PropertyCollection<StatusInfo_EthMedia> _enetMediaProps;
		private PropertyCollection<StatusInfo_Eip> _eipProps;
		private PropertyCollection<StatusInfo_MbTcp> _mbtcpProps;

		#endregion
		#region CONSTRUCTORS
		public EnetToDnetStatusVM()
        {
			#region BRIDGEWAY_PROPERTIES

			// The names are plain strings looked up on the wrapped object, here this view model
			// and its base class. Renaming a display property needs the matching entry here
			// changed too.
			_bridgewayProps = new PropertyCollection<EnetToDnetStatusVM>(
				this,
				new List<string>() { "RunIdleStateDisplay",
									"BootRevisionDisplay",
									"ExecRevisionDisplay",
									"BridgeWayFaultCodeDisplay",
									"EthernetStatusDisplay",
									"EthernetFaultCodeDisplay",
									"DeviceNetStatusDisplay",
									"DeviceNetFaultCodeDisplay"
				});

			_enetStatusProps = new PropertyCollection<StatusInfo_Ethernet>(
				_ethernetStatusInfo,
				new List<string>() { "IPConfigStateDisplay",
										"IPAddressDisplay",
										"NetmaskDisplay",
										"GatewayDisplay",
										"LinkStateDisplay",
										"DuplexDisplay",
										"SpeedDisplay",
										"MacAddressDisplay"						
				});


			_dnetProps = new PropertyCollection<StatusInfo_DeviceNet>(
				_dnetStatusInfo,
				new List<string>() { "CurrentAddress",
										"ErrorCount",
										"BusOffCount",
										"OverrunCount",
										"RxCount",
										"TxCount",
										"TxReqCount",
										"ScanCount"

				});

			// This collection and the three below are built over the sub-objects
			// _ethernetStatusInfo holds at this moment. Because they receive the instances
			// themselves, they keep referring to these objects.
			_enetIntfProps = new PropertyCollection<StatusInfo_EthInterface>(
				_ethernetStatusInfo.InterfaceStatusInfo,
				new List<string>() { "InOctets",
										"InUnicastPackets",
										"InNonUnicastPackets",
										"InDiscards",
										"InErrors",
										"InUnknownProtocols",
										"OutOctets",
										"OutUnicastPackets",
										"OutNonUnicastPackets",
										"OutDiscards",
										"OutErrors",
										"LinkDown"
				});

			_enetMediaProps = new PropertyCollection<StatusInfo_EthMedia>(
				_ethernetStatusInfo.MediaStatusInfo,
				new List<string>() { "AlignmentErrors",
										"FCSErrors",
										"SingleCollisions",
										"MultipleCollisions",
										"SQETestErrors",
										"DeferredTransmissions",
										"LateCollisions",
										"ExcessiveCollisions",
										"MACTransmitErrors",
										"CarrierSenseErrors",
										"FrameTooLong",
										"MACReceiveErrors"
				});

			_eipProps = new PropertyCollection<StatusInfo_Eip>(
				_ethernetStatusInfo.EipStatusInfo,
				new List<string>() { "MaxActiveIOConnections",
										"NumCurrentIOConnections",
										"MaxActiveExplicitIOConnections",
										"NumCurrentExplicitIOConnections",
										"NumFailedConnections",
										"NumTimedOutConnections",
										"NumTCPConnectionsUsed",
										"MaxTCPConnectionsUsed",
										"NumCurrentTCPConnections",
										"NumSuccessfulSentIOMessages",
										"MaxSuccessfulRecvIOMessages",
										"NumFailedSentIOMessages",
										"NumFailedRecvIOMessages",
										"NumSentClass3Messages",
										"NumRecvClass3Messages",
										"NumSentUCMMMessages",
										"NumRecvUCMMMessages"
				});

			_mbtcpProps = new PropertyCollection<StatusInfo_MbTcp>(
				_ethernetStatusInfo.MbTcpStatusInfo,
				new List<string>() { "BusMsgCounter",
										"BusErrorCounter",
										"SlaveMsgCounter",
										"ExceptionResponseCounter",
										"NoResponseCounter",
										"RxOverrunCounter"
				});


			#endregion
			// The view is built after every collection is assigned, so it receives a view model
			// whose collection properties are already non-null.
			_statusView = new EnetToDnetStatusView(this);
            
        }

        #endregion
        #region PUBLIC_PROPERTIES

        public bool[] SlaveActive
        {
            get { return _slaveActive; }
            set
            {
                // SequenceEqual throws on a null value. An array shorter than the buffer compares
                // unequal and then makes Array.Copy throw. Elements past DeviceNet_MaxNodes are
                // not copied.
                if (!_slaveActive.SequenceEqual(value))
                {
                    // Copying into the existing array keeps the reference handed out by the getter
                    // valid, so holders of it see the new contents after the notification.
                    Array.Copy(value, _slaveActive, _slaveActive.Length);
                    RaisePropertyChanged("SlaveActive");
                }
            }
        }

        public byte[] SlaveStatus
        {
            get { return _slaveStatus; }
            set
            {
                // The same rules as SlaveActive apply: the notification fires only when the
                // contents differ, and value needs at least DeviceNet_MaxNodes bytes.
                if (!_slaveStatus.SequenceEqual(value))
                {
                    Array.Copy(value, _slaveStatus, _slaveStatus.Length);
                    RaisePropertyChanged("SlaveStatus");
                }
            }
        }

        public bool IsEthernetIP
        {
            get { return _isEthernetIP; }
            set
            {
                Set(ref _isEthernetIP, value);
            }
        }

        public bool IsModbusTCP
        {
            get { return _isModbusTCP; }
            set
            {
                Set(ref _isModbusTCP, value);
            }
        }

        public EnetToDnetStatusVM CurrentVM
        {
            get { return this; }
        }

        public UserControl StatusView
        {
            get { return _statusView; }
        }

		//data collections to bind to
		public PropertyCollection<EnetToDnetStatusVM> BridgeWayProperties { get { return _bridgewayProps; } }
		public PropertyCollection<StatusInfo_Ethernet> EnetStatusProperties { get { return _enetStatusProps; } }
		public PropertyCollection<StatusInfo_DeviceNet> DeviceNetProperties { get { return _dnetProps; } }
		public PropertyCollection<StatusInfo_EthInterface> EnetIntfProperties { get { return _enetIntfProps; } }
		public PropertyCollection<StatusInfo_EthMedia> EnetMediaProperties { get { return _enetMediaProps; } }
		public PropertyCollection<StatusInfo_Eip> EipProperties { get { return _eipProps; } }
		public PropertyCollection<StatusInfo_MbTcp> MbTcpProperties { get { return _mbtcpProps; } }

		#endregion
		#region PUBLIC_METHODS


		// initialies list of operations to use to get the status
		// and the callbacks to handle the results
		public override void AddStatusOperations()
        {

            // A fresh list replaces whatever the inherited field held, so calling this again does
            // not duplicate entries.
            _updateStatusOps = new List<Tuple<OperationBase, Action<OperationBase>>>();

            // Each entry pairs an operation object with a callback that takes OperationBase. The
            // callback casts back to the concrete type it is paired with, so changing one side
            // without the other throws InvalidCastException when the callback gets that operation.
            _updateStatusOps.Add(new Tuple<OperationBase, Action<OperationBase>>(new OpGetRunIdleState(),
                       (operation) =>
                       {
                           var op = (OpGetRunIdleState)operation;
                           RunIdleState = op.RunIdleState;
                       }
                   ));
            _updateStatusOps.Add(new Tuple<OperationBase, Action<OperationBase>>(new OpReadFirmwareRevisions(),
                       (operation) =>
                       {
                           var op = (OpReadFirmwareRevisions)operation;
                           BootRevision = op.BootloaderRevision;
                           ExecRevision = op.ExecRevision;
                       }
                   ));
            _updateStatusOps.Add(new Tuple<OperationBase, Action<OperationBase>>(new OpGetMajorFault(),
                       (operation) =>
                       {
                           var op = (OpGetMajorFault)operation;
                           BridgeWayFaultCode = op.MajorFault;
                       }
                   ));
            _updateStatusOps.Add(new Tuple<OperationBase, Action<OperationBase>>(new OpReadServerStatus(),
                       (operation) =>
                       {
                           var op = (OpReadServerStatus)operation;
                           // Casting a raw value to an enum never fails in C#, so a code with no
                           // named member is stored as its number.
                           ServerStatus = (Constants.ServerStatusEnum)op.ServerStatus;
                       }
                   ));
            _updateStatusOps.Add(new Tuple<OperationBase, Action<OperationBase>>(new OpReadServerErrorCode(),
                       (operation) =>
                       {
                           var op = (OpReadServerErrorCode)operation;
                           EthernetFaultCode = op.ServerErrorCode;
                       }
                   ));
            _updateStatusOps.Add(new Tuple<OperationBase, Action<OperationBase>>(new OpReadClientStatus(),
                       (operation) =>
                       {
                           var op = (OpReadClientStatus)operation;
                           ClientStatus = (Constants.ClientStatusEnum)op.ClientStatus;
                       }
                   ));
            _updateStatusOps.Add(new Tuple<OperationBase, Action<OperationBase>>(new OpReadClientErrorCode(),
                       (operation) =>
                       {
                           var op = (OpReadClientErrorCode)operation;
                           DeviceNetFaultCode = op.ClientErrorCode;
                       }
                   ));


            _updateStatusOps.Add(new Tuple<OperationBase, Action<OperationBase>>(new OpReadCurrentConfigEnet(),
                (operation) =>
                {
                    var op = (OpReadCurrentConfigEnet)operation;
                    // Any nonzero flag counts as enabled: EthernetIPEnabled 1 gives true and 0
                    // gives false. The two flags are read independently, so both can be true at
                    // once.
                    IsEthernetIP = (op.EthernetConfig.EthernetIPEnabled != 0);
                    IsModbusTCP = (op.EthernetConfig.ModbusTcpEnabled != 0);
                }
            ));

            _updateStatusOps.Add(new Tuple<OperationBase, Action<OperationBase>>(new OpReadServerStatusInfoStructEthernet(),
                (operation) =>
                {
                    var op = (OpReadServerStatusInfoStructEthernet)operation;
                    // The field is passed by reference, so CopyTo may update it in place or assign
                    // a different instance to it.
                    op.EthernetStatusInfo.CopyTo(ref _ethernetStatusInfo);
                }
            ));
            _updateStatusOps.Add(new Tuple<OperationBase, Action<OperationBase>>(new OpReadClientStatusInfoStructDeviceNet(),
                (operation) =>
                {
                    var op = (OpReadClientStatusInfoStructDeviceNet)operation;
                    // _dnetStatusInfo is the instance _dnetProps was built over, so the results
                    // are written into the object that collection wraps.
                    op.DeviceNetStatusInfo.CopyTo(_dnetStatusInfo);
                    // This goes through the setter, so the buffer copy and the change check above
                    // apply.
                    SlaveStatus = _dnetStatusInfo.SlaveStatus;
                    // BitArray reads each byte least significant bit first, so bit n of byte k
                    // lands at index 8k + n. For example, a first byte of 0x05 marks indexes 0 and
                    // 2 as active.
                    var bits = new BitArray(_dnetStatusInfo.ActiveSlaves);
                    var values = new bool[Constants.DeviceNet_MaxNodes];
                    // CopyTo throws if the bits outnumber DeviceNet_MaxNodes. When there are fewer
                    // bits, the remaining entries stay false.
                    bits.CopyTo(values, 0);
                    SlaveActive = values;
                }
            ));
        }


        #endregion
    }
}
