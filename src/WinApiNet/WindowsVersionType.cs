/*
 * Integer codes for Windows releases, plus undefined and unsupported markers.
 */
namespace WinApiNet
{
    public enum WindowsVersionType : int
    {
        /// <summary>
        /// Zero, so default-initialized values of this enum read as undefined.
        /// </summary>
        WINDOWS_UNDEFINED = 0,
        WINDOWS_UNSUPPORTED = 1,
        WINDOWS_2K = 2,
        WINDOWS_XP = 3,
        WINDOWS_VISTA = 4,
        WINDOWS_7 = 5
    }
}
