/*
 * Polls the WhatsApp transport for link status while the window is open and shows a QR code from
 * the server until the session reports connected. Polling starts when the window loads and stops
 * when it closes or once a connected answer arrives. Each probe gets a sequence number, so a slow
 * older answer cannot overwrite a newer one. Probes come from the first call, a 5-second timer and
 * the Refresh button.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using QuateFen.Helper;
using QuateFen.WhatsAppSender.Transport;
using Newtonsoft.Json.Linq;

namespace QuateFen.Windows.WhatsApp
{
    /// <summary>
    /// Connect screen for the Zowof WhatsApp path. Shows the server-provided QR code
    /// while the session is not linked.
    /// </summary>
    public partial class ZowofConnectWindow : Window
    {
        /// <summary>
        /// Created only when the cloud client is enabled; StopPolling sets it back to null.
        /// </summary>
        private DispatcherTimer _pollTimer;
        /// <summary>
        /// Set from each parsed status answer; while it is true, timer ticks skip the probe.
        /// </summary>
        private bool _connected;
        // Numbers each probe. An answer older than the one already shown is dropped.
        private int _probeSeq, _shownProbe;
        // Dedicated transport for the status polls.
        private readonly VpsWhatsAppTransport _transport = new VpsWhatsAppTransport();

        public ZowofConnectWindow()
        {
            InitializeComponent();
            try { App.ApplyScreenOverride(this); } catch { }
            // Closing stops the timer so ticks do not keep probing after the window is gone.
            Loaded += (s, e) => StartPolling();
            Closed += (s, e) => StopPolling();
        }

        private void StartPolling()
        {
            // When the client is disabled no timer is created, and only the Refresh button can
            // still start a probe.
            if (!CloudApiClient.Instance.IsEnabled)
            {
                StatusText.Text = Loc.T("Msg.WhatsApp.ZowofNotConfigured");
                PlaceholderText.Text = Loc.T("Msg.WhatsApp.CheckCloudSettings");
                return;
            }
            // Initial fast probe.
            _ = RefreshOnceAsync();
            // The first probe is fired without awaiting. A probe can take up to 20 seconds while
            // ticks keep coming every 5, so several probes can be in flight at once.
            _pollTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
            _pollTimer.Tick += async (s, e) =>
            {
                if (!_connected) await RefreshOnceAsync();
            };
            _pollTimer.Start();
        }

        private void StopPolling()
        {
            try { _pollTimer?.Stop(); } catch { }
            _pollTimer = null;
        }

        // Turns low-level network failures into a readable reason instead of
        // the single generic "could not read info" message.
        private static string DescribeConnectionError(Exception ex)
        {
            // Walks from the outermost exception inward, and the first match wins. For example, an
            // HttpRequestException wrapping a SocketException reports the HTTP-request message,
            // because the outer exception is checked first.
            for (var e = ex; e != null; e = e.InnerException)
            {
                if (e is TaskCanceledException || e is OperationCanceledException)
                    return Loc.T("Ui.ZowofConnectWindow.ErrTimeout");
                if (e is SocketException || e is System.Net.WebException)
                    return Loc.T("Ui.ZowofConnectWindow.ErrUnreachable");
                if (e is HttpRequestException)
                    return Loc.T("Ui.ZowofConnectWindow.ErrHttpRequest");
            }
            return Loc.T("Ui.ZowofConnectWindow.ErrGeneric");
        }

        private async Task RefreshOnceAsync()
        {
            string json;
            // The number is taken before awaiting. If probe 3 is still running when probe 4
            // finishes and sets _shownProbe to 4, probe 3's late answer is then dropped because 3
            // < 4.
            int probe = ++_probeSeq;
            try
            {
                // Hard 20s ceiling so the checking state can never hang forever.
                using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(20)))
                {
                    // With the QR, so an unlinked session can be scanned straight away.
                    json = await _transport.GetStatusAsync(includeQr: true, ct: cts.Token).ConfigureAwait(true);
                }
            }
            catch (Exception ex)
            {
                // ConfigureAwait(true) above keeps this code on the UI thread, which is needed to
                // touch controls here. An answer older than the one shown is dropped.
                if (probe < _shownProbe) return;
                _shownProbe = probe;
                StatusText.Text = DescribeConnectionError(ex);
                ConnDot.Fill = new SolidColorBrush(Color.FromRgb(0xEF, 0x44, 0x44));
                return;
            }

            if (probe < _shownProbe) return;
            _shownProbe = probe;
            JObject resp;
            // A body that is not valid JSON leaves _connected and the status dot as they were.
            try { resp = JObject.Parse(json); } catch { StatusText.Text = Loc.T("Msg.WhatsApp.ZowofBadResponse"); return; }

            var data = resp["data"] as JObject;
            // A missing data object or connected field counts as not connected.
            bool connected = data?["connected"]?.Value<bool?>() ?? false;
            _connected = connected;

            if (connected)
            {
                ConnDot.Fill = new SolidColorBrush(Color.FromRgb(0x10, 0xB9, 0x81));
                StatusText.Text = Loc.T("Msg.WhatsApp.ConnectedLinked");
                QrImage.Visibility = Visibility.Collapsed;
                QrPlaceholder.Visibility = Visibility.Visible;
                PlaceholderIcon.Kind = MaterialDesignThemes.Wpf.PackIconKind.CheckCircle;
                PlaceholderText.Text = Loc.T("Msg.WhatsApp.ReadyToSendReceive");
                // After this, only the Refresh button probes again, since the timer is not
                // restarted.
                StopPolling();
                return;
            }

            ConnDot.Fill = new SolidColorBrush(Color.FromRgb(0xEF, 0x44, 0x44));
            StatusText.Text = Loc.T("Msg.WhatsApp.DisconnectedScanQr");

            // Use server-provided QR.
            string qrB64 = (string)data?["qr_base64"];
            if (string.IsNullOrEmpty(qrB64))
            {
                QrImage.Visibility = Visibility.Collapsed;
                QrPlaceholder.Visibility = Visibility.Visible;
                PlaceholderText.Text = Loc.T("Msg.WhatsApp.NoQrAvailable");
                return;
            }

            try
            {
                // A data URI header, up to the first comma, is removed before decoding; a plain
                // base64 string is decoded as it is.
                int comma = qrB64.IndexOf(',');
                byte[] bytes = Convert.FromBase64String(
                    qrB64.StartsWith("data:", StringComparison.OrdinalIgnoreCase) && comma > 0
                        ? qrB64.Substring(comma + 1) : qrB64);
                var bmp = new BitmapImage();
                using (var ms = new System.IO.MemoryStream(bytes))
                {
                    bmp.BeginInit();
                    // OnLoad reads the whole stream during EndInit, which is why the MemoryStream
                    // can be disposed right after the using block.
                    bmp.CacheOption = BitmapCacheOption.OnLoad;
                    bmp.StreamSource = ms;
                    bmp.EndInit();
                }
                // Freezing makes the bitmap read-only before it is assigned to the image.
                bmp.Freeze();
                QrImage.Source = bmp;
                QrImage.Visibility = Visibility.Visible;
                QrPlaceholder.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                // Reached on base64 that will not decode or bytes that are not a readable image;
                // the exception message is shown in the placeholder.
                QrImage.Visibility = Visibility.Collapsed;
                QrPlaceholder.Visibility = Visibility.Visible;
                PlaceholderText.Text = Loc.F("Ui.ZowofConnectWindow.QrDisplayFailed", ex.Message);
            }
        }

        /// <summary>
        /// Manual probes use the same sequence numbering as timer probes, so a click's answer is
        /// ordered with theirs.
        /// </summary>
        private async void RefreshBtn_Click(object sender, RoutedEventArgs e)
        {
            await RefreshOnceAsync();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
