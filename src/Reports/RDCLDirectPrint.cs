using Microsoft.Reporting.WinForms;
using QuateFen.Helper.Models;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Text;

namespace QuateFen.Reports
{
    /// <summary>
    /// Prints a report straight to a printer, without a preview: the report is rendered to EMF
    /// pages and each page is drawn on a PrintDocument.
    /// </summary>
    public class RDCLDirectPrint
    {
        /// <summary>
        /// The printer every report prints to until it is set again; empty or null means the
        /// system's default printer.
        /// </summary>
        public static string PrinterName { get; set; } = "";

        private readonly LocalReport report = new LocalReport();
        private readonly List<Stream> pages = new List<Stream>();
        private int current;

        /// <summary>One data set: DSName must be a data set name declared in the report.</summary>
        public RDCLDirectPrint(string ReportName, string DSName, object data, ReportParameter[] param)
            : this(ReportName, new List<DataSetRDLCPrint> { new DataSetRDLCPrint { DSName = DSName, Data = data } }, param)
        {
        }

        /// <summary>
        /// Several data sets, each named as in the report. The report is loaded through ReportLoc,
        /// so it comes out in the current print language and currency; parameters are set after
        /// loading because the definition must be in place first.
        /// </summary>
        public RDCLDirectPrint(string ReportName, List<DataSetRDLCPrint> dataSets, ReportParameter[] param)
        {
            foreach (DataSetRDLCPrint set in dataSets)
            {
                report.DataSources.Add(new ReportDataSource(set.DSName, set.Data));
            }
            report.EnableExternalImages = true;
            ReportLoc.Load(report, ReportName);
            report.SetParameters(param);
        }

        /// <summary>
        /// Renders every page at the report's own page size, then prints them in one job on
        /// PrinterName. A printer name that is not installed throws InvalidPrinterException.
        /// </summary>
        public void Print()
        {
            try
            {
                Warning[] warnings;
                report.Render("Image", "<DeviceInfo><OutputFormat>EMF</OutputFormat></DeviceInfo>", CreateStream, out warnings);
                if (pages.Count == 0)
                {
                    return;
                }
                foreach (Stream page in pages)
                {
                    page.Position = 0;
                }
                current = 0;
                using (PrintDocument document = new PrintDocument())
                {
                    if (!string.IsNullOrEmpty(PrinterName))
                    {
                        document.PrinterSettings.PrinterName = PrinterName;
                    }
                    document.PrintPage += PrintPage;
                    document.Print();
                }
            }
            finally
            {
                foreach (Stream page in pages)
                {
                    page.Dispose();
                }
                pages.Clear();
            }
        }

        private Stream CreateStream(string name, string extension, Encoding encoding, string mimeType, bool willSeek)
        {
            Stream page = new MemoryStream();
            pages.Add(page);
            return page;
        }

        /// <summary>
        /// Draws one EMF page at its own size, so an 8 cm receipt stays 8 cm wide whatever paper the
        /// printer reports; the printer's hard margins are taken off so the page starts at the
        /// sheet's corner (the report carries its own margins).
        /// </summary>
        private void PrintPage(object sender, PrintPageEventArgs ev)
        {
            using (Metafile page = new Metafile(pages[current]))
            {
                ev.Graphics.DrawImage(page, -ev.PageSettings.HardMarginX, -ev.PageSettings.HardMarginY);
            }
            current++;
            ev.HasMorePages = current < pages.Count;
        }
    }
}
