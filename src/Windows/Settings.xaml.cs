/*
 * Drives the settings window: it binds the company details to the stored configuration row, fills
 * several account combos from the shared My.Entities context, and keeps the preference combos in
 * step with the stored selector values. The constructor converts each stored preference into a
 * combo index, and each SelectionChanged handler converts the index back and calls Set. The
 * account, expense and salary handlers add or change entities in the same context and call
 * SaveChanges straight away. The remaining buttons open owned dialogs modally.
 */
using QuateFen.Helper;
using QuateFen.Model;
using QuateFen.Windows.Printers;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace QuateFen.Windows
{
    /// <summary>
    /// Settings hub: company details, staff accounts, salaries and
    /// application preferences.
    /// </summary>
    public partial class Settings
    {
        /// <summary>
        /// Each flag is true only while the constructor sets its combo's SelectedIndex. Setting
        /// SelectedIndex raises SelectionChanged, and the matching handler returns early on the
        /// flag, so loading a stored value doesn't immediately write it back through Set.
        /// </summary>
        private bool _startupLoadComboInit;
        private bool _lowStockComboInit;
        private bool _sessionComboInit;
        private bool _stockGuardComboInit;

        public Settings()
        {
            InitializeComponent();
            // Without a settings row yet, the company fields fill a new one that Save adds.
            DataContext = My.Config ?? new Config();

            // Starts at the moment the window opens, so Button_Click's check that now is later
            // than the due date passes for an untouched picker.
            date_SalaryDue.SelectedDate = DateTime.Now;
            // Each combo gets its own deferred LINQ-to-objects query over Local, with the most
            // recent login first. Local holds only accountants the context has already loaded or
            // added.
            Usernames.ItemsSource  = My.Entities.Accountants.Local.OrderByDescending(i => i.LastLogin);
            Usernames.DisplayMemberPath = "Username";
            VoucherUsernames.ItemsSource  = My.Entities.Accountants.Local.OrderByDescending(i => i.LastLogin);
            VoucherUsernames.DisplayMemberPath = "Username";
            SalaryUsernames.ItemsSource  = My.Entities.Accountants.Local.OrderByDescending(i => i.LastLogin);
            SalaryUsernames.DisplayMemberPath = "Username";
            Usernames2.ItemsSource  = My.Entities.Accountants.Local.OrderByDescending(i => i.LastLogin);
            Usernames2.DisplayMemberPath = "Username";
            // Unlike the combos above, this queries the database set itself, groups by Username so
            // each name appears once, and runs immediately through ToList.
            MarkaViewers.ItemsSource    = My.Entities.Accountants.GroupBy(x => x.Username).Select(x => x.Key).ToList();

            // Populate the preference combos without triggering their
            // change handlers.
            _stockGuardComboInit = true;
            // WarnOnly, like any mode other than Disabled or Block, maps to index 0. These indexes
            // must match the reverse mapping in StockGuardModeCombo_SelectionChanged.
            switch (StockGuardModeSelector.Current)
            {
                case StockGuard.GuardMode.Disabled:  StockGuardModeCombo.SelectedIndex = 2; break;
                case StockGuard.GuardMode.Block:     StockGuardModeCombo.SelectedIndex = 1; break;
                default:                              StockGuardModeCombo.SelectedIndex = 0; break;
            }
            _stockGuardComboInit = false;

            _sessionComboInit = true;
            // A stored value outside the listed ones, for example 45, shows as index 0. If the
            // user then picks index 0, SessionTimeoutCombo_SelectionChanged stores 0 minutes.
            switch (SessionTimeoutSelector.Minutes)
            {
                case 30:  SessionTimeoutCombo.SelectedIndex = 1; break;
                case 60:  SessionTimeoutCombo.SelectedIndex = 2; break;
                case 120: SessionTimeoutCombo.SelectedIndex = 3; break;
                case 240: SessionTimeoutCombo.SelectedIndex = 4; break;
                case 480: SessionTimeoutCombo.SelectedIndex = 5; break;
                default:  SessionTimeoutCombo.SelectedIndex = 0; break;
            }
            _sessionComboInit = false;

            _lowStockComboInit = true;
            // EveryOpen and any other value show as index 0, which the handler maps back to
            // EveryOpen.
            switch (LowStockAlertSelector.Current)
            {
                case LowStockAlertSelector.AlertFrequency.OncePerDay: LowStockAlertCombo.SelectedIndex = 1; break;
                case LowStockAlertSelector.AlertFrequency.Off:        LowStockAlertCombo.SelectedIndex = 2; break;
                default:                                              LowStockAlertCombo.SelectedIndex = 0; break;
            }
            _lowStockComboInit = false;
            _startupLoadComboInit = true;
            // Stored month counts other than 12, 24 or 36 show as index 0, which maps back to 0
            // months.
            switch (StartupLoadWindowSelector.Months)
            {
                case 12: StartupLoadCombo.SelectedIndex = 1; break;
                case 24: StartupLoadCombo.SelectedIndex = 2; break;
                case 36: StartupLoadCombo.SelectedIndex = 3; break;
                default: StartupLoadCombo.SelectedIndex = 0; break;
            }
            _startupLoadComboInit = false;
        }

        /// <summary>Opens the printer setup dialog.</summary>
        private void OpenPrinterSetup_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Any exception while building or showing the dialog is reported in a message box
            // instead of propagating out of the click handler.
            try
            {
                var w = new PrinterSetupWindow { Owner = this };
                w.ShowDialog();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(Loc.F("Msg.Settings.OpenPrinterSetupFailed", ex.Message));
            }
        }

        /// <summary>Startup-load window selector.</summary>
        private void StartupLoadCombo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (_startupLoadComboInit) return;
            // Stays 0 for index 0 and for -1 (no selection).
            int months = 0;
            switch (StartupLoadCombo.SelectedIndex)
            {
                case 1:  months = 12; break;
                case 2:  months = 24; break;
                case 3:  months = 36; break;
            }
            StartupLoadWindowSelector.Set(months);
        }

        /// <summary>Low-stock alert frequency.</summary>
        private void LowStockAlertCombo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (_lowStockComboInit) return;
            // EveryOpen is used for index 0 and for any index other than 1 or 2.
            LowStockAlertSelector.AlertFrequency freq = LowStockAlertSelector.AlertFrequency.EveryOpen;
            if (LowStockAlertCombo.SelectedIndex == 1) freq = LowStockAlertSelector.AlertFrequency.OncePerDay;
            else if (LowStockAlertCombo.SelectedIndex == 2) freq = LowStockAlertSelector.AlertFrequency.Off;
            LowStockAlertSelector.Set(freq);
        }

        /// <summary>Session timeout dropdown.</summary>
        private void SessionTimeoutCombo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (_sessionComboInit) return;
            // Stays 0 for index 0 and for no selection.
            int minutes = 0;
            switch (SessionTimeoutCombo.SelectedIndex)
            {
                case 1:  minutes = 30;  break;
                case 2:  minutes = 60;  break;
                case 3:  minutes = 120; break;
                case 4:  minutes = 240; break;
                case 5:  minutes = 480; break;
            }
            SessionTimeoutSelector.Set(minutes);
        }

        /// <summary>StockGuard dropdown handler.</summary>
        private void StockGuardModeCombo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (_stockGuardComboInit) return;
            // WarnOnly covers index 0 and every index except 1 and 2.
            StockGuard.GuardMode mode = StockGuard.GuardMode.WarnOnly;
            if (StockGuardModeCombo.SelectedIndex == 1) mode = StockGuard.GuardMode.Block;
            else if (StockGuardModeCombo.SelectedIndex == 2) mode = StockGuard.GuardMode.Disabled;
            StockGuardModeSelector.Set(mode);
        }

        #region company / local user

        private void SaveCompany_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The loaded row is edited in place; adding it again would insert a second row.
            var config = (Config)DataContext;
            // The state is Detached only when the constructor created a new Config because
            // My.Config was null. After the first save the row is tracked, so a second click
            // updates it instead of adding it again.
            if (My.Entities.Entry(config).State == EntityState.Detached)
                My.Entities.Configs.Add(config);
            My.Entities.SaveChanges();
            // Publishes the saved row so code that reads My.Config afterwards sees these details.
            My.Config = config;
            System.Windows.MessageBox.Show(Loc.T("Msg.Settings.DetailsUpdated"));
        }

        private void AddUser(object sender, System.Windows.RoutedEventArgs e)
        {
            // Nothing is created unless PermissionGate.Require returns true.
            if (!PermissionGate.Require(PermissionGate.Fields.Perm_AddUser, this, null)) return;
            // A failed parse leaves Dt at DateTime.MinValue and salas at 0, and the account is
            // still saved with those values instead of aborting.
            DateTime.TryParse(date_salary.Text, out DateTime Dt);
            decimal.TryParse(txt_salary.Text, out decimal salas);

            // Only the PasswordHasher.Hash output is stored. Every account created here gets store
            // ID 1 and the same fixed store name.
            var account = new Accountant
            {
                Username    = Username.Text,
                Password    = PasswordHasher.Hash(Pass.Text),
                Description = txt_Desription.Text,
                Salary      = salas,
                ID_Store    = 1,
                Name_Store  = "الفرع الرئيسي",
                SalaryDate  = Dt,
                LastLogin   = DateTime.Now,
            };

            // Copies each entry of PermissionView.User.Permissions into a new PermissionEntity
            // owned by the new account, so the account starts with whatever permission set that
            // view currently shows.
            foreach (var item in PermissionView.User.Permissions)
            {
                account.Permissions.Add(new PermissionEntity
                {
                    User      = account,
                    Field     = item.Field,
                    IsAllowed = item.IsAllowed,
                });
            }

            // The duplicate check runs only against Local and uses exact, case-sensitive equality,
            // so "Admin" and "admin" count as different names. On a duplicate the built account is
            // never added to the context and is dropped.
            if (My.Entities.Accountants.Local.Any(x => x.Username == account.Username))
            {
                System.Windows.MessageBox.Show(Loc.T("Msg.Settings.UsernameExists"));
                return;
            }
            My.Entities.Accountants.Add(account);
            My.Entities.SaveChanges();
            System.Windows.MessageBox.Show(Loc.T("Msg.Settings.UserAdded"));
        }

        /// <summary>Permission guard for Staff edit / delete. Two layers,
        /// both must pass:
        /// 1. Caller needs the <c>Perm_EditUser</c> permission gate.
        /// 2. If the target account is an admin (TypeU = مدير / Admin)
        ///    the caller must be an admin too.
        /// </summary>
        private bool CanTouchAccount(Accountant account)
        {
            // This first layer stops here when PermissionGate.Require returns false, before any
            // admin comparison runs.
            if (!PermissionGate.Require(PermissionGate.Fields.Perm_EditUser, this, null)) return false;

            // With no logged-in account the caller counts as non-admin, so every admin target is
            // refused.
            bool callerIsAdmin = My.Account != null &&
                                 (My.Account.TypeU == "مدير" || My.Account.TypeU == "Admin");
            bool targetIsAdmin = account.TypeU == "مدير" || account.TypeU == "Admin";

            if (targetIsAdmin && !callerIsAdmin)
            {
                System.Windows.MessageBox.Show(
                    Loc.T("Msg.Users.NoPermissionEditAdmin"),
                    Loc.T("Common.Warning"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return false;
            }
            return true;
        }

        private void EditUser(object sender, System.Windows.RoutedEventArgs e)
        {
            // Looks up the exact Username typed or selected in the combo among Local entities. If
            // there is no match, the handler returns silently.
            var account = My.Entities.Accountants.Local.FirstOrDefault(x => x.Username == Usernames.Text);
            if (account == null) return;

            if (!CanTouchAccount(account)) return;

            // A blank or whitespace-only entry keeps the stored hash. Any other text is hashed and
            // replaces it.
            if (!string.IsNullOrWhiteSpace(Pass2.Text))
            {
                account.Password = PasswordHasher.Hash(Pass2.Text);
            }
            // Marking the whole entity Modified makes SaveChanges write all of its columns, not
            // just the password.
            My.Entities.Entry(account).State = EntityState.Modified;
            My.Entities.SaveChanges();
            // Clearing the box stops a later Edit click from hashing and setting the same password
            // again.
            Pass2.Text = "";
            System.Windows.MessageBox.Show(Loc.T("Msg.Settings.UserModified"));
        }

        private void DeleteUser(object sender, System.Windows.RoutedEventArgs e)
        {
            // Looks up Usernames2.Text exactly in Local, and returns silently on no match or when
            // CanTouchAccount refuses.
            var account = My.Entities.Accountants.Local.FirstOrDefault(x => x.Username == Usernames2.Text);
            if (account == null || !CanTouchAccount(account)) return;
            if (account != null)
            {
                My.Entities.Accountants.Remove(account);
            }
            My.Entities.SaveChanges();
            System.Windows.MessageBox.Show(Loc.T("Msg.Settings.UserRemoved"));
        }

        /// <summary>
        /// Salary section: writes an Expense row with the salary amount
        /// as an administrative expense ("مصروفات إدارية").
        /// </summary>
        private void AddSandSarf()
        {
            // Text that does not parse gives an amount of 0, and the expense is still written.
            decimal.TryParse(txt_VoucherAmount.Text, out decimal winnings);
            // Issuer is whichever account is logged in through My.Account at this moment.
            var item = new Expense
            {
                Description = "سند صرف",
                Type_Masrof = "مصروفات إدارية",
                Amount      = winnings,
                Time        = DateTime.Now,
                Issuer      = My.Account,
            };
            My.Entities.Expenses.Add(item);
            My.Entities.SaveChanges();
            System.Windows.MessageBox.Show(Loc.T("Msg.Settings.PaymentVoucherAdded"));
        }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Uses the picked date, or DisplayDate when nothing has been picked.
            var Dt = date_SalaryDue.SelectedDate ?? date_SalaryDue.DisplayDate;

            // Payment is allowed only once the current time is strictly after the due moment. For
            // example, with a picked due date of the 5th (midnight), a click during the 5th
            // passes, while a click on the 4th shows the message with the date.
            if (DateTime.Now <= Dt)
            {
                System.Windows.MessageBox.Show(Loc.F("Msg.Settings.CannotPayBeforeDate", Environment.NewLine + Dt.ToString()));
                return;
            }
            // Only Yes writes the voucher and moves the dates forward. No and Cancel, including
            // closing the box, return with the dates unchanged.
            switch (System.Windows.MessageBox.Show(Loc.F("Msg.Settings.ConfirmSalaryVoucher", txt_VoucherAmount.Text), Loc.T("Msg.Common.AttentionExclaim"), System.Windows.MessageBoxButton.YesNoCancel))
            {
                case System.Windows.MessageBoxResult.Yes:
                    System.Windows.MessageBox.Show(Loc.T("Msg.Staff.IssuingVoucher"));
                    AddSandSarf();
                    break;
                case System.Windows.MessageBoxResult.No:
                    return;
                case System.Windows.MessageBoxResult.Cancel:
                    return;
            }

            // After a payment, the period start becomes the first day of the due month.
            fromDP.SelectedDate = new DateTime(Dt.Year, Dt.Month, 1);
            // Drops the time and adds one month; AddMonths clamps the day, so a due date of the
            // 31st followed by a 30-day month becomes the 30th.
            date_SalaryDue.SelectedDate = new DateTime(Dt.Year, Dt.Month, Dt.Day).AddMonths(1);
        }

        private void MarkaClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Acts only when the clicked element's DataContext is a string, such as an item from
            // the MarkaViewers name list, and copies that name into SalaryUsernames.
            if (sender is System.Windows.FrameworkElement element && element.DataContext is string name)
            {
                SalaryUsernames.Text = name;
            }
        }

        private void Button_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            // Text that does not parse gives 0. NameUser is stored as the plain combo text, not as
            // a link to an Accountant, so a typed name that is not in the list is saved as it is.
            decimal.TryParse(txt_SalaryAmount.Text, out decimal salaryAmount);
            var Creditor = new SalaryMangment
            {
                NameUser    = SalaryUsernames.Text,
                Description = txt_SalaryDescription.Text,
                Amount      = salaryAmount,
                Time        = DateTime.Now
            };

            My.Entities.SalaryMangments.Add(Creditor);
            My.Entities.SaveChanges();
            System.Windows.MessageBox.Show(Loc.T("Msg.Settings.SupplierAdded"));
        }


        /// <summary>
        /// Opens the Cloud Settings window.
        /// </summary>
        private void OpenCloudSettings_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Same pattern as the printer dialogs: the window is opened modally as owned by
                // Settings, and any failure is shown as a localized message.
                var w = new QuateFen.Windows.Onboarding.CloudSettingsWindow { Owner = this };
                w.ShowDialog();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(Loc.F("Msg.Settings.OpenCloudSettingsFailed", ex.Message));
            }
        }

        /// <summary>
        /// Re-opens the first-run welcome wizard so an owner can run it
        /// again from Settings.
        /// </summary>
        private void RunSetupWizard_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                var w = new QuateFen.Windows.Onboarding.WelcomeWizard { Owner = this };
                w.ShowDialog();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(Loc.F("Msg.Settings.OpenSetupWizardFailed", ex.Message));
            }
        }

        /// <summary>Opens the shop profile (name, address, printers, footer, language).</summary>
        private void OpenProfile_Click(object sender, System.Windows.RoutedEventArgs e) => new Profile { Owner = this }.ShowDialog();

        /// <summary>Opens the colour palette chooser.</summary>
        private void OpenThemePalette_Click(object sender, System.Windows.RoutedEventArgs e) => new ThemePaletteChooser { Owner = this }.ShowDialog();

        /// <summary>Opens the Printer routing dialog.</summary>
        private void OpenPrinterRouting_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                var w = new QuateFen.Windows.Printers.PrinterRoutingWindow { Owner = this };
                w.ShowDialog();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(Loc.F("Msg.Settings.OpenPrinterRoutingFailed", ex.Message));
            }
        }
        #endregion
    }
}
