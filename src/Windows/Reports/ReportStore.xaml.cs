
/*
 * A WPF window that turns the in-memory entity collections under My.Entities into printable stock
 * reports. Each of the four button handlers reads from the Local collections, which hold only
 * entities already loaded, and does not query the database. It writes summary figures into the
 * named text elements, clears contentRowGroup and refills it with one bordered row per item. It
 * then passes the document doc to DoThePrint. The handlers share these XAML elements, so a value
 * one report does not set keeps whatever an earlier click left there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace QuateFen.Windows.Reports
{
    /// <summary>
    /// Interaction logic for ReportStore.xaml
    /// </summary>
    public partial class ReportStore : Window
    {
        /// <summary>
        /// Stamps the construction time as the date's data context and lists the loaded stores in
        /// the combo box by their Name property, which Button_Click_3 later matches against.
        /// </summary>
        public ReportStore()
        {
            InitializeComponent();
            datetimenow.DataContext = DateTime.Now;
            com_NameStore.ItemsSource = My.Entities.Stores.Local;
            com_NameStore.DisplayMemberPath = "Name";
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            using (var entities = new Model.MatrixEntities())
            {
                // Where is deferred, so this filter on non-negative ID runs again for the Sum
                // below and again for the foreach loop.
                var products = My.Entities.Products.Local.Where(x => x.ID >= 0);
                var productStores = My.Entities.Stores_Products.Local;
                var productEl5zn = My.Entities.RasedEs.Local;

                datetimenow.Text = DateTime.Now.ToString();
                // Sum and Count return 0 on an empty collection, so an empty report still prints
                // zeros rather than failing.
                sumRun.Text = products.Sum(x => x.Amount).ToString();
                sumRaseditems.Text = productStores.Count().ToString();
                sumRasedEl5zna.Text = productEl5zn.Sum(x => x.Amount).ToString();

                // Rows are cleared first so that repeated clicks replace the table instead of
                // appending to it.
                contentRowGroup.Rows.Clear();
                // loop in the data collection
                foreach (var productitem in products)
                {
                    // create its new row 
                    TableRow NewRow = new TableRow();
                    // Add a header cell to this row 
                    NewRow.Cells.Add(
                        new TableCell(
                        new Paragraph(new Run(productitem.Amount.ToString("F1"))))
                        { BorderThickness = new Thickness(0, 1, 0, 1), BorderBrush = Brushes.Black });
                    // Add a Class   cell to this row 
                    NewRow.Cells.Add(
                        new TableCell(
                        new Paragraph(new Run(productitem.Name)))
                        { BorderThickness = new Thickness(0, 1, 0, 1), BorderBrush = Brushes.Black });

                    contentRowGroup.Rows.Add(NewRow);
                }



                // Printing comes last so that the document already holds the new rows and totals.
                DoThePrint(doc);

            }
        }

        /// <summary>
        /// Prints a copy of the given document, so the paging settings below change only the copy
        /// and leave the document on screen as it was.
        /// </summary>
        private void DoThePrint(System.Windows.Documents.FlowDocument document)
        {
            // The alignment is set on the source document itself, so it stays changed after the
            // print.
            document.TextAlignment = TextAlignment.Center;
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            System.Windows.Documents.TextRange source = new
                System.Windows.Documents.TextRange(document.ContentStart, document.ContentEnd);
            // Saving the full content range as XAML and loading it into a new FlowDocument is what
            // produces the separate copy.
            source.Save(stream, System.Windows.DataFormats.Xaml);
            // The stream is rewound so that Load reads from the start of what Save just wrote.
            stream.Position = 0;
            FlowDocument FlowDoc = new FlowDocument();
            TextRange dest = new TextRange(FlowDoc.ContentStart, FlowDoc.ContentEnd);
            dest.Load(stream, System.Windows.DataFormats.Xaml);
            System.Printing.PrintDocumentImageableArea area = null;
            // This call shows a print dialog and fills area with the chosen printer's page
            // geometry. If the dialog is cancelled, nothing is printed.
            System.Windows.Xps.XpsDocumentWriter writer = System.Printing.PrintQueue.CreateXpsDocumentWriter(ref area);
            if (writer != null && area != null)
            {
                DocumentPaginator paginator = ((IDocumentPaginatorSource)FlowDoc).DocumentPaginator;
                // Each page uses the full media size, for example the width and height of the
                // selected paper.
                paginator.PageSize = new System.Windows.Size(area.MediaSizeWidth, area.MediaSizeHeight);
                // An infinite column width keeps the flow document in one column instead of
                // splitting a wide page into several.
                FlowDoc.ColumnWidth = double.PositiveInfinity;
                writer.Write(paginator);
            }


        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            using (var entities = new Model.MatrixEntities())
            {

                // Keeps store entries whose quantity is at or below the product's reorder limit. A
                // quantity equal to the limit is included.
                var productStores = My.Entities.Stores_Products.Local.Where(x => x.Amount <= x.Product.Demandlimit);

                // Keeps products with an amount below 1, for example 0 or 0.5.
                var prods = My.Entities.Products.Local.Where(x => x.Amount < 1);

                // Here sumRun totals the low-stock store quantities and sumRasedEl5zna counts low
                // products. These are not the meanings the first report gives the same elements.
                sumRun.Text = productStores.Sum(x => x.Amount).ToString();
                sumRasedEl5zna.Text = prods.Count().ToString();
                datetimenow.Text = DateTime.Now.ToString();
                sumRaseditems.Text = productStores.Count().ToString();
                sumRun1.Text = prods.Sum(x => x.Amount).ToString();
                // The row cells come from the store entry's own Amount and from its Product's
                // Name.
                contentRowGroup.Rows.Clear();
                // loop in the data collection
                foreach (var productitem in productStores)
                {
                    // create its new row 
                    TableRow NewRow = new TableRow();
                    // Add a header cell to this row 
                    NewRow.Cells.Add(
                        new TableCell(
                        new Paragraph(new Run(productitem.Amount.ToString("F1"))))
                        { BorderThickness = new Thickness(0, 1, 0, 1), BorderBrush = Brushes.Black });
                    // Add a Class   cell to this row 
                    NewRow.Cells.Add(
                        new TableCell(
                        new Paragraph(new Run(productitem.Product.Name)))
                        { BorderThickness = new Thickness(0, 1, 0, 1), BorderBrush = Brushes.Black });

                    contentRowGroup.Rows.Add(NewRow);
                }



                DoThePrint(doc);
            }
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            using (var entities = new Model.MatrixEntities())
            {

                // This report sets only the date and the rows. The summary elements keep the
                // figures from the previous report.
                var prods = My.Entities.Products.Local.Where(x => x.ID >= 0);
                datetimenow.Text = DateTime.Now.ToString();
                contentRowGroup.Rows.Clear();
                // loop in the data collection
                foreach (var productitem in prods)
                {
                    // create its new row 
                    TableRow NewRow = new TableRow();
                    // Add a header cell to this row 
                    NewRow.Cells.Add(
                        new TableCell(
                        new Paragraph(new Run(productitem.Amount.ToString("F1"))))
                        { BorderThickness = new Thickness(0, 1, 0, 1), BorderBrush = Brushes.Black });
                    // Add a Class   cell to this row 
                    NewRow.Cells.Add(
                        new TableCell(
                        new Paragraph(new Run(productitem.Name)))
                        { BorderThickness = new Thickness(0, 1, 0, 1), BorderBrush = Brushes.Black });

                    contentRowGroup.Rows.Add(NewRow);
                }



                DoThePrint(doc);
            }
        }

        /// <summary>
        /// Groups one product with its bill items. The two totals are recomputed by summing Sold on
        /// every read, and an empty list gives 0.
        /// </summary>
        public class TempSoldProducts
        {
            public Model.Product Prod { get; set; }

            public List<Model.BillItem> Sold { get; } = new List<Model.BillItem>();

            public decimal TotalSoldAmount => Sold.Sum(x => x.Amount);

            public decimal TotalSoldValue => Sold.Sum(x => x.Total);
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            using (var entities = new Model.MatrixEntities())
            {

                // The store name is compared by exact, case-sensitive equality with the combo box
                // text. Because Where is deferred, that text is read again each time the query is
                // enumerated.
                var productStores = My.Entities.Stores_Products.Local.Where(x => x.Store.Name == com_NameStore.Text);

                // Unlike Button_Click_1, this filter also includes products whose amount is
                // exactly 1.
                var prods = My.Entities.Products.Local.Where(x => x.Amount <= 1);
                sumRun.Text = productStores.Sum(x => x.Amount).ToString();
                sumRun1.Text = prods.Sum(x => x.Amount).ToString();


                contentRowGroup.Rows.Clear();
                // loop in the data collection
                foreach (var productitem in productStores)
                {
                    // create its new row 
                    TableRow NewRow = new TableRow();
                    // Add a header cell to this row 
                    NewRow.Cells.Add(
                        new TableCell(
                        new Paragraph(new Run(productitem.Amount.ToString("F1"))))
                        { BorderThickness = new Thickness(0, 1, 0, 1), BorderBrush = Brushes.Black });
                    // Add a Class   cell to this row 
                    NewRow.Cells.Add(
                        new TableCell(
                        new Paragraph(new Run(productitem.Product.FullExport.ToString("F1"))))
                        { BorderThickness = new Thickness(0, 1, 0, 1), BorderBrush = Brushes.Black });

                    // The columns run store quantity, FullExport, price and product name. The
                    // table layout in the XAML must have four columns to match.
                    NewRow.Cells.Add(new TableCell(
                        new Paragraph(new Run(productitem.Product.Price.ToString("F1"))))
                    { BorderThickness = new Thickness(0, 1, 0, 1), BorderBrush = Brushes.Black });
                    NewRow.Cells.Add(new TableCell(
                        new Paragraph(new Run(productitem.Product.Name)))
                    { BorderThickness = new Thickness(0, 1, 0, 1), BorderBrush = Brushes.Black });

                    contentRowGroup.Rows.Add(NewRow);
                }



                DoThePrint(doc);
            }
        }
    }


}
