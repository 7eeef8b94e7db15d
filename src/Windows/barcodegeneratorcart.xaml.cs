/*
 * Shows the shared barcode cart in a grid and prints labels for it to the printer named in the
 * loaded profile. Each row's buttons print that item or remove it after a confirmation. Print-all
 * prints every item in the small or big layout, depending on two checkboxes that the handlers at
 * the end keep from both being checked. Each copy is sent as its own print job. Closing the window
 * clears My.CartWindow.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using QuateFen.Helper;
using QuateFen.Model;
using System.ComponentModel;
using System.Printing;

namespace QuateFen.Windows
{
    /// <summary>
    /// Interaction logic for BarcodeGeneratorCart.xaml
    /// </summary>
    public partial class BarcodeGeneratorCart : Window
    {
        public BarcodeGeneratorCart()
        {
            InitializeComponent();
            // The grid shows the shared cart collection itself, so the remove and print handlers
            // act on the same items the user sees.
            dg.ItemsSource = My.BarcodeCart;
        }

        /// <summary>
        /// Called only by PrintAllButton_Click when PrintBig is checked. It differs from
        /// generateDocument by a leading text run and by keeping the default font size.
        /// </summary>
        private FlowDocument generateDocumentBig(BarcodeCartItem item)
        {
            var document = new FlowDocument(
                new Paragraph
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    Inlines =
                    {
                        new Run("1SRo1SRo"),
                        new Image { Source = item.Image, Stretch = System.Windows.Media.Stretch.Fill, Height = 20 },
                        new Run(item.Product.Name + "\n"),
                        new Run($"السعر : {item.Product.Price}"),
                    },
                    TextAlignment = TextAlignment.Center
                });
            document.TextAlignment = TextAlignment.Center;
            document.PagePadding = new Thickness(0);
            return document;
        }
        /// <summary>
        /// Builds one centered label: the barcode image stretched to a height of 20, the product
        /// name ending in a line break, then the price line at font size 10. Zero margin, padding
        /// and page padding let the label use the whole printable area.
        /// </summary>
        private FlowDocument generateDocument(BarcodeCartItem item)
        {
            var document = new FlowDocument(
                new Paragraph
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    Inlines =
                    {
                        new Image { Source = item.Image, Stretch = System.Windows.Media.Stretch.Fill, Height = 20 },
                        new Run(item.Product.Name+"\n"),
                        new Run($"السعر : {item.Product.Price}"),
                    },
                    FontSize = 10,
                    TextAlignment = TextAlignment.Center
                });
            document.TextAlignment = TextAlignment.Center;
            document.PagePadding = new Thickness(0);
            return document;
        }

        private void SinglePrintButton_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn != null)
            {
                // The buttons sit in grid rows, so their DataContext is that row's cart item. A
                // sender that is not a Button, or a context that is not a BarcodeCartItem, does
                // nothing.
                var item = btn.DataContext as BarcodeCartItem;
                if (item != null && MessageBox.Show(Loc.T("Msg.Items.ConfirmPrint"), Loc.T("Common.Confirm"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    var profile = ProfileManagment.Load_My();

                    var pd = new PrintDialog();
                    // The dialog is never shown. It only supplies a queue for the profile's
                    // printer and that queue's printable area.
                    pd.PrintQueue = new PrintQueue(new PrintServer(), profile.PrinterName);
                    // One print job per copy. For example, an AmountToPrint of 3 sends jobs named
                    // "Barcode 0 - …" through "Barcode 2 - …". Zero or a negative value prints
                    // nothing.
                    for (var i = 0; i < item.AmountToPrint; i++)
                    {
                        var document = generateDocument(item);
                        // Setting the column width to the printable width keeps the label in a
                        // single column across the page. The page size set below makes each
                        // document paginate to the printable area.
                        document.ColumnWidth = pd.PrintableAreaWidth;
                        var idpSource = document as IDocumentPaginatorSource;
                        var paginator = idpSource.DocumentPaginator;
                        paginator.PageSize = new Size(pd.PrintableAreaWidth, pd.PrintableAreaHeight);
                        pd.PrintDocument(paginator, $"Barcode {i} - {item.Product.Barcode}");
                    }
                }
            }
        }

        private void RemoveFromCartButton_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn != null)
            {
                var item = btn.DataContext as BarcodeCartItem;
                if (item != null && MessageBox.Show(Loc.T("Msg.Items.BarcodeConfirmDelete"), Loc.T("Common.Confirm"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // Removed only after the user confirms.
                    My.BarcodeCart.Remove(item);
                }
            }
        }

        private void PrintAllButton_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(Loc.T("Msg.Items.BarcodeConfirmPrintAll"), Loc.T("Common.Confirm"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                var profile = ProfileManagment.Load_My();

                var pd = new PrintDialog();
                pd.PrintQueue = new PrintQueue(new PrintServer(), profile.PrinterName);

                // These are two separate checks. Since the checkbox handlers uncheck the other
                // box, normally only one layout is sent, and with neither box checked nothing
                // prints.
                if (PrintSmall.IsChecked == true)
                    foreach (BarcodeCartItem item in My.BarcodeCart)
                        for (var i = 0; i < item.AmountToPrint; i++)
                        {
                            // Same label as generateDocument, at font size 8.
                            var document = new FlowDocument(
                                new Paragraph
                                {
                                    Margin = new Thickness(0),
                                    Padding = new Thickness(0),
                                    Inlines =
                                {
                                    new Image { Source = item.Image, Stretch = System.Windows.Media.Stretch.Fill, Height = 20 },
                                    new Run(item.Product.Name+"\n"),
                                    new Run($"1السعر : {item.Product.Price}"),
                                },
                                    FontSize = 8,
                                    TextAlignment = TextAlignment.Center
                                });
                            document.TextAlignment = TextAlignment.Center;
                            document.PagePadding = new Thickness(0);
                            // A second copy of the label is appended with a top margin of 5, so
                            // each small job carries two stacked labels.
                            var paragraph = new Paragraph();
                            paragraph.Margin = new Thickness(0, 5, 0, 0);
                            paragraph.Padding = new Thickness(0);
                            paragraph.Inlines.Add(new Image { Source = item.Image, Stretch = System.Windows.Media.Stretch.Fill, Height = 20 });
                            paragraph.Inlines.Add(new Run(item.Product.Name + "\n"));
                            paragraph.Inlines.Add(new Run($"السعر2 : {item.Product.Price}"));
                            paragraph.FontSize = 8;
                            paragraph.TextAlignment = TextAlignment.Center;
                            document.Blocks.Add(paragraph);



                            document.ColumnWidth = pd.PrintableAreaWidth;
                            var idpSource = document as IDocumentPaginatorSource;
                            var paginator = idpSource.DocumentPaginator;
                            paginator.PageSize = new Size(pd.PrintableAreaWidth, pd.PrintableAreaHeight);
                            pd.PrintDocument(paginator, $"Barcode {i} - {item.Product.Barcode}");
                        }
                if (PrintBig.IsChecked == true)
                    foreach (BarcodeCartItem item in My.BarcodeCart)
                        for (var i = 0; i < item.AmountToPrint; i++)
                        {
                            // Big layout: same page setup and one job per copy as the small path.
                            var document = generateDocumentBig(item);
                            document.ColumnWidth = pd.PrintableAreaWidth;
                            var idpSource = document as IDocumentPaginatorSource;
                            var paginator = idpSource.DocumentPaginator;
                            paginator.PageSize = new Size(pd.PrintableAreaWidth, pd.PrintableAreaHeight);
                            pd.PrintDocument(paginator, $"Barcode {i} - {item.Product.Barcode}");
                        }

            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Drops the shared reference once this window closes.
            My.CartWindow = null;
        }

        private void DataGrid_Unloaded(object sender, RoutedEventArgs e)
        {
            var dg = (DataGrid)sender;
            // Commits a row edit still in progress, such as a typed AmountToPrint, so it reaches
            // the bound cart item instead of being lost when the grid unloads.
            dg.CommitEdit(DataGridEditingUnit.Row, true);
        }

        private void PrintBig_Checked(object sender, RoutedEventArgs e)
        {
            // Checking PrintBig clears PrintSmall.
            if (PrintBig.IsChecked == true)
            {
                PrintSmall.IsChecked = false;
            }
        }

        private void PrintSmall_Click(object sender, RoutedEventArgs e)
        {
            // A click that leaves PrintSmall checked clears PrintBig.
            if (PrintSmall.IsChecked == true)
            {
                PrintBig.IsChecked = false;
            }
        }

        private void PrintSmall_Checked(object sender, RoutedEventArgs e)
        {
            // Clears PrintBig when PrintSmall becomes checked. If PrintSmall reads unchecked here,
            // PrintBig is checked instead, so a layout stays selected.
            if (PrintBig.IsChecked == true)
            {
                PrintBig.IsChecked = false;
            }
            if (PrintSmall.IsChecked == false)
            {
                PrintBig.IsChecked = true;
            }
        }
    }
}
