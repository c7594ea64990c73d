/*
 * Base for a workspace view model that ties one BridgeWay to its configuration and status view
 * models and exposes what the view binds to. Each workspace task is a virtual method whose base
 * version throws NotImplementedException, so derived classes must supply the behaviour. These
 * tasks are copying a device's configuration into the view model, validating it, XML
 * serialization, binary import, writing pending config, loading config streams, and starting and
 * stopping status updates. Display text and views are read from a protected dictionary keyed by
 * property name, and each of those properties is marked as depending on CurrentVM.
 */
using System;
using System.Collections.Generic;

using SelraNia.USB;
using SelraNia.USB.Operations;
using static SelraNia.USB.Transaction;
using static SelraNia.Resources.Constants;
using SelraNia.Interfaces;
using SelraNia.Mvvm;

using System.Threading;

using System.Xml;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;

using System.IO;

namespace SelraNia.ViewModels
{
    public class BaseWorkspaceVM : ObservableObject
    {
        #region Fields

        /// <summary>
        /// Captured when the object is built and kept for derived classes that need to post work
        /// back to that context.
        /// </summary>
        protected readonly SynchronizationContext _syncContext;
        protected IBridgeWay _bridgeWay;
        protected IConfigVM _configVM;
        /// <summary>
        /// Assigned by derived classes and exposed read-only through StatusVM.
        /// </summary>
        protected BaseStatusVM _statusVM;
        private IBridgeWayVM _currentVM = null;

        #endregion

        #region Constructor

        public BaseWorkspaceVM()
        {
            _syncContext = SynchronizationContext.Current;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Every virtual method here throws with the runtime type's name. For example, a derived
        /// class named FooWorkspaceVM that skips this override reports
        /// "FooWorkspaceVM.TransferConfigToVM".
        /// </summary>
        public virtual void TransferConfigToVM(IBridgeWay source)
        {
            throw (new NotImplementedException(string.Format("{0}.TransferConfigToVM"
                                                             , GetType().Name)));
        }

        public virtual bool IsConfigurationValid()
        {
            throw (new NotImplementedException(string.Format("{0}.IsConfigurationValid"
                                                             , GetType().Name)));
        }

        public virtual void Serialize(XmlWriter writer,
                                      XmlSerializerNamespaces xmlNameSpace)
        {
            throw (new NotImplementedException(string.Format("{0}.Serialize"
                                                             , GetType().Name)));
        }

        public virtual void Deserialize(XmlReader reader)
        {
            throw (new NotImplementedException(string.Format("{0}.Deserialize"
                                                             , GetType().Name)));
        }

        /// <summary>
        /// version, serverType and clientType are there for overrides; the base version ignores
        /// them and throws.
        /// </summary>
        public virtual bool Import(BinaryReader reader,
                                   int version,
                                   int serverType,
                                   int clientType)
        {
            throw (new NotImplementedException(string.Format("{0}.Import"
                                                             , GetType().Name)));
        }

        public virtual OperationBase WritePendingConfig(string workspacePath)
        {
            throw (new NotImplementedException(string.Format("{0}.WritePendingConfig"
                                                             , GetType().Name)));
        }

        public virtual void LoadConfig(MemoryStream serverConfig,
                                       MemoryStream clientConfig,
                                       bool workspaceLoadedFromBridgeWay)
        {
            throw (new NotImplementedException(string.Format("{0}.LoadConfig"
                                                             , GetType().Name)));
        }

        /// <summary>
        /// Not tied to _statusVM here; any forwarding to the status view model belongs in an
        /// override.
        /// </summary>
        public virtual void StartStatusUpdates()
        {
            throw (new NotImplementedException(string.Format("{0}.StartStatusUpdates"
                                                             , GetType().Name)));
        }

        public virtual void StopStatusUpdates()
        {
            throw (new NotImplementedException(string.Format("{0}.StopStatusUpdates"
                                                             , GetType().Name)));
        }

        #endregion

        #region Properties

        /// <summary>
        /// The DependsOn attributes on the display and view properties below all name CurrentVM.
        /// </summary>
        public IBridgeWayVM CurrentVM
        {
            get { return _currentVM; }
            set
            {
                this.Set(ref _currentVM, value);
            }
        }

        /// <summary>
        /// Gets/sets the workspace's IBridgeWay.
        /// </summary>
        public IBridgeWay BridgeWayI
        {
            get { return _bridgeWay; }
            set
            {
                this.Set(ref _bridgeWay, value);
            }
        }

        /// <summary>
        /// Gets/sets the workspace's IConfigVM.
        /// </summary>
        public IConfigVM ConfigVMI
        {
            get { return _configVM; }
            set
            {
                this.Set(ref _configVM, value);
            }
        }

        /// <summary>
        /// Keyed by the names of the properties that read it, with each value starting as an empty
        /// string. Entries are read with as, so a value of another type reads as null.
        /// </summary>
        protected Dictionary<string, object> _propertyValues = new Dictionary<string, object>
        {
            { "BillboardConfig", string.Empty },
            { "BillboardStatus", string.Empty },
            { "UserManualTitle", string.Empty },
            { "UserManualLocation", string.Empty }
        };

        [DependsOn("CurrentVM")]
        public string BillboardConfig
        {
            get { return _propertyValues["BillboardConfig"] as string; }
        }

        [DependsOn("CurrentVM")]
        public string BillboardStatus
        {
            get { return _propertyValues["BillboardStatus"] as string; }
        }

        [DependsOn("CurrentVM")]
        public string UserManualTitle
        {
            get { return _propertyValues["UserManualTitle"] as string; }
        }

        [DependsOn("CurrentVM")]
        public string UserManualLocation
        {
            get { return _propertyValues["UserManualLocation"] as string; }
        }

        /// <summary>
        /// Reads the "ConfigView" entry with as UserControl, so a stored object of another type
        /// reads as null; StatusView works the same way.
        /// </summary>
        [DependsOn("CurrentVM")]
        public UserControl ConfigView
        {
            get { return _propertyValues["ConfigView"] as UserControl; }
        }

        [DependsOn("CurrentVM")]
        public UserControl StatusView
        {
            get { return _propertyValues["StatusView"] as UserControl; }
        }

        /// <summary>
        /// Starts at BwModel_Uninitialized; BridgeWayModel has no setter, so only derived classes
        /// change it, through this protected field.
        /// </summary>
        protected ushort _bwayModel = BwModel_Uninitialized;

        public ushort BridgeWayModel
        {
            get { return _bwayModel; }
        }

        public BaseStatusVM StatusVM
        {
            get { return _statusVM; }
        }

        #endregion
    }
}
