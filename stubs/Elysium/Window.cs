// Stand-in for the Elysium package (not served here), with only the members the program uses.
namespace Elysium.Controls
{
    /// <summary>
    /// The base class of the program's Elysium windows. It adds nothing to
    /// <see cref="System.Windows.Window"/> and keeps the standard window look.
    /// </summary>
    public class Window : System.Windows.Window
    {
    }
}
