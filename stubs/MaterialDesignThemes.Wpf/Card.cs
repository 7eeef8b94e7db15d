// Stand-in for the MaterialDesignThemes package (not served here), with only the members the program uses.
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>A content panel; here it shows its content like any ContentControl.</summary>
    public class Card : ContentControl
    {
    }
}
