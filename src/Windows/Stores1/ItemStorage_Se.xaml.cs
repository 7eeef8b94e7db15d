/*
 * Shows the stores and the stock rows of the selected store, all drawn from the shared
 * `My.Entities` context. The constructor loads the entity sets and wraps their `Local` collections
 * in collection views. `Items_Filter` ties the item grid to the store grid's selection, and each
 * selection change re-filters the items and recomputes the totals in `UpdateCalculations`. The
 * edit buttons switch a grid between read-only and editable, and save after confirmation on the
 * second click. Deleting an item moves its row to a dedicated store with a zero amount and logs
 * it, and closing the window reverts unsaved modifications in the shared context.
 */
using QuateFen.Helper;
using QuateFen.Helper.Models;
using QuateFen.Model;
using QuateFen.Windows.Units;
using Microsoft.Reporting.WinForms;
using Syncfusion.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using MessageBox = System.Windows.MessageBox;

namespace QuateFen.Windows.Stores1
{
    public partial class ItemStorage_Se : Window
    {
        /// <summary>
        /// Name of the store that receives deleted item rows. It is filtered out of the store views
        /// and is looked up or created by `Button_Click_1`.
        /// </summary>
        private const string DeletedItemsStoreName = "مخزن المحذوفات";

        private bool UpdatePermission;
        /// <summary>
        /// Set to the double-clicked row just before the window closes, so code holding this window
        /// can read the chosen stock row afterwards; it stays null if the window closes any other
        /// way.
        /// </summary>
        public Store_Product_Connector store_Product;
        private string _ItemsFilterString;
        private string _BillSaleLogFilterString;
        /// <summary>
        /// `filename` and `image` are filled by `AddImageBtnClick` and consumed by `SaveImage`,
        /// which writes the file and clears `image`.
        /// </summary>
        private string filename;
        private BitmapImage image;

        public ItemStorage_Se()
        {
            // `InitializeComponent` must run first so the named controls exist. `Load` then fills
            // each set's `Local` collection, which the views below wrap; otherwise they would show
            // only entities already tracked.
            InitializeComponent();
            Methods.SetPermissions(this);
            My.Entities.Suppliers.Load();
            My.Entities.Stores.Load();
            My.Entities.Stores_Products.Load();
            My.Entities.Products.Load();
            My.Entities.Units.Load();
            DataContext = this;
            // Filtering the deleted-items store out here keeps it out of both the store grid and
            // `com_Store`.
            MyStoresCollection = CollectionViewSource.GetDefaultView(My.Entities.Stores.Local.Where(x => x.Name != DeletedItemsStoreName));
            MyItemsCollection = CollectionViewSource.GetDefaultView(My.Entities.Stores_Products.Local);
            // Attaching the filter before the grid gets its source means the item grid only ever
            // shows rows of the selected store.
            MyItemsCollection.Filter = Items_Filter;
            StoresDG.ItemsSource = MyStoresCollection;
            // Selecting the first store fires `_Stores_SelectionChanged` while `_BillSaleLog`
            // still has no source. Its row count is therefore 0 at that point, which is why
            // `UpdateCalculations` runs again once the source is set.
            StoresDG.SelectedIndex = 0;
            _BillSaleLog.ItemsSource = MyItemsCollection;
            UpdateCalculations();
            com_Store.ItemsSource = MyStoresCollection;
            com_Store.DisplayMemberPath = "Name";
            com_Store.SelectedIndex = 6;
            Keyboard.Focus(StoresFiltertxt);
        }

        /// <summary>
        /// `Refresh` re-runs the view's filter over every item. A null view is ignored, so a
        /// filter-string setter can run before its view has been assigned.
        /// </summary>
        private void FilterCollection(ICollectionView collection)
        {
            if (collection != null)
            {
                collection.Refresh();
            }
        }

        public ICollectionView MyItemsCollection { get; set; }

        public ICollectionView MyStoresCollection { get; set; }

        /// <summary>
        /// Each assignment re-filters `MyItemsCollection` at once, so the grid follows the text as
        /// it changes.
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
        /// A row passes only if it belongs to the store selected in `StoresDG`; with no selection
        /// every row is hidden. With a non-empty filter string it matches a substring of the
        /// barcode when `Byid` is checked, and otherwise a substring of the name. For example,
        /// filter "12" shows barcode 5123. A null product name passes whatever the filter is.
        /// </summary>
        public bool Items_Filter(object obj)
        {
            Store selectedStore = StoresDG.SelectedItem as Store;
            if (selectedStore == null)
            {
                return false;
            }
            Store_Product_Connector item = obj as Store_Product_Connector;
            if (item != null && selectedStore.ID == item.Store.ID)
            {
                if (!string.IsNullOrEmpty(ItemsFilterString))
                {
                    if (Byid.IsChecked.GetValueOrDefault())
                    {
                        return item.Product.Barcode.ToString().Contains(ItemsFilterString);
                    }
                    if (item.Product.Name != null)
                    {
                        return item.Product.Name.Contains(ItemsFilterString);
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Parses `StoresFiltertxt` as a non-negative integer and selects the store row whose "ID"
        /// column equals it. This happens only when the store grid's source is a `DataView`;
        /// otherwise nothing changes. If several rows match, the last one ends up selected.
        /// </summary>
        public void TryGridRefresh()
        {
            int id = 0;
            if (int.TryParse(StoresFiltertxt.Text, out id) && id > -1 && StoresDG.ItemsSource is DataView)
            {
                foreach (DataRowView row in (DataView)StoresDG.ItemsSource)
                {
                    if ((int)row["ID"] == id)
                    {
                        StoresDG.SelectedItem = row;
                    }
                }
            }
        }

        public ICollectionView MyBillSaleLogCollection { get; set; }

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
        /// Works like `Items_Filter` but has no store restriction. In id mode it matches against
        /// the connector's own ID rather than the product barcode.
        /// </summary>
        public bool BillSaleLog_Filter(object obj)
        {
            Store_Product_Connector item = obj as Store_Product_Connector;
            if (item != null)
            {
                if (!string.IsNullOrEmpty(BillSaleLogFilterString))
                {
                    if (Byid.IsChecked.GetValueOrDefault())
                    {
                        return item.ID.ToString().Contains(BillSaleLogFilterString);
                    }
                    if (item.Product.Name != null)
                    {
                        return item.Product.Name.Contains(BillSaleLogFilterString);
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rejects the new store when a locally tracked store already has the same Name as the
        /// fresh instance. Otherwise it saves immediately and refreshes the store view.
        /// </summary>
        private void AddNewStore_Click(object sender, RoutedEventArgs e)
        {
            Store store = new Store();
            if (My.Entities.Stores.Local.Any(x => x.Name == store.Name))
            {
                MessageBox.Show(Loc.T("Msg.AddStores.NameExists"));
                return;
            }
            My.Entities.Stores.Add(store);
            My.Entities.SaveChanges();
            MyStoresCollection.Refresh();
            MessageBox.Show(Loc.T("Msg.AddStores.StoreAdded"));
        }

        /// <summary>
        /// `SaveChanges` writes every pending change in the shared context, not just store edits.
        /// </summary>
        private void SaveStores_Click(object sender, RoutedEventArgs e)
        {
            TryGridRefresh();
            My.Entities.SaveChanges();
            MessageBox.Show(Loc.T("Msg.AddStores.StoresModified"));
        }

        /// <summary>
        /// Both radio buttons share this handler, and each one unchecks the other. The null checks
        /// cover the other field not yet being assigned.
        /// </summary>
        private void Checked(object sender, RoutedEventArgs e)
        {
            RadioButton radioButton = (RadioButton)sender;
            if (radioButton != null)
            {
                if (radioButton.Name == "Byname")
                {
                    if (Byid != null)
                    {
                        Byid.IsChecked = false;
                    }
                }
                else if (Byname != null)
                {
                    Byname.IsChecked = false;
                }
                // Changing the match mode alters nothing when the filter string is empty, so the
                // view is only refreshed when there is text to match.
                if (!string.IsNullOrEmpty(ItemsFilterString))
                {
                    FilterCollection(MyItemsCollection);
                }
            }
        }

        /// <summary>
        /// `Remove` only marks the store as deleted in the context; the deletion reaches the
        /// database on the next `SaveChanges`. `OnClosed` reverts only Modified entries, so a
        /// pending deletion is left in place.
        /// </summary>
        private void DeleteStores_Click(object sender, RoutedEventArgs e)
        {
            Store store = StoresDG.SelectedItem as Store;
            if (store == null)
            {
                MessageBox.Show(Loc.T("Msg.AddStores.SelectStore"));
                return;
            }
            My.Entities.Stores.Remove(store);
            MyStoresCollection.Refresh();
        }

        /// <summary>
        /// Totals are summed over the filtered view, so they cover only the selected store's
        /// visible rows. `Cast` is lazy, so each `Sum` re-enumerates the view. For example, rows
        /// with Amount 3 at Price 10 and Amount 2 at Price 5 give a sale total of 3×10+2×5 = 40,
        /// shown as "40.0".
        /// </summary>
        public void UpdateCalculations()
        {
            IEnumerable<Store_Product_Connector> items = MyItemsCollection.Cast<Store_Product_Connector>();
            decimal totalAmount = items.Sum(x => x.Amount);
            label2.Content = string.Format("{0} :  {1}", My.MyLanguage == "ar-EG" ? "الكمية المتوفرة" : "Sales", Convert.ToDecimal(totalAmount).ToString("F1"));
            // The item count is taken from the grid rather than the view, so it is 0 until
            // `_BillSaleLog` has its source.
            int itemsCount = _BillSaleLog.Items.Count;
            label4.Content = string.Format("{0} :  {1}", My.MyLanguage == "ar-EG" ? "عدد الاصناف" : "Sales", Convert.ToDecimal(itemsCount).ToString("F1"));
            decimal storeBalance = items.Sum(x => x.Product.FullExport * x.Amount);
            label.Content = string.Format("{0} :  {1}", My.MyLanguage == "ar-EG" ? "رصيد المخزن" : "Sales", Convert.ToDecimal(storeBalance).ToString("F1"));
            decimal totalSalePrice = items.Sum(x => x.Product.Price * x.Amount);
            label3.Content = string.Format("{0} :  {1}", My.MyLanguage == "ar-EG" ? "اجمالي سعر البيع" : "Sales", Convert.ToDecimal(totalSalePrice).ToString("F1"));
        }

        /// <summary>
        /// A new store selection changes which rows pass `Items_Filter`, so the view is refreshed
        /// before the totals are recomputed.
        /// </summary>
        private void _Stores_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FilterCollection(MyItemsCollection);
            UpdateCalculations();
        }

        /// <summary>
        /// Prints a stock report for the selected store, but only once a profile exists.
        /// Enumerating the grid's collection view yields only the rows that pass the filter, one
        /// `BillItem` per row. The 8 cm and A4 reports are independent, so both, one or neither may
        /// print.
        /// </summary>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            QuateFen.Model.Helper.Profile profile = ProfileManagment.Load_My();
            if (profile == null)
            {
                System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Settings.SetupProfileFirst"), Loc.T("Msg.Common.Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                return;
            }
            Store store = StoresDG.SelectedItem as Store;
            if (store == null)
            {
                return;
            }
            List<BillItem> billItems = new List<BillItem>();
            ReportParameter[] parameters;
            foreach (object row in _BillSaleLog.ItemsSource)
            {
                Store_Product_Connector item = row as Store_Product_Connector;
                billItems.Add(new BillItem { Amount = item.Amount, Price = item.Product.Price, Name = item.Product.Name, ID = item.Product.ID });
            }
            parameters = new ReportParameter[]
            {
                new ReportParameter("StoreName", store.Name),
                new ReportParameter("StoreID", store.ID.ToString()),
                new ReportParameter("Title", Loc.P("Print.Title.StockReport")),
                new ReportParameter("Address", profile.Address),
                new ReportParameter("ImagePath", "file:///" + profile.ImagePath),
                new ReportParameter("BarCode", "file:///"),
                new ReportParameter("Date", DateTime.Now.ToString())
            };
            if (printbill.IsChecked.Value)
            {
                new QuateFen.Reports.RDCLDirectPrint("StoreReport-8cm.rdlc", "Sales", billItems, parameters).Print();
            }
            if (printbillA4.IsChecked.Value)
            {
                new QuateFen.Reports.RDCLDirectPrint("StoreReportA4.rdlc", "Sales", billItems, parameters).Print();
            }
        }

        /// <summary>
        /// Two-click toggle: the first click makes the grid editable. The second asks for
        /// confirmation, marks every store row as Modified so each one is written, saves and
        /// reloads. The grid returns to read-only whether or not the user confirmed, and declined
        /// edits stay in the context until `OnClosed` reverts them.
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
            if (System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Common.ConfirmSaveIrreversible"), Loc.T("Msg.Common.Warning"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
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

        private void SaveProducts(object sender, RoutedEventArgs e)
        {
            if (System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Common.ConfirmSaveIrreversible"), Loc.T("Msg.Common.Warning"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
            {
                My.Entities.SaveChanges();
                My.Entities.Stores_Products.Load();
            }
        }

        /// <summary>
        /// Same toggle as `Stores_BeginEdit`, but it relies on the context's own change tracking
        /// instead of forcing every row to Modified.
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
            if (System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Common.ConfirmSaveIrreversible"), Loc.T("Msg.Common.Warning"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
            {
                My.Entities.SaveChanges();
                My.Entities.Stores_Products.Load();
            }
            _BillSaleLog.IsReadOnly = true;
        }

        /// <summary>
        /// Builds one transfer per selected row, carrying its full amount, store and product, and
        /// passes them with the selected store to `TransferInventory`. Product rows are reloaded
        /// after the dialog closes, so the transfer results show here.
        /// </summary>
        private void Items_Trasfare(object sender, RoutedEventArgs e)
        {
            Store store = StoresDG.SelectedItem as Store;
            List<TransfareBettwenStores> transfers = FunctionalExtensions.ToList<Store_Product_Connector>(_BillSaleLog.SelectedItems)
                .Select(q => new TransfareBettwenStores { Amount = q.Amount, Store = q.Store, Product = q.Product })
                .ToList();
            if (transfers.Count == 0)
            {
                MessageBox.Show(Loc.T("Msg.Stores.SelectItemsFirst"));
                return;
            }
            WindowHelpers.ShowDialogOwned(new TransferInventory(transfers, store), this);
            My.Entities.Stores_Products.Load();
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Marks the input as handled, which blocks it, whenever the typed text contains any
            // non-digit. For example, "5" is accepted while "-" or "5a" is rejected.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// `My.Entities` outlives this window, so Modified entries are reset to their original
        /// values and marked Unchanged. Without this, abandoned grid edits could be saved later by
        /// another window. Added and Deleted entries are left untouched. `ToList` avoids changing
        /// entry states while the tracker is being enumerated.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            foreach (DbEntityEntry entry in My.Entities.ChangeTracker.Entries().Where(x => x.State != EntityState.Unchanged).ToList())
            {
                if (entry.State == EntityState.Modified)
                {
                    entry.CurrentValues.SetValues(entry.OriginalValues);
                    entry.State = EntityState.Unchanged;
                }
            }
            base.OnClosed(e);
        }

        /// <summary>
        /// Each row button's `DataContext` is that row's connector, so the product opened here is
        /// the one on the clicked row, whatever row is selected.
        /// </summary>
        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                Store_Product_Connector item = button.DataContext as Store_Product_Connector;
                if (item != null)
                {
                    QuateFen.Windows.Items.TRItems window = new QuateFen.Windows.Items.TRItems(item.Product, false);
                    window.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Adds one `CahsierCustomerData` per row in the current view, filling Name and Phone with
        /// the product name and ID with the product ID, then saves once for all rows.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            foreach (object row in _BillSaleLog.ItemsSource)
            {
                Store_Product_Connector item = row as Store_Product_Connector;
                My.Entities.CahsierCustomerData.Add(new CahsierCustomerData { Phone = item.Product.Name, Name = item.Product.Name, ID = item.Product.ID });
            }
            My.Entities.SaveChanges();
            System.Windows.Forms.MessageBox.Show("Done");
        }

        private void _BillSaleLog_Scroll(object sender, ScrollEventArgs e)
        {
        }

        /// <summary>
        /// Soft delete: finds or creates the deleted-items store, logs the row, moves it there with
        /// a zero amount and saves. After the refresh the row disappears, because its store no
        /// longer matches the selection.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                Store_Product_Connector item = button.DataContext as Store_Product_Connector;
                if (item != null)
                {
                    Store deletedStore = My.Entities.Stores.FirstOrDefault(x => x.Name == DeletedItemsStoreName);
                    if (deletedStore == null)
                    {
                        deletedStore = new Store { ID = 7, Name = DeletedItemsStoreName };
                        My.Entities.Stores.Add(deletedStore);
                        My.Entities.SaveChanges();
                    }
                    // The log is built before the amount is zeroed, so `QTY` records the quantity
                    // the row held when it was deleted.
                    Product_Log log = new Product_Log
                    {
                        Barcode = item.Product.Barcode,
                        DateAdd = DateTime.Now,
                        Marka = item.Product.Marka,
                        Price = item.Product.Price,
                        PriceCash = item.Product.PriceCash,
                        QTY = item.Amount,
                        SanedType = "تم حذف الصنف",
                        ProID = item.Product.ID,
                        Product = item.Product,
                        Store = deletedStore
                    };
                    item.Store = deletedStore;
                    item.Amount = decimal.Zero;
                    My.Entities.Product_Log.Add(log);
                    My.Entities.Entry(item).State = EntityState.Modified;
                    My.Entities.SaveChanges();
                    MessageBox.Show(Loc.T("Msg.Stores.ItemDeletedSuccessfully"));
                    MyItemsCollection.Refresh();
                    UpdateCalculations();
                }
            }
        }

        /// <summary>
        /// Copies the grid-edited name onto the entity with the same ID and saves at once.
        /// `FirstOrDefault` returning null would throw here.
        /// </summary>
        private void EditStoreBtn(object sender, RoutedEventArgs e)
        {
            Store store = StoresDG.SelectedItem as Store;
            if (store == null)
            {
                return;
            }
            My.Entities.Stores.FirstOrDefault(i => i.ID == store.ID).Name = store.Name;
            My.Entities.SaveChanges();
            MessageBox.Show(Loc.T("Msg.Common.EditedSuccessfully"));
        }

        /// <summary>
        /// The edit button edits the grid's selected row, not necessarily the row the button sits
        /// on.
        /// </summary>
        private void EditItemBtnClick(object sender, RoutedEventArgs e)
        {
            Store_Product_Connector item = _BillSaleLog.SelectedItem as Store_Product_Connector;
            if (item == null)
            {
                return;
            }
            WindowHelpers.ShowDialogOwned(new EditItem(item), this);
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            // Groups and units are loaded first so their `Local` collections are populated for the
            // dialog.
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
            WindowHelpers.ShowDialogOwned(new AddUnits(), this);
        }

        /// <summary>
        /// Only keeps the chosen image in memory and records its file name; nothing is written to
        /// disk until `SaveImage`.
        /// </summary>
        private void AddImageBtnClick(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.DefaultExt = ".png";
            dialog.Filter = "JPEG Files (*.jpeg)|*.jpeg|PNG Files (*.png)|*.png|JPG Files (*.jpg)|*.jpg|GIF Files (*.gif)|*.gif";
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                image = new BitmapImage(new Uri(dialog.FileName));
                filename = dialog.SafeFileName;
            }
        }

        /// <summary>
        /// Re-encodes the image as PNG into a "ProductsImages" folder under the current directory,
        /// keeping the original file name and overwriting any file with that name. Clearing `image`
        /// afterwards prevents it from being saved twice.
        /// </summary>
        private void SaveImage()
        {
            string folder = Path.Combine(Environment.CurrentDirectory, "ProductsImages");
            Directory.CreateDirectory(folder);
            using (FileStream stream = new FileStream(folder + "/" + filename, FileMode.Create))
            {
                PngBitmapEncoder encoder = new PngBitmapEncoder();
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

        private void btn_Close(object sender, RoutedEventArgs e)
        {
            // `Close` triggers `OnClosed`, which reverts unsaved modifications.
            Close();
        }

        private void AddNewProduct_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Btn_SaveGroups(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// When the add dialog returns false, the views are rebuilt just as in the constructor. The
        /// new view objects replace the old ones, so the filter has to be attached again. A true or
        /// null result leaves everything as it was.
        /// </summary>
        private void btn_Addg(object sender, RoutedEventArgs e)
        {
            bool? result = WindowHelpers.ShowDialogOwned(new AddItems_Pro_V2(), this);
            if (result == false)
            {
                Show();
                MyStoresCollection = CollectionViewSource.GetDefaultView(My.Entities.Stores.Local.Where(x => x.Name != DeletedItemsStoreName));
                MyItemsCollection = CollectionViewSource.GetDefaultView(My.Entities.Stores_Products.Local);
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

        /// <summary>
        /// `SelectedItem` is null when the double-click lands outside a row; otherwise the row
        /// becomes `store_Product` and the window closes.
        /// </summary>
        private void _BillSaleLog_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Store_Product_Connector item = _BillSaleLog.SelectedItem as Store_Product_Connector;
            if (item == null)
            {
                return;
            }
            store_Product = item;
            Close();
        }
    }
}
