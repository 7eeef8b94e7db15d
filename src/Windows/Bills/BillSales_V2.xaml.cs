/*
 * Lists sales bills from the entity context, narrowed by a combined filter over search text, date
 * range, order type, delivery state and bill type, with printing and sales returns for the chosen
 * bill. The list is an ICollectionView whose Filter is Bills_Filter. Every filter setter and radio
 * handler just calls Refresh, and Bills_Filter reads the current control values on each pass.
 * Selecting a row stores it in _bill and shows any linked return items; the return button uses
 * _bill after its permission and shift checks. A day-range button swaps the view for a
 * pre-filtered list and reattaches the same filter.
 */
using Microsoft.Reporting.WinForms;
using QuateFen.Helper;
using QuateFen.Model;
using QuateFen.Model.Helper;
using QuateFen.Windows.Sales;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using QuateFen.Reports;
using MessageBox = System.Windows.MessageBox;
using System.Windows.Data;
using System.Windows.Interop;

namespace QuateFen.Windows.Bills
{
    /// <summary>
    /// مشاهدة فواتير المبيعات - Sales bills viewer.
    /// </summary>
    public partial class BillSales_V2 : Window
    {
        #region Constructor
        public BillSales_V2()
        {
            InitializeComponent();

            // Runs before the view is built because Bills.Local only contains bills already loaded
            // into the context.
            StartupLoadWindowSelector.EnsureFullBillsLoaded();

            // The list shows the locally tracked bills in reverse order, and Bills_Filter then
            // decides per bill whether it is visible.
            MyBillsCollection = CollectionViewSource.GetDefaultView(My.Entities.Bills.Local.Reverse());
            MyBillsCollection.Filter = Bills_Filter;
            MyBills.ItemsSource = MyBillsCollection;

            // Filtertxt gets the window itself as its DataContext, so its bindings resolve against
            // this window's properties such as ProductsFilterString.
            Filtertxt.DataContext = this;

            // This DispatcherTimer constructor starts the timer at once, ticking every second at
            // background priority until OnClosed stops it.
            timer = new System.Windows.Threading.DispatcherTimer(
                TimeSpan.FromSeconds(1),
                System.Windows.Threading.DispatcherPriority.Background,
                // callback
                OnUpdateSinceTimer,
                System.Windows.Application.Current.Dispatcher);
        }

        private System.Windows.Threading.DispatcherTimer timer;
        private Bill _bill;
        #endregion

        void OnUpdateSinceTimer(object sender, EventArgs e)
        {
        }


        public ICollectionView MyBillsCollection { get; set; }
        private string _productsFilterString = null;
        /// <summary>
        /// Each of the three filter setters stores its value and refreshes the view, so
        /// Bills_Filter re-evaluates every bill with the new value.
        /// </summary>
        public string ProductsFilterString {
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
        private OrderTypes? m_FilterOrderType;
        public OrderTypes? FilterOrderType {
            get
            {
                return m_FilterOrderType;
            }
            set
            {
                m_FilterOrderType = value;
                FilterCollection(MyBillsCollection);
            }
        }
        private BillState? m_FilterOrderState;
        public BillState? FilterOrderState {
            get
            {
                return m_FilterOrderState;
            }
            set
            {
                m_FilterOrderState = value;
                FilterCollection(MyBillsCollection);
            }
        }
        private void FilterCollection(ICollectionView collection)
        {
            // The null check covers calls made before a view exists; Refresh re-runs the Filter
            // predicate over the source.
            if (collection != null)
                collection.Refresh();
        }

        #region Closed

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            try
            {
                // Stopping the timer on close ends the ticks for a window that is gone; errors
                // while stopping are ignored.
                if (timer != null)
                {
                    timer.Stop();
                    timer = null;
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Filter
        private BillTypes? CurrentBillTypeFilter = null;
        /// <summary>
        /// The conditions are combined with AND, so the first one that fails hides the bill.
        /// Anything that is not a Bill is hidden.
        /// </summary>
        public bool Bills_Filter(object obj)
        {
            if (obj is Bill bill)
            {
                if (!String.IsNullOrEmpty(ProductsFilterString))
                {
                    // The search text is matched against the bill ID, the customer name or the
                    // accountant username, depending on which radio is checked; with none checked
                    // the text is ignored. Matching is a substring test, so text 12 searched by ID
                    // keeps bills 12, 112 and 120.
                    if (Byid.IsChecked == true)
                    {
                        if (!bill.ID.ToString().Contains(ProductsFilterString))
                            return false;
                    }
                    else if (Byname2.IsChecked == true)
                    {
                        // A bill with no customer passes the name search, and one with no shift
                        // passes the username search.
                        if (bill.Customer != null && !bill.Customer.Name.Contains(ProductsFilterString))
                            return false;
                    }
                    else if (Byname.IsChecked == true && bill.Shift != null && !bill.Shift.Accountant.Username.Contains(ProductsFilterString))
                        return false;
                }

                var _from = fromDP.SelectedDate;
                var _to = toDP.SelectedDate;

                // Only the date part of the bill time is compared, so a bill at any hour on the
                // from or to day stays visible.
                if (_from != null && _from > bill.Time.Date)
                    return false;

                if (_to != null && _to < bill.Time.Date)
                    return false;


                // OrderType
                if (FilterOrderType is OrderTypes selectedOrderType)
                {
                    if (bill.OrderType != selectedOrderType)
                        return false;

                    if (selectedOrderType == OrderTypes.Delivery
                        && FilterOrderState is BillState selectedOrderState
                        && bill.State != selectedOrderState)
                    {
                        return false;
                    }
                }

                if (CurrentBillTypeFilter != null && bill.BillType != CurrentBillTypeFilter.Value)
                    return false;

                return true;
            }
            return false;
        }

        private void BillDisplayTypeChanged(object sender, RoutedEventArgs e)
        {
            if (sender is RadioButton radio)
            {
                // The radio's Tag selects the bill type: cash, postpay and installment map to
                // their BillTypes value, while a null or unrecognized tag clears the filter and
                // shows all types.
                if (radio.Tag == null)
                {
                    CurrentBillTypeFilter = null;
                }
                else
                {
                    switch (radio.Tag.ToString())
                    {
                        case "cash":
                            CurrentBillTypeFilter = BillTypes.Cash;
                            break;
                        case "postpay":
                            CurrentBillTypeFilter = BillTypes.Postpay;
                            break;
                        case "installment":
                            CurrentBillTypeFilter = BillTypes.Installment;
                            break;
                        default:
                            CurrentBillTypeFilter = null;
                            break;
                    }
                }
                FilterCollection(MyBillsCollection);
            }
        }
        #endregion

        #region Checked

        private void Checked(object sender, RoutedEventArgs e)
        {
            // Changing the search-by radio only matters when there is search text, so the refresh
            // is skipped otherwise.
            if (!String.IsNullOrEmpty(ProductsFilterString))
                FilterCollection(MyBillsCollection);
        }
        #endregion

        #region Select / Details
        private void BillSelected(object sender, SelectionChangedEventArgs e)
        {
            if (sender is DataGrid dataGrid && dataGrid.SelectedItem is Bill bill)
            {
                // The selected bill is kept for the return button even when it has no returns.
                _bill = bill;
                // Only the first return bill whose RelativeIndex equals this bill's ID is shown
                // here, whereas the return button lists the items of all of them.
                var returnBill = My.Entities.BillSalesReturnss.FirstOrDefault(i => i.RelativeIndex == bill.ID);
                if (returnBill != null)
                {
                    SalesReturn.Visibility = Visibility.Visible;
                    SalesReturnDg.ItemsSource = returnBill.BillItemSalesReturnss;
                }
                else
                {
                    SalesReturn.Visibility = Visibility.Collapsed;
                }
            }
        }
        #endregion

        #region Print (8cm)
        private void PrintBill8CB()
        {
            System.Collections.IList items = this.MyBills.SelectedItems;
            if (items == null)
            {
                MessageBox.Show(Loc.T("Msg.Sales.SelectInvoices"), Loc.T("Common.Warning"),
                  MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            Model.Helper.Profile profile = ProfileManagment.Load_My();
            if (profile == null)
            {
                System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Settings.SetupProfileFirst"), Loc.T("Msg.Common.Error"),
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }
            // Each selected bill is printed on its own: to A4, 8 cm, both or neither, depending on
            // the two checkboxes.
            foreach (var item in items)
            {
                var bill = item as Bill;
                // Total is the pre-discount sum of price times amount over the items, and remain
                // is what is still owed. For example, TotalPrice 90 with PaidPrice 60 gives remain
                // 30.
                decimal total = bill.BillItems.Sum(q => q.Price * q.Amount);
                decimal remain = bill.TotalPrice - bill.PaidPrice;
                // The To_Address, To_Phone and To_Email slots are filled with the operator's
                // username, the discount to one decimal and the customer code. OldTotal adds this
                // bill's remain to the customer's current wallet, so wallet 130 plus remain 30
                // prints 160.0; without a customer it is an empty string.
                ReportParameter[] reportParameters = new ReportParameter[]
         {
                  new ReportParameter("Title", Loc.P("Print.Title.SalesInvoice" )),
                  new ReportParameter("Cmp_Name", profile.Name),
                  new ReportParameter("ImagePath", "file:///"+profile.ImagePath),
                  new ReportParameter("Cmp_Address", profile.Address),
                  new ReportParameter("Cmp_City",""),
                  new ReportParameter("Cmp_Phone", profile.Phone),


                  new ReportParameter("TaxNum", bill.ID.ToString()),
                  new ReportParameter("Date", bill.Time.ToString() ),
                  new ReportParameter("BarCode"," "),


                  new ReportParameter("To_Name",bill.Customer?.Name.ToString() ?? ""),
                  new ReportParameter("To_Address",My.Account.Username.ToString()),
                  new ReportParameter("To_Phone",bill.Discount.ToString("F1")),
                  new ReportParameter("To_Email",bill.Customer?.CodeCust.ToString() ?? ""),


                  new ReportParameter("Paid",bill.PaidPrice.ToString("F1")),
                  new ReportParameter("Remain",remain.ToString("F1")),
                  new ReportParameter("TotalAfterDis",bill.TotalPrice.ToString("F1")),
                  new ReportParameter("Total",total.ToString("F1")),

                  new ReportParameter("Footer", profile.Footer),
                  //Previous amount
                  new ReportParameter("OldTotal", bill.Customer != null ? (bill.Customer.CurrentWallet + remain).ToString("F1") : ""),


            new ReportParameter("RasedNow",bill.Customer?.CurrentWalletRep ?? "")

         };
                if (printbillA4.IsChecked.Value == true)
                {
                    (new RDCLDirectPrint("BillsA4.rdlc", "DataSet1", bill.BillItems, reportParameters)).Print();
                }
                if (printbill.IsChecked.Value == true)
                {
                    (new RDCLDirectPrint("Bills8Cm.rdlc", "DataSet1", bill.BillItems, reportParameters)).Print();
                }
            }
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            PrintBill8CB();
        }
        #endregion

        private void MyBills_Scroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs e)
        {

        }

        private void FilterBilingDay_Click(object sender, RoutedEventArgs e)
        {
            // With either date box empty, the range defaults to today through tomorrow, so the
            // parse below has text to work on.
            if (fromDP.Text == "" || toDP.Text == "")
            {
                fromDP.SelectedDate = DateTime.Today;
                toDP.SelectedDate = DateTime.Today.AddDays(1);
            }

            var from = DateTime.Parse(fromDP.Text);
            var to = DateTime.Parse(toDP.Text);
            // The end is stretched to 23:59:59.100 on its day so that the whole "to" day is
            // included, as Bills_Filter includes it.
            to = to.AddHours(23).AddMinutes(59).AddSeconds(59).AddMilliseconds(100);
            // The new view is built over a list snapshot of the matching bills, so bills added to
            // the context later do not appear in it.
            var b = My.Entities.Bills.Local.Where(q => q.Time >= from && q.Time <= to).ToList();
            this.MyBills.ItemsSource = CollectionViewSource.GetDefaultView(b);
            MyBillsCollection = CollectionViewSource.GetDefaultView(b);
            // The filter is reattached because the new view starts without one; the search, type
            // and date-picker conditions then apply on top of the range.
            MyBillsCollection.Filter = Bills_Filter;
        }

        #region Back
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // The checks run in order: return permission, then a selected bill, then an open
            // shift. Each failure returns before the return dialog opens.
            if (!PermissionGate.Require(PermissionGate.Fields.Perm_ReturnSales, this))
                return;

            if (_bill == null)
            {
                System.Windows.MessageBox.Show(Loc.T("Msg.BillSales_V2.SelectBill"));
                return;
            }
            if (My.CurrentShift == null)
            {
                MessageBox.Show(Loc.T("Msg.Shift.OpenShiftFirst"));
                return;
            }

            // Sales return is an inner popup opened from this window — top it over us (never behind).
            WindowHelpers.ShowDialogOwned(new ReturnSales_V2(_bill), this);
            // After the modal dialog closes, the grid's source is cleared and reassigned with the
            // items from every return bill linked to this bill, gathered into a list.
            var returnBill = My.Entities.BillSalesReturnss.FirstOrDefault(i => i.RelativeIndex == _bill.ID);
            if (returnBill != null)
            {
                SalesReturn.Visibility = Visibility.Visible;
                SalesReturnDg.ItemsSource = null;
                SalesReturnDg.ItemsSource = My.Entities.BillSalesReturnss
                    .Where(i => i.RelativeIndex == _bill.ID)
                    .SelectMany(i => i.BillItemSalesReturnss)
                    .ToList();
            }

            // Refresh re-runs Bills_Filter over the bills so the list shows their current values
            // after the return.
            MyBillsCollection.Refresh();
        }

    }


    #endregion
}
