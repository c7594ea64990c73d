/*
 * Defines which device reads refresh a Profinet-to-J1939 status page and where each result goes.
 * AddStatusOperations fills the inherited list with seven pairs. Each pair holds an operation
 * object and a handler that casts that operation back to its own type. The handler then copies the
 * results into inherited properties or into the two status structures kept here. The view is
 * created in the constructor with this view model, and CurrentVM, StatusView and the two status
 * info getters expose what it binds to.
 */
using SelraNia.USB;
using SelraNia.USB.Operations;
using SelraNia.USB.Structures;
using SelraNia.Views;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace SelraNia.ViewModels
{
    public class ProfinetToJ1939StatusVM : BaseStatusVM
    {
        private ProfinetToJ1939StatusView _statusView;

        private StatusInfo_Profinet _profinetStatusInfo = new StatusInfo_Profinet();
        private StatusInfo_J1939 _j1939StatusInfo = new StatusInfo_J1939();
        
        public ProfinetToJ1939StatusVM()
        {
            _statusView = new ProfinetToJ1939StatusView(this);
        }

        public ProfinetToJ1939StatusVM CurrentVM
        {
            get { return this; }
        }

        public UserControl StatusView
        {
            get
            {
                return _statusView;
            }
        }

        public StatusInfo_Profinet ProfinetStatusInfo
        {
            get { return _profinetStatusInfo; }
        }

        public StatusInfo_J1939 J1939StatusInfo
        {
            get { return _j1939StatusInfo; }
        }

        public override void AddStatusOperations()
        {
            // A new list replaces any earlier one, so calling this again does not duplicate
            // entries.
            _updateStatusOps = new List<Tuple<OperationBase, Action<OperationBase>>>();
            _updateStatusOps.Add(new Tuple<OperationBase, Action<OperationBase>>(
                new OpGetRunIdleState(), 
                operation => {
                    // The cast matches the operation created just above in the same pair; pairing
                    // a handler with another operation type would throw InvalidCastException.
                    var readOp = (OpGetRunIdleState)operation;
                    RunIdleState = readOp.RunIdleState;
                }));

            _updateStatusOps.Add(new Tuple<OperationBase, Action<OperationBase>>(
                new OpReadFirmwareRevisions(),
                operation => {
                    var readOp = (OpReadFirmwareRevisions)operation;
                    BootRevision = readOp.BootloaderRevision;
                    ExecRevision = readOp.ExecRevision;
                }));

            _updateStatusOps.Add(new Tuple<OperationBase, Action<OperationBase>>(
                new OpGetMajorFault(),
                operation => {
                    var readOp = (OpGetMajorFault)operation;
                    // This is the bridgeway's own major fault, kept apart from the server
                    // (Profinet) and client (J1939) error codes read next.
                    BridgeWayFaultCode = readOp.MajorFault;
                }));

            _updateStatusOps.Add(new Tuple<OperationBase, Action<OperationBase>>(
                new OpReadServerErrorCode(),
                operation => {
                    var readOp = (OpReadServerErrorCode)operation;
                    ProfinetFaultCode = readOp.ServerErrorCode;
                }));

            _updateStatusOps.Add(new Tuple<OperationBase, Action<OperationBase>>(
                new OpReadClientErrorCode(),
                operation => {
                    var readOp = (OpReadClientErrorCode)operation;
                    J1939FaultCode = readOp.ClientErrorCode;
                }));

            _updateStatusOps.Add(new Tuple<OperationBase, Action<OperationBase>>(
                new OpReadServerStatusInfoStructProfinet(),
                operation => {
                    var readOp = (OpReadServerStatusInfoStructProfinet)operation;
                    // The field is passed by ref, so CopyTo may write or replace it. The J1939
                    // copy below receives the existing object instead.
                    readOp.ProfinetStatusInfo.CopyTo(ref _profinetStatusInfo);
                }));

            _updateStatusOps.Add(new Tuple<OperationBase, Action<OperationBase>>(
                new OpReadClientStatusInfoStructJ1939(),
                operation => {
                    var readOp = (OpReadClientStatusInfoStructJ1939)operation;
                    readOp.J1939StatusInfo.CopyTo(_j1939StatusInfo);
                }));
        }
    }
}
