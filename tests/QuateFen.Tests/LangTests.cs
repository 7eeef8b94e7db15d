using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace QuateFen.Tests
{
    /// <summary>
    /// The shipped Arabic texts (Lang\ar.xaml, copied beside the program and so beside the tests).
    /// Loc itself reads them through WPF, which Mono lacks, so the file is read here as XML.
    /// </summary>
    public class LangTests
    {
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        /// <summary>Loc.F/PF keys and the number of arguments their callers pass.</summary>
        private static readonly Dictionary<string, int> FormatKeys = new Dictionary<string, int>
        {
            ["Ui.WelcomeWizard.Summary"] = 8,
            ["Msg.SalesCNewDesV3.SessionEndedSummary"] = 5,
            ["Msg.RepliesManagerWindow.TestMatchFound"] = 4,
            ["Ui.XPrinterSetup.OpFailedCode"] = 3,
            ["Msg.PayoutGuard.OverBalanceConfirm"] = 3,
            ["Ui.BillStateGuard.CashUnderpaid"] = 2,
            ["Print.Receipt.OrderNo"] = 1,
            ["Rpt.DiscountWithCurrency"] = 1,
        };

        /// <summary>
        /// Well-formed, every entry has a unique non-empty key, and the format texts hold exactly
        /// the placeholders their arguments fill. The discount label keeps its trailing space, since
        /// ReportLoc.ApplyCurrency matches it against the reports' element text as it is.
        /// </summary>
        [Fact]
        public void TheArabicTextsHaveUniqueKeysAndTheirCallersPlaceholders()
        {
            XDocument doc = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Lang", "ar.xaml"));
            Assert.Equal("ResourceDictionary", doc.Root.Name.LocalName);
            List<string> keys = doc.Root.Elements().Select(e => (string)e.Attribute(X + "Key")).ToList();
            Assert.True(keys.Count > 800, keys.Count + " entries");
            Assert.All(keys, k => Assert.False(string.IsNullOrWhiteSpace(k)));
            Assert.Empty(keys.GroupBy(k => k).Where(g => g.Count() > 1).Select(g => g.Key));

            Dictionary<string, string> text = doc.Root.Elements().ToDictionary(e => (string)e.Attribute(X + "Key"), e => e.Value);
            foreach (KeyValuePair<string, int> f in FormatKeys)
            {
                var used = Regex.Matches(text[f.Key], @"\{(\d+)(?:[,:][^}]*)?\}").Cast<Match>()
                    .Select(m => int.Parse(m.Groups[1].Value)).Distinct().OrderBy(i => i);
                Assert.Equal(Enumerable.Range(0, f.Value), used);
                string.Format(text[f.Key], Enumerable.Range(0, f.Value).Select(i => (object)i).ToArray());
            }
            Assert.Equal("الخصم: ", text["Rpt.DiscountAmount"]);
        }
    }
}
