using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Reporting.WinForms;
using QuateFen.Helper.Models;
using QuateFen.Reports;
using Xunit;

namespace QuateFen.Tests
{
    /// <summary>
    /// The shipped .rdlc files against what the program's callers pass them, through the report
    /// stand-in (which refuses undeclared names but cannot render), and ReportLoc's rewriting.
    /// </summary>
    public class ReportTests
    {
        /// <summary>
        /// Splits on single spaces, so each list below must use exactly one space between names.
        /// </summary>
        private static string[] P(string names) => names.Split(' ');

        /// <summary>
        /// Twenty names in print order; the first seventeen end at Total, so callers given Take(17)
        /// leave out Footer, OldTotal and RasedNow.
        /// </summary>
        private static readonly string[] Bill = P("Title Cmp_Name ImagePath Cmp_Address Cmp_City Cmp_Phone TaxNum Date BarCode To_Name To_Address To_Phone To_Email Paid Remain TotalAfterDis Total Footer OldTotal RasedNow");
        private static readonly string[] List = P("Title Cmp_Name ImagePath Cmp_Address Cmp_City Cmp_Phone Date BarCode To_Address Total Footer");
        private static readonly string[] Dated = P("Title Cmp_Name ImagePath Cmp_Address Cmp_City Cmp_Phone FromDate ToDate BarCode To_Address Total Footer");
        private static readonly string[] Pay = P("ImagePath TaxNum Date To_Name To_Address To_Phone Code Paid Cmp_City");
        private static readonly string[] Items = P("StoreName StoreID Address ImagePath BarCode Date");
        private static readonly string[] Store = P("StoreName StoreID Title Address ImagePath BarCode Date");
        private static readonly string[] Kashf = P("Title Name FromDate ToDate Date Phone Cmp_Name Cmp_Address Cmp_Phone ImagePath Return PaidReturn TotalBills PaidCust TotalPaid RasedNow");
        private static readonly string[] Dafter = P("Name DateFrom DateTo ToDate Date Phone Cmp_Name Cmp_Address Cmp_Phone ImagePath TotalSales TotalPu TotalRSales TotalRPu TotalExp PaidCust PaidSup");
        private static readonly string[] Tax = P("Cmp_Name Cmp_Address Cmp_City Cmp_Phone TaxNum Date To_Name To_Address To_Phone To_Email ImagePath BarCode");
        private static readonly string[] EndShift = P("Date ImagePath To_Address TotalSales TotalPu TotalExp StartRased RasedNow NumberShift ConvertRased");
        private static readonly string[] Shift = P("Cmp_Name Cmp_Address Cmp_City Cmp_Phone Date ImagePath SalesAmount PreAmount Expenses");

        /// <summary>Report -> the data set names and parameter names its callers in the code pass.</summary>
        private static readonly Dictionary<string, (string[] Sets, string[] Params)> Callers = new Dictionary<string, (string[], string[])>
        {
            ["BillA4"] = (P("DafterToDaysDS Returned"), Bill.Take(17).ToArray()),
            ["SalesAgle"] = (P("Sales"), Bill.Take(17).ToArray()),
            ["BillsA4"] = (P("DataSet1"), Bill),
            ["Bills8Cm"] = (P("DataSet1"), Bill),
            ["PuchasesBill"] = (P("Sales"), Bill),
            ["PuNewVersionA4"] = (P("Sales"), P("Cmp_Name ImagePath Cmp_Address Cmp_City Cmp_Phone TaxNum Date BarCode To_Name To_Address To_Phone To_Email Total TotalAfterDis OldTotal TotalAfterOld Installment TotalRemaning NameMandoub")),
            ["SalesNewVersion"] = (P("Sales"), P("Cmp_Name ImagePath Cmp_Address Cmp_City Cmp_Phone TaxNum Date To_Name To_Address To_Phone To_Email Total TotalAfterDis OldTotal TotalAfterOld Installment TotalRemaning Service VAT")),
            ["SalesWaiting2"] = (P("Sales"), P("Cmp_Name ImagePath Cmp_Address Cmp_City Cmp_Phone TaxNum Date To_Name To_Address To_Phone To_Email Total Notes")),
            ["Sales"] = (P("Sales"), Tax),
            ["Tax"] = (P("Sales Purchase"), Tax),
            ["DafterCustomer-8cm"] = (P("Sales Purchase"), Tax),
            ["DafterA4"] = (P("DafterToDaysDS"), Dafter),
            ["Dafter8Cm"] = (P("DafterToDaysDS"), Dafter),
            ["kashf8Cm"] = (P("DafterToDaysDS"), Kashf),
            ["kashfDetailsA4"] = (P("DataSet1 DataSet2 DataSet3"), Kashf),
            ["kashfDetails8Cm"] = (P("DataSet1 DataSet2 DataSet3"), Kashf),
            ["Payment"] = (P("Sales"), Pay),
            ["PaymentA4"] = (P("Sales"), Pay),
            ["RasedA4"] = (P("DataSet1"), List),
            ["Rased8Cm"] = (P("DataSet1"), List),
            ["StoragesA4"] = (P("DataSet1"), List),
            ["Storages8Cm"] = (P("DataSet1"), List),
            ["ExpensesA4"] = (P("DataSet1"), Dated),
            ["Expenses8Cm"] = (P("DataSet1"), Dated),
            ["FixedAssetsA4"] = (P("DataSet1"), Dated),
            ["FixedAssets8CM"] = (P("DataSet1"), Dated),
            ["ItemsReportA4"] = (P("Sales"), Items),
            ["ItemsReport8cm"] = (P("Sales"), Items),
            ["StoreReportA4"] = (P("Sales"), Store),
            ["StoreReport-8cm"] = (P("Sales"), Store),
            ["ReportEndShift"] = (P("SalesWaiting"), EndShift),
            ["ReportEndShiftA4"] = (P("SalesWaiting"), EndShift),
            ["ShiftA4"] = (P("Shift"), Shift),
            ["Shift8CM2"] = (P("Shift"), Shift),
            ["topSales"] = (P("DataSet1"), P("Title To_Address Cmp_Name ImagePath Cmp_Address Date Total Paid")),
        };

        /// <summary>
        /// Reports sits beside the test binaries, so the .rdlc files must be copied to the output
        /// folder for both the listing and the loads below.
        /// </summary>
        private static string ReportsDir => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Reports");

        /// <summary>
        /// Every shipped report is well-formed RDL and, loaded through RDCLDirectPrint (ReportLoc,
        /// the Arabic path: the file as it is), takes its callers' data sets and parameters; Print
        /// then gets as far as rendering, which the stand-in does not have.
        /// </summary>
        [Fact]
        public void EveryReport_TakesWhatItsCallersPass()
        {
            // Both sides are sorted by name, so the comparison fails on a shipped report with no
            // Callers entry, or an entry with no file, whatever order the directory lists them in.
            var shipped = Directory.GetFiles(ReportsDir, "*.rdlc").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n).ToList();
            Assert.Equal(Callers.Keys.OrderBy(n => n), shipped);

            // RDCLDirectPrint is handed only the file name, so the working directory is moved to
            // the binaries folder for the loop; the finally puts the old one back for the rest of
            // the process.
            string before = Environment.CurrentDirectory;
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            try
            {
                foreach (var report in Callers)
                {
                    XDocument rdl = XDocument.Load(Path.Combine(ReportsDir, report.Key + ".rdlc"));
                    // Every report must declare the 2008/01 RDL schema namespace, the same one the
                    // ReportLoc test reads elements under.
                    Assert.Equal("http://schemas.microsoft.com/sqlserver/reporting/2008/01/reportdefinition", rdl.Root.Name.NamespaceName);

                    var sets = report.Value.Sets.Select(s => new DataSetRDLCPrint { DSName = s, Data = new object[0] }).ToList();
                    var print = new RDCLDirectPrint(report.Key + ".rdlc", sets, report.Value.Params.Select(p => new ReportParameter(p, "1")).ToArray());
                    var refused = Assert.Throws<NotSupportedException>(() => print.Print());
                    Assert.Contains("rendering is not available", refused.Message);
                }
            }
            finally
            {
                Environment.CurrentDirectory = before;
            }
        }

        [Fact]
        public void Stub_RefusesNamesTheReportDoesNotDeclare()
        {
            // Payment declares neither Cmp_Name nor a DataSet1 and needs a Sales data set, so each
            // step below triggers a different refusal.
            var report = new LocalReport { ReportPath = Path.Combine(ReportsDir, "Payment.rdlc") };
            // Parameters are checked as soon as they are set; data sources are checked only when
            // Render runs.
            var parameter = Assert.Throws<InvalidOperationException>(() => report.SetParameters(new[] { new ReportParameter("Cmp_Name", "x") }));
            Assert.Contains("'Cmp_Name'", parameter.Message);

            report.DataSources.Add(new ReportDataSource("DataSet1", new object[0]));
            var dataSet = Assert.Throws<InvalidOperationException>(() => report.Render("PDF", ""));
            Assert.Contains("'DataSet1'", dataSet.Message);

            report.DataSources.Clear();
            // With no sources at all, Render names the required data set that was not supplied.
            var missing = Assert.Throws<InvalidOperationException>(() => report.Render("PDF", ""));
            Assert.Contains("'Sales'", missing.Message);
        }

        /// <summary>
        /// An 8in-wide page with one right-to-left textbox at 1in (2in wide) and one table at
        /// 2.54cm (7.62cm wide), in the same namespace as the shipped reports.
        /// </summary>
        private const string Small =
            "<Report xmlns=\"http://schemas.microsoft.com/sqlserver/reporting/2008/01/reportdefinition\"><Width>8in</Width><Body><ReportItems>"
            + "<Textbox Name=\"Label\"><Paragraphs><Paragraph><TextRuns><TextRun><Value>Net: </Value></TextRun><TextRun><Value>=Parameters!Total.Value</Value></TextRun></TextRuns>"
            + "<Style><TextAlign>Right</TextAlign></Style></Paragraph></Paragraphs><Left>1in</Left><Width>2in</Width><Style><Direction>RTL</Direction></Style></Textbox>"
            + "<Tablix Name=\"Table\"><Left>2.54cm</Left><Width>7.62cm</Width></Tablix>"
            + "</ReportItems></Body></Report>";

        /// <summary>
        /// An Arabic layout printed in English is mirrored: positions (in their own unit), table
        /// direction, alignment and text direction, and the Language. Urdu stays right to left.
        /// The label here is not Arabic: translating Arabic labels, like ApplyCurrency, reads the
        /// language resources (WPF ResourceDictionary), which do not load under Mono.
        /// </summary>
        [Fact]
        public void ReportLoc_MirrorsAnArabicLayout_ForALeftToRightLanguage()
        {
            XNamespace ns = "http://schemas.microsoft.com/sqlserver/reporting/2008/01/reportdefinition";
            XDocument en = XDocument.Parse(ReportLoc.Transform(Small, "en"));
            // Mirroring keeps each unit: 8in − 1in − 2in = 5in, and since 8in = 20.32cm, 20.32 −
            // 2.54 − 7.62 = 10.16cm.
            Assert.Equal(new[] { "5in", "10.16cm" }, en.Descendants(ns + "Left").Select(l => l.Value));
            // The English output holds exactly one LayoutDirection element, set to RTL, though the
            // input had none.
            Assert.Equal("RTL", (string)en.Descendants(ns + "LayoutDirection").Single());
            // Right alignment flips to Left, and the RTL text direction flips to LTR.
            Assert.Equal("Left", (string)en.Descendants(ns + "TextAlign").Single());
            Assert.Equal("LTR", (string)en.Descendants(ns + "Direction").Single());
            Assert.Equal("en-US", (string)en.Root.Element(ns + "Language"));

            XDocument ur = XDocument.Parse(ReportLoc.Transform(Small, "ur"));
            // Urdu reads right to left like the source, so the positions come back unmirrored and
            // only the Language changes.
            Assert.Equal(new[] { "1in", "2.54cm" }, ur.Descendants(ns + "Left").Select(l => l.Value));
            Assert.Equal("ur-PK", (string)ur.Root.Element(ns + "Language"));
        }
    }
}
