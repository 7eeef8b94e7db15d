/*
 * Keeps the chosen main layout as its enum number in a text file under the user's local
 * application data folder. After the first read, Current answers from _cache for the rest of the
 * run, and Set replaces it. Read and write errors are swallowed.
 */
using System;
using System.Globalization;
using System.IO;

namespace QuateFen.Helper
{
    /// <summary>
    /// The main layout in use, kept between runs. A missing or unknown value gives A, and the
    /// value read is cached.
    /// </summary>
    public static class LayoutSelector
    {
        private static MainLayout? _cache;

        private static string FilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "QuateFen", "main_layout.txt");

        public static MainLayout Current
        {
            get
            {
                if (_cache.HasValue) return _cache.Value;
                try
                {
                    // Enum.IsDefined turns away numbers that parse but name no layout, such as 5
                    // or -1, so they fall through to A.
                    if (File.Exists(FilePath)
                        && int.TryParse(File.ReadAllText(FilePath).Trim(), out var v)
                        && Enum.IsDefined(typeof(MainLayout), v))
                    {
                        _cache = (MainLayout)v;
                        return _cache.Value;
                    }
                }
                catch (Exception) { }
                // This is also reached when reading throws; caching A means a bad file is not read
                // again this run.
                _cache = MainLayout.A;
                return _cache.Value;
            }
        }

        public static void Set(MainLayout layout)
        {
            // The cache changes before the write, so the choice holds for this session even when
            // saving fails.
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

        /// <summary>
        /// The layout after the given one: A, B, C, then A again.
        /// </summary>
        public static MainLayout Next(MainLayout layout)
        {
            switch (layout)
            {
                case MainLayout.A: return MainLayout.B;
                case MainLayout.B: return MainLayout.C;
                // This covers C and any undefined number cast into the enum, both giving A.
                default: return MainLayout.A;
            }
        }
    }
}
