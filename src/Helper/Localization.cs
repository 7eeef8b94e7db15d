/*
 * Loads per-language string tables from XAML resource dictionaries and serves lookups for two
 * independent languages, one for the screen and one for printing. Init reads the saved choice and
 * builds a dictionary for each language, merging the default Arabic file first and the chosen
 * language on top. It then swaps the UI dictionary into the application resources. T, F, P and PF
 * look up keys and fall back to the key itself, while Data and PData translate stored Arabic
 * values through "Data."-prefixed keys. The markup extensions and converters let XAML use these
 * lookups.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace QuateFen.Helper
{
    public static class Loc
    {
        public const string Default = "ar";

        /// <summary>
        /// These defaults hold until Init runs; Init replaces both with a supported code.
        /// </summary>
        public static string UiLanguage { get; private set; } = "ar";
        public static string PrintLanguage { get; private set; } = "ar";

        public static string NativeName(string lang)
        {
            string n;
            // Unknown codes come back unchanged, and null comes back as null.
            return NativeNames.TryGetValue(lang ?? "", out n) ? n : lang;
        }

        /// <summary>
        /// Only the default language and "ur" are treated as right-to-left.
        /// </summary>
        public static bool IsRtl(string lang) => lang == Default || lang == "ur";

        public static FlowDirection UiFlowDirection => IsRtl(UiLanguage) ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        public static FlowDirection PrintFlowDirection => IsRtl(PrintLanguage) ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        public static bool PrintIsRtl => IsRtl(PrintLanguage);

        public static string PrintFontFamily
        {
            get
            {
                if (PrintLanguage == "hi") return "Nirmala UI";
                return "Arial";
            }
        }

        /// <summary>
        /// Read from the saved profile on each access. A blank value or any load failure yields
        /// null, so CurrencyName falls back to the localized default.
        /// </summary>
        public static string CustomCurrency
        {
            get
            {
                try
                {
                    string c = ProfileManagment.Load_My()?.Currency;
                    return string.IsNullOrWhiteSpace(c) ? null : c.Trim();
                }
                catch { return null; }
            }
        }

        public static string CurrencyName(bool forPrint = false)
        {
            string c = CustomCurrency;
            if (c != null) return c;
            // forPrint uses the print-language lookup, so a printout can show the currency word in
            // a different language from the screen.
            return forPrint ? P("Ui.Profile.CurrencyPound") : T("Ui.Profile.CurrencyPound");
        }

        public static string LastLoadError { get; private set; }

        public static string LangDir => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Lang");

        private static string SettingsPath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "QuateFen", "language.txt");

        /// <summary>
        /// Parsed files are cached by language code. Failed loads are cached as null, so a missing
        /// file is not retried on later lookups.
        /// </summary>
        private static readonly Dictionary<string, ResourceDictionary> _files = new Dictionary<string, ResourceDictionary>();

        /// <summary>
        /// Explicit overrides win over the settings file, and both pass through Pick, so an
        /// unsupported code becomes the default. When the two languages match, one dictionary
        /// serves both.
        /// </summary>
        public static void Init(string uiOverride = null, string printOverride = null)
        {
            ReadSettings(out string ui, out string print);
            UiLanguage = Pick(uiOverride ?? ui);
            PrintLanguage = Pick(printOverride ?? print);
            _ui = Build(UiLanguage);
            _print = PrintLanguage == UiLanguage ? _ui : Build(PrintLanguage);

            Application app = Application.Current;
            if (app != null)
            {
                // Language dictionaries are recognized by their Lang.Code entry, so calling Init
                // again replaces the previous one instead of stacking another.
                foreach (ResourceDictionary old in app.Resources.MergedDictionaries
                    .Where(d => d.Contains("Lang.Code")).ToList())
                    app.Resources.MergedDictionaries.Remove(old);
                app.Resources.MergedDictionaries.Add(_ui);
            }
        }

        private static string Pick(string lang) => Supported.Contains(lang) ? lang : Default;

        /// <summary>
        /// The selected file is merged after the default file and takes precedence over it. Keys
        /// missing from the selected language therefore still resolve to the default text.
        /// </summary>
        private static ResourceDictionary Build(string lang)
        {
            ResourceDictionary d = new ResourceDictionary();
            ResourceDictionary ar = LoadFile(Default);
            if (ar != null) d.MergedDictionaries.Add(ar);
            if (lang != Default)
            {
                ResourceDictionary sel = LoadFile(lang);
                if (sel != null) d.MergedDictionaries.Add(sel);
            }

            // Lang.Code and Lang.FlowDirection are set on the outer dictionary, so XAML can read
            // them and Init can find this dictionary later.
            d["Lang.Code"] = lang;
            d["Lang.FlowDirection"] = IsRtl(lang) ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            return d;
        }

        private static ResourceDictionary LoadFile(string lang)
        {
            if (_files.TryGetValue(lang, out ResourceDictionary cached)) return cached;

            ResourceDictionary loaded = null;
            string path = Path.Combine(LangDir, lang + ".xaml");
            try
            {
                if (File.Exists(path))
                {
                    using (FileStream fs = File.OpenRead(path))
                        loaded = (ResourceDictionary)System.Windows.Markup.XamlReader.Load(fs);
                }
            }
            catch (Exception ex) { LastLoadError = lang + ".xaml: " + ex.Message; }

            // Only the default language has a fallback. If its file in the Lang folder is missing
            // or fails to parse, the copy embedded as an application resource is loaded instead.
            if (loaded == null && lang == Default)
            {
                try
                {
                    System.Windows.Resources.StreamResourceInfo si =
                        System.Windows.Application.GetResourceStream(
                            new Uri("pack://application:,,,/TORVIREL.SYSTEM;component/Lang/ar.xaml"));
                    if (si != null)
                        using (Stream st = si.Stream)
                            loaded = (ResourceDictionary)System.Windows.Markup.XamlReader.Load(st);
                }
                catch (Exception) { }
            }

            // The result is cached even when null, so LastLoadError records only the first failed
            // attempt for a language.
            _files[lang] = loaded;
            return loaded;
        }

        private static void ReadSettings(out string ui, out string print)
        {
            ui = Default; print = Default;
            try
            {
                if (!File.Exists(SettingsPath)) return;
                foreach (string line in File.ReadAllLines(SettingsPath))
                {
                    // The split is limited to two parts, so a value containing '=' keeps its
                    // remainder. Lines without '=' are skipped, and a later line overrides an
                    // earlier one.
                    string[] kv = line.Split(new char[] { '=' }, 2);
                    if (kv.Length != 2) continue;
                    string k = kv[0].Trim().ToLowerInvariant();
                    // Keys and values are lowercased, so "UI=EN" is read as ui=en.
                    string v = kv[1].Trim().ToLowerInvariant();
                    if (k == "ui") ui = v;
                    else if (k == "print") print = v;
                }
            }
            catch (Exception) { }
        }

        public static bool SaveChoice(string ui, string print)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath));
                // Both values pass through Pick before writing, so an unsupported code is stored
                // as the default.
                File.WriteAllLines(SettingsPath, new[] { "ui=" + Pick(ui), "print=" + Pick(print) });
                return true;
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Returns the saved choice as Init would apply it, without changing the active languages.
        /// </summary>
        public static void SavedChoice(out string ui, out string print)
        {
            ReadSettings(out ui, out print);
            ui = Pick(ui);
            print = Pick(print);
        }

        private static string Lookup(ResourceDictionary rd, string key)
        {
            // When the given dictionary is null, Init runs once if the UI dictionary is also
            // missing, and the UI dictionary is used instead. This is how P falls back when no
            // print dictionary exists.
            if (rd == null) { if (_ui == null) Init(); rd = _ui; }
            // A key whose value is not a string counts as missing.
            if (rd != null && rd.Contains(key) && rd[key] is string s) return s;
            return null;
        }

        /// <summary>
        /// A missing key returns the key itself, so an untranslated entry shows up on screen as its
        /// key name.
        /// </summary>
        public static string T(string key) => Lookup(_ui, key) ?? key;

        /// <summary>
        /// If the text has malformed placeholders, the arguments are appended after it, separated
        /// by spaces, instead of throwing; for example, "Paid {0" with 5 gives "Paid {0 5".
        /// </summary>
        public static string F(string key, params object[] args)
        {
            try { return string.Format(T(key), args); }
            catch (FormatException) { return T(key) + " " + string.Join(" ", args); }
        }

        /// <summary>
        /// The print lookup falls back to the UI language and then to the key.
        /// </summary>
        public static string P(string key) => Lookup(_print, key) ?? Lookup(_ui, key) ?? key;

        public static string PF(string key, params object[] args)
        {
            try { return string.Format(P(key), args); }
            catch (FormatException) { return P(key) + " " + string.Join(" ", args); }
        }

        /// <summary>
        /// The stored value is trimmed to form the key, but when no translation exists the original
        /// untrimmed value is returned. Null and empty values pass through unchanged.
        /// </summary>
        public static string Data(string storedArabic)
        {
            if (string.IsNullOrEmpty(storedArabic)) return storedArabic;
            return Lookup(_ui, "Data." + storedArabic.Trim()) ?? storedArabic;
        }

        public static string PData(string storedArabic)
        {
            if (string.IsNullOrEmpty(storedArabic)) return storedArabic;
            return Lookup(_print, "Data." + storedArabic.Trim())
                ?? Lookup(_ui, "Data." + storedArabic.Trim())
                ?? storedArabic;
        }

        /// <summary>
        /// Reads the default-language file directly, ignoring the active UI language. Returns null
        /// when the key is absent or its value is not a string.
        /// </summary>
        public static string Ar(string key)
        {
            ResourceDictionary ar = LoadFile(Default);
            if (ar == null || !ar.Contains(key)) return null;
            return ar[key] as string;
        }

        public static IEnumerable<string> KeysOf(string lang)
        {
            ResourceDictionary d = LoadFile(lang);
            return d != null ? d.Keys.OfType<string>() : Enumerable.Empty<string>();
        }

        private static ResourceDictionary _ui;
        private static ResourceDictionary _print;
        /// <summary>
        /// Pick accepts only these codes and maps anything else to the default.
        /// </summary>
        public static readonly string[] Supported = new[] { "ar", "en", "de", "ur", "hi", "fil" };
        private static readonly Dictionary<string, string> NativeNames = new Dictionary<string, string>
        {
            { "ar", "العربية" }, { "en", "English" }, { "de", "Deutsch" },
            { "ur", "اردو" }, { "hi", "हिन्दी" }, { "fil", "Filipino" }
        };
    }

    /// <summary>
    /// Resolves the key once, when the XAML is loaded, so text set this way does not follow a later
    /// language change unless the view is rebuilt.
    /// </summary>
    [MarkupExtensionReturnType(typeof(string))]
    public class TrExtension : MarkupExtension
    {
        public TrExtension() { }
        public TrExtension(string key) { Key = key; }
        [ConstructorArgument("key")] public string Key { get; set; }
        public override object ProvideValue(IServiceProvider serviceProvider) => Loc.T(Key);
    }

    /// <summary>
    /// Works one way only: non-string values pass through unchanged, and ConvertBack never writes
    /// to the source.
    /// </summary>
    public sealed class DataDisplayConverter : IValueConverter
    {
        public static readonly DataDisplayConverter Instance = new DataDisplayConverter();
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is string s ? Loc.Data(s) : value;
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => Binding.DoNothing;
    }

    public sealed class BalanceDisplayConverter : IValueConverter
    {
        public static readonly BalanceDisplayConverter Instance = new BalanceDisplayConverter();
        /// <summary>
        /// Lazily captures the text before the last run of whitespace and a final word that must be
        /// one of three fixed words. Only that word is translated, and the leading text keeps its
        /// original spacing.
        /// </summary>
        private static readonly Regex Tail = new Regex(@"^(.*?)(\s+)(له|عليه|لي)$");

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string s) || string.IsNullOrEmpty(s)) return value;
            string t = s.Trim();
            // Two fixed whole values are matched after trimming and translated as a unit. The
            // regex below runs on the untrimmed string, so trailing spaces prevent a suffix match.
            if (t == "صافى" || t == "صافي") return Loc.Data(t);
            Match m = Tail.Match(s);
            if (!m.Success) return s;
            return m.Groups[1].Value + m.Groups[2].Value + Loc.Data(m.Groups[3].Value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => Binding.DoNothing;
    }

    [MarkupExtensionReturnType(typeof(FlowDirection))]
    public class DirExtension : MarkupExtension
    {
        /// <summary>
        /// Like TrExtension, this is evaluated once when the XAML loads.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider) => Loc.UiFlowDirection;
    }
}
