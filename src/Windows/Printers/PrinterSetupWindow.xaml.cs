/*
 * Sets up thermal printers through the XPrinterSetup helper. The constructor loads the LAN model
 * list with "XP-80C" as the default and calls RefreshStatus. RefreshStatus reports the driver
 * state, sets up the install button and lists installed printers with the thermal-looking ones
 * first. Each action button goes through Run, which disables its button, shows a wait cursor and
 * then the XPrinterResult message. Run then restores the cursor and button and refreshes the
 * status. The routing button opens PrinterRoutingWindow as a modal child.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QuateFen.Helper;

namespace QuateFen.Windows.Printers
{
    /// <summary>
    /// نافذة إعداد الطابعات الحرارية: تثبيت درايفر XPrinter + تسجيل طابعة الشبكة
    /// (LAN) + طباعة اختبار + الفتح لشاشة توجيه الطابعات.
    /// </summary>
    public partial class PrinterSetupWindow : Window
    {
        public PrinterSetupWindow()
        {
            InitializeComponent();
            try
            {
                LanPrinterModelCombo.ItemsSource = XPrinterSetup.SupportedModels;
                LanPrinterModelCombo.SelectedItem = "XP-80C";
                RefreshStatus();
            }
            catch (Exception ex)
            {
                // A failure while loading is shown in the driver status text instead of ending the
                // window's construction.
                XPDriverStatusText.Text = Loc.F("Ui.PrinterSetupWindow.StatusCheckFailed", ex.Message);
            }
        }

        private void RefreshStatus()
        {
            // درايفر XPrinter
            var xpDrivers = XPrinterSetup.InstalledXPrinterDrivers();
            // Missing bundled files take precedence over the installed-driver check and disable
            // installing. The installed list is still read first.
            if (!XPrinterSetup.DriverFilesPresent())
            {
                XPDriverStatusText.Text = Loc.T("Msg.Printers.BundledDriverFilesMissing");
                InstallXPrinterDriverBtn.IsEnabled = false;
            }
            else if (xpDrivers.Count > 0)
            {
                XPDriverStatusText.Text = Loc.F("Ui.PrinterSetupWindow.DriverInstalledModels", string.Join("، ", xpDrivers));
                InstallXPrinterDriverBtn.Content = Loc.T("Msg.Printers.ReinstallDriverButton");
                InstallXPrinterDriverBtn.IsEnabled = true; // إعادة التثبيت ممكنة
            }
            else
            {
                XPDriverStatusText.Text = Loc.T("Msg.Printers.DriverNotInstalled");
                InstallXPrinterDriverBtn.Content = Loc.T("Msg.Printers.InstallDriverNowButton");
                InstallXPrinterDriverBtn.IsEnabled = true;
            }

            // قائمة طابعات الاختبار
            var printers = XPrinterSetup.InstalledPrinters();
            // Printers that look like thermal POS printers come first, and each group keeps its
            // original order. For example, [A, POS1, B, POS2] becomes [POS1, POS2, A, B].
            var sorted = printers.Where(XPrinterSetup.LooksLikeThermalPos)
                                 .Concat(printers.Where(p => !XPrinterSetup.LooksLikeThermalPos(p)))
                                 .ToList();
            // The current choice is read before ItemsSource is replaced so it can be selected
            // again. Otherwise the first printer is selected, and an empty list leaves nothing
            // selected.
            var current = TestPrinterCombo.SelectedItem as string;
            TestPrinterCombo.ItemsSource = sorted;
            if (current != null && sorted.Contains(current)) TestPrinterCombo.SelectedItem = current;
            else if (sorted.Count > 0) TestPrinterCombo.SelectedIndex = 0;
        }

        private void RefreshPrinterStatus_Click(object sender, RoutedEventArgs e)
        {
            // Refresh errors here are shown to the user, while the refresh called from Run's
            // finally block swallows them.
            try { RefreshStatus(); }
            catch (Exception ex) { MessageBox.Show(Loc.F("Msg.PrinterSetupWindow.RefreshStatusFailed", ex.Message)); }
        }

        private void InstallXPrinterDriver_Click(object sender, RoutedEventArgs e)
        {
            // Installs or reinstalls the drivers, passing null as the argument.
            Run(InstallXPrinterDriverBtn, () => XPrinterSetup.InstallDrivers(null));
        }

        private void AddLanPrinter_Click(object sender, RoutedEventArgs e)
        {
            // Field values are read before the call, and the model falls back to "XP-80C" when
            // none is selected. Port 9100 is passed as a fixed value.
            var ip = LanPrinterIpBox.Text;
            var name = LanPrinterNameBox.Text;
            var model = LanPrinterModelCombo.SelectedItem as string ?? "XP-80C";
            Run(AddLanPrinterBtn, () => XPrinterSetup.AddNetworkPrinter(ip, name, model, 9100));
        }

        private void TestPrint_Click(object sender, RoutedEventArgs e)
        {
            // This is null when no printer is listed, and it is passed on as is.
            var printer = TestPrinterCombo.SelectedItem as string;
            Run(TestPrintBtn, () => XPrinterSetup.TestPrintRaw(printer));
        }

        private void OpenPrinterRouting_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The routing window is owned by this one and blocks it until closed.
                var w = new PrinterRoutingWindow { Owner = this };
                w.ShowDialog();
            }
            catch (Exception ex) { MessageBox.Show(Loc.F("Msg.PrinterSetupWindow.OpenRoutingFailed", ex.Message)); }
        }

        private void Close_Click(object sender, RoutedEventArgs e) => Close();

        /// <summary>تنفيذ عملية قد تستغرق وقتاً مع تعطيل الزر وإظهار النتيجة.</summary>
        private void Run(Button button, Func<XPrinterResult> operation)
        {
            // The operation runs synchronously on the calling thread, between the wait cursor and
            // the finally block.
            var oldCursor = Cursor;
            if (button != null) button.IsEnabled = false;
            Cursor = Cursors.Wait;
            try
            {
                var r = operation();
                var text = r.Message;
                if (!r.Success && !string.IsNullOrWhiteSpace(r.Details))
                {
                    // أظهر نهاية المخرجات فقط (الخطأ الفعلي عادة في الأسطر الأخيرة)
                    var details = r.Details.Trim();
                    // Only the last 900 characters are kept. For example, 1500 characters of
                    // details give Substring(600), which keeps characters 600 to 1499.
                    if (details.Length > 900) details = details.Substring(details.Length - 900);
                    text += "\n\n" + Loc.F("Msg.PrinterSetupWindow.TechDetails", details);
                }

                // The caption and icon follow Success, so failures show a warning.
                MessageBox.Show(text, r.Success ? Loc.T("Common.Done") : Loc.T("Msg.PrinterSetupWindow.NotCompleted"),
                    MessageBoxButton.OK, r.Success ? MessageBoxImage.Information : MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Loc.F("Msg.PrinterSetupWindow.UnexpectedError", ex.Message));
            }
            finally
            {
                // The button is re-enabled before RefreshStatus runs, so the refresh can disable
                // the install button again when the driver files are missing. Refresh errors are
                // ignored here.
                Cursor = oldCursor;
                if (button != null) button.IsEnabled = true;
                try { RefreshStatus(); } catch { }
            }
        }
    }
}
