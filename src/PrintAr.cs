/*
 * Draws a sale bill as a right-aligned invoice with System.Drawing printing, sent to a preview
 * window, through a print dialog, or straight to the printer. The bill constructor copies the
 * seller, buyer, id, date and money figures into readonly fields and loads the bill's items into
 * both a list and a queue. Each print run starts in BeginPrint, which refills the queue from the
 * list. Each page then redraws the header, the order block and the item table, dequeuing up to 20
 * items. When the queue empties, the total block is drawn and HasMorePages is left false, which
 * ends the run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using QuateFen.Model;

namespace QuateFen
{
    public class PrintAr
    {
        /// <summary>
        /// Created once in the parameterless constructor; the document's PrintPage and BeginPrint
        /// events drive all drawing, whichever of the three public entry points starts it.
        /// </summary>
        private readonly PrintDialog _prnDialog;
        private readonly PrintPreviewDialog _prnPreview;
        private readonly PrintDocument _prnDocument;

        /// <summary>
        /// Starts empty, so an instance built with only the parameterless constructor skips the
        /// title in SetInvoiceHead.
        /// </summary>
        private readonly String _companyName = string.Empty;
        /// <summary>
        /// Absolute path of Logo.png beside the executable; SetInvoiceHead draws it only when the
        /// file exists.
        /// </summary>
        private readonly String _companyLogo;

        /// <summary>
        /// Shared drawing cursor. SetInvoiceHead resets it and each later step advances _currentY
        /// from where the previous one stopped, so the steps must run in PrintPage's order on every
        /// page.
        /// </summary>
        private int _currentY;
        private int _currentX;

        /// <summary>
        /// Refreshed from MarginBounds at the start of every page before any drawing uses them.
        /// </summary>
        private int _leftMargin;
        private int _rightMargin;
        private int _topMargin;
        private int _invoiceWidth;

        /// <summary>
        /// Snapshot of the bill, set only by the bill constructor, so later changes to the bill do
        /// not reach the printout.
        /// </summary>
        private readonly String _sellerName;
        private readonly String _buyerName;
        private readonly String _saleId;
        private readonly String _saleDate;
        private readonly Decimal _subTotal;
        /// <summary>
        /// These figures are set only when the bill has a customer; without one they stay at 0 and
        /// the debt line prints 0.
        /// </summary>
        private readonly Decimal _TotalDebt;
        private readonly Decimal _payment;
        private readonly Decimal _totalb2ai;
        private readonly Decimal _Rased7aly;

        private readonly Decimal _totalPayment;

        /// <summary>
        /// The x position of the total column, computed in SetInvoiceData and reused by
        /// SetInvoiceTotal so the grand total lines up under the item totals.
        /// </summary>
        private int _amountPosition;
        private int _invSubTitleHeight;
        private int _invoiceFontHeight;

        /// <summary>
        /// All four fonts are 8-point regular Arial.
        /// </summary>
        private readonly Font _invTitleFont = new Font("Arial", 8, FontStyle.Regular);
        private readonly Font _invSubTitleFont = new Font("Arial", 8, FontStyle.Regular);
        private readonly Font _invoiceFont = new Font("Arial", 8, FontStyle.Regular);
        private readonly Font _invoiceFontBarcode = new Font("Arial", 8, FontStyle.Regular);

        private readonly SolidBrush _blueBrush = new SolidBrush(Color.Blue);
        private readonly SolidBrush _blackBrush = new SolidBrush(Color.Black);
        private readonly SolidBrush _redBrush = new SolidBrush(Color.Red);
        /// <summary>
        /// Items are dequeued while pages print; the queue is refilled from the bill snapshot at the
        /// start of each print run.
        /// </summary>
        private readonly Queue<BillItem> _salelogs;
        /// <summary>
        /// Unchanging copy of the bill's items, used by BeginPrint to rebuild the queue for each
        /// run.
        /// </summary>
        private readonly List<BillItem> _billItems = new List<BillItem>();
        /// <summary>
        /// Set when the queue drains on a page; tells SetInvoiceData that this is the last page and
        /// the total block belongs on it.
        /// </summary>
        private Boolean _stopReading;

        /// <summary>
        /// Chains to the parameterless constructor first, so the dialogs and document events exist
        /// before the bill data is copied in.
        /// </summary>
        public PrintAr(Config config,Model.Bill bill) : this()
        {
            _companyName = config.CompanyName;
            _companyLogo = System.Windows.Forms.Application.StartupPath + "\\Logo.png";

            _sellerName = bill.Shift.Accountant.Username;
            // With no customer, _buyerName stays null and the buyer line prints its label alone.
            if (bill.Customer != null)
            {
                _buyerName = bill.Customer.Name;
            }

            _saleId = bill.ID.ToString();
            // Formatted with the invariant culture, so the printed date does not depend on the
            // machine's regional settings.
            _saleDate = bill.Time.ToString(CultureInfo.InvariantCulture);
            _subTotal = bill.TotalPrice;
            if (bill.Customer != null) _TotalDebt = bill.Customer.CurrentWallet;
            if (bill.Customer != null) _payment = bill.PaidPrice;
            // Paid minus wallet; for example paid 50 and wallet 120 give -70.
            if (bill.Customer != null) _totalb2ai = bill.PaidPrice - bill.Customer.CurrentWallet;
            if (bill.Customer != null) _Rased7aly = bill.Customer.CurrentWallet;
            // This final value replaces the one set on the line before: wallet minus paid, for
            // example 120 - 50 = 70.
            if (bill.Customer != null) _Rased7aly = bill.Customer.CurrentWallet - bill.PaidPrice;
            // For example wallet 120, total 200 and paid 50 give 120 - 200 - 50 = -130.
            if (bill.Customer != null) _totalPayment = bill.Customer.CurrentWallet - bill.TotalPrice - bill.PaidPrice;

            // The queue is filled here and again in BeginPrint, so the first run does not depend
            // on this fill.
            _salelogs = new Queue<BillItem>();
            foreach (var bt in bill.BillItems)
            {
                _salelogs.Enqueue(bt);
                _billItems.Add(bt);
            }
        }

        /// <summary>
        /// Creates the print objects and subscribes the page and begin handlers. Used on its own,
        /// the bill fields stay unset and the queue stays null.
        /// </summary>
        public PrintAr()
        {
            _prnDialog = new PrintDialog();
            _prnPreview = new PrintPreviewDialog();
            _prnDocument = new PrintDocument();
            _prnDocument.PrintPage += new PrintPageEventHandler(prnDocument_PrintPage);
            _prnDocument.BeginPrint += new PrintEventHandler(prnDocument_BeginPrint);
        }

        /// <summary>
        /// Runs before each print or preview run. Refilling the queue lets a second run, such as
        /// printing after a preview, start again from the first item. Returns without a refill when
        /// the parameterless constructor alone built the object.
        /// </summary>
        private void prnDocument_BeginPrint(object sender, PrintEventArgs e)
        {
            _stopReading = false;
            if (_salelogs == null) return;
            _salelogs.Clear();
            foreach (var bt in _billItems)
            {
                _salelogs.Enqueue(bt);
            }
        }

        /// <summary>
        /// Margins are captured first because all three drawing steps position text relative to
        /// them.
        /// </summary>
        private void prnDocument_PrintPage(object sender, PrintPageEventArgs e)
        {
            _leftMargin = e.MarginBounds.Left;
            _rightMargin = e.MarginBounds.Right;
            _topMargin = e.MarginBounds.Top;
            _invoiceWidth = e.MarginBounds.Width;

            SetInvoiceHead(e.Graphics);
            SetOrderData(e.Graphics);
            SetInvoiceData(e.Graphics, e);
        }
        /// <summary>
        /// Centres the logo between the margins: logoX = right - (width + logoWidth) / 2. For
        /// example, right 800, width 700 and a 100-wide logo give 800 - 400 = 400, so the logo
        /// spans 400 to 500 around the centre 450. The logo is drawn 100 units above the top
        /// margin.
        /// </summary>
        private void SetInvoiceHead(Graphics g)
        {
            _currentY = _topMargin;
            _currentX = _rightMargin;
            Int32 logoHeight = 0;
            if (File.Exists(_companyLogo))
            {
                Bitmap logo = new Bitmap(_companyLogo);
                int logoX = _currentX - (_invoiceWidth + logo.Width) / 2;
                logoHeight = logo.Height;
                g.DrawImage(logo, logoX, _currentY - 100);
            }

            _invSubTitleHeight = (int)_invSubTitleFont.GetHeight(g);
            int invTitleWidth = (int)(g.MeasureString(_companyName, _invTitleFont).Width);
            int invTitleX = _currentX - (_invoiceWidth + invTitleWidth) / 2;
            if (_companyName != "")
            {
                // Only when a company name is set does the cursor move to the logo's bottom edge
                // (top - 100 + logoHeight); otherwise it stays at the top margin even when a logo
                // was drawn.
                _currentY = (_currentY - 100) + logoHeight;
                g.DrawString(_companyName, _invTitleFont, _blueBrush,
                             invTitleX, _currentY);
            }
            _currentY = _currentY + _invSubTitleHeight + 18;
            g.DrawLine(new Pen(Brushes.Black, 2.0f), _currentX, _currentY, _leftMargin, _currentY);
            // A second thick rule 860 units below the first, reaching 60 units right of and 90
            // units left of the cursor's line ends.
            g.DrawLine(new Pen(Brushes.Black, 2.0f), _currentX + 60, _currentY + 860, _leftMargin - 90, _currentY + 860);

        }

        /// <summary>
        /// Prints the header lines one font height apart. Each line is right-aligned by subtracting
        /// its measured width from the right margin.
        /// </summary>
        private void SetOrderData(Graphics g)
        {
            _invoiceFontHeight = (int)_invoiceFont.GetHeight(g);
            _currentY = _currentY + _invoiceFontHeight;
            String sp = "البائع : " + _sellerName;
            _currentX = _rightMargin - (int)g.MeasureString(sp, _invoiceFont).Width;
            g.DrawString(sp, _invoiceFont, _blackBrush, _currentX, _currentY);

            
            _currentY = _currentY + _invoiceFontHeight;
            sp = "المشتري : " + _buyerName;
            // The buyer line is placed 300 units left of the right-aligned position and drawn 30
            // units above its cursor row.
            _currentX = _rightMargin - 300 - (int)g.MeasureString(sp, _invoiceFont).Width;
            g.DrawString(sp, _invoiceFont, _blackBrush, _currentX, _currentY - 30);
            

            _currentY = _currentY + _invoiceFontHeight;
            sp = "رقم الفاتورة: " + _saleId;
            _currentX = _rightMargin - (int)g.MeasureString(sp, _invoiceFont).Width;
            g.DrawString(sp, _invoiceFont, _blackBrush, _currentX, _currentY);

            _currentY = _currentY + _invoiceFontHeight;
            sp = "تاريخ الفاتورة: " + _saleDate;
            _currentX = _rightMargin - (int)g.MeasureString(sp, _invoiceFont).Width;
            g.DrawString(sp, _invoiceFont, _blackBrush, _currentX, _currentY);

            _currentY = _currentY + _invoiceFontHeight;
            sp = "اجمالي الفاتورة: " + _subTotal;
            _currentX = _rightMargin - (int)g.MeasureString(sp, _invoiceFont).Width;
            g.DrawString(sp, _invoiceFont, _blackBrush, _currentX, _currentY);

            

            _currentY = _currentY + _invoiceFontHeight;
            sp = "مدين: " + _TotalDebt;
            _currentX = _rightMargin - (int)g.MeasureString(sp, _invoiceFont).Width;
            g.DrawString(sp, _invoiceFont, _blackBrush, _currentX, _currentY);


            // The rule runs at the top edge of the debt line's row, across the full margin width.
            g.DrawLine(new Pen(Brushes.Black),
                        _rightMargin, _currentY,
                        _leftMargin, _currentY);

            _currentY = _currentY + _invoiceFontHeight + 8;


            // Two more rules, 30 and 60 units below the cursor, widened by 90 units past each
            // margin.
            g.DrawLine(new Pen(Brushes.Black), _rightMargin + 90, _currentY + 30, _leftMargin - 90, _currentY + 30);
            g.DrawLine(new Pen(Brushes.Black), _rightMargin + 90, _currentY + 60, _leftMargin - 90, _currentY + 60);
        }

        /// <summary>
        /// Lays the table out right to left from the absolute x of 760. Each column's x is the
        /// previous column's x minus its header width minus a fixed gap. It draws the headers, a
        /// fixed notice 600 units lower, the column separators, then at most 20 item rows, and
        /// decides whether another page follows.
        /// </summary>
        private void SetInvoiceData(Graphics g, PrintPageEventArgs e)
        {
            int itemsFlag = 0;
            int lineper = 20;
            int barcodeCenter = 760 - ((int)g.MeasureString("كود", _invoiceFont).Width) + 14;
            _currentY += _invoiceFontHeight;
            g.DrawString("كود", _invoiceFont, _blueBrush, barcodeCenter, _currentY);

            g.DrawString("البضاعة لاترد ولا تستبد", _invoiceFont, _blueBrush, barcodeCenter-120, _currentY+600);
           

            // The product column sits 86 units left of the code column, with its rows drawn a
            // further 40 units left.
            int productNameCenter = barcodeCenter - (int)g.MeasureString(" الصنف", _invoiceFont).Width - 86;
            g.DrawString(" الصنف", _invoiceFont, _blueBrush, productNameCenter, _currentY);
            int productAmountCenter = productNameCenter - (int)g.MeasureString("الكمية", _invoiceFont).Width - 56;
            g.DrawString("الكمية", _invoiceFont, _blueBrush, productAmountCenter, _currentY);
            int productUnitCenter = productAmountCenter - (int)g.MeasureString("الوحدة", _invoiceFont).Width - 42;
            g.DrawString("الوحدة", _invoiceFont, _blueBrush, productUnitCenter, _currentY);
            int unitPriceCenter = productUnitCenter - (int)g.MeasureString("سعر البيع", _invoiceFont).Width - 42;
            g.DrawString("سعر البيع", _invoiceFont, _blueBrush, unitPriceCenter, _currentY);
            // Derived from the unit column, not the price column. The header is drawn 130 units
            // left of this position.
            _amountPosition = productUnitCenter - (int)g.MeasureString("السعر الكلي", _invoiceFont).Width -42;
            g.DrawString("السعر الكلي", _invoiceFont, _blueBrush, _amountPosition-130, _currentY);
            // Each separator runs from the header row to 600 units below it. The two x values are
            // equal only when the margin area is 650 wide; for example right + 90 = left + 740 and
            // right - 740 = left - 90 both hold at that width.
            g.DrawLine(new Pen(Brushes.Black),
                        _rightMargin + 90, _currentY,
                        _leftMargin + 740, _currentY + 600);
            g.DrawLine(new Pen(Brushes.Black),
                       _rightMargin - 740, _currentY + 600,
                       _leftMargin - 90, _currentY);

            g.DrawLine(new Pen(Brushes.Black),
                      _rightMargin - 12, _currentY + 600,
                      _leftMargin + 638, _currentY);
            g.DrawLine(new Pen(Brushes.Black),
                      _rightMargin - 240, _currentY + 600,
                      _leftMargin + 410, _currentY);
            g.DrawLine(new Pen(Brushes.Black),
                      _rightMargin - 420, _currentY + 600,
                      _leftMargin + 230, _currentY);
            g.DrawLine(new Pen(Brushes.Black),
                      _rightMargin - 560, _currentY + 600,
                      _leftMargin + 90, _currentY);
            

            _currentY = _currentY + _invoiceFontHeight + 8;


            // The count is checked before dequeuing, so an empty bill draws no rows and the loop
            // breaks on its first pass.
            for (; itemsFlag < lineper; itemsFlag++)
            {
                if (_salelogs.Count != 0)
                {
                    var item = _salelogs.Dequeue();

                    string text = item.SelectedConnector.Product.Barcode.ToString();

                    // The barcode is drawn 10 units lower than the other cells in its row.
                    g.DrawString(text, _invoiceFontBarcode, _blackBrush, barcodeCenter, _currentY + 10);

                    text = item.SelectedConnector.Product.Name;
                    // Names longer than 40 characters are cut to their first 40.
                    if (text.Length > 40)
                        text = text.Remove(40, text.Length - 40);
                    g.DrawString(text, _invoiceFont, _blackBrush, productNameCenter - 40, _currentY);

                    text = $"{item.Price}";

                    g.DrawString(text, _invoiceFont, _blackBrush, unitPriceCenter, _currentY);
                    text = item.Amount.ToString();
                    g.DrawString(text, _invoiceFont, _blackBrush, productAmountCenter, _currentY);
                    text = $"{item.SelectedConnector.Product.Type_QTY}";
                    g.DrawString(text, _invoiceFont, _blackBrush, productUnitCenter, _currentY);
                    text = $"{item.Total}";
                    // Right-aligns the total: its right edge sits at _amountPosition minus the
                    // header width plus 50, whatever the amount's length.
                    int totalCenter = _amountPosition - (int)g.MeasureString("السعر الكلي", _invoiceFont).Width;
                    totalCenter -= (int)g.MeasureString(text, _invoiceFont).Width;
                    g.DrawString(text, _invoiceFont, _blackBrush, totalCenter + 50, _currentY);
                    _currentY += _invoiceFontHeight;
                }

                // Checked after each row, so the loop stops as soon as the last item is drawn and
                // leaves itemsFlag below lineper.
                if (_salelogs.Count == 0)
                {
                    _stopReading = true;
                    break;
                }
            }



            // True only when all 20 rows were used without draining the queue. With 25 items, page
            // 1 ends with itemsFlag 20 (true) and page 2 breaks at 4 (false). With exactly 20, the
            // break comes at 19, so there is a single page.
            e.HasMorePages = itemsFlag >= lineper;
            if (_stopReading)
            {
                SetInvoiceTotal(g);
            }
            g.Dispose();
        }

        /// <summary>
        /// Runs only on the last page. It draws a short rule, the total label in red, and the bill
        /// total under the total column.
        /// </summary>
        private void SetInvoiceTotal(Graphics g)
        {
            _currentY += 8;
            g.DrawLine(new Pen(Brushes.Black), _leftMargin-90, _currentY, _rightMargin-530, _currentY);

            int totalTextCenter = _amountPosition - (int)g.MeasureString("السعر الكلي", _invoiceFont).Width;
            int subTotalTextCenter = _amountPosition - (int)g.MeasureString("الاجـــمــالــي", _invoiceFont).Width;

            _currentY += 8;
            // The label x is _amountPosition minus the label width minus 110, plus the total
            // header's width.
            g.DrawString("الاجـــمــالــي", _invoiceFont, _redBrush, subTotalTextCenter- 110 + g.MeasureString("السعر الكلي", _invoiceFont).Width, _currentY - 10);

            string text = $"{_subTotal}";
            int subTotalCenter = totalTextCenter - (int)g.MeasureString(text, _invoiceFont).Width;
            _currentY += 17;
            g.DrawString(text, _invoiceFont, _blackBrush, subTotalCenter + 80, _currentY);


        }
        /// <summary>
        /// Shows a modeless preview. Show returns at once, and any exception is shown as its full
        /// text in a message box.
        /// </summary>
        public void DisplayInvoice()
        {
            _prnPreview.Document = _prnDocument;
            try
            {
                _prnPreview.Show();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }
        /// <summary>
        /// Prints only when the user confirms with OK. The dialog edits the settings of the same
        /// document, so the chosen printer is used.
        /// </summary>
        public void DisplayDialog()
        {
            try
            {
                _prnDialog.Document = _prnDocument;
                if (_prnDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    _prnDocument.Print();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Prints to the document's current printer with no dialog, reporting any exception in a
        /// message box.
        /// </summary>
        public void PrintReport()
        {
            try
            {
                _prnDocument.Print();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

    }
}
