/*
 * Statistics window that totals ledger rows (DaftarToDays), bills, bill changes, stock links and
 * tables for a chosen time range, and writes each result as formatted text into named controls.
 * The constructor loads the entity sets into their Local caches, fills the figures that do not
 * depend on a range, then runs the "today" handler. Each range button sets TXT_From and TXT_To,
 * then calls LoadData_1 and then LoadData. LoadData_1 fills the treasury and profit summary and,
 * through ComputeExtras, the KPI, channel, top-item and table panels. LoadData fills the sales,
 * purchase, expense, bill-change and delivery figures. Apart from the Configs lookup, all totals
 * are computed in memory over the Local collections, so they only see rows that were loaded or
 * tracked by the shared context.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using Newtonsoft.Json;
using QuateFen.Model;
namespace QuateFen.Windows.Statistics
{
    public partial class Statistics_A : Window
    {
        /// <summary>A row shown in the top items list.</summary>
        private class TopRow { public string Name { get; set; } public double BarWidth { get; set; } public string Info { get; set; } }

        /// <summary>
        /// Ledger rows. The constructor sets this to every loaded row, and each range handler
        /// replaces it with the rows whose Time falls inside the current inclusive range.
        /// </summary>
        private List<DaftarToDay> data;

        /// <summary>
        /// The Load calls must run before any query below, because every later query reads the
        /// in-memory Local collections rather than querying the database.
        /// </summary>
        public Statistics_A()
        {
            InitializeComponent();

            My.Entities.DaftarToDays.Load();
            My.Entities.Bills.Load();
            My.Entities.BillItems.Load();
            My.Entities.BillChanges.Load();
            My.Entities.Suppliers.Load();
            My.Entities.Customers.Load();
            My.Entities.Stores.Load();
            My.Entities.Products.Load();
            My.Entities.Stores_Products.Load();
            My.Entities.Tabless.Load();
            My.Entities.RasedEs.Load();

            // Reference point for the product-age count: a product counts as old when its DateAdd
            // date is strictly earlier than the date 30 days before now.
            var oldDate = DateTime.Now.AddDays(-30);
            // Counts stock links of old products, leaving out every link whose store ID is 7. The
            // same store is left out of the zero-amount count below.
            List<Store_Product_Connector> q = (from z in My.Entities.Stores_Products.Local
                                               where z.Store.ID != 7 && z.Product.DateAdd.Date < oldDate.Date
                                               select z).ToList();
            List<Store_Product_Connector> qZeroAmount = (from z in My.Entities.Stores_Products.Local
                                                         where z.Store.ID != 7 && z.Amount == 0
                                                         select z).ToList();

            // Both counts are fixed at window creation and are not refreshed by the range buttons.
            txt_ItemsNotE.Text = qZeroAmount.Count.ToString();
            txt_NotSmallS.Text = q.Count.ToString();

            // The != 0 filter does not change the sum, because zero wallets add nothing. The
            // result is the net of all customer wallets, and the label shows it negated.
            var owedByCust = (from x in My.Entities.Customers.Local
                              where x.CurrentWallet != 0
                              select x.CurrentWallet).Sum();

            // Only negative supplier wallets are summed, and the sum is negated to give a positive
            // figure. For example, wallets -50, -20 and 30 give -70, which is shown as 70.00.
            var owedToSuppliers = (from x in My.Entities.Suppliers.Local
                               where x.CurrentWallet < 0
                               select x.CurrentWallet).Sum() * -1;

            PRemain.Text = owedToSuppliers.ToString("F2");
            salesRemain.Text = (owedByCust * -1).ToString("F2");

            // Sets the window's XmlLanguage, which WPF uses for binding culture and text
            // rendering. The explicit ToString("F2") calls in this class are not affected by it.
            Language = XmlLanguage.GetLanguage(My.MyLanguage);
            DataContext = this;
            // Takes a snapshot of all ledger rows loaded so far, with no date filter.
            data = My.Entities.DaftarToDays.Local.ToList();
            // Runs the "today" range as the initial view. Any exception is discarded, so the
            // window still opens with whatever fields were filled before the failure.
            try
            {
                Button_Click_3(null, null);
            }
            catch (Exception) { }
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Recomputes the sales, purchase, expense, bill-change and delivery figures for the
        /// inclusive range [TXT_From.Value, TXT_To.Value]. Each total filters the ledger by an
        /// exact Type_Sand string, and an empty match sums to zero.
        /// </summary>
        void LoadData()
        {
            var CS = My.CurrentShift;
            var user = My.Account;

            // Copies the Local cache into a list, so the many filters below run over a fixed
            // snapshot.
            var localList = My.Entities.DaftarToDays.Local.ToList();

            // Sales invoices ("فاتورة مبيعات") are summed three times over the same filter:
            // invoice Amount, Profit and Paid.
            var totalSalesFrom = (from x in localList.Where(x => x.Type_Sand == "فاتورة مبيعات" && x.Time >= TXT_From.Value && x.Time <= TXT_To.Value)
                                  select x.Amount).Sum();

            var totalPrfitFrom = (from x in localList.Where(x => x.Type_Sand == "فاتورة مبيعات" && x.Time >= TXT_From.Value && x.Time <= TXT_To.Value)
                                  select x.Profit).Sum();

            var totalPaidFrom = (from x in localList.Where(x => x.Type_Sand == "فاتورة مبيعات" && x.Time >= TXT_From.Value && x.Time <= TXT_To.Value)
                                 select x.Paid).Sum();
            // Amount still unpaid on sales invoices in the range. For example, sales of 1000 with
            // 700 paid give 300.00.
            var rd = totalSalesFrom - totalPaidFrom;
            salesRemainDt_From.Text = rd.ToString("F2");
            txt_TotalPrfit.Text = totalPrfitFrom.ToString("F2");
            salesTotal.Text = totalSalesFrom.ToString("F2");
            salesPaid.Text = totalPaidFrom.ToString("F2");

            // Sales returns ("مرتجع مبيعات") are summed by Amount. LoadData_1 writes the same
            // total into salesreturnAmount with the same formula.
            var totalRS = (from x in localList.Where(x => x.Type_Sand == "مرتجع مبيعات" && x.Time >= TXT_From.Value && x.Time <= TXT_To.Value)
                           select x.Amount).Sum();
            salesreturnAmount.Text = totalRS.ToString("F2");
            var totalRSByO = (from x in localList.Where(x => x.Type_Sand == "صرف مرتجع مبيعات" && x.Time >= TXT_From.Value && x.Time <= TXT_To.Value)
                              select x.Amount).Sum();

            var SandRecord = (from x in localList.Where(x => x.Type_Sand == "تحصيل دفعة من عميل" && x.Time >= TXT_From.Value && x.Time <= TXT_To.Value)
                              select x.Amount).Sum();
            var MinusRecord = totalPaidFrom + SandRecord - totalRSByO;

            // Purchase invoices ("فاتورة مشتريات") give the purchase total and the amount paid on
            // them. Purchase returns give PReturn.
            var totalPurchases = (from x in localList.Where(x => x.Type_Sand == "فاتورة مشتريات" && x.Time >= TXT_From.Value && x.Time <= TXT_To.Value)
                                  select x.Amount).Sum();

            PTotal.Text = totalPurchases.ToString("F2");

            var totalPaid = (from x in localList.Where(x => x.Type_Sand == "فاتورة مشتريات" && x.Time >= TXT_From.Value && x.Time <= TXT_To.Value)
                             select x.Paid).Sum();

            PPaid.Text = totalPaid.ToString("F2");

            var totalReturn = (from x in localList.Where(x => x.Type_Sand == "مرتجع مشتريات" && x.Time >= TXT_From.Value && x.Time <= TXT_To.Value)
                               select x.Amount).Sum();

            PReturn.Text = totalReturn.ToString("F2");

            var totalRSToSup = (from x in localList.Where(x => x.Type_Sand == "صرف مرتجع مشتريات" && x.Time >= TXT_From.Value && x.Time <= TXT_To.Value)
                                select x.Amount).Sum();

            var SandSupRecord = (from x in localList.Where(x => x.Type_Sand == "تسديد دفعة للمورد" && x.Time >= TXT_From.Value && x.Time <= TXT_To.Value)
                                 select x.Amount).Sum();
            var MinusSupRecord = totalPaid - SandSupRecord + totalRSToSup;

            // Transfers to the treasury. This query stays deferred until total_convertToCash sums
            // it.
            var convertToCash = from x in localList.Where(x => x.Type_Sand == "ترحيل الي الخزنة" && x.Time >= TXT_From.Value && x.Time <= TXT_To.Value)
                                select x.Amount;
            // The treasury opening balance has no date filter, so every opening-balance row counts
            // whatever range is selected.
            var rasedALwl = (from x in localList.Where(x => x.Type_Sand == "رصيد إفتتاحي للخزنة")
                             select x.Amount).Sum();

            var total_convertToCash = (from x in convertToCash
                                       select x).Sum();

            // LoadData_1 also writes this field with the same filter. Callers run LoadData second,
            // so the value written here is the one left on screen.
            txt_TotalConvert_Rased.Text = total_convertToCash.ToString("F2");
            txt_StartRasedE.Text = rasedALwl.ToString("F2");

            // Expense vouchers in the range. Expense1 and Expense2 are the subsets whose
            // Description exactly equals the administrative or operating text. Vouchers with any
            // other description only count toward TotalExpenses.
            var total_Expenses = (from x in localList.Where(x => x.Type_Sand == "سند مصروفات" && x.Time >= TXT_From.Value && x.Time <= TXT_To.Value)
                                  select x.Amount).Sum();
            var total_Expense1 = (from x in localList.Where(x => x.Type_Sand == "سند مصروفات" && x.Description == "مصروفات إدارية" && x.Time >= TXT_From.Value && x.Time <= TXT_To.Value)
                                  select x.Amount).Sum();
            var total_Expense2 = (from x in localList.Where(x => x.Type_Sand == "سند مصروفات" && x.Description == "مصروفات تشغيلية" && x.Time >= TXT_From.Value && x.Time <= TXT_To.Value)
                                  select x.Amount).Sum();

            TotalExpenses.Text = total_Expenses.ToString("F2");
            Expense1.Text = total_Expense1.ToString("F2");
            Expense2.Text = total_Expense2.ToString("F2");

            // Reloads BillChanges from the database before filtering. A change is assigned to the
            // range by its owning bill's Time, not by the time of the change itself.
            My.Entities.BillChanges.Load();
            var changes = My.Entities.BillChanges.Local.Where(x => x.OwnerBill.Time >= TXT_From.Value && x.OwnerBill.Time <= TXT_To.Value).ToList();

            // Additions match either of two exact Description spellings. Amount sums quantities
            // and Total sums prices.
            var amountAdd = changes.Where(i => i.Description == "اضافة كمية" || i.Description == "أضافة جديدة").Sum(i => i.Amount);
            var priceAdd = changes.Where(i => i.Description == "اضافة كمية" || i.Description == "أضافة جديدة").Sum(i => i.Total);

            // Removals cover quantity reductions and deletions, again matched by exact Description
            // text.
            var amountRem = changes.Where(i => i.Description == "تقليل الكمية" || i.Description == "حذف").Sum(i => i.Amount);
            var priceRem = changes.Where(i => i.Description == "تقليل الكمية" || i.Description == "حذف").Sum(i => i.Total);

            TotalChangedAmountRemoved.Text = amountRem.ToString("F2");
            TotalChangedPriceRemoved.Text = priceRem.ToString("F2");
            TotalChangedAmountAdded.Text = amountAdd.ToString("F2");
            TotalChangedPriceAdded.Text = priceAdd.ToString("F2");

            // Bills are reloaded too. Delivery orders in the range are counted and their PaidPrice
            // summed. The Where stays deferred, so Count and Sum each enumerate Local again.
            My.Entities.Bills.Load();
            var deliveryFromTo = My.Entities.Bills.Local.Where(x => x.OrderType == QuateFen.Model.OrderTypes.Delivery && x.Time >= TXT_From.Value && x.Time <= TXT_To.Value);
            TotalDeliveryCount.Text = deliveryFromTo.Count().ToString();
            TotalDelivery.Text = deliveryFromTo.Sum(i => i.PaidPrice).ToString("F2");
        }

        /// <summary>
        /// Fills the KPI, channel, top-item, table and stock panels. Everything inside the try
        /// shares one range captured at the start. Any exception stops the remaining panels without
        /// a message, and ApplyBusinessType still runs afterwards because it sits outside the try.
        /// </summary>
        private void ComputeExtras()
        {
            try
            {
                var from = TXT_From.Value;
                var to = TXT_To.Value;
                var billsInRange = My.Entities.Bills.Local.Where(b => b.Time >= from && b.Time <= to).ToList();
                // Average check is the total divided by the count, shown with no decimals. For
                // example, 3 bills totalling 450 show 150. With no bills the text is "0", so the
                // division never runs.
                int orderCount = billsInRange.Count;
                decimal orderTotal = billsInRange.Sum(b => b.TotalPrice);
                kpi_Orders.Text = orderCount.ToString();
                kpi_AvgCheck.Text = orderCount > 0 ? (orderTotal / orderCount).ToString("F0") : "0";

                // Splits the range's TotalPrice by order type. Bills of any other OrderType count
                // in kpi_Orders but in none of the three channels.
                decimal dine = billsInRange.Where(b => b.OrderType == OrderTypes.InPlace).Sum(b => b.TotalPrice);
                decimal take = billsInRange.Where(b => b.OrderType == OrderTypes.Takeaway).Sum(b => b.TotalPrice);
                decimal deli = billsInRange.Where(b => b.OrderType == OrderTypes.Delivery).Sum(b => b.TotalPrice);
                ch_DineIn.Text = dine.ToString("F2"); ch_Takeaway.Text = take.ToString("F2"); ch_Delivery.Text = deli.ToString("F2");
                // The largest channel sets the full bar length. For example, dine-in 200, takeaway
                // 100 and delivery 0 give bar widths 170, 85 and 6.
                decimal maxCh = Math.Max(dine, Math.Max(take, deli));
                SetBar(bar_DineIn, dine, maxCh); SetBar(bar_Takeaway, take, maxCh); SetBar(bar_Delivery, deli, maxCh);

                // Flattens every bill's items, drops null or unnamed items, groups them by exact
                // Name, sums Amount per name and keeps the five largest quantities.
                var topItems = billsInRange.SelectMany(b => b.BillItems).Where(x => x != null && x.Name != null)
                    .GroupBy(x => x.Name).Select(g => new { Name = g.Key, Qty = g.Sum(x => x.Amount) })
                    .OrderByDescending(x => x.Qty).Take(5).ToList();
                // Falls back to 1 when no items exist, which keeps Max from throwing on an empty
                // list.
                decimal maxQty = topItems.Count > 0 ? topItems.Max(x => x.Qty) : 1;
                // Scales each bar like SetBar, with 170 for the top item and at least 6. For
                // example, a quantity of 10 against a maximum of 40 gives 42.5. Info formats the
                // quantity with up to two decimals through the localized QtyUnit pattern.
                var topRows = topItems.Select(x => new TopRow
                {
                    Name = x.Name,
                    BarWidth = maxQty > 0 ? Math.Max(6, (double)(x.Qty / maxQty) * 170) : 6,
                    Info = QuateFen.Helper.Loc.F("Ui.Statistics_A.QtyUnit", x.Qty.ToString("0.##"))
                }).ToList();
                // The same row list is bound to both the top-items list and the inventory list.
                // The two empty-state placeholders show only when the list has no rows.
                st_TopItems.ItemsSource = topRows;
                st_Inventory.ItemsSource = topRows;
                st_TopItemsEmpty.Visibility = topRows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
                st_InventoryEmpty.Visibility = topRows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

                var tablesAll = My.Entities.Tabless.Local.ToList();
                var stocks = My.Entities.Stores_Products.Local.ToList();
                // A table counts as busy when its Status is not 1, or when its Color contains
                // "red" in any letter case.
                int busy = tablesAll.Count(t => t.Status != 1 || (t.Color != null && t.Color.ToLower().Contains("red")));
                int totTables = tablesAll.Count;
                rest_Tables.Text = busy.ToString() + " / " + totTables.ToString();
                // Stock figures use every store-product link with no store filter. The stock value
                // shown is the plain sum of Amount, without decimals.
                mkt_ItemCount.Text = stocks.Count.ToString();
                mkt_StockValue.Text = stocks.Sum(s => s.Amount).ToString("F0");

                // Copies the remaining-sales text as it currently stands. ComputeExtras runs
                // inside LoadData_1, which callers run before LoadData refreshes
                // salesRemainDt_From. So this holds the value from the previous load, or the
                // field's initial text on the first load.
                alert_CustDebt.Text = salesRemainDt_From.Text;
            }
            catch (Exception) { }

            ApplyBusinessType();
        }

        /// <summary>
        /// Sets a bar's width in proportion to val/max on a 170-unit scale, with a minimum of 6.
        /// When max is 0 or negative, every bar gets the minimum width of 6. A null bar is ignored.
        /// </summary>
        private void SetBar(Border bar, decimal val, decimal max)
        {
            if (bar == null) return;
            bar.Width = max > 0 ? Math.Max(6, (double)(val / max) * 170) : 6;
        }

        /// <summary>
        /// Picks which section is visible from the first Configs row. That row is queried through
        /// the context rather than read from Local. Only BusinessType "CafeMarket" shows the market
        /// section. A missing config, any other value or an exception leaves the sections as they
        /// were, or shows the restaurant section.
        /// </summary>
        private void ApplyBusinessType()
        {
            try
            {
                var cfg = My.Entities.Configs.FirstOrDefault();
                bool market = cfg != null && cfg.BusinessType == "CafeMarket";
                sec_Restaurant.Visibility = market ? Visibility.Collapsed : Visibility.Visible;
                sec_Market.Visibility = market ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Reloads every figure for the range currently in the pickers. LoadData_1 must run first,
        /// then LoadData, and data is then refreshed to the ledger rows in that range.
        /// </summary>
        private void Btn_LoadData_Click(object sender, RoutedEventArgs e)
        {
            decimal al;
            decimal.TryParse(txt_1.Text, out al);
            decimal r8;
            decimal.TryParse(txt_2.Text, out r8);
            decimal dd1;
            decimal.TryParse(txt_3.Text, out dd1);
            decimal rasedE;
            decimal.TryParse(txt_4.Text, out rasedE);
            LoadData_1();
            LoadData();
            data = My.Entities.DaftarToDays.Local.Where(x => x.Time >= TXT_From.Value && x.Time <= TXT_To.Value).ToList();
        }

        private void TXT_From_ValueChanged(object sender, EventArgs e)
        {
            // Mirrors the picked start date into Txt_FromDate. displayAllData refuses to load
            // while this text or Txt_ToDate is still empty.
            Txt_FromDate.Text = TXT_From.Value.Date.ToShortDateString();
        }

        private void TXT_To_ValueChanged(object sender, EventArgs e)
        {
            Txt_ToDate.Text = TXT_To.Value.Date.ToShortDateString();
        }

        /// <summary>
        /// Refreshes only the LoadData_1 part: treasury, profit summary and the ComputeExtras
        /// panels. The fields filled only by LoadData are left unchanged.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            decimal al;
            decimal.TryParse(txt_1.Text, out al);
            decimal r8;
            decimal.TryParse(txt_2.Text, out r8);
            decimal dd1;
            decimal.TryParse(txt_3.Text, out dd1);
            decimal rasedE;
            decimal.TryParse(txt_4.Text, out rasedE);

            LoadData_1();
        }

        /// <summary>
        /// Toggles the St_AllMonth panel between visible and collapsed.
        /// </summary>
        private void btn_Filter_Click(object sender, RoutedEventArgs e)
        {
            if (St_AllMonth.Visibility == Visibility.Visible)
            {
                St_AllMonth.Visibility = Visibility.Collapsed; }
            else
            {
                St_AllMonth.Visibility = Visibility.Visible; }
        }
        /// <summary>
        /// Sets the range to today, from midnight to 23:59:00 inclusive, then runs both loaders.
        /// The constructor also calls this with null arguments to fill the initial view.
        /// </summary>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            TXT_From.Value = DateTime.Today;
            TXT_To.Value = DateTime.Today.AddHours(23).AddMinutes(59);

            decimal al;
            decimal.TryParse(txt_1.Text, out al);
            decimal r8;
            decimal.TryParse(txt_2.Text, out r8);
            decimal dd1;
            decimal.TryParse(txt_3.Text, out dd1);
            decimal rasedE;
            decimal.TryParse(txt_4.Text, out rasedE);
            LoadData_1();
            LoadData();

            data = My.Entities.DaftarToDays.Local.Where(x => x.Time >= TXT_From.Value && x.Time <= TXT_To.Value).ToList();
        }

        /// <summary>
        /// Selects the current month. The end is the first of the month plus one month minus one
        /// day, at 23:59. For a 30-day month that is the 30th at 23:59.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            var today = DateTime.Today;

            TXT_From.Value = new DateTime(today.Year, today.Month, 1);
            TXT_To.Value = new DateTime(today.Year, today.Month, 1).AddMonths(1).AddDays(-1).AddHours(23).AddMinutes(59);

            decimal al;
            decimal.TryParse(txt_1.Text, out al);
            decimal r8;
            decimal.TryParse(txt_2.Text, out r8);
            decimal dd1;
            decimal.TryParse(txt_3.Text, out dd1);
            decimal rasedE;
            decimal.TryParse(txt_4.Text, out rasedE);
            LoadData_1();
            LoadData();

            data = My.Entities.DaftarToDays.Local.Where(x => x.Time >= TXT_From.Value && x.Time <= TXT_To.Value).ToList();
        }

        /// <summary>
        /// Selects January of the current year, from the 1st at midnight to the 31st at 23:59. The
        /// year comes from parsing the four-digit "yyyy" text of the current date.
        /// </summary>
        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            var bc = new BrushConverter();

            int Year;
            int.TryParse(DateTime.Now.ToString("yyyy"), out Year);
            var DFf = new DateTime(Year, 1, 1);
            var today = DateTime.Today;

            TXT_From.Value = new DateTime(DFf.Year, DFf.Month, 1);
            TXT_To.Value = new DateTime(DFf.Year, DFf.Month, 1).AddMonths(1).AddDays(-1).AddHours(23).AddMinutes(59);

            decimal al;
            decimal.TryParse(txt_1.Text, out al);
            decimal r8;
            decimal.TryParse(txt_2.Text, out r8);
            decimal dd1;
            decimal.TryParse(txt_3.Text, out dd1);
            decimal rasedE;
            decimal.TryParse(txt_4.Text, out rasedE);
            LoadData_1();
            LoadData();

            data = My.Entities.DaftarToDays.Local.Where(x => x.Time >= TXT_From.Value && x.Time <= TXT_To.Value).ToList();
        }

        /// <summary>
        /// Selects February of the current year. The month-end arithmetic gives the 29th in leap
        /// years and the 28th otherwise.
        /// </summary>
        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            var bc = new BrushConverter();

            int Year;
            int.TryParse(DateTime.Now.ToString("yyyy"), out Year);
            var DFf = new DateTime(Year, 2, 1);
            var today = DateTime.Today;

            TXT_From.Value = new DateTime(DFf.Year, DFf.Month, 1);
            TXT_To.Value = new DateTime(DFf.Year, DFf.Month, 1).AddMonths(1).AddDays(-1).AddHours(23).AddMinutes(59);

            decimal al;
            decimal.TryParse(txt_1.Text, out al);
            decimal r8;
            decimal.TryParse(txt_2.Text, out r8);
            decimal dd1;
            decimal.TryParse(txt_3.Text, out dd1);
            decimal rasedE;
            decimal.TryParse(txt_4.Text, out rasedE);
            LoadData_1();
            LoadData();

            data = My.Entities.DaftarToDays.Local.Where(x => x.Time >= TXT_From.Value && x.Time <= TXT_To.Value).ToList();

        }

        /// <summary>
        /// Selects March of the current year, from the 1st to the 31st at 23:59, and runs both
        /// loaders.
        /// </summary>
        private void Button_Click_6(object sender, RoutedEventArgs e)
        {
            var bc = new BrushConverter();

            int Year;
            int.TryParse(DateTime.Now.ToString("yyyy"), out Year);
            var DFf = new DateTime(Year, 3, 1);
            var today = DateTime.Today;

            TXT_From.Value = new DateTime(DFf.Year, DFf.Month, 1);
            TXT_To.Value = new DateTime(DFf.Year, DFf.Month, 1).AddMonths(1).AddDays(-1).AddHours(23).AddMinutes(59);


            decimal al;
            decimal.TryParse(txt_1.Text, out al);
            decimal r8;
            decimal.TryParse(txt_2.Text, out r8);
            decimal dd1;
            decimal.TryParse(txt_3.Text, out dd1);
            decimal rasedE;
            decimal.TryParse(txt_4.Text, out rasedE);
            LoadData_1();
            LoadData();

            data = My.Entities.DaftarToDays.Local.Where(x => x.Time >= TXT_From.Value && x.Time <= TXT_To.Value).ToList();
        }

        /// <summary>
        /// Selects April of the current year. The last day comes from the same first-of-next-month
        /// minus one day step, here the 30th.
        /// </summary>
        private void Button_Click_7(object sender, RoutedEventArgs e)
        {
            var bc = new BrushConverter();

            int Year;
            int.TryParse(DateTime.Now.ToString("yyyy"), out Year);
            var DFf = new DateTime(Year, 4, 1);
            var today = DateTime.Today;

            TXT_From.Value = new DateTime(DFf.Year, DFf.Month, 1);
            TXT_To.Value = new DateTime(DFf.Year, DFf.Month, 1).AddMonths(1).AddDays(-1).AddHours(23).AddMinutes(59);

            decimal al;
            decimal.TryParse(txt_1.Text, out al);
            decimal r8;
            decimal.TryParse(txt_2.Text, out r8);
            decimal dd1;
            decimal.TryParse(txt_3.Text, out dd1);
            decimal rasedE;
            decimal.TryParse(txt_4.Text, out rasedE);
            LoadData_1();
            LoadData();

            data = My.Entities.DaftarToDays.Local.Where(x => x.Time >= TXT_From.Value && x.Time <= TXT_To.Value).ToList();

        }

        /// <summary>
        /// Selects May of the current year, from the 1st to the 31st at 23:59.
        /// </summary>
        private void Button_Click_8(object sender, RoutedEventArgs e)
        {
            var bc = new BrushConverter();

            int Year;
            int.TryParse(DateTime.Now.ToString("yyyy"), out Year);
            var DFf = new DateTime(Year, 5, 1);
            var today = DateTime.Today;

            TXT_From.Value = new DateTime(DFf.Year, DFf.Month, 1);
            TXT_To.Value = new DateTime(DFf.Year, DFf.Month, 1).AddMonths(1).AddDays(-1).AddHours(23).AddMinutes(59);

            decimal al;
            decimal.TryParse(txt_1.Text, out al);
            decimal r8;
            decimal.TryParse(txt_2.Text, out r8);
            decimal dd1;
            decimal.TryParse(txt_3.Text, out dd1);
            decimal rasedE;
            decimal.TryParse(txt_4.Text, out rasedE);
            LoadData_1();
            LoadData();

            data = My.Entities.DaftarToDays.Local.Where(x => x.Time >= TXT_From.Value && x.Time <= TXT_To.Value).ToList();

        }

        /// <summary>
        /// Selects June of the current year, ending on the 30th at 23:59.
        /// </summary>
        private void Button_Click_9(object sender, RoutedEventArgs e)
        {
            var bc = new BrushConverter();

            int Year;
            int.TryParse(DateTime.Now.ToString("yyyy"), out Year);
            var DFf = new DateTime(Year, 6, 1);
            var today = DateTime.Today;

            TXT_From.Value = new DateTime(DFf.Year, DFf.Month, 1);
            TXT_To.Value = new DateTime(DFf.Year, DFf.Month, 1).AddMonths(1).AddDays(-1).AddHours(23).AddMinutes(59);

            decimal al;
            decimal.TryParse(txt_1.Text, out al);
            decimal r8;
            decimal.TryParse(txt_2.Text, out r8);
            decimal dd1;
            decimal.TryParse(txt_3.Text, out dd1);
            decimal rasedE;
            decimal.TryParse(txt_4.Text, out rasedE);
            LoadData_1();
            LoadData();

            data = My.Entities.DaftarToDays.Local.Where(x => x.Time >= TXT_From.Value && x.Time <= TXT_To.Value).ToList();
        }

        /// <summary>
        /// Selects July of the current year, ending on the 31st at 23:59.
        /// </summary>
        private void Button_Click_10(object sender, RoutedEventArgs e)
        {
            var bc = new BrushConverter();

            int Year;
            int.TryParse(DateTime.Now.ToString("yyyy"), out Year);
            var DFf = new DateTime(Year, 7, 1);
            var today = DateTime.Today;

            TXT_From.Value = new DateTime(DFf.Year, DFf.Month, 1);
            TXT_To.Value = new DateTime(DFf.Year, DFf.Month, 1).AddMonths(1).AddDays(-1).AddHours(23).AddMinutes(59);

            decimal al;
            decimal.TryParse(txt_1.Text, out al);
            decimal r8;
            decimal.TryParse(txt_2.Text, out r8);
            decimal dd1;
            decimal.TryParse(txt_3.Text, out dd1);
            decimal rasedE;
            decimal.TryParse(txt_4.Text, out rasedE);
            LoadData_1();
            LoadData();

            data = My.Entities.DaftarToDays.Local.Where(x => x.Time >= TXT_From.Value && x.Time <= TXT_To.Value).ToList();

        }

        /// <summary>
        /// Selects August of the current year, ending on the 31st at 23:59.
        /// </summary>
        private void Button_Click_11(object sender, RoutedEventArgs e)
        {
            var bc = new BrushConverter();

            int Year;
            int.TryParse(DateTime.Now.ToString("yyyy"), out Year);
            var DFf = new DateTime(Year, 8, 1);
            var today = DateTime.Today;

            TXT_From.Value = new DateTime(DFf.Year, DFf.Month, 1);
            TXT_To.Value = new DateTime(DFf.Year, DFf.Month, 1).AddMonths(1).AddDays(-1).AddHours(23).AddMinutes(59);

            decimal al;
            decimal.TryParse(txt_1.Text, out al);
            decimal r8;
            decimal.TryParse(txt_2.Text, out r8);
            decimal dd1;
            decimal.TryParse(txt_3.Text, out dd1);
            decimal rasedE;
            decimal.TryParse(txt_4.Text, out rasedE);
            LoadData_1();
            LoadData();

            data = My.Entities.DaftarToDays.Local.Where(x => x.Time >= TXT_From.Value && x.Time <= TXT_To.Value).ToList();

        }

        /// <summary>
        /// Selects September of the current year, ending on the 30th at 23:59.
        /// </summary>
        private void Button_Click_12(object sender, RoutedEventArgs e)
        {
            var bc = new BrushConverter();

            int Year;
            int.TryParse(DateTime.Now.ToString("yyyy"), out Year);
            var DFf = new DateTime(Year, 9, 1);
            var today = DateTime.Today;

            TXT_From.Value = new DateTime(DFf.Year, DFf.Month, 1);
            TXT_To.Value = new DateTime(DFf.Year, DFf.Month, 1).AddMonths(1).AddDays(-1).AddHours(23).AddMinutes(59);

            decimal al;
            decimal.TryParse(txt_1.Text, out al);
            decimal r8;
            decimal.TryParse(txt_2.Text, out r8);
            decimal dd1;
            decimal.TryParse(txt_3.Text, out dd1);
            decimal rasedE;
            decimal.TryParse(txt_4.Text, out rasedE);
            LoadData_1();
            LoadData();

            data = My.Entities.DaftarToDays.Local.Where(x => x.Time >= TXT_From.Value && x.Time <= TXT_To.Value).ToList();
        }

        /// <summary>
        /// Selects October of the current year, ending on the 31st at 23:59.
        /// </summary>
        private void Button_Click_13(object sender, RoutedEventArgs e)
        {
            var bc = new BrushConverter();

            int Year;
            int.TryParse(DateTime.Now.ToString("yyyy"), out Year);
            var DFf = new DateTime(Year, 10, 1);
            var today = DateTime.Today;

            TXT_From.Value = new DateTime(DFf.Year, DFf.Month, 1);
            TXT_To.Value = new DateTime(DFf.Year, DFf.Month, 1).AddMonths(1).AddDays(-1).AddHours(23).AddMinutes(59);

            decimal al;
            decimal.TryParse(txt_1.Text, out al);
            decimal r8;
            decimal.TryParse(txt_2.Text, out r8);
            decimal dd1;
            decimal.TryParse(txt_3.Text, out dd1);
            decimal rasedE;
            decimal.TryParse(txt_4.Text, out rasedE);
            LoadData_1();
            LoadData();

            data = My.Entities.DaftarToDays.Local.Where(x => x.Time >= TXT_From.Value && x.Time <= TXT_To.Value).ToList();
        }

        /// <summary>
        /// Selects November of the current year, ending on the 30th at 23:59.
        /// </summary>
        private void Button_Click_14(object sender, RoutedEventArgs e)
        {
            var bc = new BrushConverter();

            int Year;
            int.TryParse(DateTime.Now.ToString("yyyy"), out Year);
            var DFf = new DateTime(Year, 11, 1);
            var today = DateTime.Today;

            TXT_From.Value = new DateTime(DFf.Year, DFf.Month, 1);
            TXT_To.Value = new DateTime(DFf.Year, DFf.Month, 1).AddMonths(1).AddDays(-1).AddHours(23).AddMinutes(59);

            decimal al;
            decimal.TryParse(txt_1.Text, out al);
            decimal r8;
            decimal.TryParse(txt_2.Text, out r8);
            decimal dd1;
            decimal.TryParse(txt_3.Text, out dd1);
            decimal rasedE;
            decimal.TryParse(txt_4.Text, out rasedE);
            LoadData_1();
            LoadData();

            data = My.Entities.DaftarToDays.Local.Where(x => x.Time >= TXT_From.Value && x.Time <= TXT_To.Value).ToList();
        }

        /// <summary>
        /// Selects December of the current year. AddMonths(1) rolls into January of the next year,
        /// and minus one day brings the end back to the 31st at 23:59.
        /// </summary>
        private void Button_Click_15(object sender, RoutedEventArgs e)
        {
            var bc = new BrushConverter();

            int Year;
            int.TryParse(DateTime.Now.ToString("yyyy"), out Year);
            var DFf = new DateTime(Year, 12, 1);
            var today = DateTime.Today;

            TXT_From.Value = new DateTime(DFf.Year, DFf.Month, 1);
            TXT_To.Value = new DateTime(DFf.Year, DFf.Month, 1).AddMonths(1).AddDays(-1).AddHours(23).AddMinutes(59);

            decimal al;
            decimal.TryParse(txt_1.Text, out al);
            decimal r8;
            decimal.TryParse(txt_2.Text, out r8);
            decimal dd1;
            decimal.TryParse(txt_3.Text, out dd1);
            decimal rasedE;
            decimal.TryParse(txt_4.Text, out rasedE);
            LoadData_1();
            LoadData();

            data = My.Entities.DaftarToDays.Local.Where(x => x.Time >= TXT_From.Value && x.Time <= TXT_To.Value).ToList();
        }

        /// <summary>
        /// Loads the range the user picked. Both date texts must be non-empty, and they are set
        /// only by the picker ValueChanged handlers. Otherwise the method shows a localized "select
        /// a valid period" message and loads nothing.
        /// </summary>
        void displayAllData(object sender, RoutedEventArgs e)
        {
            if (Txt_ToDate.Text == "" || Txt_FromDate.Text == "")
            {
                MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Reports.SelectValidPeriod"), QuateFen.Helper.Loc.T("Ledger.Main.WindowTitle"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            decimal al;
            decimal.TryParse(txt_1.Text, out al);
            decimal r8;
            decimal.TryParse(txt_2.Text, out r8);
            decimal dd1;
            decimal.TryParse(txt_3.Text, out dd1);
            decimal rasedE;
            decimal.TryParse(txt_4.Text, out rasedE);
            LoadData_1();
            LoadData();

            data = My.Entities.DaftarToDays.Local.Where(x => x.Time >= TXT_From.Value && x.Time <= TXT_To.Value).ToList();
        }

        private void Button_Click_17(object sender, RoutedEventArgs e)
        {
        }

        private void Button_Click_16(object sender, RoutedEventArgs e)
        {
        }

        private void Button_Click_18(object sender, RoutedEventArgs e)
        {
        }

        private void Button_Click_19(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Computes the treasury and net-profit summary for the current range, then calls
        /// ComputeExtras. Callers run it before LoadData.
        /// </summary>
        void LoadData_1()
        {
            var localList = My.Entities.DaftarToDays.Local.ToList();

            // Transfers to the treasury in the range are shown in two fields. LoadData later
            // writes the same total into txt_TotalConvert_Rased again.
            var rasedEs = (from x in localList.Where(x => x.Type_Sand == "ترحيل الي الخزنة" && x.Time >= TXT_From.Value && x.Time <= TXT_To.Value)
                           select x.Amount).Sum();
            txt_TotalConvert_Rased.Text = rasedEs.ToString("F2");
            txt_TotalRasedMostlm.Text = rasedEs.ToString("F2");

            // Amounts received from the treasury in the range are also shown in two fields.
            var rasedEsR = (from x in localList.Where(x => x.Type_Sand == "رصيد مستلم من الخزنة" && x.Time >= TXT_From.Value && x.Time <= TXT_To.Value)
                            select x.Amount).Sum();
            Txt_TotalRasedMostalmRasedE.Text = rasedEsR.ToString("F2");



            txt_TotalConvertToCash.Text = rasedEsR.ToString("F2");

            // The current balance sums every loaded RasedEs row, with no date filter.
            var rasedNow = (from x in My.Entities.RasedEs.Local
                            select x.Amount).Sum();
            txt_TotalRasedENow.Text = rasedNow.ToString("F2");

            var CS = My.CurrentShift;
            var user = My.Account;

            var totalSalesFrom = (from x in localList.Where(x => x.Type_Sand == "فاتورة مبيعات" && x.Time >= TXT_From.Value && x.Time <= TXT_To.Value)
                                  select x.Amount).Sum();

            salesTotal.Text = totalSalesFrom.ToString("F2");

            var totalPaidFrom = (from x in localList.Where(x => x.Type_Sand == "فاتورة مبيعات" && x.Time >= TXT_From.Value && x.Time <= TXT_To.Value)
                                 select x.Paid).Sum();
            salesPaid.Text = totalPaidFrom.ToString("F2");

            var rebahSal = (from x in localList.Where(x => x.Type_Sand == "فاتورة مبيعات" && x.Time >= TXT_From.Value && x.Time <= TXT_To.Value)
                            select x.Profit).Sum();

            var rebahRs = (from x in localList.Where(x => x.Type_Sand == "مرتجع مبيعات" && x.Time >= TXT_From.Value && x.Time <= TXT_To.Value)
                           select x.Profit).Sum();

            var totalExpenses = (from x in localList.Where(x => x.Type_Sand == "سند مصروفات" && x.Time >= TXT_From.Value && x.Time <= TXT_To.Value)
                           select x.Amount).Sum();

            var totalRS = (from x in localList.Where(x => x.Type_Sand == "مرتجع مبيعات" && x.Time >= TXT_From.Value && x.Time <= TXT_To.Value)
                           select x.Amount).Sum();
            salesreturnAmount.Text = totalRS.ToString("F2");


            var totalRSByO = (from x in localList.Where(x => x.Type_Sand == "صرف مرتجع مبيعات" && x.Time >= TXT_From.Value && x.Time <= TXT_To.Value)
                              select x.Amount).Sum();

            // The daily sales figure uses the paid amount on sales invoices, not the invoice
            // totals, and is shown with one decimal like the other daily fields.
            txt_D_TotalSales.Text = (totalPaidFrom).ToString("F1");

            txt_D_TotalRs.Text = (totalRS).ToString("F1");

            txt_D_TotalExp.Text = (totalExpenses).ToString("F1");

            // Gross profit is sales-invoice profit minus the profit recorded on sales returns. Net
            // profit then subtracts all expenses in the range. For example, 500 − 50 = 450, and
            // 450 − 120 in expenses = 330.
            decimal reb7 = rebahSal - rebahRs;
            txt_D_TotalReb7.Text = reb7.ToString("F1");
            decimal safyrebh = (reb7 - totalExpenses);
            txt_D_TotalSafyRebh.Text = safyrebh.ToString("F1");

            txt_TotalSafyPrefit.Text = safyrebh.ToString("F1");

            // Runs the extra panels last, so they use the range already set in the pickers. They
            // run before LoadData updates its own fields.
            ComputeExtras();
        }
    }
}
