/*
 * Runs the sales screen: it loads the profile, configuration, groups, menus, customers, held
 * orders and tables into the shared entity context, then binds the group strip, the picture menu,
 * the searchable product list and the table layout to the context's Local lists. PrepareForReuse
 * does this setup both on construction and when the window is reused. NewBill then installs a
 * fresh or existing Bill as CurrentBill, which is also the window's DataContext. DoMoveToCart adds
 * picked menus to that bill and, while a held order is being edited (ReturnedBill set), logs each
 * pick in BillChanges. Public Trigger and Open methods let other windows drive the same click
 * handlers.
 */
namespace QuateFen.Windows.Sales
{
    using MaterialDesignThemes.Wpf;
    using QuateFen.Helper;
    using QuateFen.Helper.Models;
    using QuateFen.HelperModels;
    using QuateFen.Model;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Data.Entity;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;

    /// <summary>
    /// Interaction logic for SalesCNewDesV3.xaml
    /// </summary>
    public partial class SalesCNewDesV3 : Elysium.Controls.Window
    {
        /// <summary>
        /// True only after NewBill received an existing bill; a fresh bill sets it back to false.
        /// </summary>
        private bool Edit;
        private Printer PrintData = new Printer();
        private List<TheMenu> Products_Data;
        private Bill xbill;
        /// <summary>
        /// Reset to false by every NewBill call.
        /// </summary>
        private bool isCurrentBillReturned = false;
        private int? MaxIndex;
        private List<QuateFen.HelperModels.SimpleProductChanges> UpdatedItems = new List<QuateFen.HelperModels.SimpleProductChanges>();
        private List<BillItem> printedItems = new List<BillItem>();
        /// <summary>
        /// Holds the items of the held order picked in TriggerWaitingBillsMode, kept next to the
        /// cart for comparison.
        /// </summary>
        private List<WaitingBillItem> returneditems = new List<WaitingBillItem>();
        /// <summary>
        /// While non-null, DoMoveToCart records each pick as a BillChanges entry.
        /// </summary>
        private WaitingBill ReturnedBill;
        private BillChanges ChangedBill;
        private Customer Customer;
        private int TableNumber;
        private OrderTypes Type;
        private int BillId;
        private DispatcherTimer countdownTimer;
        private TimeSpan remainingTime;
        private PlayStationSession currentSession;
        private string tableID;
        private string ID_WaitingB;
        private TablesOverlayT6 _t6WindowInstance;
        public SalesCNewDesV3 _sales;
        private bool _partGroupsLoaded;
        private QuateFen.Model.Helper.Profile data;
        private bool _customerSaveFailed;
        internal const string RemoveWaterChangeDescription = "شيل مياه - لم تُستهلك";
        private EventHandler _countdownSessionsHandler;
        private bool _isDark;
        /// <summary>
        /// Starts as an empty wallet with a zero balance.
        /// </summary>
        private CustomerWallet OldCustomerWallet = new CustomerWallet { WalletRP = "", Wallet = 0 };
        public int Store_ID = 1;
        private List<BillItem> PrintList = new List<BillItem>();

        public SalesCNewDesV3(Bill _xbill = null)
        {
            var sw = Stopwatch.StartNew();
            InitializeComponent();
            // The constructor and later reuse share one setup path, so any setup step belongs in
            // PrepareForReuse and not here.
            PrepareForReuse(_xbill);
            sw.Stop();
        }

        public void PrepareForReuse(Bill _xbill = null)
        {
            // All of the setup, including the early return on a missing profile, runs inside one
            // EfPerf.NoAutoDetect scope that is disposed when the method leaves.
            using (new EfPerf.NoAutoDetect())
            {
            // A stored per-window override wins over the global setting, where My.Theme == 1 means
            // dark. The window theme is re-applied only when an override exists.
            bool? curOverride = ThemeOverrideStore.Get(typeof(SalesCNewDesV3).FullName);
            _isDark = curOverride ?? (My.Theme == 1);
            if (curOverride.HasValue) App.ApplyThemeToWindow(this, _isDark);
            if (ThemeToggleIcon != null)
                ThemeToggleIcon.Kind = _isDark
                    ? MaterialDesignThemes.Wpf.PackIconKind.WeatherNight
                    : MaterialDesignThemes.Wpf.PackIconKind.WeatherSunny;

            data = ProfileManagment.Load_My();
            // Without a profile, two messages are shown and setup stops, so the lists, the bill
            // and IsEnabled are left untouched.
            if (data == null)
            {
                MessageBox.Show(Loc.T("Msg.Common.LoadDataFailed"));
                MessageBox.Show(Loc.T("Msg.Settings.ConfigureSettingsOrProfile"));
                return;
            }

            // The group strip, the picture menu, the customer look-ups and the held orders read the
            // context's Local lists, so they are loaded here for the first open (and refreshed on
            // reuse).
            My.Entities.Groups.Load();
            My.Entities.Menus.Load();
            My.Entities.Customers.Load();
            My.Entities.WaitingBills.Load();

            Config con = My.Entities.Configs.FirstOrDefault();
            DeliveryPrice.Text = con.ServiceDelivery.ToString();
            // With Active_Delivery equal to 1, both delivery buttons are hidden and the takeaway
            // button moves into grid column 2.
            if (con.Active_Delivery == 1)
            {
                btn_Tr_Delivery.Visibility = Visibility.Hidden;
                btn_Delivery.Visibility = Visibility.Hidden;
                Grid.SetColumn(btn_Takaway, 2);
            }
            // VAT is held as a fraction. For example, 0.14 gives "14 %" and 0.125 gives "12.5 %",
            // because "0.##" keeps at most two decimals.
            VatAmount.Text = (con.VAT * 100).ToString("0.##") + " %";

            int resW = Convert.ToInt32(SystemParameters.PrimaryScreenWidth);

            // Configure the UI
            if (resW == 800)
            {
                MarkaViewers.Width = 800;
                ShowTables.Width = 800;
            }
            if (resW == 1024)
            {
                MarkaViewers.Width = 1024;
                ShowTables.Width = 1024;
            }
            if (resW == 1280)
            {
                MarkaViewers.Width = 1280;
                ShowTables.Width = 1280;
            }
            if (resW == 1600)
            {
                MarkaViewers.Width = 1600;
                ShowTables.Width = 1600;
            }

            MyStoresCollection = CollectionViewSource.GetDefaultView(My.Entities.Stores.Local);
            StoresComboBox.ItemsSource = MyStoresCollection;
            // The first store is selected by default.
            StoresComboBox.SelectedIndex = 0;

            // NewBill sets the window DataContext to the bill. Filtertxt is then pointed back at
            // the window so its binding reaches ProductsFilterString.
            NewBill(_xbill);
            Filtertxt.DataContext = this;
            SaveBillBtn.DataContext = My.Account;
            IsEnabled = true;

            string[] colors = new[]
            {
                "#FF4CAF50", "#FF2196F3", "#FFFF9800", "#FF009688", "#FF607D8B",
                "#FF3F51B5", "#FF00BCD4", "#FFF44336", "#FF8BC34A", "#FFCDDC39"
            };

            // Menus and groups whose Marka or Type_Group is empty or equals the literal
            // "المنتجات", and those flagged deleted, are left out of the picture menu.
            var MyMenus = My.Entities.Menus.Local.Where(x => x.Marka != "المنتجات" && x.Marka != "" && x.Deleted != true).ToList();
            var MyGroups = My.Entities.Groups.Local.Where(x => x.Type_Group != "المنتجات" && x.Type_Group != "" && x.Deleted != true).ToList();
            // Colours cycle through the ten entries. For example, the group at index 12 gets
            // colors[2].
            for (int i = 0; i < MyGroups.Count; i++) MyGroups[i].Color = colors[i % colors.Length];

            // A synthetic "all items" group is placed first in the strip. It is never added to the
            // context.
            var AllGroup = new Group { Type_Group = Loc.T("Ui.SalesCNewDesV3.AllItemsGroup"), Color = colors[0] };
            var dataSource = new List<Group> { AllGroup };
            dataSource.AddRange(MyGroups);
            MarkaViewers.ItemsSource = dataSource;
            // With at least one group, the picture menu starts on the first real group. Otherwise
            // it shows every filtered menu.
            Products_img.ItemsSource = MyGroups.Count > 0 ? MenusOfGroup(MyGroups[0].Type_Group) : MyMenus;

            LoadTable();
            // The searchable list holds all non-deleted menus, including those excluded from the
            // picture menu, and Products_Filter decides what it shows.
            MyProductsCollection = new ListCollectionView(My.Entities.Menus.Local.Where(x => x.Deleted != true).ToList())
            {
                Filter = Products_Filter
            };
            Products.ItemsSource = MyProductsCollection;
            xbill = _xbill;

            // تحميل لمرة واحدة عند فتح الصفحة
            EFLoadOnce.LoadOnce(My.Entities.Stores_Products);
            EFLoadOnce.LoadOnce(My.Entities.RelatedItems);
            UpdateSessionStatus();

            // On reuse, the previous timer is stopped and its handler detached, so two timers
            // never tick into CountdownTimer_Tick.
            if (countdownTimer != null)
            {
                try { countdownTimer.Stop(); countdownTimer.Tick -= CountdownTimer_Tick; } catch (Exception) { }
            }

            // The timer is created with a one-second interval but is not started here.
            countdownTimer = new DispatcherTimer();
            countdownTimer.Tick += CountdownTimer_Tick;
            countdownTimer.Interval = TimeSpan.FromSeconds(1);

            LoadActiveSessions();
            }
        }

        private void LoadTable()
        {
            // The context's Local list is used when it already holds tables. Otherwise the table
            // set is queried, and with default tracking that query also fills Local.
            var LocalTableD = My.Entities.Tabless.Local.Count > 0
                ? My.Entities.Tabless.Local.ToList()
                : My.Entities.Tabless.ToList();

            // Show selected layout
            ShowTables.Visibility = Visibility.Collapsed;
            ShowTablesT2.Visibility = Visibility.Collapsed;
            ShowTablesT3Wrap.Visibility = Visibility.Collapsed;
            ShowTablesT4.Visibility = Visibility.Collapsed;
            ShowTablesT5.Visibility = Visibility.Collapsed;
            ShowTablesT7.Visibility = Visibility.Collapsed;

            switch (TablesLayoutSelector.Current)
            {
                case TablesLayout.T2:
                    ShowTablesT2.Visibility = Visibility.Visible;
                    ShowTablesT2.ItemsSource = LocalTableD;
                    break;
                case TablesLayout.T3:
                    ShowTablesT3Wrap.Visibility = Visibility.Visible;
                    ShowTablesT3.ItemsSource = LocalTableD;
                    break;
                case TablesLayout.T4:
                    ShowTablesT4.Visibility = Visibility.Visible;
                    ShowTablesT4.ItemsSource = LocalTableD;
                    break;
                case TablesLayout.T5:
                    ShowTablesT5.Visibility = Visibility.Visible;
                    ShowTablesT5.ItemsSource = LocalTableD;
                    break;
                case TablesLayout.T6:
                    ShowTables.Visibility = Visibility.Visible;
                    ShowTables.ItemsSource = LocalTableD;
                    break;
                case TablesLayout.T7:
                    ShowTablesT7.Visibility = Visibility.Visible;
                    ShowTablesT7.ItemsSource = LocalTableD;
                    break;
                // Any unknown layout falls back to the same list as T6.
                default:
                    ShowTables.Visibility = Visibility.Visible;
                    ShowTables.ItemsSource = LocalTableD;
                    break;
            }
        }

        /// <summary>
        /// يعيد قائمة الطاولات للاستخدام من نافذة الطاولات المفصولة
        /// </summary>
        public List<Tables> GetTablesSource()
        {
            // Returns an empty list rather than failing when no context exists.
            if (My.Entities == null) return new List<Tables>();
            using (new EfPerf.NoAutoDetect())
            {
                return My.Entities.Tabless.Local.Count > 0
                    ? My.Entities.Tabless.Local.ToList()
                    : My.Entities.Tabless.ToList();
            }
        }

        /// <summary>
        /// يفتح الطاولة بناءً على رقمها (يُستخدم من النافذة المفصولة)
        /// </summary>
        public void OpenTableById(int tableId)
        {
            try
            {
                // A Button whose Content is the table number stands in as the sender, and the
                // event args are null. Any exception from the handler is ignored.
                var fake = new Button { Content = tableId.ToString() };
                OpenTableEventClick(fake, null);
            }
            catch (Exception) { }
        }

        public void TriggerDeliveryMode()
        {
            // Each Trigger method calls the matching click handler with this window as sender and
            // null args, ignoring any exception.
            try { DeliveryBtnClick(this, null); } catch (Exception) { }
        }

        public void TriggerTakeAwayMode()
        {
            try { TakeawayMode_Click(this, null); } catch (Exception) { }
        }

        public void TriggerTrackDeliveryMode()
        {
            try { TrackDeliveryBtnClick(this, null); } catch (Exception) { }
        }

        public void TriggerWaitingBillsMode()
        {
            try
            {
                // The dialog is opened with table "0" and the convert button hidden, listing every
                // held order in the context's Local list.
                var win = new WaitingBillsWindow { Owner = this };
                win.Txt_ID_Table.Text = "0";
                win.dg_btnConvert.Visibility = Visibility.Hidden;
                win.WaitingBillsDG.ItemsSource = CollectionViewSource.GetDefaultView(My.Entities.WaitingBills.Local);

                // Nothing changes unless the dialog returns true with a selected order.
                if (win.ShowDialog() == true && win.ReturnedBill != null)
                {
                    NewBillFromWaiting(win.ReturnedBill);
                    ReturnedBill = win.ReturnedBill;
                    LBL_ReturnedCusstName.Text = win.ReturnedBill.NameCust;
                    // The original waiting-bill items are copied here after the cart is held.
                    returneditems = win.ReturnedBill.BillItems.ToList();
                    // An order tied to a table reopens that table. Otherwise the delivery form is
                    // shown with the order's customer and delivery man, and the type becomes
                    // Delivery.
                    if (win.ReturnedBill.TableID > 0)
                    {
                        OpenTableById(win.ReturnedBill.TableID);
                    }
                    else
                    {
                        Txt_ID_Table.Text = "0";
                        grid_Form.Visibility = Visibility.Visible;
                        DliveryBox.Visibility = Visibility.Visible;
                        St_AllTables.Visibility = Visibility.Collapsed;
                        St_TakaAway.Visibility = Visibility.Collapsed;
                        DebtorNames.Text = win.ReturnedBill.NameCust;
                        DeliveryMan.Text = win.ReturnedBill.DeliveryMan;
                        Type = OrderTypes.Delivery;
                    }

                    // The shown total is the sum of the current bill's item totals, or 0 for an
                    // empty cart. For example, items of 12.5 and 7 display "19.50".
                    decimal total = 0;
                    if (CurrentBill != null && CurrentBill.BillItems != null && CurrentBill.BillItems.Any())
                    {
                        total = CurrentBill.BillItems.Sum(q => q.Total);
                    }
                    Txt_Total.Text = total.ToString("F2");
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// يفتح نافذة التحكم الاحترافية (الفصل السداعي) فوراً
        /// </summary>
        public void OpenOlympusPro()
        {
            // Only one overlay is kept. A still-loaded one is brought to the front, and its Closed
            // handler clears the field so the next call builds a new one.
            if (_t6WindowInstance != null && _t6WindowInstance.IsLoaded)
            {
                _t6WindowInstance.Activate();
                return;
            }

            _t6WindowInstance = new TablesOverlayT6(this);
            _t6WindowInstance.Owner = this;
            _t6WindowInstance.Closed += (s, e) => { _t6WindowInstance = null; };
            _t6WindowInstance.Show();
        }

        private void OpenOlympusBtn_Click(object sender, RoutedEventArgs e)
        {
            OpenOlympusPro();
        }

        public ICollectionView MyStoresCollection { get; set; }

        #region Sales

        public bool WasCurrentBillComplete { get; set; }

        public void NewBill(Bill oldBill = null)
        {
            isCurrentBillReturned = false;
            // The first call numbers the bill as the stored bill count plus one, and later calls
            // add one. For example, with 40 bills stored, the ids run 41, 42, and so on.
            BillId = BillId == 0 ? My.Entities.Bills.Count() + 1 : BillId + 1;

            if (oldBill != null)
            {
                // The handler is detached from the previous bill's items before the swap, so
                // removals on that bill stop reaching Sales_CollectionChanged.
                if (CurrentBill != null)
                {
                    (CurrentBill.BillItems as NotifyCollectionBase<BillItem>).CollectionChanged -= Sales_CollectionChanged;
                }
                WasCurrentBillComplete = oldBill.IsCompleteBill;
                CurrentBill = oldBill;
                // An existing bill is moved onto the current shift, and its customer's name fills
                // the debtor box.
                CurrentBill.Shift = My.CurrentShift;
                (CurrentBill.BillItems as NotifyCollectionBase<BillItem>).CollectionChanged += Sales_CollectionChanged;
                Edit = true;
                DebtorNames.Text = oldBill.Customer.Name;
            }
            else
            {
                // RelativeIndex counts bills within the shift. For example, a shift with 5 sold
                // bills gives 6.
                CurrentBill = new Bill() { Shift = My.CurrentShift, RelativeIndex = My.CurrentShift.SoldBills.Count + 1 };
                WasCurrentBillComplete = false;
                Edit = false;
            }
            // Any earlier change log is discarded, for existing bills too.
            CurrentBill.BillChanges = new List<BillChanges>();
            DataContext = CurrentBill;
            // Cart column 9 is shown and columns 10 and 11 are hidden on every new or loaded bill.
            CartProducts.Columns[9].Visibility = Visibility.Visible;
            CartProducts.Columns[10].Visibility = Visibility.Collapsed;
            CartProducts.Columns[11].Visibility = Visibility.Collapsed;
        }

        private void Sales_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only a Remove on the current bill is handled. Each removed item's amount is added
            // back to its SelectedConnector, and the item's own amount is then zeroed.
            var CurBill = sender as Bill;
            if (CurBill != null && CurBill == CurrentBill && e.OldItems != null && e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (BillItem item in e.OldItems)
                {
                    item.SelectedConnector.Amount += item.Amount;
                    item.Amount = 0;
                }
            }
        }

        #endregion Sales

        #region Sales Filtering

        private void FilterCollection(ICollectionView collection)
        {
            // A null view is ignored, so the filter string may be set before the product view
            // exists.
            if (collection != null) collection.Refresh();
        }

        public ICollectionView MyProductsCollection { get; set; }

        private string _productsFilterString;

        public string ProductsFilterString
        {
            get { return _productsFilterString; }
            set
            {
                // Every assignment refreshes the product view, which re-runs Products_Filter on
                // each item.
                _productsFilterString = value;
                FilterCollection(MyProductsCollection);
            }
        }

        /// <summary>
        /// Non-menu objects are rejected, and an empty filter passes every menu. By id, the test is
        /// a case-insensitive match on "Name ID", so "cola" matches "Cola 12". By name, it matches
        /// on "Name Marka", and menus with a blank name always pass.
        /// </summary>
        public bool Products_Filter(object obj)
        {
            TheMenu customer = obj as TheMenu;
            if (customer != null)
            {
                if (!string.IsNullOrEmpty(ProductsFilterString))
                    if (Byid.IsChecked == true)
                    {
                        if (!(customer.Name + " " + customer.ID).ToLower().Contains(ProductsFilterString.ToLower()))
                            return false;
                    }
                    else if (Byname.IsChecked == true)
                        if (!string.IsNullOrWhiteSpace(customer.Name) && !(customer.Name + " " + customer.Marka).ToLower().Contains(ProductsFilterString.ToLower()))
                            return false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The two radio buttons are kept mutually exclusive by hand. The null checks cover a
        /// Checked event that fires while the other button is not yet created.
        /// </summary>
        private void SearchMode_Checked(object sender, RoutedEventArgs e)
        {
            var s = (RadioButton)sender;
            if (s != null)
            {
                if (s.Name == "Byname")
                {
                    if (Byid != null)
                        Byid.IsChecked = false;
                }
                else
                {
                    if (Byname != null)
                        Byname.IsChecked = false;
                }
                // The view is refreshed only when a filter is active, since an empty filter shows
                // everything anyway.
                if (!string.IsNullOrEmpty(ProductsFilterString))
                    FilterCollection(MyProductsCollection);
            }
        }

        #endregion Sales Filtering

        #region CurrentBill

        /// <summary>
        /// Stored as a dependency property through CurrentBillProperty, so bindings see each new
        /// bill.
        /// </summary>
        public Bill CurrentBill
        {
            get { return (Bill)GetValue(CurrentBillProperty); }
            set { SetValue(CurrentBillProperty, value); }
        }

        #endregion CurrentBill
        private void DoMoveToCart(TheMenu menu, decimal amount = 1)
        {
            // Focus goes back to the search box first, so typing can continue after a pick.
            Filtertxt.Focus();
            var pg = GetPartGroup(menu);
            // A cancelled part-group choice adds nothing.
            if (pg != null && pg.Cancelled) return;
            if (CurrentBill == null || CurrentBill.BillItems == null) return;
            string gname = pg == null ? menu.Marka : pg.GroupName;
            // A cart line is matched by menu id and group name together, so the same menu under
            // two part groups becomes two lines.
            var M = CurrentBill.BillItems.FirstOrDefault(x => x.TheMenu.ID == menu.ID && x.Marka == gname);
            if (M != null)
            {
                // A repeat pick adds 1, even when a new line would have started at the part
                // group's count.
                M.Amount = M.Amount + 1;
            }
            else
            {

                M = new BillItem
                {
                    Amount = pg == null ? 1 : pg.Count,
                    OwnerBill = CurrentBill,
                    TheMenu = menu,
                    Marka = gname,
                    Name = menu.Name,
                    Group = menu.Name,
                    TimeA = DateTime.Now,
                    SelectedConnectorGroup = menu.SelectedConnectorGroup,
                    Price = menu.Price,
                    SubGroup = menu.Marka,
                    Printer = pg == null ? "" : pg.PrinterName,
                    Section = pg == null ? "" : pg.Section,
                };

                CurrentBill.BillItems.Add(M);
            }
            // When editing a waiting bill, each pick is logged as a BillChanges entry;
            // picking the same item again increases its amount.
            if (ReturnedBill != null)
            {
                // The change log is matched by menu id only, so picks under different part groups
                // share one entry.
                var changed = CurrentBill.BillChanges.FirstOrDefault(x => x.TheMenu != null && x.TheMenu.ID == menu.ID);
                if (changed != null)
                {
                    changed.Amount = changed.Amount + 1;
                }
                else
                {
                    CurrentBill.BillChanges.Add(new BillChanges
                    {
                        TheMenu = menu,
                        Name = M.Name,
                        Amount = 1,
                        Price = M.Price,
                        Description = "أضافة جديدة"
                    });
                }
            }
            // In name-search mode the picked line is selected and focused. The last cart row is
            // then selected and its column 5 cell opened for editing.
            if (Byname.IsChecked == true)
            {
                CartProducts.SelectedItem = M;
                CartProducts.ScrollIntoView(M);
                var row = CartProducts.ItemContainerGenerator.ContainerFromItem(M) as DataGridRow;
                if (row != null)
                {
                    row.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }

                var index = CartProducts.Items.Count - 1;  // index of last item
                if (index >= 0)
                {
                    CartProducts.SelectedItem = CartProducts.Items[index];
                    CartProducts.ScrollIntoView(CartProducts.SelectedItem);
                    CartProducts.CurrentCell = new DataGridCellInfo(CartProducts.Items[index], CartProducts.Columns[5]);
                    CartProducts.BeginEdit();
                }
            }
        }

        /// <summary>
        /// This queries the database set rather than Local and returns the first non-deleted group
        /// whose Type_Group equals marka, or null if none matches.
        /// </summary>
        private Group GetGroup(string marka)
        {
            return My.Entities.Groups.FirstOrDefault(i => i.Type_Group == marka && i.Deleted == false);
        }
    }
}
