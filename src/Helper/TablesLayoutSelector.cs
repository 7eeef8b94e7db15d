using System;
using System.Globalization;
using System.IO;

namespace QuateFen.Helper
{
    /// <summary>
    /// The cashier's tables layout, kept between runs. A missing or unknown value gives T1, and
    /// the value read is cached.
    /// </summary>
    public static class TablesLayoutSelector
    {
        private static TablesLayout? _cache;

        private static string FilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "QuateFen", "tables_layout.txt");

        public static TablesLayout Current
        {
            get
            {
                if (_cache.HasValue) return _cache.Value;
                try
                {
                    if (File.Exists(FilePath)
                        && int.TryParse(File.ReadAllText(FilePath).Trim(), out var v)
                        && Enum.IsDefined(typeof(TablesLayout), v))
                    {
                        _cache = (TablesLayout)v;
                        return _cache.Value;
                    }
                }
                catch (Exception) { }
                _cache = TablesLayout.T1;
                return _cache.Value;
            }
        }

        public static void Set(TablesLayout layout)
        {
            // The cache is updated before the write, so the new layout holds for this session even
            // if saving the file fails.
            _cache = layout;
            try
            {
                var dir = Path.GetDirectoryName(FilePath);
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                File.WriteAllText(FilePath, ((int)layout).ToString(CultureInfo.InvariantCulture));
            }
            catch (Exception) { }
        }
    }
}
