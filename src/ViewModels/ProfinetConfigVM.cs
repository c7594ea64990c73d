/*
 * Exposes a Profinet model's settings as bindable properties for an editing page and validates its
 * two connection table sizes. Each setter reads the model's current value into a local and hands
 * it to the base Set with a callback. Only that callback writes the model and marks the workspace
 * as holding unsaved changes. Speed and duplex are translated between the model's byte codes and
 * the indices 0, 1 and 2. Validation follows IDataErrorInfo: the indexer checks one named
 * property, or all of them when given null or empty, and Error, HasNoErrors and
 * IsConfigurationValid all build on it.
 */
using SelraNia.Models;
using System;
using System.ComponentModel;
using System.Text;
using System.Text.RegularExpressions;

namespace SelraNia.ViewModels
{
    /// <summary>
    /// View model for Profinet configuration page.
    /// </summary>
    public class ProfinetConfigVM : Mvvm.ObservableObject, IDataErrorInfo
    {
        /// <summary>
        /// The model is stored by reference, so edits made here land in the caller's object; the
        /// owning view model can later swap it through the internal ProfinetConfig setter.
        /// </summary>
        public ProfinetConfigVM(Profinet profinet)
        {
            ProfinetConfig = profinet;
        }

        public bool ConfigurationChanged
        {
            set
            {
                // Write-only trigger whose assigned value is ignored. A null property name tells
                // bound views that every property may have changed, so they re-read all values
                // from the model, for example after the model has been replaced.
                RaisePropertyChanged(null);
            }
        }

        /// <summary>
        /// Proxies the workspace-wide unsaved-changes flag rather than keeping its own; each setter
        /// below sets it to true inside its Set callback.
        /// </summary>
        public bool IsChanged
        {
            get
            {
                return WorkspaceManager.Instance.HasUnsavedChanges;
            }

            set
            {
                WorkspaceManager.Instance.HasUnsavedChanges = value;
            }
        }

        /// <summary>
        /// Contains Profinet device information for the current workspace/bridgeway loaded.
        /// </summary>
        public Profinet ProfinetConfig { get; internal set; }

        public bool IsDHCP
        {
            get
            {
                return ProfinetConfig.IsDHCP;
            }
            set
            {
                bool tmpVal = ProfinetConfig.IsDHCP;
                // The local copy stands in for a backing field: Set receives it by ref, and the
                // model itself is written only in the callback, together with IsChanged.
                Set(ref tmpVal, value,
                    (oldVal, newVal) =>
                    {
                        ProfinetConfig.IsDHCP = newVal;
                        IsChanged = true;
                    },
                    "IsDHCP");
            }
        }

        public bool IsACD
        {
            get
            {
                return ProfinetConfig.IsACD;
            }
            set
            {
                bool tmpVal = ProfinetConfig.IsACD;
                Set(ref tmpVal, value,
                    (oldVal, newVal) =>
                    {
                        ProfinetConfig.IsACD = newVal;
                        IsChanged = true;
                    },
                    "IsACD");
            }
        }

        public int EthernetSpeed
        {
            get
            {
                // Maps the model's speed code to a selector index: ten megabit gives 2, hundred
                // megabit gives 1, and any other code, automatic included, gives 0.
                if (ProfinetConfig.Speed == Profinet.SpeedTenMbps)
                    return 2;
                else if (ProfinetConfig.Speed == Profinet.SpeedHundredMbps)
                    return 1;

                return 0;
            }
            set
            {
                var tmpVal = ProfinetConfig.Speed;
                // Index 1 selects hundred megabit and 2 selects ten. Any other value, such as 0 or
                // an out-of-range 5, falls back to automatic speed.
                byte setVal = Profinet.SpeedAuto;
                if (value == 1)
                    setVal = Profinet.SpeedHundredMbps;
                else if (value == 2)
                    setVal = Profinet.SpeedTenMbps;

                // The notified name is EthernetSpeed, the property views bind to, not the model's
                // Speed.
                Set(ref tmpVal, setVal,
                    (oldVal, newVal) =>
                    {
                        ProfinetConfig.Speed = newVal;
                        IsChanged = true;
                    },
                    "EthernetSpeed");
            }
        }

        public int DuplexMode
        {
            get
            {
                // Uses the same 0, 1, 2 scheme as EthernetSpeed: half duplex gives 2, full gives
                // 1, and every other code, automatic included, gives 0.
                switch (ProfinetConfig.Duplex)
                {
                    case Profinet.DuplexHalf:
                        return 2;
                    case Profinet.DuplexFull:
                        return 1;
                    default:
                        return 0;
                }
            }
            set
            {
                var tmpVal = ProfinetConfig.Duplex;
                // Automatic is the default, so only 1 and 2 change it; an unknown index such as 3
                // is stored as automatic.
                byte setVal = Profinet.DuplexAuto;
                switch (value)
                {
                    case 1:
                        setVal = Profinet.DuplexFull;
                        break;
                    case 2:
                        setVal = Profinet.DuplexHalf;
                        break;
                    default:
                        break;
                }
                
                Set(ref tmpVal, setVal,
                    (oldVal, newVal) =>
                    {
                        ProfinetConfig.Duplex = newVal;
                        IsChanged = true;
                    },
                    "DuplexMode");
            }
        }

        public uint IPAddress
        {
            get
            {
                return ProfinetConfig.IPAddress;
            }
            set
            {
                var tmpVal = ProfinetConfig.IPAddress;
                Set(ref tmpVal, value,
                    (oldVal, newVal) =>
                    {
                        ProfinetConfig.IPAddress = newVal;
                        IsChanged = true;
                    },
                    "IPAddress");
            }
        }

        public uint SubnetMask
        {
            get
            {
                return ProfinetConfig.SubnetMask;
            }
            set
            {
                var tmpVal = ProfinetConfig.SubnetMask;
                Set(ref tmpVal, value,
                    (oldVal, newVal) =>
                    {
                        ProfinetConfig.SubnetMask = newVal;
                        IsChanged = true;
                    },
                    "SubnetMask");
            }
        }

        public uint Gateway
        {
            get
            {
                return ProfinetConfig.Gateway;
            }
            set
            {
                var tmpVal = ProfinetConfig.Gateway;
                Set(ref tmpVal, value,
                    (oldVal, newVal) =>
                    {
                        ProfinetConfig.Gateway = newVal;
                        IsChanged = true;
                    },
                    "Gateway");
            }
        }

        /// <summary>
        /// Of these settings, only the two connection sizes have rules here; the indexer below
        /// checks them against the Profinet minimum and maximum constants.
        /// </summary>
        public ushort InputPointsSize
        {
            get
            {
                return ProfinetConfig.InputPointsSize;
            }
            set
            {
                var tmpVal = ProfinetConfig.InputPointsSize;
                Set(ref tmpVal, value,
                    (oldVal, newVal) =>
                    {
                        ProfinetConfig.InputPointsSize = newVal;
                        IsChanged = true;
                    },
                    "InputPointsSize");
            }
        }

        public ushort OutputPointsSize
        {
            get
            {
                return ProfinetConfig.OutputPointsSize;
            }
            set
            {
                var tmpVal = ProfinetConfig.OutputPointsSize;
                Set(ref tmpVal, value,
                    (oldVal, newVal) =>
                    {
                        ProfinetConfig.OutputPointsSize = newVal;
                        IsChanged = true;
                    },
                    "OutputPointsSize");
            }
        }

        #region Validation
        public string Error
        {
            get
            {
                // A null name makes the indexer check every rule and join the messages with line
                // breaks.
                return this[null];
            }
        }

        public string this[string propertyName]
        {
            get
            {
                // Null or empty means the whole-object error. In that case each message ends in a
                // newline so several stack on separate lines, while a single-property query gets
                // one message with no trailing break.
                bool all = String.IsNullOrEmpty(propertyName);
                string delimiter = (all == true) ? Environment.NewLine : string.Empty;
                StringBuilder error = new StringBuilder();

                if (all || propertyName == "InputPointsSize")
                {
                    // Both bounds are inclusive: a size equal to the minimum or maximum constant
                    // passes, and only values outside that range produce the message.
                    if (InputPointsSize < Resources.Constants.MinInputTable_Profinet || InputPointsSize > Resources.Constants.MaxInputTable_Profinet)
                    {
                        error.Append(string.Format("Input Connection Size must be between {0} and {1}.{2}",
                            Resources.Constants.MinInputTable_Profinet, Resources.Constants.MaxInputTable_Profinet, delimiter));
                    }
                }

                if (all || propertyName == "OutputPointsSize")
                {
                    if (OutputPointsSize < Resources.Constants.MinOutputTable_Profinet || OutputPointsSize > Resources.Constants.MaxOutputTable_Profinet)
                    {
                        error.Append(string.Format("Output Connection Size must be between {0} and {1}.{2}",
                            Resources.Constants.MinOutputTable_Profinet, Resources.Constants.MaxOutputTable_Profinet, delimiter));
                    }
                }

                // Returns null when no rule failed; HasNoErrors treats that, like an empty string,
                // as valid.
                if (error.Length > 0)
                    return error.ToString();

                return null;
            }
        }

        public bool HasNoErrors
        {
            get
            {
                return (string.IsNullOrEmpty(Error));
            }
        }

        /// <summary>
        /// When any rule fails, this logs the joined messages and returns false; otherwise it
        /// returns true without logging.
        /// </summary>
        public bool IsConfigurationValid()
        {
            if (!HasNoErrors)
            {
                // Each newline between messages becomes a space so the log entry stays on one
                // line. For example, two failing sizes give both sentences on a single line
                // separated by spaces, plus a trailing space.
                string errStr = Regex.Replace(Error, Environment.NewLine, " ");
                EventLog.Instance.Log(string.Format("{0}.IsConfigurationValid: Errors in the Profinet interface configuration. {1}",
                    this.GetType().Name, errStr));
                return false;
            }

            return true;
        }
        #endregion
    }
}
