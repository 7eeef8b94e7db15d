/*
 * Keeps a fixed list of ten colour palettes, each with a light and a dark XAML resource path. It
 * installs one of them into a merged-dictionary collection in place of the current theme
 * dictionary. ApplyCurrent takes the saved palette id from ThemePaletteSelector and the light/dark
 * flag from My.Theme, resolves the id through Get, and hands both to ApplyToApp. ApplyToApp swaps
 * the application-wide resources and then publishes "theme.palette.changed". ApplyToWindow does
 * the same swap on one window's resources without publishing. Swap loads the new dictionary,
 * freezes its freezable resources and replaces the first dictionary recognised as a theme by its
 * source path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace QuateFen.Helper
{
    /// <summary>
    /// مدير لوحات الألوان - يطبّق palette للنظام كله.
    /// يستبدل الـ ResourceDictionary الرئيسي (AppLight/AppDark) بالـ palette المختار
    /// (الذي يرث من AppLight/AppDark باستخدام MergedDictionaries).
    ///
    /// الاستخدام:
    ///   ThemePaletteManager.ApplyCurrent();  // يطبق المختار حالياً
    /// </summary>
    public static class ThemePaletteManager
    {
        // ════════════════════════════ Registry ════════════════════════════
        private static readonly List<PaletteInfo> _registry = new List<PaletteInfo>
        {
            // 1. Classic - اللون الكلاسيكي (AppLight self-contained)
            new PaletteInfo
            {
                // This entry must stay first, because Get falls back to _registry[0] for an id
                // with no entry. Its paths are the base AppLight/AppDark files, not files under
                // /Palettes/, but IsThemeDictionary still recognises them by file name. All names
                // and descriptions come from Loc.T when the static list is built on first use of
                // the class, so they are not refreshed if that text changes later.
                Id = ThemePalette.Classic,
                NameAr = Loc.T("Ui.ThemePaletteManager.ClassicName"), NameEn = "Classic Blue",
                DescriptionAr = Loc.T("Ui.ThemePaletteManager.ClassicDescription"),
                PrimaryHex = "#4F6EF7",
                LightPath = "/Themes/AppLight.xaml",
                DarkPath = "/Themes/AppDark.xaml"
            },
            // 2. Midnight Purple - احترافي وعصري
            new PaletteInfo
            {
                Id = ThemePalette.MidnightPurple,
                NameAr = Loc.T("Ui.ThemePaletteManager.MidnightPurpleName"), NameEn = "Midnight Purple",
                DescriptionAr = Loc.T("Ui.ThemePaletteManager.MidnightPurpleDescription"),
                PrimaryHex = "#8B5CF6",
                LightPath = "/Themes/Palettes/P02_MidnightPurple_Light.xaml",
                DarkPath = "/Themes/Palettes/P02_MidnightPurple_Dark.xaml"
            },
            // 3. Royal Navy - ثقة مصرفية + سماوي خافت
            new PaletteInfo
            {
                Id = ThemePalette.RoyalNavy,
                NameAr = Loc.T("Ui.ThemePaletteManager.RoyalNavyName"), NameEn = "Royal Navy",
                DescriptionAr = Loc.T("Ui.ThemePaletteManager.RoyalNavyDescription"),
                PrimaryHex = "#1E40AF",
                LightPath = "/Themes/Palettes/P03_RoyalNavy_Light.xaml",
                DarkPath = "/Themes/Palettes/P03_RoyalNavy_Dark.xaml"
            },
            // 4. Emerald Forest - نضارة + صحة
            new PaletteInfo
            {
                Id = ThemePalette.EmeraldForest,
                NameAr = Loc.T("Ui.ThemePaletteManager.EmeraldForestName"), NameEn = "Emerald Forest",
                DescriptionAr = Loc.T("Ui.ThemePaletteManager.EmeraldForestDescription"),
                PrimaryHex = "#059669",
                LightPath = "/Themes/Palettes/P04_EmeraldForest_Light.xaml",
                DarkPath = "/Themes/Palettes/P04_EmeraldForest_Dark.xaml"
            },
            // 5. Sunset Amber - دفء وتفاؤل
            new PaletteInfo
            {
                Id = ThemePalette.SunsetAmber,
                NameAr = Loc.T("Ui.ThemePaletteManager.SunsetAmberName"), NameEn = "Sunset Amber",
                DescriptionAr = Loc.T("Ui.ThemePaletteManager.SunsetAmberDescription"),
                PrimaryHex = "#D97706",
                LightPath = "/Themes/Palettes/P05_SunsetAmber_Light.xaml",
                DarkPath = "/Themes/Palettes/P05_SunsetAmber_Dark.xaml"
            },
            // 6. Rose Gold - أنيق فاخر
            new PaletteInfo
            {
                Id = ThemePalette.RoseGold,
                NameAr = Loc.T("Ui.ThemePaletteManager.RoseGoldName"), NameEn = "Rose Gold",
                DescriptionAr = Loc.T("Ui.ThemePaletteManager.RoseGoldDescription"),
                PrimaryHex = "#E11D48",
                LightPath = "/Themes/Palettes/P06_RoseGold_Light.xaml",
                DarkPath = "/Themes/Palettes/P06_RoseGold_Dark.xaml"
            },
            // 7. Slate Graphite - معايرة + هادئ
            new PaletteInfo
            {
                Id = ThemePalette.SlateGraphite,
                NameAr = Loc.T("Ui.ThemePaletteManager.SlateGraphiteName"), NameEn = "Slate Graphite",
                DescriptionAr = Loc.T("Ui.ThemePaletteManager.SlateGraphiteDescription"),
                PrimaryHex = "#475569",
                LightPath = "/Themes/Palettes/P07_SlateGraphite_Light.xaml",
                DarkPath = "/Themes/Palettes/P07_SlateGraphite_Dark.xaml"
            },
            // 8. Teal Ocean - هدوء بحري + نظافة
            new PaletteInfo
            {
                Id = ThemePalette.TealOcean,
                NameAr = Loc.T("Ui.ThemePaletteManager.TealOceanName"), NameEn = "Teal Ocean",
                DescriptionAr = Loc.T("Ui.ThemePaletteManager.TealOceanDescription"),
                PrimaryHex = "#0891B2",
                LightPath = "/Themes/Palettes/P08_TealOcean_Light.xaml",
                DarkPath = "/Themes/Palettes/P08_TealOcean_Dark.xaml"
            },
            // 9. Crimson Ruby - جرأة + شغف
            new PaletteInfo
            {
                Id = ThemePalette.CrimsonRuby,
                NameAr = Loc.T("Ui.ThemePaletteManager.CrimsonRubyName"), NameEn = "Crimson Ruby",
                DescriptionAr = Loc.T("Ui.ThemePaletteManager.CrimsonRubyDescription"),
                PrimaryHex = "#BE123C",
                LightPath = "/Themes/Palettes/P09_CrimsonRuby_Light.xaml",
                DarkPath = "/Themes/Palettes/P09_CrimsonRuby_Dark.xaml"
            },
            // 10. Mocha Brown - ترسيخ + أرضي
            new PaletteInfo
            {
                Id = ThemePalette.MochaBrown,
                NameAr = Loc.T("Ui.ThemePaletteManager.MochaBrownName"), NameEn = "Mocha Brown",
                DescriptionAr = Loc.T("Ui.ThemePaletteManager.MochaBrownDescription"),
                PrimaryHex = "#92400E",
                LightPath = "/Themes/Palettes/P10_MochaBrown_Light.xaml",
                DarkPath = "/Themes/Palettes/P10_MochaBrown_Dark.xaml"
            },
        };

        // ════════════════════════════ Public API ════════════════════════════

        public static IReadOnlyList<PaletteInfo> All => _registry;

        /// <summary>
        /// A linear search over the list. An id with no entry, such as an unknown integer cast to
        /// ThemePalette, yields Classic, so callers never receive null.
        /// </summary>
        public static PaletteInfo Get(ThemePalette id)
        {
            return _registry.FirstOrDefault(p => p.Id == id)
                ?? _registry[0]; // fallback للـ Classic
        }

        /// <summary>
        /// يميز ResourceDictionary الذي يمثل ثيم التطبيق (AppLight/AppDark أو palette) - يتحقق
        /// بالـ Source.OriginalString.
        /// </summary>
        private static bool IsThemeDictionary(System.Windows.ResourceDictionary d)
        {
            // A dictionary with no Source, such as one built in code, gives "" and is never
            // treated as a theme. Matching is by substring and ignores case, so
            // "/Themes/Palettes/P04_EmeraldForest_Dark.xaml" matches on "/Palettes/".
            var s = d?.Source?.OriginalString ?? "";
            return s.IndexOf("AppLight.xaml", StringComparison.OrdinalIgnoreCase) >= 0
                || s.IndexOf("AppDark.xaml", StringComparison.OrdinalIgnoreCase) >= 0
                || s.IndexOf("/Palettes/", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static void Swap(System.Collections.ObjectModel.Collection<System.Windows.ResourceDictionary> dicts, string targetPath)
        {
            // A null collection or an empty path leaves the resources untouched.
            if (dicts == null || string.IsNullOrEmpty(targetPath)) return;

            System.Windows.ResourceDictionary newDict;
            // Setting Source loads and parses the XAML at once, so a path that can't be resolved
            // or parsed throws here.
            try
            {
                newDict = new System.Windows.ResourceDictionary
                {
                    Source = new Uri(targetPath, UriKind.Relative)
                };
            }
            catch
            {
                try
                {
                    // The fallback is chosen by whether the failed path contains "Dark" anywhere.
                    // For example, ".../P05_SunsetAmber_Dark.xaml" falls back to AppDark.xaml and
                    // any other path to AppLight.xaml. If the fallback also fails, the current
                    // theme stays as it was.
                    var fb = targetPath.IndexOf("Dark", StringComparison.OrdinalIgnoreCase) >= 0
                        ? "/Themes/AppDark.xaml" : "/Themes/AppLight.xaml";
                    newDict = new System.Windows.ResourceDictionary { Source = new Uri(fb, UriKind.Relative) };
                }
                catch { return; }
            }

            // نُجمّد الفرش (SolidColorBrush) قبل دمجها
            FreezeAllFreezables(newDict);

            // Replacing at the same index keeps the theme's place in the merge order. This matters
            // because WPF takes a key from the last merged dictionary that defines it. Only the
            // first theme dictionary found is replaced.
            for (int i = 0; i < dicts.Count; i++)
            {
                if (IsThemeDictionary(dicts[i]))
                {
                    dicts[i] = newDict;
                    return;
                }
            }
            // With no theme dictionary present, the new one is appended, so it overrides
            // same-named keys in every earlier dictionary.
            dicts.Add(newDict);
        }

        /// <summary>
        /// يُجمّد جميع الـ SolidColorBrush/Freezable في القاموس للأداء والاتساق.
        /// </summary>
        private static void FreezeAllFreezables(System.Windows.ResourceDictionary dict)
        {
            if (dict == null) return;
            // One failure ends freezing for this dictionary, including its remaining keys and
            // merged children, but the swap still goes ahead.
            try
            {
                foreach (var key in dict.Keys)
                {
                    if (dict[key] is System.Windows.Freezable freezable &&
                        !freezable.IsFrozen && freezable.CanFreeze)
                    {
                        // A frozen resource becomes read-only and usable across threads, so code
                        // that later changes a theme brush in place gets an
                        // InvalidOperationException.
                        freezable.Freeze();
                    }
                }
                foreach (var merged in dict.MergedDictionaries)
                {
                    // Recursion reaches resources that a palette file pulls in through its own
                    // merged dictionaries.
                    FreezeAllFreezables(merged);
                }
            }
            catch (Exception) { /* لا توقف إذا فشل التجميد */ }
        }

        /// <summary>
        /// يطبّق الـ palette المختار حالياً + Light/Dark الحالي على التطبيق كله.
        /// </summary>
        public static void ApplyCurrent()
        {
            var current = ThemePaletteSelector.Current;
            var info = Get(current);
            // A My.Theme value of 1 selects the dark file, and any other value selects light.
            bool isDark = My.Theme == 1;
            ApplyToApp(info, isDark);
        }

        /// <summary>
        /// يطبّق palette + ثيم (Light/Dark) على Application.Current.Resources.
        /// يستبدل ResourceDictionary الثيم الموجود (AppLight أو AppDark أو أي palette
        /// من Themes/Palettes/) ويضع بدلاً منه الثيم المطلوب.
        /// </summary>
        public static void ApplyToApp(PaletteInfo palette, bool isDark)
        {
            // Without a running Application there is nothing to update and no event is raised.
            if (palette == null || Application.Current == null) return;

            string target = isDark ? palette.DarkPath : palette.LightPath;

            Swap(Application.Current.Resources.MergedDictionaries, target);

            // Published after Swap returns, even when Swap used a fallback or left the resources
            // unchanged. The payload is an anonymous object carrying the English name and the dark
            // flag.
            EventBus.Publish("theme.palette.changed", new { Name = palette.NameEn, IsDark = isDark });
        }

        /// <summary>
        /// يطبّق palette على نافذة معينة فقط (للـ preview، مثلاً ThemesWindow).
        /// يستبدل القاموس الديناميكي للثيم في Window.Resources.MergedDictionaries.
        /// </summary>
        public static void ApplyToWindow(Window window, PaletteInfo palette, bool isDark)
        {
            // Only this window's merged dictionaries change. Its elements look there before
            // application resources. No event is published, so other listeners aren't told about
            // the switch.
            if (window == null || palette == null) return;
            string target = isDark ? palette.DarkPath : palette.LightPath;
            Swap(window.Resources.MergedDictionaries, target);
        }
    }
}
