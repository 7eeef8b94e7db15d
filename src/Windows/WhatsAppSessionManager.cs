using System;
using System.IO;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;

namespace QuateFen.Windows
{
    /// <summary>
    /// The one WhatsApp Web browser session the senders share (bulk sender, quick send, the
    /// Selenium transport, the bot window). Connect opens Chrome on WhatsApp Web; the caller
    /// waits for the chat list and then calls SetConnected(true). ConnectionWindow, which opens
    /// its own Chrome, hands its driver over with Attach once logged in.
    /// </summary>
    public static class WhatsAppSessionManager
    {
        private static readonly object _lock = new object();
        private static volatile bool _connected;

        public static ChromeDriver Driver { get; private set; }

        /// <summary>
        /// True once the chat list (#side) has been seen in the current driver: set by a caller
        /// that waited for it, or found here when the QR was scanned after Connect.
        /// </summary>
        public static bool IsConnected
        {
            get
            {
                var driver = Driver;
                if (driver == null) return false;
                if (!_connected)
                {
                    try { _connected = driver.FindElements(By.Id("side")).Count > 0; }
                    catch (Exception) { }
                }
                return _connected;
            }
        }

        /// <summary>
        /// Opens Chrome on https://web.whatsapp.com/ with a profile of its own beside the user's
        /// (so a scanned QR is kept between runs); true when the browser is up. A session that is
        /// already open is kept. Blocks while Chrome starts: call it off the UI thread.
        /// </summary>
        public static bool Connect()
        {
            lock (_lock)
            {
                if (Driver != null && IsAlive(Driver)) return true;
                Driver = null;
                _connected = false;

                var options = new ChromeOptions();
                string profile = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "QuateFen", "WhatsAppSession");
                Directory.CreateDirectory(profile);
                options.AddArgument("--user-data-dir=" + profile);
                options.AddArgument("--start-maximized");
                options.AddArgument("--disable-notifications");

                var driver = new ChromeDriver(options);
                try
                {
                    driver.Navigate().GoToUrl("https://web.whatsapp.com/");
                }
                catch
                {
                    try { driver.Quit(); } catch (Exception) { }
                    throw;
                }
                Driver = driver;
                return true;
            }
        }

        public static void SetConnected(bool connected)
        {
            _connected = connected;
        }

        /// <summary>Takes over a driver that is already logged in to WhatsApp Web.</summary>
        public static void Attach(ChromeDriver driver)
        {
            lock (_lock)
            {
                Driver = driver;
                _connected = driver != null;
            }
        }

        /// <summary>Forgets the driver if it is this one (its window is closing and quits it).</summary>
        public static void Detach(ChromeDriver driver)
        {
            lock (_lock)
            {
                if (driver == null || !ReferenceEquals(Driver, driver)) return;
                Driver = null;
                _connected = false;
            }
        }

        private static bool IsAlive(ChromeDriver driver)
        {
            try { return driver.WindowHandles.Count > 0; }
            catch (Exception) { return false; }
        }
    }
}
