/*
 * Reads the paid, remaining or total price of a Bill for a WPF binding, chosen by a string
 * parameter. Bindings must be one-way, since converting back throws.
 */
using QuateFen.Model;
using System;
using System.Globalization;
using System.Windows.Data;

namespace QuateFen.Extenstions
{
    public class PaymentGroupsStatsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Bill bill && parameter is string str)
            {
                switch (str)
                {
                    case "paid":
                        return bill.PaidPrice;
                    case "remaining":
                        return bill.RemainingPrice;
                    case "total":
                        return bill.TotalPrice;
                }
            }
            // A non-Bill value, a non-string parameter or an unknown key returns
            // Binding.DoNothing, which leaves the bound target unchanged instead of writing a
            // value.
            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }         
}
