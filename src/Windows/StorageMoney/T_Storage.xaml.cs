/*
 * Keeps the safe's balance records (RasedE) in a filterable grid with a running total, and records
 * new safe movements chosen by voucher type: index 0 is an opening balance, 1 an added balance,
 * and 2 a transfer to a recipient accountant's cash drawer. Btn_SaveUnits checks the amount, then
 * calls the matching helpers in order. Each helper adds entities to the shared My.Entities context
 * and saves. The save handler then reloads the records, rebuilds the view and recomputes the
 * total. Date pickers swap the grid to a filtered snapshot, and printing sends whatever rows are
 * currently displayed to an RDLC report.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using QuateFen.Helper;
using QuateFen.Model;
using QuateFen.Reports;
using QuateFen.Windows.StorageMoney;
using Microsoft.Reporting.WinForms;
using System.ComponentModel;

namespace QuateFen.Windows.StorageMoney
{
    /// <summary>
    /// Interaction logic for T_Storage.xaml
    /// </summary>
    public partial class T_Storage : Window
    {
        /// <summary>
        /// Opens the treasury transfers dialog modally, with this window as its owner.
        /// </summary>
        private void OpenTreasuryTransfers_Click(object sender, RoutedEventArgs e) => new TreasuryTransfers { Owner = this }.ShowDialog();

        /// <summary>
        /// Snapshot of the loaded records, taken in the constructor and after each save;
        /// SearchByDate filters this list, so rows loaded later by btn_AddRas are not in it until
        /// the next save.
        /// </summary>
        List<QuateFen.Model.RasedE> rasedList;

        /// <summary>
        /// Load pulls every RasedE into the context's Local collection, and the grid, total and
        /// snapshot are all built from that collection. The recipient combo lists only Accountants
        /// already tracked by the shared context; this window does not load them.
        /// </summary>
        public T_Storage()
        {
            InitializeComponent();
            // Makes this window the binding source, so bindings resolve against its properties
            // such as UnitsFilterString.
            DataContext = this;
            My.Entities.RasedEs.Load();

            rasedList = My.Entities.RasedEs.Local.ToList();
            Units.ItemsSource = My.Entities.RasedEs.Local;
            MyUnitsCollection = CollectionViewSource.GetDefaultView(My.Entities.RasedEs.Local);
            MyUnitsCollection.Filter = Units_Filter;
            Units.ItemsSource = MyUnitsCollection;
            // The total covers every loaded record and is shown with one decimal, e.g. 1234.56
            // shows as "1234.6"; Btn_SaveUnits later parses this text back as the transfer limit.
            var x = My.Entities.RasedEs.Local.Sum(r => r.Amount);
            txt_TotalR.Text = x.ToString("F1");
            txt_Convert_To_User.ItemsSource = My.Entities.Accountants.Local;
            txt_Convert_To_User.DisplayMemberPath = "Username";

        }

       /// <summary>
       /// On close, every tracked entry in the Modified state gets its original values copied back
       /// and is marked Unchanged, so grid edits left unsaved are not written by a later
       /// SaveChanges on the shared context. Added and Deleted entries are not touched. ToList
       /// takes a copy first because changing entry states while enumerating the change tracker
       /// would alter the sequence.
       /// </summary>
       protected override void OnClosed(EventArgs e)
        {
            foreach (var entry in My.Entities.ChangeTracker.Entries().Where(x => x.State != EntityState.Unchanged).ToList())
                if (entry.State == EntityState.Modified)
                {
                    entry.CurrentValues.SetValues(entry.OriginalValues);
                    entry.State = EntityState.Unchanged;
                }

            base.OnClosed(e);
        }


        /// <summary>
        /// The null check covers the setter running before the constructor has created the view.
        /// Refresh re-runs Units_Filter over every row.
        /// </summary>
        private void FilterCollection(ICollectionView collection)
        {
            if (collection != null)
                collection.Refresh();
        }
       // ---------------------------
        // Filtering DataGrid
        // ----------------------
        public ICollectionView MyUnitsCollection { get; set; }
        /// <summary>
        /// Backing field; null or empty means no text filtering.
        /// </summary>
        string _UnitsFilterString = null;
        public string UnitsFilterString
        {
            get { return _UnitsFilterString; }
            // Storing the value and then refreshing makes the grid re-filter on each change of the
            // filter text.
            set
            {
                _UnitsFilterString = value;
                FilterCollection(MyUnitsCollection);
            }
        }
        /// <summary>
        /// Rows that are not RasedE are hidden, and every row is shown while the filter text is
        /// empty. With a filter, rows whose Type_Sand is null stay visible. Other rows must contain
        /// the trimmed, lower-cased filter inside Type_Sand followed by the ID. Example: Type_Sand
        /// "X" and ID 15 give "X15", and a filter of " 15 " becomes "15", which matches.
        /// </summary>
        public bool Units_Filter(object obj)
        {

            var sand = obj as RasedE;
            if (sand == null)
                return false;

            if (!String.IsNullOrEmpty(UnitsFilterString))
            {
                if (sand.Type_Sand == null)
                    return true;

                var searchCriteria = String.Format("{0}{1}", sand.Type_Sand, sand.ID);
                string txt = UnitsFilterString.Trim().ToLower();
                if (!searchCriteria.Contains(txt))
                    return false;
            }
            return true;
        }
        // ---------------------------
        // Filtering DataGrid
        // ----------------------
        void AddRasedAw()
        {
            // Records a positive balance in the safe. Without a selected voucher type it warns and
            // adds nothing.
            if (Type_Sand.SelectedItem == null)
            {
                MessageBox.Show(QuateFen.Helper.Loc.T("Msg.T_Storage.SelectVoucherType"));
                return;
            }

            // An unparseable amount would leave Amount at zero; the save handler refuses amounts
            // that are not positive before this runs.
            decimal.TryParse(txt_Amount.Text, out var Amount);
            // The record is stamped with the current time, account, shift and store, and its
            // Type_Sand is the combo's displayed text.
            var e = new RasedE
            {
                Amount = Amount,
                Descriptoin = txt_Descreption.Text,
                Type_Sand = Type_Sand.Text,
                Time = DateTime.Now,
                Issuer = QuateFen.My.Account,
                NameStore = QuateFen.My.CurrentShift.Name_Store,
                ID_Store = QuateFen.My.Account.ID_Store,
                Shift = QuateFen.My.CurrentShift
            };
            if (Type_Sand.SelectedItem == null)
            {
                MessageBox.Show(QuateFen.Helper.Loc.T("Msg.T_Storage.SelectVoucherType"));
                return;
            }

            // Stops without adding when a loaded record already has the same ID as the new one.
            if (My.Entities.RasedEs.Local.Any(x => x.ID == e.ID))
            {
                MessageBox.Show(QuateFen.Helper.Loc.T("Msg.T_Storage.BalanceAlreadyEntered"));
                return;
            }


            My.Entities.RasedEs.Add(e);

            // The success message appears only when the save helper reports success; on failure
            // that helper shows its own message.
            if (!My.Entities.TrySaveChangesWithMessageBox("حفظ حركة الخزنة")) return;

            MessageBox.Show(QuateFen.Helper.Loc.T("Msg.T_Storage.BalanceAdded"));
        }
        void insertDaftarToDat()
        {
            // Sends money to a chosen accountant's drawer. It writes a journal entry and a pending
            // money request, and it needs a recipient selected in the combo.
            var x = txt_Convert_To_User.SelectedItem as Accountant;
            if (x == null)
            {
                MessageBox.Show(QuateFen.Helper.Loc.T("Msg.T_Storage.SelectRecipientEmployee"));
                return;
            }

            decimal.TryParse(txt_Amount.Text, out var Amount);
            // One timestamp is shared, so the journal entry and the request carry an identical
            // Time.
            var diteTime = DateTime.Now;

            var newDaftarToDay = new DaftarToDay()
            {
                Bill_ID = 1,
                Type_Sand = "رصيد مستلم من الخزنة",
                Amount = Amount,
                Time = diteTime,
                Description = "رصيد مرحل من الخزنة الي درج النقدية",
                Issuer = QuateFen.My.Account,
                Shift = QuateFen.My.CurrentShift,
                NameStore = QuateFen.My.CurrentShift.Name_Store,
                NameMandoub = "0",
                ID_Store = QuateFen.My.Account.ID_Store
            };
            // The selected accountant becomes the request's Issuer. The current user's name
            // becomes TheSender, and the combo's text becomes consignee.
            var ReciptM = new AccRequestSMoney()
            {
                Type = "وارد من الخزينة الي درج النقدية",
                Amount = Amount,
                Time = diteTime,
                Description = txt_Descreption.Text,
                Issuer = x,
                TheSender = QuateFen.My.Account.Username,
                consignee = txt_Convert_To_User.Text,
                OrderStatus = "لم يتم الإستلام"
            };
            My.Entities.DaftarToDays.Add(newDaftarToDay);
            My.Entities.AccRequestSMoneys.Add(ReciptM);
            // Both new entities go out in one SaveChanges call, which Entity Framework commits as
            // a single transaction.
            if (!My.Entities.TrySaveChangesWithMessageBox("حفظ حركة الخزنة")) return;

            MessageBox.Show(QuateFen.Helper.Loc.T("Msg.T_Storage.JournalVoucherAdded"));
        }
        void insertDaftarToDatStartRased()
        {
            // Journal entry for an opening balance, always with Bill_ID 1. The save result is not
            // checked and no success message is shown.
            decimal.TryParse(txt_Amount.Text, out var Amount);
            var diteTime = DateTime.Now;

            var newDaftarToDay = new DaftarToDay()
            {
                Bill_ID = 1,
                Type_Sand = "رصيد إفتتاحي للخزنة",
                Description = "رصيد إفتتاحي للخزنة",
                Amount = Amount,
                Time = diteTime,
                Issuer = QuateFen.My.Account,
                Shift = QuateFen.My.CurrentShift,
                NameStore = QuateFen.My.CurrentShift.Name_Store,
                NameMandoub = "0",
                ID_Store = QuateFen.My.Account.ID_Store
            };

            My.Entities.DaftarToDays.Add(newDaftarToDay);

            My.Entities.TrySaveChangesWithMessageBox("حفظ حركة الخزنة");

        }
        void insertDaftarToDatAddRasedE()
        {
            decimal.TryParse(txt_Amount.Text, out var Amount);
            var diteTime = DateTime.Now;

            // Bill_ID is one past the current shift's SoldSandRasedE count, e.g. 4 existing
            // entries give Bill_ID 5.
            var newDaftarToDay = new DaftarToDay()
            {
                Bill_ID = QuateFen.My.CurrentShift.SoldSandRasedE.Count + 1,
                Type_Sand = "رصيد مضاف للخزنة",
                Description = "رصيد مضاف للخزنة",
                Amount = Amount,
                Time = diteTime,
                Issuer = QuateFen.My.Account,
                Shift = QuateFen.My.CurrentShift,
                NameStore = QuateFen.My.CurrentShift.Name_Store,
                NameMandoub = "0",
                ID_Store = QuateFen.My.Account.ID_Store
            };

            My.Entities.DaftarToDays.Add(newDaftarToDay);

            // As with the opening entry, the save result is not checked here.
            My.Entities.TrySaveChangesWithMessageBox("حفظ حركة الخزنة");
        }
        void Tr7elRasedE()
        {
            // Takes the transferred amount out of the safe by storing it as a negative RasedE. An
            // amount of 500 is stored as -500, which lowers the summed total by 500.
            decimal.TryParse(txt_Amount.Text, out var Amount);
            var e = new RasedE
            {
                Amount = -Amount,
                Descriptoin = txt_Descreption.Text,
                Type_Sand = Type_Sand.Text,
                Time = DateTime.Now,
                Issuer = QuateFen.My.Account,
                NameStore = QuateFen.My.CurrentShift.Name_Store,
                ID_Store = QuateFen.My.Account.ID_Store,
                Shift = QuateFen.My.CurrentShift
            };
            if (Type_Sand.SelectedItem == null)
            {
                MessageBox.Show(QuateFen.Helper.Loc.T("Msg.T_Storage.SelectVoucherType"));
                return;
            }
            My.Entities.RasedEs.Add(e);

            if (!My.Entities.TrySaveChangesWithMessageBox("حفظ حركة الخزنة")) return;

            MessageBox.Show(QuateFen.Helper.Loc.T("Msg.T_Storage.BalanceAdded"));
        }

        /// <summary>
        /// Empties the amount, recipient, description and search text boxes.
        /// </summary>
        void clearitems()
        {
            txt_Amount.Text = "";
            txt_Convert_To_User.Text = "";
            txt_Descreption.Text = "";
            ExpensesFiltertxt.Text = "";
        }

        /// <summary>
        /// Drawer side of a transfer: stores a positive AddRasedToCashDrawe for the same amount,
        /// with the current account, shift and store.
        /// </summary>
        void AddToCashDrawe()
        {
            if (Type_Sand.SelectedItem == null)
            {
                MessageBox.Show(QuateFen.Helper.Loc.T("Msg.T_Storage.SelectVoucherType"));
                return;
            }

            decimal.TryParse(txt_Amount.Text, out var Amount);
            var e = new AddRasedToCashDrawe
            {
                Amount = Amount,
                Description = txt_Descreption.Text,
                Type_Sand = "رصيد مستلم من الخزنة",
                Time = DateTime.Now,
                Issuer = QuateFen.My.Account,
                NameStore = QuateFen.My.CurrentShift.Name_Store,
                Shift = QuateFen.My.CurrentShift,
                ID_Store = QuateFen.My.Account.ID_Store
            };
            if (Type_Sand.SelectedItem == null)
            {
                MessageBox.Show(QuateFen.Helper.Loc.T("Msg.T_Storage.SelectVoucherType"));
                return;
            }
            My.Entities.AddRasedToCashDrawes.Add(e);

            if (!My.Entities.TrySaveChangesWithMessageBox("حفظ حركة الخزنة")) return;

            MessageBox.Show(QuateFen.Helper.Loc.T("Msg.T_Storage.BalanceAdded"));
        }

        private void Btn_SaveUnits(object sender, RoutedEventArgs e)
        {


            // Amount checks apply only when a voucher type is selected; the amount must parse and
            // be above zero. With no type selected, no branch runs, but the inputs are still
            // cleared and the grid reloaded.
            if (Type_Sand.SelectedIndex >= 0 && (!decimal.TryParse(txt_Amount.Text, out var balanceAmount) || balanceAmount <= 0))
            {
                MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Safe.AmountMustBePositive"), QuateFen.Helper.Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // A transfer needs a recipient and may not exceed the displayed total, which is parsed
            // from the rounded text. A total of 1000.04 shows as "1000.0", so an amount of 1000.04
            // is refused.
            if (Type_Sand.SelectedIndex == 2)
            {
                if (txt_Convert_To_User.SelectedItem == null)
                {
                    MessageBox.Show(QuateFen.Helper.Loc.T("Msg.T_Storage.RecipientEmployeeRequired"));
                    return;
                }
                decimal.TryParse(txt_TotalR.Text, out var TotalR);
                decimal.TryParse(txt_Amount.Text, out var Amount);
                if (Amount > TotalR)
                {
                    MessageBox.Show(QuateFen.Helper.Loc.T("Msg.T_Storage.NoBalanceInSafe"));
                    return;
                }
                // The three steps run in this order and each saves on its own, so a failure in a
                // later step leaves the earlier saves in place. The first two each show their own
                // success message.
                Tr7elRasedE();
                AddToCashDrawe();
                insertDaftarToDat();

            }
            //اضافة رصيد
            if (Type_Sand.SelectedIndex == 1)
            {
                // Added balance: a positive safe record, then a journal entry whose Bill_ID
                // follows the shift's count.
                AddRasedAw();
                insertDaftarToDatAddRasedE();
            }
            //رصيد افتتاحي
            if (Type_Sand.SelectedIndex == 0)
            {
                // Opening balance: a positive safe record, then a journal entry with Bill_ID 1.
                AddRasedAw();
                insertDaftarToDatStartRased();
            }
            txt_Amount.Text = "";
            txt_Convert_To_User.Text = "";
            txt_Descreption.Text = "";
            ExpensesFiltertxt.Text = "";
            // Rebuilds the data the same way the constructor does, so the grid, the snapshot and
            // the transfer limit include the new rows. This also replaces any date-filtered source
            // the grid was showing.
            My.Entities.RasedEs.Load();

            rasedList = My.Entities.RasedEs.Local.ToList();
            Units.ItemsSource = My.Entities.RasedEs.Local;
            MyUnitsCollection = CollectionViewSource.GetDefaultView(My.Entities.RasedEs.Local);
            MyUnitsCollection.Filter = Units_Filter;
            Units.ItemsSource = MyUnitsCollection;
            var x = My.Entities.RasedEs.Local.Sum(r => r.Amount);
            txt_TotalR.Text = x.ToString("F1");
            txt_Convert_To_User.ItemsSource = My.Entities.Accountants.Local;
            txt_Convert_To_User.DisplayMemberPath = "Username";
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Type_Sand_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The recipient panel is shown only for the transfer type (index 2).
            if (Type_Sand.SelectedIndex == 2)
                St_Us.Visibility = Visibility.Visible;
            else
                St_Us.Visibility = Visibility.Collapsed;
        }

        private void PrintBtnClick(object sender, RoutedEventArgs e)
        {
            // Units.Items holds only the rows currently displayed, after the text filter or a date
            // search, so the report and its total cover just those rows.
            var items = Units.Items.OfType<RasedE>();

            if (items.Count() == 0) return;

            // Printing needs a saved company profile; without one it shows an error and stops.
            var profile = ProfileManagment.Load_My();
            if (profile == null)
            {
                System.Windows.Forms.MessageBox.Show(
                    QuateFen.Helper.Loc.T("Msg.Settings.SetupProfileFirst"),
                    QuateFen.Helper.Loc.T("Msg.Common.Error"),
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Hand);
                return;
            }
            var parameters = new[] {
          new ReportParameter("Title", Loc.P("Print.Title.Safe")),
          new ReportParameter("Cmp_Name", profile.Name),
          new ReportParameter("ImagePath", "file:///" + profile.ImagePath),
          new ReportParameter("Cmp_Address", profile.Address),
          new ReportParameter("Cmp_City", ""),
          new ReportParameter("Cmp_Phone", profile.Phone),
          new ReportParameter("Date", DateTime.Now.ToShortDateString()),
          new ReportParameter("BarCode", " "),
          new ReportParameter("To_Address", My.Account.Username.ToString()),
          new ReportParameter("Total", items.Sum(i => i.Amount).ToString("F1")),
        new ReportParameter("Footer", profile.Footer)
      };

            // The checkbox picks the A4 template; otherwise the 8 cm template is used.
            var file = printbillA4.IsChecked.Value ? "StoragesA4.rdlc" : "Storages8Cm.rdlc";

            var rdl = new RDCLDirectPrint(file, "DataSet1", items, parameters);
            rdl.Print();

        }

        private void SearchByDate(object sender, SelectionChangedEventArgs e)
        {
            // Searches the snapshot list, not the database. Setting ItemsSource to a plain list
            // also bypasses the text filter.
            if (rasedList == null) return;
            List<RasedE> v = null;
            if (FromDate.SelectedDate != null && ToDate.SelectedDate != null)
            {
                var fromDate = FromDate.SelectedDate.Value.Date;
                // Whole days are included: picking the 1st through the 3rd keeps times from 00:00
                // on the 1st up to, but not including, 00:00 on the 4th.
                var toDate = ToDate.SelectedDate.Value.Date.AddDays(1);
                v = rasedList.Where(i => i.Time >= fromDate && i.Time < toDate).ToList();
            }
            else if (FromDate.SelectedDate != null)
            {
                // With only a start date, that date's value is used as selected.
                var fromDate = FromDate.SelectedDate.Value;
                v = rasedList.Where(i => i.Time >= fromDate).ToList();
            }
            else if (ToDate.SelectedDate != null)
            {
                var toDate = ToDate.SelectedDate.Value.Date.AddDays(1);
                v = rasedList.Where(i => i.Time < toDate).ToList();
            }
            // With neither date set, v stays null and the grid shows no rows.
            Units.ItemsSource = v;
        }

        private void btn_Close(object sender, RoutedEventArgs e)
        {
            Close();
        }
      
        private void btn_AddRas(object sender, RoutedEventArgs e)
        {

            // Opens the add dialog owned by this window. When the helper returns false, the window
            // is shown again and the records are reloaded into Local. The total and the snapshot
            // list are not recomputed here.
            if (WindowHelpers.ShowDialogOwned(new Add_Storage_V2(), this) == false)
            {
                Show();
                My.Entities.RasedEs.Load();
            }
            
        }
    }
}
