using System;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;
using QuateFen.Helper;
using QuateFen.Windows;
using QuateFen.Windows.Onboarding;

namespace QuateFen
{
    /// <summary>
    /// The program's start: a staged restore, the schema top-up, theme and language, the data the
    /// first windows read, the licence gate, login, then the chosen main layout.
    /// </summary>
    public partial class App : Application
    {
        public static App Instance { get; private set; }

        /// <summary>
        /// The language in force before the licence gate, put back if the gate is left.
        /// </summary>
        public static string PendingLanguageRestore { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Instance = this;
            // The database, its backups and a staged restore all live beside the program.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            DispatcherUnhandledException += (s, a) =>
            {
                ErrorLog.Write(a.Exception, "Dispatcher");
                ErrorLog.ShowFriendly(a.Exception);
                a.Handled = true;
            };

            var splash = new SplashScreen();
            splash.Show();
            try
            {
                string restore = DbSafeCopy.ApplyPendingRestore();
                if (restore != null) ErrorLog.Write("Restore", restore);
                SchemaMigrator.EnsureColumns(My.Entities);
                Loc.Init();
                My.MyLanguage = Loc.UiLanguage == Loc.Default ? "ar-EG" : Loc.UiLanguage;
                ApplyTheme(My.Theme == 1);
                My.Entities.Accountants.Load();
                My.Entities.Configs.Load();
                My.Config = My.Entities.Configs.Local.FirstOrDefault();
                StartupLoadWindowSelector.LoadStartupBills();
                splash.Close();
            }
            catch (Exception ex)
            {
                splash.Close();
                ErrorLog.Write(ex, "Startup");
                MessageBox.Show(ErrorLog.StartupFailureMessage(ex), Loc.T("Common.Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown();
                return;
            }

            PendingLanguageRestore = My.MyLanguage;
            bool gateDue = LicenseGate.IsDue(out string guardMessage);
            if (!string.IsNullOrEmpty(guardMessage))
                MessageBox.Show(guardMessage, Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
            // AddSerial ends the program itself when it is closed without an activation. A verified
            // offline activation hides it instead (ShowDialog then returns false): it is closed
            // here, no longer as the gate, and the start goes on.
            if (gateDue)
            {
                var gate = new AddSerial { IsStartupGate = true };
                bool gateClosed = false;
                gate.Closed += delegate { gateClosed = true; };
                if (gate.ShowDialog() != true)
                {
                    if (gateClosed) { Shutdown(); return; }
                    gate.IsStartupGate = false;
                    gate.Close();
                }
            }

            // Settings' session timeout: that many minutes with no key or mouse press in the
            // program's windows sign the user out; Never (0) does nothing.
            DateTime lastInput = DateTime.Now;
            foreach (RoutedEvent input in new[] { UIElement.PreviewKeyDownEvent, UIElement.PreviewMouseDownEvent, UIElement.PreviewMouseWheelEvent })
                EventManager.RegisterClassHandler(typeof(Window), input, new RoutedEventHandler((s, a) => lastInput = DateTime.Now), true);
            var idle = new DispatcherTimer { Interval = TimeSpan.FromSeconds(30) };
            idle.Tick += delegate
            {
                int minutes = SessionTimeoutSelector.Minutes;
                if (My.Account == null || minutes <= 0 || DateTime.Now - lastInput < TimeSpan.FromMinutes(minutes)) return;
                lastInput = DateTime.Now;
                NavigationHub.Logout();
            };
            idle.Start();

            SignIn();
        }

        /// <summary>
        /// Login, then the main layout kept from the last run. Login shuts the program down when
        /// it is closed without signing in.
        /// </summary>
        public static void SignIn()
        {
            if (new Login().ShowDialog() != true) return;
            if (WelcomeWizard.ShouldShow())
            {
                new WelcomeWizard().ShowDialog();
                My.Config = My.Entities.Configs.Local.FirstOrDefault();
            }
            ShowLayout(LayoutSelector.Current);

            // The low-stock alert, as often as Settings says, when some stock is at or under its
            // limit; the stock is checked first, so a day with nothing low keeps that day's alert.
            if (My.Entities.Stores_Products.Any(x => x.Amount <= x.Product.Demandlimit)
                && LowStockAlertSelector.ShouldShow())
            {
                My.Entities.Stores.Load();
                My.Entities.Suppliers.Load();
                My.Entities.Units.Load();
                new Windows.Notifications.ItemsNotification().Show();
            }
        }

        private static Window NewLayout(MainLayout layout)
        {
            // Layout A ("Classic") has no window of its own: it opens the Dashboard layout.
            if (layout == MainLayout.C) return new MainLayoutC();
            return new MainLayoutB();
        }

        private static void ShowLayout(MainLayout layout)
        {
            Window main = NewLayout(layout);
            Current.MainWindow = main;
            Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
            main.Show();
        }

        /// <summary>
        /// Opens the chosen layout in place of the current one and keeps the choice for the next
        /// start.
        /// </summary>
        public static void SwitchToLayout(Window current, MainLayout target)
        {
            LayoutSelector.Set(target);
            Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            ShowLayout(target);
            current?.Close();
        }

        /// <summary>
        /// Light or dark for the whole program, in the chosen palette.
        /// </summary>
        public static void ApplyTheme(bool isDark)
        {
            ThemePaletteManager.ApplyToApp(ThemePaletteManager.Get(ThemePaletteSelector.Current), isDark);
        }

        /// <summary>
        /// Light or dark for one window only (its own theme override).
        /// </summary>
        public static void ApplyThemeToWindow(Window window, bool isDark)
        {
            ThemePaletteManager.ApplyToWindow(window, ThemePaletteManager.Get(ThemePaletteSelector.Current), isDark);
        }

        /// <summary>
        /// Fits a window to the screen size chosen in the profile (TargetResolution).
        /// </summary>
        public static void ApplyScreenOverride(Window window)
        {
            TargetResolutionHelper.Apply(window);
        }

        /// <summary>
        /// Switches the UI language (a culture tag such as "ar-EG") for the windows opened from now on,
        /// and keeps it as Loc's saved choice (its code is the tag's language part, e.g. "ar").
        /// </summary>
        public void SwitchLanguage(string culture)
        {
            My.MyLanguage = culture;
            string code = (culture ?? Loc.Default).Split('-')[0];
            Loc.SaveChoice(code, Loc.PrintLanguage);
            Loc.Init(code);
            foreach (Window w in Windows)
            {
                w.Language = XmlLanguage.GetLanguage(culture);
                w.FlowDirection = Loc.UiFlowDirection;
            }
        }
    }
}
