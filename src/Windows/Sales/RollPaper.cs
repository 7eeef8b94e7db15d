using QuateFen.Helper;
using QuateFen.Reports;
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;

namespace QuateFen.Windows.Sales
{
    /// <summary>
    /// What the kitchen ticket and the cashier's receipt share: 80 mm roll paper printed as one
    /// page as long as what is drawn, wrapped text in the Arabic layout mirrored by PrintMirror,
    /// and the order number.
    /// </summary>
    internal static class RollPaper
    {
        /// <summary>80 mm in hundredths of an inch, the unit of PaperSize and of the page graphics.</summary>
        public const int PaperWidth = 315;
        /// <summary>The usual printable width of an 80 mm head (72 mm).</summary>
        public const float PrintableWidth = 283;
        public const float Side = 6;

        /// <summary>
        /// Prints copies separate jobs, so a cutter cuts each. layout draws the page top to bottom
        /// and returns its height, drawing only when told to, so the same code measures the page
        /// first. The bill or held order is already saved when this prints, so a spooler error is
        /// reported and logged under source, never thrown back into the cashier.
        /// </summary>
        public static void Print(string documentName, string printer, int copies, Func<Graphics, bool, float> layout, string source)
        {
            try
            {
                for (int i = 0; i < copies; i++)
                {
                    using (PrintDocument pd = NewDocument(documentName, printer, layout))
                    {
                        pd.Print();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Write(ex, source);
                System.Windows.Forms.MessageBox.Show(Loc.F("Msg.Printing.PrintFailed", printer, ex.Message),
                    Loc.T("Msg.Common.Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        private static PrintDocument NewDocument(string documentName, string printer, Func<Graphics, bool, float> layout)
        {
            PrintDocument pd = new PrintDocument();
            pd.DocumentName = documentName;
            pd.PrinterSettings.PrinterName = printer;
            pd.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
            // One page as long as the ticket: measured first with the printer's own metrics.
            pd.DefaultPageSettings.PaperSize = new PaperSize("Custom80mm", PaperWidth, PageHeight(pd, layout));
            pd.PrintPage += (s, e) =>
            {
                layout(e.Graphics, true);
                e.HasMorePages = false;
            };
            return pd;
        }

        private static int PageHeight(PrintDocument pd, Func<Graphics, bool, float> layout)
        {
            try
            {
                using (Graphics g = pd.PrinterSettings.CreateMeasurementGraphics(pd.DefaultPageSettings))
                {
                    return (int)Math.Ceiling(layout(g, false));
                }
            }
            catch (Exception)
            {
                // A driver that cannot measure gets an A4-long page.
                return 1169;
            }
        }

        /// <summary>Draws wrapped text in a column of the Arabic layout and returns its height.</summary>
        public static float Text(Graphics g, PrintMirror m, bool draw, string text, Font font, float x, float w, StringAlignment align, float y)
        {
            if (string.IsNullOrEmpty(text)) return 0;
            using (StringFormat f = m.F(align))
            {
                float h = g.MeasureString(text, font, new SizeF(w, 10000), f).Height;
                if (draw) g.DrawString(text, font, Brushes.Black, m.R(x, y, w, h), f);
                return h;
            }
        }

        public static float Rule(Graphics g, bool draw, Pen pen, float y)
        {
            if (draw) g.DrawLine(pen, Side, y + 3, PrintableWidth - Side, y + 3);
            return 6;
        }

        /// <summary>
        /// The order number is the count of Count_IDs rows, one of which the cashier issues just
        /// before printing, as the A4 bill counts them: the shift's end deletes the rows, so the
        /// numbering restarts (the AUTOINCREMENT key would keep climbing); 0 when it cannot be read.
        /// </summary>
        public static int LastOrderNo()
        {
            try { return My.Entities.Count_IDs.Count(); }
            catch (Exception) { return 0; }
        }
    }
}
