/*
 * Sends the same content to many phone numbers, one after another, through WhatsAppRouter.
 * SendBtn_Click first splits the typed numbers and removes duplicates. It then checks that there
 * is some content and that any chosen files exist. When the gateway is off, it also requires a
 * connected Chrome session. For each number it sends the text and image as one request and the
 * voice file as another, updates the progress display, and waits the slider delay before the next
 * number. _cts is shared by the send loop, the close button and the Closed handler, so closing the
 * window stops a running send.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using QuateFen.Helper;
using QuateFen.WhatsAppSender.Transport;

namespace QuateFen.Windows.WhatsApp
{
    public partial class QuickSendWindow : Window
    {
        /// <summary>
        /// Created for each send run and disposed in its finally block; null whenever no send is
        /// running.
        /// </summary>
        private CancellationTokenSource _cts;

        public QuickSendWindow()
        {
            InitializeComponent();
            try { App.ApplyScreenOverride(this); } catch { }
            Loaded += (s, e) => RefreshActiveSessionLabel();
            // Closing the window in any way cancels a running send.
            Closed += (s, e) => { try { _cts?.Cancel(); } catch { } };
        }

        private void RefreshActiveSessionLabel()
        {
            // Show which transport the deliver path will take. Gateway wins if
            // enabled, Chrome/Selenium is the fallback. The send button stays
            // enabled either way.
            bool useGateway = Helper.CloudApiClient.Instance.IsEnabled;
            ActiveHint.Text = useGateway
                ? Helper.Loc.T("Ui.QuickSendWindow.ViaZowof")
                : Helper.Loc.T("Ui.QuickSendWindow.ViaSelenium");
            // The button stays enabled for both transports; the transport is checked again when
            // Send is clicked.
            SendBtn.IsEnabled = true;
        }

        private void BrowseImage_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog
            {
                Filter = Helper.Loc.T("Ui.QuickSendWindow.ImageFilter")
            };
            if (dlg.ShowDialog() == true) ImagePathBox.Text = dlg.FileName;
        }

        private void ClearImage_Click(object sender, RoutedEventArgs e) => ImagePathBox.Text = "";

        private void BrowseVoice_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog
            {
                Filter = Helper.Loc.T("Ui.QuickSendWindow.AudioFilter")
            };
            if (dlg.ShowDialog() == true) VoicePathBox.Text = dlg.FileName;
        }

        private void ClearVoice_Click(object sender, RoutedEventArgs e) => VoicePathBox.Text = "";

        private void DelaySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // ValueChanged can fire while InitializeComponent sets the slider, before DelayLabel
            // is assigned, hence the null check.
            if (DelayLabel != null) DelayLabel.Text = ((int)e.NewValue) + "s";
        }

        private async void SendBtn_Click(object sender, RoutedEventArgs e)
        {
            // Numbers are split on new lines, commas and semicolons, trimmed, and entries shorter
            // than 6 characters are dropped. Duplicates go by exact string match, so
            // "994501234567, 12345\n994501234567" gives a single number.
            var numbers = (NumbersBox.Text ?? "")
                .Split(new[] { '\r', '\n', ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(n => n.Trim())
                .Where(n => n.Length >= 6)
                .Distinct()
                .ToList();

            if (numbers.Count == 0)
            {
                StatusText.Text = Helper.Loc.T("Msg.WhatsApp.AddAtLeastOneNumber2");
                return;
            }

            string msg       = (TextBox1.Text ?? "").Trim();
            string imagePath = (ImagePathBox.Text ?? "").Trim();
            string voicePath = (VoicePathBox.Text ?? "").Trim();

            // At least one of text, image or voice is required.
            if (string.IsNullOrEmpty(msg) && string.IsNullOrEmpty(imagePath) && string.IsNullOrEmpty(voicePath))
            {
                StatusText.Text = Helper.Loc.T("Msg.WhatsApp.ContentRequired");
                return;
            }
            if (!string.IsNullOrEmpty(imagePath) && !System.IO.File.Exists(imagePath))
            {
                StatusText.Text = Helper.Loc.T("Msg.WhatsApp.ImageFileMissing");
                return;
            }
            if (!string.IsNullOrEmpty(voicePath) && !System.IO.File.Exists(voicePath))
            {
                StatusText.Text = Helper.Loc.T("Msg.WhatsApp.AudioFileMissing");
                return;
            }

            // The delay is read once, so moving the slider during a run has no effect on it.
            int delaySec = (int)DelaySlider.Value;
            bool useGateway = Helper.CloudApiClient.Instance.IsEnabled;
            if (!useGateway)
            {
                // Not using Gateway — we need Chrome as the fallback. Check
                // connection state up-front so the user gets the prompt early.
                if (!WhatsAppSessionManager.IsConnected || WhatsAppSessionManager.Driver == null)
                {
                    // When the user agrees, a Chrome connection is started. The method returns in
                    // both cases, so Send must be clicked again once connected.
                    if (MessageBox.Show(
                            Helper.Loc.T("Msg.QuickSendWindow.NoTransportOpenChrome"),
                            Helper.Loc.T("WhatsApp.WhatsAppOrdersWindow.Stat.NotConnected"),
                            MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                    {
                        try { WhatsAppSessionManager.Connect(); }
                        catch (Exception ex) { MessageBox.Show(Helper.Loc.F("Msg.QuickSendWindow.OpenChromeFailed", ex.Message)); }
                    }
                    return;
                }
            }

            // Disabling the button stops a second run from starting, which would otherwise replace
            // _cts while the first run still uses it.
            SendBtn.IsEnabled       = false;
            ProgressPanel.Visibility = Visibility.Visible;
            ProgressBar1.Maximum    = numbers.Count;
            ProgressBar1.Value      = 0;
            ProgressText.Text       = Helper.Loc.F("Ui.QuickSendWindow.Starting", numbers.Count);
            StatusText.Text         = "";

            _cts = new CancellationTokenSource();
            int sent = 0, failed = 0;

            try
            {
                for (int i = 0; i < numbers.Count; i++)
                {
                    // Cancellation is checked once before each number; a send already in progress
                    // is not interrupted.
                    if (_cts.IsCancellationRequested) break;
                    string phone = numbers[i];
                    bool ok = false;
                    string err = null;

                    try
                    {
                        // Transport-agnostic dispatch: the router drives Gateway when its
                        // switch is on, otherwise Chrome via the session manager.
                        var router = WhatsAppRouter.Instance;

                        // 1) Send text and/or image
                        if (!string.IsNullOrEmpty(msg) || !string.IsNullOrEmpty(imagePath))
                        {
                            var textReq = new SendRequest
                            {
                                Phone     = phone,
                                Text      = msg ?? "",
                                MediaPath = string.IsNullOrEmpty(imagePath) ? null : imagePath,
                                Source    = "quicksend"
                            };
                            // ConfigureAwait(true) resumes on the UI thread, so the status
                            // controls can be set directly after the await.
                            var r = await router.SendAsync(textReq).ConfigureAwait(true);
                            ok  = r.IsSuccess;
                            if (!ok) err = r.Error;
                        }

                        // 2) Send voice as a separate message
                        if (!string.IsNullOrEmpty(voicePath))
                        {
                            var voiceReq = new SendRequest
                            {
                                Phone     = phone,
                                Text      = "",
                                MediaPath = voicePath,
                                Source    = "quicksend-voice"
                            };
                            var r = await router.SendAsync(voiceReq).ConfigureAwait(true);
                            // A number counts as sent if either message succeeded, and err keeps
                            // the first failure message.
                            ok = ok || r.IsSuccess;
                            if (!r.IsSuccess && err == null) err = r.Error;
                        }
                    }
                    catch (Exception ex) { err = ex.Message; ok = false; }

                    if (ok) sent++; else failed++;

                    // The completed count is i + 1, so after the third number the bar shows 3 of
                    // the total.
                    int doneCount = i + 1;
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        ProgressBar1.Value   = doneCount;
                        ProgressText.Text    = Helper.Loc.F("Ui.QuickSendWindow.Progress", doneCount, numbers.Count, sent, failed);
                        ProgressDetail.Text  = Helper.Loc.F("Ui.QuickSendWindow.LastNumber", phone) + (ok ? " ✓" : " ✗ " + (err ?? "rejected"));
                    }));

                    // Delay between numbers (skip after last)
                    if (i < numbers.Count - 1 && delaySec > 0)
                    {
                        // A cancel during the wait ends the loop, and the summary below still
                        // shows the counts reached so far.
                        try { await Task.Delay(TimeSpan.FromSeconds(delaySec), _cts.Token); }
                        catch (OperationCanceledException) { break; }
                    }
                }

                StatusText.Text = Helper.Loc.F("Ui.QuickSendWindow.Completed", sent, failed, numbers.Count);
            }
            catch (Exception ex)
            {
                StatusText.Text = Helper.Loc.F("Ui.QuickSendWindow.GeneralError", ex.Message);
            }
            finally
            {
                SendBtn.IsEnabled = true;
                // Disposing and clearing _cts makes later Cancel calls from the close button or
                // the Closed handler do nothing.
                _cts?.Dispose(); _cts = null;
            }
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling here makes the loop stop at its next check or delay, and the window
            // closes at once.
            try { _cts?.Cancel(); } catch { }
            DialogResult = true;
            Close();
        }
    }
}
