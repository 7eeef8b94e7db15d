/*
 * Shows stored expense vouchers in a grid with category totals, lets the user narrow them by a
 * date period and a text search, prints the listed vouchers as a report, and opens a dialog to add
 * new ones. The constructor, displayAllData and the add handler (after a false dialog result) each
 * build a fresh list from the context's local Expenses, wrap it in a default collection view with
 * Expenses_Filter attached, bind that view to the grid and pass the list to LoadData. The text
 * search narrows that view through ExpensesFilterString and a refresh, and printing reads the
 * items the grid currently holds. A balance calculation over the current shift's day-book entries
 * also lives here.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using QuateFen.Model;
using System.Windows.Data;
using System.Text.RegularExpressions;
using System.Windows.Controls.Primitives;
using ZXing;
using System.Windows.Input;
using QuateFen.Model.Helper;
using QuateFen.Helper;
using Microsoft.Reporting.WinForms;
using QuateFen.Reports;

namespace QuateFen.Windows.Expenses
{
    /// <summary>
    /// Interaction logic for Add_ext_V2.xaml
    /// </summary>
    public partial class Add_Ext_V2 : Window
    {
        /// <summary>
        /// The list behind the current view. It is replaced, never edited in place, when the period
        /// or the stored data changes, and LoadData's totals are taken from it.
        /// </summary>
        List<Expense> dataE;
        public Add_Ext_V2()
        {
            InitializeComponent();

            // Every expense is loaded into the context first, so the list below holds the stored
            // vouchers and not only those another window happened to load.
            My.Entities.Expenses.Load();
            using (new QuateFen.Helper.EfPerf.NoAutoDetect())
            {
                // The NoAutoDetect scope only wraps the copy into a list.
                dataE = My.Entities.Expenses.Local.ToList();
            }
            // Each new list instance gets its own default view, so the filter has to be attached
            // again every time the list is replaced.
            this.MyExpensesCollection = CollectionViewSource.GetDefaultView(dataE);
            this.MyExpensesCollection.Filter = Expenses_Filter;
            
            // MyExpensesCollection raises no change notification, so the grid only picks up a new
            // view through this direct ItemsSource assignment.
            Expenss.ItemsSource = MyExpensesCollection;
            LoadData(dataE);
        }
        /// <summary>
        /// Totals come from the list, not the filtered view, so a text search does not change them.
        /// Total gets every amount, while Total2 and Total3 get only the vouchers whose Type_Masrof
        /// equals one of the two category strings. An empty list gives 0.00 everywhere. Invariant
        /// culture with F2 keeps a dot and two decimals, so 1234.5 shows as 1234.50.
        /// </summary>
        private void LoadData(List<Expense> Data)
        {
            decimal a1 = Data.Sum(x => x.Amount);
            decimal a2 = Data.Where(x=>x.Type_Masrof == "مصروفات إدارية").Sum(x => x.Amount);
            decimal a3 = Data.Where(x => x.Type_Masrof == "مصروفات تشغيلية").Sum(x => x.Amount);
            Total.Text = a1.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
            Total3.Text = a3.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
            Total2.Text = a2.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Refresh runs Expenses_Filter again over every item in the view. A null view is skipped,
        /// so this is harmless before a view exists.
        /// </summary>
        void FilterCollection(System.ComponentModel.ICollectionView collection)
        {

            if (collection != null)
            {

                collection.Refresh();

            }

        }

        /// <summary>
        /// Replaced wholesale in the constructor, displayAllData and btn_AddExt, never reused
        /// across lists.
        /// </summary>
        public System.ComponentModel.ICollectionView MyExpensesCollection { get; set; }

        private string _ExpensesFilterString;
        public string ExpensesFilterString
        {
            get { return _ExpensesFilterString; }
            // Every assignment refreshes the view, even when the text has not changed.
            set
            {
                _ExpensesFilterString = value;
                FilterCollection(MyExpensesCollection);
            }
        }

        /// <summary>
        /// Items that are not Expense objects are always hidden, and an empty or null search text
        /// shows every expense. The search is a lower-case substring test on Description, ID and
        /// Time joined as text, with Time written by its default ToString. For example, Description
        /// "Rent" with ID 12 gives "rent12" followed by the date, so a search for " 12 " is trimmed
        /// to "12" and matches.
        /// </summary>
        public bool Expenses_Filter(object obj)
        {

            Expense u = obj as Expense;

            if (u != null)
            {
                if (!string.IsNullOrEmpty(ExpensesFilterString) )
                {
                    // With Byid checked the test runs even when Description is null, because
                    // string concatenation treats null as empty.
                    if (Byid.IsChecked.Value)
                        return (((u.Description) + (u.ID)+ (u.Time) ).ToLower().Contains(ExpensesFilterString.Trim().ToLower()));

                        // With Byid unchecked, only vouchers that have a Description are tested.
                        // One with a null Description falls through to the final return and stays
                        // visible.
                        if (u.Description != null)
                            return (((u.Description) + (u.ID) + (u.Time) ).ToLower().Contains(ExpensesFilterString.Trim().ToLower()));

                }

                return true;

            }

            else return false;

        }

        /// <summary>
        /// Blocks any typed text containing a character other than a digit, '-' or '.'. Only the
        /// newly typed piece is checked, not the whole resulting content, so input such as "1..2"
        /// can still be built up.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9-.]+"); //regex that matches disallowed text
            e.Handled = regex.IsMatch(e.Text);
        }


        /// <summary>
        /// Each month button from Button_Click_4 to Button_Click_15 sets the period to one month of
        /// the current year (4 is January, 15 is December), then reloads. For February 2024 the end
        /// is March 1, minus one day, plus 23:59, which gives February 29 at 23:59.
        /// </summary>
        private void Button_Click_4(object sender, RoutedEventArgs e)
        {

            int year;
            DateTime firstDay;
            DateTime lastDay;
            var toDateString = DateTime.Now;

            // Reading the year back from the "yyyy" text gives the same number as
            // DateTime.Now.Year.
            int.TryParse(toDateString.ToString("yyyy"), out year);

            firstDay = new DateTime(year, 01, 01);
            lastDay = DateTime.Today;

            fromDate.SelectedDate = new DateTime(firstDay.Year, firstDay.Month, 01);
            // The 23:59 time has no effect on the query, because displayAllData keeps only the
            // date part.
            ToDate.SelectedDate = new DateTime(firstDay.Year, firstDay.Month, 01).AddMonths(1).AddDays(-1).AddHours(23).AddMinutes(59);


            this.displayAllData(null, null);
        }

        private void Button_Click_5(object sender, RoutedEventArgs e)
        {


            int year;
            DateTime firstDay;
            DateTime lastDay;
            var toDateString = DateTime.Now;

            int.TryParse(toDateString.ToString("yyyy"), out year);

            firstDay = new DateTime(year, 02, 01);
            lastDay = DateTime.Today;

            fromDate.SelectedDate = new DateTime(firstDay.Year, firstDay.Month, 01);
            ToDate.SelectedDate = new DateTime(firstDay.Year, firstDay.Month, 01).AddMonths(1).AddDays(-1).AddHours(23).AddMinutes(59);


            this.displayAllData(null, null);
        }

        private void Button_Click_6(object sender, RoutedEventArgs e)
        {


            int year;
            DateTime firstDay;
            DateTime lastDay;
            var toDateString = DateTime.Now;

            int.TryParse(toDateString.ToString("yyyy"), out year);

            firstDay = new DateTime(year, 03, 01);
            lastDay = DateTime.Today;

            fromDate.SelectedDate = new DateTime(firstDay.Year, firstDay.Month, 01);
            ToDate.SelectedDate = new DateTime(firstDay.Year, firstDay.Month, 01).AddMonths(1).AddDays(-1).AddHours(23).AddMinutes(59);


            this.displayAllData(null, null);
        }

        private void Button_Click_7(object sender, RoutedEventArgs e)
        {


            int year;
            DateTime firstDay;
            DateTime lastDay;
            var toDateString = DateTime.Now;

            int.TryParse(toDateString.ToString("yyyy"), out year);

            firstDay = new DateTime(year, 04, 01);
            lastDay = DateTime.Today;

            fromDate.SelectedDate = new DateTime(firstDay.Year, firstDay.Month, 01);
            ToDate.SelectedDate = new DateTime(firstDay.Year, firstDay.Month, 01).AddMonths(1).AddDays(-1).AddHours(23).AddMinutes(59);


            this.displayAllData(null, null);
        }

        private void Button_Click_8(object sender, RoutedEventArgs e)
        {

            int year;
            DateTime firstDay;
            DateTime lastDay;
            DateTime toDateString = DateTime.Now;

            int.TryParse(toDateString.ToString("yyyy"), out year);

            firstDay = new DateTime(year, 05, 01);
            lastDay = DateTime.Today;

            fromDate.SelectedDate = new DateTime(firstDay.Year, firstDay.Month, 01);
            ToDate.SelectedDate = new DateTime(firstDay.Year, firstDay.Month, 01).AddMonths(1).AddDays(-1).AddHours(23).AddMinutes(59);


            this.displayAllData(null, null);
        }

        private void Button_Click_9(object sender, RoutedEventArgs e)
        {


            int year;
            DateTime firstDay;
            DateTime lastDay;
            var toDateString = DateTime.Now;

            int.TryParse(toDateString.ToString("yyyy"), out year);

            firstDay = new DateTime(year, 06, 01);
            lastDay = DateTime.Today;

            fromDate.SelectedDate = new DateTime(firstDay.Year, firstDay.Month, 01);
            ToDate.SelectedDate = new DateTime(firstDay.Year, firstDay.Month, 01).AddMonths(1).AddDays(-1).AddHours(23).AddMinutes(59);


            this.displayAllData(null, null);
        }

        private void Button_Click_10(object sender, RoutedEventArgs e)
        {


            int year;
            DateTime firstDay;
            DateTime lastDay;
            var toDateString = DateTime.Now;

            int.TryParse(toDateString.ToString("yyyy"), out year);

            firstDay = new DateTime(year, 07, 01);
            lastDay = DateTime.Today;

            fromDate.SelectedDate = new DateTime(firstDay.Year, firstDay.Month, 01);
            ToDate.SelectedDate = new DateTime(firstDay.Year, firstDay.Month, 01).AddMonths(1).AddDays(-1).AddHours(23).AddMinutes(59);


            this.displayAllData(null, null);
        }

        private void Button_Click_11(object sender, RoutedEventArgs e)
        {


            int year;
            DateTime firstDay;
            DateTime lastDay;
            var toDateString = DateTime.Now;

            int.TryParse(toDateString.ToString("yyyy"), out year);

            firstDay = new DateTime(year, 08, 01);
            lastDay = DateTime.Today;

            fromDate.SelectedDate = new DateTime(firstDay.Year, firstDay.Month, 01);
            ToDate.SelectedDate = new DateTime(firstDay.Year, firstDay.Month, 01).AddMonths(1).AddDays(-1).AddHours(23).AddMinutes(59);


            this.displayAllData(null, null);
        }

        private void Button_Click_12(object sender, RoutedEventArgs e)
        {


            int year;
            DateTime firstDay;
            DateTime lastDay;
            var toDateString = DateTime.Now;

            int.TryParse(toDateString.ToString("yyyy"), out year);

            firstDay = new DateTime(year, 09, 01);
            lastDay = DateTime.Today;

            fromDate.SelectedDate = new DateTime(firstDay.Year, firstDay.Month, 01);
            ToDate.SelectedDate = new DateTime(firstDay.Year, firstDay.Month, 01).AddMonths(1).AddDays(-1).AddHours(23).AddMinutes(59);


            this.displayAllData(null, null);
        }

        private void Button_Click_13(object sender, RoutedEventArgs e)
        {


            int year;
            DateTime firstDay;
            DateTime lastDay;
            var toDateString = DateTime.Now;

            int.TryParse(toDateString.ToString("yyyy"), out year);

            firstDay = new DateTime(year, 10, 01);
            lastDay = DateTime.Today;

            fromDate.SelectedDate = new DateTime(firstDay.Year, firstDay.Month, 01);
            ToDate.SelectedDate = new DateTime(firstDay.Year, firstDay.Month, 01).AddMonths(1).AddDays(-1).AddHours(23).AddMinutes(59);


            this.displayAllData(null, null);
        }

        private void Button_Click_14(object sender, RoutedEventArgs e)
        {


            int year;
            DateTime firstDay;
            DateTime lastDay;
            var toDateString = DateTime.Now;

            int.TryParse(toDateString.ToString("yyyy"), out year);

            firstDay = new DateTime(year, 11, 01);
            lastDay = DateTime.Today;

            fromDate.SelectedDate = new DateTime(firstDay.Year, firstDay.Month, 01);
            ToDate.SelectedDate = new DateTime(firstDay.Year, firstDay.Month, 01).AddMonths(1).AddDays(-1).AddHours(23).AddMinutes(59);


            this.displayAllData(null, null);
        }

        private void Button_Click_15(object sender, RoutedEventArgs e)
        {


            int year;
            DateTime firstDay;
            DateTime lastDay;
            var toDateString = DateTime.Now;

            int.TryParse(toDateString.ToString("yyyy"), out year);

            firstDay = new DateTime(year, 12, 01);
            lastDay = DateTime.Today;

            fromDate.SelectedDate = new DateTime(firstDay.Year, firstDay.Month, 01);
            ToDate.SelectedDate = new DateTime(firstDay.Year, firstDay.Month, 01).AddMonths(1).AddDays(-1).AddHours(23).AddMinutes(59);


            this.displayAllData(null, null);
        }



        /// <summary>
        /// Filters only the entities already in the context's Local collection. It does not go back
        /// to the database, so it relies on the Load calls made in the constructor and in
        /// btn_AddExt.
        /// </summary>
        private void displayAllData(object sender, RoutedEventArgs e)
        {
            DateTime toDate = ToDate.SelectedDate.GetValueOrDefault();
            DateTime fromDate = this.fromDate.SelectedDate.GetValueOrDefault();

            // Both pickers must have a date. Otherwise the user gets the invalid-period message
            // and the grid and totals stay as they were.
            if (!(ToDate.SelectedDate.HasValue && this.fromDate.SelectedDate.HasValue))
            {
                MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Common.InvalidPeriod"));
                return;
            }

            var fromDay = fromDate.Date;
            // Using an exclusive upper bound of the following midnight keeps every voucher on the
            // end date, whatever its time of day. From 2024-02-01 to 2024-02-29 selects times from
            // Feb 1 00:00 up to, but not including, Mar 1 00:00.
            var afterToDay = toDate.Date.AddDays(1);

            dataE = My.Entities.Expenses.Local.Where(x => x.Time >= fromDay && x.Time < afterToDay).ToList();

            // The new view gets the text filter too, so it also narrows period results, and the
            // totals follow the period.
            this.MyExpensesCollection = CollectionViewSource.GetDefaultView(dataE);
            this.MyExpensesCollection.Filter = Expenses_Filter;
            Expenss.ItemsSource = MyExpensesCollection;
            LoadData(dataE);

        }

        /// <summary>
        /// Shared Checked handler for the two search-mode buttons. Whichever one fires, the other
        /// is cleared, and the null checks cover a button field that is not set yet. The view is
        /// refreshed only when there is search text, since an empty search shows everything in
        /// either mode.
        /// </summary>
        private void Checked(object sender, RoutedEventArgs e)
        {
            RadioButton m = sender as RadioButton;
            if (m != null)
            {
                var isByName = m.Name == "Byname";
                if (isByName) { if (Byid != null) Byid.IsChecked = false; } else if (Byname != null) Byname.IsChecked = false;
                if (!string.IsNullOrEmpty(ExpensesFilterString))
                    FilterCollection(MyExpensesCollection);
            }
        }



        private void PrintBtnClick(object sender, RoutedEventArgs e)
        {


            if (!(ToDate.SelectedDate.HasValue && this.fromDate.SelectedDate.HasValue))
            {
                MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Common.InvalidPeriod"));
                return;
            }

            // Items holds what the view currently shows, so the report follows both the period and
            // the text search.
            var expenses = Expenss.Items.OfType<Expense>();

            // An empty grid ends the print silently, with no message.
            if (expenses.Count() == 0)
            {
                return;
            }

            // Company details for the report header come from the stored profile. Without one, the
            // user sees an error and nothing prints.
            var profile = ProfileManagment.Load_My();
            if (profile == null)
            {
                System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Settings.SetupProfileFirst"), Loc.T("Msg.Common.Error"),
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }
            var title = Loc.P("Print.Title.Expenses");
            // The parameter names must match those declared in the two report definitions. The
            // report total uses one decimal (F1), while the on-screen totals use two.
            ReportParameter[] parms = {
                new("Title", title),
                new("Cmp_Name", profile.Name),
                new("ImagePath", @"file:///" + profile.ImagePath),
                new("Cmp_Address", profile.Address),
                new("Cmp_City", ""),
                new("Cmp_Phone", profile.Phone),
                new("FromDate", fromDate.SelectedDate.Value.ToShortDateString()),
                new("ToDate", ToDate.SelectedDate.Value.ToShortDateString()),
                new("BarCode", " "),
                new("To_Address", My.Account.Username.ToString()),
                
                      new("Total", expenses.Sum(i=>i.Amount).ToString("F1")),
                        new("Footer",profile.Footer)
            };
            RDCLDirectPrint p;
            // The A4 layout is used only when printbillA4 is explicitly checked. An unchecked or
            // indeterminate state selects the 8 cm layout.
            if (printbillA4.IsChecked == true)
            {
                p = new RDCLDirectPrint("ExpensesA4.rdlc", "DataSet1", expenses, parms);
            }
            else
            {
                p = new RDCLDirectPrint("Expenses8Cm.rdlc", "DataSet1", expenses, parms);

            }
            p.Print();


        }

        private void btn_Close(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Toggles the month button panel between collapsed and visible.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {

            if (St_AllMonth.Visibility == Visibility.Collapsed)
            {
                St_AllMonth.Visibility = Visibility.Visible;
            }
            else
            {
                St_AllMonth.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Returns the cash balance of the current shift from day-book entries, matched by
        /// Type_Sand strings and by shift. If there is no current shift, it shows an error and
        /// returns 0 without touching any totals.
        /// </summary>
        private decimal CalculateShiftRased()
        {
            My.Entities.DaftarToDays.Load();

            if (My.CurrentShift == null) { System.Windows.MessageBox.Show(Loc.T("Msg.Shift.ShiftNotFound"), Loc.T("Msg.Common.ErrorTitle"), MessageBoxButton.OK, MessageBoxImage.Error); return 0; }

            // Sales invoices count their Paid value. The other voucher types in this group count
            // Amount.
            decimal TotalSell = My.Entities.DaftarToDays.Local.Where(x => x.Type_Sand == "فاتورة مبيعات" && x.Shift == My.CurrentShift).Sum(x => x.Paid);
            decimal TotalSellBack = My.Entities.DaftarToDays.Local.Where(x => x.Type_Sand == "صرف مرتجع مبيعات" && x.Shift == My.CurrentShift).Sum(x => x.Amount);
            decimal TotalReseve = My.Entities.DaftarToDays.Local.Where(x => x.Type_Sand == "تحصيل دفعة من عميل" && x.Shift == My.CurrentShift).Sum(x => x.Amount);
            decimal TotalPayCus = My.Entities.DaftarToDays.Local.Where(x => x.Type_Sand == "تسديد دفعة لعميل" && x.Shift == My.CurrentShift).Sum(x => x.Amount);

            // Net customer cash equals sales plus customer receipts, minus sales returns and
            // payments to customers.
            var totalCallFromCash = TotalSell + TotalReseve - TotalSellBack - TotalPayCus;

            decimal Total_Pu_Pays = My.Entities.DaftarToDays.Local.Where(x => x.Type_Sand == "فاتورة مشتريات" && x.Shift == My.CurrentShift).Sum(x => x.Paid);
            decimal Total_ReCallPu = My.Entities.DaftarToDays.Local.Where(x => x.Type_Sand == "صرف مرتجع مشتريات" && x.Shift == My.CurrentShift).Sum(x => x.Amount);
            decimal Total_RepPu = My.Entities.DaftarToDays.Local.Where(x => x.Type_Sand == "تسديد دفعة للمورد" && x.Shift == My.CurrentShift).Sum(x => x.Amount);
            decimal Total_RecPu = My.Entities.DaftarToDays.Local.Where(x => x.Type_Sand == "تحصيل دفعة من المورد" && x.Shift == My.CurrentShift).Sum(x => x.Amount);

            // Net supplier cash equals purchase payments plus supplier payments, minus purchase
            // returns and supplier receipts. It is later subtracted from the balance.
            var totalSupToCash = Total_Pu_Pays + Total_RepPu - Total_ReCallPu - Total_RecPu;

            var Total_RasedClosetFromCash = My.Entities.DaftarToDays.Local.Where(x => x.Type_Sand == "رصيد مستلم من الخزنة" && x.Shift == My.CurrentShift).Sum(x => x.Amount);
            var Total_NormalDepitFromCash = My.Entities.DaftarToDays.Local.Where(x => x.Type_Sand == "ترحيل الي الخزنة" && x.Shift == My.CurrentShift).Sum(x => x.Amount);
            var Total_Expenses = My.Entities.DaftarToDays.Local.Where(x => x.Type_Sand == "سند مصروفات" && x.Shift == My.CurrentShift).Sum(x => x.Amount);
            var Total_expenses1 = My.Entities.DaftarToDays.Local.Where(x => x.Type_Sand == "جلسات" && x.Shift == My.CurrentShift).Sum(x => x.Amount);

            // Worked example: sales 1000, customer receipts 200, sales returns 50, customer
            // payments 0 give 1150. With 100 from the line-499 type, 300 received from the cash
            // box, supplier net 400, expenses 80 and 500 moved to the cash box, r = 1150 + 100 +
            // 300 - 400 - 80 - 500 = 570.
            var r = totalCallFromCash + Total_expenses1 + Total_RasedClosetFromCash - totalSupToCash - Total_Expenses - Total_NormalDepitFromCash;

            // 4) حفظ الإجماليات مباشرة على نفس العنصر في الـ context الحالي
            My.CurrentShift.TotalSales = TotalSell;
            // These assignments only change the tracked shift entity in memory. This method does
            // not call SaveChanges.
            My.CurrentShift.TotalRecallSales = TotalSellBack;
            My.CurrentShift.TotalExpenses = Total_Expenses;
            My.CurrentShift.TotalPu = Total_Pu_Pays;
            My.CurrentShift.TotalRecallPu = Total_ReCallPu;


            return r;



        }

        /// <summary>
        /// Picks the shift with the highest ID as the current one. With no shift at all, the dialog
        /// is never opened.
        /// </summary>
        private void btn_AddExt(object sender, RoutedEventArgs e)
        {
            var currentShift = My.Entities.Shifts.OrderByDescending(i => i.ID).FirstOrDefault();
            if (currentShift == null)
            {
                return;
            }

            var stRasedCas = currentShift.StartRasedCashDrawer;
            // Loading again before the dialog opens means Local also holds vouchers stored since
            // this window opened.
            My.Entities.Expenses.Load();


            var dialogResult = WindowHelpers.ShowDialogOwned(new AddExt_V2(), this);
            // Only a false dialog result rebuilds the list, view and totals. Any other result
            // leaves the grid as it was, including any period that had been chosen.
            if (dialogResult == false)
            {
                this.Show();
                using (new QuateFen.Helper.EfPerf.NoAutoDetect())
                {
                    // The rebuild takes every local expense, so a period selected before the
                    // dialog is dropped.
                    dataE = My.Entities.Expenses.Local.ToList();
                }
                this.MyExpensesCollection = CollectionViewSource.GetDefaultView(dataE);
                this.MyExpensesCollection.Filter = Expenses_Filter;
                
                Expenss.ItemsSource = MyExpensesCollection;
                LoadData(dataE);

            }


        }




    }


}
