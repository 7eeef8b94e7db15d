/*
 * P/Invoke declarations for reading and changing Windows display settings, with the constants
 * these two calls use.
 */
using System.Runtime.InteropServices;

class User_32
{
    /// <summary>
    /// Passed as modeNum to read the current display mode instead of an indexed one.
    /// </summary>
    public const int ENUM_CURRENT_SETTINGS = -1;
    public const int CDS_UPDATEREGISTRY = 1;
    /// <summary>
    /// Passed as flags to check whether a mode would be accepted without applying it.
    /// </summary>
    public const int CDS_TEST = 2;

    public const int DISP_CHANGE_SUCCESSFUL = 0;
    public const int DISP_CHANGE_RESTART = 1;
    public const int DISP_CHANGE_FAILED = -1;

    [DllImport("user32.dll")]
    public static extern int EnumDisplaySettings(string deviceName, int modeNum, ref DEVMODE1 devMode);

    [DllImport("user32.dll")]
    public static extern int ChangeDisplaySettings(ref DEVMODE1 devMode, int flags);
}
