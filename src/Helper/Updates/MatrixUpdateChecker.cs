/*
 * Checks a remote JSON manifest for a newer release and, through a background loop, asks the
 * caller to show a notice at most once per day per version. CheckOnceAsync fetches the manifest
 * from a primary URL and then a fallback URL, each of which can be replaced by an environment
 * variable. It passes the manifest to Evaluate, which applies the rules in UpdateChannelPolicy.
 * StartBackgroundLoop repeats that check forever and backs off after failures. A stamp file, read
 * by ShouldNotify and written by MarkNotified, suppresses repeat notices, and one folder under
 * local application data holds that stamp and a size-capped log written by Log.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace QuateFen.Helper.Updates
{
    public static class MatrixUpdateChecker
    {
        /// <summary>
        /// Result of one check; Failed is produced only when every source threw, whether from the
        /// network, parsing or a manifest Evaluate rejected.
        /// </summary>
        public enum UpdateOutcome
        {
            UpToDate,

            UpdateAvailable,

            Failed,

            /// <summary>
            /// The channel holds no newer release than this copy: the same outcome as UpToDate,
            /// under the name AddSerial's manual check tests for.
            /// </summary>
            NoUpdatesRegistered = UpToDate
        }

        private const string ENDPOINT = "https://torvirel.net/api/quatefen_version.json";
        private const string ENDPOINT_FALLBACK = "https://www.torvirel.net/api/quatefen_version.json";

        /// <summary>
        /// A trimmed environment value replaces the built-in primary address; blank or
        /// whitespace-only values are ignored.
        /// </summary>
        internal static string PrimaryUrl()
        {
            string env = Environment.GetEnvironmentVariable("MATRIX_UPDATE_ENDPOINT");
            return string.IsNullOrWhiteSpace(env) ? ENDPOINT : env.Trim();
        }
        internal static string FallbackUrl()
        {
            string env = Environment.GetEnvironmentVariable("MATRIX_UPDATE_FALLBACK");
            return string.IsNullOrWhiteSpace(env) ? ENDPOINT_FALLBACK : env.Trim();
        }

        /// <summary>
        /// Only the exact value "1" turns this on; TestHttpsView reads it to treat loopback http
        /// URLs as https during validation.
        /// </summary>
        public static bool IsTestOverride()
        {
            return Environment.GetEnvironmentVariable("MATRIX_UPDATE_TEST") == "1";
        }

        /// <summary>
        /// Built again on each read; MarkNotified and Log create the folder when they need it.
        /// </summary>
        public static string StateDir
        {
            get
            {
                string root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                return Path.Combine(root, "QuateFen", "quatefen-updates");
            }
        }
        private static string StampPath { get { return Path.Combine(StateDir, "notice.stamp"); } }

        /// <summary>
        /// Filled by ToInfo; Version, DownloadUrl and Sha256 are trimmed and never null.
        /// </summary>
        public sealed class UpdateInfo
        {
            public string Version { get; set; }
            public string ReleaseDate { get; set; }
            public string DownloadUrl { get; set; }
            public string Notes { get; set; }
            public bool Critical { get; set; }
            public long SizeBytes { get; set; }
            public string Sha256 { get; set; }
        }

        /// <summary>
        /// Info is set only for UpdateAvailable; Source names the endpoint that answered, and Error
        /// holds the last failure message when Outcome is Failed.
        /// </summary>
        public sealed class UpdateCheckResult
        {
            public UpdateOutcome Outcome { get; set; }

            public UpdateInfo Info { get; set; }

            public string Source { get; set; }
            public string Error { get; set; }
        }

        /// <summary>
        /// Fixed version string that is compared against the manifest and sent in the User-Agent
        /// header.
        /// </summary>
        public static string CurrentVersion()
        {
            return "4.8.0";
        }

        /// <summary>
        /// Returns the first result Evaluate produces without throwing. A network error, unparsable
        /// JSON or a rejected manifest all move on to the next source, so a bad primary manifest is
        /// retried from the fallback. Only when both sources throw does it return Failed, carrying
        /// the last error message.
        /// </summary>
        public static async Task<UpdateCheckResult> CheckOnceAsync(int timeoutMs = 15000)
        {
            string cur = CurrentVersion();

            string[][] sources = new string[][]
            {
                new string[] { PrimaryUrl(),  "primary" },
                new string[] { FallbackUrl(), "fallback" },
            };

            string lastErr = null;
            foreach (string[] src in sources)
            {
                try
                {
                    JObject json = await FetchJsonAsync(src[0], timeoutMs).ConfigureAwait(false);
                    UpdateCheckResult r = Evaluate(json, cur);
                    r.Source = src[1];
                    Log("check " + src[1] + ": current=" + cur + " outcome=" + r.Outcome +
                        (r.Info != null ? " latest=" + r.Info.Version : ""));
                    return r;
                }
                catch (Exception ex)
                {
                    lastErr = ex.Message;
                    Log("check " + src[1] + " failed: " + ex.Message);
                }
            }

            return new UpdateCheckResult { Outcome = UpdateOutcome.Failed, Error = lastErr };
        }

        /// <summary>
        /// Wrong product or a missing latestVersion throws, so the caller counts it as a source
        /// failure. The up-to-date decision comes before the download fields are checked, so an
        /// incomplete manifest still yields UpToDate when it offers nothing newer. Example: current
        /// 4.8.0 against latest 4.10.0 compares part by part, 10 beats 8, and the result is
        /// UpdateAvailable.
        /// </summary>
        public static UpdateCheckResult Evaluate(JObject json, string currentVersion)
        {
            if (json == null) throw new InvalidDataException("empty manifest");

            string product = json.Value<string>("product");
            if (!UpdateChannelPolicy.IsOurProduct(product))
                throw new InvalidDataException("manifest is not for quatefen (product=" + product + ")");

            string latest = (json.Value<string>("latestVersion") ?? "").Trim();
            if (latest.Length == 0) throw new InvalidDataException("manifest has no latestVersion");

            string cur = (currentVersion ?? "").Trim();
            if (!UpdateChannelPolicy.HasUpdate(latest, cur))
            {
                return new UpdateCheckResult { Outcome = UpdateOutcome.UpToDate };
            }

            UpdateInfo info = ToInfo(json);

            // Validation sees the rewritten URL from TestHttpsView, while Info keeps the URL as
            // the manifest gave it.
            if (!UpdateChannelPolicy.IsActionableManifest(info.Version, TestHttpsView(info.DownloadUrl), info.Sha256))
                throw new InvalidDataException("incomplete manifest (version / https url / sha256)");

            return new UpdateCheckResult { Outcome = UpdateOutcome.UpdateAvailable, Info = info };
        }

        internal static string TestHttpsView(string url)
        {
            if (!string.IsNullOrEmpty(url) &&
                url.StartsWith("http://127.0.0.1:", StringComparison.OrdinalIgnoreCase) &&
                IsTestOverride())
            {
                return "https://" + url.Substring("http://".Length);
            }
            return url;
        }

        /// <summary>
        /// Set to 1 by the first StartBackgroundLoop call that has a callback and never reset, so
        /// at most one loop runs per process.
        /// </summary>
        private static int _loopStarted;

        public static void StartBackgroundLoop(Func<UpdateInfo, bool> showNotice)
        {
            // A null callback returns before the flag is set, so a later call with a real callback
            // can still start the loop.
            if (showNotice == null) return;

            if (Interlocked.Exchange(ref _loopStarted, 1) == 1) return;

            // The loop runs on the thread pool and never ends, so showNotice is called off the
            // caller's thread.
            Task.Run(async () =>
            {
                int failures = 0;
                for (; ; )
                {
                    TimeSpan delay;
                    try
                    {
                        UpdateCheckResult r = await CheckOnceAsync(15000).ConfigureAwait(false);

                        // Consecutive failures lengthen the wait: 1, 5 and 15 minutes, then 60
                        // minutes from the fourth failure on.
                        if (r.Outcome == UpdateOutcome.Failed)
                        {
                            failures++;
                            delay = UpdateChannelPolicy.NextRetryDelay(failures);
                        }
                        else
                        {
                            // Any answer, UpToDate included, resets the backoff and waits the
                            // regular six-hour interval.
                            failures = 0;
                            delay = UpdateChannelPolicy.RecheckInterval;

                            if (r.Outcome == UpdateOutcome.UpdateAvailable && r.Info != null &&
                                ShouldNotify(r.Info.Version))
                            {
                                // The stamp is written only when the callback reports the notice
                                // as shown; if it returns false, the same version can be offered
                                // again at the next check.
                                if (showNotice(r.Info))
                                    MarkNotified(r.Info.Version);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from the callback or the stamp code also land here and are
                        // counted like failed checks.
                        failures++;
                        delay = UpdateChannelPolicy.NextRetryDelay(failures);
                        Log("loop error (will retry): " + ex.Message);
                    }

                    await Task.Delay(delay).ConfigureAwait(false);
                }
            });
        }

        /// <summary>
        /// An unreadable stamp returns true, so a broken stamp file leads to a notice rather than
        /// silence.
        /// </summary>
        public static bool ShouldNotify(string latestVersion)
        {
            try
            {
                string stamp = File.Exists(StampPath) ? File.ReadAllText(StampPath) : "";
                return UpdateChannelPolicy.ShouldNotify(stamp, TodayIso(), latestVersion);
            }
            catch { return true; }
        }

        /// <summary>
        /// Records today's date and the version shown; a write error is only logged, so that notice
        /// may repeat.
        /// </summary>
        public static void MarkNotified(string latestVersion)
        {
            try
            {
                Directory.CreateDirectory(StateDir);
                File.WriteAllText(StampPath,
                    UpdateChannelPolicy.BuildStamp(TodayIso(), latestVersion));
            }
            catch (Exception ex)
            {
                Log("could not write notice stamp: " + ex.Message);
            }
        }

        /// <summary>
        /// Invariant culture keeps the local date in the same format as the dates already stored in
        /// stamps, so the string comparison in ShouldNotify works.
        /// </summary>
        private static string TodayIso()
        {
            return DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Runs the blocking HttpWebRequest on the thread pool so the caller can await it.
        /// Non-success status codes surface as WebException from GetResponse, and JObject.Parse
        /// throws when the body is not a JSON object.
        /// </summary>
        private static Task<JObject> FetchJsonAsync(string url, int timeoutMs)
        {
            return Task.Run(() =>
            {
                try
                {
                    // Adds TLS 1.2 to the process-wide protocols without removing any that are
                    // already enabled; a failure here is ignored.
                    ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                }
                catch { }

                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "GET";
                // Timeout bounds getting the response, and ReadWriteTimeout bounds reading the
                // body.
                req.Timeout = timeoutMs;
                req.ReadWriteTimeout = timeoutMs;
                req.UserAgent = "QuateFen-Desktop/" + CurrentVersion();
                // Bypassing the cache makes each check see the current manifest.
                req.CachePolicy = new System.Net.Cache.RequestCachePolicy(
                    System.Net.Cache.RequestCacheLevel.BypassCache);

                try
                {
                    using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                    using (StreamReader sr = new StreamReader(resp.GetResponseStream(),
                                                              Encoding.UTF8))
                    {
                        return JObject.Parse(sr.ReadToEnd());
                    }
                }
                catch (WebException wex)
                {
                    // The error response is disposed before rethrowing so its connection is
                    // released; the bare throw keeps the original stack trace.
                    try { if (wex.Response != null) wex.Response.Dispose(); } catch { }
                    throw;
                }
            });
        }

        /// <summary>
        /// Missing checked strings become empty rather than null, so validation and logging never
        /// meet null there; absent critical and sizeBytes default to false and 0.
        /// </summary>
        private static UpdateInfo ToInfo(JObject json)
        {
            return new UpdateInfo
            {
                Version = (json.Value<string>("latestVersion") ?? "").Trim(),
                ReleaseDate = json.Value<string>("releaseDate"),
                DownloadUrl = (json.Value<string>("downloadUrl") ?? "").Trim(),
                Notes = json.Value<string>("notes"),
                Critical = json.Value<bool?>("critical") ?? false,
                SizeBytes = json.Value<long?>("sizeBytes") ?? 0L,
                Sha256 = (json.Value<string>("sha256") ?? "").Trim()
            };
        }

        private static readonly object _logLock = new object();

        /// <summary>
        /// Appends a timestamped line and rotates the log once it passes 256 KiB. The old file
        /// becomes updates.1.log, replacing any earlier one, so at most two log files exist. The
        /// lock serializes writers within this process, and every error is swallowed so logging
        /// never breaks a check.
        /// </summary>
        public static void Log(string line)
        {
            try
            {
                lock (_logLock)
                {
                    Directory.CreateDirectory(StateDir);
                    string file = Path.Combine(StateDir, "updates.log");
                    FileInfo fi = new FileInfo(file);
                    if (fi.Exists && fi.Length > 262144)
                    {
                        string prev = Path.Combine(StateDir, "updates.1.log");
                        try
                        {
                            if (File.Exists(prev)) File.Delete(prev);
                            File.Move(file, prev);
                        }
                        catch { }
                    }
                    File.AppendAllText(file,
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                        + "  " + line + Environment.NewLine,
                        Encoding.UTF8);
                }
            }
            catch { }
        }
    }
}
