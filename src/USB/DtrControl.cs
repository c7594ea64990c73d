/*
 * DTR line modes matching the Win32 DCB DTR control values.
 */
namespace SelraNia.USB
{
    public enum DtrControl
    {
        Disable = 0,
        Enable = 1,
        Handshake = 2
    }
}
