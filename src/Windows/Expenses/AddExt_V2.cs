/*
 * A WPF window that records an expense voucher against the current shift and shows how much cash
 * the drawer should hold. The constructor fills the balance box with the shift's
 * StartRasedCashDrawer plus the net movement that CalculateShiftRased sums from the shift's
 * DaftarToDay rows. On save, btn_SaveData_Click checks the inputs and builds an Expense plus a
 * matching DaftarToDay row through BuildDaftarRow, which numbers it with NextExpenseSandNumber. It
 * then saves both in one SaveChanges call on the shared My.Entities context and lowers the
 * displayed balance by the amount.
 */
using QuateFen.Helper;
using QuateFen.Model;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ComboBox = System.Windows.Controls.ComboBox;
using Path = System.IO.Path;

namespace QuateFen.Windows.Expenses
{
    /// <summary>
    /// Interaction logic for AddExt_V2.xaml
    /// </summary>
    public partial class AddExt_V2 : Window
    {

        public AddExt_V2()
        {

            InitializeComponent();

            // When Variables.showShift is set, the drawer-balance panel is shown, and the save
            // handler also limits each expense to that balance.
            if (Variables.showShift)
            {
                st_Ras.Visibility = Visibility.Visible;
            }


            // Opening amount and movements both come from My.CurrentShift.
            var currentShift = My.CurrentShift;

            // With no current shift the balance box is left empty, so it parses to 0 on save.
            if (currentShift == null) return;

            // Worked example: a start amount of 250 and a computed net movement of 970 display as
            // "1220.00".
            decimal fixedPart = currentShift.StartRasedCashDrawer;


            My.Entities.Expenses.Load();

            //حساب الراسد المالى فى الخزنة
            txt_RasedCashDNow.Text = (CalculateShiftRased() + fixedPart).ToString("F2");


        }

        /// <summary>
        /// Returns the shift's net cash movement, grouping rows by their Type_Sand text. Sales
        /// invoices count Paid and the other types count Amount. Example: sales 1000, cashin 200,
        /// returns 50, payments 100 give totalT 1050. totalPut 300, totalInitialAmount 500, totalJE
        /// 0, expenses 80 and totalTKhz 200 then give 1050 + 500 − (300 + 80 + 200) = 970. With no
        /// shift it shows an error and returns 0.
        /// </summary>
        private decimal CalculateShiftRased()
        {
            if(My.CurrentShift == null)
            {
                System.Windows.MessageBox.Show(Loc.T("Msg.Shift.ShiftNotFound"), Loc.T("Msg.Common.ErrorTitle"), MessageBoxButton.OK, MessageBoxImage.Error);
                return 0;
            }

            // Loads this shift's rows into the context first, so the Tracked query below can see
            // them.
            My.Entities.DaftarToDays.Where(x => x.Shift.ID == My.CurrentShift.ID).Load();
            var data = EfPerf.Tracked<DaftarToDay>().Where(x => x.Shift == My.CurrentShift).ToList();
            decimal sales = data.Where(x => x.Type_Sand == "فاتورة مبيعات" && x.Shift == My.CurrentShift).Sum(x => x.Paid);
            decimal returns = data.Where(x => x.Type_Sand == "صرف مرتجع مبيعات" && x.Shift == My.CurrentShift).Sum(x => x.Amount);
            decimal cashin = data.Where(x => x.Type_Sand == "تحصيل دفعة من عميل" && x.Shift == My.CurrentShift).Sum(x => x.Amount);
            decimal payments = data.Where(x => x.Type_Sand == "تسديد دفعة لعميل" && x.Shift == My.CurrentShift).Sum(x => x.Amount);

            decimal totalT = sales + cashin - returns - payments;

            decimal totalShiftT = data.Where(x => x.Type_Sand == "فاتورة مشتريات" && x.Shift == My.CurrentShift).Sum(x => x.Paid);
            decimal returnsPu = data.Where(x => x.Type_Sand == "صرف مرتجع مشتريات" && x.Shift == My.CurrentShift).Sum(x => x.Amount);
            decimal payments2 = data.Where(x => x.Type_Sand == "تسديد دفعة للمورد" && x.Shift == My.CurrentShift).Sum(x => x.Amount);
            decimal cashin2 = data.Where(x => x.Type_Sand == "تحصيل دفعة من المورد" && x.Shift == My.CurrentShift).Sum(x => x.Amount);

            decimal totalPut = totalShiftT + payments2 - returnsPu - cashin2;

            decimal totalInitialAmount = data.Where(x => x.Type_Sand == "رصيد مستلم من الخزنة" && x.Shift == My.CurrentShift).Sum(x => x.Amount);

            decimal totalTKhz = data.Where(x => x.Type_Sand == "ترحيل الي الخزنة" && x.Shift == My.CurrentShift).Sum(x => x.Amount);

            // Uses the same Type_Sand value that BuildDaftarRow writes, so saved expense vouchers
            // lower the balance the next time it is computed.
            decimal totalExpenses = data.Where(x => x.Type_Sand == "سند مصروفات" && x.Shift == My.CurrentShift).Sum(x => x.Amount);

            decimal totalJE = data.Where(x => x.Type_Sand == "جلسات" && x.Shift == My.CurrentShift).Sum(x => x.Amount);


            decimal totalShift = (totalT + totalInitialAmount + totalJE) - (totalPut + totalExpenses + totalTKhz);
            // These totals are written onto the shift object but are not saved by this method
            // itself.
            My.CurrentShift.TotalSales = sales;
            My.CurrentShift.TotalRecallSales = returns;
            My.CurrentShift.TotalExpenses = totalExpenses;
            My.CurrentShift.TotalPu = totalShiftT;
            My.CurrentShift.TotalRecallPu = returnsPu;

            return totalShift;

        }

        /// <summary>
        /// هدف هذا التابع بناء سطر دفتر يومية لسند المصروفات مراقب الموظف ومحدد الوردية
        /// </summary>
        /// <param name="xExpenseAmount">مبلغ المصروف بالقيمة الموجبة من شاشة الإدخال</param>
        /// <returns>صف DaftarToDay جاهز للإضافة</returns>
        private DaftarToDay BuildDaftarRow(decimal xExpenseAmount)
        {
            var now = DateTime.Now;

            // Amount and Paid both carry the expense amount, and the name and code fields are
            // filled with "0". This reads My.CurrentShift.Name_Store, so it needs a current shift,
            // which the save handler checks before calling it.
            return new DaftarToDay
            {
                Bill_ID = NextExpenseSandNumber(), // رقم عرض مرتبط بالترقيم
                Type_Sand = "سند مصروفات",
                OldRased = 0,
                Amount = xExpenseAmount,
                Paid = xExpenseAmount,
                Description = Type_SandMasrof.Text,
                NameX = "0",
                XCode = "0",
                NameMandoub = "0",
                Time = now,
                Issuer = My.Account,
                Shift = My.CurrentShift,
                NameStore = My.CurrentShift.Name_Store,
                ID_Store = My.Account.ID_Store
            };
        }

        /// <summary>
        /// هدف هذا التابع حساب أعلى رقم سند مصروفات للوردية الحالية من السطور المحملة في الذاكرة دون استعلام إضافي عن MAX في القاعدة حفاظا على الأداء
        /// </summary>
        /// <returns>الرقم القادم للعرض</returns>
        private int NextExpenseSandNumber()
        {
            try
            {
                // With no current shift the id becomes 0, so the filter matches only rows whose
                // shift has ID 0.
                int shiftId = My.CurrentShift != null ? My.CurrentShift.ID : 0;
                int max = Math.Max(0, EfPerf.Tracked<DaftarToDay>()
                    .Where(d => d.Type_Sand == "سند مصروفات" && d.Shift != null && d.Shift.ID == shiftId)
                    .Select(d => d.Bill_ID)
                    .Max() ?? 0);
                return max + 1;
            }
            catch (Exception)
            {
                // If the query throws, the number falls back to the shift's SoldSandExpenses count
                // plus one, and to 1 if that throws too.
                try { return My.CurrentShift.SoldSandExpenses.Count + 1; } catch { return 1; }
            }
        }

        private void btn_SaveData_Click(object sender, RoutedEventArgs e)
        {
            // A failed parse leaves the value at 0, so text that doesn't parse behaves as a zero
            // amount or balance.
            _ = decimal.TryParse(txt_RasedCashDNow.Text, out decimal xRasedCashDNow);

            _ = decimal.TryParse(ExpenseAmount.Text, out decimal xExpenseAmount);

            if (Variables.showShift)
            {
                // Example: with a displayed balance of 500, an amount of 600 is refused before any
                // other check runs.
                if (xExpenseAmount > xRasedCashDNow || xExpenseAmount < 0)
                {
                    MessageBox.Show(Loc.T("Msg.Shift.AmountExceedsDrawer"),
                                 Loc.T("Common.Warning"),
                                 MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }

            if (xExpenseAmount <= 0)
            {
                MessageBox.Show(Loc.T("Msg.Expenses.EnterValidAmount"), Loc.T("Shift.Now.Expenses"),
                   MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }


            if (Type_SandMasrof.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Expenses.ChooseVoucherType"), Loc.T("Shift.Now.Expenses"),
                   MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (ExpenseName.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Expenses.EnterVoucherDescription"), Loc.T("Shift.Now.Expenses"),
                   MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (ExpenseAmount.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Expenses.EnterAmount"), Loc.T("Shift.Now.Expenses"),
                   MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            /************************************************************/
            if (My.CurrentShift == null)
            {
                MessageBox.Show(Loc.T("Msg.Shift.ShiftNotFound"), Loc.T("Msg.Common.ErrorTitle"),
                   MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // The Expense is built here, and the rows are added only after the selected-item check
            // below passes.
            var now = DateTime.Now;
            Expense newNewEx = new Expense()
            {
                Description = ExpenseName.Text,
                Type_Masrof = Type_SandMasrof.Text,
                Amount = xExpenseAmount,
                Time = now,
                Shift = My.CurrentShift,
                NameStore = My.CurrentShift.Name_Store,
                ID_Store = My.Account.ID_Store,
                Issuer = My.Account,
            };
            /*-----------------------------------------------------------*/
            if (Type_SandMasrof.SelectedItem == null)
            {
                MessageBox.Show(Loc.T("Msg.Expenses.SelectVoucherType"), Loc.T("Shift.Now.Expenses"),
                   MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            else
            {


                // بناء سطر يومية للمصروف بحيث يخصم من الخزنة اليومية ويظهر في حساب المصروفات
                var dMasarfy = BuildDaftarRow(xExpenseAmount);

                // The two Add calls run inside an EfPerf.NoAutoDetect scope. That scope is
                // disposed before SaveChanges runs.
                using (new EfPerf.NoAutoDetect())
                {
                    // إضافة السطر في دفتر اليومية والمصروف الأساسي معا لضمان دقة أرصدة الوردية
                    My.Entities.DaftarToDays.Add(dMasarfy);
                    My.Entities.Expenses.Add(newNewEx);
                }

                try
                {
                    // One SaveChanges call writes the journal row and the expense together.
                    My.Entities.SaveChanges();
                }
                catch (Exception ex)
                {
                    // فشل الحفظ — نفصل الكيانات ونعرض رسالة بدلاً من توقف الواجهة
                    try
                    {
                        // Both entries are detached so that a later SaveChanges on the shared
                        // My.Entities context does not try to insert them again. Errors while
                        // detaching are ignored, so the failure message is still shown.
                        My.Entities.Entry(dMasarfy).State = EntityState.Detached;
                        My.Entities.Entry(newNewEx).State = EntityState.Detached;
                        My.Entities.DaftarToDays.Remove(dMasarfy);
                        My.Entities.Expenses.Remove(newNewEx);
                    }
                    catch (Exception) { }

                    MessageBox.Show(Loc.F("Msg.AddExt_V2.SaveFailed", ex.Message) + "\n" + Loc.T("Msg.AddExt_V2.NothingSaved"),
                       Loc.T("Shift.Now.Expenses"), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                MessageBox.Show(Loc.T("Msg.Expenses.VoucherAdded"), Loc.T("Shift.Now.Expenses"),
                    MessageBoxButton.OK, MessageBoxImage.Information);

            }

            ExpenseName.Text = "";
            ExpenseAmount.Text = "";

            //تحديث الراسد المالى عند ادخال سند مصروفات جديد
            decimal newRasedCashDNow = xRasedCashDNow - xExpenseAmount;
            txt_RasedCashDNow.Text = newRasedCashDNow.ToString();

        }


        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Rejects a keystroke whose text holds any character other than digits, '-' or '.'.
            // The order of these characters isn't checked here, and btn_SaveData_Click's parse
            // treats badly formed input as 0.
            Regex regex = new Regex("[^0-9-.]+");
            e.Handled = regex.IsMatch(e.Text);
        }
    }
}
