/*
 * Persists the chosen palette as its integer enum value in a text file under the local
 * application-data folder and caches it in memory. Current reads the file only once per process,
 * and Set updates both the cache and the file.
 */
using System;
using System.IO;
using System.Windows;

namespace QuateFen.Helper
{
    /// <summary>
    /// حفظ/تحميل palette المختارة.
    /// مخزّن في %LOCALAPPDATA%\QuateFen\theme_palette.txt كنص بسيط للاختيار السريع
    /// في أي runtime (حتى من Window loader قبل My.Theme).
    /// </summary>
    public static class ThemePaletteSelector
    {
        private static string FilePath
        {
            get
            {
                var dir = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "QuateFen");
                return System.IO.Path.Combine(dir, "theme_palette.txt");
            }
        }
        /// <summary>
        /// Null until Current is first read or Set is called. After that the file is not read
        /// again.
        /// </summary>
        private static ThemePalette? _cache;

        /// <summary>اللون المختار حالياً. الافتراضي = Classic.</summary>
        public static ThemePalette Current
        {
            get
            {
                if (_cache.HasValue) return _cache.Value;

                try
                {
                    if (System.IO.File.Exists(FilePath))
                    {
                        var txt = System.IO.File.ReadAllText(FilePath).Trim();
                        // Only an integer that is a defined ThemePalette value is accepted. Text,
                        // a blank file, a missing file or an unknown number all end in Classic,
                        // which is then cached.
                        if (int.TryParse(txt, out var i) && Enum.IsDefined(typeof(ThemePalette), i))
                        {
                            _cache = (ThemePalette)i;
                            return _cache.Value;
                        }
                    }
                }
                catch { }

                _cache = ThemePalette.Classic;
                return _cache.Value;
            }
        }

        /// <summary>يخزن palette المختارة. لا يطبقها (نظام التطبيق هو المطبق).</summary>
        public static void Set(ThemePalette palette)
        {
            // The cache is set before writing, so a failed write still changes Current for this
            // session, but the next start will not see the new choice.
            _cache = palette;
            try
            {
                var dir = System.IO.Path.GetDirectoryName(FilePath);
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                // The enum's numeric value is stored, so renumbering ThemePalette would change
                // what saved files mean.
                System.IO.File.WriteAllText(FilePath, ((int)palette).ToString());
            }
            catch { }
        }
    }
}
