/*
 * Main window variant that acts as a launch surface: its header shows the signed-in user and the
 * open shift, and each navigation button forwards straight to NavigationHub. The constructor
 * settles the theme, preferring a per-window value from ThemeOverrideStore and otherwise following
 * My.Theme, and labels the layout switch button. Once the window has loaded, it fills the header,
 * applies permissions and starts update checks. The theme toggle and the layout chooser change
 * app-wide settings, not state held in this window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using QuateFen.Helper;
using System.Windows.Controls;

namespace QuateFen.Windows
{
    public partial class MainLayoutC : Elysium.Controls.Window
    {
        // ---------------------------------------------------------
        // Fields and Constructor
        // ---------------------------------------------------------
        private bool _isDarkTheme;

        public MainLayoutC()
        {
            InitializeComponent();
            // A non-null override wins over the global setting and is applied to this window
            // alone; with null, _isDarkTheme follows My.Theme == 1 and no theme is applied here.
            bool? perFormDark = ThemeOverrideStore.Get(typeof(MainLayoutC).FullName);
            _isDarkTheme = perFormDark ?? (My.Theme == 1);
            if (perFormDark.HasValue)
            {
                App.ApplyThemeToWindow(this, _isDarkTheme);
            }
            
            // Sun icon while dark, moon while light; ThemeToggleBtn_Click keeps the same mapping.
            ThemeToggleIcon.Kind = _isDarkTheme ? MaterialDesignThemes.Wpf.PackIconKind.WhiteBalanceSunny : MaterialDesignThemes.Wpf.PackIconKind.MoonWaningCrescent;
            LayoutSwitchBtn.Content = "→ " + LayoutSelector.Next(MainLayout.C);
            // Header and permission work waits for Loaded, after the elements from
            // InitializeComponent are in place.
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // All three steps share one try, so an exception in RefreshHeader or ApplyTo skips the
            // steps after it, and any failure is swallowed without a message.
            try
            {
                RefreshHeader();
                PermissionsApplier.ApplyTo(this);
                Windows.Notifications.UpdateNoticeWindow.StartChecks();
            }
            catch { }
        }

        private void RefreshHeader()
        {
            var acc = My.Account;
            // With no account or an empty username, both texts keep their XAML content, since
            // RefreshHeader only runs on load; when set, both fields receive the username.
            if (acc != null && !string.IsNullOrEmpty(acc.Username))
            {
                txtWelcome.Text    = Loc.F("Ui.MainLayoutC.Welcome", acc.Username);
                txtUserRole.Text   = acc.Username;
            }
            if (My.CurrentShift != null)
            {
                // If formatting the shift number fails, the text is left unchanged.
                try { txtShiftNumber.Text = Loc.F("Ui.MainLayoutC.ShiftNumber", My.CurrentShift.ID.ToString()); }
                catch (Exception) { }
            }
            else
            {
                txtShiftNumber.Text = Loc.T("Msg.Shift.NoOpenShift");
            }
        }

        // ---------------------------------------------------------
        // Window Chrome handlers
        // ---------------------------------------------------------
        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left) { try { this.DragMove(); } catch (Exception) { } }
        }
        private void MinBtn_Click(object sender, RoutedEventArgs e) { this.WindowState = WindowState.Minimized; }
        /// <summary>
        /// Toggles between Maximized and Normal; a minimized window becomes Maximized.
        /// </summary>
        private void MaxBtn_Click(object sender, RoutedEventArgs e) { this.WindowState = this.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized; }
        private void CloseBtn_Click(object sender, RoutedEventArgs e) { this.Close(); }

        // ---------------------------------------------------------
        // Header controls
        // ---------------------------------------------------------
        private void ThemeToggleBtn_Click(object sender, RoutedEventArgs e)
        {
            _isDarkTheme = !_isDarkTheme;
            // Stores 1 for dark and 0 for light, the same encoding the constructor reads.
            My.Theme = (byte)(_isDarkTheme ? 1 : 0);
            App.ApplyTheme(_isDarkTheme);
            // Clearing this window's override after a global switch makes the next MainLayoutC
            // follow My.Theme instead of an older per-window choice.
            ThemeOverrideStore.Set(typeof(MainLayoutC).FullName, null);
            ThemeToggleIcon.Kind = _isDarkTheme ? MaterialDesignThemes.Wpf.PackIconKind.WhiteBalanceSunny : MaterialDesignThemes.Wpf.PackIconKind.MoonWaningCrescent;
        }

        private void LayoutSwitchBtn_Click(object sender, RoutedEventArgs e)
        {
            // Owner ties the chooser to this window; the chooser preselects
            // LayoutSelector.Current, not necessarily this layout.
            var chooser = new LayoutChooser { Owner = this };
            if (chooser.ShowDialog() == true && chooser.SelectedLayout.HasValue)
            {
                var target = chooser.SelectedLayout.Value;
                // Choosing this same layout, cancelling, or closing the chooser changes nothing.
                if (target != MainLayout.C) App.SwitchToLayout(this, target);
            }
        }

        // ---------------------------------------------------------
        // Navigation Actions
        // ---------------------------------------------------------
        private void NavCashier_Click(object sender, RoutedEventArgs e) => NavigationHub.OpenCashier();
        /// <summary>
        /// Each navigation handler only forwards to NavigationHub; this window keeps no record of
        /// what was opened.
        /// </summary>
        private void NavMenu_Click(object sender, RoutedEventArgs e) => NavigationHub.OpenTheMenu();
        private void NavPurchases_Click(object sender, RoutedEventArgs e) => NavigationHub.OpenPurchases();
        private void NavProducts_Click(object sender, RoutedEventArgs e) => NavigationHub.OpenProducts();
        private void NavRawStores_Click(object sender, RoutedEventArgs e) => NavigationHub.OpenRawStores();
        private void NavRawMovement_Click(object sender, RoutedEventArgs e) => NavigationHub.OpenRawMovement();
        private void NavRecipe_Click(object sender, RoutedEventArgs e) => NavigationHub.OpenRecipe();
        private void NavDailyJournal_Click(object sender, RoutedEventArgs e) => NavigationHub.OpenDailyJournal();
        private void NavExpenses_Click(object sender, RoutedEventArgs e) => NavigationHub.OpenExpenses();
        
        private void NavUsers_Click(object sender, RoutedEventArgs e) => NavigationHub.OpenUsers();
        private void NavCustomers_Click(object sender, RoutedEventArgs e) => NavigationHub.OpenCustomers();
        private void NavSuppliers_Click(object sender, RoutedEventArgs e) => NavigationHub.OpenSuppliers();
        private void NavEmployees_Click(object sender, RoutedEventArgs e) => NavigationHub.OpenEmployees();
        private void NavGroups_Click(object sender, RoutedEventArgs e) => NavigationHub.OpenGroups();
        private void NavCustomerBills_Click(object sender, RoutedEventArgs e) => NavigationHub.OpenCustomerBills();
        private void NavSupplierBills_Click(object sender, RoutedEventArgs e) => NavigationHub.OpenSupplierBills();
        private void NavCharts_Click(object sender, RoutedEventArgs e) => NavigationHub.OpenCharts();

        /// <summary>
        /// Logout and EndShift are delegated too, and RefreshHeader is not run again afterwards, so
        /// the shift line keeps what it showed at load.
        /// </summary>
        private void NavLogout_Click(object sender, RoutedEventArgs e) => NavigationHub.Logout();
        private void NavEndShift_Click(object sender, RoutedEventArgs e) => NavigationHub.EndShift();
        private void NavWhatsApp_Click(object sender, RoutedEventArgs e) => NavigationHub.OpenWhatsApp();
        private void NavBackup_Click(object sender, RoutedEventArgs e) => NavigationHub.OpenBackup();
        private void NavSettings_Click(object sender, RoutedEventArgs e) => NavigationHub.OpenSettings();
        private void NavSafe_Click(object sender, RoutedEventArgs e) => NavigationHub.OpenSafe();
        private void NavShiftsReport_Click(object sender, RoutedEventArgs e) => NavigationHub.OpenShiftsReport();
        private void NavAttendance_Click(object sender, RoutedEventArgs e) => NavigationHub.OpenAttendance();
    }
}
