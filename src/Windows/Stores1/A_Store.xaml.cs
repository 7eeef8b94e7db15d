/*
 * Manages stores and the stock each one holds, all through the shared My.Entities context. The
 * constructor loads every entity set it needs into the context's Local caches, then builds
 * collection views over them. The stock grid shows only the rows that belong to the store selected
 * in StoresDG, narrowed further by the search text; selecting a store re-filters the grid and
 * recomputes the totals labels. Other handlers add and edit stores, register a new product with
 * its opening stock and log entry, move a row into a separate store when it is deleted, transfer
 * stock, and print reports. On close, unsaved property edits are rolled back so the shared context
 * does not carry them into other windows.
 */
using QuateFen.Helper;
using QuateFen.Helper.Models;
using QuateFen.Model;
using QuateFen.Reports;
using Microsoft.Reporting.WinForms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Data;
using System.Windows.Controls.Primitives;
using System.Data.Entity;
using System.IO;
using Syncfusion.Linq;


namespace QuateFen.Windows.Stores1
{
    /// <summary>
    /// Interaction logic for A_Store.xaml
    /// </summary>
    public partial class A_Store : Window
    {
        #region Property
        /// <summary>
        /// Default view over the Local store-product connectors; Items_Filter decides which rows it
        /// exposes, and both the stock grid and UpdateCalculations read through it.
        /// </summary>
        public ICollectionView MyItemsCollection { get; set; }
        /// <summary>
        /// View over the Local stores minus the one whose name matches the excluded literal;
        /// StoresDG and com_Store both share this view.
        /// </summary>
        public ICollectionView MyStoresCollection { get; set; }
        private string _ItemsFilterString;
        /// <summary>
        /// Setting the search text refreshes the stock view right away, so Items_Filter runs again
        /// with the new value.
        /// </summary>
        public string ItemsFilterString
        {
            set
            {
                _ItemsFilterString = value;
                FilterCollection(MyItemsCollection);
            }
            get
            {
                return _ItemsFilterString;
            }
        }

        /// <summary>
        /// Keeps a connector only when a store is selected and the row belongs to it. A non-empty
        /// search is then matched by substring against the barcode (Byid checked) or the product
        /// name. For example, with search "12" and Byid checked, a barcode "5123" matches. A
        /// product with a null name passes in name mode, and with no store selected every row is
        /// hidden.
        /// </summary>
        public bool Items_Filter(object obj)
        {
            Model.Store selectedItem = StoresDG.SelectedItem as Model.Store;
            if (selectedItem == null)
            {
                return false;
            }
            else
            {
                Model.Store_Product_Connector o = obj as Model.Store_Product_Connector;
                if (o != null && selectedItem.ID == o.Store.ID)
                {
                    if (!string.IsNullOrEmpty(ItemsFilterString))
                    {
                        // Barcode mode converts the barcode to a string before matching, so the
                        // check is a plain substring test, not a numeric comparison.
                        if (Byid.IsChecked == true)
                            return o.Product.Barcode.ToString().Contains(ItemsFilterString);
                        else if (o.Product.Name != null)
                            return o.Product.Name.Contains(ItemsFilterString);
                        else
                            return true;
                    }
                    else
                        return true;
                }
                else
                    return false;
            }


        }
        /// <summary>
        /// Reads StoresFiltertxt as a non-negative integer. When the grid's source is a DataView,
        /// it selects every row whose "ID" column equals that number; if the text does not parse,
        /// nothing changes.
        /// </summary>
        public void TryGridRefresh()
        {
            int id = 0;
            if (int.TryParse(StoresFiltertxt.Text, out id) && id > -1)
                if (StoresDG.ItemsSource != null && StoresDG.ItemsSource is DataView)
                    foreach (DataRowView item in (DataView)StoresDG.ItemsSource)
                    {
                        if ((int)item["ID"] == id)
                        {
                            StoresDG.SelectedItem = item;
                            var row = StoresDG.ItemsSource;
                        }
                    }
        }
        /// <summary>
        /// View paired with BillSaleLog_Filter; setting BillSaleLogFilterString refreshes it
        /// through FilterCollection.
        /// </summary>
        public ICollectionView MyBillSaleLogCollection { get; set; }
        private string _BillSaleLogFilterString;
        public string BillSaleLogFilterString
        {
            set
            {
                _BillSaleLogFilterString = value;
                FilterCollection(MyBillSaleLogCollection);
            }
            get
            {
                return _BillSaleLogFilterString;
            }
        }

        /// <summary>
        /// Same search rules as Items_Filter, with no store restriction. In Byid mode it matches
        /// against the connector's own ID rather than the product barcode.
        /// </summary>
        public bool BillSaleLog_Filter(object obj)
        {
            Model.Store_Product_Connector o = obj as Model.Store_Product_Connector;
            if (o != null)
            {
                if (!string.IsNullOrEmpty(BillSaleLogFilterString))
                {
                    if (Byid.IsChecked == true)
                        return o.ID.ToString().Contains(BillSaleLogFilterString);
                    else if (o.Product.Name != null)
                        return o.Product.Name.Contains(BillSaleLogFilterString);
                    else
                        return true;
                }
                else
                    return true;
            }
            else
                return false;
        }



        /// <summary>
        /// Name only, without the directory, of the image picked in AddImageBtnClick; SaveImage
        /// uses it as the output file name.
        /// </summary>
        private string filename;
        /// <summary>
        /// Decoded image picked in AddImageBtnClick; SaveImage encodes it and then sets this back
        /// to null.
        /// </summary>
        private BitmapImage image;

        #endregion
        #region Constructor
        public A_Store()
        {
            // Permissions are applied right after the XAML controls exist and before any data is
            // bound.
            this.InitializeComponent();
            Methods.SetPermissions(this);
            // Loading these sets fills their Local collections, which the combo boxes, collection
            // views, and duplicate checks below read instead of querying the database.
            My.Entities.Suppliers.Load();
            My.Entities.Stores.Load();
            My.Entities.Stores_Products.Load();
            My.Entities.Products.Load();
            My.Entities.Units.Load();
            // The store picker for new products leaves out the excluded store and starts on the
            // last remaining entry.
            _store.ItemsSource = My.Entities.Stores.Local.Where(x=>x.Name != "مخزن المحذوفات");
            _store.DisplayMemberPath = "Name";
            _store.SelectedIndex = _store.Items.Count - 1;
            _creditor.ItemsSource = My.Entities.Suppliers.Local;
            _creditor.DisplayMemberPath = "Name";
            com_we7da.ItemsSource = My.Entities.Units.Local;
            com_we7da.DisplayMemberPath = "Type_Unit";
            // GroupRules.LiveView(true) supplies the groups listed in the Marka combo, shown by
            // Type_Group.
            Marka.ItemsSource = GroupRules.LiveView(true);
            Marka.DisplayMemberPath = "Type_Group";
            dt_Dateend.SelectedDate = DateTime.Now;
            // DataContext is set to the window itself so XAML bindings can reach the views and
            // filter-string properties.
            DataContext = this;
            MyStoresCollection = CollectionViewSource.GetDefaultView(My.Entities.Stores.Local.Where(x=>x.Name != "مخزن المحذوفات"));
            MyItemsCollection = CollectionViewSource.GetDefaultView(My.Entities.Stores_Products.Local);
            // The filter is attached before the view is bound to _BillSaleLog, so the grid never
            // shows the unfiltered set.
            MyItemsCollection.Filter = Items_Filter;
            StoresDG.ItemsSource = MyStoresCollection;
            // Selecting the first store raises _Stores_SelectionChanged, which filters the stock
            // grid to that store and fills the totals.
            StoresDG.SelectedIndex = 0;
            _BillSaleLog.ItemsSource = MyItemsCollection;
            com_Store.ItemsSource = MyStoresCollection;
            com_Store.DisplayMemberPath = "Name";
            com_Store.SelectedIndex = 6;
            Keyboard.Focus(StoresFiltertxt);
        }

        #endregion

        #region Filter
        /// <summary>
        /// Re-runs the view's Filter predicate over its source; a null view, such as one that was
        /// never created, is ignored.
        /// </summary>
        private void FilterCollection(ICollectionView collection)
        {
            if (collection != null)
            {
                collection.Refresh();
            }
        }
        #endregion
        #region stores
        /// <summary>
        /// Adds a new Store using only its default property values, saves at once, and refreshes
        /// the stores view. The duplicate check compares that default name against the Local
        /// stores.
        /// </summary>
        private void AddNewStore_Click(object sender, RoutedEventArgs e)
        {
            var Store1 = new Model.Store();
            if (My.Entities.Stores.Local.Any(x => x.Name == Store1.Name))
            {
                MessageBox.Show(Loc.T("Msg.AddStores.NameExists"));
                return;
            }
            My.Entities.Stores.Add(Store1);
            My.Entities.SaveChanges();
            MyStoresCollection.Refresh();
            MessageBox.Show(Loc.T("Msg.AddStores.StoreAdded"));
        }
        /// <summary>
        /// Runs the ID-based row selection first, then saves every pending change in the shared
        /// context, not only changes to stores.
        /// </summary>
        private void SaveStores_Click(object sender, RoutedEventArgs e)
        {
            TryGridRefresh();
            My.Entities.SaveChanges();
            MessageBox.Show(Loc.T("Msg.AddStores.StoresModified"));
        }
        /// <summary>
        /// Shared Checked handler for the Byname and Byid radio buttons; it unchecks whichever one
        /// was not clicked. The null checks cover events raised while XAML is still building the
        /// controls.
        /// </summary>
        private void Checked(object sender, RoutedEventArgs e)
        {
            var rb = (RadioButton)sender;
            if (rb != null) {
                if (rb.Name == "Byname")
                {
                    if (Byid != null)
                        Byid.IsChecked = false;
                }
                else if (Byname != null)
                    Byname.IsChecked = false;
                // The view is refreshed only when search text exists, because an empty search
                // gives the same rows in either mode.
                if (!string.IsNullOrEmpty(ItemsFilterString))
                {
                    FilterCollection(MyItemsCollection);
                }
            }
           
        }
        /// <summary>
        /// Marks the selected store for deletion in the context and hides it from the view. Nothing
        /// is written until some later SaveChanges call.
        /// </summary>
        private void DeleteStores_Click(object sender, RoutedEventArgs e)
        {
            Model.Store SelectedStore = StoresDG.SelectedItem as Model.Store;
            if (SelectedStore == null)
            {
                System.Windows.MessageBox.Show(Loc.T("Msg.AddStores.SelectStore"));
                return;
            }
            My.Entities.Stores.Remove(SelectedStore);
            MyStoresCollection.Refresh();
        }

        /// <summary>
        /// Computes the totals over the rows the filtered view currently exposes. label2 shows the
        /// total quantity, label4 the row count, label the value at FullExport, and label3 the
        /// value at Price. For example, rows with amounts 2 and 3 at prices 10 and 4 give label2
        /// "5.0" and label3 "32.0". Every value is shown with one decimal place.
        /// </summary>
        public void UpdateCalculations()
        {
            IEnumerable<Model.Store_Product_Connector> itemsSource = MyItemsCollection.Cast<Model.Store_Product_Connector>();
            decimal z = itemsSource.Sum(x => x.Amount);
            label2.Content = Convert.ToDecimal(z).ToString("F1");
            int t = _BillSaleLog.Items.Count;
            label4.Content = Convert.ToDecimal(t).ToString("F1");
            var Full = itemsSource.Sum(x => (x.Product.FullExport * x.Amount));
            label.Content = Convert.ToDecimal(Full).ToString("F1");
            var Price = itemsSource.Sum(x => (x.Product.Price * x.Amount));
            label3.Content = Convert.ToDecimal(Price).ToString("F1");
            
        }
        /// <summary>
        /// A change of store selection must re-filter before the totals are recomputed, because the
        /// totals read the filtered view.
        /// </summary>
        private void _Stores_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FilterCollection(MyItemsCollection);
            UpdateCalculations();
        }
        /// <summary>
        /// Prints a stock report for the selected store. It needs a saved profile, which supplies
        /// the address and logo path. Only the rows shown in the stock grid go into the report. The
        /// 8 cm and A4 layouts are printed independently, so checking both prints two reports and
        /// checking neither prints nothing.
        /// </summary>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            var profile = ProfileManagment.Load_My();
            if (profile == null)
            {
                System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Settings.SetupProfileFirst"), Loc.T("Msg.Common.Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }

            Model.Store store = StoresDG.SelectedItem as Model.Store;
            if (store == null)
                return;
            var list = new List<Model.BillItem>();
            // Enumerating the grid's source walks the filtered view, so rows hidden by the store
            // or search filter are left out.
            foreach (var item in _BillSaleLog.ItemsSource)
            {
                var x = item as Model.Store_Product_Connector;
                list.Add(new Model.BillItem { Amount = x.Amount, Price = x.Product.Price, Name = x.Product.Name, ID = x.Product.ID });
            }
            var I = new ReportParameter[]
                {
                        new ReportParameter("StoreName", store.Name),
                        new ReportParameter("StoreID", store.ID.ToString()),
                        new ReportParameter("Title", Loc.P("Print.Title.StockReport")),
                        new ReportParameter("Address", profile.Address),
                        new ReportParameter("ImagePath", "file:///" + profile.ImagePath),
                        new ReportParameter("BarCode", "file:///"),
                        new ReportParameter("Date", DateTime.Now.ToString())
                };
            if (printbill.IsChecked.Value) {
                var report = new RDCLDirectPrint("StoreReport-8cm.rdlc", "Sales", list, I);
                report.Print();
            }
            if (printbillA4.IsChecked.Value)
            {
                var report = new RDCLDirectPrint("StoreReportA4.rdlc", "Sales", list, I);
                report.Print();
            }
        }
        /// <summary>
        /// Toggle button. The first click unlocks StoresDG and changes its caption. The next click
        /// restores the caption and asks for confirmation; on Yes it saves the grid's stores and
        /// reloads them. The grid goes back to read-only whatever the answer.
        /// </summary>
        private void Stores_BeginEdit(object sender, RoutedEventArgs e)
        {
            if (StoresDG.IsReadOnly)
            {
                BTN_BeginEditStores.Content = "حفظ البيانات";
                StoresDG.IsReadOnly = false;
            }
            else
            {

                BTN_BeginEditStores.Content = Loc.T("Msg.Stores.EnableEditStores");
                var res = System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Common.ConfirmSaveIrreversible"), Loc.T("Msg.Common.Warning"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
                if (res == System.Windows.Forms.DialogResult.Yes)
                {
                    // Every row in the grid is forced to Modified, so all shown stores are written
                    // back, not only the ones the change tracker noticed.
                    for (int i = 0; i < StoresDG.Items.Count; i++)
                    {
                        My.Entities.Entry(StoresDG.Items[i]).State = System.Data.Entity.EntityState.Modified;

                    }
                    My.Entities.SaveChanges();
                    My.Entities.Stores.Load();
                }
                StoresDG.IsReadOnly = true;
            }
        }
        /// <summary>
        /// After confirmation, saves all pending changes and reloads the store-product rows, so the
        /// Local cache reflects the saved data.
        /// </summary>
        private void SaveProducts(object sender, RoutedEventArgs e)
        {
            var result = System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Common.ConfirmSaveIrreversible"), Loc.T("Msg.Common.Warning"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
            if (result == System.Windows.Forms.DialogResult.Yes)
            {
                My.Entities.SaveChanges();
                My.Entities.Stores_Products.Load();
            }
        }
        /// <summary>
        /// Same toggle pattern as Stores_BeginEdit, but for the stock grid. It saves without
        /// forcing rows to Modified, so only changes the tracker picked up are written.
        /// </summary>
        private void Items_BeginEdit(object sender, RoutedEventArgs e)
        {
            if (_BillSaleLog.IsReadOnly)
            {
                BTN_BeginEditItems.Content = "حفظ البيانات";
                _BillSaleLog.IsReadOnly = false;
            }
            else
            {

                BTN_BeginEditItems.Content = Loc.T("Msg.Stores.EnableEditItems");
                var res = System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Common.ConfirmSaveIrreversible"), Loc.T("Msg.Common.Warning"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
                if (res == System.Windows.Forms.DialogResult.Yes)
                {
                    My.Entities.SaveChanges();
                    My.Entities.Stores_Products.Load();
                }
                _BillSaleLog.IsReadOnly = true;
            }
        }
        /// <summary>
        /// Creates a store from the form. The fields are checked in a fixed order (name, address,
        /// supervisor, phone), and the first empty one stops the method with its own message. A
        /// name already present among the Local stores is rejected before anything is added. After
        /// a successful save, the view is refreshed and the four boxes are cleared for the next
        /// entry.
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
            var Store1 = new Model.Store
            {
                Name = txt_NameStore.Text,
                NameS = txt_NameS.Text,
                Address = txt_Address.Text,
                Phone = txt_Phone.Text
            };
            if (My.Entities.Stores.Local.Any(x => x.Name == Store1.Name))
            {
                MessageBox.Show(Loc.T("Msg.Stores.NameAlreadyExists"), Loc.T("Msg.Stores.Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            My.Entities.Stores.Add(Store1);
            My.Entities.SaveChanges();
            MyStoresCollection.Refresh();
            MessageBox.Show(Loc.T("Msg.Stores.AddedSuccessfully"), Loc.T("Msg.Stores.Title"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            txt_NameStore.Text = "";
            txt_Address.Text = "";
            txt_NameS.Text = "";
            txt_Phone.Text = "";
        }
        /// <summary>
        /// Turns the stock grid's selected rows into transfer entries that carry the amount, source
        /// store and product. These go with the selected store to the TransferInventory window;
        /// with no rows selected, the window is not opened.
        /// </summary>
        private void Items_Trasfare(object sender, RoutedEventArgs e)
        {
            Model.Store SelectedStore = StoresDG.SelectedItem as Model.Store;
            var list = _BillSaleLog.SelectedItems.ToList<Model.Store_Product_Connector>().Select(q => new TransfareBettwenStores()
            {
                Amount = q.Amount,
                Store = q.Store,
                Product = q.Product
            }).ToList();
            if (list.Count == 0)
            {
                MessageBox.Show(Loc.T("Msg.Stores.SelectItemsFirst"));
                return;
            }
            WindowHelpers.ShowDialogOwned(new TransferInventory(list, SelectedStore), this);
            // Once ShowDialogOwned returns, the store-product rows are reloaded from the database
            // so the Local cache reflects changes made in the transfer window.
            My.Entities.Stores_Products.Load();
        }
        #endregion
        #region Validation
        /// <summary>
        /// Marks the typed text as handled whenever it contains any non-digit character, so only
        /// digits reach the text box.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        #endregion
        #region Muse
        /// <summary>
        /// Before closing, every tracked entry in the Modified state is reset to its original
        /// values and marked Unchanged. This keeps unsaved grid edits out of the shared context.
        /// Added and Deleted entries are left as they are.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            foreach (var entry in My.Entities.ChangeTracker.Entries()
                .Where(x => x.State != System.Data.Entity.EntityState.Unchanged)
                .ToList())
            {
                if (entry.State == System.Data.Entity.EntityState.Modified)
                {
                    entry.CurrentValues.SetValues(entry.OriginalValues);
                    entry.State = System.Data.Entity.EntityState.Unchanged;
                }
            }
            base.OnClosed(e);
        }
        /// <summary>
        /// Row-level button: its DataContext is the store-product row, and the TRItems window opens
        /// for that row's product.
        /// </summary>
        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            var b = sender as Button;
            if (b != null)
            {
                Model.Store_Product_Connector Product = b.DataContext as Model.Store_Product_Connector;
                if (Product != null)
                {
                    var tr = new QuateFen.Windows.Items.TRItems(Product.Product, false);
                    tr.ShowDialog();
                }
            }
        }
        /// <summary>
        /// For each row in the filtered stock view, adds a CahsierCustomerData record taking ID,
        /// Name and Phone from the product's ID and name. All records are saved in one SaveChanges
        /// call.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in _BillSaleLog.ItemsSource)
            {
                Model.Store_Product_Connector SelectedStore = item as Model.Store_Product_Connector;
                My.Entities.CahsierCustomerData.Add(new CahsierCustomerData
                {
                    Phone = SelectedStore.Product.Name,
                    Name = SelectedStore.Product.Name,
                    ID = SelectedStore.Product.ID,
                });
            }
            My.Entities.SaveChanges();

            System.Windows.Forms.MessageBox.Show("Done");

        }

        private void _BillSaleLog_Scroll(object sender, ScrollEventArgs e)
        {

        }
        #endregion
        /// <summary>
        /// Row-level delete that keeps history. The row is moved to the store named by the literal,
        /// and that store is created and saved first if it does not exist. The row's quantity goes
        /// to zero, and a Product_Log entry records the quantity held before the delete. Because
        /// Items_Filter shows only the selected store's rows, the refresh hides the moved row.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            var b = sender as Button;
            if (b != null)
            {
                Model.Store_Product_Connector set = b.DataContext as Model.Store_Product_Connector;
                if (set != null)
                {
                    var deletedStore = My.Entities.Stores.FirstOrDefault(x => x.Name == "مخزن المحذوفات");
                    if (deletedStore == null)
                    {
                        deletedStore = new Model.Store() { ID = 7, Name = "مخزن المحذوفات" };
                        My.Entities.Stores.Add(deletedStore);
                        My.Entities.SaveChanges();
                    }
                    // The log is built before Amount is set to zero, so QTY holds the quantity
                    // that was removed.
                    var log = new Product_Log
                    {
                        Barcode = set.Product.Barcode,
                        DateAdd = DateTime.Now,
                        Marka = set.Product.Marka,
                        Price = set.Product.Price,
                        PriceCash = set.Product.PriceCash,
                        QTY = set.Amount,
                        SanedType = "تم حذف الصنف",
                        ProID = set.Product.ID,
                        Product = set.Product,
                        Store = deletedStore
                    };
                    set.Store = deletedStore;
                    set.Amount = 0;
                    My.Entities.Product_Log.Add(log);
                    // Setting the state explicitly makes sure the reassigned store and the zero
                    // amount are written by the save that follows.
                    My.Entities.Entry(set).State = System.Data.Entity.EntityState.Modified;
                    My.Entities.SaveChanges();
                    System.Windows.MessageBox.Show(Loc.T("Msg.Stores.ItemDeletedSuccessfully"));
                    MyItemsCollection.Refresh();
                }
            }
        }
        /// <summary>
        /// Copies the name edited in StoresDG onto the store fetched by ID, then saves.
        /// </summary>
        private void EditStoreBtn(object sender, RoutedEventArgs e)
        {
            var SelectedStore = StoresDG.SelectedItem as Model.Store;
            if (SelectedStore == null)
                return;
            My.Entities.Stores.FirstOrDefault(i => i.ID == SelectedStore.ID).Name = SelectedStore.Name;
            My.Entities.SaveChanges();
            MessageBox.Show(Loc.T("Msg.Common.EditedSuccessfully"));
        }
        /// <summary>
        /// Opens EditItem for the stock row selected in the grid; without a selection, nothing
        /// happens.
        /// </summary>
        private void EditItemBtnClick(object sender, RoutedEventArgs e)
        {
            var SelectedStore = _BillSaleLog.SelectedItem as Model.Store_Product_Connector;
            if (SelectedStore == null)
                return;
            WindowHelpers.ShowDialogOwned(new EditItem(SelectedStore), this);
        }

        /// <summary>
        /// Registers a new product, links it to the chosen store and supplier, and logs its opening
        /// quantity, all in one save. The method stops early if a product with ID 10000 or a bill
        /// item with ID 1000000 is already in Local. It also stops on a missing code, store,
        /// supplier or reorder level, or on a barcode already present among the Local products.
        /// </summary>
        private void InsertItems()
        {
            if (My.Entities.Products.Local.Any(x => x.ID == 10000))
            {
                MessageBox.Show(Loc.T("Msg.AddItems_Pro_V2.ContactSupport"));
                return;
            }
            if (My.Entities.BillItems.Local.Any(x => x.ID == 1000000))
            {
                MessageBox.Show(Loc.T("Msg.AddItems_Pro_V2.ContactSupport"));
                return;
            }
            if (ProductId.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Items.EnterItemCode"), Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            Model.Store store = _store.SelectedItem as Model.Store;
            if (store == null)
            {
                MessageBox.Show(Loc.T("Msg.Items.SelectStore"), Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            Model.Supplier supplier = _creditor.SelectedItem as Model.Supplier;
            if (supplier == null)
            {
                MessageBox.Show(Loc.T("Msg.Items.SelectSupplier2"), Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (txt_Limted_Qty.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Items.EnterReorderLevel"), Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }


            // Numeric fields that fail to parse stay at zero, and an unparseable end date stays at
            // DateTime.MinValue; none of these stop the insert.
            decimal.TryParse(ProductAmount.Text, out decimal amount);
            decimal.TryParse(ProductPrice.Text, out decimal price);
            decimal.TryParse(pricegomla.Text, out decimal pricegomla1);
            decimal.TryParse(PriceCash.Text, out decimal pricecash);
            decimal.TryParse(PriceGomlaAgel.Text, out decimal pricegomlaagel);
            decimal.TryParse(ProductCost.Text, out decimal cost);
            DateTime.TryParse(dt_Dateend.Text, out DateTime dt);
            decimal.TryParse(ProductHalfExportPrice.Text, out decimal halfprice);
            decimal.TryParse(m2as.Text, out decimal m2a);
            int.TryParse(txt_Limted_Qty.Text, out int limtqt);
            int.TryParse(ProductQtyInPackage.Text, out int qtyinqty);

            var product = new Model.Product
            {
                Barcode = ProductId.Text,
                Name = ProductName.Text,
                Price = price,
                FullExport = cost,
                HalfExport = halfprice
            };
            product.Discount = new decimal();
            product.qtyinqty = qtyinqty;
            product.PriceGomla = pricegomla1;
            product.PriceCash = pricecash;
            product.PriceGomlaAgel = pricegomlaagel;
            product.Marka = Marka.Text;
            product.Type_QTY = com_we7da.Text;
            product.DateAdd = DateTime.Now;
            product.DateEnd = dt;
            product.Demandlimit = limtqt;
            // The connector ties the new product to the chosen store and supplier, and its Amount
            // becomes the opening stock.
            var storePro = new Model.Store_Product_Connector
            {
                Amount = amount,
                Store = store,
                Product = product,
                Supplier = supplier
            };
            // The opening-balance log entry records the entered prices and quantity for the new
            // product in the chosen store.
            var log = new Model.Product_Log
            {
                Barcode = ProductId.Text,
                DateAdd = DateTime.Now,
                Marka = Marka.Text,
                Price = price,
                PriceCash = pricecash,
                QTY = amount,
                SanedType = "رصيد إفتتاحي للصنف",
                Product = storePro.Product,
                Store = store
            };
            // The duplicate barcode check runs after the objects are built but before any of them
            // are attached to the context, so returning here leaves the context untouched.
            if (My.Entities.Products.Local.Any(x=>x.Barcode == product.Barcode))
            {
                MessageBox.Show(Loc.T("Msg.Items.BarcodeExists"), Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // The connector is added to both navigation collections, and the product is added to
            // the context. The log entry is added separately, so one SaveChanges inserts all
            // three.
            store.Product_Connectors.Add(storePro);
            product.StoreConnectors.Add(storePro);
            My.Entities.Products.Add(product);
            My.Entities.Product_Log.Add(log);
            My.Entities.SaveChanges();
            MessageBox.Show(Loc.T("Msg.Items.AddedSuccessfully"), Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            Clearitems();
            ProductName.Focus();
            // With auto-code on, the next code is the Local product count plus 1000. For example,
            // with 25 products loaded the next code is "1025", and with none it is "1000".
            if (ch_AutoCode.IsChecked == true)
            {
                if (My.Entities.Products.Local.Count == 0)
                {
                    ProductId.Text = "1000";
                }
                else
                {
                    int producMax = My.Entities.Products.Local.Count + 1000;
                    ProductId.Text = producMax.ToString();
                }
            }
            else if (ch_AutoCode.IsChecked == false)
            {
                ProductId.Text = "";
            }
        }
        /// <summary>
        /// Clears only the name, cost, price, cash price and quantity boxes; the store, supplier,
        /// unit, group and other price fields keep their values for the next entry.
        /// </summary>
        private void Clearitems()
        {
            ProductName.Text = "";
            ProductCost.Text = "";
            ProductPrice.Text = "";
            PriceCash.Text = "";
            ProductAmount.Text = "";
        }
        /// <summary>
        /// Loads groups and units, then opens the window for adding groups.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            My.Entities.Groups.Load();
            My.Entities.Units.Load();
            WindowHelpers.ShowDialogOwned(new Windows.Groups.AddGroups(), this);
        }
        /// <summary>
        /// After the supplier dialog, the combo box is rebound to a fresh database query so a newly
        /// added supplier appears in the list.
        /// </summary>
        private void AddNewSupliter(object sender, RoutedEventArgs e)
        {
            WindowHelpers.ShowDialogOwned(new Suppliers.AddSuppliers(), this);
            _creditor.ItemsSource = My.Entities.Suppliers.ToList<Model.Supplier>();
        }
        /// <summary>
        /// Opens another instance of this same window, owned by the current one.
        /// </summary>
        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            WindowHelpers.ShowDialogOwned(new A_Store(), this);
        }
        /// <summary>
        /// Uses the same code rule as the end of InsertItems: the Local product count plus 1000, or
        /// an empty code when auto-code is unchecked.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (ch_AutoCode.IsChecked == true)
            {
                if (My.Entities.Products.Local.Count == 0)
                {
                    ProductId.Text = "1000";
                }
                else
                {
                    int producMax = My.Entities.Products.Local.Count + 1000;
                    ProductId.Text = producMax.ToString();
                }
            }
            else if (ch_AutoCode.IsChecked == false)
            {
                ProductId.Text = "";
            }
        }
        /// <summary>
        /// Each of the two Type_Sales literals switches the pack-quantity controls: the first shows
        /// them and selects pack-based entry, and the second hides them. Both reset the pack
        /// quantity to 1. A unit matching neither literal leaves the controls as they were.
        /// </summary>
        private void Com_we7da_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Model.Unit selectedItem = com_we7da.SelectedItem as Model.Unit; ;
            if (selectedItem == null)
            {
                MessageBox.Show(Loc.T("Msg.Items.SelectUnit"), Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                return;
            }

            if (selectedItem.Type_Sales == "التجزئة")
            {
                Grid_Qty_in_Qty.Visibility = Visibility.Visible;
                ProductQtyInPackage.Text = "1";
                Ch_QTYM.IsChecked = true;
                lab_Qty.Visibility = Visibility.Visible;
                ProductQtyK.Visibility = Visibility.Visible;
            }
            if (selectedItem.Type_Sales == "الوحدة")
            {
                Grid_Qty_in_Qty.Visibility = Visibility.Collapsed;
                ProductQtyInPackage.Text = "1";
                lab_Qty.Visibility = Visibility.Collapsed;
                ProductQtyK.Visibility = Visibility.Collapsed;
            }

        }
        /// <summary>
        /// Makes the two entry-mode checkboxes mutually exclusive. Only the box of the checked
        /// mode, either pieces or amount, is enabled for typing.
        /// </summary>
        private void Ch_QTYK_Checked(object sender, RoutedEventArgs e)
        {
            if (Ch_QTYK.IsChecked == true)
            {
                Ch_QTYM.IsChecked = false;
                ProductAmount.IsEnabled = false;
                ProductQtyK.IsEnabled = true;
                St_Q_K.Visibility = Visibility.Visible;
            }
            else if (Ch_QTYM.IsChecked == true)
            {
                Ch_QTYK.IsChecked = false;
                ProductAmount.IsEnabled = true;
                ProductQtyK.IsEnabled = false;
                St_Q_K.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Mirror of Ch_QTYK_Checked. Amount entry wins when this box is checked; otherwise, with
        /// the piece box checked, piece entry is enabled.
        /// </summary>
        private void Ch_QTYM_Checked(object sender, RoutedEventArgs e)
        {

            if (Ch_QTYK.IsChecked == true && Ch_QTYM.IsChecked != true)
            {
                Ch_QTYM.IsChecked = false;
                ProductAmount.IsEnabled = false;
                ProductQtyK.IsEnabled = true;
                St_Q_K.Visibility = Visibility.Visible;
            }
            else if (Ch_QTYM.IsChecked == true)
            {
                Ch_QTYK.IsChecked = false;
                ProductAmount.IsEnabled = true;
                ProductQtyK.IsEnabled = false;
                St_Q_K.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// In amount mode, recomputes the piece count as amount times pack quantity, using the same
        /// calculation as ProductAmount_TextChanged but without fixed formatting.
        /// </summary>
        private void ProductAmount_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Ch_QTYM.IsChecked == true)
            {
                ProductQtyK.Text = "";
                ProductQtyK.IsReadOnly = true;
                decimal.TryParse(ProductAmount.Text, out decimal amount);
                decimal.TryParse(ProductQtyInPackage.Text, out decimal qtyinpack);
                decimal result = amount * qtyinpack;
                ProductQtyK.Text = result.ToString();
            }

        }
        /// <summary>
        /// In amount mode, writes the piece count as amount times pack quantity with two decimals.
        /// For example, amount 3 with pack 12 gives "36.00". An empty pack quantity stops the
        /// calculation with a message.
        /// </summary>
        private void ProductAmount_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ProductQtyInPackage.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Items.InvalidPackQuantity"));
                return;
            }
            if (Ch_QTYM.IsChecked == true)
            {
                ProductQtyK.Text = "";
                ProductQtyK.IsEnabled = false;
                decimal.TryParse(ProductAmount.Text, out decimal amount);
                decimal.TryParse(ProductQtyInPackage.Text, out decimal qtyinpack);
                decimal result = amount * qtyinpack;
                ProductQtyK.Text = result.ToString("F2");
            }

        }
        /// <summary>
        /// Writes ProductQtyK times the pack quantity into ProductAmount. Unparseable text counts
        /// as zero.
        /// </summary>
        private void ProductQtyK_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            decimal.TryParse(ProductQtyK.Text, out decimal qtyk);
            decimal.TryParse(ProductQtyInPackage.Text, out decimal qtyinpack);
            decimal result = qtyk * qtyinpack;
            ProductAmount.Text = result.ToString();
        }
        /// <summary>
        /// With piece entry selected, the amount is recomputed from the piece count divided by the
        /// pack quantity. Each TextChanged handler writes the other box, and the check on the entry mode
        /// is what keeps them from bouncing back and forth.
        /// </summary>
        private void ProductQtyK_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ProductQtyInPackage.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Items.InvalidPackQuantity"));
                return;
            }
            if (Ch_QTYK.IsChecked == true)
            {
                ProductAmount.Text = "";
                ProductAmount.IsEnabled = false;
                decimal.TryParse(ProductQtyK.Text, out decimal qtyk);
                decimal.TryParse(ProductQtyInPackage.Text, out decimal qtyinpack);
                // A zero pack quantity gives 0 instead of dividing by zero. For example, 36 pieces
                // with pack 12 gives "3.00".
                decimal result = qtyinpack == 0 ? 0 : qtyk / qtyinpack;
                ProductAmount.Text = result.ToString("F2");
            }

        }
        /// <summary>
        /// Loads groups and units, then opens the window for adding units.
        /// </summary>
        private void Button_Click_7(object sender, RoutedEventArgs e)
        {
            My.Entities.Groups.Load();
            My.Entities.Units.Load();
            WindowHelpers.ShowDialogOwned(new Windows.Units.AddUnits(), this);
        }
        /// <summary>
        /// Keeps the picked image in memory and shows it in the preview. The file name is kept
        /// without its folder for SaveImage; cancelling the dialog changes nothing.
        /// </summary>
        private void AddImageBtnClick(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.DefaultExt = ".png";
            openFileDialog.Filter = "JPEG Files (*.jpeg)|*.jpeg|PNG Files (*.png)|*.png|JPG Files (*.jpg)|*.jpg|GIF Files (*.gif)|*.gif";
            var result = openFileDialog.ShowDialog();
            if (result == true)
            {
                image = new BitmapImage(new Uri(openFileDialog.FileName));
                Image.Source = image;
                filename = openFileDialog.SafeFileName;
            }
        }
        /// <summary>
        /// Writes the stored image into a ProductsImages folder under the current directory,
        /// creating the folder if needed. The image is always encoded as PNG, whatever extension
        /// the original name has. FileMode.Create overwrites a file of the same name, and
        /// afterwards the in-memory image is cleared.
        /// </summary>
        private void SaveImage()
        {
            var CurrentDir = System.Environment.CurrentDirectory;
            var pathString = System.IO.Path.Combine(CurrentDir, "ProductsImages");
            System.IO.Directory.CreateDirectory(pathString);
            using (FileStream stream = new FileStream($@"{pathString}/{filename}", FileMode.Create))
            {
                BitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(image));
                encoder.Save(stream);
            }
            image = null;
        }
        private void com_Sup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void TabsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Closing the window runs OnClosed, which rolls back unsaved modifications.
        /// </summary>
        private void btn_Close(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void btn_Minimize(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Product entry button; all validation and saving happens in InsertItems.
        /// </summary>
        private void AddNewProduct_Click(object sender, RoutedEventArgs e)
        {
            InsertItems();
        }
    }
}
