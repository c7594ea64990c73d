/*
 * RTS line modes matching the Win32 DCB RTS control values.
 */
namespace SelraNia.USB
{
    public enum RtsControl
    {
        Disable = 0,
        Enable = 1,
        Handshake = 2,
        Toggle = 3
    }
}
