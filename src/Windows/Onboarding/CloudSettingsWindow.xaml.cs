using System;
using System.Windows;
using QuateFen.Helper;

namespace QuateFen.Windows.Onboarding
{
    /// <summary>
    /// Edits what CloudApiClient reads from cloud.cfg: the gateway's address and API key. Leaving
    /// either empty turns the gateway off.
    /// </summary>
    public partial class CloudSettingsWindow : Window
    {
        public CloudSettingsWindow()
        {
            InitializeComponent();
            txtBaseUrl.Text = CloudApiClient.Instance.BaseUrl;
            txtApiKey.Password = CloudApiClient.Instance.ApiKey;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            string url = txtBaseUrl.Text.Trim();
            if (url != "" && !(Uri.TryCreate(url, UriKind.Absolute, out Uri uri)
                               && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp)))
            {
                MessageBox.Show(Loc.T("Msg.CloudSettings.InvalidUrl"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Written from a copy first, so a failed write leaves the running settings as they were.
            var edited = new CloudApiClient { BaseUrl = url, ApiKey = txtApiKey.Password.Trim() };
            if (!edited.Save())
            {
                MessageBox.Show(Loc.T("Msg.CloudSettings.SaveFailed"), Loc.T("Common.Error"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            CloudApiClient.Instance.BaseUrl = edited.BaseUrl;
            CloudApiClient.Instance.ApiKey = edited.ApiKey;

            MessageBox.Show(Loc.T(edited.IsEnabled ? "Msg.CloudSettings.Saved" : "Msg.CloudSettings.SavedDisabled"));
            DialogResult = true;
        }
    }
}
