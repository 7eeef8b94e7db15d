/*
 * Persists a single on/off flag for strict printer routing in a text file under local application
 * data, reading it once and then caching it. The file holds "1" or "0"; anything else, a missing
 * file or a read error means off.
 */
using System;
using System.IO;

namespace QuateFen.Helper
{
    public static class PrinterRoutingStrictSelector
    {
        private static bool? _cache;
        private static string FilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "QuateFen", "printer_routing_strict.txt");

        public static bool Current
        {
            get
            {
                // Once a value is cached, later edits to the file take effect only after a restart
                // or a call to Set.
                if (_cache.HasValue) return _cache.Value;
                try
                {
                    if (File.Exists(FilePath))
                    {
                        var v = File.ReadAllText(FilePath).Trim();
                        if (v == "1") { _cache = true; return true; }
                        if (v == "0") { _cache = false; return false; }
                    }
                }
                catch (Exception) { }
                _cache = false;
                return false;
            }
        }

        public static void Set(bool strict)
        {
            // The cache is set first, so the choice holds for the session even if writing the file
            // fails.
            _cache = strict;
            try
            {
                var dir = Path.GetDirectoryName(FilePath);
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                File.WriteAllText(FilePath, strict ? "1" : "0");
            }
            catch (Exception) { }
        }
    }
}
