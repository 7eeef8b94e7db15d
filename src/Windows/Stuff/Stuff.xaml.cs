/*
 * Runs a staff window: it enables the buttons the current account's permissions name, loads
 * non-deleted workers into two grids, and lets the user filter them, open dialogs that add entries
 * to a worker, add, edit or soft-delete workers, and pay out salary. workerList is the shared list
 * that both grids start from and that both filters search. It is rebuilt from the context's Local
 * cache after an add, a delete and the manage tab, while refreshDG rebinds only the details grid.
 * A payout writes a journal row and a log row, moves the worker's dates on, stores a history
 * snapshot and then empties the worker's entry collections. The tab buttons swap panel visibility
 * and highlight styles.
 */
using QuateFen.Helper;
using QuateFen.Model;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace QuateFen.Windows.Stuff
{
    public partial class Stuff : Window
    {
        /// <summary>
        /// Declared here but not read or assigned anywhere in this class.
        /// </summary>
        List<WorkerHistory> historiesList;
        /// <summary>
        /// Source for both filters; each filter searches this list, not whatever the grid currently
        /// shows, so a filter never narrows an earlier filter's result.
        /// </summary>
        List<Workers> workerList = new List<Workers>();
        public Stuff()
        {
            InitializeComponent();
            // Only permissions marked allowed and with a non-empty FieldName are used. Each
            // FieldName is looked up as a named element, and only a Button is enabled. A name that
            // matches nothing, or matches a non-Button, is skipped without error. Buttons not
            // named here keep the IsEnabled state their markup gives them.
            foreach (var item in My.Account.Permissions.Where(q => q.IsAllowed == true && q.FieldName != ""))
            {
                var d = this.FindName(item.FieldName) as Button;
                if (d != null)
                {
                    d.IsEnabled = true;
                }
            }
            joinDate.SelectedDate = DateTime.Now;
            // Load pulls the workers into the context so that Local, read on the next line, holds
            // them. Local only reflects what has been loaded or attached.
            My.Entities.Workerss.Load();
            workerList = My.Entities.Workerss.Local.Where(x => x.Deleted == false).ToList();
            WorkersDG.ItemsSource = workerList;
            WorkersDetailsDG.ItemsSource = workerList;
        }
        /// <summary>
        /// Clears the entry text boxes. Salary is cleared twice, which has no further effect.
        /// </summary>
        private void RemoveData()
        {
            StuffName.Text = "";
            StuffId.Text = "";
            Salary.Text = "";
            Jop.Text = "";
            Salary.Text = "";
            Phone.Text = "";
            Address.Text = "";
        }

        /// <summary>
        /// Setting ItemsSource to null first forces the grid to drop and rebuild its rows from the
        /// new list. This rebinds only WorkersDetailsDG and leaves workerList and WorkersDG
        /// unchanged.
        /// </summary>
        private void refreshDG()
        {
            WorkersDetailsDG.ItemsSource = null;
            WorkersDetailsDG.ItemsSource = My.Entities.Workerss.Local.Where(x => x.Deleted == false).ToList();
        }
        /// <summary>
        /// An empty filter text matches every worker, because StartsWith("") is true. The Byid
        /// check box picks Code or Name matching. For example, "10" keeps codes "10" and "105" but
        /// not "210".
        /// </summary>
        private void Filtertxt_KeyDown(object sender, TextChangedEventArgs e)
        {
            List<Workers> items;
            if (Byid.IsChecked.Value)
            {
                items = workerList.Where(i => i.Code.StartsWith(Filtertxt.Text)).ToList();
            }
            else
            {
                items = workerList.Where(i => i.Name.StartsWith(Filtertxt.Text)).ToList();
            }
            WorkersDG.ItemsSource = items;
        }

        /// <summary>
        /// The five Add*Event handlers differ only in the integer passed to RewardsWindow (0 to 4).
        /// Each does nothing when no worker is selected in WorkersDG. After the modal dialog
        /// closes, each refreshes the details grid.
        /// </summary>
        private void AddDiscountEvent(object sender, RoutedEventArgs e)
        {
            Workers workerRecord = WorkersDG.SelectedItem as Workers;
            if (workerRecord == null) return;
            WindowHelpers.ShowDialogOwned(new RewardsWindow(workerRecord, 0), this);
            refreshDG();
        }

        private void AddRewardEvent(object sender, RoutedEventArgs e)
        {
            Workers workerRecord = WorkersDG.SelectedItem as Workers;
            if (workerRecord == null) return;
            WindowHelpers.ShowDialogOwned(new RewardsWindow(workerRecord, 1), this);
            refreshDG();
        }

        private void AddBorrowEvent(object sender, RoutedEventArgs e)
        {
            Workers workerRecord = WorkersDG.SelectedItem as Workers;
            if (workerRecord == null) return;
            WindowHelpers.ShowDialogOwned(new RewardsWindow(workerRecord, 2), this);
            refreshDG();
        }

        private void AddSalesRatioEvent(object sender, RoutedEventArgs e)
        {
            Workers workerRecord = WorkersDG.SelectedItem as Workers;
            if (workerRecord == null) return;
            WindowHelpers.ShowDialogOwned(new RewardsWindow(workerRecord, 3), this);
            refreshDG();
        }

        private void AddRepairRatioEvent(object sender, RoutedEventArgs e)
        {
            Workers workerRecord = WorkersDG.SelectedItem as Workers;
            if (workerRecord == null) return;
            WindowHelpers.ShowDialogOwned(new RewardsWindow(workerRecord, 4), this);
            refreshDG();
        }

        /// <summary>
        /// Same as Filtertxt_KeyDown, but driven by Byid2 and Filtertxt2, and writes to
        /// WorkersDetailsDG.
        /// </summary>
        private void Filtertxt_KeyDown2(object sender, TextChangedEventArgs e)
        {
            List<Workers> items;
            if (Byid2.IsChecked.Value)
            {
                items = workerList.Where(i => i.Code.StartsWith(Filtertxt2.Text)).ToList();
            }
            else
            {
                items = workerList.Where(i => i.Name.StartsWith(Filtertxt2.Text)).ToList();
            }
            WorkersDetailsDG.ItemsSource = items;
        }

        /// <summary>
        /// When the selection is cleared, the method returns early, so the sub-grids keep showing
        /// the previous worker's rows. Each grid is nulled before being rebound to the worker's
        /// collection so that the rows rebuild. AbsentDG is rebound without the null step.
        /// </summary>
        private void WorkerSelectonChanged(object sender, SelectionChangedEventArgs e)
        {
            Workers workerRecord = WorkersDetailsDG.SelectedItem as Workers;
            if (workerRecord == null) return;
            RewardsDG.ItemsSource = null;
            RewardsDG.ItemsSource = workerRecord.Rewards;
            DiscountsDG.ItemsSource = null;
            DiscountsDG.ItemsSource = workerRecord.Discounts;
            BorrowsDG.ItemsSource = null;
            BorrowsDG.ItemsSource = workerRecord.Borrows;
            SalesRatioDG.ItemsSource = null;
            SalesRatioDG.ItemsSource = workerRecord.SalesRatios;
            RepairRatioDG.ItemsSource = null;
            RepairRatioDG.ItemsSource = workerRecord.RepairRatios;
            AbsentDG.ItemsSource = workerRecord.Absents;
        }

        /// <summary>
        /// Pays the selected worker's remainSalary. A negative amount is refused with a warning;
        /// zero or above goes on to a Yes/No confirmation. For example, -150.5 shows as "-150.5",
        /// and 1200.00 shows as "1200" under the "0.##" format.
        /// </summary>
        private void getMoneyEvent(object sender, RoutedEventArgs e)
        {
            Workers workerRecord = WorkersDetailsDG.SelectedItem as Workers;
            if (workerRecord == null) return;
            decimal netSalary = workerRecord.remainSalary;
            if (netSalary < 0)
            {
                MessageBox.Show(Loc.F("Msg.Stuff.NegativeNetSalary", netSalary.ToString("0.##")),
                    Loc.T("Staff.Main.PaySalary"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (MessageBox.Show(
                Loc.F("Msg.Stuff.ConfirmSalaryPayout", workerRecord.Name, netSalary.ToString("0.##")),
                Loc.T("Msg.Staff.ConfirmSalaryPayoutTitle"), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
            // The journal row is saved by its own SaveChanges before any later step runs, so it
            // stays stored even if a later step fails.
            insertDaftarToDat(workerRecord);
            // The log row is written before the dates are moved on, so its description reads the
            // period that is being paid. The amount in the log text is remainSalary read again at
            // this point.
            InsertToWorkerLogs(workerRecord, "صرف مرتب", "صرف مرتب بقيمة " + workerRecord.remainSalary);
            // The three Type_Salary values move DateSallary and DateAdd on by one month, seven
            // days or one day. Any other value leaves both dates unchanged.
            if (workerRecord.Type_Salary == "شهري")
            {
                workerRecord.DateSallary = workerRecord.DateSallary.AddMonths(1);
                workerRecord.DateAdd = workerRecord.DateAdd.AddMonths(1);
            }
            if (workerRecord.Type_Salary == "اسبوعي")
            {
                workerRecord.DateSallary = workerRecord.DateSallary.AddDays(7);
                workerRecord.DateAdd = workerRecord.DateAdd.AddDays(7);
            }
            if (workerRecord.Type_Salary == "يومي")
            {
                workerRecord.DateSallary = workerRecord.DateSallary.AddDays(1);
                workerRecord.DateAdd = workerRecord.DateAdd.AddDays(1);
            }
            // The snapshot is built before the Clear calls below, so it holds the values as they
            // stand at payout time.
            WorkerHistory history = new WorkerHistory
            {
                DateAdd = DateTime.Now,
                WorkingDays = workerRecord.workingDays,
                AbsentDays = workerRecord.absentDays,
                rewards = workerRecord.totalRewards,
                discounts = workerRecord.totalDiscount,
                borrows = workerRecord.totalBorrows,
                salesRatio = workerRecord.totalSalesRatio,
                repairRatio = workerRecord.totalRepairRatio,
                salary = workerRecord.Salary,
                remainSalary = workerRecord.remainSalary,
                Worker = workerRecord,
            };
            // Each collection is null-checked before Clear, because a worker may have no
            // collection loaded.
            if (workerRecord.TRWorkers != null) workerRecord.TRWorkers.Clear();
            if (workerRecord.Rewards != null) workerRecord.Rewards.Clear();
            if (workerRecord.Discounts != null) workerRecord.Discounts.Clear();
            if (workerRecord.Borrows != null) workerRecord.Borrows.Clear();
            if (workerRecord.SalesRatios != null) workerRecord.SalesRatios.Clear();
            if (workerRecord.RepairRatios != null) workerRecord.RepairRatios.Clear();
            if (workerRecord.Absents != null) workerRecord.Absents.Clear();
            // This SaveChanges commits, in one step, the history row, the date changes and the
            // cleared collections.
            My.Entities.WorkerHistories.Add(history);
            My.Entities.SaveChanges();
            MessageBox.Show(Loc.T("Msg.Common.DoneSuccessfully"), Loc.T("Msg.Common.Success2"), MessageBoxButton.OK, MessageBoxImage.None);
            refreshDG();
        }

        /// <summary>
        /// Records the payout as a journal row. Bill_ID carries the worker's ID, and Amount and
        /// Paid both equal remainSalary, so nothing is left owing on the row. Store and shift data
        /// come from My.CurrentShift and My.Account, so both must be set before this runs.
        /// </summary>
        private void insertDaftarToDat(Workers worker)
        {
            DateTime date = DateTime.Now;
            int BillID = worker.ID;
            string Type_Sand = "سند مصروفات";
            DaftarToDay daftarToDay = new DaftarToDay
            {
                Bill_ID = BillID,
                Type_Sand = Type_Sand,
                Amount = worker.remainSalary,
                Paid = worker.remainSalary,
                Profit = 0,
                Description = "صرف مرتب",
                NameX = worker.Name,
                XCode = worker.Code,
                NameMandoub = "",
                TotalDisLE = 0,
                OldRased = 0,
                Time = date,
                Issuer = My.Account,
                Shift = My.CurrentShift,
                NameStore = My.CurrentShift.Name_Store,
                ID_Store = My.Account.ID_Store
            };
            My.Entities.DaftarToDays.Add(daftarToDay);

            My.Entities.SaveChanges();
        }

        /// <summary>
        /// Adds a log row for the worker and saves it at once. The period text is appended straight
        /// after the description with no separator, using the worker's current DateAdd and
        /// DateSallary.
        /// </summary>
        private void InsertToWorkerLogs(Workers worker, string type, string description)
        {
            WorkerLogs workerLogs = new WorkerLogs
            {
                DateAdd = DateTime.Now,
                SanedType = type,
                Description = description + "الفترة من" + worker.DateAdd.ToShortDateString() + " الي" + worker.DateSallary.ToShortDateString(),
                WorkerId = worker.ID,
                Name = worker.Name,
            };
            My.Entities.WorkerLogs.Add(workerLogs);
            My.Entities.SaveChanges();
        }
        private void btn_EditStuff(object sender, RoutedEventArgs e)
        {
            Workers worker = WorkersDG.SelectedItem as Workers;
            if (worker == null) return;
            WindowHelpers.ShowDialogOwned(new UpdateStuff(worker), this);
            // Reloads the context after the edit dialog closes, but workerList and the grids are
            // not rebound here.
            My.Entities.Workerss.Load();
        }

        /// <summary>
        /// The add button is highlighted while the dialog is open. The list is rebuilt only when
        /// ShowDialogOwned returns false, and the highlight then moves to the manage buttons. Any
        /// other result leaves the styles and lists as they were.
        /// </summary>
        private void btn_AddStu(object sender, RoutedEventArgs e)
        {
            var bc = new BrushConverter();
            Perm_AddM.Style = (Style)FindResource("AddItemButton");
            btn_AddSt1.Style = (Style)FindResource("AddItemButton");
            Perm_SarfRateb.Style = (Style)FindResource("SecondaryButton");
            btnsarf1.Style = (Style)FindResource("SecondaryButton");
            Perm_MStuff.Style = (Style)FindResource("SecondaryButton");
            btn_Mangm1.Style = (Style)FindResource("SecondaryButton");
            Perm_TracM.Style = (Style)FindResource("SecondaryButton");

            gr_1.Visibility = Visibility.Visible;
            gr_2.Visibility = Visibility.Collapsed;
            if (WindowHelpers.ShowDialogOwned(new AddStuff_V2(), this) == false)
            {
                Show();
                workerList = My.Entities.Workerss.Local.Where(x => x.Deleted == false).ToList();
                WorkersDG.ItemsSource = workerList;
                WorkersDetailsDG.ItemsSource = workerList;
                Perm_AddM.Style = (Style)FindResource("SecondaryButton");
                btn_AddSt1.Style = (Style)FindResource("SecondaryButton");
                Perm_SarfRateb.Style = (Style)FindResource("SecondaryButton");
                btnsarf1.Style = (Style)FindResource("SecondaryButton");
                Perm_MStuff.Style = (Style)FindResource("AddItemButton");
                btn_Mangm1.Style = (Style)FindResource("AddItemButton");
            }
        }

        /// <summary>
        /// Shows the gr_2 panel and highlights the pay buttons. The data is not reloaded.
        /// </summary>
        private void btnsarf_Click(object sender, RoutedEventArgs e)
        {
            gr_1.Visibility = Visibility.Collapsed;
            gr_2.Visibility = Visibility.Visible;
            var bc = new BrushConverter();
            Perm_AddM.Style = (Style)FindResource("SecondaryButton");
            btn_AddSt1.Style = (Style)FindResource("SecondaryButton");
            Perm_SarfRateb.Style = (Style)FindResource("AddItemButton");
            btnsarf1.Style = (Style)FindResource("AddItemButton");
            Perm_MStuff.Style = (Style)FindResource("SecondaryButton");
            btn_Mangm1.Style = (Style)FindResource("SecondaryButton");
            Perm_TracM.Style = (Style)FindResource("SecondaryButton");
        }

        /// <summary>
        /// Shows gr_1 with sc_1 and highlights the manage buttons. The list is rebuilt from Local
        /// without calling Load, so it reflects only workers already in the context.
        /// </summary>
        private void ManageStaff_Click(object sender, RoutedEventArgs e)
        {
            gr_2.Visibility = Visibility.Collapsed;
            gr_1.Visibility = Visibility.Visible;
            sc_1.Visibility = Visibility.Visible;
            sc_2.Visibility = Visibility.Collapsed;
            var bc = new BrushConverter();
            Perm_TracM.Style = (Style)FindResource("SecondaryButton");
            Perm_AddM.Style = (Style)FindResource("SecondaryButton");
            btn_AddSt1.Style = (Style)FindResource("SecondaryButton");
            Perm_SarfRateb.Style = (Style)FindResource("SecondaryButton");
            btnsarf1.Style = (Style)FindResource("SecondaryButton");
            Perm_MStuff.Style = (Style)FindResource("AddItemButton");
            btn_Mangm1.Style = (Style)FindResource("AddItemButton");

            workerList = My.Entities.Workerss.Local.Where(x => x.Deleted == false).ToList();
            WorkersDG.ItemsSource = workerList;
            WorkersDetailsDG.ItemsSource = workerList;
        }

        /// <summary>
        /// The confirmation is shown before the selection is checked, so with no worker selected, a
        /// confirmed dialog still ends without a change.
        /// </summary>
        private void btn_Remove_Stuff(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(Loc.T("Msg.Staff.ConfirmDeleteEmployee"), Loc.T("Common.Warning"), MessageBoxButton.YesNo, MessageBoxImage.Asterisk) != MessageBoxResult.Yes) return;
            Workers worker = WorkersDG.SelectedItem as Workers;
            if (worker == null) return;
            // Soft delete: the row stays in the database, and every list in this window filters it
            // out through the Deleted flag.
            worker.Deleted = true;
            My.Entities.SaveChanges();
            My.Entities.Workerss.Load();
            workerList = My.Entities.Workerss.Local.Where(x => x.Deleted == false).ToList();
            WorkersDG.ItemsSource = workerList;
            WorkersDetailsDG.ItemsSource = workerList;
        }

        /// <summary>
        /// Highlights the tracking button, shows gr_1 with sc_2, and points the fr_Main frame at
        /// Trac_Stuff.xaml, resolved relative to the application.
        /// </summary>
        private void btn_Trac(object sender, RoutedEventArgs e)
        {
            var bc = new BrushConverter();
            Perm_TracM.Style = (Style)FindResource("AddItemButton");
            Perm_AddM.Style = (Style)FindResource("SecondaryButton");
            btn_AddSt1.Style = (Style)FindResource("SecondaryButton");
            Perm_SarfRateb.Style = (Style)FindResource("SecondaryButton");
            btnsarf1.Style = (Style)FindResource("SecondaryButton");
            Perm_MStuff.Style = (Style)FindResource("SecondaryButton");
            btn_Mangm1.Style = (Style)FindResource("SecondaryButton");
            gr_1.Visibility = Visibility.Visible;
            gr_2.Visibility = Visibility.Collapsed;
            sc_1.Visibility = Visibility.Collapsed;
            sc_2.Visibility = Visibility.Visible;
            fr_Main.Source = new Uri("Trac_Stuff.xaml", UriKind.Relative);
        }
    }
}
