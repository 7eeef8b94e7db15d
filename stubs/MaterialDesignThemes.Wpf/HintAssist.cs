// Stand-in for the MaterialDesignThemes package (not served here), with only the members the program uses.
using System.Windows;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>The attached HintAssist.Hint property. It is stored but not shown.</summary>
    public static class HintAssist
    {
        public static readonly DependencyProperty HintProperty =
            DependencyProperty.RegisterAttached("Hint", typeof(object), typeof(HintAssist),
                new FrameworkPropertyMetadata(null));

        public static object GetHint(DependencyObject element) => element.GetValue(HintProperty);

        public static void SetHint(DependencyObject element, object value) => element.SetValue(HintProperty, value);
    }
}
