using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace QuateFen.Helper
{
    /// <summary>
    /// The VPS gateway the WhatsApp transport sends through. Its address and API key are kept in
    /// cloud.cfg beside the program (key=value lines, like the other WhatsApp .cfg files; the
    /// updater leaves the file in place). The gateway is enabled only when both are set.
    /// </summary>
    public sealed class CloudApiClient
    {
        private static readonly Lazy<CloudApiClient> _instance = new Lazy<CloudApiClient>(Load);

        /// <summary>
        /// One client for every call; a call that outlasts the timeout surfaces as a cancellation
        /// the caller did not ask for.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>The settings read from cloud.cfg on first use; Save keeps them current.</summary>
        public static CloudApiClient Instance => _instance.Value;

        public string BaseUrl { get; set; } = "";
        public string ApiKey { get; set; } = "";

        public bool IsEnabled => !string.IsNullOrWhiteSpace(BaseUrl) && !string.IsNullOrWhiteSpace(ApiKey);

        private static string FilePath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cloud.cfg");

        /// <summary>
        /// Reads cloud.cfg. A missing or unreadable file gives empty settings; blank lines, lines
        /// without '=' and unknown keys are skipped.
        /// </summary>
        public static CloudApiClient Load()
        {
            var c = new CloudApiClient();
            try
            {
                if (File.Exists(FilePath))
                {
                    foreach (string raw in File.ReadAllLines(FilePath))
                    {
                        int eq = raw.IndexOf('=');
                        if (eq < 0) continue;
                        string val = raw.Substring(eq + 1).Trim();
                        switch (raw.Substring(0, eq).Trim().ToLowerInvariant())
                        {
                            case "baseurl": c.BaseUrl = val; break;
                            case "apikey":  c.ApiKey  = val; break;
                        }
                    }
                }
            }
            catch (Exception) { }
            return c;
        }

        /// <summary>Writes cloud.cfg; false when the file cannot be written.</summary>
        public bool Save()
        {
            try
            {
                File.WriteAllLines(FilePath, new[]
                {
                    "baseurl=" + OneLine(BaseUrl),
                    "apikey="  + OneLine(ApiKey),
                });
                return true;
            }
            catch (Exception) { return false; }
        }

        private static string OneLine(string s) => (s ?? "").Replace("\r", "").Replace("\n", "").Trim();

        /// <summary>
        /// POSTs the JSON text to path and hands back the status and body whatever the status.
        /// Network failures throw HttpRequestException; a call without settings throws
        /// InvalidOperationException.
        /// </summary>
        public async Task<CloudApiResult> PostJsonRawAsync(string path, string json, CancellationToken ct)
        {
            using (var request = NewRequest(HttpMethod.Post, path))
            {
                request.Content = new StringContent(json ?? "", Encoding.UTF8, "application/json");
                using (var response = await Http.SendAsync(request, ct).ConfigureAwait(false))
                {
                    string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return new CloudApiResult
                    {
                        IsSuccess = response.IsSuccessStatusCode,
                        StatusCode = (int)response.StatusCode,
                        Body = body,
                    };
                }
            }
        }

        /// <summary>The body of a successful GET; any other status throws HttpRequestException.</summary>
        public async Task<string> GetAsync(string path, CancellationToken ct)
        {
            using (var request = NewRequest(HttpMethod.Get, path))
            using (var response = await Http.SendAsync(request, ct).ConfigureAwait(false))
            {
                string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                    throw new HttpRequestException("HTTP " + (int)response.StatusCode + ": " + body);
                return body;
            }
        }

        private HttpRequestMessage NewRequest(HttpMethod method, string path)
        {
            if (!IsEnabled) throw new InvalidOperationException("cloud.cfg has no server address or API key");
            var request = new HttpRequestMessage(method, BaseUrl.Trim().TrimEnd('/') + "/" + (path ?? "").TrimStart('/'));
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", ApiKey.Trim());
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            return request;
        }
    }

    public sealed class CloudApiResult
    {
        public bool IsSuccess { get; set; }
        public int StatusCode { get; set; }
        public string Body { get; set; }
    }
}
