/*
 * Shows supplier purchase bills in a filterable grid. It lets the user see a selected bill's
 * lines, payments and installments, print selected bills, and open the purchase-return and
 * fixed-asset windows. The bill list starts as the bills already loaded in the shared My.Entities
 * context, and a search replaces it with a database query. Either way it is wrapped in a default
 * collection view whose Filter is Bills_Filter. Each filter property setter, search-mode radio and
 * bill-type change calls FilterCollection, which refreshes that view so Bills_Filter runs again
 * over every bill.
 */
using QuateFen.Helper;
using QuateFen.Helper.Models;
using QuateFen.Model;
using QuateFen.Model.Helper;
using QuateFen.Reports;
using Microsoft.Reporting.WinForms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Threading;
using MessageBox = System.Windows.Forms.MessageBox;

namespace QuateFen.Windows.Purchases
{
    /// <summary>
    /// Interaction logic for BillPurchases.xaml
    /// </summary>
    public partial class BillPurchases : Window
    {
        /// <summary>
        /// Backing list for the grid's view; searchClick replaces it as a whole and does not edit
        /// it in place.
        /// </summary>
        List<BillSuplier> data;
        /// <summary>
        /// View handed to MyBills, in which Bills_Filter decides which bills show; it is rebuilt
        /// whenever data is replaced.
        /// </summary>
        public ICollectionView MyBillsCollection { get; set; }

        private string _productsFilterString;
        /// <summary>
        /// Search text for the grid; setting it refreshes the view, and the Byid, Byname2 and
        /// Byname radios decide which bill field it is matched against.
        /// </summary>
        public string ProductsFilterString
        {
            get
            {
                return _productsFilterString;
            }
            set
            {
                _productsFilterString = value;
                FilterCollection(MyBillsCollection);
            }
        }

        private OrderTypesSup? m_FilterOrderType;
        /// <summary>
        /// Null shows every order type; a value keeps only bills of that type.
        /// </summary>
        public OrderTypesSup? FilterOrderType
        {
            get { return m_FilterOrderType; }
            set
            {
                m_FilterOrderType = value;
                FilterCollection(MyBillsCollection);
            }
        }

        private BillStateSup? m_FilterOrderState;
        /// <summary>
        /// Read only when FilterOrderType is Delivery; otherwise bills of any state pass.
        /// </summary>
        public BillStateSup? FilterOrderState
        {
            get { return m_FilterOrderState; }
            set
            {
                m_FilterOrderState = value;
                FilterCollection(MyBillsCollection);
            }
        }

        /// <summary>
        /// Set by BillDisplayTypeChanged; null means bills of every BillType are shown.
        /// </summary>
        BillTypesSup? CurrentBillTypeFilter = null;

        public BillPurchases()
        {
            InitializeComponent();
            // Local holds only bills already tracked by the shared context, so no database query
            // runs here; ToList takes a snapshot that later additions to Local do not reach.
            data = My.Entities.BillSupliers.Local.ToList();
            MyBillsCollection = CollectionViewSource.GetDefaultView(data);
            MyBillsCollection.Filter = Bills_Filter;
            MyBills.ItemsSource = MyBillsCollection;
            // Lets bindings on Filtertxt resolve against this window's properties.
            Filtertxt.DataContext = this;
            // Both pickers start at today, so the date checks in Bills_Filter at first keep only
            // today's bills.
            fromDP.SelectedDate = DateTime.Today;
            toDP.SelectedDate = DateTime.Today;

            // This constructor overload starts the timer at once, ticking every second at
            // background priority; OnClosed stops it.
            timer = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Background,
                                            OnUpdateSinceTimer, Application.Current.Dispatcher);
        }
        private void OnUpdateSinceTimer(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Refresh runs Bills_Filter again for each item; the null check covers calls made before
        /// the view exists.
        /// </summary>
        private void FilterCollection(ICollectionView collection)
        {
            if (collection != null)
            {
                collection.Refresh();
            }
        }
        /// <summary>
        /// A bill shows only if it passes every active check, and any item that is not a
        /// BillSuplier is hidden.
        /// </summary>
        public bool Bills_Filter(object obj)
        {
            var item = obj as BillSuplier;
            if (item != null)
            {


                // Only one search field applies, picked by the first checked radio in the order
                // ID, supplier name, accountant username; with none checked the text is ignored.
                // Matching is case-sensitive Contains.
                if (!string.IsNullOrEmpty(ProductsFilterString))
                {
                    if (Byid.IsChecked == true)
                    {
                        if (item.ID.ToString().Contains(ProductsFilterString) == false)
                            return false;
                    }
                    else if (Byname2.IsChecked == true)
                    {
                        // A bill with no supplier is not excluded by the name search.
                        if (item.Supplier != null && item.Supplier.Name.Contains(ProductsFilterString) == false)
                            return false;
                    }
                    else if (Byname.IsChecked == true)
                    {
                        // Likewise, a bill with no shift passes the username search.
                        if (item.Shift != null && item.Shift.Accountant.Username.Contains(ProductsFilterString) == false)
                            return false;
                    }


                }

                // Comparing item.Time.Date makes both bounds cover whole days: a bill at any hour
                // on the To day still passes.
                DateTime? From = fromDP.SelectedDate;
                DateTime? To = toDP.SelectedDate;
                if (From.HasValue)
                {
                    DateTime Date = From.GetValueOrDefault();
                    if (item.Time.Date < Date)
                    {
                        return false;
                    }
                }
                if (To.HasValue)
                {
                    DateTime Date = To.GetValueOrDefault();
                    if (item.Time.Date > Date)
                    {
                        return false;
                    }
                }
                if (FilterOrderType != null)
                {
                    OrderTypesSup Type = FilterOrderType.GetValueOrDefault();
                    if (item.OrderType != Type)
                    {
                        return false;
                    }
                    // The state check sits inside this branch, so FilterOrderState has no effect
                    // unless Delivery is the selected order type.
                    if (Type == OrderTypesSup.Delivery)
                    {
                        BillStateSup State;
                        if (FilterOrderState != null)
                        {
                            State = FilterOrderState.GetValueOrDefault();
                            if (item.State != State)
                            {
                                return false;
                            }
                        }
                    }
                }

                // نوع الفاتورة
                if (CurrentBillTypeFilter != null && item.BillType != CurrentBillTypeFilter.Value)
                {
                    return false;
                }

                return true;
            }
            return false;
        }

        DispatcherTimer timer;
        /// <summary>
        /// Shared handler for the search-mode radios; a refresh is needed only when there is text,
        /// because an empty search string ignores the mode.
        /// </summary>
        private void Checked(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(ProductsFilterString))
            {
                FilterCollection(MyBillsCollection);
            }
        }

        /// <summary>
        /// Stops the timer so it no longer ticks for a closed window, then calls
        /// TrySaveChangesWithMessageBox on the shared context so that edits made while the window
        /// was open are saved.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            try
            {
                if (timer != null)
                {
                    timer.Stop();
                    timer = null;
                }
            }
            catch (Exception)
            {
            }
            My.Entities.TrySaveChangesWithMessageBox("حفظ تعديلات فواتير الموردين");
        }
        private BillSuplier _bill;
        /// <summary>
        /// Selection is read from the sending grid; if the new selection is not a bill, for example
        /// when it is cleared, the detail grids keep showing the previous bill.
        /// </summary>
        private void BillSelected(object sender, SelectionChangedEventArgs e)
        {
            var grid = sender as DataGrid;
            if (grid != null)
            {

                if (grid.SelectedItem is BillSuplier item)
                {
                    _bill = item;
                    // The grids under the list show the selected bill's lines, payments and installments.
                    BillSaleLog.ItemsSource = item.BillItemSupliers;
                    PaymentsDG.ItemsSource = item.PaymentSupliers;
                    InstallmentsDG.ItemsSource = item.Installments;
                }
            }
        }

        /// <summary>
        /// The radio's Tag picks the bill-type filter; a missing or unrecognised Tag clears it so
        /// all types show.
        /// </summary>
        private void BillDisplayTypeChanged(object sender, RoutedEventArgs e)
        {
            var btn = sender as RadioButton;
            if (btn != null)
            {
                if (btn.Tag != null)
                    switch (btn.Tag.ToString())
                    {
                        case "cash":
                            CurrentBillTypeFilter = BillTypesSup.Cash;
                            break;
                        case "postpay":
                            CurrentBillTypeFilter = BillTypesSup.Postpay;
                            break;
                        case "installment":
                            CurrentBillTypeFilter = BillTypesSup.Installment;
                            break;
                        default:
                            CurrentBillTypeFilter = null;
                            break;
                    }
                else
                    CurrentBillTypeFilter = null;
                FilterCollection(MyBillsCollection);
            }
        }

        /// <summary>
        /// Prints each selected bill with the layouts chosen by the printbillA4 and printbill
        /// options; if both are checked, each bill prints twice, once per layout.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var selectedItems = MyBills.SelectedItems;
            if (selectedItems == null || selectedItems.Count == 0)
            {
                System.Windows.MessageBox.Show(Loc.T("Msg.Sales.SelectInvoices"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);

                return;
            }
            // Goes on only if at least one print option is checked.
            if( printbillA4.IsChecked == false )
            {
                if (printbill.IsChecked == false)
                {
                    System.Windows.MessageBox.Show(Loc.T("Msg.Purchases.SelectPrintType"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);

                    return;
                }
            }
            // Company name, logo path and address on the printouts come from the saved profile, so
            // printing stops without one.
            QuateFen.Model.Helper.Profile profile = ProfileManagment.Load_My();
            if (profile == null)
            {
                MessageBox.Show(Loc.T("Msg.Settings.SetupProfileFirst"), Loc.T("Msg.Common.Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }
            foreach (var i in selectedItems)
            {
                // A bill without a supplier is printed with empty supplier fields.
                var item = i as BillSuplier;
                decimal Total = item.BillItemSupliers.Sum(q => q.Price * q.Amount);
                // Parameters bind to the report by name. Cmp_City carries TotalPrice, To_Phone the
                // discount, To_Address the current account's username and TaxNum the bill ID.
                // Remain is TotalPrice minus PaidPrice, so a total of 100 with 40 paid prints as
                // 60.0 under F1.
                ReportParameter[] parameters;
                parameters =
                   new ReportParameter[]
                   {
                        new ReportParameter("Title", Loc.P("Print.Title.PurchaseInvoice")),

                        new ReportParameter("Cmp_Name", profile.Name),
                        new ReportParameter("ImagePath", "file:///"+ profile.ImagePath),
                        new ReportParameter("Cmp_Address", profile.Address),
                        new ReportParameter("Cmp_City", item.TotalPrice.ToString("F1")),
                        new ReportParameter("Cmp_Phone", item.Supplier?.Numper_Phone.ToString() ?? ""),

                        new ReportParameter("TaxNum", item.ID.ToString()),
                        new ReportParameter("Date", item.Time.ToString()),
                        new ReportParameter("BarCode", " "),

                        new ReportParameter("To_Name", item.Supplier?.Name.ToString() ?? ""),
                        new ReportParameter("To_Address", My.Account.Username.ToString()),
                        new ReportParameter("To_Phone", item.Discount.ToString("F1")),
                        new ReportParameter("To_Email", item.Supplier?.CodeSup.ToString() ?? ""),
                        
                        new ReportParameter("Paid", item.PaidPrice.ToString("F1")),
                        new ReportParameter("Remain", (item.TotalPrice-item.PaidPrice).ToString("F1")),

                        new ReportParameter("TotalAfterDis", (item.TotalPrice).ToString("F1")),
                        new ReportParameter("Total", Total.ToString("F1"))
                   };

                if(printbillA4.IsChecked == true)
                {
                    // The A4 layout receives the same line projection under two dataset names,
                    // DafterToDaysDS and Returned; each line needs a connector with a product to
                    // supply ProductName.
                    var results = new RDCLDirectPrint("BillA4.rdlc",

                           new List<DataSetRDLCPrint>() {
                            new DataSetRDLCPrint() { DSName = "DafterToDaysDS", Data =
                                item.BillItemSupliers.Select(q=> new
                                {
                                    q.ID,
                                    q.Amount,
                                    q.Price,
                                    ProductName = q.SelectedConnector.Product.Name,
                                }) },
                             new DataSetRDLCPrint() { DSName = "Returned", Data =
                                item.BillItemSupliers.Select(q=> new
                                {
                                    q.ID,
                                    q.Amount,
                                    q.Price,
                                    ProductName = q.SelectedConnector.Product.Name,
                                }) }
                          }, parameters);
                    results.Print();
                }
                if (printbill.IsChecked == true)
                {
                    // The SalesAgle layout takes the lines under the single dataset Sales.
                    var results = new RDCLDirectPrint("SalesAgle.rdlc",

                           new List<DataSetRDLCPrint>() {
                            new DataSetRDLCPrint() { DSName = "Sales", Data =
                                item.BillItemSupliers.Select(q=> new
                                {
                                    q.ID,
                                    q.Amount,
                                    q.Price,
                                    ProductName = q.SelectedConnector.Product.Name,
                                }) }
                          }, parameters);
                    results.Print();
                }
            }

        }

        private void MyBills_Scroll(object sender, ScrollEventArgs e)
        {
        }

        /// <summary>
        /// Reloads the list from the database for the picked range, then rebuilds the view so
        /// Bills_Filter still applies its text, type and date checks on top.
        /// </summary>
        private void searchClick(object sender, RoutedEventArgs e)
        {
            using (MatrixEntities context = new MatrixEntities())
            {
                // An empty picker leaves that bound of the search open.
                DateTime? from = fromDP.SelectedDate;
                DateTime? to = toDP.SelectedDate;
                if (from.HasValue) from = from.Value.Date;
                // Moves the upper bound to the last tick of the picked day, so a picker set to day
                // D covers D 00:00 through 23:59:59.9999999 and the query includes that whole day.
                if (to.HasValue) to = to.Value.Date.AddDays(1).AddTicks(-1);

                // The query runs through My.Entities, so the loaded bills are tracked by the same
                // shared context that OnClosed saves.
                data = My.Entities.BillSupliers.Where(q => (!from.HasValue || q.Time >= from.Value) && (!to.HasValue || q.Time <= to.Value)).ToList();
                // GetDefaultView returns a separate view for each source list, so the new list
                // gets a new view, and its Filter must be set again.
                MyBillsCollection = CollectionViewSource.GetDefaultView(data);
                MyBillsCollection.Filter = Bills_Filter;
                MyBills.ItemsSource = MyBillsCollection;
            }
        }

        /// <summary>
        /// Checks the return-purchases permission before the open-shift requirement, then opens the
        /// return window modally with this window as owner.
        /// </summary>
        private void btn_ReturnPu_Click(object sender, RoutedEventArgs e)
        {
            if (!PermissionGate.Require(PermissionGate.Fields.Perm_ReturnPu, this))
                return;

            if (My.CurrentShift == null)
            {
                System.Windows.MessageBox.Show(Loc.T("Msg.Shift.OpenShiftFirst"));
                return;
            }

            new ReturnePurchases().ShowDialogOwned(this);
        }

        private void btn_FixedAssets_Click(object sender, RoutedEventArgs e)
        {
            // Saving an asset writes a journal row on the open shift.
            if (My.CurrentShift == null) { System.Windows.MessageBox.Show(Loc.T("Msg.Shift.OpenShiftFirst")); return; }
            // Opened modally and owned by this window.
            new AddFixedAssets().ShowDialogOwned(this);
        }
    }
}
