/*
 * Reads the paid, remaining or total price of a BillSuplier for a WPF binding, chosen by a string
 * parameter. Bindings must be one-way, since converting back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using QuateFen.Model;
namespace QuateFen.Extenstions
{
    public class PaymentGroupsStatsConverterSup : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
                if (value is BillSuplier bill && parameter is string str)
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
            
            // A value that is not a BillSuplier, a parameter that is not a string, or an unknown
            // key returns Binding.DoNothing, which leaves the bound target unchanged.
            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }  
}
