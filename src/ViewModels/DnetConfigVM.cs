/*
 * Exposes a DeviceNet model object to the UI as bindable, validated properties. Each setter
 * translates the UI value and hands it to the base Set with a callback that writes it into the
 * wrapped DeviceNet object and flags the shared workspace as unsaved. Baud rate and input safe
 * state appear as small indexes (0, 1, 2) that are mapped to and from the model's constants.
 * IsConfigurationValid reads the accumulated validation state from the base class and writes a
 * one-line error summary to the event log.
 */
using SelraNia.Models;
using System;
using System.Windows;

namespace SelraNia.ViewModels
{
    public class DnetConfigVM : UserInputVM
    {
        #region Constants
        /// <summary>
        /// Used by the Range attribute on MacAddress: {0} receives the display name, {1} the
        /// minimum and {2} the maximum MAC address.
        /// </summary>
        private const string _errorMacAddress = "{0} must be between {1}  and {2}.";
        #endregion

        public DnetConfigVM(DeviceNet deviceNet)
        {
            DeviceNetConfig = deviceNet;
        }

        /// <summary>
        /// Write-only trigger: the assigned value is ignored, and a change notification with a null
        /// property name is raised, which under INotifyPropertyChanged conventions asks bindings to
        /// re-read every property.
        /// </summary>
        public bool ConfigurationChanged
        {
            set
            {
                RaisePropertyChanged(null);
            }
        }

        /// <summary>
        /// Proxies the global WorkspaceManager flag rather than holding per-object state, so a
        /// change through any view model marks the whole workspace unsaved.
        /// </summary>
        public bool IsChanged
        {
            get { return WorkspaceManager.Instance.HasUnsavedChanges; }
            set { WorkspaceManager.Instance.HasUnsavedChanges = value; }
        }

        public DeviceNet DeviceNetConfig { get; internal set; }

        [System.ComponentModel.DataAnnotations.Range(Resources.Constants.DeviceNet_MinMacAddress, Resources.Constants.DeviceNet_MaxMacAddress, ErrorMessage = _errorMacAddress)]
        [System.ComponentModel.DataAnnotations.Display(Name = "MAC Address")]
        [ViewModels.ValidateOnPropertyChanged]
        public byte MacAddress
        {
            get { return DeviceNetConfig.MacAddress; }
            set
            {
                // The value lives in the model, not in a field, so Set gets a local copy by ref.
                // Only the callback writes the value into DeviceNetConfig and sets IsChanged;
                // writing through the ref changes just the local.
                Mvvm.ObservableObject.PropertyChangedCallback<byte> action = (oldVal, newVal) => { DeviceNetConfig.MacAddress = newVal; IsChanged = true; };
                byte current = DeviceNetConfig.MacAddress;
                Set<byte>(ref current, value, action, "MacAddress");
            }
        }

        public byte BaudRate
        {
            get
            {
                // Maps the stored rate to a list index: 125K to 0, 500K to 2, and anything else,
                // including 250K, to 1.
                switch (DeviceNetConfig.BaudRate)
                {
                    case DeviceNet.BaudRate_125K:
                        return 0;
                    case DeviceNet.BaudRate_500K:
                        return 2;
                    default:
                        return 1;
                }
            }
            set
            {
                byte newValue;
                // Inverse mapping. An out-of-range index such as 5 falls to the default and stores
                // 250K, which the getter then reports as 1.
                switch (value)
                {
                    case 0:
                        newValue = DeviceNet.BaudRate_125K;
                        break;
                    case 2:
                        newValue = DeviceNet.BaudRate_500K;
                        break;
                    default:
                        newValue = DeviceNet.BaudRate_250K;
                        break;
                }

                Mvvm.ObservableObject.PropertyChangedCallback<byte> action = (oldVal, newVal) => { DeviceNetConfig.BaudRate = newVal; IsChanged = true; };
                byte current = DeviceNetConfig.BaudRate;
                Set<byte>(ref current, newValue, action, "BaudRate");
            }
        }

        public bool IsAutoBaudEnabled
        {
            get { return DeviceNetConfig.IsAutoBaudEnabled; }
            set
            {
                Mvvm.ObservableObject.PropertyChangedCallback<bool> action = (oldVal, newVal) => { DeviceNetConfig.IsAutoBaudEnabled = newVal; IsChanged = true; };
                bool current = DeviceNetConfig.IsAutoBaudEnabled;
                Set<bool>(ref current, value, action, "IsAutoBaudEnabled");
            }
        }

        public bool IsActiveNodeListEnabled
        {
            get { return DeviceNetConfig.IsActiveNodeListEnabled; }
            set
            {
                Mvvm.ObservableObject.PropertyChangedCallback<bool> action = (oldVal, newVal) => { DeviceNetConfig.IsActiveNodeListEnabled = newVal; IsChanged = true; };
                bool current = DeviceNetConfig.IsActiveNodeListEnabled;
                Set<bool>(ref current, value, action, "IsActiveNodeListEnabled");
            }
        }

        public byte InputSafeState
        {
            get
            {
                if (DeviceNetConfig.InputSafeState == DeviceNet.InputSafeState_ZeroData)
                    return 1;
                else if (DeviceNetConfig.InputSafeState == DeviceNet.InputSafeState_NegativeOne)
                    return 2;
                else
                {
                    // When read, an unrecognised stored value is normalised to RetainLastState
                    // directly on the model. This bypasses Set, so no notification is raised and
                    // IsChanged stays as it was.
                    DeviceNetConfig.InputSafeState = DeviceNet.InputSafeState_RetainLastState;
                    return 0;
                }
            }
            set
            {
                byte newValue;
                // Index 1 is zero data, 2 is negative one, and any other index, including 0,
                // retains the last state, matching the getter.
                if (value == 1)
                    newValue = DeviceNet.InputSafeState_ZeroData;
                else if (value == 2)
                    newValue = DeviceNet.InputSafeState_NegativeOne;
                else
                    newValue = DeviceNet.InputSafeState_RetainLastState;

                Mvvm.ObservableObject.PropertyChangedCallback<byte> action = (oldVal, newVal) => { DeviceNetConfig.InputSafeState = newVal; IsChanged = true; };
                byte current = DeviceNetConfig.InputSafeState;
                Set<byte>(ref current, newValue, action, "InputSafeState");
            }
        }

        public bool IsConfigurationValid()
        {
            if (!IsValid)
            {
                // Error may hold several messages on separate lines; replacing each newline with a
                // space keeps the logged entry on one line.
                string errors = System.Text.RegularExpressions.Regex.Replace(Error, System.Environment.NewLine, " ");
                EventLog.Instance.Log(string.Format("Errors in the DeviceNet interface configuration. {0}", errors));
                return false;
            }

            return true;
        }
    }
}
