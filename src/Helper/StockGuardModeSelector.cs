using System;
using System.IO;

namespace QuateFen.Helper
{
    /// <summary>
    /// The stock-guard mode chosen in Settings. A missing file, an unreadable one or an unknown
    /// number gives WarnOnly, and that result is cached.
    /// </summary>
    public static class StockGuardModeSelector
    {
        private static StockGuard.GuardMode? _cache;

        private static string FilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "QuateFen", "stock_guard_mode.txt");

        public static StockGuard.GuardMode Current
        {
            get
            {
                if (_cache.HasValue) return _cache.Value;
                try
                {
                    if (File.Exists(FilePath)
                        && int.TryParse(File.ReadAllText(FilePath).Trim(), out var v)
                        && Enum.IsDefined(typeof(StockGuard.GuardMode), v))
                    {
                        _cache = (StockGuard.GuardMode)v;
                        return _cache.Value;
                    }
                }
                catch (Exception) { }
                _cache = StockGuard.GuardMode.WarnOnly;
                return _cache.Value;
            }
        }

        public static void Set(StockGuard.GuardMode mode)
        {
            // The cache is updated before the write, so the new mode holds for this session even
            // if saving the file fails.
            _cache = mode;
            try
            {
                var dir = Path.GetDirectoryName(FilePath);
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                File.WriteAllText(FilePath, ((int)mode).ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            catch (Exception) { }
        }
    }
}
