/*
 * Provides WPF and Entity Framework helpers: reading the displayed text of a DataGrid cell,
 * including a depth-first search of its visual tree; enabling a window's controls named by the
 * current account's allowed permissions, recording in a shared static flag whether any control was
 * enabled; checking one permission; reverting pending changes for one entity type; and testing for
 * numeric keypad keys.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using QuateFen.Model;

namespace QuateFen
{
    /// <summary>
    /// متدهای کمکی عمومی برنامه
    /// </summary>
    internal class Methods
    {
        public static bool IsAllewed;

        /// <summary>
        /// خواندن متن یک سلول از جدول
        /// </summary>
        public static string GetCellValue(DataGrid datagrid, int row, int column)
        {
            DataGridCellInfo cellInfo = new DataGridCellInfo(datagrid.Items[row], datagrid.Columns[column]);
            DataGridCell cell = null;
            // When no content element exists for this item and column, cell stays null and an
            // empty string is returned.
            FrameworkElement content = cellInfo.Column.GetCellContent(cellInfo.Item);
            if (content != null)
            {
                cell = (DataGridCell)content.Parent;
            }
            if (cell == null)
            {
                return string.Empty;
            }
            // Direct TextBlock, ComboBox and TextBox content is checked first; other content is
            // treated as a ContentPresenter and searched for a TextBox, then a TextBlock, then a
            // ComboBox.
            if (cell.Content is TextBlock)
            {
                return ((TextBlock)cell.Content).Text;
            }
            if (cell.Content is ComboBox)
            {
                return ((ComboBox)cell.Content).Text;
            }
            if (cell.Content is TextBox)
            {
                return ((TextBox)cell.Content).Text;
            }
            TextBox textBox = FindVisualChild<TextBox>((ContentPresenter)cell.Content);
            if (textBox != null)
            {
                return textBox.Text;
            }
            TextBlock textBlock = FindVisualChild<TextBlock>((ContentPresenter)cell.Content);
            if (textBlock != null)
            {
                return textBlock.Text;
            }
            ComboBox comboBox = FindVisualChild<ComboBox>((ContentPresenter)cell.Content);
            if (comboBox != null)
            {
                return comboBox.Text;
            }
            return string.Empty;
        }

        /// <summary>
        /// یافتن اولین فرزند از نوع داده شده در درخت بصری
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            // Depth-first, pre-order search: each child is tested before its own subtree, so a
            // match nearer the front of the child list wins over a deeper one further on.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is T)
                {
                    return (T)child;
                }
                T childOfChild = FindVisualChild<T>(child);
                if (childOfChild != null)
                {
                    return childOfChild;
                }
            }
            // Null for reference types when nothing matches.
            return default(T);
        }

        /// <summary>
        /// فعال کردن کنترل های مجاز پنجره بر اساس دسترسی ها
        /// </summary>
        public static void SetPermissions(Window window)
        {
            // The flag is reset on each call, so it reflects only the window passed most recently.
            IsAllewed = false;
            // Controls are only ever enabled here, never disabled; permissions with an empty
            // FieldName are skipped, and names that are not found or are not Controls are ignored.
            foreach (PermissionEntity permission in My.Account.Permissions.Where(q => q.IsAllowed && q.FieldName != ""))
            {
                Control control = window.FindName(permission.FieldName) as Control;
                if (control != null)
                {
                    control.IsEnabled = true;
                    IsAllewed = true;
                }
            }
        }

        /// <summary>
        /// بررسی دسترسی به یک بخش
        /// </summary>
        public static bool GetPermissions(string name)
        {
            // FieldName is compared with ==, so the match is exact and case-sensitive.
            return My.Account.Permissions.Any(q => q.IsAllowed && q.FieldName == name);
        }
    }

    public static class ExtenstionMethods
    {
        /// <summary>
        /// بازگرداندن تغییرات ذخیره نشده
        /// </summary>
        public static void UndoChanges<T>(this MatrixEntities ma) where T : class
        {
            // ToList takes a snapshot because detaching entries changes the tracker's collection
            // during the loop.
            foreach (DbEntityEntry<T> entry in ma.ChangeTracker.Entries<T>().Where(x => x.State != EntityState.Unchanged).ToList())
            {
                if (entry.State == EntityState.Modified || entry.State == EntityState.Deleted)
                {
                    // A Deleted entry is first set to Modified because EF does not allow
                    // CurrentValues to be read for Deleted entries; the original values are then
                    // copied back and the entry is marked Unchanged.
                    entry.State = EntityState.Modified;
                    entry.CurrentValues.SetValues(entry.OriginalValues);
                    entry.State = EntityState.Unchanged;
                }
                else if (entry.State == EntityState.Added)
                {
                    // New entities are dropped from the context instead of being reverted.
                    entry.State = EntityState.Detached;
                }
            }
        }

        /// <summary>
        /// آیا کلید یک رقم صفحه کلید عددی است
        /// </summary>
        public static bool IsNumber(this Key key)
        {
            // Only NumPad0 through NumPad9 match; the top-row digit keys D0 through D9 return
            // false.
            return key >= Key.NumPad0 && key <= Key.NumPad9;
        }
    }
}
