using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace QuateFen.Windows
{
    /// <summary>When the AI replies: never, as the main answer, or as a fallback. Saved as its int value.</summary>
    public enum AiStrategy
    {
        Off = 0,
        AiPrimary = 1,
        AiFallback = 2,
    }

    /// <summary>
    /// Persisted settings the AI auto-reply engine reads on every
    /// call. The user sets these once via the AI Settings page;
    /// everything downstream reads the same instance.
    ///
    /// Stored in whatsapp_ai_settings.cfg (key=value lines) so the
    /// API key stays on the local machine.
    ///
    /// Load() is memoized: the hot chat-scan path calls Load() per
    /// message, so the file is read only once. The cache is refreshed
    /// by Save() and dropped via InvalidateCache() for anything that
    /// edits the cfg file directly.
    /// </summary>
    public class AiSettings
    {
        /// <summary>
        /// Load returns this same instance to every caller, so editing the returned object changes
        /// the settings everyone sees until the cache is dropped.
        /// </summary>
        private static AiSettings _cached;
        private static readonly object _lock = new object();

        public AiStrategy Strategy { get; set; }
        public string     Provider    { get; set; } = ""; // "gemini" | "claude" | "openai"
        public string     ApiKey      { get; set; } = "";
        public string     Model       { get; set; } = "";
        public string     SystemPrompt { get; set; } =
            "أنت موظف خدمة عملاء لمطعم. رد بالعربية الفصحى أو العامية حسب لغة العميل. " +
            "كن مختصراً، ودوداً، وصريحاً. لو سؤال خارج معلوماتك، قل: 'هيتواصل معاك الفريق'.";
        public int        MaxTokens   { get; set; } = 600;
        public double     Temperature { get; set; } = 0.4;
        public int        HistoryTurns{ get; set; } = 5; // last 5 exchanges
        /// <summary>
        /// Empty: the providers' own addresses. Otherwise the scheme, host and port that replace
        /// theirs (e.g. http://127.0.0.1:5080 for a local stand-in); the path stays the provider's.
        /// </summary>
        public string     ApiBaseUrl  { get; set; } = "";

        /// <summary>The provider address url, moved to ApiBaseUrl when one is set.</summary>
        public static string Endpoint(string url)
        {
            string b = Load().ApiBaseUrl;
            return string.IsNullOrWhiteSpace(b) ? url : b.Trim().TrimEnd('/') + new Uri(url).PathAndQuery;
        }

        private static string FilePath
        {
            get
            {
                string baseDir = AppDomain.CurrentDomain.BaseDirectory;
                return Path.Combine(baseDir, "whatsapp_ai_settings.cfg");
            }
        }

        /// <summary>
        /// Parsing is lenient: blank lines, lines without '=' and unknown keys are skipped, and
        /// later duplicate keys overwrite earlier ones.
        /// </summary>
        public static AiSettings Load()
        {
            lock (_lock)
            {
                // Return the memoized instance until Save/InvalidateCache resets it.
                if (_cached != null) return _cached;

                AiSettings s = new AiSettings();
                try
                {
                    if (File.Exists(FilePath))
                    {
                        foreach (string raw in File.ReadAllLines(FilePath))
                        {
                            if (string.IsNullOrWhiteSpace(raw)) continue;
                            int eq = raw.IndexOf('=');
                            if (eq < 0) continue;
                            string key = raw.Substring(0, eq).Trim();
                            // Only the key is trimmed. The value keeps its spaces so prompts and
                            // keys round-trip exactly.
                            string val = Unescape(raw.Substring(eq + 1));
                            switch ((key ?? "").ToLowerInvariant())
                            {
                                case "strategy": {
                                    // An unparsable strategy becomes 0; any integer is cast to the
                                    // enum without a range check.
                                    int n; int.TryParse(val, out n); s.Strategy = (AiStrategy)n; break;
                                }
                                case "provider":     s.Provider     = val; break;
                                case "apikey":       s.ApiKey       = val; break;
                                case "model":        s.Model        = val; break;
                                case "systemprompt": s.SystemPrompt = val; break;
                                case "apibaseurl":   s.ApiBaseUrl   = val.Trim(); break;
                                case "maxtokens":    {
                                    int n; int.TryParse(val, out n);
                                    if (n > 0) s.MaxTokens = n; break;
                                }
                                case "temperature": {
                                    double d;
                                    double.TryParse(val, NumberStyles.Any, CultureInfo.InvariantCulture, out d);
                                    // Zero, negative or unparsable temperatures keep the default
                                    // 0.4, so a saved temperature of 0 reads back as 0.4.
                                    if (d > 0) s.Temperature = d; break;
                                }
                                case "historyturns": {
                                    int n; int.TryParse(val, out n);
                                    // Zero is accepted and gives an empty history snapshot;
                                    // negative or unparsable values keep 5.
                                    if (n >= 0) s.HistoryTurns = n; break;
                                }
                            }
                        }
                    }
                }
                catch (Exception) { /* missing file = defaults */ }
                _cached = s;
                return s;
            }
        }

        public void Save()
        {
            lock (_lock)
            {
                try
                {
                    string[] lines = new string[]
                    {
                        "strategy=" + ((int)Strategy).ToString(),
                        "provider=" + Escape(Provider ?? ""),
                        "apikey="   + Escape(ApiKey   ?? ""),
                        "model="    + Escape(Model    ?? ""),
                        "systemprompt=" + Escape(SystemPrompt ?? ""),
                        "maxtokens="    + MaxTokens.ToString(),
                        "temperature="  + Temperature.ToString(CultureInfo.InvariantCulture),
                        "historyturns=" + HistoryTurns.ToString(),
                        "apibaseurl="   + Escape(ApiBaseUrl ?? "")
                    };
                    // Written as plain text; the API key is stored unencrypted in this file.
                    File.WriteAllLines(FilePath, lines);
                    // The cache points at this live object, so later edits to it are seen by Load
                    // even without another Save.
                    _cached = this; // keep cache in sync with what was just persisted
                }
                catch (Exception) { /* graceful — UI logs separately */ }
            }
        }

        /// <summary>
        /// Drops the memoized settings so the next Load() re-reads disk.
        /// Call after anything that edits whatsapp_ai_settings.cfg outside of
        /// Save().
        /// </summary>
        public static void InvalidateCache()
        {
            // The next Load re-reads the file from disk.
            lock (_lock) { _cached = null; }
        }

        // Newline + backslash escape so the config file stays a flat
        // line-oriented fallback if the user opens it in Notepad.
        private static string Escape(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            // Carriage returns are dropped, so CRLF text reads back as LF only. Backslashes are
            // doubled first so that a literal "\n" in a prompt doesn't come back as a newline.
            return s.Replace("\\", "\\\\").Replace("\r", "").Replace("\n", "\\n");
        }
        private static string Unescape(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            // One pass over the text: "\\" becomes "\" and "\n" becomes a newline. Other backslash
            // sequences are left as they are.
            return Regex.Replace(s, @"\\([\\n])", m => m.Groups[1].Value == "n" ? "\n" : "\\");
        }
    }
}
