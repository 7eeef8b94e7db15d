/*
 * Shows a ledger of DaftarToDay rows for a date range, with per-type totals in text boxes and the
 * detail of whichever document the selected row points to. Btn_LoadData_Click and
 * dt_1Day_SelectedDateChanged reload every row except the sales-balance type into `data`, then
 * narrow it by date into `data2`, which is bound to the MyBills grid. LoadDataAsync or LoadData
 * then fills the totals. The type combo, the bill-number search and the print handlers all work on
 * `data`, `data2` or the visible grid rows, so a load has to run first. Printing passes report
 * parameters and row lists to RDCLDirectPrint, and a best-seller view groups sold BillItems by
 * menu entry.
 */
using Microsoft.Reporting.WinForms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using QuateFen.Model;
using QuateFen.Model.Helper;
using QuateFen.Windows.Cust;
using QuateFen.Helper;
using QuateFen.Reports;
using QuateFen.Helper.Models;

namespace QuateFen.Windows.Dafter
{

    /// <summary>
    /// Interaction logic for Dafters_V3.xaml
    /// </summary>
    public partial class Dafters_V3 : Window
    {
        /// <summary>
        /// Opens the sales filter dialog modally, owned by this window, and ignores its result.
        /// </summary>
        private void OpenSalesFilter_Click(object sender, RoutedEventArgs e) => new Dafters_Filter_Sales { Owner = this }.ShowDialog();

        private void OpenStatistics_Click(object sender, RoutedEventArgs e)
        {
            // The statistics window opens only when PermissionGate.Require returns true for the
            // Perm_Stati field; this window is passed to the gate as well.
            if (PermissionGate.Require(PermissionGate.Fields.Perm_Stati, this)) new Statistics.Statistics_A { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// Every BillItem row, reloaded by LoadAllBillItems each time the best-seller view is built
        /// and then filtered in memory by invoice time.
        /// </summary>
        List<BillItem> allBillItems;
        /// <summary>
        /// All DaftarToDay rows except the sales-balance type, refilled on each load; "show all"
        /// and the bill-number search read it directly, and it stays null until the first load.
        /// </summary>
        List<DaftarToDay> data;
        /// <summary>
        /// The date-range subset of `data` that MyBills shows, used by the type combo and the
        /// summary print; both treat null as "nothing loaded" and return.
        /// </summary>
        List<DaftarToDay> data2;
        List<BillItem> billitems;

        public Dafters_V3()
        {

            InitializeComponent();
            // WPF controls and bindings format dates and numbers from the window's Language, so
            // the pickers and grid follow the culture named by My.MyLanguage.
            this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(My.MyLanguage);


            // LoadDataAsync_Cust contains no await, so it runs to completion synchronously and
            // GetResult returns at once; the customer combo is filled before the date defaults and
            // the first load below.
            LoadDataAsync_Cust().GetAwaiter().GetResult();
            TXT_From.SelectedDate = DateTime.Today;
            TXT_To.SelectedDate = DateTime.Now;
            try
            {
                // Checking the box does not raise Click, so ch_Today is called by hand to run the
                // first load. Only exceptions from the synchronous part of that load land in this
                // catch; totals that fail after its first await surface later.
                ch_Totady.IsChecked = true;
                ch_Today(null, null);
            }
            catch (Exception)
            {

                return;
            }

        }

        /// <summary>
        /// Fills the customer combo with customers not marked deleted and selects the first one.
        /// The context is disposed once ToList has materialized the list, so the combo holds plain
        /// loaded objects.
        /// </summary>
        private async Task LoadDataAsync_Cust()
        {
            using (var enti = new MatrixEntities())
            {
                List<Customer> xx = enti.Customers.Where(i => i.Deleted == false).ToList();
                CMP_Customers.ItemsSource = xx;
                CMP_Customers.DisplayMemberPath = "Name";
                CMP_Customers.SelectedIndex = 0;
            }

            // Sets the same today-to-now defaults as the constructor.
            TXT_From.SelectedDate = DateTime.Today;
            TXT_To.SelectedDate = DateTime.Now;
        }

        /// <summary>
        /// Used only by the single-day picker handler. It narrows `data` into `data2` by whole
        /// calendar days, then reads the matching rows in one query and sums each type in memory
        /// rather than with one SQL query per total.
        /// </summary>
        private void LoadData()
        {
            // Both bounds are parsed from the picker text with the current culture. For the To
            // date, adding one day and subtracting one tick gives the last instant of that day,
            // e.g. 7 March becomes 7 March 23:59:59.9999999.
            DateTime from = DateTime.Parse(TXT_From.Text).Date;
            DateTime to = DateTime.Parse(TXT_To.Text).Date.AddDays(1).AddTicks(-1);
            // Comparing q.Time.Date keeps every row dated within the range, whatever its time of
            // day.
            data2 = data.Where(q => q.Time.Date >= from && q.Time.Date <= to).ToList();
            MyBills.ItemsSource = CollectionViewSource.GetDefaultView(data2);
            // The totals query below uses its own time window: a single-day range covers that
            // whole day; other ranges shift both bounds.
            if (from.Date == to.Date)
            {
                // With From and To on the same day, the totals window runs from 00:00 to
                // 23:59:59.100 of that day.
                to = from.AddHours(23).AddMinutes(59).AddSeconds(59).AddMilliseconds(100);
            }
            else
            {
                // Traced for From 5 March and To 7 March: from becomes 5 March 00:01:59.100, and
                // since `to` already ends 7 March it becomes 8 March 23:50:59.0999999.
                from = from.AddMinutes(1).AddSeconds(59).AddMilliseconds(100);
                to = to.AddHours(23).AddMinutes(50).AddSeconds(59).AddMilliseconds(100);
            }

            using (var entities = new MatrixEntities())
            {
                // All rows in the window are loaded once, so each SumOf call below is an in-memory
                // filter; Enumerable.Sum over no rows returns 0.
                List<DaftarToDay> rows = entities.DaftarToDays.Where(x => x.Time >= from && x.Time <= to).ToList();
                // Local helper that sums one field over the loaded rows whose Type_Sand equals the
                // given type string exactly.
                decimal SumOf(string type, Func<DaftarToDay, decimal> field) => rows.Where(x => x.Type_Sand == type).Sum(field);

                decimal totalSales = SumOf("فاتورة مبيعات", x => x.Amount);
                txt_TotalSales.Text = totalSales.ToString("F2");

                // For the service-cost type this sums Paid, whereas LoadDataAsync sums Amount for
                // the same box.
                txt_Vod_Cash.Text = SumOf("تكاليف خدمة", x => x.Paid).ToString("F2");
                txt_TotalVat.Text = SumOf("فاتورة مبيعات", x => x.TotalVat).ToString("F2");
                Txt_TotalService.Text = SumOf("فاتورة مبيعات", x => x.TotalService).ToString("F2");
                txt_PaidSales.Text = SumOf("فاتورة مبيعات", x => x.Paid).ToString("F2");

                decimal returnSales = SumOf("مرتجع مبيعات", x => x.Amount);
                txt_RecallSales.Text = returnSales.ToString("F2");
                // For example, 1000.00 in sales invoices and 150.00 in sales returns shows 850.00.
                txt_Total_S_Sales.Text = (totalSales - returnSales).ToString("F2");

                txt_TotalPu.Text = SumOf("فاتورة مشتريات", x => x.Amount).ToString("F2");
                txt_P_Pu.Text = SumOf("تسديد دفعة للمورد", x => x.Paid).ToString("F2");
                txt_Recall_Pu.Text = SumOf("مرتجع مشتريات", x => x.Amount).ToString("F2");
                txt_TOtalExp.Text = SumOf("سند مصروفات", x => x.Amount).ToString("F2");

                // The two expense sub-totals match Description exactly, so an expense voucher with
                // any other description counts only in txt_TOtalExp.
                txt_TotalEx_E.Text = rows.Where(x => x.Type_Sand == "سند مصروفات" && x.Description == "مصروفات إدارية").Sum(x => x.Amount).ToString("F2");
                txt_TotalEx_T.Text = rows.Where(x => x.Type_Sand == "سند مصروفات" && x.Description == "مصروفات تشغيلية").Sum(x => x.Amount).ToString("F2");
            }
        }

        #region کشف الحساب التفصیلی
        /// <summary>
        /// Each total is its own SumAsync or CountAsync query on the same filtered IQueryable,
        /// awaited one after another. EF6 allows only one running operation per context, so
        /// starting these queries in parallel on one context would throw.
        /// </summary>
        private async Task LoadDataAsync()
        {
            // The query runs from the start of the From date (read from the picker text) through
            // the whole To date: to is that date's 23:59:59.100. d is not used below.
            DateTime d = (DateTime)TXT_From.SelectedDate;
            DateTime to = (DateTime)TXT_To.SelectedDate;
            to = to.AddHours(23);
            to = to.AddMinutes(59);
            to = to.AddSeconds(59);
            to = to.AddMilliseconds(100);
            // DateTime.Parse uses the current culture, so the picker's displayed format has to be
            // parseable in it.
            DateTime from = DateTime.Parse(TXT_From.Text);

            using (var entities = new MatrixEntities())
            {
                var query = entities.DaftarToDays.Where(q => q.Time >= from && q.Time <= to);

                // Casting to decimal? makes SumAsync return null instead of throwing when no row
                // matches in EF6. The ?? 0 then shows 0.00. The sales total sums Amount, as
                // LoadData does.
                decimal totalSales = await query.Where(x => x.Type_Sand == "فاتورة مبيعات").SumAsync(x => (decimal?)x.Amount) ?? 0;
                txt_TotalSales.Text = totalSales.ToString("F2");

                decimal vodCash = await query.Where(x => x.Type_Sand == "تكاليف خدمة").SumAsync(x => (decimal?)x.Amount) ?? 0;
                txt_Vod_Cash.Text = vodCash.ToString("F2");

                decimal totalVat = await query.Where(x => x.Type_Sand == "فاتورة مبيعات").SumAsync(x => (decimal?)x.TotalVat) ?? 0;
                txt_TotalVat.Text = totalVat.ToString("F2");

                decimal totalService = await query.Where(x => x.Type_Sand == "فاتورة مبيعات").SumAsync(x => (decimal?)x.TotalService) ?? 0;
                Txt_TotalService.Text = totalService.ToString("F2");

                decimal totalDelivery = await query.Where(x => x.Type_Sand == "فاتورة مبيعات").SumAsync(x => (decimal?)x.Delievery) ?? 0;
                // Counts sales invoices with a positive Delievery, as opposed to summing their
                // delivery amounts.
                int totalDeliveryCount = await query.CountAsync(x => x.Type_Sand == "فاتورة مبيعات" && x.Delievery > 0);
                txt_TotalDelievery.Text = totalDelivery.ToString("F2");
                txt_TotalDelieveryCount.Text = totalDeliveryCount.ToString();

                decimal totalPaid = await query.Where(x => x.Type_Sand == "فاتورة مبيعات").SumAsync(x => (decimal?)x.Paid) ?? 0;
                txt_PaidSales.Text = totalPaid.ToString("F2");

                decimal returnSales = await query.Where(x => x.Type_Sand == "مرتجع مبيعات").SumAsync(x => (decimal?)x.Amount) ?? 0;
                txt_RecallSales.Text = returnSales.ToString("F2");

                decimal returnPayment = await query.Where(x => x.Type_Sand == "صرف مرتجع مبيعات").SumAsync(x => (decimal?)x.Amount) ?? 0;

                // As in LoadData, net sales is invoice amounts minus sales-return amounts.
                decimal netSales = totalSales - returnSales;
                txt_Total_S_Sales.Text = netSales.ToString("F2");

                decimal totalPurchases = await query.Where(x => x.Type_Sand == "فاتورة مشتريات").SumAsync(x => (decimal?)x.Amount) ?? 0;
                txt_TotalPu.Text = totalPurchases.ToString("F2");

                decimal paidToSupplier = await query.Where(x => x.Type_Sand == "تسديد دفعة للمورد").SumAsync(x => (decimal?)x.Paid) ?? 0;
                txt_P_Pu.Text = paidToSupplier.ToString("F2");

                decimal purchaseReturns = await query.Where(x => x.Type_Sand == "مرتجع مشتريات").SumAsync(x => (decimal?)x.Amount) ?? 0;
                txt_Recall_Pu.Text = purchaseReturns.ToString("F2");

                decimal totalExpenses = await query.Where(x => x.Type_Sand == "سند مصروفات").SumAsync(x => (decimal?)x.Amount) ?? 0;
                txt_TOtalExp.Text = totalExpenses.ToString("F2");

                decimal adminExpenses = await query.Where(x => x.Type_Sand == "سند مصروفات" && x.Description == "مصروفات إدارية").SumAsync(x => (decimal?)x.Amount) ?? 0;
                txt_TotalEx_E.Text = adminExpenses.ToString("F2");

                decimal opExpenses = await query.Where(x => x.Type_Sand == "سند مصروفات" && x.Description == "مصروفات تشغيلية").SumAsync(x => (decimal?)x.Amount) ?? 0;
                txt_TotalEx_T.Text = opExpenses.ToString("F2");
            }
        }
        #endregion

        /// <summary>
        /// Also called directly with null arguments by ch_Today and ch_Month. It reloads the rows,
        /// narrows them by date, then awaits LoadDataAsync for the totals. As an async void
        /// handler, an exception after the await goes to the dispatcher rather than to the caller.
        /// </summary>
        private async void Btn_LoadData_Click(object sender, RoutedEventArgs e)
        {
            // Besides this guard, the selected customer is used only by the print handlers,
            // through CMP_Customers.Text; the rows loaded below come from all customers.
            if (!(CMP_Customers.SelectedItem is Customer))
            {
                System.Windows.MessageBox.Show(Loc.T("Msg.Reports.SelectCustomer"), Loc.T("Cust.Plural"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // Without both dates there is nothing to filter by, so the handler returns silently.
            if (!TXT_From.SelectedDate.HasValue || !TXT_To.SelectedDate.HasValue)
            {
                return;
            }
            using (MatrixEntities entity = new MatrixEntities())
            {
                DbSet<DaftarToDay> daftarToDays = entity.DaftarToDays;
                // The Where runs in SQL on the DbSet, and the List constructor reads the results,
                // so `data` holds all non-sales-balance rows in memory once the context is
                // disposed.
                data = new List<DaftarToDay>(daftarToDays.Where((DaftarToDay q) => q.Type_Sand != "رصيد مبيعات"));
                MyBills.ItemsSource = CollectionViewSource.GetDefaultView(data);
                // `data2` briefly shares the same list as `data` until the date filter below
                // replaces it.
                data2 = data;
            }

            DateTime from = DateTime.Parse(TXT_From.Text);
            DateTime to = DateTime.Parse(TXT_To.Text);

            // The filter compares q.Time.Date, so a row dated on the To day is kept whether or not
            // `to` carries a time; e.g. From 5 March, To 7 March keeps rows of 5, 6 and 7 March.
            if (from == to)
            {
                to = from.AddHours(23)
                    .AddMinutes(59)
                    .AddSeconds(59)
                    .AddMilliseconds(100);
            }

            if (CMP_Customers.Text != null)
            {
                data2 = (from q in data
                         where q.Time.Date >= @from && q.Time.Date <= to
                         select q).ToList();
            }
            else
            {
                data2 = (from q in data
                         where q.Time.Date >= @from && q.Time.Date <= to
                         select q).ToList();
            }

            MyBills.ItemsSource = CollectionViewSource.GetDefaultView(data2);

            // The totals use the pickers' SelectedDate window inside LoadDataAsync, not the `from`
            // and `to` computed here.
            await LoadDataAsync();
            // The invoice-items panel is hidden because the grid was rebound and no row is
            // selected any more.
            Gr_MBills.Visibility = Visibility.Collapsed;
        }

        #region طباعة كشف
        /// <summary>
        /// Prints the summary statement over `data2`, which is the date-filtered rows, not the
        /// type-filtered or searched rows in the grid. It needs a saved profile and at least one
        /// row.
        /// </summary>
        private void Btn_PrintData_Click(object sender, RoutedEventArgs e)
        {
            Model.Helper.Profile profile = ProfileManagment.Load_My();
            if (profile == null)
            {
                System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Settings.SetupProfileFirst"), Loc.T("Msg.Common.Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                return;
            }
            if (data2 == null)
            {
                return;
            }
            if (data2.Count == 0)
            {
                return;
            }
            // Parameter names must match those declared in the report file, or ReportViewer
            // rejects the report. TotalBills and RasedNow reuse the sales-total text; TotalPaid
            // is the paid-from-sales text.
            ReportParameter[] reportParameters = new ReportParameter[16]
            {
                new ReportParameter("Title",Loc.P("Print.Title.CustomerStatement")),
                new ReportParameter("Name", CMP_Customers.Text),
                new ReportParameter("FromDate", TXT_From.Text),
                new ReportParameter("ToDate", TXT_To.Text),
                new ReportParameter("Date", DateTime.Now.ToShortDateString()),
                new ReportParameter("Phone", profile.Phone),
                new ReportParameter("Cmp_Name", ""),
                new ReportParameter("Cmp_Address", profile.Address),
                new ReportParameter("Cmp_Phone", profile.Phone),
                new ReportParameter("ImagePath", "file:///" + profile.ImagePath),
                new ReportParameter("Return", txt_RecallSales.Text.ToString()),
                new ReportParameter("PaidReturn", ""),
                new ReportParameter("TotalBills", txt_TotalSales.Text.ToString()),
                new ReportParameter("PaidCust", txt_PaidSales.Text.ToString()),
                new ReportParameter("TotalPaid", txt_PaidSales.Text.ToString()),
                new ReportParameter("RasedNow", txt_TotalSales.Text.ToString())
            };
            // The data set name passed with `data2` has to match the data set the report file
            // declares.
            new RDCLDirectPrint((CHK_A4.IsChecked ?? false) ? "kashf8Cm.rdlc" : "kashf8Cm.rdlc", "DafterToDaysDS", data2, reportParameters).Print();
        }
        #endregion

        private void CMP_Sanad_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
        /// <summary>
        /// Shows every loaded row, ignoring the date range; `data2` and the totals are not changed.
        /// </summary>
        private void showAllData(object sender, RoutedEventArgs e)
        {
            MyBills.ItemsSource = CollectionViewSource.GetDefaultView(data);
        }

        /// <summary>
        /// Looks first for a sales return whose RelativeIndex equals the id, then for one whose own
        /// ID equals it, and returns null when neither exists or the id is null. It queries the
        /// shared My.Entities context rather than a short-lived one.
        /// </summary>
        private BillSalesReturns FindReturnDoc(int? billId)
        {
            if (!billId.HasValue) return null;
            var result = My.Entities.BillSalesReturnss.FirstOrDefault(q => q.RelativeIndex == billId);
            if (result == null)
                result = My.Entities.BillSalesReturnss.FirstOrDefault(q => q.ID == billId);
            return result;
        }

        /// <summary>
        /// Runs on each selection change and shows the detail panel for the selected row's type:
        /// invoice items for sales invoices, return items for both return types, and no detail for
        /// the payment, opening-balance, treasury-transfer and expense types. gr_mybills spans one
        /// grid row when a detail panel is shown and two when none is.
        /// </summary>
        private void BillSelected(object sender, SelectionChangedEventArgs e)
        {
            if (sender is System.Windows.Controls.DataGrid gd && gd.SelectedItem is DaftarToDay daftar)
            {
                // The invoice lookup runs for every row type; when it finds nothing, both detail
                // panels are hidden before the type branches run.
                var doc = My.Entities.Bills.FirstOrDefault(q => q.ID == daftar.Bill_ID);
                if (doc == null)
                {
                    Gr_MBills.Visibility = Visibility.Collapsed;
                    Gr_RecallBill.Visibility = Visibility.Collapsed;
                }
                else
                {
                    BillSaleLog.ItemsSource = doc.BillItems;
                }
                // Both the sales-return type and the return-payment type open the return panel and
                // look up the return document by the row's Bill_ID.
                if (daftar.Type_Sand == "مرتجع مبيعات" || daftar.Type_Sand == "صرف مرتجع مبيعات")
                {
                    Grid.SetRowSpan(gr_mybills, 1);
                    var recallDoc = this.FindReturnDoc(daftar.Bill_ID);
                    Gr_MBills.Visibility = Visibility.Collapsed;
                    Gr_RecallBill.Visibility = Visibility.Visible;
                    if (recallDoc == null)
                    {
                        // A missing return document closes the return panel after the message,
                        // leaving neither detail panel visible.
                        System.Windows.MessageBox.Show(Loc.T("Msg.Returns.WrongInvoiceNumberOnReturn"));
                        Gr_RecallBill.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        BillSaleLog_Recall.ItemsSource = recallDoc.BillItemSalesReturnss;
                    }
                }
                else if (daftar.Type_Sand == "فاتورة مبيعات")
                {
                    Gr_MBills.Visibility = Visibility.Visible;
                    Grid.SetRowSpan(gr_mybills, 1);
                    Gr_RecallBill.Visibility = Visibility.Collapsed;
                    // A sales-invoice row with no matching Bill keeps the invoice panel visible;
                    // its items grid is left as it was.
                    if (doc == null)
                    {
                        return;
                    }
                    BillSaleLog.ItemsSource = doc.BillItems;
                }
                else if (daftar.Type_Sand == "تحصيل دفعة من عميل")
                {
                    Gr_MBills.Visibility = Visibility.Collapsed;
                    Gr_RecallBill.Visibility = Visibility.Collapsed;
                    Grid.SetRowSpan(gr_mybills, 2);
                }
                else if (daftar.Type_Sand == "رصيد أول المده")
                {
                    Gr_MBills.Visibility = Visibility.Collapsed;
                    Gr_RecallBill.Visibility = Visibility.Collapsed;
                    Grid.SetRowSpan(gr_mybills, 2);
                }
                else if (daftar.Type_Sand == "ترحيل الي الخزنة")
                {
                    Gr_MBills.Visibility = Visibility.Collapsed;
                    Gr_RecallBill.Visibility = Visibility.Collapsed;
                    Grid.SetRowSpan(gr_mybills, 2);
                }
                else if (daftar.Type_Sand == "سند مصروفات")
                {
                    Gr_MBills.Visibility = Visibility.Collapsed;
                    Gr_RecallBill.Visibility = Visibility.Collapsed;
                    Grid.SetRowSpan(gr_mybills, 2);
                }
            }
        }

        /// <summary>
        /// Shows only the rows of `data` whose Bill_ID equals the typed number, ignoring the date
        /// range.
        /// </summary>
        private void SearchBill_Click(object sender, RoutedEventArgs e)
        {
            if (txt_IDBill.Text == "")
            {
                System.Windows.MessageBox.Show(Loc.T("Msg.Dafters_V3.EnterBillNumber"));
                return;
            }
            int BillID = 0;
            try
            {
                // int.Parse throws on non-digit text or on a value outside Int32, and the catch
                // turns that into the same prompt as an empty box.
                BillID = int.Parse(txt_IDBill.Text);
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show(Loc.T("Msg.Dafters_V3.EnterBillNumber"));
                return;
            }
            // Where returns a lazily evaluated sequence over `data`; when nothing matches, the
            // grid shows no rows.
            var result = data.Where(q => q.Bill_ID == BillID);
            if (result == null)
            {
                System.Windows.MessageBox.Show(Loc.T("Msg.Dafters_V3.EnterValidBillNumber"));
                return;
            }
            MyBills.ItemsSource = result;
        }

        /// <summary>
        /// Toggles between the media panel and the main panel St_All. Both branches start both
        /// media elements, so playback runs even while the media panel is hidden.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            if (st_Media.Visibility==Visibility.Visible)
            {
                btn_E.Visibility = Visibility.Collapsed;
                st_Media.Visibility = Visibility.Collapsed;
                St_All.Visibility = Visibility.Visible;
                myMediaElement.Play();
                myMediaElement2.Play();


            }
            else
            {
                st_Media.Visibility = Visibility.Visible;
                btn_E.Visibility = Visibility.Visible;
                St_All.Visibility = Visibility.Collapsed;
                myMediaElement.Play();
                myMediaElement2.Play();
            }
        }

        /// <summary>
        /// When playback ends, the main panel returns, and both players are stopped and closed so
        /// that they release their media.
        /// </summary>
        private void media_MediaEnded(object sender, RoutedEventArgs e)
        {
            btn_E.Visibility = Visibility.Collapsed;
            st_Media.Visibility = Visibility.Collapsed;
            St_All.Visibility = Visibility.Visible;
            myMediaElement.Stop();
            myMediaElement2.Stop();
            myMediaElement.Close();
            myMediaElement2.Close();
        }

        /// <summary>
        /// Prints a detailed statement built from the rows the grid currently shows, so any type
        /// filter or bill search in effect narrows the report. The rows are split into three data
        /// sets: sold invoice items, returned items and customer payment rows.
        /// </summary>
        private void PrintDetaisBtnClick(object sender, RoutedEventArgs e)
        {
            Model.Helper.Profile profile = ProfileManagment.Load_My();
            if (profile == null)
            {
                System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Settings.SetupProfileFirst"), Loc.T("Msg.Common.Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                return;
            }
            // MyBills.Items follows the grid's current view, and OfType skips anything that is not
            // a DaftarToDay.
            IEnumerable<DaftarToDay> daftarToDays = MyBills.Items.OfType<DaftarToDay>();
            List<BillItem> saleitems = new List<BillItem>();
            List<BillItemSalesReturns> salerecallt = new List<BillItemSalesReturns>();
            List<DaftarToDay> custPayments = new List<DaftarToDay>();
            foreach (DaftarToDay daftar in daftarToDays)
            {
                // Only the sales-return type adds items here; return-payment rows are not
                // collected.
                if (daftar.Type_Sand == "مرتجع مبيعات")
                {
                    var doc = this.FindReturnDoc(daftar.Bill_ID);
                    if (doc != null)
                    {
                        salerecallt.AddRange(doc.BillItemSalesReturnss);
                    }
                }
                else if (daftar.Type_Sand == "فاتورة مبيعات")
                {
                    Bill xs = My.Entities.Bills.FirstOrDefault(q => q.ID == daftar.Bill_ID);
                    if (xs != null)
                    {
                        saleitems.AddRange(xs.BillItems);
                    }
                }
                else if (daftar.Type_Sand == "تحصيل دفعة من عميل" || daftar.Type_Sand == "تسديد دفعة لعميل")
                {
                    custPayments.Add(daftar);
                }
            }
            // Same parameter names as the summary print, but TotalPaid and RasedNow are sent empty
            // here.
            ReportParameter[] reportParameters = new ReportParameter[16]
            {
                new ReportParameter("Title",Loc.P("Print.Title.CustomerStatementDetailed")),
                new ReportParameter("Name", CMP_Customers.Text),
                new ReportParameter("FromDate", TXT_From.Text),
                new ReportParameter("ToDate", TXT_To.Text),
                new ReportParameter("Date", DateTime.Now.ToShortDateString()),
                new ReportParameter("Phone", profile.Phone),
                new ReportParameter("Cmp_Name", ""),
                new ReportParameter("Cmp_Address", profile.Address),
                new ReportParameter("Cmp_Phone", profile.Phone),
                new ReportParameter("ImagePath", "file:///" + profile.ImagePath),
                new ReportParameter("Return", txt_RecallSales.Text.ToString()),
                new ReportParameter("PaidReturn", ""),
                new ReportParameter("TotalBills", txt_TotalSales.Text.ToString()),
                new ReportParameter("PaidCust", txt_PaidSales.Text.ToString()),
                new ReportParameter("TotalPaid", ""),
                new ReportParameter("RasedNow", "")
            };
            // Each DSName has to match a data set in the chosen report; DataSet1 carries sale
            // items, DataSet2 returned items and DataSet3 payment rows.
            var pdataSources = new List<DataSetRDLCPrint>
            {
                new DataSetRDLCPrint
                {
                    DSName = "DataSet2",
                    Data = salerecallt,
                },
                new DataSetRDLCPrint
                {
                    DSName = "DataSet3",
                    Data = custPayments,
                },
                new DataSetRDLCPrint
                {
                    DSName = "DataSet1",
                    Data = saleitems,
                }
            };
            // The isA4 check box picks the A4 layout or the 8 cm layout; a null state counts as
            // unchecked.
            new RDCLDirectPrint((isA4.IsChecked ?? false) ? "kashfDetailsA4.rdlc" : "kashfDetails8Cm.rdlc", pdataSources, reportParameters).Print();
        }



        /// <summary>
        /// ShowDialog blocks until the customer dialog closes; if that dialog left a customer in
        /// `cust`, that object becomes the combo's selection.
        /// </summary>
        private void SearchCustomersBtnClick(object sender, RoutedEventArgs e)
        {
            Customers customers = new Customers();
            customers.ShowDialog();
            if (customers.cust != null)
            {
                CMP_Customers.SelectedItem = customers.cust;
            }
        }

        private void SelectionDateChanges(object sender, SelectionChangedEventArgs e)
        {
            DateTime? selectedDate = TXT_To.SelectedDate;
            if (selectedDate.HasValue)
            {
                selectedDate = TXT_From.SelectedDate;
                _ = selectedDate.HasValue;
            }
        }

        /// <summary>
        /// Filters `data` by the typed text as a prefix of the bill number: typing "12" keeps bills
        /// 12, 120 and 1234. StartsWith with an empty string matches every row, and a null Bill_ID
        /// turns into an empty string, which only empty text matches.
        /// </summary>
        private void SearchByBillTextChanged(object sender, TextChangedEventArgs e)
        {
            var result = data.Where(i => i.Bill_ID.ToString().StartsWith(txt_IDBill.Text)); ;
            MyBills.ItemsSource = result;
        }
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
        }

        private void CheckBox_Click_1(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Switches to single-day mode for today and reloads straight away, unchecking the other
        /// period boxes so that only one mode stays checked.
        /// </summary>
        private void ch_Today(object sender, RoutedEventArgs e)
        {
            ch_Year.IsChecked = false;
            ch_Monthh.IsChecked = false;
            ch_other.IsChecked = false;
            TXT_From.SelectedDate = DateTime.Today;
            // To is today at 23:59; the loaders then widen it to the whole day.
            TXT_To.SelectedDate = DateTime.Today.AddHours(23).AddMinutes(59);
            dt_1Day.SelectedDate = DateTime.Now;
            gr_Fr.Visibility = Visibility.Collapsed;
            gr_To.Visibility = Visibility.Collapsed;
            bt_From_To.Visibility = Visibility.Hidden;
            gr_1day.Visibility = Visibility.Visible;
            // Reloads through the same handler as the load button, which also needs a selected
            // customer.
            Btn_LoadData_Click(null, null);
        }

        /// <summary>
        /// Sets the range to 1 January through 31 December of the current year and shows the range
        /// controls. Nothing is loaded until the load button is pressed.
        /// </summary>
        private void ch_Year_Click(object sender, RoutedEventArgs e)
        {
            ch_Monthh.IsChecked = false;
            ch_Totady.IsChecked = false;
            ch_other.IsChecked = false;
            DateTime today = DateTime.Today;
            TXT_From.SelectedDate = new DateTime(today.Year, 1, 1);
            TXT_To.SelectedDate = new DateTime(today.Year, 12, 31);
            bt_From_To.Visibility = Visibility.Visible;
            gr_Fr.Visibility = Visibility.Visible;
            gr_To.Visibility = Visibility.Visible;
            gr_1day.Visibility = Visibility.Collapsed;
        }
        #region الفترة و التاريخبن
        /// <summary>
        /// Sets the range to the current month and reloads at once.
        /// </summary>
        private void ch_Month_Click(object sender, RoutedEventArgs e)
        {
            ch_Totady.IsChecked = false;
            ch_Year.IsChecked = false;
            ch_other.IsChecked = false;
            DateTime month = DateTime.Today;
            TXT_From.SelectedDate = new DateTime(month.Year, month.Month, 1);
            // The upper bound is the first day of the next month at 23:59, e.g. March gives 1
            // April 23:59. Because Btn_LoadData_Click compares q.Time.Date against it, rows dated
            // 1 April are kept.
            TXT_To.SelectedDate = new DateTime(month.Year, month.Month, 1).AddMonths(1).AddHours(23).AddMinutes(59);
            bt_From_To.Visibility = Visibility.Collapsed;
            gr_Fr.Visibility = Visibility.Visible;
            gr_To.Visibility = Visibility.Visible;
            gr_1day.Visibility = Visibility.Collapsed;
            Btn_LoadData_Click(null, null);
        }

        private void txt_1Day_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Handles a new date in the single-day picker. It reloads `data`, filters it to that day,
        /// and then calls LoadData, which filters again from the picker text and fills the totals.
        /// </summary>
        private void dt_1Day_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {

            using (MatrixEntities entity = new MatrixEntities())
            {
                DbSet<DaftarToDay> daftarToDays = entity.DaftarToDays;
                data = new List<DaftarToDay>(daftarToDays.Where((DaftarToDay q) => q.Type_Sand != "رصيد مبيعات"));
                MyBills.ItemsSource = CollectionViewSource.GetDefaultView(data);
                data2 = data;
                // These today/now values are overwritten a few lines below by the chosen day.
                TXT_From.SelectedDate = DateTime.Today;
                TXT_To.SelectedDate = DateTime.Now;
            }
            // Value requires the picker to hold a date; the end bound is that day's 23:59:59.100.
            DateTime from = dt_1Day.SelectedDate.Value;
            var to = from;
            to = to.AddHours(23).AddMinutes(59).AddSeconds(59).AddMilliseconds(100);
            // LoadData reads TXT_From.Text and TXT_To.Text, so both pickers are set to the chosen
            // day before it runs.
            TXT_From.SelectedDate = from;
            TXT_To.SelectedDate = from;
            data2 = data.Where((DaftarToDay q) => q.Time.Date >= from && q.Time.Date <= to).ToList();
            MyBills.ItemsSource = CollectionViewSource.GetDefaultView(data2);
            LoadData();
        }

        /// <summary>
        /// Shows the range controls and keeps whatever dates the pickers already hold, so the user
        /// can edit them and then load.
        /// </summary>
        private void ch_other_Click(object sender, RoutedEventArgs e)
        {
            ch_Totady.IsChecked = false;
            ch_Year.IsChecked = false;
            ch_Monthh.IsChecked = false;
            bt_From_To.Visibility = Visibility.Visible;
            gr_Fr.Visibility = Visibility.Visible;
            gr_To.Visibility = Visibility.Visible;
            gr_1day.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region طباعة الحساب
        /// <summary>
        /// Prints a document for the selected row according to its type: a payment receipt for
        /// supplier payments and customer collections, or the invoice for sales and purchase
        /// invoices. Any other type prints nothing.
        /// </summary>
        private void Button_Click_16(object sender, RoutedEventArgs e)
        {
            if (MyBills.SelectedItem is DaftarToDay row)
            {
                if (row.Type_Sand == "تسديد دفعة للمورد")
                {
                    // Supplier payment rows find their supplier by XCode matched to CodeSup. No
                    // receipt is printed when no supplier has that code.
                    Supplier sup = My.Entities.Suppliers.FirstOrDefault(q => q.CodeSup == row.XCode);
                    if (sup == null)
                    {
                        return;
                    }
                    printPayment(row, sup.CurrentWallet, sup.CurrentWalletRep);
                }
                else if (row.Type_Sand == "تحصيل دفعة من عميل")
                {
                    // Customer collections find their customer by CodeCust matched to XCode, and
                    // nothing prints when no customer has that code.
                    Customer cust = My.Entities.Customers.FirstOrDefault(q => q.CodeCust == row.XCode);
                    if (cust == null)
                    {
                        return;
                    }
                    printPayment(row, cust.CurrentWallet, cust.CurrentWalletRep);
                }
                else if (row.Type_Sand == "فاتورة مبيعات")
                {
                    this.pritnSalesBill(row.Bill_ID);
                }
                else if (row.Type_Sand == "فاتورة مشتريات")
                {
                    this.pritnPurBill(row.Bill_ID);
                }
            }
        }

        /// <summary>
        /// Prints one sales invoice by id from the shared context. It warns and stops when the
        /// invoice or the profile is missing.
        /// </summary>
        private void pritnSalesBill(int? BillId)
        {
            var docM = My.Entities.Bills.FirstOrDefault(i => i.ID == BillId);
            if (docM == null)
            {
                System.Windows.MessageBox.Show(Loc.T("Msg.Reports.InvoiceNotFound"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            Model.Helper.Profile profile = ProfileManagment.Load_My();
            if (profile == null)
            {
                System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Settings.SetupProfileFirst"), Loc.T("Msg.Common.Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                return;
            }
            // Total is the sum of Price × Amount over the items before discount, while
            // TotalAfterDis sends the stored TotalPrice.
            decimal total = docM.BillItems.Sum((BillItem q) => q.Price * q.Amount);
            // The unpaid part of this invoice. The "OldTotal" report parameter adds it to the
            // customer's CurrentWallet for the printed balance.
            decimal remain = docM.TotalPrice - docM.PaidPrice;
            // The names have to match the report file, and several carry other data than the name
            // suggests: TaxNum holds the invoice ID, To_Address the logged-in username, To_Phone
            // the discount and To_Email the customer code. For example, TotalPrice 500, PaidPrice
            // 300 and CurrentWallet 1000 give Remain 200.0 and OldTotal 1200.0.
            ReportParameter[] reportParameters = new ReportParameter[20]
            {
                        new ReportParameter("Title",Loc.P("Print.Title.SalesInvoice")),
                        new ReportParameter("Cmp_Name", profile.Name),
                        new ReportParameter("ImagePath", "file:///" + profile.ImagePath),
                        new ReportParameter("Cmp_Address", profile.Address),
                        new ReportParameter("Cmp_City",""),
                        new ReportParameter("Cmp_Phone", profile.Phone),
                        new ReportParameter("TaxNum", docM.ID.ToString()),
                        new ReportParameter("Date", docM.Time.ToString()),
                        new ReportParameter("BarCode", " "),
                        new ReportParameter("To_Name", docM.Customer?.Name.ToString() ?? ""),
                        new ReportParameter("To_Address", My.Account.Username.ToString()),
                        new ReportParameter("To_Phone", docM.Discount.ToString("F1")),
                        new ReportParameter("To_Email", docM.Customer?.CodeCust.ToString() ?? ""),
                        new ReportParameter("Paid", docM.PaidPrice.ToString("F1")),
                        new ReportParameter("Remain", remain.ToString("F1")),
                        new ReportParameter("TotalAfterDis", docM.TotalPrice.ToString("F1")),
                        new ReportParameter("Total", total.ToString("F1")),
                        new ReportParameter("Footer", profile.Footer),
                        new ReportParameter("OldTotal", ((docM.Customer?.CurrentWallet ?? 0) + remain).ToString("F1")),
                        new ReportParameter("RasedNow", docM.Customer?.CurrentWalletRep ?? "")
            };
            // The A4 layout or the 8 cm layout is picked by CHK_A4, and the invoice's items fill
            // DataSet1.
            new RDCLDirectPrint((CHK_A4.IsChecked ?? false) ? "BillsA4.rdlc" : "Bills8Cm.rdlc", "DataSet1", docM.BillItems, reportParameters).Print();
        }

        /// <summary>
        /// Prints one purchase invoice with the same parameter layout as the sales invoice, filled
        /// from the supplier and the BillItemSupliers items.
        /// </summary>
        private void pritnPurBill(int? BillId)
        {
            var docM = My.Entities.BillSupliers.FirstOrDefault(i => i.ID == BillId);
            if (docM == null)
            {
                System.Windows.MessageBox.Show(Loc.T("Msg.Reports.InvoiceNotFound"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            Model.Helper.Profile profile = ProfileManagment.Load_My();
            if (profile == null)
            {
                System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Settings.SetupProfileFirst"), Loc.T("Msg.Common.Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                return;
            }
            decimal total = docM.BillItemSupliers.Sum((BillItemSuplier q) => q.Price * q.Amount);
            decimal remain = docM.TotalPrice - docM.PaidPrice;
            ReportParameter[] reportParameters = new ReportParameter[20]
            {
                        new ReportParameter("Title",Loc.P("Print.Title.PurchaseInvoice")),
                        new ReportParameter("Cmp_Name", profile.Name),
                        new ReportParameter("ImagePath", "file:///" + profile.ImagePath),
                        new ReportParameter("Cmp_Address", profile.Address),
                        new ReportParameter("Cmp_City",""),
                        new ReportParameter("Cmp_Phone", profile.Phone),
                        new ReportParameter("TaxNum", docM.ID.ToString()),
                        new ReportParameter("Date", docM.Time.ToString()),
                        new ReportParameter("BarCode", " "),
                        new ReportParameter("To_Name", docM.Supplier.Name.ToString()),
                        new ReportParameter("To_Address", My.Account.Username.ToString()),
                        new ReportParameter("To_Phone", docM.Discount.ToString("F1")),
                        new ReportParameter("To_Email", docM.Supplier.CodeSup.ToString()),
                        new ReportParameter("Paid", docM.PaidPrice.ToString("F1")),
                        new ReportParameter("Remain", remain.ToString("F1")),
                        new ReportParameter("TotalAfterDis", docM.TotalPrice.ToString("F1")),
                        new ReportParameter("Total", total.ToString("F1")),
                        new ReportParameter("Footer", profile.Footer),
                        new ReportParameter("OldTotal", (docM.Supplier.CurrentWallet + remain).ToString("F1")),
                        new ReportParameter("RasedNow", docM.Supplier.CurrentWalletRep)
            };
            new RDCLDirectPrint((CHK_A4.IsChecked ?? false) ? "BillsA4.rdlc" : "Bills8Cm.rdlc", "DataSet1", docM.BillItemSupliers, reportParameters).Print();
        }

        /// <summary>
        /// Prints a payment receipt for a ledger row. `wallet` and `walletRep` come from the
        /// matched supplier or customer, and the Date parameter is the time of printing, not the
        /// row's time.
        /// </summary>
        private void printPayment(DaftarToDay daftar, decimal wallet, string walletRep)
        {
            Model.Helper.Profile profile = ProfileManagment.Load_My();
            if (profile == null)
            {
                System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Settings.SetupProfileFirst"), Loc.T("Msg.Common.Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                return;
            }
            ReportParameter[] reportParameters = new ReportParameter[9]
            {
                        new ReportParameter("ImagePath", "file:///" + profile.ImagePath),
                        new ReportParameter("TaxNum", daftar.Bill_ID.ToString()),
                        new ReportParameter("Date", DateTime.Now.ToString()),
                        new ReportParameter("To_Name", daftar.NameX),
                        new ReportParameter("To_Address", ""),
                        new ReportParameter("To_Phone", ""),
                        new ReportParameter("Code", (wallet -daftar.Paid).ToString("F2")),
                        new ReportParameter("Paid", daftar.Paid.ToString()),
                        new ReportParameter("Cmp_City", walletRep)
            };
            // The report gets an empty Bill list as its "Sales" data set, so every printed value
            // comes from the parameters.
            new RDCLDirectPrint((CHK_A4.IsChecked ?? false) ? "PaymentA4.rdlc" : "Payment.rdlc", "Sales", new List<Bill>(), reportParameters).Print();
        }
        #endregion


        #region المبيعات الاكثر مبيعا

        /// <summary>
        /// Reads every BillItem through the shared context into memory; LoadSalesData then filters
        /// by the invoice's time.
        /// </summary>
        private void LoadAllBillItems()
        {
            allBillItems = My.Entities.BillItems.ToList();
        }

        /// <summary>
        /// Builds the best-seller table for the picker date range, groups sold items by menu entry
        /// and shows them in dg2_Copy1 in place of the ledger grid.
        /// </summary>
        private void LoadSalesData()
        {
            LoadAllBillItems();
            // The finally block hides the indicator again on every exit, including the early
            // returns.
            LoadingIndicator.Visibility = Visibility.Visible;
            try
            {
                gr_mybills.Visibility = Visibility.Collapsed;
                dg2_Copy1.Visibility = Visibility.Visible;
                if (!TXT_From.SelectedDate.HasValue || !TXT_To.SelectedDate.HasValue)
                {
                    System.Windows.MessageBox.Show(Loc.T("Msg.Reports.SelectValidDates"));
                    return;
                }
                // The window covers whole days. For example, 5 to 7 March covers 5 March 00:00 up
                // to but not including 8 March 00:00.
                DateTime fromDate = TXT_From.SelectedDate.Value.Date;
                DateTime toDate = TXT_To.SelectedDate.Value.Date.AddDays(1.0);
                IEnumerable<BillItem> filteredBillItemsSAle = allBillItems.Where((BillItem z) => z.OwnerBill != null && z.OwnerBill.Time >= fromDate && z.OwnerBill.Time < toDate);
                // When no items fall in the range, dg2_Copy1 keeps whatever it showed before.
                if (filteredBillItemsSAle.Count() == 0)
                {
                    return;
                }
                // Groups keyed by TheMenu.ID, so items pointing to the same menu entry through
                // different objects still land in one group; items without TheMenu are left out.
                Dictionary<int, TempSoldProducts> temp = new Dictionary<int, TempSoldProducts>();
                foreach (BillItem bi in filteredBillItemsSAle)
                {
                    if (bi.TheMenu != null)
                    {
                        var tid = bi.TheMenu.ID;
                        if (!temp.TryGetValue(tid, out var val))
                        {
                            temp[tid] = val = new TempSoldProducts { them = bi.TheMenu };
                        }
                        val.Sold.Add(bi);
                    }
                }
                // Sorted by total quantity, largest first: a menu entry sold in amounts 3 and 2 (5
                // in all) comes before one sold once in amount 4.
                var totalsoldordered = temp.Values.OrderByDescending(x => x.TotalSoldAmount).ToList();
                dg2_Copy1.ItemsSource = totalsoldordered;
                return;
            }
            catch (Exception ex)
            {
                // The message shows both the exception message and its stack trace.
                System.Windows.MessageBox.Show(Loc.F("Msg.Dafters_V3.LoadError", ex.Message) + "\n" + Loc.F("Msg.Dafters_V3.LoadErrorDetails", ex.StackTrace));
            }
            finally
            {
                LoadingIndicator.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// One row of the best-seller table, holding a menu entry and the BillItems sold for it.
        /// LoadSalesData sets only `them` and adds to Sold, so Prod and Grou stay null there, which
        /// makes Name and NameGro null and Id and IdG 0.
        /// </summary>
        public class TempSoldProducts : INotifyPropertyChanged
        {
            public TheMenu them { get; set; }
            private Product prod;
            public Product Prod
            {
                get { return prod; }
                set
                {
                    // Notifies only on an actual change, and also raises the properties derived
                    // from Prod so that bound columns refresh.
                    if (prod != value)
                    {
                        prod = value;
                        OnPropertyChanged("Prod");
                        OnPropertyChanged("Name");
                        OnPropertyChanged("Id");
                    }
                }
            }
            private Group grou;
            public Group Grou
            {
                get { return grou; }
                set
                {
                    // Same pattern as Prod: a change of group also refreshes NameGro and IdG.
                    if (grou != value)
                    {
                        grou = value;
                        OnPropertyChanged("Grou");
                        OnPropertyChanged("NameGro");
                        OnPropertyChanged("IdG");
                    }
                }
            }
            public string NameGro => Grou?.Type_Group;
            public string Name => Prod?.Name;
            public int Id => Prod?.ID??0;
            public int IdG => Grou?.ID ?? 0;
            /// <summary>
            /// Recomputed from Sold on every read; the sort in LoadSalesData sums each group again
            /// for each comparison.
            /// </summary>
            public decimal TotalSoldAmount => Sold.Sum((BillItem x) => x.Amount);
            public decimal TotalSoldValue => Sold.Sum((BillItem x) => x.Total);
            public event PropertyChangedEventHandler PropertyChanged;
            protected void OnPropertyChanged(string propertyName)
            {
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
            /// <summary>
            /// Created once per instance and never replaced, so callers add to it rather than
            /// assign it.
            /// </summary>
            public List<BillItem> Sold { get; } = new List<BillItem>();

        }


        /// <summary>
        /// Filters the ledger by the Tag of the chosen combo item. "All" shows `data2`; each listed
        /// type shows the `data2` rows whose Type_Sand equals the tag exactly; the best-seller tag
        /// switches to LoadSalesData. Any other tag changes nothing.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is System.Windows.Controls.ComboBox cmb)
            if (cmb.SelectedItem is ComboBoxItem comboBoxItem)
            {
                    string type = comboBoxItem.Tag.ToString();
                    // Before the first load `data2` is null, so no choice, not even the
                    // best-seller view, has any effect.
                    if (data2 == null)
                    {
                        return;
                    }
                    if (type == "All")
                    {
                        // Binds the list itself, not its default view as the loaders do, and
                        // brings the ledger grid back in place of the best-seller grid.
                        MyBills.ItemsSource = data2;
                        gr_mybills.Visibility = Visibility.Visible;
                        dg2_Copy1.Visibility = Visibility.Collapsed;
                        return;
                    }
                    if (type == "فاتورة مبيعات")
                    {
                        List<DaftarToDay> t1 = (from t in data2
                                                where t.Type_Sand == type
                                                select t).ToList();
                        MyBills.ItemsSource = t1;
                        gr_mybills.Visibility = Visibility.Visible;
                        dg2_Copy1.Visibility = Visibility.Collapsed;
                        return;
                    }
                    if (type == "فاتورة مشتريات")
                    {
                        List<DaftarToDay> t0 = (from t in data2
                                                where t.Type_Sand == type
                                                select t).ToList();
                        MyBills.ItemsSource = t0;
                        gr_mybills.Visibility = Visibility.Visible;
                        dg2_Copy1.Visibility = Visibility.Collapsed;
                        return;
                    }
                    if (type == "سند مصروفات")
                    {
                        List<DaftarToDay> t2 = (from t in data2
                                                where t.Type_Sand == type
                                                select t).ToList();
                        MyBills.ItemsSource = t2;
                        gr_mybills.Visibility = Visibility.Visible;
                        dg2_Copy1.Visibility = Visibility.Collapsed;
                        return;
                    }
                    if (type == "تكاليف خدمة")
                    {
                        List<DaftarToDay> t3 = (from t in data2
                                                where t.Type_Sand == type
                                                select t).ToList();
                        MyBills.ItemsSource = t3;
                        gr_mybills.Visibility = Visibility.Visible;
                        dg2_Copy1.Visibility = Visibility.Collapsed;
                        return;
                    }
                    if (type == "مرتجع مبيعات")
                    {
                        List<DaftarToDay> t4 = (from t in data2
                                                where t.Type_Sand == type
                                                select t).ToList();
                        MyBills.ItemsSource = t4;
                        gr_mybills.Visibility = Visibility.Visible;
                        dg2_Copy1.Visibility = Visibility.Collapsed;
                        return;
                    }
                    if (type == "مرتجع مشتريات")
                    {
                        List<DaftarToDay> t5 = (from t in data2
                                                where t.Type_Sand == type
                                                select t).ToList();
                        MyBills.ItemsSource = t5;
                        gr_mybills.Visibility = Visibility.Visible;
                        dg2_Copy1.Visibility = Visibility.Collapsed;
                        return;
                    }
                    // The best-seller view reads its range from the pickers and all bill items,
                    // not from `data2`.
                    if (type == "المبيعات الأكثر مبيعا")
                    {
                        LoadSalesData();
                        return;
                    }
                }
        }
        #endregion
    }
}
