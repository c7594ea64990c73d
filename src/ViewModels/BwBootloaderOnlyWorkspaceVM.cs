/*
 * Supplies one shared workspace view model for a bootloader-only BridgeWay, pairing a blank
 * configuration view with a bootloader status view and handing status updates to a bootloader
 * status view model.
 */
using System;
using System.Windows;
using SelraNia.Interfaces;
using SelraNia.Views;

namespace SelraNia.ViewModels
{
    /// <summary>
    /// Singleton that houses a blank configuration view and a bootloader status view, used as a
    /// placeholder when a SelraNia has no type-specific configuration tool.
    /// </summary>
    public sealed class BwBootloaderOnlyWorkspaceVM : BaseWorkspaceVM, IBridgeWayVM
    {
        public static BwBootloaderOnlyWorkspaceVM Instance { get { return _instance.Value; } }

        private BlankView _configView = new BlankView();
        private BootloaderViewStatus _statusView = new BootloaderViewStatus();
        
        private BwBootloaderOnlyWorkspaceVM()
        {
            // Unlike the blank workspace, this one sets the inherited model field, here to the
            // bootloader-only constant.
            _bwayModel = Resources.Constants.BwModel_BootloaderOnly;

            _statusVM = new BootloaderStatusVM();
            
            _propertyValues["BillboardConfig"] = "Configuration Tool";
            _propertyValues["BillboardStatus"] = "Bootloader-Only BridgeWay Status";

            _propertyValues["ConfigView"] = _configView;
            _propertyValues["StatusView"] = _statusView;

            CurrentVM = this;
        }
               
        #region Overrides

        /// <summary>
        /// The cast succeeds only while _statusVM still holds the BootloaderStatusVM assigned in
        /// the constructor.
        /// </summary>
        public override void StartStatusUpdates()
        {
            ((BootloaderStatusVM)_statusVM).StartStatusUpdates();
        }

        public override void StopStatusUpdates()
        {
            ((BootloaderStatusVM)_statusVM).StopStatusUpdates();
        }

        #endregion
        
        #region Singleton implementation

        /// <summary>
        /// Lazy in its default mode builds the instance once, even when several threads read
        /// Instance at the same time.
        /// </summary>
        private static readonly Lazy<BwBootloaderOnlyWorkspaceVM> _instance =
           new Lazy<BwBootloaderOnlyWorkspaceVM>(() => new BwBootloaderOnlyWorkspaceVM());

        #endregion
    }
}
