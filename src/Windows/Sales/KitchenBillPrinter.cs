using QuateFen.Helper;
using QuateFen.Model;
using QuateFen.Reports;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using static QuateFen.Windows.Sales.RollPaper;

namespace QuateFen.Windows.Sales
{
    /// <summary>
    /// The kitchen ticket of one printer's share of an order, on 80 mm roll paper: the order label
    /// (table, takeaway or delivery), the order number and time, the lines with their quantities,
    /// and the order notes; the printer key too when the ticket had to go to another printer. The layout is drawn for Arabic and mirrored by PrintMirror for
    /// left-to-right print languages.
    /// </summary>
    public class KitchenBillPrinter
    {
        private const float QtyWidth = 50;

        private readonly List<BillItem> _items;
        private readonly string _printerKey;
        private readonly string _orderLabel;
        private readonly string _notes;
        private readonly string _customer;
        private readonly int _orderNo;
        private readonly DateTime _time = DateTime.Now;
        /// <summary>Set when no installed printer matches the key, so the ticket names its station.</summary>
        private bool _fellBack;

        /// <summary>
        /// The bill gives only the customer's name: the caller may pass a bill that was replaced
        /// after saving, so the lines always come from items.
        /// </summary>
        public KitchenBillPrinter(List<BillItem> items, Bill bill, string printerKey, string orderLabel, string notes)
        {
            _items = items ?? new List<BillItem>();
            _printerKey = printerKey;
            _orderLabel = orderLabel;
            _notes = notes;
            _customer = bill?.Customer?.Name;
            _orderNo = LastOrderNo();
        }

        /// <summary>
        /// Prints the ticket as separate jobs, one per copy, so a cutter cuts each. The key is a
        /// printer name from PrinterRouting (or the fallback key of unrouted lines); when no
        /// installed printer matches it, the ticket goes to the Windows default printer, since the
        /// cashier was already warned about the routing and a lost kitchen ticket is worse than a
        /// misplaced one. A count below 1 prints one copy: printing is switched off by the
        /// cashier's print box, not by a copy count left at 0.
        /// </summary>
        public void Print(int copies)
        {
            if (_items.Count == 0) return;
            string printer = PrinterRouting.ResolveInstalled(_printerKey);
            _fellBack = printer == null;
            if (_fellBack) printer = PrinterRouting.WindowsDefaultPrinter();
            if (string.IsNullOrWhiteSpace(printer))
            {
                System.Windows.Forms.MessageBox.Show(Loc.F("Msg.PrinterRouting.PrinterNotAvailable", _printerKey),
                    Loc.T("Msg.Common.Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }
            RollPaper.Print("Kitchen " + _printerKey, printer, Math.Max(1, copies), Layout, "KitchenBillPrinter.Print");
        }

        /// <summary>
        /// Lays the ticket out top to bottom and returns its height; draws only when draw is set,
        /// so the same code measures the page first.
        /// </summary>
        private float Layout(Graphics g, bool draw)
        {
            float w = PrintableWidth - 2 * Side;
            PrintMirror m = new PrintMirror(Side, w);
            float y = Side;
            using (Font title = PrintMirror.Font(15, FontStyle.Bold))
            using (Font bold = PrintMirror.Font(11, FontStyle.Bold))
            using (Font line = PrintMirror.Font(10, FontStyle.Regular))
            using (Font small = PrintMirror.Font(8, FontStyle.Regular))
            using (Pen pen = new Pen(Color.Black, 1))
            {
                y += Text(g, m, draw, _orderLabel, title, Side, w, StringAlignment.Center, y);
                if (_fellBack)
                    y += Text(g, m, draw, _printerKey, bold, Side, w, StringAlignment.Center, y);
                if (_orderNo > 0)
                    y += Text(g, m, draw, Loc.PF("Print.Receipt.OrderNo", _orderNo), bold, Side, w, StringAlignment.Center, y);
                y += Text(g, m, draw, _time.ToString("yyyy-MM-dd HH:mm"), small, Side, w, StringAlignment.Center, y);
                if (!string.IsNullOrWhiteSpace(_customer))
                    y += Text(g, m, draw, Loc.PF("Print.Receipt.Customer", _customer), line, Side, w, StringAlignment.Far, y);

                y += Rule(g, draw, pen, y);
                float nameX = Side + QtyWidth;
                float nameW = w - QtyWidth;
                float head = Text(g, m, draw, Loc.P("Print.Receipt.Item"), small, nameX, nameW, StringAlignment.Far, y);
                Text(g, m, draw, Loc.P("Print.Receipt.Qty"), small, Side, QtyWidth, StringAlignment.Center, y);
                y += head;
                foreach (BillItem item in _items)
                {
                    float h = Text(g, m, draw, item.Name, bold, nameX, nameW, StringAlignment.Far, y);
                    Text(g, m, draw, item.Amount.ToString("0.###"), bold, Side, QtyWidth, StringAlignment.Center, y);
                    y += h;
                    // A line picked under a part group carries the part's name in Marka, which the
                    // kitchen needs; otherwise Marka is just the menu's own group.
                    if (!string.IsNullOrWhiteSpace(item.Marka) && item.Marka != item.SubGroup)
                        y += Text(g, m, draw, item.Marka, small, nameX, nameW, StringAlignment.Far, y);
                    y += 2;
                }
                y += Rule(g, draw, pen, y);

                if (!string.IsNullOrWhiteSpace(_notes))
                    y += Text(g, m, draw, Loc.PF("Print.Kitchen.Notes", _notes), line, Side, w, StringAlignment.Far, y);
            }
            return y + Side;
        }
    }
}
