/*
 * Persists the session timeout in minutes in a text file under local application data and caches
 * it after the first read or after Set. Values stay within 0 to 1440; 0 is also returned for a
 * missing, unreadable or out-of-range file.
 */
using System;
using System.IO;

namespace QuateFen.Helper
{
    public static class SessionTimeoutSelector
    {
        private static int? _cache;

        private static string FilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "QuateFen", "session_timeout_minutes.txt");

        public static int Minutes
        {
            get
            {
                if (_cache.HasValue) return _cache.Value;
                try
                {
                    if (File.Exists(FilePath) && int.TryParse(File.ReadAllText(FilePath).Trim(), out var v))
                    {
                        // An out-of-range value in the file, such as 2000, is replaced by 0 rather
                        // than clamped, unlike in Set.
                        if (v >= 0 && v <= 1440) { _cache = v; return v; }
                    }
                }
                catch (Exception) { }
                _cache = 0;
                return 0;
            }
        }

        public static void Set(int minutes)
        {
            // Out-of-range input is clamped rather than rejected: -5 becomes 0 and 2000 becomes
            // 1440.
            if (minutes < 0) minutes = 0;
            if (minutes > 1440) minutes = 1440;
            _cache = minutes;
            try
            {
                var dir = Path.GetDirectoryName(FilePath);
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                File.WriteAllText(FilePath, minutes.ToString());
            }
            catch (Exception) { }
        }
    }
}
