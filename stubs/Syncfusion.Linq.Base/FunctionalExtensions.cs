// Stand-in for the Syncfusion.Linq.Base package (not served here): only the members the program uses.
// The program calls one member, ToList<T> on a non-generic IEnumerable such as a WPF
// DataGrid's ItemsSource or SelectedItems (the stores windows and TransferInventory).
using System.Collections;
using System.Collections.Generic;

namespace Syncfusion.Linq
{
    public static class FunctionalExtensions
    {
        /// <summary>
        /// Copies a non-generic sequence into a new List&lt;T&gt;, keeping order. Items of type T
        /// are kept as they are (the same object references, so edits made through the grid stay
        /// visible), null items are kept as null, and items of any other type are skipped, such as
        /// the new-item placeholder row that a DataGrid can put in SelectedItems. A null source
        /// gives an empty list.
        /// </summary>
        public static List<T> ToList<T>(this IEnumerable source)
        {
            var list = new List<T>();
            if (source == null)
            {
                return list;
            }
            foreach (object item in source)
            {
                if (item is T typed)
                {
                    list.Add(typed);
                }
                else if (item == null && default(T) == null)
                {
                    list.Add(default(T));
                }
            }
            return list;
        }
    }
}
