/*
 * Stores how often the low-stock alert should appear and decides whether to show it now. The mode
 * lives in a small text file under the user's local application data and is cached in memory after
 * the first read or after Set. ShouldShow reads the mode, and in once-a-day mode it keeps a second
 * file holding the date the alert was last shown.
 */
using System;
using System.IO;

namespace QuateFen.Helper
{
    public static class LowStockAlertSelector
    {
        /// <summary>
        /// These integer values are what the mode file stores, so renumbering them would change how
        /// existing files are read.
        /// </summary>
        public enum AlertFrequency
        {
            EveryOpen = 0,
            OncePerDay = 1,
            Off = 2,
        }

        private static AlertFrequency? _cache;

        private static string ModeFilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "QuateFen", "low_stock_alert_mode.txt");

        private static string LastShownFilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "QuateFen", "low_stock_alert_last.txt");

        public static AlertFrequency Current
        {
            get
            {
                // Because of the cache, changes made to the file by anything else are not seen
                // until the process restarts.
                if (_cache.HasValue) return _cache.Value;
                try
                {
                    // Unparseable text, or a number outside the enum such as 7, falls through to
                    // EveryOpen, and that fallback is cached.
                    if (File.Exists(ModeFilePath)
                        && int.TryParse(File.ReadAllText(ModeFilePath).Trim(), out var v)
                        && Enum.IsDefined(typeof(AlertFrequency), v))
                    {
                        _cache = (AlertFrequency)v;
                        return _cache.Value;
                    }
                }
                catch (Exception) { }
                _cache = AlertFrequency.EveryOpen;
                return _cache.Value;
            }
        }

        public static void Set(AlertFrequency frequency)
        {
            // The cache is updated before the write, so the new mode applies for this session even
            // if the file cannot be written.
            _cache = frequency;
            try
            {
                var dir = Path.GetDirectoryName(ModeFilePath);
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                File.WriteAllText(ModeFilePath, ((int)frequency).ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// In OncePerDay mode this call has a side effect: returning true records today's date, so
        /// a second call on the same day returns false.
        /// </summary>
        public static bool ShouldShow()
        {
            var freq = Current;
            if (freq == AlertFrequency.Off) return false;
            if (freq == AlertFrequency.EveryOpen) return true;

            try
            {
                var today = DateTime.Now.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                if (File.Exists(LastShownFilePath))
                {
                    var last = File.ReadAllText(LastShownFilePath).Trim();
                    if (last == today) return false;
                }
                var dir = Path.GetDirectoryName(LastShownFilePath);
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                File.WriteAllText(LastShownFilePath, today);
            }
            catch (Exception) { }
            // If the date file cannot be read or written, the alert is shown rather than
            // suppressed.
            return true;
        }
    }
}
