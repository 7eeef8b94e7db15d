/*
 * Two WPF value converters that check whether an Accountant holds a given permission field. One
 * returns the result as a bool, the other as a Visibility.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace QuateFen
{
    public class PermissionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
                              object parameter, CultureInfo culture)
        {
            if (value is Model.Accountant user &&
                parameter is Model.PermissionFields field)
            {
                // A field with no matching permission entry counts as not allowed. If several
                // entries match, the first one decides.
                return user.Permissions
                           .FirstOrDefault(p => p.Field == field)?
                           .IsAllowed ?? false;
            }


            // Binding.DoNothing leaves the target unchanged when the value is not an Accountant or
            // the parameter is not a PermissionFields.
            return Binding.DoNothing;
        }

        /// <summary>
        /// Conversion is one-way, so values written back from the target are ignored.
        /// </summary>
        public object ConvertBack(object value, Type targetType,
                                  object parameter, CultureInfo culture)
            => Binding.DoNothing;
    }


    public class VisibilityPermissionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
                              object parameter, CultureInfo culture)
        {
            if (value is Model.Accountant user &&
                parameter is Model.PermissionFields field)
            {
                bool allowed = user.Permissions
                                   .FirstOrDefault(p => p.Field == field)?
                                   .IsAllowed ?? false;

                // Hidden keeps the element's layout space, unlike Collapsed.
                return allowed ? Visibility.Visible : Visibility.Hidden;
            }

            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType,
                                  object parameter, CultureInfo culture)
            => Binding.DoNothing;
    }
}
