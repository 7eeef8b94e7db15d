/*
 * Maps between bool and WPF Visibility. Convert and ConvertBack run the same mapping, so either
 * direction turns a bool into a Visibility and a Visibility into a bool. A parameter that parses
 * as false inverts the mapping; without one, true means Visible.
 */
using System;
using System.Windows.Data;

namespace QuateFen.Extenstions
{
    public class BoolToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// True when both inputs are equal, so the result is Visible exactly when the value matches
        /// onVisible.
        /// </summary>
        private bool xnor(bool aP, bool bP)
        {
            return aP == bP;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool onVisible = true;
            // A null or unparsable parameter leaves onVisible true. bool.TryParse ignores case, so
            // "False" and "false" both invert.
            if (bool.TryParse(parameter?.ToString() ?? "", out var val))
            {
                onVisible = val;
            }
            switch (value)
            {
                case bool b:
                    // Example: parameter "false" and value false give xnor(false, false) = true,
                    // so the result is Visible; value true would give Collapsed.
                    return xnor(onVisible, b) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                case System.Windows.Visibility visibility:
                    switch (visibility)
                    {
                        case System.Windows.Visibility.Visible: return onVisible;
                        // Hidden and Collapsed both count as not visible, so they give true only
                        // when the parameter inverts the mapping.
                        case System.Windows.Visibility.Hidden:
                        case System.Windows.Visibility.Collapsed: return onVisible == false;
                    }
                    break;
            }
            // Null, and any value that is neither a bool nor a Visibility, yields null.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool onVisible = true;
            if (bool.TryParse(parameter?.ToString() ?? "", out var val))
            {
                onVisible = val;
            }
            switch (value)
            {
                case bool b:
                    return xnor(onVisible, b) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                case System.Windows.Visibility visibility:
                    switch (visibility)
                    {
                        case System.Windows.Visibility.Visible: return onVisible;
                        case System.Windows.Visibility.Hidden:
                        case System.Windows.Visibility.Collapsed: return onVisible == false;
                    }
                    break;
            }
            return null;
        }
    }
}
