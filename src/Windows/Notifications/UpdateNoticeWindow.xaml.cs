using System;
using System.Diagnostics;
using System.Windows;
using QuateFen.Helper;
using QuateFen.Helper.Updates;

namespace QuateFen.Windows.Notifications
{
    /// <summary>
    /// Tells the user that a newer release is on the update channel: version, release date,
    /// notes and whether it is critical. "Download" opens the manifest's download link in the
    /// browser, "Later" only closes the notice.
    /// </summary>
    public partial class UpdateNoticeWindow : Window
    {
        private readonly MatrixUpdateChecker.UpdateInfo _info;

        /// <summary>
        /// The notice the background check has open, if any.
        /// </summary>
        private static UpdateNoticeWindow _shown;

        /// <summary>
        /// manual is true when the user asked for the check (AddSerial). A notice from the
        /// background check (manual false) does not take the focus from the window in use.
        /// </summary>
        public UpdateNoticeWindow(MatrixUpdateChecker.UpdateInfo info, bool manual)
        {
            if (info == null) throw new ArgumentNullException(nameof(info));
            InitializeComponent();

            _info = info;
            ShowActivated = manual;

            txtVersion.Text = info.Version ?? "";
            txtReleaseDate.Text = info.ReleaseDate ?? "";
            txtNotes.Text = info.Notes ?? "";
            txtCritical.Visibility = info.Critical ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Starts the background update check (only the first call starts it). Each notice it
        /// reports is shown, not modal, on the UI thread.
        /// </summary>
        public static void StartChecks()
        {
            MatrixUpdateChecker.StartBackgroundLoop(ShowNotice);
        }

        /// <summary>
        /// Runs on the checker's thread. Returns true only when the notice was shown, so the
        /// checker stamps the version as notified only then.
        /// </summary>
        private static bool ShowNotice(MatrixUpdateChecker.UpdateInfo info)
        {
            Application app = Application.Current;
            if (app == null || info == null) return false;

            try
            {
                // Invoke waits for the UI thread. A dispatcher that has shut down runs nothing
                // and gives false.
                return app.Dispatcher.Invoke(() =>
                {
                    // A notice still open from an earlier check is replaced, so at most one stands.
                    if (_shown != null) _shown.Close();

                    UpdateNoticeWindow notice = new UpdateNoticeWindow(info, false);
                    notice.Closed += (s, e) => { if (_shown == notice) _shown = null; };
                    _shown = notice;
                    notice.Show();
                    return true;
                });
            }
            catch (Exception ex)
            {
                MatrixUpdateChecker.Log("could not show update notice: " + ex.Message);
                return false;
            }
        }

        private void DownloadBtn_Click(object sender, RoutedEventArgs e)
        {
            string url = _info.DownloadUrl;

            // Only an https link on torvirel.net or one of its subdomains is opened.
            if (!UpdateChannelPolicy.IsTrustedDownloadHost(url))
            {
                MatrixUpdateChecker.Log("download link refused (untrusted host): " + url);
                MessageBox.Show(Loc.T("Msg.Update.UntrustedDownloadUrl"), Loc.T("Common.Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            try
            {
                Process.Start(new ProcessStartInfo(url.Trim()) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                MatrixUpdateChecker.Log("could not open download link: " + ex.Message);
                MessageBox.Show(Loc.F("Msg.Update.OpenDownloadFailed", ex.Message), Loc.T("Common.Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            Close();
        }

        private void LaterBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
