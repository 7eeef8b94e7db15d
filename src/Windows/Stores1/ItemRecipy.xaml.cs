/*
 * Lists the menu entries that are not deleted in a grid, lets the user narrow them by text, and
 * opens an item content editor for the selected entry. The constructor loads several tables into
 * the shared context, then wraps a materialized list of menus in a default collection view whose
 * filter is Products_Filter. Setting ProductsFilterString refreshes that view, so each change
 * re-runs the filter over the rows.
 */
using System;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using QuateFen;
using QuateFen.Helper;
using QuateFen.Model;

namespace QuateFen.Windows.Stores1 {
    /// <summary>
    /// Interaction logic for ItemRecipy.xaml
    /// </summary>
    public partial class ItemRecipy : Window {
        private Product updateProduct;

        public ItemRecipy() {
            this.InitializeComponent();
            // Loads store products, products and related items into the shared context before the
            // window shows anything.
            My.Entities.Stores_Products.Load();
            My.Entities.Products.Load();
            My.Entities.RelatedItems.Load();
            DataContext = this;
            // Load the non-product menu entries shown in the grid.
            MyProductsCollection = CollectionViewSource.GetDefaultView(My.Entities.Menus.Where(X => X.Deleted != true && X.Marka != "المنتجات").ToList());

            MyProductsCollection.Filter = Products_Filter;
            Products.ItemsSource = MyProductsCollection;
        }

        private void FilterCollection(ICollectionView collection) {
            if (collection != null) {
                collection.Refresh();
            }
        }

        public ICollectionView MyProductsCollection { get; set; }

        private string _productsFilterString;

        public string ProductsFilterString {
            get { return _productsFilterString; }
            set { _productsFilterString = value; FilterCollection(MyProductsCollection); }
        }

        public bool Products_Filter(object obj) {
            var model = obj as TheMenu;
            // A row with a null name passes any filter. Otherwise name, barcode and ID are joined
            // with spaces and lowercased, then searched for the trimmed, lowercased filter text.
            // For example, the filter " Tea" matches a row named "Green tea" because "green tea …"
            // contains "tea".
            return model != null && (string.IsNullOrEmpty(ProductsFilterString) ||
                                     model.Name == null || String.Format("{0} {1} {2}", model.Name, model.Barcode, model.ID).ToLower().Contains(ProductsFilterString.Trim().ToLower()));
        }

        // Edit button in the grid: open the item content editor.
        private void btn_edit_items_Click(object sender, RoutedEventArgs e) {
            var product = Products.SelectedItem as TheMenu;
            // With no row selected there is nothing to edit, so the click does nothing.
            if (product == null) return;

            var wnd = new ItemContent(product);
            wnd.ShowDialogOwned(this);
        }
    }
}
