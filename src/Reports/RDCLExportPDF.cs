/*
 * Loads RDLC report definitions in the current print language and writes the rendered result to
 * PDF. RDCLExportPDF binds one named data source to a ReportViewer, passes the report to
 * ReportLoc.Load, then sets the parameters; SavePDF renders the PDF bytes to a file. ReportLoc
 * reads the print language and custom currency from Loc. Arabic with no currency loads the file by
 * path; any other language goes through Transform, which mirrors the layout and translates static
 * Arabic labels using cached reverse lookups. A currency rewrites the discount label. PrintMirror
 * applies the same mirroring to direct GDI+ drawing.
 */
using Microsoft.Reporting.WinForms;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Security;
using System.Text;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Linq;
using QuateFen.Helper;

namespace QuateFen.Reports
{
    public class RDCLExportPDF
    {
        private LocalReport report;

        /// <summary>
        /// Each exporter owns its own viewer, so the data source and parameters set in the
        /// constructor belong to this instance only.
        /// </summary>
        ReportViewer _ReportView = new ReportViewer();
        /// <summary>
        /// The data source is bound and the definition loaded before SetParameters, because
        /// parameters are checked against the loaded definition. EnableExternalImages lets image
        /// items that point outside the report render.
        /// </summary>
        public RDCLExportPDF(string ReportName, string DSName, object data, ReportParameter[] param)
        {
            _ReportView.LocalReport.DataSources.Clear();
            _ReportView.LocalReport.DataSources.Add(new ReportDataSource(DSName, data));
            _ReportView.LocalReport.EnableExternalImages = true;
            ReportLoc.Load(_ReportView.LocalReport, ReportName);
            _ReportView.LocalReport.SetParameters(param);
            _ReportView.SetDisplayMode(DisplayMode.PrintLayout);
            _ReportView.Refresh();
            _ReportView.RefreshReport();
        }

        /// <summary>
        /// Renders with empty device info; FileMode.Create replaces any existing file at savePath.
        /// </summary>
        public void SavePDF(string savePath)
        {
            byte[] bytes = _ReportView.LocalReport.Render("PDF", "");
            using (FileStream fs = new FileStream(savePath, FileMode.Create))
            {
                fs.Write(bytes, 0, bytes.Length);
            }
        }
    }

    public static class ReportLoc
    {
        private static readonly XNamespace Rd2016 = "http://schemas.microsoft.com/sqlserver/reporting/2016/01/reportdefinition";

        private static readonly Regex Arabic = new Regex("[؀-ۿ]");
        /// <summary>
        /// Parses an RDL size: an optional minus sign, a decimal number and an optional unit. For
        /// example, "2.5cm" gives 2.5 and cm, while "3" has no unit and is read as inches.
        /// </summary>
        private static readonly Regex Size = new Regex(@"^\s*(-?[0-9]*\.?[0-9]+)\s*(in|cm|mm|pt|pc)?\s*$", RegexOptions.IgnoreCase);

        // Arabic labels that had no report resource.
        public static readonly HashSet<string> Missing = new HashSet<string>();

        /// <summary>
        /// Maps a print language code to the culture written into the report's Language element;
        /// every other code, including ar, falls to ar-EG.
        /// </summary>
        private static string CultureFor(string lang)
        {
            switch (lang)
            {
                case "en":
                    return "en-US";
                case "de":
                    return "de-DE";
                case "ur":
                    return "ur-PK";
                case "hi":
                    return "hi-IN";
                case "fil":
                    return "fil-PH";
                default:
                    return "ar-EG";
            }
        }

        /// <summary>
        /// Built on first use and kept for the process lifetime. They map Arabic text to resource
        /// keys and the translation is fetched per call, so they stay valid when the print language
        /// changes.
        /// </summary>
        private static Dictionary<string, string> _labelKeys;
        private static Dictionary<string, string> _looseKeys;

        public static string SourcePath(string reportName) => Path.Combine(Directory.GetCurrentDirectory(), "Reports", reportName);

        public static void Load(LocalReport report, string reportName)
        {
            string path = SourcePath(reportName);
            string lang = Loc.PrintLanguage;
            string currency = Loc.CustomCurrency;
            if (lang == "ar" && currency == null)
            {
                report.ReportPath = path;
                return;
            }
            try
            {
                // Arabic with a currency skips Transform and only has its label rewritten; other
                // languages are transformed first, so the currency step then matches translated
                // text.
                string rdl = lang == "ar" ? File.ReadAllText(path) : Transform(File.ReadAllText(path), lang);
                if (currency != null)
                {
                    rdl = ApplyCurrency(rdl, lang, currency);
                }
                // Loading from a string replaces any path; the catch below also covers file read
                // and XML parse errors from the lines above.
                using (StringReader r = new StringReader(rdl))
                {
                    report.LoadReportDefinition(r);
                }
            }
            catch (Exception)
            {
                // A report opening in Arabic beats it failing to open at all.
                report.ReportPath = path;
            }
        }

        /// <summary>
        /// Replaces only element text equal to the whole discount label, matched between &gt; and
        /// &lt;. Both strings are XML-escaped because the definition is raw XML text, where an
        /// ampersand appears as &amp;amp;.
        /// </summary>
        public static string ApplyCurrency(string rdl, string lang, string currency)
        {
            string field = lang == "ar" ? Loc.Ar("Rpt.DiscountAmount") : Loc.P("Rpt.DiscountAmount");
            if (string.IsNullOrEmpty(field))
            {
                return rdl;
            }
            string styled = SecurityElement.Escape(Loc.PF("Rpt.DiscountWithCurrency", currency));
            return rdl.Replace(">" + SecurityElement.Escape(field) + "<", ">" + styled + "<");
        }

        public static string Transform(string rdl, string lang)
        {
            // Whitespace is preserved so text runs keep their spacing, and the namespace comes
            // from the root, so any report schema version works.
            XDocument doc = XDocument.Parse(rdl, LoadOptions.PreserveWhitespace);
            XNamespace ns = doc.Root.Name.Namespace;
            // Only left-to-right languages are mirrored; a right-to-left print language other than
            // Arabic keeps the Arabic layout but still has its labels translated below.
            bool mirror = !Loc.IsRtl(lang);
            foreach (XElement section in doc.Descendants(ns + "ReportSection"))
            {
                // A missing or unparsable width yields 0, which skips mirroring for that section.
                double width = Inches((string)section.Element(ns + "Width"));
                if (mirror && width > 0)
                {
                    foreach (XElement region in new[] { section.Element(ns + "Body"), section.Element(ns + "Page")?.Element(ns + "PageHeader"), section.Element(ns + "Page")?.Element(ns + "PageFooter") })
                    {
                        if (region != null)
                        {
                            MirrorItems(region.Element(ns + "ReportItems"), width, ns);
                        }
                    }
                }
            }
            if (mirror && !doc.Descendants(ns + "ReportSection").Any())
            {
                // Definition without report sections: the width sits on the root.
                double paper = Inches((string)doc.Root.Element(ns + "Width"));
                foreach (string region in new[] { "Body", "PageHeader", "PageFooter" })
                {
                    XElement node = doc.Root.Element(ns + region);
                    if (node != null && paper > 0)
                    {
                        MirrorItems(node.Element(ns + "ReportItems"), paper, ns);
                    }
                }
            }
            if (mirror)
            {
                foreach (XElement tablix in doc.Descendants(ns + "Tablix"))
                {
                    XElement direction = tablix.Element(ns + "LayoutDirection");
                    // A Tablix with no LayoutDirection counts as LTR: missing or LTR becomes RTL,
                    // RTL becomes LTR, and a missing element is added rather than edited.
                    string next = (direction == null ? "LTR" : direction.Value) == "RTL" ? "LTR" : "RTL";
                    if (direction == null)
                    {
                        tablix.Add(new XElement(ns + "LayoutDirection", next));
                    }
                    else
                    {
                        direction.Value = next;
                    }
                }
            }
            if (mirror)
            {
                // Only Left and Right swap; Center, General and expression values are unchanged.
                foreach (XElement align in doc.Descendants(ns + "TextAlign"))
                {
                    if (align.Value == "Right")
                    {
                        align.Value = "Left";
                    }
                    else if (align.Value == "Left")
                    {
                        align.Value = "Right";
                    }
                }
                foreach (XElement direction in doc.Descendants(ns + "Direction"))
                {
                    if (direction.Value == "RTL")
                    {
                        direction.Value = "LTR";
                    }
                }
            }
            // Static Arabic text runs only; expressions are left alone.
            foreach (XElement value in doc.Descendants(ns + "Value"))
            {
                string text = value.Value;
                // Skips empty values, expressions starting with =, text with no Arabic character,
                // and Value elements that are not direct children of a TextRun, such as parameter
                // or query values.
                if (string.IsNullOrEmpty(text) || text.StartsWith("=", StringComparison.Ordinal) || !Arabic.IsMatch(text) || value.Parent == null || value.Parent.Name != ns + "TextRun")
                {
                    continue;
                }
                value.Value = TranslateLabel(text);
            }
            // Measure and wrap in the print language.
            doc.Root.SetElementValue(ns + "Language", CultureFor(lang));
            // XDocument.ToString drops the XML declaration, so it is written back in front;
            // DisableFormatting keeps the preserved whitespace.
            return doc.Declaration == null ? doc.ToString(SaveOptions.DisableFormatting) : doc.Declaration + Environment.NewLine + doc.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>Translates a static Arabic label by looking up the report resource whose Arabic text
        /// matches it; a label without a resource stays Arabic and is recorded in Missing.</summary>
        public static string TranslateLabel(string arabic)
        {
            // Three lookups run from strictest to loosest: the trimmed text, then the text without
            // surrounding colons, spaces and no-break spaces, then its folded form.
            Dictionary<string, string> keys = LabelKeys();
            string trimmed = arabic.Trim();
            bool colonSuffix = trimmed.StartsWith(":", StringComparison.Ordinal) || trimmed.EndsWith(":", StringComparison.Ordinal);
            string core = trimmed.Trim(':', ' ', '\u00A0');
            string key;
            if (!keys.TryGetValue(trimmed, out key) && !keys.TryGetValue(core, out key) && !LooseKeys().TryGetValue(Loose(core), out key))
            {
                // Missing is shared static state, so additions are locked; the colon-free core is
                // recorded, while the original untrimmed text is returned.
                lock (Missing)
                {
                    Missing.Add(core);
                }
                return arabic;
            }
            string label = Loc.P(key);
            // A colon is restored only if it was stripped to find the key. For "X:" where only "X"
            // is a resource, a trailing colon is added unless the translation already ends in one;
            // if "X:" itself is a resource, its translation is used as it is.
            if (colonSuffix && !keys.ContainsKey(trimmed) && !label.EndsWith(":", StringComparison.Ordinal))
            {
                label += ":";
            }
            return label;
        }

        /// <summary>Diacritic- and hamza-blind Arabic folding for the last-chance translation lookup.</summary>
        private static Dictionary<string, string> LooseKeys()
        {
            if (_looseKeys != null)
            {
                return _looseKeys;
            }
            Dictionary<string, string> map = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (KeyValuePair<string, string> entry in LabelKeys())
            {
                string loose = Loose(entry.Key);
                // When two Arabic texts fold to the same form, the one enumerated first from
                // LabelKeys keeps the entry.
                if (!map.ContainsKey(loose))
                {
                    map[loose] = entry.Value;
                }
            }
            _looseKeys = map;
            return map;
        }

        private static string Loose(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return s;
            }
            StringBuilder sb = new StringBuilder(s.Length);
            string t = s.Trim();
            for (int i = 0; i < t.Length; i++)
            {
                char c = t[i];
                // Drops tatweel and the short-vowel marks U+064B to U+0652, so vowelled and
                // unvowelled spellings compare equal.
                if (c == '\u0640' || (c >= '\u064B' && c <= '\u0652'))
                {
                    continue;
                }
                // Hamza seats (أ إ آ) fold into bare alef; alef-maksura into ya; taa-marbuta into ha.
                if (c == '\u0623' || c == '\u0625' || c == '\u0622')
                {
                    c = '\u0627';
                }
                else if (c == '\u0649')
                {
                    c = '\u064A';
                }
                else if (c == '\u0629')
                {
                    c = '\u0647';
                }
                // Each whitespace run becomes one space, so a tab followed by two spaces between
                // words folds to a single space.
                if (char.IsWhiteSpace(c))
                {
                    if (sb.Length > 0 && sb[sb.Length - 1] == ' ')
                    {
                        continue;
                    }
                    c = ' ';
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        private static Dictionary<string, string> LabelKeys()
        {
            if (_labelKeys != null)
            {
                return _labelKeys;
            }
            Dictionary<string, string> map = new Dictionary<string, string>(StringComparer.Ordinal);
            // Only Arabic resources whose keys start with Rpt. are used, mapping trimmed Arabic
            // text to its key; blank texts are skipped.
            foreach (string key in Loc.KeysOf("ar").Where(k => k.StartsWith("Rpt.", StringComparison.Ordinal)))
            {
                string value = Loc.Ar(key);
                if (!string.IsNullOrWhiteSpace(value) && !map.ContainsKey(value.Trim()))
                {
                    // First resource wins.
                    map[value.Trim()] = key;
                }
            }
            return _labelKeys = map;
        }

        /// <summary>
        /// Sets each item's Left to containerWidth - Left - Width, clamped at 0 and written in the
        /// item's own unit. In an 8in container, Left 2.54cm with Width 1in becomes 6 inches,
        /// written as 15.24cm.
        /// </summary>
        private static void MirrorItems(XElement reportItems, double containerWidth, XNamespace ns)
        {
            if (reportItems == null)
            {
                return;
            }
            foreach (XElement item in reportItems.Elements())
            {
                XElement left = item.Element(ns + "Left");
                XElement width = item.Element(ns + "Width");
                double itemWidth = width == null ? 0 : Inches(width.Value);
                if (left != null)
                {
                    double x = Inches(left.Value);
                    double mirrored = containerWidth - x - Math.Max(0, itemWidth);
                    if (mirrored < 0)
                    {
                        mirrored = 0;
                    }
                    left.Value = Format(mirrored, Unit(left.Value));
                }
                else if (width != null)
                {
                    double mirrored = Math.Max(0, containerWidth - itemWidth);
                    width.AddBeforeSelf(new XElement(ns + "Left", Format(mirrored, Unit(width.Value))));
                }
                // Children of a rectangle are positioned relative to it, so they are mirrored
                // within the rectangle's own width.
                if (item.Name == ns + "Rectangle" && itemWidth > 0)
                {
                    MirrorItems(item.Element(ns + "ReportItems"), itemWidth, ns);
                }
            }
        }

        private static string Unit(string s)
        {
            Match m = Size.Match(s ?? "");
            return m.Success && m.Groups[2].Success ? m.Groups[2].Value.ToLowerInvariant() : "in";
        }

        /// <summary>
        /// Returns 0 for null or unparsable text; conversions use 2.54 cm, 25.4 mm, 72 pt and 6 pc
        /// per inch, so "72pt" gives 1.
        /// </summary>
        internal static double Inches(string s)
        {
            Match m = Size.Match(s ?? "");
            if (!m.Success)
            {
                return 0;
            }
            double v = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            switch (m.Groups[2].Success ? m.Groups[2].Value.ToLowerInvariant() : "in")
            {
                case "cm":
                    return v / 2.54;
                case "mm":
                    return v / 25.4;
                case "pt":
                    return v / 72;
                case "pc":
                    return v / 6;
                default:
                    return v;
            }
        }

        /// <summary>
        /// Inverse of Inches. Rounding to five places with the invariant culture keeps a dot as the
        /// separator on any system locale, and trailing zeros drop, so 5.0 inches becomes "5in".
        /// </summary>
        private static string Format(double inches, string unit)
        {
            double v;
            switch (unit)
            {
                case "cm":
                    v = inches * 2.54;
                    break;
                case "mm":
                    v = inches * 25.4;
                    break;
                case "pt":
                    v = inches * 72;
                    break;
                case "pc":
                    v = inches * 6;
                    break;
                default:
                    v = inches;
                    break;
            }
            return Math.Round(v, 5).ToString("0.#####", CultureInfo.InvariantCulture) + unit;
        }
    }

    /// <summary>Drawing helpers that mirror horizontal positions and text alignment inside a printable
    /// area when the print language is not right-to-left.</summary>
    public sealed class PrintMirror
    {
        private readonly float _left;
        private readonly float _width;

        public bool Rtl { get; }

        /// <summary>
        /// Reads Loc.PrintIsRtl once at construction; a later print language change does not affect
        /// an existing instance.
        /// </summary>
        public PrintMirror(float left, float width) : this(left, width, Loc.PrintIsRtl)
        {
        }

        public PrintMirror(float left, float width, bool rtl)
        {
            _left = left;
            _width = width;
            Rtl = rtl;
        }

        /// <summary>
        /// Reflects x across the area's centre as 2*left + width - x - w. With left 50, width 700,
        /// x 60 and w 100 this gives 640, ending 10 short of the right edge 750, just as the item
        /// began 10 from the left edge.
        /// </summary>
        public float X(float x, float w)
        {
            if (Rtl)
            {
                return x;
            }
            return _left + _left + _width - x - w;
        }

        public RectangleF R(float x, float y, float w, float h)
        {
            return new RectangleF(X(x, w), y, w, h);
        }

        public StringAlignment A(StringAlignment a)
        {
            if (Rtl)
            {
                return a;
            }
            return Swap(a);
        }

        /// <summary>
        /// The alignment names a physical side of the right-to-left design. Under
        /// DirectionRightToLeft, GDI+ treats Near as the right edge, so swapping keeps text on that
        /// side while setting the reading order. Without the flag, A moves it to the opposite side
        /// to match the mirrored layout.
        /// </summary>
        public StringFormat F(StringAlignment a, StringAlignment line = StringAlignment.Near)
        {
            if (Rtl)
            {
                return new StringFormat(StringFormatFlags.DirectionRightToLeft) { Alignment = Swap(a), LineAlignment = line };
            }
            return new StringFormat { Alignment = A(a), LineAlignment = line };
        }

        private static StringAlignment Swap(StringAlignment a)
        {
            switch (a)
            {
                case StringAlignment.Far:
                    return StringAlignment.Near;
                case StringAlignment.Near:
                    return StringAlignment.Far;
                default:
                    return a;
            }
        }

        public StringFormat Center()
        {
            return F(StringAlignment.Center, StringAlignment.Near);
        }

        /// <summary>
        /// Creates a new Font in the print font family on every call; the caller owns it and must
        /// dispose it, as with the StringFormat objects from F.
        /// </summary>
        public static System.Drawing.Font Font(float size, FontStyle style)
        {
            return new System.Drawing.Font(Loc.PrintFontFamily, size, style);
        }
    }
}
