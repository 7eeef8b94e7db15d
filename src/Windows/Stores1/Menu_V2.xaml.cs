/*
 * Shows the non-deleted menu rows in a filtered view that the window binds to itself. Typing in
 * the search box refreshes that view. Adding or editing an item reloads every row from the
 * database, while opening a stock movement does not.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using QuateFen.Helper;
using QuateFen.Model;
using QuateFen.Windows.Items;

namespace QuateFen.Windows.Stores1
{
    /// <summary>
    /// The menu screen: the live menu items with a search box; each row opens its editor
    /// (EditItemMenu) or its stock movement (TRItemsMenu), and a new item is added through
    /// EditItemMenu_V2.
    /// </summary>
    public partial class Menu_V2 : Window
    {
        private string _menuFilterString;

        public Menu_V2()
        {
            InitializeComponent();
            DataContext = this;
            Reload();
        }

        public ICollectionView MenuCollection { get; private set; }

        public string MenuFilterString
        {
            get { return _menuFilterString; }
            // MenuCollection is null until Reload runs, hence the null check; Refresh re-runs the
            // filter over the rows already loaded, without a new query.
            set { _menuFilterString = value; MenuCollection?.Refresh(); }
        }

        private void Reload()
        {
            // Each Reload builds a new view over a fresh list, so ItemsSource is set again below
            // and the current search text is kept.
            MenuCollection = CollectionViewSource.GetDefaultView(My.Entities.Menus.Where(x => !x.Deleted).ToList());
            // Searches name, barcode and id joined by spaces, ignoring case: "Tea 600" matches a
            // row named Tea whose barcode starts with 600.
            MenuCollection.Filter = o => o is TheMenu m && (string.IsNullOrWhiteSpace(MenuFilterString)
                || string.Format("{0} {1} {2}", m.Name, m.Barcode, m.ID).IndexOf(MenuFilterString.Trim(), StringComparison.OrdinalIgnoreCase) >= 0);
            MenuItems.ItemsSource = MenuCollection;
        }

        private void AddItem_Click(object sender, RoutedEventArgs e)
        {
            new EditItemMenu_V2().ShowDialogOwned(this);
            // Reloads whatever the dialog's result, so a cancelled add still re-queries.
            Reload();
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (!((sender as FrameworkElement)?.DataContext is TheMenu menu)) return;
            new EditItemMenu(menu).ShowDialogOwned(this);
            Reload();
        }

        private void Movement_Click(object sender, RoutedEventArgs e)
        {
            // No Reload afterwards: the movement window does not change the listed rows.
            if ((sender as FrameworkElement)?.DataContext is TheMenu menu)
                new TRItemsMenu(menu).ShowDialogOwned(this);
        }
    }
}
