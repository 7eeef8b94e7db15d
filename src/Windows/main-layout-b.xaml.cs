/*
 * Code-behind for a main window with a sidebar. The constructor sets the currency labels, chooses
 * dark or light from a per-window override or else the global setting, and labels the layout
 * switch button. On load it fills the KPI cards and the welcome and shift text from the shared My
 * state, applies permissions and starts update checks. Sidebar handlers pass straight to
 * NavigationHub, and layout changes go through App.SwitchToLayout. Read failures are swallowed, so
 * the placeholder values from the markup stay on screen.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QuateFen.Helper;
using QuateFen.Windows.Notifications;

namespace QuateFen.Windows
{
    /// <summary>
    /// Layout B — sidebar hybrid. A sidebar with functional sections plus a
    /// welcome/status Home panel and KPI cards. The layout switcher in the
    /// header opens the layout chooser and switches via App.SwitchToLayout.
    /// </summary>
    public partial class MainLayoutB : Elysium.Controls.Window
    {
        /// <summary>
        /// Current theme of this window: true means dark. It picks the toggle icon and is flipped
        /// by ThemeToggleBtn_Click.
        /// </summary>
        private bool _isDarkTheme;

        public MainLayoutB()
        {
            InitializeComponent();
            lbl_Currency1.Text = lbl_Currency2.Text = Loc.CurrencyName(false);
            // A null result means no override is stored, so the global My.Theme decides. The
            // toggle handler writes 1 for dark.
            bool? perFormDark = ThemeOverrideStore.Get(typeof(MainLayoutB).FullName);   // in-window theme override still honoured
            _isDarkTheme = perFormDark ?? (My.Theme == 1);
            // The window is themed explicitly only when an override exists. Otherwise nothing is
            // applied here.
            if (perFormDark.HasValue) App.ApplyThemeToWindow(this, _isDarkTheme);
            // The icon is a sun while dark and a moon while light. ThemeToggleBtn_Click keeps the
            // same mapping.
            ThemeToggleIcon.Kind = _isDarkTheme ? MaterialDesignThemes.Wpf.PackIconKind.WeatherSunny
                                                : MaterialDesignThemes.Wpf.PackIconKind.MoonAndStars;
            // The caption names LayoutSelector.Next(MainLayout.B). A click still opens the chooser
            // rather than jumping to that layout.
            LayoutSwitchBtn.Content = "→ " + LayoutSelector.Next(MainLayout.B);

            // Data-dependent setup waits for Loaded, where every exception is caught.
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // One try covers every step. If RefreshUserInfo throws, permissions are not applied
            // and update checks do not start.
            try
            {
                RefreshKpis();
                RefreshUserInfo();

                // Apply granular permissions.
                PermissionsApplier.ApplyTo(this);

                UpdateNoticeWindow.StartChecks();
            }
            catch { /* never crash on load */ }
        }

        private void RefreshKpis()
        {
            // With no open shift, the sales, orders and average cards keep their placeholders, but
            // the table counts below are still computed.
            if (My.CurrentShift != null)
            {
                try
                {
                    var sales = Variables.GetFinancialSummaryByShiftId(My.CurrentShift.ID);
                    txtKpiSales.Text = sales.TotalSales.ToString("N0");
                    // Bills with no shift are left out of the count.
                    int ordersCount = My.Entities.Bills.Count(b => b.Shift != null && b.Shift.ID == My.CurrentShift.ID);
                    txtKpiOrders.Text = ordersCount.ToString();
                    // A zero order count gives an average of 0 instead of dividing by zero. For
                    // example, sales of 1000 over 3 orders gives 333.33, which N0 shows as "333".
                    decimal avg = ordersCount > 0 ? (sales.TotalSales / ordersCount) : 0;
                    txtKpiAvg.Text = avg.ToString("N0");
                }
                catch { /* keep placeholder values */ }
            }

            try
            {
                // Local only holds tables already loaded into the context, so no database query
                // runs here. A table counts as busy when its Status is 0 or its Color is "Red".
                // For example, 10 loaded tables with 3 busy show "3" and "/ 10".
                int totalTables = My.Entities.Tabless.Local.Count;
                int busyTables = My.Entities.Tabless.Local.Count(t => t.Status == 0 || t.Color == "Red");
                txtKpiTables.Text = busyTables.ToString();
                txtKpiTablesMax.Text = "/ " + totalTables.ToString();
            }
            catch (Exception) { }
        }

        private void RefreshUserInfo()
        {
            // The welcome text is left as it is when there is no account or the username is empty.
            if (My.Account != null && !string.IsNullOrEmpty(My.Account.Username))
                txtWelcome.Text = Loc.F("Ui.MainLayoutB.Welcome", My.Account.Username);

            if (My.CurrentShift != null)
            {
                try
                {
                    // The shift start is shown in 24-hour time, for example "14:05:09".
                    txtShiftTime.Text = Loc.F("Ui.MainLayoutB.ShiftStarted", My.CurrentShift.StartTime.ToString("HH:mm:ss"));
                }
                catch (Exception) { }
            }
            else
            {
                txtShiftTime.Text = Loc.T("Msg.Shift.NoOpenShift");
            }
        }

        /* ------- Window chrome ------- */
        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the left button drags. DragMove throws if the button is no longer pressed, and
            // that exception is ignored.
            if (e.ChangedButton == MouseButton.Left)
            {
                try { DragMove(); }
                catch (Exception) { }
            }
        }

        private void MinBtn_Click(object sender, RoutedEventArgs e) { WindowState = WindowState.Minimized; }
        /// <summary>
        /// Each click toggles between maximized and normal.
        /// </summary>
        private void MaxBtn_Click(object sender, RoutedEventArgs e) { WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized; }
        private void CloseBtn_Click(object sender, RoutedEventArgs e) { Close(); }

        /* ------- Theme toggle (sun/moon) ------- */
        private void ThemeToggleBtn_Click(object sender, RoutedEventArgs e)
        {
            _isDarkTheme = !_isDarkTheme;
            // The choice is saved globally (1 for dark, 0 for light) before it is applied across
            // the app.
            My.Theme = _isDarkTheme ? (byte)1 : (byte)0;
            App.ApplyTheme(_isDarkTheme);
            // Clearing this window's override means later constructions follow the global value
            // just saved.
            ThemeOverrideStore.Set(typeof(MainLayoutB).FullName, null);       // follow the global setting
            ThemeToggleIcon.Kind = _isDarkTheme ? MaterialDesignThemes.Wpf.PackIconKind.WeatherSunny
                                                : MaterialDesignThemes.Wpf.PackIconKind.MoonAndStars;
        }

        /* ------- Layout switcher ------- */
        private void LayoutSwitchBtn_Click(object sender, RoutedEventArgs e)
        {
            var chooser = new LayoutChooser { Owner = this };
            // ShowDialog returns a nullable bool, so only an explicit true counts. Cancelling,
            // making no selection, or choosing B (the current layout) does nothing.
            if (chooser.ShowDialog() == true && chooser.SelectedLayout is MainLayout target && target != MainLayout.B)
            {
                App.SwitchToLayout(this, target);
            }
        }

        /* ------- Section navigation ------- */
        private void NavClassic_Click(object sender, RoutedEventArgs e)
        {
            // switch to the alternative layout
            App.SwitchToLayout(this, MainLayout.A);
        }

        private void NavCashier_Click(object sender, RoutedEventArgs e)
        {
            NavigationHub.OpenCashier();
            // The KPI cards are refreshed after OpenCashier returns, and any failure is ignored.
            try { RefreshKpis(); } catch (Exception) { }
        }

        /// <summary>
        /// Opens the same cashier workspace as NavCashier_Click, but does not refresh the KPIs.
        /// </summary>
        private void NavTables_Click(object sender, RoutedEventArgs e)
        {
            // Tables are part of the cashier workspace
            NavigationHub.OpenCashier();
        }

        private void NavMenu_Click(object sender, RoutedEventArgs e)
        {
            NavigationHub.OpenTheMenu();
        }

        private void NavSettings_Click(object sender, RoutedEventArgs e)
        {
            NavigationHub.OpenSettings();
        }

        private void NavExpenses_Click(object sender, RoutedEventArgs e)
        {
            NavigationHub.OpenExpenses();
        }

        private void NavPurchases_Click(object sender, RoutedEventArgs e)
        {
            NavigationHub.OpenPurchases();
        }

        private void NavCustomers_Click(object sender, RoutedEventArgs e)
        {
            NavigationHub.OpenCustomers();
        }

        private void NavSuppliers_Click(object sender, RoutedEventArgs e)
        {
            NavigationHub.OpenSuppliers();
        }

        private void NavStores_Click(object sender, RoutedEventArgs e)
        {
            NavigationHub.OpenStores();
        }

        private void NavCharts_Click(object sender, RoutedEventArgs e)
        {
            NavigationHub.OpenCharts();
        }

        private void NavProducts_Click(object sender, RoutedEventArgs e)
        {
            NavigationHub.OpenProducts();
        }

        private void NavRawStores_Click(object sender, RoutedEventArgs e)
        {
            NavigationHub.OpenRawStores();
        }

        private void NavRawMovement_Click(object sender, RoutedEventArgs e)
        {
            NavigationHub.OpenRawMovement();
        }

        private void NavRecipe_Click(object sender, RoutedEventArgs e)
        {
            NavigationHub.OpenRecipe();
        }

        private void NavDailyJournal_Click(object sender, RoutedEventArgs e)
        {
            NavigationHub.OpenDailyJournal();
        }

        private void NavUsers_Click(object sender, RoutedEventArgs e)
        {
            NavigationHub.OpenUsers();
        }

        private void NavEmployees_Click(object sender, RoutedEventArgs e)
        {
            NavigationHub.OpenEmployees();
        }

        private void NavGroups_Click(object sender, RoutedEventArgs e)
        {
            NavigationHub.OpenGroups();
        }

        private void NavCustomerBills_Click(object sender, RoutedEventArgs e)
        {
            NavigationHub.OpenCustomerBills();
        }

        private void NavSupplierBills_Click(object sender, RoutedEventArgs e)
        {
            NavigationHub.OpenSupplierBills();
        }

        private void NavLogout_Click(object sender, RoutedEventArgs e)
        {
            NavigationHub.Logout();
        }

        private void NavEndShift_Click(object sender, RoutedEventArgs e)
        {
            // Ending a shift does not refresh this window's KPI or shift text.
            NavigationHub.EndShift();
        }

        /// <summary>
        /// Each remaining sidebar entry calls one NavigationHub method with no checks of its own
        /// here.
        /// </summary>
        private void NavWhatsApp_Click(object sender, RoutedEventArgs e) { NavigationHub.OpenWhatsApp(); }

        private void NavBackup_Click(object sender, RoutedEventArgs e) { NavigationHub.OpenBackup(); }

        private void NavSafe_Click(object sender, RoutedEventArgs e) { NavigationHub.OpenSafe(); }
        private void NavShiftsReport_Click(object sender, RoutedEventArgs e) { NavigationHub.OpenShiftsReport(); }

        private void NavAttendance_Click(object sender, RoutedEventArgs e) { NavigationHub.OpenAttendance(); }
    }
}
