/*
 * Lets the user pick a menu item to link to an unmatched WhatsApp order item, then hands it back
 * through SelectedMenu. The constructor loads non-deleted menus once, sorted by name, into
 * _allMenus. ApplyFilter then rebuilds the grid from that cached list on every search change,
 * without querying again. Double-click and OK both go through ConfirmSelection, which closes with
 * DialogResult true only when a row is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using QuateFen.Helper;
using QuateFen.Model;
using static QuateFen.My;

namespace QuateFen.Windows.WhatsApp
{
    /// <summary>
    /// حوار اختيار صنف من القائمة لربطه بعنصر ناقص في WhatsApp order.
    /// يُجلب كل الأصناف من قاعدة البيانات مع فلتر بحث.
    /// </summary>
    public partial class MenuPickerDialog : Window
    {
        private readonly WhatsAppOrderItem _sourceItem;
        private List<TheMenu> _allMenus;

        /// <summary>الصنف الذي اختاره المستخدم — null لو ألغى</summary>
        public TheMenu SelectedMenu { get; private set; }

        public MenuPickerDialog(WhatsAppOrderItem sourceItem)
        {
            InitializeComponent();
            // تطبيق الشاشة المُختارة
            try { App.ApplyScreenOverride(this); } catch (Exception) { }
            

            _sourceItem = sourceItem;
            RawTextDisplay.Text = Loc.F("Ui.MenuPickerDialog.RawText", sourceItem?.RawText ?? "-");

            // جلب كل الأصناف — نفس النمط اللي يستخدمه الباقي
            _allMenus = Entities.Menus.Local
                .Where(m => m != null && !m.Deleted)
                .ToList();
            // When the context has no tracked menus loaded, the database is queried instead, so
            // the list is not empty just because nothing was loaded yet.
            if (_allMenus.Count == 0)
            {
                _allMenus = Entities.Menus.Where(m => m.Deleted != true).ToList();
            }
            _allMenus = _allMenus.OrderBy(m => m.Name).ToList();

            // أوّل ما يبان الـ DataGrid يحمّل كل شيء
            ApplyFilter("");

            // أبحث مسبقاً في الأصناف بنفس الكلام اللي كتبه العميل لو موجود
            if (sourceItem != null && !string.IsNullOrEmpty(sourceItem.RawText))
            {
                // Setting the box text instead of calling ApplyFilter directly leaves the
                // prefiltering to SearchBox_TextChanged.
                SearchBox.Text = sourceItem.RawText;
            }

            // Focus is deferred until Loaded so it applies once the window is actually shown.
            Loaded += (s, e) => SearchBox.Focus();
        }

        private void SearchBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            ApplyFilter(SearchBox.Text);
        }

        /// <summary>
        /// Whitespace-only input shows the full cached list. Otherwise the query is trimmed and
        /// matched as a case-insensitive substring of Name or Marka, so "  burg " matches a Name of
        /// "Double Burger".
        /// </summary>
        private void ApplyFilter(string q)
        {
            if (string.IsNullOrWhiteSpace(q))
            {
                MenusList.ItemsSource = _allMenus;
                return;
            }
            var needle = q.Trim();
            MenusList.ItemsSource = _allMenus
                .Where(m => (m.Name != null && m.Name.IndexOf(needle, StringComparison.OrdinalIgnoreCase) >= 0)
                         || (m.Marka != null && m.Marka.IndexOf(needle, StringComparison.OrdinalIgnoreCase) >= 0))
                .ToList();
        }

        private void MenusList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ConfirmSelection();
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            ConfirmSelection();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void ConfirmSelection()
        {
            // With no TheMenu selected, a warning is shown and the dialog stays open for another
            // try.
            if (!(MenusList.SelectedItem is TheMenu picked))
            {
                MessageBox.Show(Loc.T("Msg.WhatsApp.SelectItemFirst"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // SelectedMenu is set before DialogResult so the caller can read it as soon as
            // ShowDialog returns true; on cancel it stays null.
            SelectedMenu = picked;
            DialogResult = true;
            Close();
        }
    }
}
