/*
 * Draws a sale bill as an invoice with System.Drawing printing, in the same way as the other
 * invoice printer but with bold 9-point text, order lines right-aligned at the fixed x 280, and a
 * table anchored at x 290. The bill constructor copies the header values and fills an item list
 * and a queue. BeginPrint refills the queue from the list for each run. Each page redraws the
 * header, order block and table, dequeuing at most 20 items. Once the queue drains, the total
 * block is drawn and no further page is requested.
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
    public class PrintEn
    {
        private readonly PrintDialog _prnDialog;
        private readonly PrintPreviewDialog _prnPreview;
        private readonly PrintDocument _prnDocument;

        /// <summary>
        /// Starts empty so that, without the bill constructor, the title is skipped.
        /// </summary>
        private readonly String _companyName = string.Empty;
        private readonly String _companyLogo;

        /// <summary>
        /// Shared cursor that is advanced through head, order block, table and total in that order
        /// on each page.
        /// </summary>
        private int _currentY;
        private int _currentX;

        private int _leftMargin;
        private int _rightMargin;
        private int _topMargin;
        private int _invoiceWidth;

        /// <summary>
        /// Set only by the bill constructor. The customer-based fields stay null when the bill has
        /// no customer.
        /// </summary>
        private readonly String _sellerName;
        private readonly String _buyerName;
        private readonly String _buyerAddress;
        private readonly String _buyerNumber;
        private readonly String _Number_Phone;
        private readonly String _Name_Custmuer;
        private readonly String _City;
        private readonly String _Qty;
        private readonly String _Paid;
        private readonly String _saleId;
        private readonly String _saleDate;
        private readonly Decimal _subTotal;

        private int _amountPosition;
        private int _invSubTitleHeight;
        private int _invoiceFontHeight;

        /// <summary>
        /// All three fonts are 9-point bold Arial.
        /// </summary>
        private readonly Font _invTitleFont = new Font("Arial", 9, FontStyle.Bold);
        private readonly Font _invSubTitleFont = new Font("Arial", 9, FontStyle.Bold);
        private readonly Font _invoiceFont = new Font("Arial", 9, FontStyle.Bold);

        private readonly SolidBrush _blueBrush = new SolidBrush(Color.Blue);
        private readonly SolidBrush _blackBrush = new SolidBrush(Color.Black);
        private readonly SolidBrush _redBrush = new SolidBrush(Color.Red);

        /// <summary>
        /// Items are consumed as pages print and are reloaded each time printing begins.
        /// </summary>
        private readonly Queue<BillItem> _salelogs;
        /// <summary>
        /// Source list that BeginPrint copies back into the queue.
        /// </summary>
        private readonly List<BillItem> _items;
        /// <summary>
        /// Becomes true on the page where the queue drains, which triggers the total block.
        /// </summary>
        private Boolean _stopReading;

        /// <summary>
        /// Chains to the parameterless constructor first. The seller name comes from the logged-in
        /// account, not from the bill.
        /// </summary>
        public PrintEn(Config config, Model.Bill bill) : this()
        {
            _companyName = config.CompanyName;
            _companyLogo = System.Windows.Forms.Application.StartupPath + "\\Logo.png";

            _sellerName = My.Account.Username;
            // A null customer leaves the buyer name, address and phone unset, and the buyer line
            // prints its label alone.
            if (bill.Customer != null)
            {
                _buyerName = bill.Customer.Name.ToString();
                
            }
            if (bill.Customer != null)
            {
                _buyerAddress = bill.Customer.Company;
                _buyerNumber = bill.Customer.Numper_Phone;
            }
            _saleId = bill.ID.ToString();
            // Invariant-culture formatting keeps the printed date independent of regional
            // settings.
            _saleDate = bill.Time.ToString(CultureInfo.InvariantCulture);
            _subTotal = bill.TotalPrice;

            _salelogs = new Queue<BillItem>();
            _items = new List<BillItem>();
            foreach (var bt in bill.BillItems)
            {
                _items.Add(bt);
                _salelogs.Enqueue(bt);
            }
        }
        /// <summary>
        /// Creates the dialogs and the document and wires the page and begin handlers. The item
        /// list and queue stay null unless the bill constructor runs.
        /// </summary>
        public PrintEn()
        {
            _prnDialog = new PrintDialog();
            _prnPreview = new PrintPreviewDialog();
            _prnDocument = new PrintDocument();
            _prnDocument.PrintPage += new PrintPageEventHandler(prnDocument_PrintPage);
            _prnDocument.BeginPrint += new PrintEventHandler(prnDocument_BeginPrint);
        }

        /// <summary>
        /// Returns before resetting _stopReading when no items were loaded. Otherwise it reloads
        /// the queue and then clears the flag, so every run starts from the first item.
        /// </summary>
        private void prnDocument_BeginPrint(object sender, PrintEventArgs e)
        {
            if (_items == null)
                return;
            _salelogs.Clear();
            foreach (var bt in _items)
            {
                _salelogs.Enqueue(bt);
            }
            _stopReading = false;
        }

        /// <summary>
        /// Margins are captured before drawing because the head and total rules use them.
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
        /// Starts 80 units above the top margin and centres the logo as right - (width + logoWidth)
        /// / 2. The title moves below the logo only when a company name is set.
        /// </summary>
        private void SetInvoiceHead(Graphics g)
        {
            _currentY = _topMargin - 80;
            _currentX = _rightMargin;
            Int32 logoHeight = 0;
            if (File.Exists(_companyLogo))
            {
                Bitmap logo = new Bitmap(_companyLogo);
                int logoX = _currentX - (_invoiceWidth + logo.Width) / 2;
                logoHeight = logo.Height;
                g.DrawImage(logo, logoX, _currentY);
            }

            _invSubTitleHeight = (int)_invSubTitleFont.GetHeight(g);
            int invTitleWidth = (int)(g.MeasureString(_companyName, _invTitleFont).Width);
            int invTitleX = _currentX - (_invoiceWidth + invTitleWidth) / 2;
            if (_companyName != "")
            {
                _currentY = _currentY + logoHeight;
                g.DrawString(_companyName, _invTitleFont, _blueBrush,
                             invTitleX, _currentY);
            }
            _currentY = _currentY + _invSubTitleHeight + 18;
           
            g.DrawLine(new Pen(Brushes.Black, 2.0f), _currentX, _currentY, _leftMargin, _currentY);
            
        }

        /// <summary>
        /// Each line ends at the absolute x of 280, not at a margin; for example a 150-wide line is
        /// drawn at x 130. The first line sits 12 units plus one font height below the head rule.
        /// </summary>
        private void SetOrderData(Graphics g)
        {
            _invoiceFontHeight = (int)_invoiceFont.GetHeight(g);
            _currentY = _currentY + 12 + _invoiceFontHeight;
            String sp = "الكاشير : " + _sellerName;
            _currentX = 280 - (int)g.MeasureString(sp, _invoiceFont).Width;
            g.DrawString(sp, _invoiceFont, _blackBrush, _currentX, _currentY);

            _currentY = _currentY + _invoiceFontHeight;
            sp = "اسم الزبون : " + _buyerName;
            _currentX = 280 - (int)g.MeasureString(sp, _invoiceFont).Width;
            g.DrawString(sp, _invoiceFont, _blackBrush, _currentX, _currentY);

          

            _currentY = _currentY + _invoiceFontHeight;
            sp = "رقم الفاتورة: " + _saleId;
            _currentX = 280 - (int)g.MeasureString(sp, _invoiceFont).Width;
            g.DrawString(sp, _invoiceFont, _blackBrush, _currentX, _currentY);

            
            _currentY = _currentY + _invoiceFontHeight;
            sp = "تاريخ الفاتورة: " + _saleDate;
            _currentX = 280 - (int)g.MeasureString(sp, _invoiceFont).Width;
            g.DrawString(sp, _invoiceFont, _blackBrush, _currentX, _currentY);
            
            // An 8-unit gap comes before the rule that closes the order block across the margins.
            _currentY = _currentY + _invoiceFontHeight + 8;
            g.DrawLine(new Pen(Brushes.Black),
                        _rightMargin, _currentY,
                        _leftMargin, _currentY);
        }

        /// <summary>
        /// Builds the table right to left from x 290. The first column, headed by a dot, shows the
        /// product's discount, and each next column is offset by the previous x minus its header
        /// width and a small gap. At most 20 rows are drawn per page.
        /// </summary>
        private void SetInvoiceData(Graphics g, PrintPageEventArgs e)
        {
            int itemsFlag = 0;
            int lineper = 20;
            int discountColumnX = 290 - ((int)g.MeasureString(".", _invoiceFont).Width) - 4; 
            _currentY += _invoiceFontHeight;
            g.DrawString(".", _invoiceFont, _blueBrush, discountColumnX, _currentY);

            int productNameCenter = discountColumnX -
                (int)g.MeasureString("الــــــــصــــنــف", _invoiceFont).Width - 32; ;
            g.DrawString("الــــــــصــــنــف", _invoiceFont, _blueBrush, productNameCenter, _currentY);

            int unitPriceCenter = productNameCenter -(int)g.MeasureString("السعر ", _invoiceFont).Width - 20; 
            g.DrawString("السعر", _invoiceFont, _blueBrush, unitPriceCenter, _currentY);

            int productAmountCenter = unitPriceCenter -(int)g.MeasureString("الكمية", _invoiceFont).Width - 3; 
            g.DrawString("الكمية", _invoiceFont, _blueBrush, productAmountCenter, _currentY);

            // Derived from the price column, while its header is drawn at the fixed x 40.
            _amountPosition = unitPriceCenter -(int)g.MeasureString("السعر الكلي", _invoiceFont).Width - 5;
            g.DrawString("السعر الكلي", _invoiceFont, _blueBrush, 40, _currentY);

            _currentY = _currentY + _invoiceFontHeight + 8;

            for (; itemsFlag < lineper; itemsFlag++)
            {
                // The count is checked before dequeuing, so an empty bill draws no rows and breaks
                // on its first pass.
                if (_salelogs.Count != 0)
                {
                    var item = _salelogs.Dequeue();

                    string text = item.SelectedConnector.Product.Discount.ToString();

                    g.DrawString(text, _invoiceFont, _blackBrush, discountColumnX, _currentY);
                    text = item.SelectedConnector.Product.Name;
                    // Names longer than 40 characters are cut to their first 40.
                    if (text.Length > 40)
                        text = text.Remove(40, text.Length - 40);

                    g.DrawString(text, _invoiceFont, _blackBrush, productNameCenter+1, _currentY);



                    text = $"{item.Price}";
                    g.DrawString(text, _invoiceFont, _blackBrush, unitPriceCenter, _currentY);
                    text = item.Amount.ToString();
                    g.DrawString(text, _invoiceFont, _blackBrush, productAmountCenter, _currentY);


                    text = $"{item.Discount:%}";
                    g.DrawString(text, _invoiceFont, _blackBrush, unitPriceCenter, _currentY);


                    text = $"{item.Total}";
                    // Right-aligns each row total so that its right edge sits at _amountPosition
                    // minus the header width plus 40.
                    int totalCenter = _amountPosition - (int)g.MeasureString("السعر الكلي", _invoiceFont).Width;
                    totalCenter -= (int)g.MeasureString(text, _invoiceFont).Width;
                    g.DrawString(text, _invoiceFont, _blackBrush, totalCenter + 40, _currentY);
                    _currentY += _invoiceFontHeight;
                }

                if (_salelogs.Count == 0)
                {
                    _stopReading = true;
                    break;
                }
                
            }

            // True only when all 20 rows were drawn and items remain; a break on the drained queue
            // leaves itemsFlag below 20.
            e.HasMorePages = itemsFlag >= lineper;
            if(_stopReading)
            {
                SetInvoiceTotal(g);
            }
            g.Dispose();
        }

        /// <summary>
        /// Runs only on the last page: a rule across the margins, then the red total label and the
        /// bill total positioned from _amountPosition.
        /// </summary>
        private void SetInvoiceTotal(Graphics g)
        {
            _currentY += 8;
            g.DrawLine(new Pen(Brushes.Black), _leftMargin, _currentY, _rightMargin, _currentY);

            g.DrawLine(new Pen(Brushes.Black), _leftMargin, _currentY, _rightMargin, _currentY);
            int totalTextCenter = _amountPosition - (int)g.MeasureString("السعر الكلي", _invoiceFont).Width;
            int subTotalTextCenter = _amountPosition - (int)g.MeasureString("اجــمــالــي الــفــاتــورة", _invoiceFont).Width;

            _currentY += 8;

            g.DrawString("اجمالي الفاتورة", _invoiceFont, _redBrush, subTotalTextCenter + g.MeasureString("السعر الكلي", _invoiceFont).Width, _currentY);

            string text = $"{_subTotal}";
            int subTotalCenter = totalTextCenter - (int)g.MeasureString(text, _invoiceFont).Width;
            _currentY += 17;
            g.DrawString(text, _invoiceFont, _blackBrush, subTotalCenter + 55, _currentY);
            g.DrawString("تصميم وبرمجة : م.سامي حداد", _invoiceFont, _blackBrush, subTotalCenter + 150, _currentY);


        }
        /// <summary>
        /// Opens a modeless preview and shows any exception text in a message box.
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
        /// Prints only when the dialog returns OK, using the settings it applied to the document.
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
        /// Prints straight to the document's current printer without a dialog.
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
