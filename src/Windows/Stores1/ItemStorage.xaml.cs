/*
 * Shows stores in one grid and the stock rows (store–product links) of the selected store in a
 * second grid, both as collection views over the locally loaded entity sets of the shared
 * My.Entities context. Selecting a store re-runs Items_Filter on the stock view and then
 * UpdateCalculations, which totals amount, cost and price over the rows the view lets through.
 * Edits change tracked entities in place and reach the database only through the SaveChanges calls
 * in the edit, save and delete handlers, and OnClosed rolls back entries still marked Modified.
 * Deleting a stock row moves it to the waste store with amount zero, logs it and flags a matching
 * menu entry, undoing these if saving fails.
 */
using QuateFen.Model;
using QuateFen.Reports;
using Microsoft.Reporting.WinForms;
using System;
using System.Collections.Generic;


using System.Globalization;
using System.Linq;
using System.Media;
using System.Runtime.CompilerServices;
using System.Windows;

using System.Windows.Media.Imaging;
using System.Windows.Input;
using Microsoft.Win32;
using System.Windows.Shapes;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Data.Entity;
using Syncfusion.Linq;
using System.Windows.Controls;
using System.Printing;
using System.Diagnostics;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using QuateFen.Helper;

namespace QuateFen.Windows.Stores1
{
    /// <summary>
    /// Interaction logic for ItemStorage.xaml
    /// </summary>
    public partial class ItemStorage : Window
    {
        private bool UpdatePermission;

        public ItemStorage()
        {
            this.InitializeComponent();
            // Permissions are applied before any data is loaded or bound.
            Methods.SetPermissions(this);
            
           
            #region Binding memory
            // Loading these sets fills each DbSet's Local collection, which the views below read
            // from, so filtering and totals run in memory without further queries.
            My.Entities.Suppliers.Load();
            My.Entities.Stores.Load();
            My.Entities.Stores_Products.Load();
            My.Entities.Products.Load();
            My.Entities.Units.Load();

            #endregion


            // Binding to the window itself lets XAML bindings reach ItemsFilterString and the
            // collection properties declared below.
            this.DataContext = this;

           

            // The store view leaves out the waste store that deleted stock rows are moved into, so
            // it never shows in the store grid or the combo box. Matching is done by exact name.
            MyStoresCollection = System.Windows.Data.CollectionViewSource.GetDefaultView(My.Entities.Stores.Local.Where(x => x.Name != "مخزن المحذوفات"));

            MyItemsCollection = System.Windows.Data.CollectionViewSource.GetDefaultView(My.Entities.Stores_Products.Local);
            // The stock view holds every store's rows; Items_Filter narrows it to the store
            // selected in StoresDG, so the view has to be refreshed whenever that selection
            // changes.
            MyItemsCollection.Filter = Items_Filter;

            StoresDG.ItemsSource = MyStoresCollection;
            // Selecting the first store raises the selection handler, which filters the stock rows
            // and computes the totals.
            StoresDG.SelectedIndex = 0;

            _BillSaleLog.ItemsSource = MyItemsCollection;

            com_Store.ItemsSource = MyStoresCollection;
            com_Store.DisplayMemberPath = "Name";

            com_Store.SelectedIndex = 6;


            Keyboard.Focus(StoresFiltertxt);

            // Exceptions from the totals are swallowed so the window still opens; the totals are
            // computed again on the next store selection.
            try { UpdateCalculations(); } catch (Exception) { }

        }

        /// <summary>
        /// Refresh makes the view call its Filter predicate again for every item; a null view is
        /// ignored.
        /// </summary>
        private void FilterCollection(ICollectionView collection)
        {
            if (collection != null)
                collection.Refresh();
        }

        #region ItemsGroup
        public ICollectionView MyItemsCollection { get; set; }
        public ICollectionView MyStoresCollection { get; set; }

        private string _ItemsFilterString;
        /// <summary>
        /// Setting the search text refilters the stock view at once, so each keystroke in a bound
        /// text box updates the grid.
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
        /// A row is kept only if it belongs to the selected store and, when search text is set,
        /// matches it. With the ID radio button checked the text is looked for inside the product's
        /// barcode; otherwise inside its name. A product whose name is null falls through and is
        /// kept even when search text is set. With no store selected every row is hidden.
        /// </summary>
        public bool Items_Filter(object obj)
        {


            var currentStore = StoresDG.SelectedItem as Store;



            if (currentStore == null)
                return false;

            Store_Product_Connector group = obj as Store_Product_Connector;
            if (group != null && currentStore.ID == group.Store.ID)
            {
                if (string.IsNullOrEmpty(ItemsFilterString) == false)
                {
                    if (Byid.IsChecked == true)
                        return (group.Product.Barcode.ToString().Contains(ItemsFilterString));
                    else
                        if (group.Product.Name != null)
                        return (group.Product.Name.Contains(ItemsFilterString));
                }
                return true;
            }
            return false;




        }


       
        /// <summary>
        /// Parses the store search box as a whole number and, if it is zero or more and the store
        /// grid's source is a DataView, selects the row whose "ID" column equals it. With text such
        /// as "abc" or "-1", nothing is selected.
        /// </summary>
        public void TryGridRefresh()
        {
            int ThisID = 0;
            if (int.TryParse(StoresFiltertxt.Text, out ThisID))
                if (ThisID > -1)
                {

                    if (StoresDG.ItemsSource is System.Data.DataView)
                        foreach (System.Data.DataRowView item in (System.Data.DataView)StoresDG.ItemsSource)
                        {
                            if ((int)item["ID"] == ThisID)
                            {
                                StoresDG.SelectedItem = item;
                            }
                        }

                }


        }
        #endregion

        #region BillSaleLog

        public ICollectionView MyBillSaleLogCollection { get; set; }

        /// <summary>
        /// Property for BillSaleLog filter string
        /// </summary>
        private string _BillSaleLogFilterString;
        /// <summary>
        /// Same pattern as ItemsFilterString, but it refreshes MyBillSaleLogCollection, which stays
        /// null unless something assigns it, so the refresh does nothing until then.
        /// </summary>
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
        /// Like Items_Filter but without the store check, and in ID mode it matches against the
        /// link row's own ID, not the product barcode.
        /// </summary>
        public bool BillSaleLog_Filter(object obj)
        {


            Store_Product_Connector group = obj as Store_Product_Connector;
            if (group != null)
            {
                if (string.IsNullOrEmpty(BillSaleLogFilterString) == false)
                {
                    if (Byid.IsChecked == true)
                        return (group.ID.ToString().Contains(BillSaleLogFilterString));
                    else
                        if (group.Product.Name != null)
                        return (group.Product.Name.Contains(BillSaleLogFilterString));
                }

                return true;
            }
            return false;


        }
        #region
        /// <summary>
        /// The duplicate check compares the new store's default name with the names of the stores
        /// already loaded; on a match nothing is added.
        /// </summary>
        private void AddNewStore_Click(object sender, RoutedEventArgs e)
        {
            var addGroup = new Store();

            if (My.Entities.Stores.Local.Any(x => x.Name == addGroup.Name))
            {
                MessageBox.Show(Loc.T("Msg.AddStores.NameExists"));
                return;
            }
            My.Entities.Stores.Add(addGroup);
            My.Entities.SaveChanges();
            MyStoresCollection.Refresh();
            MessageBox.Show(Loc.T("Msg.AddStores.StoreAdded"));
        }

        /// <summary>
        /// Commits every pending change in the context, not just the store grid's edits.
        /// </summary>
        private void SaveStores_Click(object sender, RoutedEventArgs e)
        {
            TryGridRefresh();

            My.Entities.SaveChanges();
            MessageBox.Show(Loc.T("Msg.AddStores.StoresModified"));
        }

        /// <summary>
        /// Shared handler for the two search-mode radio buttons: it clears the other one, then
        /// refilters only when search text is present, since an empty search gives the same result
        /// in both modes. The null checks cover events raised while the XAML is still creating the
        /// buttons.
        /// </summary>
        private void Checked(object sender, RoutedEventArgs e)
        {


            RadioButton rad = (RadioButton)sender;
            if (rad != null)
            {
                if (rad.Name == "Byname")
                {

                    if (Byid != null)
                        Byid.IsChecked = false;

                }
                else
                {
                    if (Byname != null)
                        Byname.IsChecked = false;

                }
                if (string.IsNullOrEmpty(ItemsFilterString) == false)
                {
                    FilterCollection(MyItemsCollection);
                }
            }
        }
        /// <summary>
        /// Remove only marks the store as deleted in the context; the row is deleted in the
        /// database at the next SaveChanges, for example through SaveStores_Click.
        /// </summary>
        private void DeleteStores_Click(object sender, RoutedEventArgs e)
        {
            var removeItems = StoresDG.SelectedItem as Store;
            if (removeItems == null)
            {
                MessageBox.Show(Loc.T("Msg.AddStores.SelectStore"));
                return;
            }

            My.Entities.Stores.Remove(removeItems);
            MyStoresCollection.Refresh();
        }
        #endregion
        #endregion

        #region UpdateCalculations
        /// <summary>
        /// All sums run over the stock view, so they cover only the rows of the selected store that
        /// pass the search filter. Example: rows with amounts 2 and 3 and prices 10 and 4 show 5.0
        /// as total amount and 32.0 as total price, each formatted with one decimal.
        /// </summary>
        public void UpdateCalculations()
        {

            var Q = MyItemsCollection.Cast<Store_Product_Connector>();
            var sum2 = Q.Sum(x => x.Amount);
            label2.Content = Convert.ToDecimal(sum2).ToString("F1");

            // Row count is taken from the grid, which shows the same filtered view as the sums.
            int count = this._BillSaleLog.Items.Count;

            label4.Content = count.ToString();


            // Cost total uses each product's FullExport value times the stocked amount.
            decimal cost_p = Q.Sum(x => x.Product.FullExport * x.Amount);




            label.Content = Convert.ToDecimal(cost_p).ToString("F1");



            var sum4 = Q.Sum(x => x.Product.Price * x.Amount);
            label3.Content = Convert.ToDecimal(sum4).ToString("F1");

        
        }
        #endregion

        #region _Stores_SelectionChanged
        /// <summary>
        /// Order matters: the view is filtered first so the totals are computed over the newly
        /// selected store's rows.
        /// </summary>
        private void _Stores_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            FilterCollection(MyItemsCollection);
            UpdateCalculations();
        }
        #endregion


        /// <summary>
        /// Prints a stock report for the selected store. It needs a saved profile for the address
        /// and logo, and stops silently if no store is selected. Each row of the stock grid's
        /// source becomes a BillItem taken from the product's price, name and ID. Both paper
        /// formats can be checked, and each checked one prints its own copy.
        /// </summary>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            var MyProf = ProfileManagment.Load_My();
            if (MyProf == null)
            {

                System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Settings.SetupProfileFirst"), Loc.T("Msg.Common.Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                return;

            }

            var store = StoresDG.SelectedItem as Store;
            if (store == null)
                return;
            var logginItems = new List<BillItem>();

            foreach (var item in _BillSaleLog.ItemsSource)
            {
                var log = item as Store_Product_Connector;
                logginItems.Add(new BillItem() { Amount = log.Amount, Price = log.Product.Price, Name = log.Product.Name, ID = log.Product.ID });
            }

            ReportParameter[] parameters =
{
                new ReportParameter("StoreName",store.Name),
                new ReportParameter("StoreID",store.ID.ToString()),
                new ReportParameter("Title",Loc.P("Print.Title.StockReport")),
                new ReportParameter("Address",MyProf.Address),
            new ReportParameter("ImagePath","file:///"+ MyProf.ImagePath),
            new ReportParameter("BarCode","file:///"),
            new ReportParameter("Date",DateTime.Now.ToString())
            };

            if (printbill.IsChecked.Value)
            {
                var report = new RDCLDirectPrint("StoreReport-8cm.rdlc", "Sales",
                    logginItems, parameters);

                report.Print();
            }
            if (printbillA4.IsChecked.Value)
            {
                var report = new RDCLDirectPrint("StoreReportA4.rdlc", "Sales",
                    logginItems, parameters);

                report.Print();
            }
        }

        #region Stores_BeginEdit
        /// <summary>
        /// Toggles the store grid between read-only and editable. The second click asks for
        /// confirmation and, on Yes, marks every row Modified so SaveChanges writes all of them,
        /// then reloads the stores. The grid goes back to read-only whatever the answer; edits that
        /// were refused stay in the context until saved elsewhere or rolled back by OnClosed.
        /// </summary>
        private void Stores_BeginEdit(object sender, RoutedEventArgs e)
        {

            
                if (StoresDG.IsReadOnly == true)
                {
                    BTN_BeginEditStores.Content = "حفظ البيانات";
                    StoresDG.IsReadOnly = false;

                }
                else
                {
                BTN_BeginEditStores.Content = Loc.T("Msg.Stores.EnableEditStores");

                if (System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Common.ConfirmSaveIrreversible"), Loc.T("Msg.Common.Warning"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) ==
                        System.Windows.Forms.DialogResult.Yes)
                    {
                        for (int i = 0; i < StoresDG.Items.Count; i++)
                        {
                            My.Entities.Entry(StoresDG.Items[i]).State = EntityState.Modified;
                        }
                        My.Entities.SaveChanges();
                        My.Entities.Stores.Load();
                    }

                    StoresDG.IsReadOnly = true;
                }
            
        }
        #endregion
        #region SaveProducts

        /// <summary>
        /// Saves every pending change after confirmation, then reloads the stock rows so Local
        /// reflects the database.
        /// </summary>
        private void SaveProducts(object sender, RoutedEventArgs e)
        {

            

            if (System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Common.ConfirmSaveIrreversible"), Loc.T("Msg.Common.Warning"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) ==
                  System.Windows.Forms.DialogResult.Yes)
            {

                My.Entities.SaveChanges();
                My.Entities.Stores_Products.Load();

            }

        }

        #endregion


        #region Items_BeginEdit

          /// <summary>
          /// Same toggle as Stores_BeginEdit for the stock grid, but it relies on change tracking
          /// to find the edited rows instead of marking each row Modified.
          /// </summary>
          private void Items_BeginEdit(object sender, RoutedEventArgs e)
        {
                
           
            if (_BillSaleLog.IsReadOnly == true)
            {
                BTN_BeginEditItems.Content = "حفظ البيانات";
                _BillSaleLog.IsReadOnly = false;
            }
            else
            {
                BTN_BeginEditItems.Content = Loc.T("Msg.Stores.EnableEditItems");

                if (System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Common.ConfirmSaveIrreversible"), Loc.T("Msg.Common.Warning"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) ==
                          System.Windows.Forms.DialogResult.Yes)
                {
                    My.Entities.SaveChanges();
                    My.Entities.Stores_Products.Load();

                }
                _BillSaleLog.IsReadOnly = true;
            }
            
        }
        #endregion

        


        /// <summary>
        /// Copies the selected stock rows into transfer entries (amount, source store, product) and
        /// opens the transfer dialog for them. Stores_Products is reloaded after the dialog closes
        /// so amounts changed there show up here.
        /// </summary>
        private void Items_Trasfare(object sender, RoutedEventArgs e)
        {
            var store = StoresDG.SelectedItem as Store;
            var chosenItems =
                _BillSaleLog.SelectedItems.ToList<Store_Product_Connector>().Select(q =>
                new Helper.Models.TransfareBettwenStores()
                {
                    Amount = q.Amount,
                    Store = q.Store,
                    Product = q.Product
                }).ToList();

            if (chosenItems.Count == 0)
            {
                MessageBox.Show(Loc.T("Msg.Stores.SelectItemsFirst"));
                return;
            }
            WindowHelpers.ShowDialogOwned(new TransferInventory(chosenItems, store), this);
            My.Entities.Stores_Products.Load();
        }

        /// <summary>
        /// Blocks any typed text that contains a character other than a digit, so signs and decimal
        /// points are rejected as well.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex(@"[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Only entries in the Modified state are reset to their original values; Added and Deleted
        /// entries are left as they are. The entries are copied into a list first because changing
        /// their state while enumerating the tracker would alter the sequence being enumerated.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {

            foreach (var entry in My.Entities.ChangeTracker.Entries().Where(x => x.State != EntityState.Unchanged).ToList())
            {
                // Revert the modified entry only
                if (entry.State == EntityState.Modified)
                {
                    entry.CurrentValues.SetValues(entry.OriginalValues);
                    entry.State = EntityState.Unchanged;
                }
            }

            base.OnClosed(e);
        }

        /// <summary>
        /// Opens the TRItems window for the product of the row whose button was clicked; the row
        /// comes from the button's DataContext.
        /// </summary>
        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button != null)
            {
                var prod = button.DataContext as Store_Product_Connector;
                if (prod != null)
                {
                    var wind = new QuateFen.Windows.Items.TRItems(prod.Product);
                    wind.ShowDialog();
                }
            }
        }

        private void _BillSaleLog_Scroll(object sender, ScrollEventArgs e)
        {

        }

        /// <summary>
        /// Deletes a stock row by moving it to the waste store instead of removing it. After
        /// confirmation it finds or creates that store, writes a Product_Log row holding the old
        /// amount, moves the row with amount zero and flags the product's menu entry as deleted,
        /// then saves everything in one call. If saving fails, each change is undone in memory so
        /// the window matches the database again.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {


            if (sender is Button button)
            {
                var rowContext = button.DataContext;

                if (rowContext is Store_Product_Connector connector)
                {
                    // اسم المنتج للعرض
                    string productName = connector.Product != null ? connector.Product.Name : "";

                    // عدد الارتباطات في الوصفات (قبل الحذف) – عرض تحذير
                    int relatedCount = 0;
                    try
                    {
                        // Local count to avoid DB query latency on UI thread
                        relatedCount = My.Entities.RelatedItems.Local.Count(r => r.Connector != null && r.Connector.ID == connector.ID);
                    }
                    catch (Exception) { /* fallback quietly */ }

                    // The amount is shown with up to five decimals and no trailing zeros in
                    // invariant culture, so 2.5 reads "2.5" and 3 reads "3".
                    string amountText = (connector.Amount).ToString("0.#####", System.Globalization.CultureInfo.InvariantCulture);
                    string msg = Loc.F("Ui.ItemStorage.ConfirmDelete", productName, amountText);
                    if (relatedCount > 0)
                    {
                        msg += "\n\n" + Loc.F("Ui.ItemStorage.UsedInRecipes", relatedCount);
                    }
                    var result = MessageBox.Show(msg, Loc.T("Msg.Stores.DeleteItemTitle"), MessageBoxButton.YesNo, MessageBoxImage.Warning);
                    if (result != MessageBoxResult.Yes)
                        return; // تم الإلغاء

                    // تنفيذ الحذف
                    var wasteStore = My.Entities.Stores.FirstOrDefault(x => x.Name == "مخزن المحذوفات");
                    if (wasteStore == null)
                    {
                        // When the waste store is created here, it is given a fixed ID and saved
                        // at once, so the log entry and the moved row can refer to it.
                        wasteStore = new Store() { ID = 7, Name = "مخزن المحذوفات" };
                        My.Entities.Stores.Add(wasteStore);
                        My.Entities.SaveChanges();
                    }

                    // The log entry keeps the product's barcode, prices and the amount before
                    // zeroing, together with the waste store it was moved to.
                    var prLog = new Product_Log()
                    {
                        Barcode = connector.Product.Barcode,
                        DateAdd = DateTime.Now,
                        Marka = connector.Product.Marka,
                        Price = connector.Product.Price,
                        PriceCash = connector.Product.PriceCash,
                        QTY = connector.Amount,
                        SanedType = "تم حذف الصنف",
                        ProID = connector.Product.ID,
                        Product = connector.Product,
                        Store = wasteStore
                    };

                    // نقل الارتباط إلى مخزن المحذوفات وصفر الكمية
                    connector.Store = wasteStore;
                    // Once its store is the waste store, the row no longer matches any store in
                    // the store grid and disappears from the stock view after the refresh below.
                    connector.Amount = 0;
                    My.Entities.Product_Log.Add(prLog);
                    My.Entities.Entry(connector).State = EntityState.Modified;

                    // Rollback helpers
                    var savedQty = prLog.QTY;
                    TheMenu menu = null;
                    try
                    {
                        if (connector.Product != null)
                        {
                            // Only a menu entry that is not already deleted, has the product marka
                            // and carries the same barcode is flagged.
                            menu = My.Entities.Menus.Local.FirstOrDefault(m => !m.Deleted && m.Marka == "المنتجات" && m.Barcode == connector.Product.Barcode);
                        }
                        if (menu != null)
                        {
                            menu.Deleted = true;
                        }
                    }
                    catch (Exception) { /* خلل تحديث القائمة لا يعطل الحذف */ }

                    // Saves the log entry, the moved row and the menu flag together; the helper
                    // reports failures to the user and returns false.
                    var saved = My.Entities.TrySaveChangesWithMessageBox("حذف صنف من المخزن");
                    if (!saved)
                    {
                        // revert
                        try { My.Entities.Entry(prLog).State = EntityState.Detached; } catch { }
                        // Reload fetches the row's database values, which puts back its original
                        // store and amount; if reloading throws, only the amount is restored from
                        // the saved quantity.
                        try { My.Entities.Entry(connector).Reload(); } catch { connector.Amount = savedQty; }
                        if (menu != null)
                        {
                            try { My.Entities.Entry(menu).Reload(); } catch { menu.Deleted = false; }
                        }
                        return;
                    }

                    MessageBox.Show(Loc.T("Msg.Stores.ItemDeletedSuccessfully"));
                    MyItemsCollection.Refresh();
                    // Totals are recalculated because the removed row no longer counts toward the
                    // selected store.
                    try { UpdateCalculations(); } catch (Exception) { }
                }
            }
        }

        #region EditStoreBtn
        /// <summary>
        /// Finds the tracked store with the selected store's ID and copies the name across, then
        /// saves every pending change in the context. Nothing happens when no store is selected.
        /// </summary>
        private void EditStoreBtn(object sender, RoutedEventArgs e)
        {
            var selectedStore = StoresDG.SelectedItem as Store;
            if (selectedStore == null)
                return;
            var store = My.Entities.Stores.FirstOrDefault(i => i.ID == selectedStore.ID);

            store.Name = selectedStore.Name;


            My.Entities.SaveChanges();
            MessageBox.Show(Loc.T("Msg.Common.EditedSuccessfully"));
        }
        #endregion

        #region EditItemBtnClick
        /// <summary>
        /// Opens EditItem on the selected stock row; nothing happens if no row is selected.
        /// </summary>
        private void EditItemBtnClick(object sender, RoutedEventArgs e)
        {
            var Product = _BillSaleLog.SelectedItem as Store_Product_Connector;

            if (Product == null)
            {

                return;
            }
            WindowHelpers.ShowDialogOwned(new EditItem(Product), this);

        }
        #endregion


        private void Button_Click_2(object sender, RoutedEventArgs e)
        {

            // Groups and units are loaded before the dialog opens so their Local collections are
            // filled for it.
            My.Entities.Groups.Load();
            My.Entities.Units.Load();
            WindowHelpers.ShowDialogOwned(new QuateFen.Windows.Groups.AddGroups(), this);

        }

        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            WindowHelpers.ShowDialogOwned(new A_Store(), this);
        }

        private void Button_Click_7(object sender, RoutedEventArgs e)
        {
            My.Entities.Groups.Load();
            My.Entities.Units.Load();
            WindowHelpers.ShowDialogOwned(new QuateFen.Windows.Units.AddUnits(), this);
        }



        #region ImgBrush
        string filename;
        BitmapImage image;
        #region Add


        /// <summary>
        /// Keeps the chosen picture and its file name in the fields below; SaveImage depends on
        /// both having been set here first.
        /// </summary>
        private void AddImageBtnClick(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog();
            dlg.DefaultExt = ".png"; // Default file extension
            dlg.Filter = "JPEG Files (*.jpeg)|*.jpeg|PNG Files (*.png)|*.png|JPG Files (*.jpg)|*.jpg|GIF Files (*.gif)|*.gif"; // Filter files by extension

            // Show open file dialog box
            Nullable<bool> result = dlg.ShowDialog();

            // Process open file dialog box results
            if (result == true)
            {


                this.image = new BitmapImage(new Uri(dlg.FileName));
                this.filename = dlg.SafeFileName;

            }
        }


        #endregion

        #region Save

        /// <summary>
        /// Writes the picture into a ProductsImages folder under the current working directory,
        /// creating the folder if it does not exist, and replaces any file with the same name. The
        /// picture is always PNG-encoded but keeps the file name the user picked, extension
        /// included. The image field is cleared afterwards, so each picture is written only once.
        /// </summary>
        private void SaveImage()
        {
            var CurrentDirectry = System.Environment.CurrentDirectory;
            var ImageDic = System.IO.Path.Combine(CurrentDirectry, "ProductsImages");
            System.IO.Directory.CreateDirectory(ImageDic);

            using (var fileStream = new FileStream(ImageDic + "/" + this.filename, FileMode.Create))
            {
                BitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(image));
                encoder.Save(fileStream);
                this.image = null;
            }


        }


        #endregion
        #endregion

        private void com_Sup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void TabsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void btn_Close(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// When the add-products dialog returns false, the window is shown again and every view and
        /// grid is bound again exactly as in the constructor, so rows added in the dialog appear
        /// and the totals are recalculated.
        /// </summary>
        private void btn_Addg(object sender, RoutedEventArgs e)
        {
            if (WindowHelpers.ShowDialogOwned(new AddItems_Pro_V2(), this) == false)
            {
       
                this.Show();
                




                MyStoresCollection = System.Windows.Data.CollectionViewSource.GetDefaultView(My.Entities.Stores.Local.Where(x => x.Name != "مخزن المحذوفات"));

                MyItemsCollection = System.Windows.Data.CollectionViewSource.GetDefaultView(My.Entities.Stores_Products.Local);
                MyItemsCollection.Filter = Items_Filter;

                StoresDG.ItemsSource = MyStoresCollection;
                StoresDG.SelectedIndex = 0;

                _BillSaleLog.ItemsSource = MyItemsCollection;

                com_Store.ItemsSource = MyStoresCollection;
                com_Store.DisplayMemberPath = "Name";

                com_Store.SelectedIndex = 6;

                UpdateCalculations();
            }


        }
    }

}
