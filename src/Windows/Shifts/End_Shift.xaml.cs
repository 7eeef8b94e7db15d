/*
 * Closes the current shift and moves a chosen amount of cash from the drawer to the safe. On open,
 * the constructor shows defect, delivery and expense totals and the drawer balances for
 * My.CurrentShift. The close button checks the amount, adds a DaftarToDay entry and a RasedE entry
 * for it, stamps the shift's end time and ending drawer balance, and saves everything in one call
 * on the shared My.Entities context. If the save fails, the pending changes are undone in that
 * context. On success it can print the report, then clears My.CurrentShift, empties Count_IDs and
 * closes with IsEndShiftCriteriaMet set to true.
 */
using QuateFen.Helper;
using QuateFen.Model;
using QuateFen.Model.Helper;
using QuateFen.Reports;
using Microsoft.Reporting.WinForms;
using System;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MessageBox = System.Windows.MessageBox;

namespace QuateFen.Windows.Shifts
{
    /// <summary>
    /// Interaction logic for End_Shift.xaml
    /// </summary>
    public partial class End_Shift : Window
    {
        /// <summary>
        /// Tells the caller whether the shift was actually closed; it is only set to true after a
        /// successful save.
        /// </summary>
        public bool IsEndShiftCriteriaMet { get; private set; }

        public End_Shift()
        {
            InitializeComponent();

            IsEndShiftCriteriaMet = false;
            // The constructor reads My.CurrentShift.ID directly, so a current shift must exist
            // before this window is created.
            var sid      = My.CurrentShift.ID;

            var summaryDef = Variables.GetFinancialSummaryByTotalDefects(sid);
            var summary    = Variables.GetFinancialSummaryByShiftId(sid);

            txt_TotalDefects.Text           = summaryDef.TotalDefects.ToString();
            txt_TotalDefectsCount.Text      = summaryDef.TotalDefectsCount.ToString();
            txt_TotalDelievery.Text         = summary.TotalDelievery.ToString();
            txt_TotalDelievery_Count.Text   = summary.TotalDelieveryCount.ToString();

            // The opening and current drawer balances are shown on open, so the amount to carry to
            // the safe is chosen against them; the close button works both out again.
            txt_RasedAwl.Text = My.CurrentShift.StartRasedCashDrawer.ToString("F1");
            // The current drawer balance is the opening balance plus what CalculateShiftRased
            // returns. For example, an opening balance of 500 and a shift result of 1200 show
            // 1700.00.
            txt_RasedNow.Text = (Variables.CalculateShiftRased() + My.CurrentShift.StartRasedCashDrawer).ToString("F2");

            // If the query throws, the exception is swallowed and the expense fields keep whatever
            // the XAML set.
            try
            {
                // Expense vouchers are picked out by their Type_Sand text and must belong to this
                // shift.
                var daftartodays = EfPerf.Tracked<DaftarToDay>()
                    .Where(x => x.Type_Sand == "سند مصروفات" && x.Shift != null && x.Shift.ID == sid)
                    .ToList();
                // With no matching vouchers the sum and the count are both 0.
                var summaryExp = daftartodays.Sum(x => x.Amount);
                txt_TotalExpenses.Text      = summaryExp.ToString("F2");
                txt_TotalExpensesCount.Text = daftartodays.Count.ToString();
            }
            catch (Exception) { }

            CheckContr();
        }
        void CheckContr()
        {
        }

        /// <summary>
        /// Undoes a failed shift close: the new entries are detached
        /// and the shift is reloaded from the database.
        /// </summary>
        private static void RollbackFailedShiftClose(RasedE rasedE, DaftarToDay daftartoday, Shift closingShift)
        {
            if (rasedE != null)
            {
                // Detaching drops the pending insert, so a later SaveChanges on the shared context
                // won't write it.
                My.Entities.Entry(rasedE).State = System.Data.Entity.EntityState.Detached;
            }
            if (daftartoday != null)
            {
                My.Entities.Entry(daftartoday).State = System.Data.Entity.EntityState.Detached;
            }
            if (closingShift != null)
            {
                // Reload discards the in-memory EndTime and balance values set before the failed
                // save. Errors are swallowed so the rollback itself never throws.
                try { My.Entities.Entry(closingShift).Reload(); }
                catch { }
            }
        }

        /// <summary>
        /// Builds the end-of-shift report from the shift's totals and the amounts in the text
        /// boxes. It needs My.CurrentShift to be set and txt_RasedNow and txt_Convert_Rased to hold
        /// numbers, because Convert.ToDecimal parses them.
        /// </summary>
        void PrintEndShift(object _printeditems)
        {
            Variables.FinancialSummary summary = Variables.GetFinancialSummaryByShiftId(My.CurrentShift.ID);
            
            Model.Helper.Profile MyProfile = ProfileManagment.Load_My();
            if (MyProfile == null)
            {
                System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Settings.SetupProfileFirst"), Loc.T("Msg.Common.Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }
            // RasedNow is the drawer balance left after the transfer. For example, 1700 − 1000
            // gives 700.
            ReportParameter[] r = new ReportParameter[] { 
            new ReportParameter("Date",DateTime.Now.ToString()),
            new ReportParameter("ImagePath", "file:///"+MyProfile.ImagePath),
            new ReportParameter("To_Address", My.Account.Username.ToString()),
            new ReportParameter("TotalSales", summary.TotalSales.ToString("F2")),
            new ReportParameter("TotalPu", summary.TotalPurchases.ToString("F2")),
            new ReportParameter("TotalExp", summary.TotalExpenses.ToString("F2")),
            new ReportParameter("StartRased", txt_RasedAwl.Text.ToString()),
            new ReportParameter("RasedNow", (Convert.ToDecimal(txt_RasedNow.Text) - Convert.ToDecimal(txt_Convert_Rased.Text)).ToString()),
            new ReportParameter("NumberShift", My.CurrentShift.ID.ToString()),
            new ReportParameter("ConvertRased",txt_Convert_Rased.Text.ToString())
            };

            RDCLDirectPrint iReport = new RDCLDirectPrint("ReportEndShift.rdlc", "SalesWaiting",_printeditems,r);
            iReport.Print();
        }

        private void btn_EndShift_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(Loc.T("Msg.Shift.ConfirmEndShift"), "Question", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
            {
                return;
            }

            decimal value;
            // An empty or non-numeric amount is rejected here. After this check, value holds the
            // parsed amount.
            if (txt_Convert_Rased.Text == "" || !decimal.TryParse(txt_Convert_Rased.Text, out value))
            {
                MessageBox.Show(Loc.T("Msg.Shift.InvalidCarriedBalance"), Loc.T("Msg.Common.Attention"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Find the shift that's being closed:
            //   1. The session's active shift, or
            //   2. The most recent open shift.
            Shift shiftToClose = My.CurrentShift
                ?? My.Entities.Shifts
                    .Where(x => x.EndTime == null)
                    .OrderByDescending(i => i.ID)
                    .FirstOrDefault();

            // If no open shift is found, the method returns without any message.
            if (shiftToClose == null) return;

            // The displayed balances are refreshed from the shift being closed. The limit checks
            // below use this fresh cashDawr.
            var cashDrawer = shiftToClose.StartRasedCashDrawer;
            txt_RasedAwl.Text = cashDrawer.ToString("F1");
            decimal cashDawr = Variables.CalculateShiftRased() + cashDrawer;
            txt_RasedNow.Text = cashDawr.ToString("F2");

            // The checks run in this order: the amount can't be negative, the drawer can't be
            // negative, and the amount can't exceed the drawer.
            if (value < 0)
            {
                MessageBox.Show(Loc.T("Msg.Shift.EnterPositiveValue"), Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (cashDawr < 0)
            {
                MessageBox.Show(Loc.T("Msg.Shift.NegativeDrawerBalance"), Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (txt_Convert_Rased.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Shift.InvalidCarriedBalanceWarn"), Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (txt_Convert_Rased.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Shift.InvalidCarriedBalanceWarn"), Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // A negative drawer was already rejected, so this compares the amount with the drawer
            // itself. With a drawer of 1700, an amount of 2000 is refused and 1000 is accepted.
            if (value > Math.Abs(cashDawr))
            {
                MessageBox.Show(Loc.T("Msg.Shift.AmountExceedsDrawer"), Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            
            DateTime now      = DateTime.Now;

            // ── Create transfer entries ────────────────────────────────────
            var dayTransfer = new DaftarToDay
            {
                Bill_ID = 1,
                Type_Sand = "ترحيل الي الخزنة",
                Amount = value,
                OldRased = 0,
                Time = now,
                Description = "رصيد مرحل من درج النقدية الي الخزنة",
                Issuer = My.Account,
                Shift = My.CurrentShift,
                NameStore = My.CurrentShift.Name_Store,
                NameMandoub = "0",
                ID_Store = My.Account.ID_Store
            };

            // The same amount is recorded on the safe side. Like dayTransfer, it is linked to
            // My.CurrentShift and the account's store.
            var rasedTransfer = new RasedE
            {
                Amount              = value,
                Descriptoin         = "رصيد مستلم من درج النقدية",
                Type_Sand           = "رصيد مستلم من درج النقدية",
                Time                = DateTime.Now,
                Issuer              = My.Account,
                NameStore           = My.CurrentShift.Name_Store,
                ID_Store            = My.Account.ID_Store,
                Shift               = My.CurrentShift
            };

            using (new QuateFen.Helper.EfPerf.NoAutoDetect())
            {
                My.Entities.RasedEs.Add(rasedTransfer);
                My.Entities.DaftarToDays.Add(dayTransfer);
            }

            // The drawer is left holding the balance minus the amount carried. With 1700 and 1000,
            // EndRasedCashDrawer becomes 700.
            cashDawr -= value;
            // If My.CurrentShift is null, no shift fields change and only the two new entries are
            // saved.
            Shift closingShift = My.CurrentShift;
            if (closingShift != null)
            {
                closingShift.EndTime                = DateTime.Now;
                closingShift.EndRasedCashDrawer     = cashDawr;
                closingShift.TotalConvertRasedToCas = value;
                closingShift.Name_Store             = My.Account.Name_Store;
                closingShift.ID_Store               = My.Account.ID_Store;
            }

            // Both entries and the shift update are written by a single save. On failure they are
            // rolled back and the window stays open so the user can try again.
            if (!SafeSaveExtensions.TrySaveChangesWithMessageBox(My.Entities, "تقفيل الوردية"))
            {
                RollbackFailedShiftClose(rasedTransfer, dayTransfer, closingShift);
                return;
            }
            
            // Printing has to happen before My.CurrentShift is cleared, because PrintEndShift
            // reads its ID.
            if (PrintShift.IsChecked.Value)
            {
                PrintEndShift(null);
            }

            My.CurrentShift = null;

            txt_Convert_Rased.Text = "0";
            IsEndShiftCriteriaMet = true;
            // Setting DialogResult to true is what the caller of ShowDialog sees as success.
            DialogResult = true;

            // Reset the custom ID counter so the next invoice/quote/return starts at 001.
            try
            {
                // A separate context is used so this step doesn't touch My.Entities. Failures are
                // ignored because the shift close is already saved.
                using (var ctx = new QuateFen.Model.MatrixEntities())
                {
                    ctx.Count_IDs.RemoveRange(ctx.Count_IDs);
                    ctx.SaveChanges();
                }
            }
            catch { }

            Close();
            Close();
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
        }

        private void btn_DefectsTracking(object sender, RoutedEventArgs e)
        {
            // Opens the defects tracking window as a dialog owned by this one.
            WindowHelpers.ShowDialogOwned(new QuateFen.Windows.Items.DefectsTracking(), this);
        }
    }
}
