/*
 * Builds printable stock reports from entity data that the constructor loads into the shared
 * My.Entities context. Each button handler filters the Local views, writes totals into named runs,
 * and rebuilds the rows of contentRowGroup. It then hands the doc FlowDocument to DoThePrint,
 * which copies it and sends the copy to a printer that the user picks. TempSoldProducts collects
 * the bill items for one product and sums their amounts and totals.
 */
using QuateFen.Model;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Xps;

namespace QuateFen.Windows.Reports
{
    /// <summary>
    /// Interaction logic for ReportCashDraw.xaml
    /// </summary>
    public partial class ReportCashDraw : Window
    {
        public ReportCashDraw()
        {
            InitializeComponent();
            datetimenow.DataContext = DateTime.Now;
            // The reports read the Local views below, so products, stock rows and safe movements
            // are loaded here.
            My.Entities.Products.Load();
            My.Entities.Stores_Products.Load();
            My.Entities.RasedEs.Load();
            // Lists the stores that the shared context already tracks, by name; Button_Click_3
            // later compares the combo text against Store.Name.
            com_NameStore.ItemsSource = My.Entities.Stores.Local;
            com_NameStore.DisplayMemberPath = "Name";
        }

        /// <summary>
        /// Prints every product's amount and name, plus three totals: product amounts, stock value,
        /// and RasedEs amounts.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            using (var db = new MatrixEntities())
            {
               // The Where is deferred, so Local is enumerated once by Sum and again by the
               // foreach below.
               var s =My.Entities.Products.Local.Where(x => x.ID >= 0);
                var b =My.Entities.Stores_Products.Local;
                var c = My.Entities.RasedEs.Local;
                datetimenow.Text = DateTime.Now.ToString();
                sumRun.Text = s.Sum(x => x.Amount).ToString();
                // Stock value adds FullExport times Amount for each store row; for example, 4
                // units at 2.5 add 10.
                sumRaseditems.Text = b.Sum(x => x.Product.FullExport * x.Amount).ToString();
                sumRasedEl5zna.Text = c.Sum(x => x.Amount).ToString();
                // Rows are cleared first, so each report replaces the previous one instead of
                // appending to it.
                contentRowGroup.Rows.Clear();
                foreach (var item in s)
                {
                    TableRow tr = new TableRow();
                    // "F1" gives one decimal place, so 3 prints as "3.0" and 2.54 as "2.5".
                    tr.Cells.Add(new TableCell(new Paragraph(new Run(item.Amount.ToString("F1"))))
                    {
                        // Only top and bottom borders are drawn, which gives horizontal rule lines
                        // between rows.
                        BorderThickness = new Thickness(0, 1, 0, 1),
                        BorderBrush = System.Windows.Media.Brushes.Black
                    });
                    tr.Cells.Add(new TableCell(new Paragraph(new Run(item.Name)))
                    {
                        BorderThickness = new Thickness(0, 1, 0, 1),
                        BorderBrush = System.Windows.Media.Brushes.Black
                    });

                    contentRowGroup.Rows.Add(tr);
                }
                // Printing happens after the rows are filled, so the printed copy includes them.
                DoThePrint(doc);
            }
        }
        /// <summary>
        /// Copies the document by saving it to XAML in memory and loading that into a new
        /// FlowDocument. The page size and column width are then set on the copy, not on the
        /// on-screen document.
        /// </summary>
        private void DoThePrint(System.Windows.Documents.FlowDocument document)
        {

            // The alignment is set before the save, so it carries into the printed copy and also
            // stays on the original.
            document.TextAlignment = System.Windows.TextAlignment.Center;

            MemoryStream s = new MemoryStream();
            TextRange source = new TextRange(document.ContentStart, document.ContentEnd);
            source.Save(s, DataFormats.Xaml);
            // The stream must be rewound, or Load would start reading at the end and get nothing.
            s.Position = 0;
            var d = new System.Windows.Documents.FlowDocument();
            var destination = new TextRange(d.ContentStart, d.ContentEnd);
            destination.Load(s, DataFormats.Xaml);

            PrintDocumentImageableArea ia = null;
            // This shows the print dialog; the writer and the imageable area come back null when
            // the user cancels, so nothing prints.
            XpsDocumentWriter docWriter = PrintQueue.CreateXpsDocumentWriter(ref ia);


            if (docWriter != null && ia != null)
            {
                DocumentPaginator paginator = ((IDocumentPaginatorSource)d).DocumentPaginator;

                // Each page takes the full media size of the chosen paper.
                paginator.PageSize = new System.Windows.Size(ia.MediaSizeWidth, ia.MediaSizeHeight);
                // An infinite column width keeps the content in one column spanning the page
                // instead of several narrow ones.
                d.ColumnWidth = double.PositiveInfinity;
                docWriter.Write(paginator);
            }
        }

        /// <summary>
        /// Low-stock report: lists store rows whose amount is at or below the product's
        /// Demandlimit, with amount, FullExport, price and name.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            using (var db = new MatrixEntities())
            {
                var b =My.Entities.Stores_Products.Local.Where(x => x.Amount<= x.Product.Demandlimit);
                // A separate total covers products whose own Amount is at most 1; it is not shown
                // as rows.
                var bb =My.Entities.Products.Local.Where(x => x.Amount <= 1);
                sumRun.Text = b.Sum(x => x.Amount).ToString();
                sumRun1.Text = bb.Sum(x => x.Amount).ToString();
                contentRowGroup.Rows.Clear();
                foreach (var item in b)
                {
                    TableRow tr = new TableRow();
                    tr.Cells.Add(new TableCell(new Paragraph(new Run(item.Amount.ToString("F1"))))
                    {
                        BorderThickness = new Thickness(0, 1, 0, 1),
                        BorderBrush = System.Windows.Media.Brushes.Black
                    });
                    tr.Cells.Add(new TableCell(new Paragraph(new Run(item.Product.FullExport.ToString("F1"))))
                    {
                        BorderThickness = new Thickness(0, 1, 0, 1),
                        BorderBrush = System.Windows.Media.Brushes.Black
                    });
                    tr.Cells.Add(new TableCell(new Paragraph(new Run(item.Product.Price.ToString("F1"))))
                    {
                        BorderThickness = new Thickness(0, 1, 0, 1),
                        BorderBrush = System.Windows.Media.Brushes.Black
                    });
                    tr.Cells.Add(new TableCell(new Paragraph(new Run(item.Product.Name)))
                    {
                        BorderThickness = new Thickness(0, 1, 0, 1),
                        BorderBrush = System.Windows.Media.Brushes.Black
                    });

                    contentRowGroup.Rows.Add(tr);
                }
                DoThePrint(doc);

            }
        }

        /// <summary>
        /// Prints amount and name for all products and updates the date text; unlike the other
        /// reports, it sets no totals.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            using (var db = new MatrixEntities())
            {
                var a = My.Entities.Products.Local.Where(x => x.ID >= 0);
                datetimenow.Text = DateTime.Now.ToString();
                contentRowGroup.Rows.Clear();
                foreach (var item in a)
                {
                    TableRow tr = new TableRow();
                    tr.Cells.Add(new TableCell(new Paragraph(new Run(item.Amount.ToString("F1"))))
                    {
                        BorderThickness = new Thickness(0, 1, 0, 1),
                        BorderBrush = System.Windows.Media.Brushes.Black
                    });
                    tr.Cells.Add(new TableCell(new Paragraph(new Run(item.Name)))
                    {
                        BorderThickness = new Thickness(0, 1, 0, 1),
                        BorderBrush = System.Windows.Media.Brushes.Black
                    });

                    contentRowGroup.Rows.Add(tr);
                }
                DoThePrint(doc);

            }
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            using (var db = new MatrixEntities())
            {
                // The match is exact against the combo text, so an empty or mistyped name gives no
                // rows and a zero total.
                var b =My.Entities.Stores_Products.Local.Where(x=>x.Store.Name == com_NameStore.Text);

                var bb =My.Entities.Products.Local.Where(x => x.Amount <= 1);
                sumRun.Text = b.Sum(x => x.Amount).ToString();
                sumRun1.Text = bb.Sum(x => x.Amount).ToString();
                contentRowGroup.Rows.Clear();
                foreach (var item in b)
                {
                    TableRow tr = new TableRow();
                    // The store ID goes through "F1" too, so ID 5 prints as "5.0".
                    tr.Cells.Add(new TableCell(new Paragraph(new Run(item.Store.ID.ToString("F1"))))
                    {
                        BorderThickness = new Thickness(0, 1, 0, 1),
                        BorderBrush = System.Windows.Media.Brushes.Black
                    });
                    tr.Cells.Add(new TableCell(new Paragraph(new Run(item.Product.FullExport.ToString("F1"))))
                    {
                        BorderThickness = new Thickness(0, 1, 0, 1),
                        BorderBrush = System.Windows.Media.Brushes.Black
                    });
                    tr.Cells.Add(new TableCell(new Paragraph(new Run(item.Product.Price.ToString("F1"))))
                    {
                        BorderThickness = new Thickness(0, 1, 0, 1),
                        BorderBrush = System.Windows.Media.Brushes.Black
                    });
                    tr.Cells.Add(new TableCell(new Paragraph(new Run(item.Product.Name)))
                    {
                        BorderThickness = new Thickness(0, 1, 0, 1),
                        BorderBrush = System.Windows.Media.Brushes.Black
                    });

                    contentRowGroup.Rows.Add(tr);
                }
                DoThePrint(doc);

            }
        }
        /// <summary>
        /// Holds one product with the bill items sold for it; both totals are recomputed from the
        /// list on every read.
        /// </summary>
        public class TempSoldProducts
        {
            /// <summary>
            /// The list is created with the object and never replaced, so Sold is never null.
            /// </summary>
            private List<BillItem> _items = new List<BillItem>();
            public Product Prod { get; set; }

            public List<BillItem> Sold => _items;
            /// <summary>
            /// An empty list gives 0 for both totals.
            /// </summary>
            public decimal TotalSoldAmount => Sold.Sum(x => x.Amount);
            public decimal TotalSoldValue => Sold.Sum(x => x.Total);

        }

    }
}
