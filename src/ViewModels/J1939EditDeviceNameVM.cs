using SelraNia.Mvvm;
using SelraNia.Models;

namespace SelraNia.ViewModels
{
    /// <summary>
    /// Gives access to the single fields of a 64 bit J1939 device name.
    /// Does not rely on the ISOBUS library.
    /// </summary>
    public class J1939EditDeviceNameVM : ObservableObject
{
    #region Variables

    // constants for J1939 name field masks
    private const ulong maskArbitraryAddressCapable    = 0x8000000000000000UL;
    private const ulong maskIndustryGroup               = 0x7000000000000000UL;
    private const ulong maskVehicleSystemInstance        = 0x0F00000000000000UL;
    private const ulong maskVehicleSystem                = 0x00FE000000000000UL;
    private const ulong maskReserved                    = 0x0001000000000000UL;
    private const ulong maskFunction                    = 0x0000FF0000000000UL;
    private const ulong maskFunctionInstance             = 0x000000F800000000UL;
    private const ulong maskEcuInstance                 = 0x0000000700000000UL;
    private const ulong maskManufacturerCode            = 0x00000000FFE00000UL;
    private const ulong maskIdentityNumber               = 0x00000000001FFFFFUL;

    private ulong _deviceName;      // 64 bit DeviceName

    #endregion Variables


    #region Properties

    /// <summary>
    /// A write to DeviceName raises change notification for every property, so each field view
    /// refreshes after any single field changes.
    /// </summary>
    [DependsOn("*")]
    public ulong DeviceName 
    { 
        get { return _deviceName; } 
        set 
        {
            Set(ref _deviceName, value); 
        }
    }
    /// <summary>
    /// The flag is the top bit, so the shift is 63 and GetField returns only 0 or 1.
    /// </summary>
    public bool ArbitraryAddressCapable
    {
        get { return GetField(DeviceName, maskArbitraryAddressCapable) == 1 ? true : false; }
        set { Set(() => DeviceName, SetField(DeviceName, maskArbitraryAddressCapable, (value == true ? 1u : 0u))); }
    }

    /// <summary>
    /// The mask covers bits 60 to 62, giving a range of 0 to 7. A set of 9 is stored as 7 because
    /// SetField clamps it.
    /// </summary>
    public uint IndustryGroup
    {
        // For example, a DeviceName of 0x2000000000000000 gives (value & mask) >> 60 = 2.
        get { return GetField(DeviceName, maskIndustryGroup); }
        set { Set(() => DeviceName, SetField(DeviceName, maskIndustryGroup, value)); }
    }

    public uint VehicleSystemInstance
    {
        get { return GetField(DeviceName, maskVehicleSystemInstance); }
        set { Set(() => DeviceName, SetField(DeviceName, maskVehicleSystemInstance, value)); }
    }

    /// <summary>
    /// The mask covers bits 49 to 55, giving a range of 0 to 127. The reserved bit 48 is never
    /// written by any setter here.
    /// </summary>
    public uint VehicleSystem
    {
        get { return GetField(DeviceName, maskVehicleSystem); }
        set { Set(() => DeviceName, SetField(DeviceName, maskVehicleSystem, value)); }
    }

    public uint Function
    {
        get { return GetField(DeviceName, maskFunction); }
        set { Set(() => DeviceName, DeviceName = SetField(DeviceName, maskFunction, value)); }
    }

    public uint FunctionInstance
    {
        get { return GetField(DeviceName, maskFunctionInstance); }
        set { Set(() => DeviceName, SetField(DeviceName, maskFunctionInstance, value)); }
    }

    public uint EcuInstance
    {
        get { return GetField(DeviceName, maskEcuInstance); }
        set { Set(() => DeviceName, SetField(DeviceName, maskEcuInstance, value)); }
    }

    /// <summary>
    /// The mask covers bits 21 to 31, giving a range of 0 to 2047.
    /// </summary>
    public uint ManufacturerCode
    {
        get { return GetField(DeviceName, maskManufacturerCode); }
        set { Set(() => DeviceName, SetField(DeviceName, maskManufacturerCode, value)); }
    }

    /// <summary>
    /// The mask covers bits 0 to 20 with a shift of 0, giving a range of 0 to 2097151.
    /// </summary>
    public uint IdentityNumber
    {
        get { return GetField(DeviceName, maskIdentityNumber); }
        set { Set(() => DeviceName, SetField(DeviceName, maskIdentityNumber, value)); }
    }

    #endregion Properties



    #region Public Methods

    /// <summary>
    /// gets the value of a field in a specified ulong
    /// </summary>
    /// <param name="value">the ulong to operate on</param>
    /// <param name="mask">the binary mask specifying the part of the ulong to operate on</param>
    /// <returns>the value of the field</returns>
    public uint GetField(ulong value, ulong mask)
    {
        // The shift is the position of the lowest set bit in the mask. The result fits in a uint
        // because every mask above spans no more than 21 bits.
        int shift = CalculateShift(mask);
        return (uint)((value & mask) >> shift);
    }

    /// <summary>
    /// sets a value in a specified ulong
    /// </summary>
    /// <param name="oldValue">the oldValue which should be replaced by the masked value</param>
    /// <param name="mask">the binary mask specifying the part of the ulong to operate on</param>
    /// <param name="fieldValue">the value to be set</param>
    public ulong SetField(ulong oldValue, ulong mask, uint fieldValue)
    {
        int shift = CalculateShift(mask);
        // This is the largest value the field can hold. For maskFunctionInstance, the shift is 35,
        // so 0xF800000000 >> 35 = 31.
        ulong maskedMaximumValue = (mask >> shift);
        // Too-large values are clamped to the field maximum instead of wrapping into other fields,
        // so 40 becomes 31 for FunctionInstance.
        ulong maskedValue = (fieldValue > maskedMaximumValue) ? maskedMaximumValue : fieldValue;
        // Only the masked bits are cleared and replaced. All other fields of oldValue stay
        // unchanged.
        return (oldValue & ~mask) | (((maskedValue << shift) & mask));
    }

    /// <summary>
    /// Calculates the number of bits a mask needs to be shifted to the right to correctly extract the masked value
    /// </summary>
    /// <param name="mask">the mask to get the shift value from</param>
    /// <returns>int: the number of bits the mask has to be shifted </returns>
    public int CalculateShift(ulong mask)
    {
        // Scans from bit 0 upward and stops at the first set bit. A mask of 0 runs through all
        // positions and returns 64.
        int shift = 0;

        while (shift < 64)
        {
            if ((1ul & (mask >> shift)) == 1)
            {
                break;
            }

            ++shift;
        }
        return shift;
    }
    #endregion Public Methods

}
}
