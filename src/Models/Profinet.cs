/*
 * Holds a PROFINET Ethernet port configuration as observable properties, converts it to and from
 * the device structure Config_Profinet, and copies it between instances with Clone. Saving and
 * loading both map speed and duplex onto a fixed set of constants and map booleans to 1 or 0, so
 * unrecognized values are normalized on either path. The parameterless constructor fills defaults
 * through EmptyConfig, while the structure constructor takes every value from the structure.
 */
using System;
using System.Xml.Serialization;
using SelraNia.Mvvm;
using SelraNia.Resources;
using SelraNia.USB.Structures;

namespace SelraNia.Models
{
	[Serializable]
	public class Profinet : ObservableObject
	{
        #region -- Backing fields --
        private int _speed;
        private int _duplex;
        private bool _isDHCP;
        private bool _isACD;
        private bool _isSwapBytesEnabled;
        private uint _ipAddress;
        private uint _subnetMask;
        private uint _gateway;
        private UInt16 _inputPointsSize;
        private UInt16 _outputPointsSize;
        #endregion // -- Backing fields --

        #region -- Public constants --
        /// <summary>
        /// These are the duplex codes as stored in the structure, and SaveToStructure and
        /// LoadFromStructure produce only these three values.
        /// </summary>
        public const int DuplexFull = 0xFF;
        public const int DuplexHalf = 0x0F;
        public const int DuplexAuto = 0x00;

        /// <summary>
        /// These are speeds in Mbps, with 0 for the auto setting, and saving and loading produce
        /// only these three values.
        /// </summary>
        public const int SpeedTenMbps = 10;
        public const int SpeedHundredMbps = 100;
        public const int SpeedAuto = 0;
        #endregion

        #region -- Constructors --
        public Profinet()
        {
            EmptyConfig();
        }

		public Profinet(Config_Profinet source)
		{
			LoadFromStructure(source);
		}
		#endregion // -- Constructors --

        #region -- Public properties --
		[XmlAttribute]
		public int Speed { 
			get { return _speed; } 
			set { Set(ref _speed, value); } 
		}
		
		[XmlAttribute]
		public int Duplex { 
			get { return _duplex; } 
			set { Set(ref _duplex, value);} 
		}
		
		[XmlAttribute]
		public bool IsDHCP { 
			get { return _isDHCP; } 
			set { Set(ref _isDHCP, value);} 
		}
		
		[XmlAttribute]
		public bool IsACD { 
			get { return _isACD; } 
			set { Set(ref _isACD, value);} 
		}
		
		[XmlAttribute]
		public bool IsSwapBytesEnabled { 
			get { return _isSwapBytesEnabled; } 
			set { Set(ref _isSwapBytesEnabled, value);} 
		}
		
		/// <summary>
		/// The three address properties have no XmlAttribute, so XmlSerializer writes them as child
		/// elements rather than attributes. Each address is held as a single 32-bit value.
		/// </summary>
		public UInt32 IPAddress { 
			get { return _ipAddress; } 
			set { Set(ref _ipAddress, value); } 
		}
		
		public UInt32 SubnetMask { 
			get { return _subnetMask; } 
			set { Set(ref _subnetMask, value);} 
		}
		
		public UInt32 Gateway { 
			get { return _gateway; } 
			set { Set(ref _gateway, value);} 
		}
		
		[XmlAttribute]
		public UInt16 InputPointsSize { 
			get { return _inputPointsSize; } 
			set { Set(ref _inputPointsSize, value);} 
		}
		
		[XmlAttribute]
		public UInt16 OutputPointsSize { 
			get { return _outputPointsSize; } 
			set { Set(ref _outputPointsSize, value);} 
		}
		#endregion // -- Public properties --
        #region -- Public methods --
        public void Clone(Profinet newValues)
        {
            Speed = newValues.Speed;
            Duplex = newValues.Duplex;
            IsDHCP = newValues.IsDHCP;
            IsACD = newValues.IsACD;
            IsSwapBytesEnabled = newValues.IsSwapBytesEnabled;
            IPAddress = newValues.IPAddress;
            SubnetMask = newValues.SubnetMask;
            Gateway = newValues.Gateway;
            InputPointsSize = newValues.InputPointsSize;
            OutputPointsSize = newValues.OutputPointsSize;
        }

        /// <summary>
        /// Used by the parameterless constructor and by Defaults, and sets every property, so
        /// nothing from an earlier configuration remains.
        /// </summary>
        private void EmptyConfig()
        {
            Speed = SpeedAuto;
            Duplex = DuplexAuto;
            IsDHCP = true;
            IsACD = true;
            IsSwapBytesEnabled = true;
            IPAddress = Constants.DefaultIPAddress;
            SubnetMask = Constants.DefaultSubnetMask;
            Gateway = Constants.DefaultGateway;
            InputPointsSize = 512;
            OutputPointsSize = 512;
        }

        public void Defaults()
        {
            EmptyConfig();
        }

        public void SaveToStructure(ref Config_Profinet destination)
        {
            // Auto and full are copied as they are, and any other duplex value, such as 5, is
            // written as half (0x0F).
            if (Duplex == DuplexAuto)
            {
                destination.Duplex = DuplexAuto;
            }
            else if (Duplex == DuplexFull)
            {
                destination.Duplex = DuplexFull;
            }
            else
            {
                destination.Duplex = DuplexHalf;
            }

            // Speed follows the same rule: auto and 100 are kept, and any other value, such as
            // 1000, is written as 10 Mbps.
            if (Speed == SpeedAuto)
            {
                destination.Speed = SpeedAuto;
            }
            else if (Speed == SpeedHundredMbps)
            {
                destination.Speed = SpeedHundredMbps;
            }
            else
            {
                destination.Speed = SpeedTenMbps;
            }

            // Each boolean becomes 1 or 0 in the structure.
            if (IsDHCP)
            {
                destination.DhcpEnabled = 1;
            }
            else
            {
                destination.DhcpEnabled = 0;
            }

            if (IsACD)
            {
                destination.AcdEnabled = 1;
            }
            else
            {
                destination.AcdEnabled = 0;
            }

            if (IsSwapBytesEnabled)
            {
                destination.SwapEnabled = 1;
            }
            else
            {
                destination.SwapEnabled = 0;
            }

            // Addresses and point sizes are copied without any range check.
            destination.IpAddress = IPAddress;
            destination.SubnetMask = SubnetMask;
            destination.Gateway = Gateway;
            destination.InputPointsSize = InputPointsSize;
            destination.OutputPointsSize = OutputPointsSize;
        }

        public void LoadFromStructure(Config_Profinet source)
        {
            // Applies the same normalization as SaveToStructure, so a structure with an
            // unrecognized duplex loads as half and one with an unrecognized speed loads as 10
            // Mbps.
            if (source.Duplex == DuplexAuto)
            {
                Duplex = DuplexAuto;
            }
            else if (source.Duplex == DuplexFull)
            {
                Duplex = DuplexFull;
            }
            else
            {
                Duplex = DuplexHalf;
            }

            if (source.Speed == SpeedAuto)
            {
                Speed = SpeedAuto;
            }
            else if (source.Speed == SpeedHundredMbps)
            {
                Speed = SpeedHundredMbps;
            }
            else
            {
                Speed = SpeedTenMbps;
            }

            // Only exactly 1 counts as enabled for DHCP, ACD and byte swapping, and any other
            // value, including 2 or 0xFF, loads as false.
            if (source.DhcpEnabled == 1)
            {
                IsDHCP = true;
            }
            else
            {
                IsDHCP = false;
            }

            if (source.AcdEnabled == 1)
            {
                IsACD = true;
            }
            else
            {
                IsACD = false;
            }

            if (source.SwapEnabled == 1)
            {
                IsSwapBytesEnabled = true;
            }
            else
            {
                IsSwapBytesEnabled = false;
            }

            IPAddress = source.IpAddress;
            SubnetMask = source.SubnetMask;
            Gateway = source.Gateway;
            InputPointsSize = source.InputPointsSize;
            OutputPointsSize = source.OutputPointsSize;
        }
		#endregion // -- Public methods --
	}
}
