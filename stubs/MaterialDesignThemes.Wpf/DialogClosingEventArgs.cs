// Stand-in for the MaterialDesignThemes package (not served here), with only the members the program uses.
using System.Windows;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>The event-args type of the program's (empty) DialogClosing handlers.</summary>
    public class DialogClosingEventArgs : RoutedEventArgs
    {
    }
}
