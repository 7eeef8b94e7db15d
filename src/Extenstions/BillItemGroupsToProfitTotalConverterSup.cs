/*
 * Sums one decimal column over a sequence of BillItemSuplier objects for a WPF binding. The
 * converter parameter picks the column: "profit", "amount" or "total". Bindings must be one-way,
 * since converting back throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using QuateFen.Model;
namespace QuateFen.Extenstions
{
    public class BillItemGroupsToProfitTotalConverterSup : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IEnumerable en)
            {
                // Every element must be a BillItemSuplier, or Cast throws when Sum reaches an
                // element of another type. An empty sequence sums to 0.
                var l = en.Cast<BillItemSuplier>();
                switch (parameter.ToString())
                {
                    case "profit":
                        return l.Sum(x => x.Profit);
                    case "amount":
                        return l.Sum(x => x.Amount);
                    case "total":
                        return l.Sum(x => x.Total);
                }
            }
            // Reached for a non-enumerable value or an unknown key, and returns a boxed int 0,
            // while the matched cases return decimal.
            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
