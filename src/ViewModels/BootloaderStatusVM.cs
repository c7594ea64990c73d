using System;
using System.Collections.Generic;

using SelraNia.USB.Operations;
using static SelraNia.Resources.Constants;

namespace SelraNia.ViewModels
{
    /// <summary>
    /// Status view model for a device in bootloader mode; it polls only run/idle state and firmware
    /// revisions.
    /// </summary>
    public class BootloaderStatusVM : BaseStatusVM
    {
        #region Methods

        /// <summary>
        /// Because this is a construct that depends upon a child class' implementation,
        /// we must call this method in the child class' constructor after the contents
        /// of this class' constructor have finished running. That is simply NOT possible,
        /// so this method is called on-demand to activate status updates.
        /// </summary>
        public override void AddStatusOperations()
        {
            // Rebuilt with new operation objects on every pass, so no operation state carries over
            // from one pass to the next.
            _updateStatusOps = new List<Tuple<OperationBase, Action<OperationBase>>>();

            _updateStatusOps.Add(new Tuple<OperationBase, Action<OperationBase>>(new OpGetRunIdleState(),
                                                                                 (operation) =>
            {
                // The cast holds because this action is paired with an OpGetRunIdleState in the
                // same tuple.
                var op = (OpGetRunIdleState) operation;
                RunIdleState = op.RunIdleState;
            }));

            _updateStatusOps.Add(new Tuple<OperationBase, Action<OperationBase>>(new OpReadFirmwareRevisions(),
                                                                                 (operation) =>
                                                                                 {
                                                                                     var op = (OpReadFirmwareRevisions) operation;
                                                                                     BootRevision = op.BootloaderRevision;
                                                                                     ExecRevision = op.ExecRevision;
                                                                                 }));
        }

        #endregion
    }
}
