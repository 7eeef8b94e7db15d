using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace QuateFen.Helper
{
    /// <summary>
    /// A light/dark choice made for one window, keyed by the window type's full name and kept
    /// between runs, one "name=dark" or "name=light" line each. A window without a line follows
    /// the global theme. The file is read once and cached.
    /// </summary>
    public static class ThemeOverrideStore
    {
        private static readonly object _lock = new object();
        private static Dictionary<string, bool> _cache;

        private static string FilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "QuateFen", "theme_overrides.txt");

        public static bool? Get(string windowTypeFullName)
        {
            if (string.IsNullOrEmpty(windowTypeFullName)) return null;
            lock (_lock)
            {
                return Load().TryGetValue(windowTypeFullName, out var dark) ? dark : (bool?)null;
            }
        }

        /// <summary>
        /// null removes the window's choice, so it follows the global theme again.
        /// </summary>
        public static void Set(string windowTypeFullName, bool? isDark)
        {
            if (string.IsNullOrEmpty(windowTypeFullName)) return;
            lock (_lock)
            {
                var map = Load();
                if (isDark.HasValue) map[windowTypeFullName] = isDark.Value;
                else map.Remove(windowTypeFullName);
                try
                {
                    var dir = Path.GetDirectoryName(FilePath);
                    if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                        Directory.CreateDirectory(dir);
                    File.WriteAllLines(FilePath, map.Select(p => p.Key + "=" + (p.Value ? "dark" : "light")));
                }
                catch (Exception) { }
            }
        }

        private static Dictionary<string, bool> Load()
        {
            if (_cache != null) return _cache;
            var map = new Dictionary<string, bool>(StringComparer.Ordinal);
            try
            {
                if (File.Exists(FilePath))
                {
                    foreach (var line in File.ReadAllLines(FilePath))
                    {
                        // Lines that are not "name=dark" or "name=light" are skipped.
                        int eq = line.LastIndexOf('=');
                        if (eq <= 0) continue;
                        string value = line.Substring(eq + 1).Trim();
                        if (value == "dark") map[line.Substring(0, eq)] = true;
                        else if (value == "light") map[line.Substring(0, eq)] = false;
                    }
                }
            }
            catch (Exception) { }
            _cache = map;
            return map;
        }
    }
}
