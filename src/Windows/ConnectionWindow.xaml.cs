/*
 * Drives Chrome through Selenium to log in to WhatsApp Web, then hands the logged-in browser to
 * the bot dashboard. A click on the connect button awaits ConnectAsync. ConnectAsync kills
 * leftover chromedriver and chrome processes, starts ChromeDriver on the user's local Chrome
 * profile and waits up to 120 seconds for the login. On success it builds a WhatsAppBotProcessor,
 * attaches the driver to WhatsAppSessionManager, shows the dashboard and hides this window. On
 * failure it shows a localized error and resets the UI. The _closed flag and OnClosed make sure
 * the driver is quit however the window ends.
 */
using Microsoft.Win32;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Support.UI;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using SeleniumExtras.WaitHelpers;

using QuateFen.Helper;
using static QuateFen.Windows.TaskExtensions;

namespace QuateFen.Windows
{
    public partial class ConnectionWindow : Window
    {
        /// <summary>
        /// Created by ConnectAsync and shared with BotProcessor and WhatsAppSessionManager, but
        /// quit only by this window: on failure, in OnClosed, or when the window closed during
        /// startup.
        /// </summary>
        private ChromeDriver _driver;
        /// <summary>
        /// Set by OnClosed so ConnectAsync, resuming after Chrome starts, can tell that nobody will
        /// quit the new driver.
        /// </summary>
        private bool _closed;
        private DatabaseHelper _dbHelper;
        private BotSettings _settings;
        /// <summary>
        /// Stays null until login succeeds.
        /// </summary>
        public WhatsAppBotProcessor BotProcessor { get; private set; }

        public ConnectionWindow()
        {
            InitializeComponent();
            _dbHelper = new DatabaseHelper();
            _settings = new BotSettings();
        }

        /// <summary>
        /// Dispatcher.Invoke lets this run from any thread, including the processor's logDebug
        /// callback.
        /// </summary>
        private void AddLog(string message)
        {
            Dispatcher.Invoke(() => StatusText.Text = message);
        }

        private void MinBtnClick(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void CloseBtnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// The button stays disabled after success, because the window is hidden. Only the failure
        /// path turns it back on for a retry.
        /// </summary>
        private async void BtnConnect_Click(object sender, RoutedEventArgs e)
        {
            BtnConnect.IsEnabled = false;
            ProgressBar.Visibility = Visibility.Visible;
            ProgressBar.IsIndeterminate = true;
            await ConnectAsync();
        }

        private async Task ConnectAsync()
        {
            try
            {
                // ==================== 1. تنظيف العمليات القديمة (Cleanup) ====================
                AddLog("جاري إنهاء العمليات القديمة...");
                // This inner catch turns a cleanup failure, such as a process that already exited,
                // into a warning, and connecting goes on.
                try
                {
                    // قتل أي عمليات عالقة قد تتعارض مع المتصفح
                    foreach (var process in Process.GetProcessesByName("chromedriver")) process.Kill();

                    // قتل عمليات كروم العمياء (احتياطاً) لضمان فتح نظيف
                    foreach (var process in Process.GetProcessesByName("chrome").Where(p => !p.MainWindowTitle.Contains("WhatsApp")))
                    {
                        process.Kill();
                    }
                    // Gives the killed processes a moment to exit before a new Chrome opens.
                    await Task.Delay(1000);
                }
                catch (Exception ex)
                {
                    AddLog($"⚠️ تحذير: {ex.Message}");
                }

                // ==================== 2. إعدادات ChromeOptions المتقدمة ====================
                var chromeOptions = new ChromeOptions();

                // مسار حفظ الجلسة
                string userDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Google\\Chrome\\User Data");
                // Points Chrome at the user's normal profile folder so an earlier WhatsApp Web
                // login can be reused.
                chromeOptions.AddArgument($"--user-data-dir={userDataPath}");

                // استخدام البروفايل الافتراضي (الذي يحتوي على بيانات تسجيل الدخول المحفوظة)
                chromeOptions.AddArgument("--profile-directory=Default");
                chromeOptions.AddArgument("--start-maximized");

                chromeOptions.AddArgument("--disable-dev-shm-usage");
                chromeOptions.AddArgument("--disable-gpu"); // تسريع الواجهة
                chromeOptions.AddArgument("disable-infobars"); // إخفاء رسائل "تحكم فيه برمجياً"
                chromeOptions.AddArgument("--disable-extensions"); // تعطيل الإضافات (قد يسرع بقليل)
                chromeOptions.AddArgument("--disable-notifications");

                // The ChromeDriver constructor blocks while the browser launches, so it runs on
                // the thread pool to keep the UI responsive. A launch failure reaches the outer
                // catch as a WebDriverException.
                _driver = await Task.Run(() => new ChromeDriver(chromeOptions));
                // Closed while Chrome was starting: OnClosed had no driver to quit yet.
                if (_closed) { try { _driver.Quit(); } catch (Exception) { } _driver = null; return; }
                // Navigation also blocks until the page loads, so it too runs off the UI thread.
                await Task.Run(() => _driver.Navigate().GoToUrl("https://web.whatsapp.com/"));

                // انتظار تسجيل الدخول
                AddLog("بانتظار تسجيل الدخول...");
                // When the 120 seconds pass without the element, Until throws
                // WebDriverTimeoutException, which becomes the login-timeout message.
                var wait = new WebDriverWait(_driver, TimeSpan.FromSeconds(120));

                // انتظار ظهور القائمة الجانبية (دليل نجاح الدخول)
                await Task.Run(() => wait.Until(ExpectedConditions.ElementIsVisible(By.Id("side"))));

                Dispatcher.Invoke(() =>
                {
                    // TryFindResource returns null for a missing key, so the plain brush is the
                    // fallback.
                    ConnectionStatus.Fill = (System.Windows.Media.Brush)TryFindResource("AccentGreen") ?? System.Windows.Media.Brushes.Green;
                    StatusText.Text = QuateFen.Helper.Loc.T("Msg.WhatsApp.ConnectedOpeningDashboard");
                });

                // تهيئة المعالج
                BotProcessor = new WhatsAppBotProcessor(
                    driver: _driver,
                    dbHelper: _dbHelper,
                    logDebug: (msg) => AddLog(msg),
                    dispatcher: Dispatcher,
                    settings: _settings
                );

                // إظهار داشبورد التحكم
                Dispatcher.Invoke(() =>
                {
                    // The senders (quick send, bulk sender, the Selenium transport) use this
                    // logged-in browser too.
                    WhatsAppSessionManager.Attach(_driver);
                    // Closing the dashboard closes this hidden window, and OnClosed then quits the
                    // shared driver. Hiding instead of closing keeps the browser alive meanwhile.
                    var dashboard = new Sales.Win_WA.WhatsAppBotWindow(BotProcessor, _settings);
                    dashboard.Closed += (s, e) => Close();
                    dashboard.Show();
                    Hide();
                });
            }
            catch (Exception ex)
            {
                string friendly;
                // The timeout type must be tested first, because WebDriverTimeoutException derives
                // from WebDriverException.
                if (ex is OpenQA.Selenium.WebDriverTimeoutException)
                    friendly = Loc.T("Ui.ConnectionWindow.LoginTimeout");
                else if (ex is OpenQA.Selenium.WebDriverException)
                    friendly = Loc.T("Ui.ConnectionWindow.ChromeOpenFailed");
                else
                    friendly = Loc.T("Ui.ConnectionWindow.UnexpectedError");

                Dispatcher.Invoke(() =>
                {
                    ConnectionStatus.Fill = (System.Windows.Media.Brush)TryFindResource("AccentRed") ?? System.Windows.Media.Brushes.Red;
                    StatusText.Text = $"❌ {friendly}";
                    ProgressBar.Visibility = Visibility.Hidden;
                    BtnConnect.IsEnabled = true;

                    // محاولة إغلاق المتصفح بأمان
                    try { _driver?.Quit(); } catch (Exception) { }
                    // Clearing the field keeps a retry or OnClosed from using a driver that was
                    // already quit.
                    _driver = null;
                });
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Set before quitting so a ConnectAsync still waiting on Chrome startup sees it when
            // it resumes.
            _closed = true;
            // Releases the session manager's hold on the driver before the browser is quit.
            WhatsAppSessionManager.Detach(_driver);
            try { _driver?.Quit(); } catch (Exception) { }
            base.OnClosed(e);
        }
    }
}
