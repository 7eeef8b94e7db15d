/*
 * Runs a messaging campaign from one window: connect, pick a recipient list, then send the same
 * text and/or media file to each recipient in turn. Connecting starts a browser session through
 * WhatsAppSessionManager and waits on a background thread for the logged-in page before revealing
 * the main panel. The prepare buttons replace currentCampaignCustomers and fill the status list.
 * BtnSendAll_Click then walks that list, sends each request through WhatsAppRouter, logs every
 * result through DataCenter and pauses between contacts. ConnectionStatus's fill brush doubles as
 * the connected flag that sending checks when the cloud API is off.
 */
using QuateFen.Helper;
using QuateFen.Model;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Support.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SeleniumExtras.WaitHelpers;

namespace QuateFen.Windows
{
    public partial class WhatsAppSender : Window
    {
        #region Members
        /// <summary>
        /// Supplies recipient lists and failed-contact lookups, and receives the per-contact
        /// campaign results.
        /// </summary>
        private readonly DataCenter dataCenter;
        /// <summary>
        /// Recipients of the prepared campaign, replaced by each prepare button. It starts empty,
        /// so BtnSendAll_Click refuses to run until one is prepared.
        /// </summary>
        private List<Customer> currentCampaignCustomers;
        #endregion

        public WhatsAppSender()
        {
            InitializeComponent();
            // Default gap between messages; BtnSendAll_Click also falls back to 5 when this box
            // does not parse.
            DelaySecondsTxt.Text = "5";

            dataCenter = new DataCenter();
            currentCampaignCustomers = new List<Customer>();

            // تفعيل/إلغاء زر "إعادة الإرسال للفاشلات" عند فتح النافذة
            BtnPrepareFailedCustomers.IsEnabled = dataCenter.GetFailedContacts().Any();
            }

        #region Event Handlers
        /// <summary>
        /// Only stores the path. BtnSendAll_Click treats a path whose file does not exist as no
        /// media.
        /// </summary>
        private void BtnBrowse_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "Media Files|*.png;*.jpg;*.jpeg;*.bmp;*.mp4;*.mkv;*.3gp|All files (*.*)|*.*"
            };

            if (openFileDialog.ShowDialog() == true)
            {
                SelectedImageTxt.Text = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// Both awaits resume on the UI thread because of ConfigureAwait(true), so the message
        /// boxes here run there, while the blocking work goes to the thread pool. The second await
        /// can keep this handler pending for up to 120 seconds while the login page is open.
        /// </summary>
        private async void BtnConnect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // لف الاستدعاء المتزامن داخل Task.Run لعدم تعطيل واجهة المستخدم
                bool connected = await Task.Run(() => WhatsAppSessionManager.Connect()).ConfigureAwait(true);
                if (!connected)
                {
                    MessageBox.Show(Loc.T("Msg.WhatsApp.BrowserOpenFailed"));
                    return;
                }

                // بدء فحص الحالة في الخلفية لإخفاء شاشة الاتصال عند تسجيل الدخول
                await Task.Run(() => CheckConnectionStatus()).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Loc.F("Msg.WhatsAppSender.BrowserStartError", ex.Message));
            }
        }

        /// <summary>
        /// Runs on a thread pool thread and blocks until an element with id "side" is visible or
        /// 120 seconds pass. Any exception, including the timeout or a null driver, gives the red
        /// status and the timeout message. UI changes go through Dispatcher.Invoke because this
        /// thread does not own the window's controls.
        /// </summary>
        private void CheckConnectionStatus()
        {
            try
            {
                var driver = WhatsAppSessionManager.Driver;
                if (driver == null) throw new InvalidOperationException("driver null");

                var wait = new WebDriverWait(driver, TimeSpan.FromSeconds(120));
                wait.Until(ExpectedConditions.ElementIsVisible(By.Id("side")));

                // The session is marked connected only once that page element appears, not when
                // the browser merely opened.
                WhatsAppSessionManager.SetConnected(true);
                Dispatcher.Invoke(() =>
                {
                    // The shared Brushes.Green instance is assigned because BtnSendAll_Click
                    // compares the fill by reference to decide whether the session is connected.
                    ConnectionStatus.Fill = Brushes.Green;
                    
                    // فقط عند أول مرة يتم الاتصال (إذا كانت MainPanel مخفية)
                    if (MainPanel.Visibility == Visibility.Collapsed)
                    {
                        ConnectionPanel.Visibility = Visibility.Collapsed;
                        MainPanel.Visibility = Visibility.Visible;
                        MessageBox.Show(Loc.T("Msg.WhatsApp.ConnectedReady"));
                    }
                });
            }
            catch (Exception)
            {
                // إذا انتهى الوقت أو تمت مقاطعة الانتظار، نعرض حالة الخطأ في واجهة المستخدم
                Dispatcher.Invoke(() =>
                {
                    ConnectionStatus.Fill = Brushes.Red;
                    MessageBox.Show(Loc.T("Msg.WhatsApp.LoginTimeout"));
                });
            }
        }

        /// <summary>
        /// Each prepare handler replaces the campaign list outright. The previous list is dropped
        /// even when the new one turns out empty.
        /// </summary>
        private void BtnPrepareAllCustomers_Click(object sender, RoutedEventArgs e)
        {
            // جلب جميع العملاء
            currentCampaignCustomers = dataCenter.GetCustomersForNewCampaign();
            UpdateUIWithCampaignData(Loc.T("Msg.WhatsAppSender.PreparedAllCustomers"), currentCampaignCustomers);
        }

        private void BtnPrepareFailedCustomers_Click(object sender, RoutedEventArgs e)
        {
            // جلب العملاء الفاشلين
            currentCampaignCustomers = dataCenter.GetFailedContacts();
            UpdateUIWithCampaignData(Loc.T("Msg.WhatsAppSender.PreparedFailedOnly"), currentCampaignCustomers);
        }

        private void BtnPrepareCustomList_Click(object sender, RoutedEventArgs e)
        {
            // جلب العملاء من قائمة الأرقام التي أدخلها المستخدم
            currentCampaignCustomers = dataCenter.GetCustomersFromCustomList(CustomNumbersTxt.Text);
            // Parsing of the typed numbers happens in DataCenter; an empty result ends in the
            // no-numbers message in UpdateUIWithCampaignData.
            UpdateUIWithCampaignData(Loc.T("Msg.WhatsAppSender.PreparedCustomList"), currentCampaignCustomers);
        }

        /// <summary>
        /// On an empty list the counters and status list stay as they were, sending is disabled and
        /// the failed-contacts button is refreshed from the database. Otherwise the counters are
        /// reset, ProgressBar.Maximum is set to the list size, and each contact gets one ready
        /// line.
        /// </summary>
        private void UpdateUIWithCampaignData(string message, List<Customer> customers)
        {
            if (!customers.Any())
            {
                MessageBox.Show(Loc.T("Msg.WhatsApp.NoNumbersForCampaign"),
                               Loc.T("Msg.Common.Info"),
                               MessageBoxButton.OK,
                               MessageBoxImage.Information);
                BtnSendAll.IsEnabled = false;
                BtnPrepareFailedCustomers.IsEnabled = dataCenter.GetFailedContacts().Any();
                return;
            }

            int totalCount = customers.Count;
            TotalCountTxt.Text = totalCount.ToString();
            SuccessCountTxt.Text = "0";
            FailedCountTxt.Text = "0";
            CurrentSendingTxt.Text = "0";

            ProgressBar.Maximum = totalCount;
            ProgressBar.Value = 0;
            ClientStatusList.Items.Clear();

            foreach (var cust in customers)
            {
                ClientStatusList.Items.Add(Loc.F("Ui.WhatsAppSender.ReadyContact", cust.Name, cust.Numper_Phone));
            }

            BtnSendAll.IsEnabled = true;

            MessageBox.Show(Loc.F("Msg.WhatsAppSender.CampaignReady", message, totalCount),
                           Loc.T("Msg.Common.Success"),
                           MessageBoxButton.OK,
                           MessageBoxImage.Information);
        }

        /// <summary>
        /// Checks run in this order: connection (skipped when the cloud API is enabled), campaign
        /// list, disabling the buttons, then content and delay. The first two return without
        /// touching the buttons. The content check returns through ResetUIForNewCampaign, which
        /// also clears every input.
        /// </summary>
        private async void BtnSendAll_Click(object sender, RoutedEventArgs e)
        {
            bool useApi = QuateFen.Helper.CloudApiClient.Instance.IsEnabled;
            var driver = WhatsAppSessionManager.Driver;

            if (!useApi)
            {
                // This compares references against the Brushes.Green set by CheckConnectionStatus.
                // Any other brush, such as the red error state or the initial fill, counts as not
                // connected.
                if (driver == null || ConnectionStatus.Fill != Brushes.Green)
                {
                    MessageBox.Show(Loc.T("Msg.WhatsApp.ConnectWhatsAppFirst"));
                    return;
                }
            }

            if (currentCampaignCustomers == null || !currentCampaignCustomers.Any())
            {
                MessageBox.Show(Loc.T("Msg.WhatsApp.PrepareCampaignFirst"));
                return;
            }

            // تعطيل أزرار التحكم أثناء عملية الإرسال
            BtnPrepareAllCustomers.IsEnabled = false;
            BtnPrepareFailedCustomers.IsEnabled = false;
            BtnPrepareCustomList.IsEnabled = false;
            BtnSendAll.IsEnabled = false;

            // تكبير نافذة الكروم فقط في Selenium
            if (driver != null)
            {
                // Window errors are ignored so that a browser problem does not stop the campaign.
                try { driver.Manage().Window.Maximize(); } catch { }
            }

            // انتظار للتأكد من اكتمال تحميل النافذة
            await Task.Delay(1000);

            string message = MessageTxt.Text;
            string mediaPath = SelectedImageTxt.Text;

            bool hasMessage = !string.IsNullOrEmpty(message);
            // A path to a missing file is silently treated as no media; if there is no text
            // either, the campaign stops just below.
            bool hasMedia = !string.IsNullOrEmpty(mediaPath) && File.Exists(mediaPath);

            if (!hasMessage && !hasMedia)
            {
                MessageBox.Show(Loc.T("Msg.WhatsApp.NothingToSend"));
                ResetUIForNewCampaign();
                return;
            }

            // Unparsable text uses 5 and anything below 3 is raised to 3. For example, "abc" gives
            // 5, "1" or "-4" gives 3, and "10" stays 10.
            if (!int.TryParse(DelaySecondsTxt.Text, out int delaySeconds))
            {
                delaySeconds = 5;
            }
            if (delaySeconds < 3) delaySeconds = 3;

            ClientStatusList.Items.Clear();
            ProgressBar.Value = 0;
            int successCounter = 0;
            int failedCounter = 0;
            SuccessCountTxt.Text = "0";
            FailedCountTxt.Text = "0";

            var router = QuateFen.WhatsAppSender.Transport.WhatsAppRouter.Instance;

            // Contacts are sent strictly one after another. Each await resumes on the UI thread,
            // so the counters and list are updated directly between sends.
            for (int i = 0; i < currentCampaignCustomers.Count; i++)
            {
                var cust = currentCampaignCustomers[i];
                CurrentSendingTxt.Text = $"{i + 1} / {currentCampaignCustomers.Count}";

                // Every stored number gets a "2" prefix, so "0123" is sent as "20123". The
                // prefixed form is also what gets logged.
                string phoneNumber = "2" + cust.Numper_Phone;
                bool success;
                string failureReason = null;

                try
                {
                    // Text and media are each included only when present, so a request can carry
                    // text, media or both. Source ties the send back to the customer's ID.
                    var req = new SendRequest
                    {
                        Phone = phoneNumber,
                        Text = hasMessage ? message : null,
                        MediaPath = hasMedia ? mediaPath : null,
                        Source = "campaign:" + cust.ID
                    };
                    var outcome = await router.SendAsync(req).ConfigureAwait(true);
                    success = outcome.IsSuccess;
                    if (!success)
                    {
                        // A failed outcome without an Error string gets a fixed fallback reason.
                        failureReason = outcome.Error ?? "فشل غير معروف";
                    }
                }
                catch (Exception ex)
                {
                    // A thrown exception counts as a failure for this contact only, and the loop
                    // carries on with the next one.
                    success = false;
                    failureReason = ex.Message;
                }

                // Both branches log the full message text; only failures carry a reason.
                if (success)
                {
                    ClientStatusList.Items.Add(Loc.F("Ui.WhatsAppSender.SentOk", cust.Name));
                    successCounter++;
                    dataCenter.LogCampaignResult(cust, phoneNumber, true, message, "");
                }
                else
                {
                    ClientStatusList.Items.Add(Loc.F("Ui.WhatsAppSender.SendFailed", cust.Name, failureReason));
                    failedCounter++;
                    dataCenter.LogCampaignResult(cust, phoneNumber, false, message, failureReason);
                }

                SuccessCountTxt.Text = successCounter.ToString();
                FailedCountTxt.Text = failedCounter.ToString();
                // The bar goes up once per contact, so after the loop it reaches the Maximum set
                // when the list was prepared.
                ProgressBar.Value++;

                // The pause also follows the last contact, so the completion message appears one
                // delay after the final send.
                await Task.Delay(delaySeconds * 1000);
            }

            CurrentSendingTxt.Text = Loc.T("Msg.WhatsApp.Completed");
            MessageBox.Show(Loc.F("Msg.WhatsAppSender.CampaignCompleted", currentCampaignCustomers.Count, successCounter, failedCounter));

            // currentCampaignCustomers is not cleared, but sending stays disabled until a prepare
            // button is used again.
            ResetUIForNewCampaign();
        }

        /// <summary>
        /// Returns the window to its idle state: inputs cleared, delay back to 5, counters zeroed
        /// and prepare buttons re-enabled, with the failed-contacts button on only while the
        /// database still has failed contacts. A new campaign must be prepared before sending
        /// again.
        /// </summary>
        private void ResetUIForNewCampaign()
        {
            // مسح حقول الإدخال وإعادة تعيين الإحصائيات
            MessageTxt.Text = "";
            SelectedImageTxt.Text = "";
            CustomNumbersTxt.Text = "";
            DelaySecondsTxt.Text = "5";

            TotalCountTxt.Text = "0";
            SuccessCountTxt.Text = "0";
            FailedCountTxt.Text = "0";
            CurrentSendingTxt.Text = "0";
            ProgressBar.Value = 0;

            ClientStatusList.Items.Clear();

            // إعادة تمكين أزرار الإرسال والتجهيز
            BtnPrepareAllCustomers.IsEnabled = true;
            BtnPrepareCustomList.IsEnabled = true;
            BtnPrepareFailedCustomers.IsEnabled = dataCenter.GetFailedContacts().Any();
            BtnSendAll.IsEnabled = false;

            // تصغير نافذة الكروم فقط في Selenium
            var driver = WhatsAppSessionManager.Driver;
            if (driver != null)
            {
                try { driver.Manage().Window.Minimize(); } catch { }
            }
        }
        #endregion
    }
}
