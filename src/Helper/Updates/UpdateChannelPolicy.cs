/*
 * Holds the update rules used by the checker: version comparison, retry timing, notice suppression
 * and manifest validation. No code here touches files or the network, so each result depends only
 * on the arguments.
 */
using System;
using System.Text.RegularExpressions;

namespace QuateFen.Helper.Updates
{
    public static class UpdateChannelPolicy
    {
        private static readonly Regex SemverRx = new Regex(@"^\d+(?:\.\d+){1,3}$", RegexOptions.CultureInvariant);
        /// <summary>
        /// Four, two and two digits joined by dashes, optionally followed by one lowercase letter.
        /// </summary>
        private static readonly Regex DateTagRx = new Regex(@"^\d{4}-\d{2}-\d{2}[a-z]?$", RegexOptions.CultureInvariant);
        private static readonly Regex Sha256Rx = new Regex(@"^[0-9a-fA-F]{64}$", RegexOptions.CultureInvariant);

        public static readonly TimeSpan RecheckInterval = TimeSpan.FromHours(6.0);

        public static TimeSpan NextRetryDelay(int consecutiveFailures)
        {
            if (consecutiveFailures <= 1) return TimeSpan.FromMinutes(1.0);
            if (consecutiveFailures == 2) return TimeSpan.FromMinutes(5.0);
            if (consecutiveFailures == 3) return TimeSpan.FromMinutes(15.0);
            return TimeSpan.FromMinutes(60.0);
        }

        public static bool IsSemver(string s) { return s != null && SemverRx.IsMatch(s); }
        public static bool IsDateTag(string s) { return s != null && DateTagRx.IsMatch(s); }

        /// <summary>
        /// Empty on either side counts as an update. Two numeric versions compare by parts. A
        /// numeric latest beats a non-numeric client, and a non-numeric latest never beats a
        /// numeric client. Two non-numeric values compare ordinally.
        /// </summary>
        public static bool HasUpdate(string latest, string client)
        {
            latest = latest ?? "";
            client = client ?? "";
            if (latest.Length == 0 || client.Length == 0) return true;

            bool lSem = IsSemver(latest);
            bool cSem = IsSemver(client);

            if (lSem && cSem) return CompareSemver(latest, client) > 0;
            if (lSem && !cSem) return true;
            if (!lSem && cSem) return false;
            return string.CompareOrdinal(latest, client) > 0;
        }

        /// <summary>
        /// When all shared parts match, the version with more parts is newer, so 4.8.0 beats 4.8.
        /// </summary>
        private static int CompareSemver(string a, string b)
        {
            string[] pa = a.Split('.');
            string[] pb = b.Split('.');
            int shared = Math.Min(pa.Length, pb.Length);
            for (int i = 0; i < shared; i++)
            {
                int cmp = CompareNumeric(pa[i], pb[i]);
                if (cmp != 0) return cmp;
            }
            if (pa.Length == pb.Length) return 0;
            return pa.Length < pb.Length ? -1 : 1;
        }

        /// <summary>
        /// Compares digit strings without parsing them, so any length works without overflow.
        /// Leading zeros are dropped, the longer string is larger, and equal lengths compare
        /// ordinally. Example: 010 against 9 becomes 10 against 9, and the longer 10 wins.
        /// </summary>
        private static int CompareNumeric(string x, string y)
        {
            x = x.TrimStart('0');
            y = y.TrimStart('0');
            if (x.Length != y.Length) return x.Length < y.Length ? -1 : 1;
            int c = string.CompareOrdinal(x, y);
            if (c == 0) return 0;
            return c < 0 ? -1 : 1;
        }

        public static string BuildStamp(string todayIso, string latestVersion)
        {
            return todayIso + "|" + latestVersion;
        }

        /// <summary>
        /// The stamp has the form date|version. A missing, malformed or earlier-day stamp allows a
        /// notice. On the same day, a notice is allowed only for a version newer than the stored
        /// one, so a second newer release can still be announced that day.
        /// </summary>
        public static bool ShouldNotify(string stampContent, string todayIso, string latestVersion)
        {
            string raw = (stampContent ?? "").Trim();
            if (raw.Length == 0) return true;

            int bar = raw.IndexOf('|');
            if (bar < 0) return true;

            string storedDate = raw.Substring(0, bar);
            string storedLatest = raw.Substring(bar + 1).Trim();

            if (!string.Equals(storedDate, todayIso ?? "", StringComparison.Ordinal)) return true;
            if (storedLatest.Length == 0) return true;

            return HasUpdate(latestVersion, storedLatest);
        }

        public static bool IsActionableManifest(string version, string downloadUrl, string sha256)
        {
            // After trimming, the version must be numeric, the URL must start with https and the
            // hash must be 64 hex characters.
            if (string.IsNullOrWhiteSpace(version) || !IsSemver(version.Trim())) return false;
            if (string.IsNullOrWhiteSpace(downloadUrl) ||
                !downloadUrl.Trim().StartsWith("https://", StringComparison.OrdinalIgnoreCase)) return false;
            if (sha256 == null || !Sha256Rx.IsMatch(sha256.Trim())) return false;
            return true;
        }

        public static bool IsOurProduct(string product)
        {
            // Surrounding whitespace and letter case are ignored.
            return string.Equals((product ?? "").Trim(), "quatefen", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsTrustedDownloadHost(string url)
        {
            Uri u;
            if (string.IsNullOrWhiteSpace(url) ||
                !Uri.TryCreate(url.Trim(), UriKind.Absolute, out u)) return false;
            if (u.Scheme != Uri.UriSchemeHttps) return false;
            string host = u.Host.ToLowerInvariant();
            // Accepts only the exact domain or its subdomains. The leading dot in the suffix check
            // stops names like "xtorvirel.net" from matching.
            return host == "torvirel.net" || host.EndsWith(".torvirel.net", StringComparison.Ordinal);
        }
    }
}
