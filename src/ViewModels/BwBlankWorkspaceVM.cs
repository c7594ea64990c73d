/*
 * Supplies one shared workspace view model that puts blank views in its configuration and status
 * slots and hands status update start and stop to a blank status view model.
 */
using System;
using System.Windows;
using SelraNia.Interfaces;
using SelraNia.Views;

namespace SelraNia.ViewModels
{
    /// <summary>
    /// Singleton that houses the blank pair of workspace views, used as a placeholder when
    /// a SelraNia has no BridgeWay.
    /// </summary>
    public sealed class BwBlankWorkspaceVM : BaseWorkspaceVM, IBridgeWayVM
    {
        /// <summary>
        /// Reading this property is what first runs the private constructor, through the lazy field
        /// below.
        /// </summary>
        public static BwBlankWorkspaceVM Instance { get { return _instance.Value; } }

        private BlankView _configView = new BlankView();
        private BlankViewStatus _statusView = new BlankViewStatus();
        
        private BwBlankWorkspaceVM()
        {
            _statusVM = new BlankStatusVM();

            _propertyValues["BillboardConfig"] = "Configuration Tool";
            _propertyValues["BillboardStatus"] = "Status";

            // Field initializers have already created both views before this body runs, so these
            // entries are never null.
            _propertyValues["ConfigView"] = _configView;
            _propertyValues["StatusView"] = _statusView;

            CurrentVM = this;
        }

        #region Overrides

        /// <summary>
        /// The cast relies on _statusVM still holding the BlankStatusVM assigned in the
        /// constructor.
        /// </summary>
        public override void StartStatusUpdates()
        {
            ((BlankStatusVM)_statusVM).StartStatusUpdates();
        }

        public override void StopStatusUpdates()
        {
            ((BlankStatusVM)_statusVM).StopStatusUpdates();
        }

        #endregion
        
        #region Singleton implementation

        private static readonly Lazy<BwBlankWorkspaceVM> _instance =
           new Lazy<BwBlankWorkspaceVM>(() => new BwBlankWorkspaceVM());

        #endregion
    }
}
