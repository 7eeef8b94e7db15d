/*
 * Shows the cash-drawer position of the current shift and posts drawer transfers from it. The
 * constructor binds the grid to the shift's journal rows and calls LoadData. LoadData sums the
 * shared My.Entities rows by Type_Sand, queries a fresh MatrixEntities context for store-wide
 * sums, and writes the results into text boxes. AddNewAddRasedToCashDrawe_Click checks the entered
 * amount, adds balance and journal entities to the shared context, saves, reloads the totals and
 * prints. PrintEndShift reads its report parameters back out of those text boxes, so it prints
 * whatever LoadData last wrote.
 */
using QuateFen.Helper;
using QuateFen.Model;
using QuateFen.Model.Helper;
using QuateFen.Reports;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;


namespace QuateFen.Windows.Shifts
{
    public partial class TrackingShiftsNow : Window
    {
        /// <summary>
        /// Builds the window, binds the grid and computes the totals. With no current shift the
        /// grid is bound to an empty list, and LoadData then warns and closes the window.
        /// </summary>
        public TrackingShiftsNow()
        {
            InitializeComponent();
            var daftarToDays = new List<DaftarToDay>();
            // The grid is bound only here. Later LoadData calls refresh the totals but never
            // rebind these rows, so entries posted from this window do not appear in the grid.
            if (My.CurrentShift != null)
            {
                // read-only → no tracking
                using (var db = new Model.MatrixEntities())
                    daftarToDays = db.DaftarToDays
                        .Where(x => x.Shift.ID == My.CurrentShift.ID)
                        .ToList();
            }
            dgv_DaftarToday.ItemsSource = daftarToDays;
            // LoadData must run after InitializeComponent because it writes into the named
            // controls.
            LoadData();
        }

        
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
          
        }

        

  
        /// <summary>
        /// Prints the end-of-shift report. _printeditems is passed as the report's SalesWaiting
        /// data, and both callers in this class pass null.
        /// </summary>
        private void PrintEndShift(object _printeditems)
        {
            // The ImagePath parameter comes from the profile, so without a saved profile the
            // method shows an error box and stops before building any parameters.
            var profile = Helper.ProfileManagment.Load_My();
            if (profile == null)
            {
                System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Settings.SetupProfileFirst"), Loc.T("Msg.Common.Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }
            // Only Date, ImagePath and To_Address are computed here. Every other value is copied
            // from on-screen controls, so a box that LoadData skipped keeps its earlier text, and
            // that text goes into the report.
            Microsoft.Reporting.WinForms.ReportParameter[] parameters = new Microsoft.Reporting.WinForms.ReportParameter[]
            {
            new Microsoft.Reporting.WinForms.ReportParameter("Date",DateTime.Now.ToString()),
            new Microsoft.Reporting.WinForms.ReportParameter("ImagePath","file:///"+ profile.ImagePath),
            new Microsoft.Reporting.WinForms.ReportParameter("To_Address", My.Account.Username.ToString()),
            new Microsoft.Reporting.WinForms.ReportParameter("TotalSales",txt_SumTotalSales.Text.ToString()),
            new Microsoft.Reporting.WinForms.ReportParameter("TotalPu",txt_SumTotalPu.Text.ToString()),
            new Microsoft.Reporting.WinForms.ReportParameter("TotalExp",txt_SumTotalExp.Text.ToString()),

            new Microsoft.Reporting.WinForms.ReportParameter("StartRased",txt_RasedAwl.Text.ToString()),
            new Microsoft.Reporting.WinForms.ReportParameter("RasedNow",txt_SumTotalCashDrawerNow.Text.ToString()),
            new Microsoft.Reporting.WinForms.ReportParameter("NumberShift",txt_shiftID.Text.ToString()),
            new Microsoft.Reporting.WinForms.ReportParameter("ConvertRased",txt_SumTotalCashDrawerConvertToRasedE.Content.ToString()),
            };

            // The two checks are independent. With both boxes ticked the same parameters print
            // once per layout, and with neither ticked nothing prints.
            if (printbill.IsChecked.Value)
            {
                RDCLDirectPrint report = new RDCLDirectPrint("ReportEndShift.rdlc", "SalesWaiting", _printeditems, parameters);
                report.Print();
            }
            if (printbillA4.IsChecked.Value)
            {
                RDCLDirectPrint report = new RDCLDirectPrint("ReportEndShiftA4.rdlc", "SalesWaiting", _printeditems, parameters);
                report.Print();
            }


        }

        /// <summary>
        /// Shows St_2 and hides St_1 when Ch_ConvertRased is ticked. Unticking does not swap them
        /// back; the panels are reset only after a transfer is posted in
        /// AddNewAddRasedToCashDrawe_Click.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (Ch_ConvertRased.IsChecked.GetValueOrDefault())
            {
                St_2.Visibility = Visibility.Visible;
                St_1.Visibility = Visibility.Hidden;

            }
        }




            /// <summary>
            /// Computes the totals in three stages: shift-scoped sums from the shared context,
            /// store-wide sums from a fresh database context, and a running drawer balance. The
            /// balance starts from a shift chosen by how many shifts are held locally.
            /// </summary>
            private void LoadData()
        {
            var shift = My.CurrentShift;
            var account = My.Account;
            // Both values are required because the queries below dereference My.CurrentShift and
            // My.Account directly.
            if (shift == null || account == null)
            {
                MessageBox.Show(Loc.T("Msg.Shift.NoOpenShiftToTrack"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Information);
                // Close is queued on the dispatcher rather than called directly, because LoadData
                // also runs from the constructor before the window is shown. Any exception thrown
                // by Close is swallowed.
                Dispatcher.BeginInvoke(new Action(() => { try { Close(); } catch { } }));
                return;
            }
            txt_shiftID.Text = shift.ID.ToString();
            txt_UserNameNow.Text = account.Username.ToString();
            // These rows are matched on the Shift reference and on the account's store, and feed
            // the labels written further down.
            var todayRows = EfPerf.Tracked<DaftarToDay>().Where(x => x.Shift == My.CurrentShift && x.ID_Store == My.Account.ID_Store).ToList();

            // Each total filters by one exact Type_Sand string, so a row whose type text differs
            // in any character is counted in none of the sums.
            decimal totalSales = todayRows.Where(x => x.Type_Sand == "فاتورة مبيعات").Sum(x => x.Amount);
            decimal totalPaidSales = todayRows.Where(x => x.Type_Sand == "فاتورة مبيعات").Sum(x => x.Paid);
            decimal totalRecallSales = todayRows.Where(x => x.Type_Sand == "مرتجع مبيعات").Sum(x => x.Amount);
            decimal totalPaidRecallSales = todayRows.Where(x => x.Type_Sand == "صرف مرتجع مبيعات").Sum(x => x.Amount);
            decimal totalRecieve = todayRows.Where(x => x.Type_Sand == "تحصيل دفعة من عميل").Sum(x => x.Amount);

            decimal totalCashDrawer = totalPaidSales + totalRecieve - totalPaidRecallSales;

            decimal totalPu = todayRows.Where(x => x.Type_Sand == "فاتورة مشتريات").Sum(x => x.Amount);
            decimal totalPaidPu = todayRows.Where(x => x.Type_Sand == "فاتورة مشتريات").Sum(x => x.Paid);
            decimal totalRecallPu = todayRows.Where(x => x.Type_Sand == "مرتجع مشتريات").Sum(x => x.Amount);
            decimal totalPaidRecallPu = todayRows.Where(x => x.Type_Sand == "صرف مرتجع مشتريات").Sum(x => x.Amount);
            decimal totalPayPaid = todayRows.Where(x => x.Type_Sand == "تسديد دفعة للمورد").Sum(x => x.Amount);

            decimal totalCashDrawerToRasedE = totalPaidPu - totalPayPaid + totalPaidRecallPu;
            decimal totalExp = todayRows.Where(x => x.Type_Sand == "ترحيل الي الخزنة").Sum(x => x.Amount);
            decimal totalExpenses = todayRows.Where(x => x.Type_Sand == "سند مصروفات").Sum(x => x.Amount);

            decimal rased_now = ((My.CurrentShift.StartRasedCashDrawer) + totalCashDrawer - totalCashDrawerToRasedE - totalExpenses - totalExp);

            decimal totalSalesToDay, totalPaidSalesToDay, totalRecallSalesToDay, totalPaidRecallSalesToDay, totalRecieveToDay;
            decimal totalPuToDay, totalPaidPuToDay, totalRecallPuToDay, totalPaidRecallPuToDay, totalPayPaidToDay;
            decimal totalExpToDay, totalAddRased, totalRecallRased, totalExpensesToDay;
            // The store-wide sums open their own context and filter only by store, with no shift
            // or time condition, so they cover every journal row the store has in the database.
            using (var db = new Model.MatrixEntities())
            {
                int storeId = My.Account.ID_Store;
                // Each Sum is cast to decimal? and coalesced with 0. A database-side Sum over no
                // rows yields null, which would otherwise fail to materialize into a decimal.
                totalSalesToDay = db.DaftarToDays
                    .Where(x => x.Type_Sand == "فاتورة مبيعات" && x.ID_Store == storeId).Sum(x => (decimal?)x.Amount) ?? 0;

                totalPaidSalesToDay = db.DaftarToDays
                    .Where(x => x.Type_Sand == "فاتورة مبيعات" && x.ID_Store == storeId).Sum(x => (decimal?)x.Paid) ?? 0;

                totalRecallSalesToDay = db.DaftarToDays
                    .Where(x => x.Type_Sand == "مرتجع مبيعات" && x.ID_Store == storeId).Sum(x => (decimal?)x.Amount) ?? 0;

                totalPaidRecallSalesToDay = db.DaftarToDays
                    .Where(x => x.Type_Sand == "صرف مرتجع مبيعات" && x.ID_Store == storeId).Sum(x => (decimal?)x.Amount) ?? 0;

                totalRecieveToDay = db.DaftarToDays
                    .Where(x => x.Type_Sand == "تحصيل دفعة من عميل" && x.ID_Store == storeId).Sum(x => (decimal?)x.Amount) ?? 0;

                totalPuToDay = db.DaftarToDays
                    .Where(x => x.Type_Sand == "فاتورة مشتريات" && x.ID_Store == storeId).Sum(x => (decimal?)x.Amount) ?? 0;

                totalPaidPuToDay = db.DaftarToDays
                    .Where(x => x.Type_Sand == "فاتورة مشتريات" && x.ID_Store == storeId).Sum(x => (decimal?)x.Paid) ?? 0;

                totalRecallPuToDay = db.DaftarToDays
                    .Where(x => x.Type_Sand == "مرتجع مشتريات" && x.ID_Store == storeId).Sum(x => (decimal?)x.Amount) ?? 0;

                totalPaidRecallPuToDay = db.DaftarToDays
                    .Where(x => x.Type_Sand == "صرف مرتجع مشتريات" && x.ID_Store == storeId).Sum(x => (decimal?)x.Amount) ?? 0;

                totalPayPaidToDay = db.DaftarToDays
                    .Where(x => x.Type_Sand == "تسديد دفعة للمورد" && x.ID_Store == storeId).Sum(x => (decimal?)x.Amount) ?? 0;

                totalExpToDay = db.DaftarToDays
                    .Where(x => x.Type_Sand == "ترحيل الي الخزنة" && x.ID_Store == storeId).Sum(x => (decimal?)x.Amount) ?? 0;

                totalAddRased = db.DaftarToDays
                    .Where(x => x.Type_Sand == "رصيد مضاف للخزنة" && x.ID_Store == storeId).Sum(x => (decimal?)x.Amount) ?? 0;

                totalRecallRased = db.DaftarToDays
                    .Where(x => x.Type_Sand == "رصيد مستلم من الخزنة" && x.ID_Store == storeId).Sum(x => (decimal?)x.Amount) ?? 0;

                totalExpensesToDay = db.DaftarToDays
                    .Where(x => x.Type_Sand == "سند مصروفات" && x.ID_Store == storeId).Sum(x => (decimal?)x.Amount) ?? 0;
            }

            decimal totalCashDrawerToDay = totalPaidSalesToDay + totalRecieveToDay - totalPaidRecallSalesToDay;

            decimal totalCashDrawerToRasedEToDay = totalPaidPuToDay - totalPayPaidToDay + totalPaidRecallPuToDay;

            decimal xr = My.Entities.AddRasedToCashDrawes.Local.Where(x => x.Type_Sand == "رصيد مستلم من الخزنة" && x.ID_Store == My.Account.ID_Store).Sum(x => x.Amount);
            decimal xr2 = My.Entities.AddRasedToCashDrawes.Local.Where(x => x.Type_Sand == "ترحيل الي الخزنة" && x.ID_Store == My.Account.ID_Store).Sum(x => x.Amount);


            // The store balance adds totalRecallRased and the cash-in sums, then subtracts the
            // cash-out sums. For example, 100 + 500 paid sales + 50 receipts + 10 paid purchase
            // returns − 20 paid sales returns − 200 paid purchases − 30 supplier payments − 40
            // expenses − 60 transfers = 310.
            decimal rased_Now_Db = totalRecallRased + totalPaidSalesToDay + totalRecieveToDay + totalPaidRecallPuToDay - totalPaidRecallSalesToDay - totalPaidPuToDay - totalPayPaidToDay - totalExpensesToDay - totalExpToDay;

            txt_RasedNowCash_Store.Text = rased_Now_Db.ToString("F2");

            // These labels show the shift-scoped totals, not the store-wide ones. txt_SumTotalExp
            // receives totalExpenses and the convert label receives totalExp, and PrintEndShift
            // sends them as TotalExp and ConvertRased.
            txt_SumTotalSales.Text = totalSales.ToString("F2");
            txt_SumTotalRecallSales.Text = totalRecallSales.ToString("F2");
            txt_SumTotalPu.Text = totalPu.ToString("F2");
            txt_sumTotalRecallPu.Text = totalRecallPu.ToString("F2");
            txt_SumTotalExp.Text = totalExpenses.ToString("F2");
            txt_SumTotalCashDrawerConvertToRasedE.Content = totalExp.ToString("F2");



            // dts repeats the shift filter without the store condition and feeds the running
            // drawer balance below.
            var dts = EfPerf.Tracked<DaftarToDay>().Where(x => x.Shift == My.CurrentShift).ToList();
        
            // With exactly one shift in the local collection, the opening balance is the
            // StartRasedCashDrawer of the account's shift whose EndTime is null. Otherwise it is
            // the EndRasedCashDrawer of the account's last closed shift.
            if (My.Entities.Shifts.Local.Count == 1)
            {
                var openShift = My.Entities.Shifts.Local.Where(x => x.Accountant == My.Account && x.EndTime == null).FirstOrDefault();

                  // With no matching shift the method returns before writing txt_RasedAwl or
                  // txt_SumTotalCashDrawerNow. Both keep their previous text, which the transfer
                  // limit check and the report then read.
                  if (openShift is null)
                {
                    return;
                }
                decimal startrased = openShift != null ? openShift.StartRasedCashDrawer : 0;

                // The opening balance is formatted with one decimal, while every other figure here
                // uses two.
                txt_RasedAwl.Text = startrased.ToString("F1");

                decimal totalSales1 = dts.Where(x => x.Type_Sand == "فاتورة مبيعات").Sum(x => x.Amount);
                decimal totalSales2 = dts.Where(x => x.Type_Sand == "فاتورة مبيعات").Sum(x => x.Paid);
                decimal totalRecieve1 = dts.Where(x => x.Type_Sand == "تحصيل دفعة من عميل").Sum(x => x.Amount);
                decimal totalRecallSales1 = dts.Where(x => x.Type_Sand == "مرتجع مبيعات").Sum(x => x.Amount);
                decimal totalPaidRecallSales1 = dts.Where(x => x.Type_Sand == "صرف مرتجع مبيعات").Sum(x => x.Amount);

                decimal totalPu1 = dts.Where(x => x.Type_Sand == "فاتورة مشتريات").Sum(x => x.Amount);

                decimal totalPaidPu1 = dts.Where(x => x.Type_Sand == "فاتورة مشتريات").Sum(x => x.Paid);
                decimal totalPayPaid1 = dts.Where(x => x.Type_Sand == "تسديد دفعة للمورد").Sum(x => x.Amount);
                decimal totalRecallPu1 = dts.Where(x => x.Type_Sand == "مرتجع مشتريات").Sum(x => x.Amount);
                decimal totalPaidRecallPu1 = dts.Where(x => x.Type_Sand == "صرف مرتجع مشتريات").Sum(x => x.Amount);
                decimal totalCash = dts.Where(x => x.Type_Sand == "ترحيل الي الخزنة").Sum(x => x.Amount);
                decimal totalExpenses1 = dts.Where(x => x.Type_Sand == "سند مصروفات").Sum(x => x.Amount);

                // For example, start 100 + paid sales 500 + receipts 50 − paid sales returns 20 −
                // paid purchases 200 − supplier payments 30 + paid purchase returns 10 − expenses
                // 40 − transfers 60 = 310.
                decimal rased_Now = startrased + totalSales2 + totalRecieve1 - totalPaidRecallSales1 - totalPaidPu1 -
                    totalPayPaid1 + totalPaidRecallPu1 - totalExpenses1 - totalCash;

                txt_SumTotalCashDrawerNow.Text = rased_Now.ToString("F2");


                return;
            }


            else
            {
                // LastOrDefault follows the order of the Local collection; no sort by EndTime is
                // applied.
                var lastShift = My.Entities.Shifts.Local.Where(x => x.Accountant == My.Account && x.EndTime != null).LastOrDefault();
                if (lastShift == null)
                {
                    return;
                }
                decimal startrased1 = lastShift != null ? lastShift.EndRasedCashDrawer : 0;

                txt_RasedAwl.Text = startrased1.ToString("F1");



                decimal totalSales1 = dts.Where(x => x.Type_Sand == "فاتورة مبيعات").Sum(x => x.Amount);
                decimal totalSalesPaid = dts.Where(x => x.Type_Sand == "فاتورة مبيعات").Sum(x => x.Paid);
                decimal totalRecieve1 = dts.Where(x => x.Type_Sand == "تحصيل دفعة من عميل").Sum(x => x.Amount);
                decimal totalRecallSales1 = dts.Where(x => x.Type_Sand == "مرتجع مبيعات").Sum(x => x.Amount);
                decimal totalPaidRecallSales1 = dts.Where(x => x.Type_Sand == "صرف مرتجع مبيعات").Sum(x => x.Amount);

                decimal totalPu1 = dts.Where(x => x.Type_Sand == "فاتورة مشتريات").Sum(x => x.Amount);
                decimal totalPaidPu1 = dts.Where(x => x.Type_Sand == "فاتورة مشتريات").Sum(x => x.Paid);
                decimal totalPayPaid1 = dts.Where(x => x.Type_Sand == "تسديد دفعة للمورد").Sum(x => x.Amount);
                decimal totalRecallPu1 = dts.Where(x => x.Type_Sand == "مرتجع مشتريات").Sum(x => x.Amount);
                decimal totalPaidRecallPu1 = dts.Where(x => x.Type_Sand == "صرف مرتجع مشتريات").Sum(x => x.Amount);
                decimal totalCash = dts.Where(x => x.Type_Sand == "ترحيل الي الخزنة").Sum(x => x.Amount);
                decimal totalExpenses1 = dts.Where(x => x.Type_Sand == "سند مصروفات").Sum(x => x.Amount);

                // This is the same formula as the single-shift branch; only the opening balance
                // differs.
                decimal rased_Now = startrased1 + totalSalesPaid + totalRecieve1 - totalPaidRecallSales1 - totalPaidPu1 -
                    totalPayPaid1 + totalPaidRecallPu1 - totalExpenses1 - totalCash;


                txt_SumTotalCashDrawerNow.Text = rased_Now.ToString("F2");

                return;
            }

        }
        /// <summary>
        /// Performs the same panel swap as CheckBox_Checked, reached through the Click event.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (Ch_ConvertRased.IsChecked.GetValueOrDefault())
            {
                St_2.Visibility = Visibility.Visible;
                St_1.Visibility = Visibility.Hidden;

            }
           
        }
        /// <summary>
        /// Writes one journal row for the entered transfer and saves the shared context.
        /// </summary>
        void insertDaftarToDat()
        {
            decimal amount;
            // On unparsable text, TryParse leaves amount at 0 and the row is still written with
            // that amount.
            decimal.TryParse(txt_Amount.Text, out amount);
            DateTime timeNow = DateTime.Now;
            // Bill_ID is the current shift's SoldSandExpenses count plus one, so 4 items give 5.
            // Type_Sand is the combo box text, so the row's type matches the selected option.
            DaftarToDay DaftarToDay = new DaftarToDay
            {
                Bill_ID = My.CurrentShift.SoldSandExpenses.Count + 1,
                Type_Sand = Type_SandCashDr.Text,
                Amount = amount,
                Description = Descripotin.Text,
                Time = timeNow,
                Issuer = My.Account,
                Shift = My.CurrentShift,
                NameStore = My.CurrentShift.Name_Store,
                ID_Store = My.Account.ID_Store,

                NameMandoub = "0"
            };
            My.Entities.DaftarToDays.Add(DaftarToDay);
            // This SaveChanges commits everything pending in My.Entities, including the RasedE and
            // the negative AddRasedToCashDrawe that Tr7elRasedE and AddToRasedEC add without
            // saving.
            My.Entities.SaveChanges();

        }
        /// <summary>
        /// Stores the entered amount negated, so 250 becomes -250, and adds it to the shared
        /// context without saving. It is persisted by the SaveChanges in insertDaftarToDat that
        /// follows it.
        /// </summary>
        void AddToRasedEC()
        {

            decimal amount;
            decimal.TryParse(txt_Amount.Text, out amount);

            AddRasedToCashDrawe AddRasedToCashDrawe = new AddRasedToCashDrawe
            {
                Amount = -amount,
                Description = Descripotin.Text,
                Type_Sand = Type_SandCashDr.Text,
                Time = DateTime.Now,
                Issuer = My.Account,
                ID_Store = My.Account.ID_Store,
                NameStore = My.Account.Name_Store,
                Shift = My.CurrentShift

            };
            // The check compares against the new object's ID, which the initializer does not set.
            // It finds only a locally tracked row that already holds that same ID value.
            var exists = My.Entities.AddRasedToCashDrawes.Local.Any(x => x.ID.Equals(AddRasedToCashDrawe.ID));

            if (exists)
            {
                MessageBox.Show(Loc.T("Msg.TrackingShiftsNow.BalanceAlreadyEntered"));
                return;
            }

            else
            {
                My.Entities.AddRasedToCashDrawes.Add(AddRasedToCashDrawe);

                MessageBox.Show(Loc.T("Msg.TrackingShiftsNow.BalanceAdded"));

            }

        }

        /// <summary>
        /// Stores the entered amount as positive and, unlike AddToRasedEC, saves it at once.
        /// </summary>
        void AddToRasedE()
        {

            decimal amount;
            decimal.TryParse(txt_Amount.Text, out amount);

            AddRasedToCashDrawe AddRasedToCashDrawe = new AddRasedToCashDrawe
            {
                Amount = amount,
                Description = Descripotin.Text,
                Type_Sand = Type_SandCashDr.Text,
                Time = DateTime.Now,
                Issuer = My.Account,
                ID_Store = My.Account.ID_Store,
                NameStore = My.Account.Name_Store,
                Shift = My.CurrentShift
            };
            var exists = My.Entities.AddRasedToCashDrawes.Local.Any(x => x.ID.Equals(AddRasedToCashDrawe.ID));

            if (exists)
            {
                MessageBox.Show(Loc.T("Msg.TrackingShiftsNow.BalanceAlreadyEntered"));
                return;
            }

            else
            {
                My.Entities.AddRasedToCashDrawes.Add(AddRasedToCashDrawe);
                // Saving here also commits any other pending changes in the shared context.
                My.Entities.SaveChanges();
                MessageBox.Show(Loc.T("Msg.TrackingShiftsNow.BalanceAdded"));

            }
        }

        /// <summary>
        /// Adds a RasedE with a fixed Type_Sand string and the entered amount, without saving. The
        /// entity is built before the selection check, and nothing is added when no voucher type is
        /// selected.
        /// </summary>
        private void Tr7elRasedE()
        {
            decimal amount;
            decimal.TryParse(txt_Amount.Text, out amount);
            RasedE RasedE = new RasedE
            {

                Amount = amount,
                Descriptoin = Descripotin.Text,
                Type_Sand = "رصيد مستلم من درج النقدية",
                Time = DateTime.Now,
                Issuer = My.Account,
                ID_Store = My.Account.ID_Store,

                NameStore = My.Account.Name_Store,
                Shift = My.CurrentShift
            };
            if (Type_SandCashDr.SelectedItem is null)
            {
                MessageBox.Show(Loc.T("Msg.TrackingShiftsNow.SelectVoucherType"), Loc.T("Msg.Common.ImportantWarning"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            var exists = My.Entities.RasedEs.Local.Any(x => x.ID.Equals(RasedE.ID));

            if (exists)
            {
                MessageBox.Show(Loc.T("Msg.TrackingShiftsNow.BalanceAlreadyEntered"));
                return;
            }
            else
            {
                My.Entities.RasedEs.Add(RasedE);
            }
        }

        /// <summary>
        /// Validates the amount, then posts by combo index: index 0 records a transfer out of the
        /// drawer and index 1 records added balance. Either way it reloads the totals and prints.
        /// </summary>
        private void AddNewAddRasedToCashDrawe_Click(object sender, RoutedEventArgs e)
        {

            decimal amount;
            decimal.TryParse(txt_Amount.Text, out amount);
            decimal rasedNow;
            decimal.TryParse(txt_SumTotalCashDrawerNow.Text, out rasedNow);
            // Unparsable text parses to 0, so it is rejected here along with negative amounts.
            if (amount <= 0)
            {
                MessageBox.Show(Loc.T("Msg.TrackingShiftsNow.InvalidAmount"), Loc.T("Msg.Common.ImportantWarning"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // The transfer may not exceed the drawer balance shown on screen, so this check relies
            // on LoadData having filled txt_SumTotalCashDrawerNow first; if that box is empty or
            // unparsable, rasedNow stays 0 and every positive transfer is refused.
            if (Type_SandCashDr.SelectedIndex == 0 && amount > rasedNow)
            {
                MessageBox.Show(Loc.T("Msg.TrackingShiftsNow.AmountExceedsDrawer"), Loc.T("Msg.Common.ImportantWarning"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }



            // Three entities are added, and the single SaveChanges inside insertDaftarToDat
            // persists all of them. LoadData then recomputes the totals so the printout below uses
            // the new balance.
            if (Type_SandCashDr.SelectedIndex == 0)
            {
                Tr7elRasedE();
               

                AddToRasedEC();
                insertDaftarToDat();

                St_2.Visibility = Visibility.Hidden;
                St_1.Visibility = Visibility.Visible;

                LoadData();
            }

            // This path saves twice: the balance row inside AddToRasedE, then the journal row
            // inside insertDaftarToDat.
            if (Type_SandCashDr.SelectedIndex == 1)
            {
                AddToRasedE();
                insertDaftarToDat();

                St_2.Visibility = Visibility.Hidden;
                St_1.Visibility = Visibility.Visible;


                LoadData();

            }

            // Printing runs for every selected index, including one other than 0 or 1 where
            // nothing was posted, and uses the text boxes as last written.
            PrintEndShift(null);

        }

        /// <summary>
        /// Prints the current on-screen totals without posting anything or reloading first.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            PrintEndShift(null);
        }
    }
}
