using QuateFen.Helper;
using QuateFen.Helper.Models;
using QuateFen.Model;
using QuateFen.Model.Helper;
using QuateFen.Reports;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using static QuateFen.Windows.Sales.RollPaper;

namespace QuateFen.Windows.Sales.SalesExtraMang
{
    /// <summary>
    /// How the cashier's receipt is headed: the order type, or the table for dine-in.
    /// </summary>
    public enum BillPrintType
    {
        Takeaway,
        Delivery,
        DineIn
    }

    /// <summary>
    /// The cashier's receipt on 80 mm roll paper: the shop profile header, the order heading, the
    /// lines, the charges, discount and total, the payment and the customer's wallet, and the
    /// profile footer. The layout is drawn for Arabic and mirrored by PrintMirror for
    /// left-to-right print languages.
    /// </summary>
    public class FastBillPrinter
    {
        private const float TotalWidth = 62;
        private const float PriceWidth = 55;
        private const float QtyWidth = 34;
        private const float ValueWidth = 95;

        private readonly Bill _bill;
        private readonly List<BillItem> _items;
        private readonly CustomerWallet _wallet;
        private readonly string _discount;
        private readonly BillPrintType _type;
        private readonly WaitingBill _waitingBill;
        private readonly Model.Helper.Profile _profile;
        private readonly int _orderNo;
        private readonly DateTime _time = DateTime.Now;

        /// <summary>
        /// discount is the bill's discount percent as the cashier formatted it; waitingBill is the
        /// held order the bill was resumed from, or null, and fills in the table, customer and
        /// delivery man the bill lacks.
        /// </summary>
        public FastBillPrinter(Bill bill, List<BillItem> items, CustomerWallet wallet, string discount, BillPrintType type, WaitingBill waitingBill)
        {
            _bill = bill;
            _items = items ?? new List<BillItem>();
            _wallet = wallet;
            _discount = discount;
            _type = type;
            _waitingBill = waitingBill;
            _profile = ProfileManagment.Load_My();
            _orderNo = LastOrderNo();
        }

        /// <summary>
        /// Prints to the profile's 8 cm printer, or to the Windows default printer when that one
        /// is not set or not installed. Takeaway receipts print the configured takeaway copy count
        /// (at least one), each as its own job; the others print once.
        /// </summary>
        public void Print()
        {
            if (_bill == null) return;
            string printer = PrinterRouting.ResolveInstalled(_profile?.PrinterName8CM) ?? PrinterRouting.WindowsDefaultPrinter();
            if (string.IsNullOrWhiteSpace(printer))
            {
                System.Windows.Forms.MessageBox.Show(Loc.F("Msg.PrinterRouting.PrinterNotAvailable", _profile?.PrinterName8CM),
                    Loc.T("Msg.Common.Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }
            int copies = _type == BillPrintType.Takeaway ? Math.Max(1, My.Config?.Count_PE_Bill ?? 1) : 1;
            RollPaper.Print("Receipt " + _bill.ID, printer, copies, Layout, "FastBillPrinter.Print");
        }

        /// <summary>
        /// Lays the receipt out top to bottom and returns its height; draws only when draw is set,
        /// so the same code measures the page first.
        /// </summary>
        private float Layout(Graphics g, bool draw)
        {
            float w = PrintableWidth - 2 * Side;
            PrintMirror m = new PrintMirror(Side, w);
            float y = Side;
            using (Font title = PrintMirror.Font(13, FontStyle.Bold))
            using (Font bold = PrintMirror.Font(10, FontStyle.Bold))
            using (Font line = PrintMirror.Font(9, FontStyle.Regular))
            using (Font small = PrintMirror.Font(8, FontStyle.Regular))
            using (Pen pen = new Pen(Color.Black, 1))
            {
                y += Logo(g, draw, y);
                if (_profile != null)
                {
                    y += Text(g, m, draw, _profile.Name, title, Side, w, StringAlignment.Center, y);
                    y += Text(g, m, draw, _profile.Address, small, Side, w, StringAlignment.Center, y);
                    y += Text(g, m, draw, _profile.Phone, small, Side, w, StringAlignment.Center, y);
                }
                y += Rule(g, draw, pen, y);

                y += Text(g, m, draw, Heading(), title, Side, w, StringAlignment.Center, y);
                if (_bill.ID > 0)
                    y += Text(g, m, draw, Loc.PF("Print.Receipt.BillNo", _bill.ID), line, Side, w, StringAlignment.Far, y);
                if (_orderNo > 0)
                    y += Text(g, m, draw, Loc.PF("Print.Receipt.OrderNo", _orderNo), line, Side, w, StringAlignment.Far, y);
                y += Text(g, m, draw, _time.ToString("yyyy-MM-dd HH:mm"), line, Side, w, StringAlignment.Far, y);
                string cashier = _bill.Shift?.Accountant?.Username ?? My.Account?.Username;
                if (!string.IsNullOrWhiteSpace(cashier))
                    y += Text(g, m, draw, Loc.PF("Print.Receipt.Cashier", cashier), line, Side, w, StringAlignment.Far, y);
                string customer = _bill.Customer?.Name ?? _waitingBill?.NameCust;
                if (!string.IsNullOrWhiteSpace(customer))
                    y += Text(g, m, draw, Loc.PF("Print.Receipt.Customer", customer), line, Side, w, StringAlignment.Far, y);
                if (_type == BillPrintType.Delivery)
                {
                    string phone = _bill.Customer?.Numper_Phone ?? _waitingBill?.PhoneCust;
                    string deliveryMan = string.IsNullOrWhiteSpace(_bill.DeliveryMan) ? _waitingBill?.DeliveryMan : _bill.DeliveryMan;
                    if (!string.IsNullOrWhiteSpace(phone))
                        y += Text(g, m, draw, Loc.PF("Print.Receipt.Phone", phone), line, Side, w, StringAlignment.Far, y);
                    // The customer's Company field holds the delivery address.
                    if (!string.IsNullOrWhiteSpace(_bill.Customer?.Company))
                        y += Text(g, m, draw, Loc.PF("Print.Receipt.Address", _bill.Customer.Company), line, Side, w, StringAlignment.Far, y);
                    if (!string.IsNullOrWhiteSpace(deliveryMan))
                        y += Text(g, m, draw, Loc.PF("Print.Receipt.DeliveryMan", deliveryMan), line, Side, w, StringAlignment.Far, y);
                }
                y += Rule(g, draw, pen, y);

                // Columns from the right: item, quantity, price, line total.
                float qtyX = Side + TotalWidth + PriceWidth;
                float itemX = qtyX + QtyWidth;
                float itemW = w - TotalWidth - PriceWidth - QtyWidth;
                float head = Text(g, m, draw, Loc.P("Print.Receipt.Item"), small, itemX, itemW, StringAlignment.Far, y);
                Text(g, m, draw, Loc.P("Print.Receipt.Qty"), small, qtyX, QtyWidth, StringAlignment.Center, y);
                Text(g, m, draw, Loc.P("Print.Receipt.Price"), small, Side + TotalWidth, PriceWidth, StringAlignment.Center, y);
                Text(g, m, draw, Loc.P("Print.Receipt.LineTotal"), small, Side, TotalWidth, StringAlignment.Center, y);
                y += head;
                foreach (BillItem item in _items)
                {
                    float h = Text(g, m, draw, item.Name, line, itemX, itemW, StringAlignment.Far, y);
                    Text(g, m, draw, item.Amount.ToString("0.###"), line, qtyX, QtyWidth, StringAlignment.Center, y);
                    Text(g, m, draw, item.Price.ToString("F2"), line, Side + TotalWidth, PriceWidth, StringAlignment.Center, y);
                    Text(g, m, draw, item.Total.ToString("F2"), line, Side, TotalWidth, StringAlignment.Center, y);
                    y += h + 2;
                }
                y += Rule(g, draw, pen, y);

                // The charges follow Bill.TotalPrice: service and VAT are fractions of the lines'
                // sum, delivery is an amount, and the discount is a percent of the whole.
                decimal sum = _items.Sum(x => x.Total);
                y += Amount(g, m, draw, Loc.P("Print.Receipt.Subtotal"), sum.ToString("F2"), line, w, y);
                if (_bill.Service != 0)
                    y += Amount(g, m, draw, Loc.P("Print.Receipt.Service"), (sum * _bill.Service).ToString("F2"), line, w, y);
                if (_bill.VAT != 0)
                    y += Amount(g, m, draw, Loc.P("Print.Receipt.VAT"), (sum * _bill.VAT).ToString("F2"), line, w, y);
                if (_bill.Delivery != 0)
                    y += Amount(g, m, draw, Loc.P("Print.Receipt.DeliveryFee"), _bill.Delivery.ToString("F2"), line, w, y);
                if (decimal.TryParse(_discount, out decimal discount) && discount > 0)
                    y += Amount(g, m, draw, Loc.P("Print.Receipt.Discount"), _discount + "%", line, w, y);
                y += Amount(g, m, draw, Loc.P("Print.Receipt.Total"), _bill.TotalPrice.ToString("F2") + " " + Loc.CurrencyName(true), bold, w, y);
                if (_bill.PaidPrice > 0)
                {
                    y += Amount(g, m, draw, Loc.P("Print.Receipt.Paid"), _bill.PaidPrice.ToString("F2"), line, w, y);
                    y += Amount(g, m, draw, Loc.P("Print.Receipt.Remaining"), _bill.RemainingPrice.ToString("F2"), line, w, y);
                }
                // A positive wallet is owed to the customer, a negative one is owed by them.
                if (_wallet != null && _wallet.Wallet != 0)
                    y += Amount(g, m, draw, Loc.P(_wallet.Wallet > 0 ? "Print.Receipt.WalletCredit" : "Print.Receipt.WalletDebit"),
                        Math.Abs(_wallet.Wallet).ToString("F2"), line, w, y);

                if (!string.IsNullOrWhiteSpace(_profile?.Footer))
                {
                    y += Rule(g, draw, pen, y);
                    y += Text(g, m, draw, _profile.Footer, small, Side, w, StringAlignment.Center, y);
                }
            }
            return y + Side;
        }

        private string Heading()
        {
            switch (_type)
            {
                case BillPrintType.Delivery:
                    return Loc.P("Print.Receipt.Delivery");
                case BillPrintType.DineIn:
                    int table = _bill.Table_ID > 0 ? _bill.Table_ID : (_waitingBill?.TableID ?? 0);
                    return table > 0 ? Loc.PF("Print.Kitchen.TableNo", table) : Loc.P("Print.Receipt.DineIn");
                default:
                    return Loc.P("Print.Receipt.Takeaway");
            }
        }

        /// <summary>The profile's logo, centred and at most 1.5 by 0.7 inches; nothing when absent.</summary>
        private float Logo(Graphics g, bool draw, float y)
        {
            string path = _profile?.ImagePath;
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return 0;
            try
            {
                using (Image logo = Image.FromFile(path))
                {
                    float scale = Math.Min(150f / logo.Width, 70f / logo.Height);
                    float lw = logo.Width * scale;
                    float lh = logo.Height * scale;
                    if (draw) g.DrawImage(logo, (PrintableWidth - lw) / 2, y, lw, lh);
                    return lh + 4;
                }
            }
            catch (Exception)
            {
                // An unreadable logo file leaves the header without it.
                return 0;
            }
        }

        /// <summary>A label at the right with its value at the left, in the Arabic layout.</summary>
        private static float Amount(Graphics g, PrintMirror m, bool draw, string label, string value, Font font, float w, float y)
        {
            float h = Text(g, m, draw, label, font, Side + ValueWidth, w - ValueWidth, StringAlignment.Far, y);
            return Math.Max(h, Text(g, m, draw, value, font, Side, ValueWidth, StringAlignment.Near, y));
        }
    }
}
