/*
 * Shows the journal entries (DaftarToDay) of one chosen shift or one chosen day, with per-type
 * totals, type filters, a best-sellers view and printed statements and receipts.
 * Btn_LoadData_Click loads the selected shift's entries into the field data, copies them into
 * data2 for the grid, then awaits LoadDataAsync, which sums each entry type for that shift in the
 * database and writes the results into text boxes. dt_1Day_SelectedDateChanged instead loads
 * entries from every shift, narrows them to the picked day and calls LoadData, which sums over a
 * date window in memory. ComboBox_SelectionChanged, the print buttons and the bill search all read
 * data or data2, so a load has to run first; most of them return early while those fields are
 * null. Bill, return, supplier and customer lookups go through the shared My.Entities context,
 * while the loads above open their own short-lived MatrixEntities.
 */
using QuateFen.Helper;
using QuateFen.Model;
using QuateFen.Model.Helper;
using QuateFen.Reports;
using Microsoft.Reporting.WinForms;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Windows = System.Windows;
using ComboBox = System.Windows.Controls.ComboBox;
using ComboBoxItem = System.Windows.Controls.ComboBoxItem;
using MessageBox = System.Windows.MessageBox;

using static QuateFen.My;
using System.ComponentModel;
using System.Runtime.CompilerServices;
namespace QuateFen.Windows.Dafter
{
    public partial class Dafters_V3_R_Shift : Window
    {
        /// <summary>
        /// Full list behind the grid: the selected shift's entries after Btn_LoadData_Click, or all
        /// entries except type "رصيد مبيعات" after dt_1Day_SelectedDateChanged. The bill-number
        /// search and showAllData read it.
        /// </summary>
        List<DaftarToDay> data;
        /// <summary>
        /// Currently shown subset. It is the base for the type filter in ComboBox_SelectionChanged
        /// and the dataset printed by Btn_PrintData_Click.
        /// </summary>
        List<DaftarToDay> data2;
        List<BillItem> billitems;

        /// <summary>
        /// Runs its steps in order: shifts are loaded into the shared context before Loaded fires,
        /// and customers load in the background. LoadDataAsync_Cust is started without awaiting, so
        /// it finishes after the constructor returns and sets the date pickers again when it does.
        /// </summary>
        public Dafters_V3_R_Shift()
        {
            InitializeComponent();
            // LoadShifts reads Shifts.Local, which holds only entities the context already tracks,
            // so this Load must come before the Loaded event or the shift combo would be empty.
            Entities.Shifts.Load();
            // Gives bindings and date pickers in this window the culture named by My.MyLanguage,
            // which also shapes the picker text that LoadData and LoadDataAsync later parse.
            this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(My.MyLanguage);
            _ = LoadDataAsync_Cust();
            TXT_From.SelectedDate = DateTime.Today;
            TXT_To.SelectedDate = DateTime.Now;
            // Shift binding waits for Loaded so that the combo and idS exist with their XAML
            // values before LoadShifts reads them.
            Loaded += MainWindow_Loaded;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            LoadShifts();
        }

        /// <summary>
        /// Binds the combo to the shifts cached by the constructor. Display and selected value are
        /// both the shift ID, and the initial text comes from the idS box. Any failure is shown as
        /// a message rather than thrown.
        /// </summary>
        private void LoadShifts()
        {
            try
            {
                var shifts = Entities.Shifts.Local.ToList();

                ShiftComboBox.ItemsSource = shifts;
                ShiftComboBox.DisplayMemberPath = "ID";
                ShiftComboBox.SelectedValuePath = "ID";
                ShiftComboBox.Text = idS.Text;

            }
            catch (Exception ex)
            {
                MessageBox.Show(Loc.F("Msg.Dafters_V3_R_Shift.FetchError", ex.Message));
            }
        }
        /// <summary>
        /// Uses its own context, disposed once the list is read. Only customers whose Deleted flag
        /// is false are listed, and the first one is preselected. The date pickers are set after
        /// the await, so they are set once more after the constructor's own assignment.
        /// </summary>
        private async Task LoadDataAsync_Cust()
        {
            using (var matrixEntities = new MatrixEntities())
            {
                var Data = await matrixEntities.Customers
                    .Where(i => i.Deleted == false)
                    .ToListAsync();
                CMP_Customers.ItemsSource = Data;
                CMP_Customers.DisplayMemberPath = "Name";
                CMP_Customers.SelectedIndex = 0;
            }
            TXT_From.SelectedDate = DateTime.Today;
            TXT_To.SelectedDate = DateTime.Now;
        }
        /// <summary>
        /// Recomputes the totals over a date window from entries of every shift, unlike
        /// LoadDataAsync which filters by shift. Both pickers must hold a date: SelectedDate.Value
        /// throws when empty, and DateTime.Parse throws on empty picker text. The field data must
        /// already be filled, as dt_1Day_SelectedDateChanged does before calling here.
        /// </summary>
        private void LoadData()
        {
            var fromDate = TXT_From.SelectedDate.Value;
            var toDate = TXT_To.SelectedDate.Value;
            toDate = toDate.AddHours(23).AddMinutes(59).AddSeconds(59).AddMilliseconds(100);
            // Bounds come from the pickers' text, parsed with the current culture, so they carry
            // only the date part the picker shows.
            DateTime from = DateTime.Parse(TXT_From.Text);
            DateTime to = DateTime.Parse(TXT_To.Text);
           
            // Equal bounds mean one day. For example, 5 May to 5 May becomes 5 May 00:00 to 5 May
            // 23:59:59.100.
            if (from == to)
            {
                to = from.AddHours(23).AddMinutes(59).AddSeconds(59).AddMilliseconds(100);
            }
            // Compares each entry's date part against the bounds, so every entry dated on the last
            // day is kept because that bound sits at 23:59:59.100.
            data2 = data.Where(q => q.Time.Date >= from && q.Time.Date <= to).ToList();
            MyBills.ItemsSource = CollectionViewSource.GetDefaultView(data2);
            // A single-day range keeps the full day from the earlier widening; other ranges
            // shift both bounds.
            if (from.Date == to.Date)
            {
                to = from.AddHours(23).AddMinutes(59).AddSeconds(59).AddMilliseconds(100);
            }
            else
            {
                // Example for 5 May to 7 May: from becomes 5 May 00:01:59.100 and to becomes 7 May
                // 23:50:59.100. Entries outside that window are left out of every total below.
                from = from.AddHours(0).AddMinutes(1).AddSeconds(59).AddMilliseconds(100);
                to = to.AddHours(23).AddMinutes(50).AddSeconds(59).AddMilliseconds(100);
            }
            var currentShift = My.CurrentShift;
            var currentAccount = My.Account;
            // One query pulls the window's entries into memory. Each total below is a
            // LINQ-to-Objects sum over that list, and an empty match sums to 0.
            using (var matrixEntities = new QuateFen.Model.MatrixEntities())
            {
                // قائمة تحتوي على السجلات التي تطابق التاريخ
                var daftar = matrixEntities.DaftarToDays.Where(x => x.Time >= from && x.Time <= to).ToList();

                // 1. فاتورة مبيعات - الخصم
                decimal totalSales = daftar.Where(x => x.Type_Sand == "فاتورة مبيعات" && x.Time >= from && x.Time <= to).Sum(x => x.Amount);
                // Sales total here sums Amount, as LoadDataAsync does for the same box.
                txt_TotalSales.Text = totalSales.ToString("F2");

                // 2. تكاليف خدمة
                decimal totalCash = daftar.Where(x => x.Type_Sand == "تكاليف خدمة" && x.Time >= from && x.Time <= to).Sum(x => x.Paid);
                // The service-cost box sums Paid here, while LoadDataAsync sums Amount for the
                // same box.
                txt_Vod_Cash.Text = totalCash.ToString("F2");

                decimal totalVat = daftar.Where(x => x.Type_Sand == "فاتورة مبيعات" && x.Time >= from && x.Time <= to).Sum(x => x.TotalVat);
                txt_TotalVat.Text = totalVat.ToString("F2");

                decimal totalService = daftar.Where(x => x.Type_Sand == "فاتورة مبيعات" && x.Time >= from && x.Time <= to).Sum(x => x.TotalService);
                Txt_TotalService.Text = totalService.ToString("F2");



                // 5. فاتورة مبيعات - الدفع
                decimal totalPaidSales = daftar.Where(x => x.Type_Sand == "فاتورة مبيعات" && x.Time >= from && x.Time <= to).Sum(x => x.Paid);
                // Paid on sales invoices, next to their Amount in txt_TotalSales, so the two boxes
                // can differ when invoices are not fully paid.
                txt_PaidSales.Text = totalPaidSales.ToString("F2");

                // 6. مرتجع مبيعات - الخصم
                decimal totalRecall = daftar.Where(x => x.Type_Sand == "مرتجع مبيعات" && x.Time >= from && x.Time <= to).Sum(x => x.Amount);
                txt_RecallSales.Text = totalRecall.ToString("F2");

                // 7. صرف مرتجع مبيعات - الخصم
                decimal totalPaidSalesReturn = daftar.Where(x => x.Type_Sand == "صرف مرتجع مبيعات" && x.Time >= from && x.Time <= to).Sum(x => x.Amount);

                // إجمالي المبيعات (بعد خصم المرتجع)
                decimal totalMTotalSales = totalSales - totalRecall;
                // Net sales: for example, sales 1000 minus returns 150 shows "850.00".
                txt_Total_S_Sales.Text = totalMTotalSales.ToString("F2");

                // 8. فاتورة مشتريات - الخصم
                decimal totalPurchase = daftar.Where(x => x.Type_Sand == "فاتورة مشتريات" && x.Time >= from && x.Time <= to).Sum(x => x.Amount);
                txt_TotalPu.Text = totalPurchase.ToString("F2");

                // 9. تسديد دفعة للمورد - الدفع
                decimal totalPaidPurchase = daftar.Where(x => x.Type_Sand == "تسديد دفعة للمورد" && x.Time >= from && x.Time <= to).Sum(x => x.Paid);
                txt_P_Pu.Text = totalPaidPurchase.ToString("F2");

                // 10. مرتجع مشتريات - الخصم
                decimal totalRecallPurchase = daftar.Where(x => x.Type_Sand == "مرتجع مشتريات" && x.Time >= from && x.Time <= to).Sum(x => x.Amount);
                txt_Recall_Pu.Text = totalRecallPurchase.ToString("F2");

                // 11. سند مصروفات - الخصم (المصروفات بشكل عام)
                decimal totalExpenses = daftar.Where(x => x.Type_Sand == "سند مصروفات" && x.Time >= from && x.Time <= to).Sum(x => x.Amount);
                txt_TOtalExp.Text = totalExpenses.ToString("F2");

                // 12. سند مصروفات - الخصم (مصروفات إدارية)
                decimal adminExpenses = daftar.Where(x => x.Type_Sand == "سند مصروفات" && x.Description == "مصروفات إدارية" && x.Time >= from && x.Time <= to).Sum(x => x.Amount);
                // Only expense vouchers whose Description is exactly the administrative text count
                // here. Vouchers with other descriptions appear only in txt_TOtalExp.
                txt_TotalEx_E.Text = adminExpenses.ToString("F2");

                // 13. سند مصروفات - الخصم (مصروفات تشغيلية)
                decimal opExpenses = daftar.Where(x => x.Type_Sand == "سند مصروفات" && x.Description == "مصروفات تشغيلية" && x.Time >= from && x.Time <= to).Sum(x => x.Amount);
                txt_TotalEx_T.Text = opExpenses.ToString("F2");
            }
        }

        /// <summary>
        /// Also called with null arguments from ch_Today and ch_Month. The handler never reads
        /// sender or e, so that works. Being async void, those callers regain control at the first
        /// await, before the totals are written.
        /// </summary>
        private async void Btn_LoadData_Click(object sender, RoutedEventArgs e)
        {

            // The combo holds Shift entities from LoadShifts, so the cast yields null only when
            // nothing is selected.
            var selectedShift = ShiftComboBox.SelectedItem as Shift;

            if (selectedShift != null)
            {
                int shiftId = selectedShift.ID;
                using (var matrixEntities = new QuateFen.Model.MatrixEntities())
                {
                    // Query is built here but not run yet. It runs once for the ToList below and
                    // again when the foreach enumerates it.
                    var DataM = matrixEntities.DaftarToDays.Where(x => x.Issuer != null);

                    // Matches on the shift's ID through the Shift navigation, so entries with no
                    // shift are excluded.
                    data = DataM.Where(q => q.Shift.ID == shiftId).ToList();
                    // This pass covers every entry with an issuer across all shifts, not just the
                    // shift loaded into data. Entities from one context are the same instances, so
                    // a username filled here also shows in the grid rows.
                    foreach (var item in DataM)
                    {
                        if (item.Issuer == null)
                        {
                            MessageBox.Show(Loc.T("Msg.Reports.UserNameError"));
                            return;
                        }
                        item.Issuer.Username = item.Issuer?.Username ?? "لا يوجد مستخدم";
                    }
                    MyBills.ItemsSource = CollectionViewSource.GetDefaultView(data);

                    // At this point data2 is the same list object as data. The copy just below
                    // replaces it with a separate list.
                    data2 = data;
                }

            }
            else
            {
                MessageBox.Show(Loc.T("Msg.Shift.SelectValidShiftBeforeSearch"), Loc.T("Common.Error"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // Either branch leaves data2 as a new list holding the same entries as data. Later
            // type filters therefore build their own lists and leave data untouched.
            if (CMP_Customers.Text != null)
            {
                data2 = data.ToList();
            }
            else
            {
                data2 = data.ToList();
            }
            MyBills.ItemsSource = CollectionViewSource.GetDefaultView(data2);
            // Totals come from the database for the selected shift, not from the list in memory.
            await LoadDataAsync();

            // Hides the bill-items panel so it does not show a bill left over from an earlier
            // selection.
            Gr_MBills.Visibility = Visibility.Collapsed;

        }
        /// <summary>
        /// Each figure is its own SUM or COUNT query filtered by entry type and the selected shift.
        /// The casts to decimal? with ?? 0 turn an empty match into 0 instead of an exception from
        /// SumAsync. Callers run this only after Btn_LoadData_Click has confirmed a shift is
        /// selected.
        /// </summary>
        private async Task LoadDataAsync()
        {
            
            var fromDate = TXT_From.SelectedDate.Value;
            var toDate = TXT_To.SelectedDate.Value;
            toDate = toDate.AddHours(23).AddMinutes(59).AddSeconds(59).AddMilliseconds(100);
            DateTime from = DateTime.Parse(TXT_From.Text);
            DateTime to = DateTime.Parse(TXT_To.Text);
            if (from == to)
            {
                to = from.AddHours(23).AddMinutes(59).AddSeconds(59).AddMilliseconds(100);
            }
            var selectedShift = ShiftComboBox.SelectedItem as Shift;
            
            // The queries are awaited one after another because one Entity Framework context runs
            // only one async operation at a time.
            using (var matrixEntities = new QuateFen.Model.MatrixEntities())
            {
                // 1. فاتورة مبيعات - الخصم
                decimal totalSales = await matrixEntities.DaftarToDays.Where(x => x.Type_Sand == "فاتورة مبيعات" && x.Shift.ID == selectedShift.ID).SumAsync(x => (decimal?)x.Amount) ?? 0;
                txt_TotalSales.Text = totalSales.ToString("F2");

                // 2. تكاليف خدمة
                decimal totalCash = await matrixEntities.DaftarToDays.Where(x => x.Type_Sand == "تكاليف خدمة" && x.Shift.ID == selectedShift.ID).SumAsync(x => (decimal?)x.Amount) ?? 0;
                txt_Vod_Cash.Text = totalCash.ToString("F2");

                decimal totalVat = await matrixEntities.DaftarToDays.Where(x => x.Type_Sand == "فاتورة مبيعات" && x.Shift.ID == selectedShift.ID).SumAsync(x => (decimal?)x.TotalVat) ?? 0;
                txt_TotalVat.Text = totalVat.ToString("F2");

                decimal totalService = await matrixEntities.DaftarToDays.Where(x => x.Type_Sand == "فاتورة مبيعات" && x.Shift.ID == selectedShift.ID).SumAsync(x => (decimal?)x.TotalService) ?? 0;
                Txt_TotalService.Text = totalService.ToString("F2");

                // Delivery total and count cover sales invoices only. For example, delivery values
                // 10, 0 and 15 give total "25.00" and count 2, since the count keeps only
                // Delievery > 0.
                decimal totalDelievery = await matrixEntities.DaftarToDays.Where(x => x.Type_Sand == "فاتورة مبيعات" && x.Shift.ID == selectedShift.ID).SumAsync(x => (decimal?)x.Delievery) ?? 0;

                int count = await matrixEntities.DaftarToDays.Where(x => x.Type_Sand == "فاتورة مبيعات" && x.Shift.ID == selectedShift.ID && x.Delievery > 0).CountAsync();

                txt_TotalDelievery.Text = totalDelievery.ToString("F2");
                txt_TotalDelieveryCount.Text = count.ToString();
                // 6 فاتورة مبيعات - الدفع
                decimal totalPaidSales = await matrixEntities.DaftarToDays.Where(x => x.Type_Sand == "فاتورة مبيعات" && x.Shift.ID == selectedShift.ID).SumAsync(x => (decimal?)x.Paid) ?? 0;
                txt_PaidSales.Text = totalPaidSales.ToString("F2");

                // 7. مرتجع مبيعات - الخصم
                decimal totalRecall = await matrixEntities.DaftarToDays.Where(x => x.Type_Sand == "مرتجع مبيعات" && x.Shift.ID == selectedShift.ID).SumAsync(x => (decimal?)x.Amount) ?? 0;
                txt_RecallSales.Text = totalRecall.ToString("F2");

                // 8. صرف مرتجع مبيعات - الخصم
                decimal totalPaidSalesReturn = await matrixEntities.DaftarToDays.Where(x => x.Type_Sand == "صرف مرتجع مبيعات" && x.Shift.ID == selectedShift.ID).SumAsync(x => (decimal?)x.Amount) ?? 0;

                // إجمالي المبيعات (بعد خصم المرتجع)
                decimal totalMTotalSales = totalSales - totalRecall;
                txt_Total_S_Sales.Text = totalMTotalSales.ToString("F2");

                // 9. فاتورة مشتريات - الخصم
                decimal totalPurchase = await matrixEntities.DaftarToDays.Where(x => x.Type_Sand == "فاتورة مشتريات" && x.Shift.ID == selectedShift.ID).SumAsync(x => (decimal?)x.Amount) ?? 0;
                txt_TotalPu.Text = totalPurchase.ToString("F2");

                // 10. تسديد دفعة للمورد - الدفع
                decimal totalPaidPurchase = await matrixEntities.DaftarToDays.Where(x => x.Type_Sand == "تسديد دفعة للمورد" && x.Shift.ID == selectedShift.ID).SumAsync(x => (decimal?)x.Paid) ?? 0;
                txt_P_Pu.Text = totalPaidPurchase.ToString("F2");

                // 11. مرتجع مشتريات - الخصم
                decimal totalRecallPurchase = await matrixEntities.DaftarToDays.Where(x => x.Type_Sand == "مرتجع مشتريات" && x.Shift.ID == selectedShift.ID).SumAsync(x => (decimal?)x.Amount) ?? 0;
                txt_Recall_Pu.Text = totalRecallPurchase.ToString("F2");

                // 12. سند مصروفات - الخصم (المصروفات بشكل عام)
                decimal totalExpenses = await matrixEntities.DaftarToDays.Where(x => x.Type_Sand == "سند مصروفات" && x.Shift.ID == selectedShift.ID).SumAsync(x => (decimal?)x.Amount) ?? 0;
                txt_TOtalExp.Text = totalExpenses.ToString("F2");

                // 13. سند مصروفات - الخصم (مصروفات إدارية)
                decimal adminExpenses = await matrixEntities.DaftarToDays.Where(x => x.Type_Sand == "سند مصروفات" && x.Description == "مصروفات إدارية" && x.Shift.ID == selectedShift.ID).SumAsync(x => (decimal?)x.Amount) ?? 0;
                txt_TotalEx_E.Text = adminExpenses.ToString("F2");

                // 14. سند مصروفات - الخصم (مصروفات تشغيلية)
                decimal opExpenses = await matrixEntities.DaftarToDays.Where(x => x.Type_Sand == "سند مصروفات" && x.Description == "مصروفات تشغيلية" && x.Shift.ID == selectedShift.ID).SumAsync(x => (decimal?)x.Amount) ?? 0;
                txt_TotalEx_T.Text = opExpenses.ToString("F2");
            }
        }
        /// <summary>
        /// Prints the summary statement for the rows in data2. It needs a saved profile and at
        /// least one row, and returns silently when data2 is null or empty. The totals printed are
        /// whatever the text boxes show from the last load.
        /// </summary>
        private void Btn_PrintData_Click(object sender, RoutedEventArgs e)
        {
            var Profile = QuateFen.Helper.ProfileManagment.Load_My();
            if (Profile == null)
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
            // TotalPaid is the paid-from-sales text; RasedNow is filled with the total-sales text,
            // as is TotalBills.
            var ReportParameterArray = new ReportParameter[]
{
new ReportParameter("Title",Loc.P("Print.Title.CustomerStatement") ),
new ReportParameter("Name",CMP_Customers.Text),
new ReportParameter("FromDate",TXT_From.Text),
new ReportParameter("ToDate",TXT_To.Text),
new ReportParameter("Date",DateTime.Now.ToShortDateString()),
new ReportParameter("Phone",Profile.Phone),
new ReportParameter("Cmp_Name",""),
new ReportParameter("Cmp_Address",Profile.Address),
new ReportParameter("Cmp_Phone",Profile.Phone),
new ReportParameter("ImagePath","file:///"+Profile.ImagePath),
new ReportParameter("Return",txt_RecallSales.Text.ToString()),
new ReportParameter("PaidReturn",""),
new ReportParameter("TotalBills",txt_TotalSales.Text.ToString()),
new ReportParameter("PaidCust",txt_PaidSales.Text.ToString()),
new ReportParameter("TotalPaid",txt_PaidSales.Text.ToString()),
new ReportParameter("RasedNow",txt_TotalSales.Text.ToString())
};
            //للطباعة A4 او 8سم  
            var checkinA4 = CHK_A4.IsChecked.Value;

            string rdlcFile = checkinA4 ? "kashf8Cm.rdlc" : "kashf8Cm.rdlc";
            // The dataset name must match the one declared inside the report template, or the rows
            // will not bind.
            new RDCLDirectPrint(rdlcFile, "DafterToDaysDS", data2, ReportParameterArray).Print();
            return;


        }
        /// <summary>
        /// Cache of every bill item, refilled on each LoadSalesData call by LoadAllBillItems.
        /// </summary>
        List<BillItem> allBillItems;
        /// <summary>
        /// One row of the best-sellers grid, grouping the bill items sold under one menu entry.
        /// LoadSalesData sets them and fills Sold. The Prod and Grou setters raise change events
        /// for the names and IDs derived from them, so bindings on Name, Id, NameGro and IdG
        /// refresh together.
        /// </summary>
        public class TempSoldProducts : INotifyPropertyChanged
        {
            public TheMenu them { get; set; }
            Product prod;
            public Product Prod
            {
                get => prod;
                set
                {
                    // Skips notification when the same reference is assigned again.
                    if (prod != value)
                    {
                        prod = value;
                        OnPropertyChanged(nameof(Prod));
                        OnPropertyChanged(nameof(Name));
                        OnPropertyChanged(nameof(Id));
                    }
                }
            }
            Group grou;
            public Group Grou
            {
                get => grou;
                set
                {
                    if (grou != value)
                    {
                        grou = value;
                        OnPropertyChanged(nameof(Grou));
                        OnPropertyChanged(nameof(NameGro));
                        OnPropertyChanged(nameof(IdG));
                    }
                }
            }

            public string NameGro => Grou?.Type_Group;
            public string Name => Prod?.Name;
            /// <summary>
            /// Id is 0 when no product is set, and IdG is 0 when no group is set.
            /// </summary>
            public int Id => Prod?.ID ?? 0;
            public int IdG => Grou?.ID ?? 0;

            /// <summary>
            /// Plain list with no change events. The totals below are recalculated on each read, so
            /// it is filled before the grid binds.
            /// </summary>
            public List<BillItem> Sold { get; } = new List<BillItem>();

            /// <summary>
            /// Quantity sold (Amount, the factor multiplied by Price in the print code) against
            /// money value (Total). For example, two items with Amount 2 and 3 give TotalSoldAmount
            /// 5.
            /// </summary>
            public decimal TotalSoldAmount => Sold.Sum(x => x.Amount);
            public decimal TotalSoldValue => Sold.Sum(x => x.Total);

            public event PropertyChangedEventHandler PropertyChanged;
            protected void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        private void LoadAllBillItems()
        {
            // Reads the whole BillItems table through the shared context. Date filtering happens
            // afterwards in memory.
            allBillItems = Entities.BillItems.ToList(); // جلب كل الأصناف مرة واحدة
        }
        /// <summary>
        /// Builds the best-sellers view for the picked date range. It swaps the bills grid for
        /// dg2_Copy1 first, so an early return still leaves that view showing. The finally block
        /// hides the loading indicator on every exit, including the early returns and a caught
        /// exception.
        /// </summary>
        private void LoadSalesData()
        {
            LoadAllBillItems();
            LoadingIndicator.Visibility = Visibility.Visible;
            try
            {
                gr_mybills.Visibility = Visibility.Collapsed;
                dg2_Copy1.Visibility = Visibility.Visible;
                if (!TXT_From.SelectedDate.HasValue || !TXT_To.SelectedDate.HasValue)
                {
                    MessageBox.Show(Loc.T("Msg.Reports.SelectValidDates"));
                    return;
                }

                // Range covers whole days, e.g. From 5 May and To 7 May match bills from 5 May
                // 00:00 up to but not including 8 May 00:00.
                var fromDate = TXT_From.SelectedDate.Value.Date;
                var toDate = TXT_To.SelectedDate.Value.Date.AddDays(+1);

                // Items whose OwnerBill is null are dropped before the time test, so reading Time
                // cannot fail on them.
                var items = allBillItems.Where(z => z.OwnerBill != null && z.OwnerBill.Time >= fromDate && z.OwnerBill.Time < toDate);

                // With no items in range, dg2_Copy1 keeps whatever rows it showed before.
                if (items.Count() == 0)
                {
                    return;
                }

                var grouped = new Dictionary<int, TempSoldProducts>();

                foreach (var item in items)
                {
                    // Items without a menu entry count toward nothing in this view.
                    if (item.TheMenu != null)
                    {
                        int id = item.TheMenu.ID;
                        // Groups by menu ID, creating a row the first time an ID appears. Items
                        // from different bills under the same menu entry add up in one row.
                        if (!grouped.TryGetValue(id, out var tempProduct))
                        {
                            tempProduct = new TempSoldProducts { them = item.TheMenu };
                            grouped[id] = tempProduct;
                        }
                        tempProduct.Sold.Add(item);
                    }
                }

                // Largest quantity first.
                var SellingProducts = grouped.Values.OrderByDescending(x => x.TotalSoldAmount).ToList();

                dg2_Copy1.ItemsSource = SellingProducts;

            }
            catch (Exception ex)
            {
                MessageBox.Show(Loc.F("Msg.Dafters_V3.LoadError", ex.Message) + "\n" + Loc.F("Msg.Dafters_V3.LoadErrorDetails", ex.StackTrace));
            }
            finally
            {
                LoadingIndicator.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Filters the grid by the selected item's Tag. Each item must carry a Tag, since ToString
        /// is called on it. "All" shows data2 as is. Each entry-type tag shows a fresh list of
        /// matching rows, so switching type always starts from the full data2. The best-sellers tag
        /// runs LoadSalesData. Any other tag leaves the grid unchanged.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var ss = (sender as ComboBox);
            var tg = ss.SelectedItem as ComboBoxItem;
            if (tg != null)
            {
                var tag = tg.Tag.ToString();

                // With nothing loaded yet every tag, the best-sellers one included, does nothing.
                if (data2 == null)
                {
                    return;
                }
                if (tag == "All")
                {
                    // Bound to the raw list rather than a collection view, unlike the loads above.
                    MyBills.ItemsSource = data2;
                    gr_mybills.Visibility = Visibility.Visible;
                    dg2_Copy1.Visibility = Visibility.Collapsed;

                    return;
                }
                if (tag == "فاتورة مبيعات")
                {
                    var A = data2.Where(t => t.Type_Sand == tag).ToList();
                    MyBills.ItemsSource = A;
                    gr_mybills.Visibility = Visibility.Visible;
                    dg2_Copy1.Visibility = Visibility.Collapsed;

                }
                if (tag == "فاتورة مشتريات")
                {
                    var A = data2.Where(t => t.Type_Sand == tag).ToList();
                    MyBills.ItemsSource = A;
                    gr_mybills.Visibility = Visibility.Visible;
                    dg2_Copy1.Visibility = Visibility.Collapsed;

                }
                if (tag == "سند مصروفات")
                {
                    var A = data2.Where(t => t.Type_Sand == tag).ToList();
                    MyBills.ItemsSource = A;
                    gr_mybills.Visibility = Visibility.Visible;
                    dg2_Copy1.Visibility = Visibility.Collapsed;

                }
                if (tag == "تكاليف خدمة")
                {
                    var A = data2.Where(t => t.Type_Sand == tag).ToList();
                    MyBills.ItemsSource = A;
                    gr_mybills.Visibility = Visibility.Visible;
                    dg2_Copy1.Visibility = Visibility.Collapsed;

                }
                if (tag == "مرتجع مبيعات")
                {
                    var A = data2.Where(t => t.Type_Sand == tag).ToList();
                    MyBills.ItemsSource = A;
                    gr_mybills.Visibility = Visibility.Visible;
                    dg2_Copy1.Visibility = Visibility.Collapsed;

                }
                if (tag == "مرتجع مشتريات")
                {
                    var A = data2.Where(t => t.Type_Sand == tag).ToList();
                    MyBills.ItemsSource = A;
                    gr_mybills.Visibility = Visibility.Visible;
                    dg2_Copy1.Visibility = Visibility.Collapsed;

                }
                if (tag == "المبيعات الأكثر مبيعا")

                {
                    // This branch does not touch gr_mybills or dg2_Copy1 here; LoadSalesData
                    // switches them itself.
                    LoadSalesData();


                }
            }
        }
        /// <summary>
        /// Opens the customer finder modally and, when it returns a customer, makes that the
        /// combo's selection. Its name is used as the Name parameter on printed statements.
        /// </summary>
        private void SearchCustomersBtnClick(object sender, RoutedEventArgs e)
        {
            var Finder = new Cust.Customers();
            Finder.ShowDialog();

            if (Finder.cust != null)
            {
                CMP_Customers.SelectedItem = Finder.cust;
            }

        }
        /// <summary>
        /// Rebinds the grid to the whole of data, discarding any type or bill-number filter.
        /// </summary>
        private void showAllData(object sender, RoutedEventArgs e)
        {
            MyBills.ItemsSource = CollectionViewSource.GetDefaultView(data);
        }
        /// <summary>
        /// Shows the detail panel that fits the selected entry's type. Row span 1 leaves room for a
        /// detail panel under the list, and row span 2 lets the list fill both rows. Types not
        /// named in the branches below keep the current layout.
        /// </summary>
        private void BillSelected(object sender, SelectionChangedEventArgs e)
        {


            if (sender is DataGrid dataGrid)
            {
                var select = dataGrid.SelectedItem;

                if (select is DaftarToDay Selected_Daftar)
                {
                    // Bill_ID is looked up among sales bills for every entry type. For a return
                    // entry, the same number is then looked up among sales returns below.
                    Bill Selected_BillSale = Entities.Bills.FirstOrDefault(q => q.ID == Selected_Daftar.Bill_ID);
                    if (Selected_BillSale == null)
                    {
                        Gr_MBills.Visibility = Visibility.Collapsed;
                        Gr_RecallBill.Visibility = Visibility.Collapsed;


                    }
                    else
                    {
                        BillSaleLog.ItemsSource = Selected_BillSale.BillItems;

                    }

                    // Both the return and the return-payment types use the returns panel, with
                    // items read from the return whose ID equals Bill_ID.
                    if (Selected_Daftar.Type_Sand == "مرتجع مبيعات"
                        || Selected_Daftar.Type_Sand == "صرف مرتجع مبيعات")
                    {
                        Grid.SetRowSpan(gr_mybills, 1);

                        BillSalesReturns Selected_BillSaleR = Entities.BillSalesReturnss.FirstOrDefault(q => q.ID == Selected_Daftar.Bill_ID);
                        Gr_MBills.Visibility = Visibility.Collapsed;
                        Gr_RecallBill.Visibility = Visibility.Visible;
                        // With no matching return, the panel is hidden again after the message, so
                        // no stale items stay visible.
                        if (Selected_BillSaleR == null)
                        {
                            MessageBox.Show(Loc.T("Msg.Returns.WrongInvoiceNumberOnReturn"));
                            Gr_RecallBill.Visibility = Visibility.Collapsed;

                            return;
                        }


                        BillSaleLog_Recall.ItemsSource = Selected_BillSaleR.BillItemSalesReturnss;

                    }
                    else if (Selected_Daftar.Type_Sand == "فاتورة مبيعات")
                    {

                        Gr_MBills.Visibility = Visibility.Visible;
                        Grid.SetRowSpan(gr_mybills, 1);


                        Gr_RecallBill.Visibility = Visibility.Collapsed;
                        // BillSaleLog already got this bill's items above. When no bill matched,
                        // the method stops here with the panel visible.
                        if (Selected_BillSale == null)
                        {
                            return;
                        }


                        BillSaleLog.ItemsSource = Selected_BillSale.BillItems;

                    }
                    else if (Selected_Daftar.Type_Sand == "تحصيل دفعة من عميل")
                    {
                        Grid.SetRowSpan(gr_mybills, 2);

                        Gr_MBills.Visibility = Visibility.Collapsed;
                        Gr_RecallBill.Visibility = Visibility.Collapsed;


                    }
                    else if (Selected_Daftar.Type_Sand == "رصيد أول المده")
                    {
                        Grid.SetRowSpan(gr_mybills, 2);


                        Gr_MBills.Visibility = Visibility.Collapsed;
                        Gr_RecallBill.Visibility = Visibility.Collapsed;


                    }
                    else if (Selected_Daftar.Type_Sand == "ترحيل الي الخزنة")
                    {
                        Gr_MBills.Visibility = Visibility.Collapsed;
                        Gr_RecallBill.Visibility = Visibility.Collapsed;
                        Grid.SetRowSpan(gr_mybills, 2);


                    }
                    else if (Selected_Daftar.Type_Sand == "سند مصروفات")
                    {
                        Gr_MBills.Visibility = Visibility.Collapsed;
                        Gr_RecallBill.Visibility = Visibility.Collapsed;
                        Grid.SetRowSpan(gr_mybills, 2);


                    }
                }

            }

        }
        
        /// <summary>
        /// Exact bill-number search within data. Empty or non-numeric text shows the same prompt
        /// and changes nothing. A number with no match leaves the grid empty.
        /// </summary>
        private void SearchBill_Click(object sender, RoutedEventArgs e)
        {
            if (txt_IDBill.Text == "")
            {
                System.Windows.MessageBox.Show(Loc.T("Msg.Dafters_V3.EnterBillNumber"));
                return;
            }
            var BillID = 0;

            try
            {

                BillID = int.Parse(txt_IDBill.Text);

            }
            catch (Exception wer)
            {

                System.Windows.MessageBox.Show(string.Concat(Loc.T("Msg.Dafters_V3.EnterBillNumber")));
                return;
            }

            if (data == null)
            {
                return;
            }
            // Deferred query over the current data list, evaluated when the grid enumerates it.
            var BillL = data.Where(q => q.Bill_ID == BillID);
            if (BillL == null)
            {
                System.Windows.MessageBox.Show(Loc.T("Msg.Dafters_V3.EnterValidBillNumber"));
                return;
            }
            MyBills.ItemsSource = BillL;


        }

        /// <summary>
        /// Toggles between the media panel and the main panel. Both media elements are told to play
        /// in either direction.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            if (st_Media.Visibility == Visibility.Visible)
            {
                btn_E.Visibility = Visibility.Collapsed;
                st_Media.Visibility = Visibility.Collapsed;
                St_All.Visibility = Visibility.Visible;
                this.myMediaElement.Play();
                this.myMediaElement2.Play();

            }
            else
            {
                st_Media.Visibility = Visibility.Visible;
                btn_E.Visibility = Visibility.Visible;
                St_All.Visibility = Visibility.Collapsed;
                this.myMediaElement.Play();
                this.myMediaElement2.Play();

            }
        }

        /// <summary>
        /// When playback ends, returns to the main panel and closes both media elements.
        /// </summary>
        private void media_MediaEnded(object sender, RoutedEventArgs e)
        {
            btn_E.Visibility = Visibility.Collapsed;
            st_Media.Visibility = Visibility.Collapsed;
            St_All.Visibility = Visibility.Visible;
            this.myMediaElement.Stop();
            this.myMediaElement2.Stop();
            myMediaElement.Close();
            myMediaElement2.Close();
        }
        /// <summary>
        /// Prints a detailed statement from the rows the grid currently shows, in their shown
        /// filter. Sales invoices add their bill items to DataSet1, sales returns add their return
        /// items to DataSet2, and customer collections and customer payments add the entries
        /// themselves to DataSet3. Rows of other types are skipped.
        /// </summary>
        private void PrintDetaisBtnClick(object sender, RoutedEventArgs e)
        {
            var Profile = QuateFen.Helper.ProfileManagment.Load_My();
            if (Profile == null)
            {
                System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Settings.SetupProfileFirst"), Loc.T("Msg.Common.Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                return;
            }
            var Data = MyBills.Items.OfType<DaftarToDay>();
            var data1 = new List<BillItem>();
            // This local data2 holds return items and hides the field of the same name inside this
            // method.
            var data2 = new List<BillItemSalesReturns>();
            var data3 = new List<DaftarToDay>();
            foreach (var item in Data)
            {
                if (item.Type_Sand == "مرتجع مبيعات")
                {
                    // An entry whose bill or return is no longer found adds nothing, without a
                    // message.
                    var Reurn = My.Entities.BillSalesReturnss.FirstOrDefault(q => q.ID == item.Bill_ID);
                    if (Reurn != null)
                    {
                        data2.AddRange(Reurn.BillItemSalesReturnss);
                    }
                }
                else if (item.Type_Sand == "فاتورة مبيعات")
                {
                    var Sales = My.Entities.Bills.FirstOrDefault(q => q.ID == item.Bill_ID);
                    if (Sales != null)
                    {
                        data1.AddRange(Sales.BillItems);
                    }
                }
                else if (item.Type_Sand == "تحصيل دفعة من عميل" || item.Type_Sand == "تسديد دفعة لعميل")
                {
                    data3.Add(item);
                }

            }

            var ReportParameterArray = new ReportParameter[]
{
new ReportParameter("Title",Loc.P("Print.Title.CustomerStatementDetailed") ),
new ReportParameter("Name",CMP_Customers.Text),
new ReportParameter("FromDate",TXT_From.Text),
new ReportParameter("ToDate",TXT_To.Text),
new ReportParameter("Date",DateTime.Now.ToShortDateString()),
new ReportParameter("Phone",Profile.Phone),
new ReportParameter("Cmp_Name",""),
new ReportParameter("Cmp_Address",Profile.Address),
new ReportParameter("Cmp_Phone",Profile.Phone),
new ReportParameter("ImagePath","file:///"+Profile.ImagePath),
new ReportParameter("Return",txt_RecallSales.Text.ToString()),
new ReportParameter("PaidReturn",""),
new ReportParameter("TotalBills",txt_TotalSales.Text.ToString()),
new ReportParameter("PaidCust",txt_PaidSales.Text.ToString()),
new ReportParameter("TotalPaid",""),
new ReportParameter("RasedNow","")
};


            // The size is chosen by isA4 here, not by CHK_A4 as in the other print paths. The
            // three dataset names must match those in the chosen template.
            new RDCLDirectPrint(
                isA4.IsChecked.Value?"kashfDetailsA4.rdlc": "kashfDetails8Cm.rdlc",
                new List<QuateFen.Helper.Models.DataSetRDLCPrint> {
                new QuateFen.Helper.Models.DataSetRDLCPrint{DSName="DataSet2", Data=data2 },
                new QuateFen.Helper.Models.DataSetRDLCPrint{DSName="DataSet3", Data=data3 },
                new QuateFen.Helper.Models.DataSetRDLCPrint{DSName="DataSet1", Data=data1 }
                }
                , ReportParameterArray).Print();

        }

        private void CMP_Sanad_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void SelectionDateChanges(object sender, SelectionChangedEventArgs e)
        {
            if (TXT_To.SelectedDate.HasValue)
            {
                if (TXT_From.SelectedDate.HasValue)
                {

                }
            }
        }
        private void SearchByBillTextChanged(object sender, TextChangedEventArgs e)
        {
            if (data == null)
            {
                return;
            }
            var BillL = data.Where(i => i.Bill_ID.ToString().StartsWith(txt_IDBill.Text));

            MyBills.ItemsSource = BillL;
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {

        }

        private void CheckBox_Click_1(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Switches to single-day mode for today and reloads the selected shift. The checkboxes are
        /// cleared by hand, so only one range option stays checked.
        /// </summary>
        private void ch_Today(object sender, RoutedEventArgs e)
        {
            ch_Year.IsChecked = false;
            ch_Monthh.IsChecked = false;
            ch_other.IsChecked = false;
            TXT_From.SelectedDate = DateTime.Today;

            // Today's range ends at 23:59. The pickers keep only the date, and LoadData widens the
            // end bound to 23:59:59.100 anyway.
            TXT_To.SelectedDate = DateTime.Today.AddHours(23).AddMinutes(59);
            dt_1Day.SelectedDate = DateTime.Now;
            gr_Fr.Visibility = Visibility.Collapsed;
            gr_To.Visibility = Visibility.Collapsed;
            bt_From_To.Visibility = Visibility.Hidden;

            gr_1day.Visibility = Visibility.Visible;


            // Reload needs a selected shift; without one the handler shows its error and stops.
            Btn_LoadData_Click(null, null);
        }

        /// <summary>
        /// Sets the whole current year, 1 January to 31 December. It does not reload; the range
        /// button shown here starts the load.
        /// </summary>
        private void ch_Year_Click(object sender, RoutedEventArgs e)
        {
            ch_Monthh.IsChecked = false;
            ch_Totady.IsChecked = false;
            ch_other.IsChecked = false;

            var s1 = DateTime.Today;
            TXT_From.SelectedDate = new DateTime(s1.Year, 1, 1);
            TXT_To.SelectedDate = new DateTime(s1.Year, 12, 31);
            bt_From_To.Visibility = Visibility.Visible;

            gr_Fr.Visibility = Visibility.Visible;
            gr_To.Visibility = Visibility.Visible;
            gr_1day.Visibility = Visibility.Collapsed;
        }

        private void ch_Month_Click(object sender, RoutedEventArgs e)
        {
            ch_Totady.IsChecked = false;
            ch_Year.IsChecked = false;
            ch_other.IsChecked = false;
            var s1 = DateTime.Today;
            TXT_From.SelectedDate = new DateTime(s1.Year, s1.Month, 1);
            // Runs to the first day of the next month plus 23:59. For example, on 14 March the
            // range is 1 March to 1 April 23:59, so 1 April is inside it.
            TXT_To.SelectedDate = new DateTime(s1.Year, s1.Month, 1).AddMonths(1).AddHours(23).AddMinutes(59);
            bt_From_To.Visibility = Visibility.Collapsed;

            gr_Fr.Visibility = Visibility.Visible;
            gr_To.Visibility = Visibility.Visible;
            gr_1day.Visibility = Visibility.Collapsed;
            // Reloads the selected shift immediately, so the range button is hidden for this
            // option.
            Btn_LoadData_Click(null, null);

        }

        private void txt_1Day_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Loads entries from every shift except type "رصيد مبيعات" through a new context, keeps
        /// those dated on the picked day, then recalculates totals with LoadData. dt_1Day must hold
        /// a date here, since SelectedDate.Value throws when it is empty.
        /// </summary>
        private void dt_1Day_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            using (var matrixEntities = new QuateFen.Model.MatrixEntities())
            {
                var DataM = matrixEntities.DaftarToDays;

                data = DataM.Where(q => q.Type_Sand != "رصيد مبيعات").ToList();
                MyBills.ItemsSource = CollectionViewSource.GetDefaultView(data);

                data2 = data;

                TXT_From.SelectedDate = DateTime.Today;
                TXT_To.SelectedDate = DateTime.Now;


            }
            var from = dt_1Day.SelectedDate.Value;
            var to = from;
            // For 5 May, to becomes 5 May 23:59:59.100, so the date-part comparison below keeps
            // exactly the entries dated 5 May.
            to = to.AddHours(23).AddMinutes(59).AddSeconds(59).AddMilliseconds(100);
            TXT_From.SelectedDate = from;
            // Both pickers get the same day, so LoadData takes its single-day path.
            TXT_To.SelectedDate = from;
            data2 = data.Where(q => q.Time.Date >= from && q.Time.Date <= to).ToList();
            MyBills.ItemsSource = CollectionViewSource.GetDefaultView(data2);
            LoadData();
        }

        /// <summary>
        /// Shows the free range pickers and the range button without loading anything. The load
        /// waits for that button.
        /// </summary>
        private void ch_other_Click(object sender, RoutedEventArgs e)
        {
            ch_Totady.IsChecked = false;
            ch_Year.IsChecked = false;
            ch_Monthh.IsChecked = false;
            var ss = DateTime.Today;

            bt_From_To.Visibility = Visibility.Visible;

            gr_Fr.Visibility = Visibility.Visible;
            gr_To.Visibility = Visibility.Visible;
            gr_1day.Visibility = Visibility.Collapsed;
        }

        #region فاتورة مبيعات
        /// <summary>
        /// Prints one sales bill. A null BillId or an unknown ID shows "not found". A saved profile
        /// is required. Several template parameters carry other values under their names: TaxNum
        /// holds the bill ID, To_Address the current user, To_Phone the discount and To_Email the
        /// customer code.
        /// </summary>
        void pritnSalesBill(int? BillId)
        {
            var SalesBill = My.Entities.Bills.FirstOrDefault(i => i.ID == BillId);
            if (SalesBill == null)
            {
                MessageBox.Show(Loc.T("Msg.Reports.InvoiceNotFound"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            var Profile = QuateFen.Helper.ProfileManagment.Load_My();

            if (Profile == null)
            {
                System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Settings.SetupProfileFirst"), Loc.T("Msg.Common.Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                return;
            }

            // Total is the pre-discount item sum and Remain is what is still unpaid. For example,
            // items 2×50 and 1×30 give Total 130. A bill TotalPrice of 120 with 100 paid gives
            // Remain 20, and OldTotal is the customer's wallet plus that 20.
            var TotalPrice = SalesBill.BillItems.Sum(q => q.Price * q.Amount);
            var Remain = (SalesBill.TotalPrice - SalesBill.PaidPrice);
            var ReportParameterArray = new ReportParameter[]
            {
new ReportParameter("Title",Loc.P("Print.Title.SalesInvoice") ),
new ReportParameter("Cmp_Name",Profile.Name),
new ReportParameter("ImagePath","file:///"+Profile.ImagePath),
new ReportParameter("Cmp_Address",Profile.Address),
new ReportParameter("Cmp_City","" ),
new ReportParameter("Cmp_Phone",Profile.Phone),
new ReportParameter("TaxNum",SalesBill.ID.ToString()),
new ReportParameter("Date",SalesBill.Time.ToString()),
new ReportParameter("BarCode"," "),
new ReportParameter("To_Name",SalesBill.Customer?.Name.ToString() ?? ""),
new ReportParameter("To_Address",My.Account.Username.ToString()),
new ReportParameter("To_Phone",SalesBill.Discount.ToString("F1")),
new ReportParameter("To_Email",SalesBill.Customer?.CodeCust.ToString() ?? ""),
new ReportParameter("Paid",SalesBill.PaidPrice.ToString("F1")),
new ReportParameter("Remain",Remain.ToString("F1")),
new ReportParameter("TotalAfterDis",SalesBill.TotalPrice.ToString("F1")),
new ReportParameter("Total",TotalPrice.ToString("F1")),
new ReportParameter("Footer",Profile.Footer),
new ReportParameter("OldTotal",((SalesBill.Customer?.CurrentWallet ?? 0)+Remain).ToString("F1")),
new ReportParameter("RasedNow",SalesBill.Customer?.CurrentWalletRep ?? "")

            };

            string rdlcFile = CHK_A4.IsChecked.Value ? "BillsA4.rdlc" : "Bills8Cm.rdlc";

            new RDCLDirectPrint(rdlcFile, "DataSet1", SalesBill.BillItems, ReportParameterArray).Print();
        }
        #endregion
        #region فاتورة مشتريات
        /// <summary>
        /// Same layout and parameter mapping as the sales bill, but for a supplier bill and its
        /// items. Supplier is read without a null check, so each purchase bill here is expected to
        /// have one.
        /// </summary>
        void pritnPurBill(int? BillId)
        {
            var purchaseBill = My.Entities.BillSupliers.FirstOrDefault(i => i.ID == BillId);
            if (purchaseBill == null)
            {
                MessageBox.Show(Loc.T("Msg.Reports.InvoiceNotFound"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            var Profile = QuateFen.Helper.ProfileManagment.Load_My();

            if (Profile == null)
            {
                System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Settings.SetupProfileFirst"), Loc.T("Msg.Common.Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                return;
            }

            var TotalPrice = purchaseBill.BillItemSupliers.Sum(q => q.Price * q.Amount);
            var Remain = (purchaseBill.TotalPrice - purchaseBill.PaidPrice);
            var ReportParameterArray = new ReportParameter[]
            {
new ReportParameter("Title",Loc.P("Print.Title.PurchaseInvoice")),
new ReportParameter("Cmp_Name",Profile.Name),
new ReportParameter("ImagePath","file:///"+Profile.ImagePath),
new ReportParameter("Cmp_Address",Profile.Address),
new ReportParameter("Cmp_City","" ),
new ReportParameter("Cmp_Phone",Profile.Phone),
new ReportParameter("TaxNum",purchaseBill.ID.ToString()),
new ReportParameter("Date",purchaseBill.Time.ToString()),
new ReportParameter("BarCode"," "),
new ReportParameter("To_Name",purchaseBill.Supplier.Name.ToString()),
new ReportParameter("To_Address",My.Account.Username.ToString()),
new ReportParameter("To_Phone",purchaseBill.Discount.ToString("F1")),
new ReportParameter("To_Email",purchaseBill.Supplier.CodeSup.ToString()),
new ReportParameter("Paid",purchaseBill.PaidPrice.ToString("F1")),
new ReportParameter("Remain",Remain.ToString("F1")),
new ReportParameter("TotalAfterDis",purchaseBill.TotalPrice.ToString("F1")),
new ReportParameter("Total",TotalPrice.ToString("F1")),
new ReportParameter("Footer",Profile.Footer),
new ReportParameter("OldTotal",(purchaseBill.Supplier.CurrentWallet+Remain).ToString("F1")),
new ReportParameter("RasedNow",purchaseBill.Supplier.CurrentWalletRep)
            };

            string rdlcFile = CHK_A4.IsChecked.Value ? "BillsA4.rdlc" : "Bills8Cm.rdlc";

            new RDCLDirectPrint(rdlcFile, "DataSet1", purchaseBill.BillItemSupliers, ReportParameterArray).Print();
        }
        #endregion
        /// <summary>
        /// Prints a payment receipt from report parameters only; the "Sales" dataset is given an
        /// empty Bill list. Code is the wallet minus this payment, for example wallet 500 and paid
        /// 200 give "300.00". The wallet description text is passed as Cmp_City.
        /// </summary>
        void printPayment(DaftarToDay daftar, decimal wallet, string walletRep)
        {
            var Profile = QuateFen.Helper.ProfileManagment.Load_My();
            if (Profile == null)
            {
                System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Settings.SetupProfileFirst"), Loc.T("Msg.Common.Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                return;
            }

            var ReportParameterArray = new ReportParameter[]
            {
                    
new ReportParameter("ImagePath","file:///"+Profile.ImagePath),
new ReportParameter("TaxNum",daftar.Bill_ID.ToString()),
new ReportParameter("Date",DateTime.Now.ToString()),
new ReportParameter("To_Name",daftar.NameX),
new ReportParameter("To_Address",""),
new ReportParameter("To_Phone",""),
new ReportParameter("Code",(wallet-daftar.Paid).ToString("F2")),
new ReportParameter("Paid",daftar.Paid.ToString()),
new ReportParameter("Cmp_City",walletRep)

            };
            string rdlcFile = CHK_A4.IsChecked.Value ? "PaymentA4.rdlc" : "Payment.rdlc";
            new RDCLDirectPrint(rdlcFile, "Sales", new List<Bill>(), ReportParameterArray).Print();
        }

        /// <summary>
        /// Prints the document that fits the selected row's type. Rows of other types, or no row
        /// selected, print nothing.
        /// </summary>
        private void Button_Click_16(object sender, RoutedEventArgs e)
        {
            var c = MyBills.SelectedItem;
            if (c is DaftarToDay daftar)
            {
                // Supplier payments are looked up among suppliers and customer collections among
                // customers by XCode; with no match nothing prints.
                if (daftar.Type_Sand == "تسديد دفعة للمورد")
                {
                    var sup = My.Entities.Suppliers.FirstOrDefault(q => q.CodeSup == daftar.XCode);
                    if (sup == null)
                    {
                        return;
                    }
                    printPayment(daftar, sup.CurrentWallet, sup.CurrentWalletRep);
                    return;
                }
                if (daftar.Type_Sand == "تحصيل دفعة من عميل")
                {
                    var cust = My.Entities.Customers.FirstOrDefault(q => q.CodeCust == daftar.XCode);
                    if (cust == null)
                    {
                        return;
                    }
                    printPayment(daftar, cust.CurrentWallet, cust.CurrentWalletRep);
                    return;
                }

                // Invoices print from their own bill record found by Bill_ID. A missing bill shows
                // the not-found message inside the print method.
                if (daftar.Type_Sand == "فاتورة مبيعات")
                {
                    pritnSalesBill(daftar.Bill_ID);
                    return;
                }

                if (daftar.Type_Sand == "فاتورة مشتريات")
                {
                    pritnPurBill(daftar.Bill_ID);
                    return;
                }
            }

        }
    }
}
