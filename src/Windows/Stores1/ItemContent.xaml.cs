/*
 * A WPF window that manages the ingredient list of one menu entry, stored as RelatedItems rows on
 * that menu. The constructor loads products and related items into My.Entities and offers store
 * 1's products. Adding and removing each save at once. When a save fails, the in-memory change is
 * undone and the list is rebuilt from the menu's collection.
 */
using QuateFen.Helper;
using QuateFen.Model;
using System;
using System.Data.Entity;
using System.Globalization;
using System.Linq;
using System.Windows;
using Label = System.Windows.Controls.Label;

namespace QuateFen.Windows.Stores1
{
    /// <summary>
    /// Interaction logic for ItemContent.xaml
    /// </summary>
    public partial class ItemContent : Window
    {
       TheMenu MainMenu;
        public ItemContent( TheMenu menu)
        {
            InitializeComponent();
            My.Entities.Stores_Products.Load();
            My.Entities.Products.Load();
            My.Entities.RelatedItems.Load();

            MainMenu = menu;

            NameItemsMenu.Text = Helper.Loc.F("Ui.ItemContent.Title", menu.Name);

            // Only entries whose Store has ID 1 can be picked as ingredients.
            Products.ItemsSource = My.Entities.Stores_Products.Where(i => i.Store.ID == 1).ToList();

            LoadData();
        }

        void LoadData()
        {
            this.Items.ItemsSource = MainMenu.RelatedItemss.ToList();
        }
        

        private void AddNewItem(object sender, RoutedEventArgs e)
        {
            var product = Products.SelectedItem as Store_Product_Connector;
            if (product == null)
            {

                MessageBox.Show(Helper.Loc.T("Msg.Items.SelectItemFirst"), Helper.Loc.T("Common.Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // AllowDecimalPoint with the invariant culture accepts only digits and a dot. "0.25"
            // parses, while "-1", "1,5" and "1,000" fail. Zero is rejected as well.
            if (!decimal.TryParse(Amount.Text.Trim(), System.Globalization.NumberStyles.AllowDecimalPoint,
            CultureInfo.InvariantCulture, out var amount) || amount <= 0)
            {
                MessageBox.Show(Helper.Loc.T("Msg.Items.InvalidWeight"), Helper.Loc.T("Common.Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // A product can appear only once per menu. The check runs against the in-memory
            // collection, comparing ProductId with the entry's ID.
            if (MainMenu.RelatedItemss.Any(i => i.ProductId == product.ID))
            {
                MessageBox.Show(Helper.Loc.T("Msg.Items.AlreadyExists"), Helper.Loc.T("Common.Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            var relatedItem = new RelatedItems
            {
                DateAdd = DateTime.Now,
                Amount = amount,
                ProductId = product.ID,
                TheMenu = MainMenu,
                Connector = product
            };
            MainMenu.RelatedItemss.Add(relatedItem);

            // If the save fails, the new row is taken out of the collection and detached. This
            // stops it from being inserted by a later save.
            if (!My.Entities.TrySaveChangesWithMessageBox("إضافة مكوّن للوصفة"))
            {
                MainMenu.RelatedItemss.Remove(relatedItem);
                try
                {
                    My.Entities.Entry(relatedItem).State = EntityState.Detached;
                }
                catch (Exception) { }
                LoadData();
                return;
            }

            LoadData();
            Amount.Text = "";
        }

        private void DeleteBtnClick(object sender, RoutedEventArgs e)
        {
            if (!(this.Items.SelectedItem is RelatedItems selected))
            {
                return;
            }

            string confirmText = Helper.Loc.F("Msg.ItemContent.ConfirmRemoveIngredient", MainMenu.Name, Environment.NewLine);
            if (MessageBox.Show(confirmText, Helper.Loc.T("Common.ConfirmDelete"), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }

            My.Entities.RelatedItems.Remove(selected);

            if (!My.Entities.TrySaveChangesWithMessageBox("حذف مكوّن من الوصفة"))
            {
                try
                {
                    // Resetting the state to Unchanged cancels the pending deletion, so the
                    // ingredient stays listed and will not be deleted by a later save.
                    My.Entities.Entry(selected).State = EntityState.Unchanged;
                }
                catch (Exception) { }
            }

            LoadData();

        }

        private void Products_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var product = Products.SelectedItem as Store_Product_Connector;
            if (product == null || product.Product == null)
            {
                return;
            }
            Type.Text = product.Product.Type_QTY;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // After the picker closes, its chosen entry, if any, becomes the selection. This
            // raises Products_SelectionChanged and so fills Type.
            ItemStorage_Se itemUp = new ItemStorage_Se();
            itemUp.ShowDialog();
            if (itemUp.store_Product != null)
            {
                Products.SelectedItem = itemUp.store_Product;
            }
        }
    }
}
