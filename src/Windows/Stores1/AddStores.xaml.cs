/*
 * A WPF window for managing stores and the products held in each store, built on one shared Entity
 * Framework context reached through My.Entities. The constructor loads four sets into the
 * context's Local collections, and every grid, view and combo box in the window reads those
 * in-memory collections rather than querying again. Picking a store in StoresDG re-runs
 * Items_Filter on the products view and recomputes the totals. Edits stay in the shared context
 * until one of the save handlers calls SaveChanges. OnClosed rolls back any Modified entries that
 * were never saved.
 */
using QuateFen.Helper;
using QuateFen.Helper.Models;
using QuateFen.Model;
using QuateFen.Model.Helper;
using QuateFen.Reports;
using Microsoft.Reporting.WinForms;
using Syncfusion.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace QuateFen.Windows.Stores1
{
    /// <summary>
    /// Interaction logic for AddStores.xaml
    /// </summary>
    public partial class AddStores : Window
    {
        public AddStores()
        {
            this.InitializeComponent();
            // The sets have to be loaded before the views below are built, because the views wrap
            // Local, which only holds entities already loaded into the context.
            My.Entities.Suppliers.Load();
            My.Entities.Stores.Load();
            My.Entities.Stores_Products.Load();
            My.Entities.Products.Load();
            this.DataContext = this;
            // Stores with ID 7 and ID 1 are left out of the store list and grid, but com_Store
            // lists every store.
            MyStoresCollection = CollectionViewSource.GetDefaultView(My.Entities.Stores.Local.Where(x => x.ID != 7 && x.ID != 1));
            MyItemsCollection = CollectionViewSource.GetDefaultView(My.Entities.Stores_Products.Local);
            // The filter is attached before the items grid gets its source, so the grid starts out
            // empty: Items_Filter rejects every row while no store is selected.
            MyItemsCollection.Filter = Items_Filter;
            StoresDG.ItemsSource = My.Entities.Stores.Local.Where(x => x.ID != 7 && x.ID != 1);
            _BillSaleLog.ItemsSource = MyItemsCollection;
            com_Store.ItemsSource = My.Entities.Stores.Local;
            com_Store.DisplayMemberPath = "Name";
            // This preselects the seventh entry of Stores.Local as the default target store used
            // by Button_Click_1.
            com_Store.SelectedIndex = 6;
            Keyboard.Focus(StoresFiltertxt);
        }

        /// <summary>
        /// When the view is null, nothing happens; otherwise Refresh re-runs the view's filter over
        /// its source.
        /// </summary>
        private void FilterCollection(ICollectionView collection)
        {
            if (collection != null)
                collection.Refresh();
        }

        public ICollectionView MyItemsCollection { get; set; }
        public ICollectionView MyStoresCollection { get; set; }

        private string _ItemsFilterString;

        /// <summary>
        /// Setting this refreshes the products view at once, so typed text filters the grid
        /// immediately.
        /// </summary>
        public string ItemsFilterString
        {
            get { return _ItemsFilterString; }
            set
            {
                _ItemsFilterString = value;
                FilterCollection(MyItemsCollection);
            }
        }

        /// <summary>
        /// A row passes only when a store is selected and the row's Store matches it. The text
        /// filter then applies only when it is non-empty. For example, with store 3 selected, Byid
        /// checked and the text "12", a connector of store 3 whose product barcode is 5123 passes.
        /// If the product name is null in name mode, the row passes.
        /// </summary>
        public bool Items_Filter(object obj)
        {
            var store = StoresDG.SelectedItem as Store;

            if (store == null) return false;

            if (!(obj is Store_Product_Connector item)) return false;

            if (store.ID != item.Store.ID) return false;

            if (!string.IsNullOrEmpty(ItemsFilterString))
            {
                if (Byid.IsChecked.GetValueOrDefault())
                    return item.Product.Barcode.ToString().Contains(ItemsFilterString);

                else if (item.Product.Name != null)
                    return item.Product.Name.Contains(ItemsFilterString);
            }
            return true;
        }


        /// <summary>
        /// This runs only when the store grid's source is a DataView. It selects the row whose ID
        /// column equals the number typed in StoresFiltertxt. If several rows match, the last one
        /// stays selected.
        /// </summary>
        public void TryGridRefresh()
        {
            if (int.TryParse(StoresFiltertxt.Text, out var value) && value > -1 && StoresDG.ItemsSource is DataView v)
            {
                foreach (DataRowView row in (DataView)this.StoresDG.ItemsSource)
                {
                    if ((int)row["ID"] == value)
                    {
                        StoresDG.SelectedItem = row;
                    }
                }
            }
        }
        public ICollectionView MyBillSaleLogCollection { get; set; }

        private string _BillSaleLogFilterString;

        public string BillSaleLogFilterString
        {
            get { return _BillSaleLogFilterString; }
            set
            {
                _BillSaleLogFilterString = value;
                FilterCollection(MyBillSaleLogCollection);
            }
        }
        /// <summary>
        /// Works like Items_Filter, but it matches on the connector's own ID instead of the barcode
        /// and does not restrict rows to a selected store.
        /// </summary>
        public bool BillSaleLog_Filter(object obj)
        {
            if (!(obj is Store_Product_Connector item))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(BillSaleLogFilterString))
            {
                if (Byid.IsChecked.GetValueOrDefault())
                    return item.ID.ToString().Contains(BillSaleLogFilterString);

                else if (item.Product.Name != null)
                    return item.Product.Name.Contains(BillSaleLogFilterString);
            }
            return true;
        }
        private void AddNewStore_Click(object sender, RoutedEventArgs e)
        {
            // The new store has no fields set, so the duplicate check compares its default Name
            // with the names of the loaded stores.
            var store = new Store();

            if (My.Entities.Stores.Local.Any(x => x.Name == store.Name))
            {
                MessageBox.Show(Loc.T("Msg.AddStores.NameExists"));
                return;
            }
            My.Entities.Stores.Add(store);

            My.Entities.SaveChanges();
            // The stores view is refreshed so the saved store appears in it.
            MyStoresCollection.Refresh();
            MessageBox.Show(Loc.T("Msg.AddStores.StoreAdded"));
        }
        private void SaveStores_Click(object sender, RoutedEventArgs e)
        {
            TryGridRefresh();
            My.Entities.SaveChanges();
            MessageBox.Show(Loc.T("Msg.AddStores.StoresModified"));
        }

        /// <summary>
        /// Shared Checked handler for the Byname and Byid radio buttons. Checking one unchecks the
        /// other. The null checks are there because the other button field may still be unset if
        /// this handler runs while InitializeComponent is loading the XAML.
        /// </summary>
        private void Checked(object sender, RoutedEventArgs e)
        {
            var sub = (RadioButton)sender;

            if (sub != null)
            {
                if (sub.Name == "Byname")
                {
                    if (Byid != null)
                        Byid.IsChecked = false;
                }
                else if (Byname != null)
                    Byname.IsChecked = false;

                // The products view is refiltered only when there is filter text, because with
                // empty text the mode makes no difference.
                if (!string.IsNullOrEmpty(ItemsFilterString))
                    FilterCollection(MyItemsCollection);
            }
        }

        private void DeleteStores_Click(object sender, RoutedEventArgs e)
        {
            var store = StoresDG.SelectedItem as Store;

            if (store == null)
            {
                MessageBox.Show(Loc.T("Msg.AddStores.SelectStore"));
                return;
            }
            // Remove only marks the store as Deleted in the context. The database row goes away on
            // the next SaveChanges, from any of the save handlers.
            My.Entities.Stores.Remove(store);
            MyStoresCollection.Refresh();
        }

        /// <summary>
        /// Every figure is computed over the filtered products view, so the labels reflect the
        /// selected store and the current text filter. label2 shows the total Amount, and label4
        /// shows the grid's row count. label shows the sum of FullExport×Amount, and label3 the sum
        /// of Price×Amount. For example, amounts 2 and 3 at prices 10 and 4 give label3 "32.0".
        /// Each value is shown with one decimal place.
        /// </summary>
        public void UpdateCalculations()
        {
            var storeitems = MyItemsCollection.Cast<Store_Product_Connector>();
            var totalQuantity = storeitems.Sum(x => x.Amount);
            label2.Content = Convert.ToDecimal(totalQuantity).ToString("F1");
            var qrty = _BillSaleLog.Items.Count;
            label4.Content = Convert.ToDecimal(qrty).ToString("F1");
            var Shurai = storeitems.Sum(x => x.Product.FullExport * x.Amount);
            label.Content = Convert.ToDecimal(Shurai).ToString("F1");
            var esaam = storeitems.Sum(x => x.Product.Price * x.Amount);
            label3.Content = Convert.ToDecimal(esaam).ToString("F1");
        }

        private void _Stores_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selections that are not a Store, including a cleared selection, leave the filter and
            // the totals untouched.
            if (!(StoresDG.SelectedItem is Store))
                return;

            FilterCollection(MyItemsCollection);

            UpdateCalculations();
        }



        /// <summary>
        /// Prints a stock report for the selected store. Without a saved profile, an error is shown
        /// and nothing is printed.
        /// </summary>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            var profile = Helper.ProfileManagment.Load_My();

            if (profile == null)
            {
                System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Settings.SetupProfileFirst"), Loc.T("Msg.Common.Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }

            var store = StoresDG.SelectedItem as Store;

            if (store == null) return;

            List<BillItem> itemsGrid = new List<BillItem>();

            // Enumerating the grid's source walks the filtered view, so the report holds exactly
            // the rows currently shown: the selected store's products that pass the text filter.
            foreach (var item in _BillSaleLog.ItemsSource)
            {
                var item1 = item as Store_Product_Connector;

                itemsGrid.Add(new BillItem { Amount = item1.Amount, Price = item1.Product.Price, Name = item1.Product.Name, ID = item1.Product.ID });
            }

            var para = new ReportParameter[] {
                        new ReportParameter("StoreName",store.Name),
                        new ReportParameter("StoreID",store.ID.ToString()),
                        new ReportParameter("Title",Loc.P("Print.Title.StockReport")),
                        new ReportParameter("Address",profile.Address),
                        new ReportParameter("ImagePath","file:///"+profile.ImagePath),
                        new ReportParameter("BarCode","file:///"),
                        new ReportParameter("Date",DateTime.Now.ToString())
            };

            // The two checkboxes are independent, so checking both prints the report twice, once
            // in each layout.
            if (printbill.IsChecked.Value)
            {
                new RDCLDirectPrint("StoreReport-8cm.rdlc", "Sales", itemsGrid, para).Print();
            }

            if (printbillA4.IsChecked.Value)
            {
                new RDCLDirectPrint("StoreReportA4.rdlc", "Sales", itemsGrid, para).Print();
            }
        }



        #region enable edit data button


        /// <summary>
        /// Two-state toggle. The first click unlocks the grid and sets a fixed caption on the
        /// button. The next click asks for confirmation. On Yes, every row in the grid is marked
        /// Modified, saved and reloaded. Whatever the answer, the grid is locked again.
        /// </summary>
        private void Stores_BeginEdit(object sender, RoutedEventArgs e)
        {
            if (StoresDG.IsReadOnly)
            {
                BTN_BeginEditStores.Content = "حفظ البيانات";
                StoresDG.IsReadOnly = false;
                return;
            }
            BTN_BeginEditStores.Content = Loc.T("Msg.Stores.EnableEditStores");

            if (System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Common.ConfirmSaveIrreversible"), Loc.T("Msg.Common.Warning"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question)
                         == System.Windows.Forms.DialogResult.Yes)
            {
                for (int i = 0; i < StoresDG.Items.Count; i++)
                {
                    // Marking each row Modified makes SaveChanges write every column of every
                    // listed store, not only the ones the change tracker detected.
                    My.Entities.Entry(StoresDG.Items[i]).State = EntityState.Modified;
                }

                My.Entities.SaveChanges();
                My.Entities.Stores.Load();
            }
            StoresDG.IsReadOnly = true;
        }

        /// <summary>
        /// After a confirmed save, the store-products set is reloaded from the database.
        /// </summary>
        private void SaveProducts(object sender, RoutedEventArgs e)
        {
            if (System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Common.ConfirmSaveIrreversible"), Loc.T("Msg.Common.Warning"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question)
                == System.Windows.Forms.DialogResult.Yes)
            {
                My.Entities.SaveChanges();
                My.Entities.Stores_Products.Load();
            }
        }
        /// <summary>
        /// Same two-state toggle as Stores_BeginEdit, for the products grid. Here a confirmed save
        /// relies on the change tracker instead of forcing rows to Modified.
        /// </summary>
        private void Items_BeginEdit(object sender, RoutedEventArgs e)
        {
            if (_BillSaleLog.IsReadOnly)
            {
                BTN_BeginEditItems.Content = "حفظ البيانات";
                _BillSaleLog.IsReadOnly = false;
                return;
            }
            BTN_BeginEditItems.Content = Loc.T("Msg.Stores.EnableEditItems");
            if (System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Common.ConfirmSaveIrreversible"), Loc.T("Msg.Common.Warning"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question)
                == System.Windows.Forms.DialogResult.Yes)
            {
                My.Entities.SaveChanges();
                My.Entities.Stores_Products.Load();
            }
            _BillSaleLog.IsReadOnly = true;
        }


        #endregion

        /// <summary>
        /// The fields are checked in this order: store name, address, supervisor name, phone. The
        /// first empty one stops the save with its own message.
        /// </summary>
        private void Btn_SaveStores(object sender, RoutedEventArgs e)
        {
            if (txt_NameStore.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Stores.EnterStoreName"), Loc.T("Msg.Stores.Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (txt_Address.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Stores.EnterAddress"), Loc.T("Msg.Stores.Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (txt_NameS.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Stores.EnterSupervisorName"), Loc.T("Msg.Stores.Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (txt_Phone.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Common.EnterPhone"), Loc.T("Msg.Stores.StoresCaption"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            var store = new Store
            {
                Name = txt_NameStore.Text,
                NameS = txt_NameS.Text,
                Address = txt_Address.Text,
                Phone = txt_Phone.Text
            };

            // The duplicate check runs only against stores already loaded into Local, and the name
            // comparison is exact.
            if (My.Entities.Stores.Local.Any(x => x.Name == store.Name))
            {
                MessageBox.Show(Loc.T("Msg.Stores.NameAlreadyExists"), Loc.T("Msg.Stores.Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            My.Entities.Stores.Add(store);
            My.Entities.SaveChanges();
            // Reassigning the source makes the grid enumerate Local again, so the new store shows
            // up in it.
            StoresDG.ItemsSource = My.Entities.Stores.Local.Where(x => x.ID != 7 && x.ID != 1);
            MessageBox.Show(Loc.T("Msg.Stores.AddedSuccessfully"), Loc.T("Msg.Stores.Title"), MessageBoxButton.OK, MessageBoxImage.Information);

            txt_NameStore.Text = "";
            txt_Address.Text = "";
            txt_NameS.Text = "";
            txt_Phone.Text = "";
        }

        private void Items_Trasfare(object sender, RoutedEventArgs e)
        {

            var itemStoare = StoresDG.SelectedItem as QuateFen.Model.Store;

            // Rows are picked by reading the checkbox in the CHK_CheckBill column. A row whose
            // cell content is null counts as unchecked. Each picked row becomes a
            // TransfareBettwenStores carrying its amount, store and product.
            var items = _BillSaleLog.ItemsSource.ToList<Store_Product_Connector>().Where(q => ((CheckBox)(CHK_CheckBill.GetCellContent(q)))?.IsChecked.Value == true).Select(q => new TransfareBettwenStores
            {
                Amount = q.Amount,
                Store = q.Store,
                Product = q.Product
            }).ToList();

            if (items.Count == 0)
            {
                MessageBox.Show(Loc.T("Msg.Stores.SelectItemsFirst"));

                return;
            }

            // The transfer dialog is modal. The checkboxes are cleared and the set is reloaded
            // only after it closes.
            WindowHelpers.ShowDialogOwned(new TransferInventory(items, itemStoare), this);

            items.ForEach(i =>
            {
                var item_ = (CheckBox)(CHK_CheckBill.GetCellContent(i));

                if (item_ != null)
                    item_.IsChecked = false;
            });

            My.Entities.Stores_Products.Load();

        }
        /// <summary>
        /// The pattern matches any run of non-digit characters, and setting Handled rejects the
        /// input. For example, "7" gets through and "a" is blocked.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        protected override void OnClosed(EventArgs e)
        {
            // Every tracked entry whose state is not Unchanged is selected here, but only Modified
            // ones are acted on below. Added and Deleted entries keep their state.
            var changedEntity = My.Entities.ChangeTracker.Entries().Where(x => x.State != EntityState.Unchanged);

            // ToList takes a snapshot of the entries before their states change inside the loop.
            foreach (var row in changedEntity.ToList())
            {
                if (row.State == EntityState.Modified)
                {
                    // The unsaved edits are discarded by copying the original values back and
                    // marking the entry Unchanged, so they do not leak into later saves on the
                    // shared context.
                    row.CurrentValues.SetValues(row.OriginalValues);
                    row.State = EntityState.Unchanged;
                }
            }
            base.OnClosed(e);
        }

        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;

            if (btn != null)
            {
                var itemSast = btn.DataContext as Store_Product_Connector;
            }
        }

        /// <summary>
        /// Adds one CahsierCustomerData row per product shown in the items grid, using the
        /// product's name for both Phone and Name and the product ID as the record ID. All the rows
        /// are saved with one SaveChanges after the loop.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {

            foreach (var item in _BillSaleLog.ItemsSource)
            {
                var itemsa = item as Store_Product_Connector;


                My.Entities.CahsierCustomerData
                               .Add(new QuateFen.Model.CahsierCustomerData
                               {
                                   Phone = itemsa.Product.Name,
                                   Name = itemsa.Product.Name,
                                   ID = itemsa.Product.ID,
                               });
            }
            My.Entities.SaveChanges();
            System.Windows.Forms.MessageBox.Show("Done");
        }

        private void _BillSaleLog_Scroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs e)
        {
        }

        /// <summary>
        /// Handler for a button on a products-grid row. It moves that connector to the store chosen
        /// in com_Store, sets its amount to zero and writes a Product_Log entry.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;

            if (btn != null)
            {
                Store_Product_Connector item = btn.DataContext as Store_Product_Connector;

                if (item != null)
                {
                    int id = 0;
                    txt_ItemsId.Text = item.ID.ToString();
                    int.TryParse(txt_ItemsId.Text, out id);
                    int orderid = item.ID;
                    // The connector is looked up again in Local by the row's ID. If it is not
                    // found, no log entry is made, but SaveChanges still runs and the success
                    // message still shows.
                    Store_Product_Connector item1 = My.Entities.Stores_Products.Local.FirstOrDefault(x => x.ID == orderid);
                    var storetoRecover = (com_Store.SelectedItem as Store);

                    if (storetoRecover == null)
                    {
                        MessageBox.Show(Loc.T("Msg.Items.SelectStore"), Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    if (item1 != null)
                    {
                        // The log is built before Amount is set to zero, so QTY records the row's
                        // quantity as it was at the moment of the click.
                        Product_Log itemlog = new Product_Log
                        {
                            Barcode = item.Product.Barcode,
                            DateAdd = DateTime.Now,
                            Marka = item.Product.Marka,
                            Price = item.Product.Price,
                            PriceCash = item.Product.PriceCash,
                            QTY = item.Amount,
                            SanedType = "تم حذف الصنف",
                            Product = item1.Product,
                            Store = storetoRecover,
                        };

                        item1.Store = storetoRecover;
                        item1.Amount = 0;

                        My.Entities.Product_Log.Add(itemlog);
                        // Forcing Modified makes SaveChanges write the connector's changed store
                        // and zero amount.
                        My.Entities.Entry(item1).State = System.Data.Entity.EntityState.Modified;
                    }
                    My.Entities.SaveChanges();
                    MessageBox.Show(Loc.T("Msg.Stores.ItemDeletedSuccessfully"));
                }
            }
        }

        /// <summary>
        /// Looks up the selected store by ID and copies its Name onto the entity that was found,
        /// then saves.
        /// </summary>
        private void EditStoreBtn(object sender, RoutedEventArgs e)
        {
            var storeItem = StoresDG.SelectedItem as Store;

            if (storeItem == null)
                return;

            var item = My.Entities.Stores.FirstOrDefault(i => i.ID == storeItem.ID);

            item.Name = storeItem.Name;

            My.Entities.SaveChanges();
            MessageBox.Show(Loc.T("Msg.Common.EditedSuccessfully"));
        }
    }
}
