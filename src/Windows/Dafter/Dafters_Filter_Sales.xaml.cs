/*
 * Builds a WPF sales and ledger report window over DaftarToDay ledger rows, sales bill lines and
 * supplier bill lines, filtered by the TXT_From and TXT_To pickers. Most actions follow one path:
 * work out day bounds from the pickers, read rows through a short-lived MatrixEntities or from
 * My.Entities, group lines into per-product, per-menu, per-group or per-customer accumulators
 * keyed by ID, sort them descending, and bind them to a grid or draw them on a canvas. The data
 * field holds the ledger rows last bound to dgv_DaftarToday, and Btn_PrintData_Click prints that
 * list, so a print follows the most recent filter. Each handler switches grid visibility itself,
 * so the order of calls decides which grid ends up shown. Invoice, payment and ranking prints pass
 * parameters and a dataset to RDCLDirectPrint, and CHK_A4 chooses between an A4 template and a
 * narrow one.
 */
using QuateFen.Helper;
using QuateFen.Model;
using QuateFen.Model.Helper;
using QuateFen.Reports;
using Microsoft.Reporting.WinForms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
namespace QuateFen.Windows.Dafter
{
    /// <summary>
    /// Interaction logic for Dafters_Filter_Sales.xaml
    /// </summary>
    public partial class Dafters_Filter_Sales : Window
    {
        /// <summary>
        /// Ledger rows bound to dgv_DaftarToday. The constructor, Btn_LoadData_Click and the filter
        /// handlers replace it, and Btn_PrintData_Click passes it as the report dataset.
        /// Button_Click_17 declares a local with the same name, so it leaves this field untouched.
        /// </summary>
        private List<DaftarToDay> data;

        /// <summary>
        /// Foreground for textual parts of WPF chart visuals. Uses app theme resource "TextPri".
        /// </summary>
        private Brush ChartTextBrush() => (Brush)TryFindResource("TextPri") ?? Brushes.Black;

        /// <summary>
        /// InitializeComponent runs first because every later step uses named controls. The Load
        /// calls fill the Local collections of those My.Entities sets. Button_Click_17 filters
        /// Stores_Products.Local and reads each Product through it, so what it lists depends on
        /// these loads.
        /// </summary>
        public Dafters_Filter_Sales()
        {
            InitializeComponent();
            StartupLoadWindowSelector.EnsureFullBillsLoaded();
            My.Entities.Suppliers.Load();
            My.Entities.Stores.Load();
            My.Entities.Products.Load();
            My.Entities.Stores_Products.Load();

            // Sets the window's XmlLanguage from My.MyLanguage, so bindings inside the window
            // format dates and numbers for that culture.
            Language = System.Windows.Markup.XmlLanguage.GetLanguage(My.MyLanguage);
            using (MatrixEntities db = new MatrixEntities())
            {
                // Bindings in the XAML resolve against the window's own members.
                this.DataContext = this;

                var xr = db.DaftarToDays.Count();
                // The first grid lists sales-invoice ledger rows from every date, because no range
                // has been chosen yet. ToList materializes them before the context is disposed.
                data = db.DaftarToDays.Where(x => x.Type_Sand == "فاتورة مبيعات").ToList();
                dgv_DaftarToday.ItemsSource = CollectionViewSource.GetDefaultView(data);

                // Fills the type selector with each distinct Type_Sand, wrapped in an anonymous
                // object whose Type_Sand property is the DisplayMemberPath. CMP_Sanad.Text then
                // yields the bare string that Btn_LoadData_Click and Btn_CustomerCheck_Click
                // filter on. With no ledger rows the list is empty and nothing is selected.
                CMP_Sanad.ItemsSource = db.DaftarToDays.Select(q => new { q.Type_Sand }).Distinct().ToList();
                CMP_Sanad.DisplayMemberPath = "Type_Sand";
                CMP_Sanad.SelectedIndex = 0;


            }
        }

        /// <summary>
        /// Reads every ledger row, of all types, whose Time lies between the two raw picker values,
        /// time of day included and both ends inclusive. LoadDatedBillItems widens its range to
        /// whole days instead. Example: From at 08:00 on day 1 and To at 18:00 on day 2 leave out
        /// day-1 rows stamped before 08:00. LoadData and each filter handler call this separately.
        /// </summary>
        private List<DaftarToDay> LoadDaftarRangeRows()
        {
            using var db = new MatrixEntities();
            return db.DaftarToDays.Where(x => x.Time >= TXT_From.Value && x.Time <= TXT_To.Value).ToList();
        }

        /// <summary>
        /// Bill lines whose invoice header falls in the selected calendar range (inclusive days).
        /// </summary>
        private List<BillItem> LoadDatedBillItems()
        {
            // Truncates both pickers to midnight and adds one day to the end, so the query
            // compares the raw Time against plain values. Example: From 15:00 on day 3 and To
            // 08:00 on day 5 give bounds of day 3 00:00 (inclusive) and day 6 00:00 (exclusive).
            var fromInclusive = TXT_From.Value.Date;
            var toExclusive = TXT_To.Value.Date.AddDays(1);
            using var db = new MatrixEntities();
            // Each Include loads a navigation that callers read after this context is disposed at
            // the end of the method. OwnerBill serves the date test, SelectedConnector.Product the
            // per-product grouping, TheMenu LoadSalesData, and TheMenu.SelectedConnectorGroup
            // SalesGroup. The filter drops lines that have no OwnerBill.
            return db.BillItems
                .Include(z => z.OwnerBill)
                .Include(z => z.TheMenu)
                .Include(z => z.TheMenu.SelectedConnectorGroup)
                .Include(z => z.SelectedConnectorGroup)
                .Include(z => z.SelectedConnector)
                .Include(z => z.SelectedConnector.Product)
                .Where(z => z.OwnerBill != null && z.OwnerBill.Time >= fromInclusive && z.OwnerBill.Time < toExclusive)
                .ToList();
        }


        /// <summary>
        /// Recomputes the range summary in order: ledger totals into two text boxes, per-product
        /// quantities into dg2_Copy1, the menu bar chart, the customer count and bar chart, the pie
        /// with legend, and the horizontal customer chart. Button_Click_3 and the month buttons
        /// call it with null arguments, which it never reads. After it runs, every grid hidden here
        /// stays hidden until another handler shows one, dg2_Copy1 included even though it is
        /// filled.
        /// </summary>
        private void displayAllData(object sender, RoutedEventArgs e)
        {
            // Clears the ledger-filter radios, because the grids they drive are about to be
            // hidden.
            rd_All.IsChecked = false;
            rd_bills.IsChecked = false;
            rd_recallBills.IsChecked = false;
            rd_PuBills.IsChecked = false;
            rd_recallPu.IsChecked = false;
            dg2_Copy1.Visibility = Visibility.Hidden;
            dg2_Copy2.Visibility = Visibility.Hidden;
            dg_GroupSales.Visibility = Visibility.Hidden;
            dgv_DaftarToday.Visibility = Visibility.Hidden;
            // The net-sales and delivery totals come from the ledger, read fresh for sales
            // invoices in the chosen days.
            var fromDay = TXT_From.Value.Date;
            var toDayExclusive = TXT_To.Value.Date.AddDays(1);
            List<DaftarToDay> filteredData;
            using (var db = new MatrixEntities())
            {
                filteredData = db.DaftarToDays.Where(z => z.Type_Sand == "فاتورة مبيعات" && z.Time >= fromDay && z.Time < toDayExclusive).ToList();
            }
            // Net sales are Paid minus Delievery over the sales rows. Example: two rows with Paid
            // 1000 and 200 and Delievery 50 and 0 show 50.00 for delivery and 1150.00 for net
            // sales. With no rows both sums are zero and both boxes show 0.00.
            var sumPaid = filteredData.Sum(z => z.Paid);
            var sumDeliv = filteredData.Sum(z => z.Delievery);
            txt_TotalDelievery.Text = sumDeliv.ToString("F2");
            txt_TotalSales_S.Text = (sumPaid - sumDeliv).ToString("F2");
            // Reads bill lines for the same whole-day range. When there are none the method stops
            // here, so the product grid and every chart keep what they showed for the previous
            // range.
            List<BillItem> ab = LoadDatedBillItems();
            if (ab.Count() == 0)
                return;

            // Accumulates lines per product ID. The first line of a product creates its
            // TempSoldProducts, and later lines join that entry's Sold list. Lines without a
            // SelectedConnector are skipped.
            var allSoldProducts = new Dictionary<int, TempSoldProducts>();

            foreach (var item in ab)
            {
                if (item.SelectedConnector != null)
                {
                    // Relies on SelectedConnector.Product being set. LoadDatedBillItems includes
                    // it, so it is available after that context has closed.
                    int productId = item.SelectedConnector.Product.ID;

                    if (!allSoldProducts.TryGetValue(productId, out var tempProduct))
                    {
                        tempProduct = new TempSoldProducts { Prod = item.SelectedConnector.Product };
                        allSoldProducts[productId] = tempProduct;
                    }

                    tempProduct.Sold.Add(item);
                }
            }

            // Ranks by TotalSoldAmount, the summed Amount of a product's lines. Example: product 7
            // with lines of Amount 2 and 3 and product 9 with one line of Amount 4 put product 7
            // (5) first, then product 9 (4).
            var sortedTopProducts = allSoldProducts.Values
                .OrderByDescending(x => x.TotalSoldAmount)
                .ToList();

            dg2_Copy1.ItemsSource = sortedTopProducts;
            // The chart loaders run after the grid is set. LoadSalesData hides dg2_Copy1 and
            // dg2_Copy2 again and fills dg2_Copy2 with the per-menu list. Each loader reads the
            // pickers itself and returns early on an empty range.
            LoadSalesData();
            LoadCustomerSalesData();
            LoadCustomerSalesPieChartWithLegend();
            LoadCustomerSalesDataXY();
        }

        /// <summary>
        /// Closes the window, as btn_Close does.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Filters the ledger grid to the Type_Sand chosen in CMP_Sanad, over whole days. The end
        /// day is parsed from TXT_To.Text and the start comes from TXT_From.Value. DateTime.Parse
        /// throws FormatException when the text is not a date in the current culture.
        /// </summary>
        private void Btn_LoadData_Click(object sender, RoutedEventArgs e)
        {
            var xxT = DateTime.Parse(TXT_To.Text);
            var Typesand = CMP_Sanad.Text;
            // Whole days from TXT_From's date through the date shown in TXT_To; the bounds are
            // worked out here because EF cannot translate DateTime.Date inside the query.
            var fromDay = TXT_From.Value.Date;
            // Example: a To text for day 5 gives afterToDay of day 6 00:00, so every row stamped
            // on day 5 is kept.
            var afterToDay = xxT.Date.AddDays(1);

            using (MatrixEntities db = new MatrixEntities())
            {

                // The result replaces data, so a later Btn_PrintData_Click prints this filtered
                // list.
                data = db.DaftarToDays.Where(x => x.Type_Sand == Typesand && x.Time >= fromDay && x.Time < afterToDay).ToList();
                dgv_DaftarToday.ItemsSource = CollectionViewSource.GetDefaultView(data);
            }

        }
        /// <summary>
        /// Sums each customer's bill totals in the range, writes the number of distinct customers
        /// to txt_CountCust_C, and draws one vertical bar per customer on CustmerNameCanvas,
        /// largest first.
        /// </summary>
        private void LoadCustomerSalesData()
        {
            DateTime fromDate = TXT_From.Value.Date;
            // The end is the last tick before the next midnight, used as an inclusive bound.
            // Example: To on day 5 at 10:00 gives day 5 23:59:59.9999999.
            DateTime toDate = TXT_To.Value.Date.AddDays(1).AddTicks(-1);

            // Queries My.Entities.Bills rather than a short-lived MatrixEntities. Only bills that
            // have a Customer qualify.
            var allBills = My.Entities.Bills
                .Where(b => b.Customer != null && b.Time >= fromDate && b.Time <= toDate)
                .ToList();

            // If no customer bill falls in the range, the method returns before the canvas is
            // cleared, so the previous chart and count stay.
            if (allBills.Count == 0)
                return;

            var uniqueCustomers = new HashSet<int>();
            var customerSales = new Dictionary<int, TempCustomerSales>();

            foreach (var bill in allBills)
            {
                // Repeats the Customer check made in the query, so the dictionary below is only
                // keyed by a real customer.
                if (bill.Customer == null)
                    continue;

                int customerId = bill.Customer.ID;
                uniqueCustomers.Add(customerId);

                // A bill's value is the sum of its line Totals, scaled by one plus
                // (ExtraInstallment minus Discount) divided by 100, with VAT added on top.
                // LoadCustomerSalesDataXY and both pie methods use the same formula, so change
                // them together.
                var totalSales = bill.BillItems.Sum(x => x.Total)
                                 * (1 + ((bill.ExtraInstallment - bill.Discount) / 100))
                                 + bill.VAT;

                if (!customerSales.TryGetValue(customerId, out var tempCustomer))
                {
                    tempCustomer = new TempCustomerSales { Customer = bill.Customer };
                    customerSales[customerId] = tempCustomer;
                }

                tempCustomer.TotalSales += totalSales;
            }

            // uniqueCustomers holds the same IDs as the keys of customerSales. Its count is the
            // number of different customers with at least one bill in the range.
            int countCust = uniqueCustomers.Count;
            txt_CountCust_C.Text = countCust.ToString();

            var sortedCustomerSales = customerSales.Values
                .OrderByDescending(x => x.TotalSales)
                .ToList();

            // Layout in canvas units: bars are up to 100 tall and 40 wide, the first starts at x
            // 50, and bar starts are 60 apart. Value labels sit at bottom 50, bars stand at bottom
            // 70, and names sit on top of each bar.
            double chartHeight = 100;
            double barWidth = 40;
            double startX = 50;
            double baseY = 50;
            double spacing = 20;
            CustmerNameCanvas.Children.Clear();

            // Bars scale against the largest customer total. Example: with a top total of 500, a
            // customer at 250 gets normalizedValue 0.5 and a bar 50 units tall.
            double maxValue = (double)sortedCustomerSales.Max(c => c.TotalSales);

            foreach (var customer in sortedCustomerSales)
            {
                double normalizedValue = (double)customer.TotalSales / maxValue;
                double barHeight = chartHeight * normalizedValue;

                Rectangle bar = new Rectangle
                {
                    Width = barWidth,
                    Height = barHeight,
                    Fill = Brushes.Blue
                };

                // Canvas.SetBottom measures up from the canvas's bottom edge, so every bar grows
                // upward from the common baseline at 70.
                Canvas.SetLeft(bar, startX);
                Canvas.SetBottom(bar, baseY + 20);
                CustmerNameCanvas.Children.Add(bar);

                TextBlock valueLabel = new TextBlock
                {
                    Text = customer.TotalSales.ToString("N0"),
                    Width = barWidth,
                    TextAlignment = TextAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Bottom,
                    FontSize = 12,
                    Foreground = ChartTextBrush()
                };

                Canvas.SetLeft(valueLabel, startX);
                Canvas.SetBottom(valueLabel, baseY);
                CustmerNameCanvas.Children.Add(valueLabel);

                TextBlock textBlock = new TextBlock
                {
                    Text = customer.Customer.Name,
                    Width = barWidth,
                    TextAlignment = TextAlignment.Center,
                    TextWrapping = TextWrapping.Wrap,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    VerticalAlignment = VerticalAlignment.Top,
                    FontSize = 12,
                    Foreground = ChartTextBrush()
                };

                Canvas.SetLeft(textBlock, startX);
                // baseY + barHeight + 20 is the bar's top edge, so each name sits just above its
                // own bar whatever its height.
                Canvas.SetBottom(textBlock, baseY + barHeight + 20);
                CustmerNameCanvas.Children.Add(textBlock);

                // The next bar starts one bar width plus the spacing further right.
                startX += barWidth + spacing;
            }

            // Width ends at the x after the last bar, which is 50 plus 60 per customer. Example:
            // three customers give a width of 230. Height is fixed at 200.
            CustmerNameCanvas.Width = startX;
            CustmerNameCanvas.Height = chartHeight + baseY + 50;
        }

        /// <summary>
        /// Uses the same per-customer totals as LoadCustomerSalesData, drawn as horizontal bars on
        /// Cus2, one row per customer from the top, largest first.
        /// </summary>
        private void LoadCustomerSalesDataXY()
        {
            DateTime fromDate = TXT_From.Value.Date;
            DateTime toDate = TXT_To.Value.Date.AddDays(1).AddTicks(-1);

            var allBills = My.Entities.Bills
                .Where(b => b.Customer != null && b.Time >= fromDate && b.Time <= toDate)
                .ToList();

            if (allBills.Count == 0)
                return;

            var customerSales = new Dictionary<int, TempCustomerSales>();

            foreach (var bill in allBills)
            {
                if (bill.Customer == null)
                    continue;

                int customerId = bill.Customer.ID;
                var totalSales = bill.BillItems.Sum(x => x.Total) * (1 + ((bill.ExtraInstallment - bill.Discount) / 100)) + bill.VAT;

                if (!customerSales.TryGetValue(customerId, out var tempCustomer))
                {
                    tempCustomer = new TempCustomerSales { Customer = bill.Customer };
                    customerSales[customerId] = tempCustomer;
                }

                tempCustomer.TotalSales += totalSales;
            }

            var sortedCustomerSales = customerSales.Values
                .OrderByDescending(x => x.TotalSales)
                .ToList();

            double barMaxWidth = 400;
            // The canvas height reserves 50 units per customer, while rows below advance by 30.
            // Example: four customers give chartHeight 200 and a canvas height of 250.
            double chartHeight = sortedCustomerSales.Count * 50;
            double barHeight = 20;
            double xOffset = 50;
            double startY = 10;
            Cus2.Children.Clear();


            // Bar widths scale against the largest total, up to 400 units. A customer at half the
            // top total gets a bar 200 wide.
            double maxValue = (double)sortedCustomerSales.Max(c => c.TotalSales);

            foreach (var customer in sortedCustomerSales)
            {
                double normalizedValue = (double)customer.TotalSales / maxValue;
                double barWidth = barMaxWidth * normalizedValue;

                Rectangle bar = new Rectangle
                {
                    Width = barWidth,
                    Height = barHeight,
                    Fill = Brushes.Blue
                };

                Canvas.SetLeft(bar, xOffset);
                Canvas.SetTop(bar, startY);
                Cus2.Children.Add(bar);

                TextBlock textBlock = new TextBlock
                {
                    Text = customer.Customer.Name,
                    Width = 100,
                    TextAlignment = TextAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Center,
                    FontSize = 12,
                    Foreground = ChartTextBrush()
                };

                // Names start 100 units left of the bars, at x -50, which is left of the canvas
                // origin.
                Canvas.SetLeft(textBlock, xOffset - 100);
                Canvas.SetTop(textBlock, startY);
                Cus2.Children.Add(textBlock);

                TextBlock valueLabel = new TextBlock
                {
                    Text = customer.TotalSales.ToString("N0"),
                    Width = 100,
                    TextAlignment = TextAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Center,
                    FontSize = 12,
                    Foreground = ChartTextBrush()
                };

                // The value label sits 10 units past the end of the bar, so it moves with each
                // bar's width.
                Canvas.SetLeft(valueLabel, xOffset + barWidth + 10);
                Canvas.SetTop(valueLabel, startY);
                Cus2.Children.Add(valueLabel);

                // Rows advance by the bar height plus 10, which is 30 units.
                startY += barHeight + 10;
            }

            Cus2.Width = barMaxWidth;
            Cus2.Height = chartHeight + 50;
        }


        /// <summary>
        /// Groups the range's bill lines by TheMenu ID into TempSoldTheMenu, binds every menu item
        /// to dg2_Copy2 ordered by sold value, and charts the top ten on SalesCanvas. It ranks by
        /// TotalSoldValue, the summed line Totals, not by quantity.
        /// </summary>
        private void LoadSalesData()
        {
            // Hide unnecessary data grids
            dg2_Copy1.Visibility = Visibility.Hidden;
            dg2_Copy2.Visibility = Visibility.Hidden;
            // Reads the same whole-day bill lines as displayAllData. An empty range returns before
            // SalesCanvas is cleared.
            var ab = LoadDatedBillItems();
            if (ab.Count == 0)
                return;

            // Dictionary to track sold products
            var soldTheMenu = new Dictionary<int, TempSoldTheMenu>();

            // Aggregate sales
            foreach (var item in ab)
            {
                // Lines with no menu item are left out of both the grid and the chart.
                if (item.TheMenu == null)
                    continue;

                int productId = item.TheMenu.ID;

                if (!soldTheMenu.TryGetValue(productId, out var tempProduct))
                {
                    // Only them is set, so Prod and Grou stay null. The class's Name and Id then
                    // return "Unknown Product" and 0, while the chart labels use them.Name.
                    tempProduct = new TempSoldTheMenu { them = item.TheMenu };
                    soldTheMenu[productId] = tempProduct;
                }

                tempProduct.Sold.Add(item);
            }

            // Get top 10 sold products
            var sortedTopProducts = soldTheMenu.Values
                .OrderByDescending(x => x.TotalSoldValue)
                .Take(10)
                .ToList();

            // Get all sold products
            var allSoldProducts = soldTheMenu.Values
                .OrderByDescending(x => x.TotalSoldValue)
                .ToList();

            // dg2_Copy2 gets every menu item in the same descending order as the chart, not just
            // the ten that are drawn.
            dg2_Copy2.ItemsSource = allSoldProducts;

            // Chart settings
            double chartHeight = 100;
            double barWidth = 40;
            // maxValue stays 0 only when no menu item was sold, and then the drawing loop has
            // nothing to iterate.
            double maxValue = 0;
            if (sortedTopProducts.Any())
            {
                maxValue = (double)sortedTopProducts.Max(p => p.TotalSoldValue);
            }
            else
            {
                maxValue = 0;
            }
            double startX = 70;
            double baseY = 20;
            double spacing = 20;

            // Clear old chart
            SalesCanvas.Children.Clear();

            // Draw bars and labels
            foreach (var product in sortedTopProducts)
            {
                // Example: a top menu value of 1200 and this one at 300 give 0.25 and a bar 25
                // units tall.
                double normalizedValue = (double)product.TotalSoldValue / maxValue;
                double barHeight = chartHeight * normalizedValue;

                // Create bar
                Rectangle bar = new Rectangle
                {
                    Width = barWidth,
                    Height = barHeight,
                    Fill = Brushes.Blue
                };

                Canvas.SetLeft(bar, startX);
                // Bars stand on a baseline 20 above the canvas bottom. Value labels go 20 lower,
                // at the very bottom, and names sit 10 above each bar's top.
                Canvas.SetBottom(bar, baseY);
                SalesCanvas.Children.Add(bar);

                // Value label below bar
                TextBlock valueLabel = new TextBlock
                {
                    Text = product.TotalSoldValue.ToString("N0"),
                    Width = barWidth,
                    TextAlignment = TextAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Bottom,
                    FontSize = 12,
                    Foreground = ChartTextBrush()
                };

                Canvas.SetLeft(valueLabel, startX);
                Canvas.SetBottom(valueLabel, baseY - 20);
                SalesCanvas.Children.Add(valueLabel);

                // Product name above bar
                TextBlock textBlock = new TextBlock
                {
                    Text = product.them.Name,
                    Width = barWidth,
                    TextAlignment = TextAlignment.Center,
                    TextWrapping = TextWrapping.Wrap,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    VerticalAlignment = VerticalAlignment.Top,
                    FontSize = 12,
                    Foreground = ChartTextBrush()
                };

                Canvas.SetLeft(textBlock, startX);
                Canvas.SetBottom(textBlock, baseY + barHeight + 10);
                SalesCanvas.Children.Add(textBlock);

                startX += barWidth + spacing;
            }

            // Final canvas size
            SalesCanvas.Width = startX;
            // Width follows the last bar: 70 plus 60 per item, so 670 for ten items. Height is
            // fixed at 170.
            SalesCanvas.Height = chartHeight + baseY + 50;
        }

        /// <summary>
        /// Draws the customer totals as a pie on CustmerNameCanvas2, with each customer's name
        /// written inside its slice. Like LoadCustomerSalesPieChartWithLegend, it clears and sizes
        /// the same canvas.
        /// </summary>
        private void LoadCustomerSalesPieChart()
        {
            DateTime fromDate = TXT_From.Value.Date;
            DateTime toDate = TXT_To.Value.Date.AddDays(1).AddTicks(-1);

            var allBills = My.Entities.Bills
                .Where(b => b.Customer != null && b.Time >= fromDate && b.Time <= toDate)
                .ToList();

            if (allBills.Count == 0)
                return;

            var customerSales = new Dictionary<int, TempCustomerSales>();

            foreach (var bill in allBills)
            {
                if (bill.Customer == null)
                    continue;

                int customerId = bill.Customer.ID;
                var totalSales = bill.BillItems.Sum(x => x.Total) * (1 + ((bill.ExtraInstallment - bill.Discount) / 100)) + bill.VAT;

                if (!customerSales.TryGetValue(customerId, out var tempCustomer))
                {
                    tempCustomer = new TempCustomerSales { Customer = bill.Customer };
                    customerSales[customerId] = tempCustomer;
                }

                tempCustomer.TotalSales += totalSales;
            }

            // Each slice's angle is that customer's share of this grand total. Example: totals of
            // 100 and 300 sum to 400, giving 90 and 270 degrees.
            decimal totalSalesSum = customerSales.Values.Sum(x => x.TotalSales);
            CustmerNameCanvas2.Children.Clear();

            double pieDiameter = 200;
            double centerX = pieDiameter / 2;
            double centerY = pieDiameter / 2;
            // Math.Min of two equal values is just pieDiameter. The radius is 90, which leaves a
            // 10-unit margin inside the 200-square canvas.
            double radius = Math.Min(pieDiameter, pieDiameter) / 2 - 10;

            // Angles are in degrees, starting at 0 on the positive x axis. Because WPF's y axis
            // points down, successive slices proceed clockwise on screen.
            double startAngle = 0;

            SolidColorBrush[] brushes = new SolidColorBrush[]
            {
      Brushes.Red, Brushes.Green, Brushes.Blue, Brushes.Orange,
      Brushes.Purple, Brushes.Yellow, Brushes.Pink, Brushes.Brown,
      Brushes.Cyan, Brushes.Magenta
            };

            int colorIndex = 0;

            // Slices follow the dictionary's enumeration order, not sorted by size. Each customer
            // takes the next of the ten brushes, and the sequence wraps back to red after the
            // tenth.
            foreach (var customer in customerSales.Values)
            {
                double angle = ((double)customer.TotalSales / (double)totalSalesSum) * 360;

                Path slice = new Path
                {
                    Fill = brushes[colorIndex % brushes.Length],
                    Data = CreatePieSliceGeometry(centerX, centerY, radius, startAngle, angle)
                };

                CustmerNameCanvas2.Children.Add(slice);

                // The label anchor sits halfway out along the slice's middle angle. Example: a
                // 90-degree slice from 0 has midAngle 45, so with center 100 and radius 90 the
                // anchor is near (131.8, 131.8).
                double midAngle = startAngle + angle / 2;
                double labelX = centerX + (radius / 2) * Math.Cos(midAngle * Math.PI / 180);
                double labelY = centerY + (radius / 2) * Math.Sin(midAngle * Math.PI / 180);

                TextBlock label = new TextBlock
                {
                    Text = customer.Customer.Name,
                    FontSize = 12,
                    Foreground = ChartTextBrush(),
                    TextAlignment = TextAlignment.Center
                };

                // Shifted 20 left and 10 up so short names sit roughly centered on the anchor.
                Canvas.SetLeft(label, labelX - 20);
                Canvas.SetTop(label, labelY - 10);
                CustmerNameCanvas2.Children.Add(label);

                // Each slice starts where the previous one ended, so together the slices cover 360
                // degrees.
                startAngle += angle;
                colorIndex++;
            }

            CustmerNameCanvas2.Width = pieDiameter;
            CustmerNameCanvas2.Height = pieDiameter;
        }
        /// <summary>
        /// Draws the same totals and pie as LoadCustomerSalesPieChart, but each slice carries a
        /// number, and a legend to the right pairs each number and color with the customer's name.
        /// displayAllData calls this one.
        /// </summary>
        private void LoadCustomerSalesPieChartWithLegend()
        {
            DateTime fromDate = TXT_From.Value.Date;
            DateTime toDate = TXT_To.Value.Date.AddDays(1).AddTicks(-1);

            var allBills = My.Entities.Bills
                .Where(b => b.Customer != null && b.Time >= fromDate && b.Time <= toDate)
                .ToList();

            if (allBills.Count == 0)
                return;

            var customerSales = new Dictionary<int, TempCustomerSales>();

            foreach (var bill in allBills)
            {
                if (bill.Customer == null)
                    continue;

                int customerId = bill.Customer.ID;
                var totalSales = bill.BillItems.Sum(x => x.Total) * (1 + ((bill.ExtraInstallment - bill.Discount) / 100)) + bill.VAT;

                if (!customerSales.TryGetValue(customerId, out var tempCustomer))
                {
                    tempCustomer = new TempCustomerSales { Customer = bill.Customer };
                    customerSales[customerId] = tempCustomer;
                }

                tempCustomer.TotalSales += totalSales;
            }

            decimal totalSalesSum = customerSales.Values.Sum(x => x.TotalSales);
            CustmerNameCanvas2.Children.Clear();

            double pieDiameter = 200;
            double centerX = pieDiameter / 2;
            double centerY = pieDiameter / 2;
            double radius = Math.Min(pieDiameter, pieDiameter) / 2 - 10;

            double startAngle = 0;

            SolidColorBrush[] brushes = new SolidColorBrush[]
            {
      Brushes.Red, Brushes.Green, Brushes.Blue, Brushes.Orange,
      Brushes.Purple, Brushes.Yellow, Brushes.Pink, Brushes.Brown,
      Brushes.Cyan, Brushes.Magenta
            };

            int colorIndex = 0;
            // legendIndex starts at 1. It numbers the slice and sets the legend row: row n sits at
            // y = 20n, with its dot at x 220 and its text at x 240.
            int legendIndex = 1;

            foreach (var customer in customerSales.Values)
            {
                double angle = ((double)customer.TotalSales / (double)totalSalesSum) * 360;

                Path slice = new Path
                {
                    Fill = brushes[colorIndex % brushes.Length],
                    Data = CreatePieSliceGeometry(centerX, centerY, radius, startAngle, angle)
                };

                CustmerNameCanvas2.Children.Add(slice);

                double midAngle = startAngle + angle / 2;
                double labelX = centerX + (radius / 2) * Math.Cos(midAngle * Math.PI / 180);
                double labelY = centerY + (radius / 2) * Math.Sin(midAngle * Math.PI / 180);

                TextBlock labelNum = new TextBlock
                {
                    Text = legendIndex.ToString(),
                    FontSize = 12,
                    Foreground = ChartTextBrush(),
                    TextAlignment = TextAlignment.Center
                };

                // The number label is anchored 10 left and 10 above the halfway point on the
                // slice's middle angle.
                Canvas.SetLeft(labelNum, labelX - 10);
                Canvas.SetTop(labelNum, labelY - 10);
                CustmerNameCanvas2.Children.Add(labelNum);

                // Legend color marker
                var colorBox = new Ellipse
                {
                    Width = 10,
                    Height = 10,
                    Fill = brushes[colorIndex % brushes.Length]
                };
                // Legend dots sit 20 units right of the pie, one per 20-unit row, using the same
                // brush index as the slice.
                Canvas.SetLeft(colorBox, pieDiameter + 20);
                Canvas.SetTop(colorBox, legendIndex * 20);
                CustmerNameCanvas2.Children.Add(colorBox);

                // Legend text
                var legendText = new TextBlock
                {
                    Text = $"{legendIndex} - {customer.Customer.Name}",
                    FontSize = 12,
                    Foreground = ChartTextBrush(),
                    TextAlignment = TextAlignment.Left
                };
                Canvas.SetLeft(legendText, pieDiameter + 40);
                // The text is raised 5 units so it lines up with the 10-unit dot beside it.
                Canvas.SetTop(legendText, (legendIndex * 20) - 5);
                CustmerNameCanvas2.Children.Add(legendText);

                startAngle += angle;
                colorIndex++;
                legendIndex++;
            }

            CustmerNameCanvas2.Width = pieDiameter + 150; // wider for legend
            CustmerNameCanvas2.Height = pieDiameter;
        }

        /// <summary>
        /// Builds one closed wedge: from the center out to the start point on the circle, clockwise
        /// along the arc to the end angle, and back to the center. Angles are in degrees from the
        /// positive x axis. Example: center (100,100), radius 90, start 0 and sweep 90 run from
        /// (190,100) to (100,190), the quarter below and to the right of the center.
        /// </summary>
        private PathGeometry CreatePieSliceGeometry(double centerX, double centerY, double radius, double startAngle, double sweepAngle)
        {
            PathGeometry geometry = new PathGeometry();
            PathFigure figure = new PathFigure { StartPoint = new Point(centerX, centerY) };

            Point startPoint = new Point(
                centerX + radius * Math.Cos(startAngle * Math.PI / 180),
                centerY + radius * Math.Sin(startAngle * Math.PI / 180)
            );
            // This stroked segment from the center to the rim forms the wedge's first straight
            // edge.
            figure.Segments.Add(new LineSegment(startPoint, true));

            Point endPoint = new Point(
                centerX + radius * Math.Cos((startAngle + sweepAngle) * Math.PI / 180),
                centerY + radius * Math.Sin((startAngle + sweepAngle) * Math.PI / 180)
            );

            // An arc whose end point equals its start point draws nothing. So a full 360-degree
            // sweep first draws a half arc to the opposite point, and the arc below closes it.
            if (sweepAngle >= 360)
            {
                // Reflects the start through the center to get the point diametrically opposite.
                // Example: (190,100) maps to (10,100).
                Point oppositePoint = new Point(2 * centerX - startPoint.X, 2 * centerY - startPoint.Y);
                figure.Segments.Add(new ArcSegment(oppositePoint, new Size(radius, radius), 0, false, SweepDirection.Clockwise, true));
            }
            // IsLargeArc picks the longer of the two possible arcs once the sweep passes 180
            // degrees. Without it, a 270-degree slice would be drawn as its 90-degree complement.
            // In the full-circle case this arc runs from the opposite point back to the start.
            ArcSegment arc = new ArcSegment
            {
                Point = endPoint,
                Size = new Size(radius, radius),
                SweepDirection = SweepDirection.Clockwise,
                IsLargeArc = sweepAngle > 180
            };

            figure.Segments.Add(arc);
            // The closing segment back to the center completes the wedge.
            figure.Segments.Add(new LineSegment(new Point(centerX, centerY), true));

            geometry.Figures.Add(figure);
            return geometry;
        }
        /// <summary>
        /// Prints the ledger rows held in data, with the summary text boxes as report parameters,
        /// on DafterA4.rdlc or Dafter8Cm.rdlc depending on CHK_A4.
        /// </summary>
        private void Btn_PrintData_Click(object sender, RoutedEventArgs e)
        {
            // The range check reads the mirrored date text boxes, not the pickers.
            // TXT_From_ValueChanged, TXT_To_ValueChanged and the date-picker handlers fill those
            // boxes.
            if (Txt_FromDate.Text == "" || Txt_ToDate.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Reports.PrintSelectValidPeriodAlert"), Loc.T("Ledger.Main.WindowTitle"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            else
            {
                // Without a saved profile there is no company name, address, phone or logo to
                // print, so the method stops with a message.
                Model.Helper.Profile Profile = ProfileManagment.Load_My();
                if (Profile == null)
                {
                    MessageBox.Show(Loc.T("Msg.Reports.SetupProfileFirst"), Loc.T("Ledger.Main.WindowTitle"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                ReportParameter[] ps = new ReportParameter[18]{

                      new ReportParameter("Name"," ") ,
                      new ReportParameter("DateFrom",Txt_FromDate.Text),
                      new ReportParameter("DateTo",Txt_ToDate.Text),

                      new ReportParameter("ToDate",TXT_To.Text),
                      new ReportParameter("ToDate",TXT_To.Text),
                      new ReportParameter("Date",DateTime.Now.ToShortDateString()),
                      new ReportParameter("Phone"," "),
                      new ReportParameter("Cmp_Name",Profile.Name),
                      new ReportParameter("Cmp_Address",Profile.Address),
                      new ReportParameter("Cmp_Phone",Profile.Phone),
                      new ReportParameter("ImagePath","file:///"+Profile.ImagePath) ,
                     new ReportParameter("TotalSales",txt_TotalSales.Text),
                    new ReportParameter("TotalPu",txt_TotalPu.Text),
                     new ReportParameter("TotalRSales",txt_RecallSales.Text),
                  new ReportParameter("TotalRPu",txt_RecallPu.Text),
                     new ReportParameter("TotalExp",txt_TOtalExp.Text),
                    new ReportParameter("PaidCust",txt_PaidCust.Text),
                     new ReportParameter("PaidSup",txt_PaidSup.Text)

                  };
                // data goes to the report as the DafterToDaysDS dataset.
                new RDCLDirectPrint(CHK_A4.IsChecked.Value ? "DafterA4.rdlc" : "Dafter8Cm.rdlc", "DafterToDaysDS", data, ps).Print();
            }

        }
        /// <summary>
        /// Prints the ledger rows of the type chosen in CMP_Sanad between the two picker texts,
        /// split into a Sales and a Purchase dataset, on Tax.rdlc or DafterCustomer-8cm.rdlc.
        /// </summary>
        private void Btn_CustomerCheck_Click(object sender, RoutedEventArgs e)
        {
            DateTime from, to;
            List<DaftarToDay> list;
            using (MatrixEntities db = new MatrixEntities())
            {
                // DateTime.Parse throws FormatException when either picker's text is not a date.
                from = DateTime.Parse(TXT_From.Text);
                to = DateTime.Parse(TXT_To.Text);
                // When both texts give the same instant, the end moves to 23:59:59.100 of that day
                // so a single day is covered. Example: From and To both at midnight of day 5 give
                // day 5 00:00 to day 5 23:59:59.100.
                if (from == to)
                {
                    to = from.AddHours(23).AddMinutes(59).AddSeconds(59).AddMilliseconds(100);

                    list = db.DaftarToDays.Where(q => q.Time.Date >= from && q.Time.Date <= to && q.Type_Sand.Equals(CMP_Sanad.Text)).ToList();

                }
                else
                {
                    list = db.DaftarToDays.Where(q => q.Time.Date >= from && q.Time.Date <= to && q.Type_Sand.Equals(CMP_Sanad.Text)).ToList();

                }
            }

            Model.Helper.Profile Profile = ProfileManagment.Load_My();
            if (Profile == null)
            {
                System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Settings.SetupProfileFirst"), Loc.T("Msg.Common.Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }


            ReportParameter[] ps = new ReportParameter[]{
                    new ReportParameter("Cmp_Name",Profile.Name) ,
                      new ReportParameter("Cmp_Address",Profile.Address),
                      new ReportParameter("Cmp_City","  "),

                      new ReportParameter("Cmp_Phone",Profile.Phone),
                      new ReportParameter("TaxNum","SS"),
                      new ReportParameter("Date",TXT_From.Text+"-"+TXT_To.Text),
                       new ReportParameter("To_Name","SS"),
                       new ReportParameter("To_Address","SS"),
                       new ReportParameter("To_Phone","SS"),
                       new ReportParameter("To_Email","SS"),
                     new ReportParameter("ImagePath","file:///"+Profile.ImagePath) ,
                         new ReportParameter("BarCode",@"file:///C:\Users\Sample User\Desktop\QuateFen\123.png")

                };
            var ds = new List<global::QuateFen.Helper.Models.DataSetRDLCPrint>
           {
           // Contains keeps every Type_Sand that includes the given substring, not one exact type.
           // Because list already matches CMP_Sanad.Text exactly, at most one of the two datasets
           // has rows, unless the chosen type contains both substrings.
           new global::QuateFen.Helper.Models.DataSetRDLCPrint{DSName = "Sales",Data = list.Where(q=>q.Type_Sand.Contains("مبيعات")) },
            new global::QuateFen.Helper.Models.DataSetRDLCPrint { DSName = "Purchase", Data = list.Where(q=>q.Type_Sand.Contains("مشتريات")) }

           };
            new global::QuateFen.Reports.RDCLDirectPrint(CHK_A4.IsChecked.Value ? "Tax.rdlc" : "DafterCustomer-8cm.rdlc", ds, ps).Print();

        }

        private void CMP_Customers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Keeps the two report checkboxes opposite. Ticking ch_ReportSand shows the type selector
        /// and its report button and hides the all-types button, and unticking reverses that. It
        /// reads IsChecked, so one handler can serve both Checked and Unchecked.
        /// </summary>
        private void ch_ReportSand_Checked(object sender, RoutedEventArgs e)
        {
            if (ch_ReportSand.IsChecked == true)
            {
                btn_ReportSand.Visibility = Visibility.Visible;
                CMP_Sanad.Visibility = Visibility.Visible;
                btn_ReportAll.Visibility = Visibility.Hidden;
                Ch_ReportAll.IsChecked = false;

            }
            else
            {
                btn_ReportSand.Visibility = Visibility.Hidden;
                CMP_Sanad.Visibility = Visibility.Hidden;
                btn_ReportAll.Visibility = Visibility.Visible;
                Ch_ReportAll.IsChecked = true;

            }
        }

        /// <summary>
        /// On click the type controls are shown whatever the new check state is.
        /// </summary>
        private void ch_ReportSand_Click(object sender, RoutedEventArgs e)
        {
            btn_ReportAll.Visibility = Visibility.Hidden;
            btn_ReportSand.Visibility = Visibility.Visible;
            CMP_Sanad.Visibility = Visibility.Visible;

        }

        /// <summary>
        /// Does the mirror image of ch_ReportSand_Checked from the other box. Ticking it clears the
        /// type box. Unticking it ticks the type box and shows its controls.
        /// </summary>
        private void Ch_ReportAll_Checked(object sender, RoutedEventArgs e)
        {
            if (Ch_ReportAll.IsChecked == true)
            {
                ch_ReportSand.IsChecked = false;
            }
            else
            {
                ch_ReportSand.IsChecked = true;
                btn_ReportAll.Visibility = Visibility.Hidden;
                btn_ReportSand.Visibility = Visibility.Visible;
                CMP_Sanad.Visibility = Visibility.Visible;

            }
        }

        private void TXT_From_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Copies the picked date, without its time, into Txt_FromDate and lb_from. The filter and
        /// print handlers test Txt_FromDate for emptiness, so this is what makes them proceed after
        /// a pick.
        /// </summary>
        private void TXT_From_ValueChanged(object sender, EventArgs e)
        {
            Txt_FromDate.Text = TXT_From.Value.Date.ToShortDateString();
            lb_from.Content = TXT_From.Value.Date.ToShortDateString();

        }

        private void TXT_From_FormatChanged(object sender, EventArgs e)
        {

        }

        private void TXT_To_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Mirrors only Txt_ToDate. lb_to is set by Button_Click_2.
        /// </summary>
        private void TXT_To_ValueChanged(object sender, EventArgs e)
        {
            Txt_ToDate.Text = TXT_To.Value.Date.ToShortDateString();
        }

        /// <summary>
        /// Fills the summary text boxes from one read of the ledger range. Each figure filters the
        /// in-memory list by one Type_Sand value and either sums Amount or Paid or counts rows. The
        /// filter handlers call it before rebinding the grid, and Btn_PrintData_Click later prints
        /// several of these boxes.
        /// </summary>
        private void LoadData()
        {
            Shift shift = My.CurrentShift;
            Accountant user = My.Account;
            // A single query. Every filter below runs in memory on this list, so all figures share
            // the raw-time bounds of LoadDaftarRangeRows.
            List<DaftarToDay> arx = LoadDaftarRangeRows();
            // TotalComes sums Profit across all row types in the range.
            TotalComes.Text = arx.Sum(x => x.Profit).ToString("F2");


            // Sales-invoice rows whose Description equals the given string are subtracted from the
            // sales total. Example: sales rows of 500 and 300, where only the 300 row has that
            // Description, show 500.00 in txt_TotalSales.
            decimal recalls1 = arx.Where(x => x.Type_Sand == "فاتورة مبيعات" && x.Description == "حجز").Sum(x => x.Amount);

            decimal Total1 = arx.Where(x => x.Type_Sand == "فاتورة مبيعات").Sum(x => x.Amount) - recalls1;

            txt_TotalSales.Text = Total1.ToString("F2");

            // Paid is summed over every sales-invoice row, including those subtracted from the
            // total above.
            decimal a1 = arx.Where(x => x.Type_Sand == "فاتورة مبيعات").Sum(x => x.Paid);
            txt_PaidSales.Text = a1.ToString("F2");

            decimal rec1 = arx.Where(x => x.Type_Sand == "مرتجع مبيعات").Sum(x => x.Amount);
            txt_RecallSales.Text = rec1.ToString("F2");

            decimal r1 = arx.Where(x => x.Type_Sand == "صرف مرتجع مبيعات").Sum(x => x.Amount);

            decimal x1 = arx.Where(x => x.Type_Sand == "تحصيل دفعة من عميل").Sum(x => x.Amount);
            txt_PaidCust.Text = x1.ToString("F2");
            decimal xv = a1 + x1 - r1;

            // Purchase figures mirror the sales ones: Amount goes to txt_TotalPu, Paid to
            // txt_PaidPu, and returns and supplier payments each come from their own Type_Sand
            // value.
            decimal F1 = arx.Where(x => x.Type_Sand == "فاتورة مشتريات").Sum(x => x.Amount);
            txt_TotalPu.Text = F1.ToString("F2");

            decimal b1 = arx.Where(x => x.Type_Sand == "فاتورة مشتريات").Sum(x => x.Paid);
            txt_PaidPu.Text = b1.ToString("F2");

            decimal rec3 = arx.Where(x => x.Type_Sand == "مرتجع مشتريات").Sum(x => x.Amount);
            txt_RecallPu.Text = rec3.ToString("F2");

            decimal r3 = arx.Where(x => x.Type_Sand == "صرف مرتجع مشتريات").Sum(x => x.Amount);

            decimal x3 = arx.Where(x => x.Type_Sand == "تسديد دفعة للمورد").Sum(x => x.Amount);
            txt_PaidSup.Text = x3.ToString("F2");

            decimal F3 = b1 - x3 + r3;

            decimal moveToDraw = arx.Where(x => x.Type_Sand == "ترحيل الي الخزنة").Sum(x => x.Amount);
            decimal Expenss = arx.Where(x => x.Type_Sand == "سند مصروفات").Sum(x => x.Amount);

            txt_TOtalExp.Text = Expenss.ToString("F2");

            // rev is the subset of expense rows picked by Description, and it is shown in two
            // boxes.
            decimal rev = arx.Where(x => x.Type_Sand == "سند مصروفات" && x.Description == "مصروفات تمرينة").Sum(x => x.Amount);
            txt_totalExpM.Text = rev.ToString("F2");
            txt_TotalExpSy_1.Text = rev.ToString("F2");

            // Counts are row counts, not summed quantities: each matching ledger row adds one.
            int qty = arx.Where(x => x.Type_Sand == "تمرينة").Count();
            txt_qty_S.Text = qty.ToString();
            decimal Total = arx.Where(x => x.Type_Sand == "تمرينة").Sum(x => x.Amount);
            txt_TotalSalesSy.Text = Total.ToString("F2");

            int qty2 = arx.Where(x => x.Type_Sand == "تسجيل مشترك").Count();
            txt_CountCust.Text = qty2.ToString();

            int renewalCount = arx.Where(x => x.Type_Sand == "تجديد إشتراك").Count();
            Txt_UpdateC.Text = renewalCount.ToString();

            decimal newSubscriptionsPaid = arx.Where(x => x.Type_Sand == "تسجيل مشترك").Sum(x => x.Paid);
            decimal renewalsPaid = arx.Where(x => x.Type_Sand == "تجديد إشتراك").Sum(x => x.Paid);
            decimal c1 = arx.Where(x => x.Type_Sand == "تحصيل دفعة من المشترك").Sum(x => x.Paid);


            int Closes = arx.Where(x => x.Type_Sand == "إيقاف إشتراك").Count();
            txt_StopU.Text = Closes.ToString();

            // Txt_TotalPaidG adds the Paid sums of three Type_Sand values: the type counted in
            // txt_CountCust, the type counted in Txt_UpdateC, and one more collection type.
            // Example: 200 + 150 + 50 shows 400.00.
            decimal AllPaids = newSubscriptionsPaid + renewalsPaid + c1;
            Txt_TotalPaidG.Text = AllPaids.ToString("F2");
        }

        private void TimerFrom_SelectedTimeChanged(object sender, RoutedPropertyChangedEventArgs<DateTime?> e)
        {
            DateTime.TryParse(TXT_From.Text, out DateTime dt);
        }

        /// <summary>
        /// Adds a new DaftarToDay to My.Entities for every row the grid's view yields, copying the
        /// listed fields. One SaveChanges writes them all, and then a plain message box reports
        /// completion.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // ItemsSource is the ICollectionView the filters set, so enumeration follows that
            // view's current sort and filter.
            foreach (var item in dgv_DaftarToday.ItemsSource)
            {
                DaftarToDay itex = item as DaftarToDay;

                My.Entities.DaftarToDays.Add(new DaftarToDay
                {
                    Bill_ID = itex.Bill_ID,
                    Type_Sand = itex.Type_Sand,
                    Amount = itex.Amount,
                    Paid = itex.Paid,
                    Profit = itex.Profit,
                    Description = itex.Description,
                    NameX = itex.NameX,
                    XCode = itex.XCode,
                    Time = itex.Time,
                    ID_Store = itex.ID_Store,
                    NameStore = itex.NameStore,
                    Issuer = itex.Issuer,
                    Shift = itex.Shift
                });
            }
            My.Entities.SaveChanges();
            System.Windows.Forms.MessageBox.Show("Done");
        }

        /// <summary>
        /// Copies the date picked in Dt_From into TXT_From and into the two mirrored fields. When
        /// both pickers show no text, it shows a message box and stops.
        /// </summary>
        private void Dt_From_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Dt_From.Text == "" && Dt_To.Text == "")
            {
                MessageBox.Show("M1");
                return;
            }
            // Nothing is copied while the From picker holds no date.
            if (Dt_From.SelectedDate == null)
                return;
            TXT_From.Value = Dt_From.SelectedDate.Value;
            Txt_FromDate.Text = Dt_From.Text;
            lb_from.Content = Dt_From.Text;


        }

        private void Dt_To_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Nothing is copied while the To picker holds no date.
            if (Dt_To.SelectedDate == null)
                return;
            // Sets the To value to 23:00 of the picked day. LoadDaftarRangeRows compares raw
            // times, so it keeps rows of that day up to 23:00. The whole-day queries cover the
            // full day regardless.
            TXT_To.Value = Dt_To.SelectedDate.Value.AddHours(23);
            Txt_ToDate.Text = Dt_To.Text;
        }

        /// <summary>
        /// Sets the range to the current month and fills dg2_Copy1 with per-product quantities,
        /// leaving that grid visible. Unlike displayAllData, it does not touch the ledger totals or
        /// the charts.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            rd_All.IsChecked = true;
            rd_Bigsal.IsChecked = false;
            rd_bills.IsChecked = false;
            rd_recallBills.IsChecked = false;
            rd_PuBills.IsChecked = false;
            rd_recallPu.IsChecked = false;
            rd_Bigsal.IsChecked = false;
            rd_smallsal.IsChecked = false;
            _BillSaleLog.Visibility = Visibility.Hidden;
            dgv_DaftarToday.Visibility = Visibility.Visible;

            var dt = DateTime.Today;
            TXT_From.Value = new DateTime(dt.Year, dt.Month, 1);
            // The last day of the month at 23:59 is the first day plus one month minus one day.
            // Example: in a 30-day month the range runs from day 1 00:00 to day 30 23:59. In
            // February it ends on the 28th or 29th.
            TXT_To.Value = new DateTime(dt.Year, dt.Month, 1).AddMonths(1).AddDays(-1).AddHours(23).AddMinutes(59);

            #region "displayAllData"
            rd_All.IsChecked = false;
            rd_bills.IsChecked = false;
            rd_recallBills.IsChecked = false;
            rd_PuBills.IsChecked = false;
            rd_recallPu.IsChecked = false;
            dg2_Copy1.Visibility = Visibility.Visible;
            dg2_Copy2.Visibility = Visibility.Hidden;
            dg_GroupSales.Visibility = Visibility.Hidden;
            dgv_DaftarToday.Visibility = Visibility.Hidden;


            List<BillItem> ab = LoadDatedBillItems();
            // An empty month returns here, before st_T and the two labels are updated.
            if (ab.Count() == 0)
                return;

            var allSoldProducts = new Dictionary<int, TempSoldProducts>();

            foreach (var item in ab)
            {
                if (item.SelectedConnector != null)
                {
                    int productId = item.SelectedConnector.Product.ID;

                    if (!allSoldProducts.TryGetValue(productId, out var tempProduct))
                    {
                        tempProduct = new TempSoldProducts { Prod = item.SelectedConnector.Product };
                        allSoldProducts[productId] = tempProduct;
                    }

                    tempProduct.Sold.Add(item);
                }
            }

            var sortedTopProducts = allSoldProducts.Values
                .OrderByDescending(x => x.TotalSoldAmount)
                .ToList();

            dg2_Copy1.ItemsSource = sortedTopProducts;
            #endregion


            st_T.Visibility = Visibility.Visible;
            // The labels copy Txt_FromDate and Txt_ToDate as they stand, not the picker values.
            lb_from.Content = Txt_FromDate.Text;
            lb_to.Content = Txt_ToDate.Text;



        }

        /// <summary>
        /// Sets today from 00:00 to 23:59 and runs displayAllData, which hides dgv_DaftarToday
        /// again after this method shows it. Then it shows the day panel st_da with the current
        /// date and hides the month panel st_T.
        /// </summary>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {

            rd_All.IsChecked = true;
            rd_Bigsal.IsChecked = false;
            rd_bills.IsChecked = false;
            rd_recallBills.IsChecked = false;
            rd_PuBills.IsChecked = false;
            rd_recallPu.IsChecked = false;
            rd_Bigsal.IsChecked = false;
            rd_smallsal.IsChecked = false;
            _BillSaleLog.Visibility = Visibility.Hidden;
            dgv_DaftarToday.Visibility = Visibility.Visible;


            TXT_From.Value = DateTime.Today;
            TXT_To.Value = DateTime.Today.AddHours(23).AddMinutes(59);

            displayAllData(null, null);
            st_da.Visibility = Visibility.Visible;
            st_T.Visibility = Visibility.Hidden;
            lb_day.Content = DateTime.Now.ToShortDateString();
        }
        /// <summary>
        /// Month button for January of the current year. It marks btn_Month1 green, resets the
        /// other eleven to #FF673AB7, sets the range to that whole month and runs displayAllData.
        /// Button_Click_5 to Button_Click_15 do the same for February through December, each
        /// highlighting its own button.
        /// </summary>
        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            btn_Month1.Background = Brushes.Green;
            BrushConverter converter = new BrushConverter();
            btn_Month2.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month3.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month4.Background = (Brush)converter.ConvertFrom("#FF673AB7");

            btn_Month5.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month6.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month7.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month8.Background = (Brush)converter.ConvertFrom("#FF673AB7");

            btn_Month9.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month10.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month11.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month12.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            // result2 is the current year, parsed from the four-digit year text. Only the year and
            // the month number feed the range below.
            int.TryParse(DateTime.Now.ToString("yyyy"), out int result2);
            DateTime dt2 = new DateTime(result2, 1, 1);

            var dt = DateTime.Today;
            TXT_From.Value = new DateTime(dt2.Year, dt2.Month, 1);
            // January runs from day 1 00:00 to day 31 23:59.
            TXT_To.Value = new DateTime(dt2.Year, dt2.Month, 1).AddMonths(1).AddDays(-1).AddHours(23).AddMinutes(59);
            displayAllData(null, null);
        }

        /// <summary>
        /// February of the current year, with btn_Month2 highlighted. The range ends at 23:59 on
        /// the 28th, or the 29th in a leap year.
        /// </summary>
        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            btn_Month2.Background = Brushes.Green;
            BrushConverter converter = new BrushConverter();

            btn_Month1.Background = (Brush)converter.ConvertFrom("#FF673AB7");

            btn_Month3.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month4.Background = (Brush)converter.ConvertFrom("#FF673AB7");

            btn_Month5.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month6.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month7.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month8.Background = (Brush)converter.ConvertFrom("#FF673AB7");

            btn_Month9.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month10.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month11.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month12.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            int.TryParse(DateTime.Now.ToString("yyyy"), out int result2);
            DateTime dt2 = new DateTime(result2, 2, 1);

            var dt = DateTime.Today;
            TXT_From.Value = new DateTime(dt2.Year, dt2.Month, 1);
            TXT_To.Value = new DateTime(dt2.Year, dt2.Month, 1).AddMonths(1).AddDays(-1).AddHours(23).AddMinutes(59);

            displayAllData(null, null);
        }

        /// <summary>
        /// March of the current year, with btn_Month3 highlighted: day 1 00:00 to day 31 23:59.
        /// </summary>
        private void Button_Click_6(object sender, RoutedEventArgs e)
        {
            btn_Month3.Background = Brushes.Green;
            BrushConverter converter = new BrushConverter();
            btn_Month1.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month2.Background = (Brush)converter.ConvertFrom("#FF673AB7");

            btn_Month4.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month5.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month6.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month7.Background = (Brush)converter.ConvertFrom("#FF673AB7");

            btn_Month8.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month9.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month10.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month11.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month12.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            int.TryParse(DateTime.Now.ToString("yyyy"), out int result2);
            DateTime dt2 = new DateTime(result2, 3, 1);

            var dt = DateTime.Today;
            TXT_From.Value = new DateTime(dt2.Year, dt2.Month, 1);
            TXT_To.Value = new DateTime(dt2.Year, dt2.Month, 1).AddMonths(1).AddDays(-1).AddHours(23).AddMinutes(59);
            displayAllData(null, null);
        }

        /// <summary>
        /// April of the current year, with btn_Month4 highlighted: day 1 00:00 to day 30 23:59.
        /// </summary>
        private void Button_Click_7(object sender, RoutedEventArgs e)
        {
            btn_Month4.Background = Brushes.Green;
            BrushConverter converter = new BrushConverter();
            btn_Month1.Background = (Brush)converter.ConvertFrom("#FF673AB7");

            btn_Month2.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month3.Background = (Brush)converter.ConvertFrom("#FF673AB7");

            btn_Month5.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month6.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month7.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month8.Background = (Brush)converter.ConvertFrom("#FF673AB7");

            btn_Month9.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month10.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month11.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month12.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            int.TryParse(DateTime.Now.ToString("yyyy"), out int result2);
            DateTime dt2 = new DateTime(result2, 4, 1);

            var dt = DateTime.Today;
            TXT_From.Value = new DateTime(dt2.Year, dt2.Month, 1);
            TXT_To.Value = new DateTime(dt2.Year, dt2.Month, 1).AddMonths(1).AddDays(-1).AddHours(23).AddMinutes(59);
            displayAllData(null, null);
        }

        /// <summary>
        /// May of the current year, with btn_Month5 highlighted: day 1 00:00 to day 31 23:59.
        /// </summary>
        private void Button_Click_8(object sender, RoutedEventArgs e)
        {
            btn_Month5.Background = Brushes.Green;
            BrushConverter converter = new BrushConverter();
            btn_Month1.Background = (Brush)converter.ConvertFrom("#FF673AB7");

            btn_Month2.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month3.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month4.Background = (Brush)converter.ConvertFrom("#FF673AB7");

            btn_Month6.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month7.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month8.Background = (Brush)converter.ConvertFrom("#FF673AB7");

            btn_Month9.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month10.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month11.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month12.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            int.TryParse(DateTime.Now.ToString("yyyy"), out int result2);
            DateTime dt2 = new DateTime(result2, 5, 1);

            var dt = DateTime.Today;
            TXT_From.Value = new DateTime(dt2.Year, dt2.Month, 1);
            TXT_To.Value = new DateTime(dt2.Year, dt2.Month, 1).AddMonths(1).AddDays(-1).AddHours(23).AddMinutes(59);
            displayAllData(null, null);
        }

        /// <summary>
        /// June of the current year, with btn_Month6 highlighted: day 1 00:00 to day 30 23:59.
        /// </summary>
        private void Button_Click_9(object sender, RoutedEventArgs e)
        {
            btn_Month6.Background = Brushes.Green;

            BrushConverter converter = new BrushConverter();

            btn_Month1.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month2.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month3.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month4.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month5.Background = (Brush)converter.ConvertFrom("#FF673AB7");

            btn_Month7.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month8.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month9.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month10.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month11.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month12.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            int.TryParse(DateTime.Now.ToString("yyyy"), out int result2);
            DateTime dt2 = new DateTime(result2, 6, 1);

            var dt = DateTime.Today;
            TXT_From.Value = new DateTime(dt2.Year, dt2.Month, 1);
            TXT_To.Value = new DateTime(dt2.Year, dt2.Month, 1).AddMonths(1).AddDays(-1).AddHours(23).AddMinutes(59);

            displayAllData(null, null);
        }

        /// <summary>
        /// July of the current year, with btn_Month7 highlighted: day 1 00:00 to day 31 23:59.
        /// </summary>
        private void Button_Click_10(object sender, RoutedEventArgs e)
        {
            btn_Month7.Background = Brushes.Green;

            BrushConverter converter = new BrushConverter();

            btn_Month1.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month2.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month3.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month4.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month5.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month6.Background = (Brush)converter.ConvertFrom("#FF673AB7");

            btn_Month8.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month9.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month10.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month11.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month12.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            int.TryParse(DateTime.Now.ToString("yyyy"), out int result2);
            DateTime dt2 = new DateTime(result2, 7, 1);

            var dt = DateTime.Today;
            TXT_From.Value = new DateTime(dt2.Year, dt2.Month, 1);
            TXT_To.Value = new DateTime(dt2.Year, dt2.Month, 1).AddMonths(1).AddDays(-1).AddHours(23).AddMinutes(59);
            displayAllData(null, null);
        }

        /// <summary>
        /// August of the current year, with btn_Month8 highlighted: day 1 00:00 to day 31 23:59.
        /// </summary>
        private void Button_Click_11(object sender, RoutedEventArgs e)
        {
            btn_Month8.Background = Brushes.Green;

            BrushConverter converter = new BrushConverter();

            btn_Month1.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month2.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month3.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month4.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month5.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month6.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month7.Background = (Brush)converter.ConvertFrom("#FF673AB7");


            btn_Month9.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month10.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month11.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month12.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            int.TryParse(DateTime.Now.ToString("yyyy"), out int result2);
            DateTime dt2 = new DateTime(result2, 8, 1);

            var dt = DateTime.Today;
            TXT_From.Value = new DateTime(dt2.Year, dt2.Month, 1);
            TXT_To.Value = new DateTime(dt2.Year, dt2.Month, 1).AddMonths(1).AddDays(-1).AddHours(23).AddMinutes(59);

            displayAllData(null, null);
        }

        /// <summary>
        /// September of the current year, with btn_Month9 highlighted: day 1 00:00 to day 30 23:59.
        /// </summary>
        private void Button_Click_12(object sender, RoutedEventArgs e)
        {

            btn_Month9.Background = Brushes.Green;

            BrushConverter converter = new BrushConverter();

            btn_Month1.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month2.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month3.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month4.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month5.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month6.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month7.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month8.Background = (Brush)converter.ConvertFrom("#FF673AB7");


            btn_Month10.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month11.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month12.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            int.TryParse(DateTime.Now.ToString("yyyy"), out int result2);
            DateTime dt2 = new DateTime(result2, 9, 1);

            var dt = DateTime.Today;
            TXT_From.Value = new DateTime(dt2.Year, dt2.Month, 1);
            TXT_To.Value = new DateTime(dt2.Year, dt2.Month, 1).AddMonths(1).AddDays(-1).AddHours(23).AddMinutes(59);
            displayAllData(null, null);
        }

        /// <summary>
        /// October of the current year, with btn_Month10 highlighted: day 1 00:00 to day 31 23:59.
        /// </summary>
        private void Button_Click_13(object sender, RoutedEventArgs e)
        {
            btn_Month10.Background = Brushes.Green;

            BrushConverter converter = new BrushConverter();

            btn_Month1.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month2.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month3.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month4.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month5.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month6.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month7.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month8.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month9.Background = (Brush)converter.ConvertFrom("#FF673AB7");


            btn_Month11.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month12.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            int.TryParse(DateTime.Now.ToString("yyyy"), out int result2);
            DateTime dt2 = new DateTime(result2, 10, 1);

            var dt = DateTime.Today;
            TXT_From.Value = new DateTime(dt2.Year, dt2.Month, 1);
            TXT_To.Value = new DateTime(dt2.Year, dt2.Month, 1).AddMonths(1).AddDays(-1).AddHours(23).AddMinutes(59);
            displayAllData(null, null);
        }

        /// <summary>
        /// November of the current year, with btn_Month11 highlighted: day 1 00:00 to day 30 23:59.
        /// </summary>
        private void Button_Click_14(object sender, RoutedEventArgs e)
        {
            btn_Month11.Background = Brushes.Green;
            BrushConverter converter = new BrushConverter();
            btn_Month1.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month2.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month3.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month4.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month5.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month6.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month7.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month8.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month9.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month10.Background = (Brush)converter.ConvertFrom("#FF673AB7");

            btn_Month12.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            int.TryParse(DateTime.Now.ToString("yyyy"), out int result2);
            DateTime dt2 = new DateTime(result2, 11, 1);

            var dt = DateTime.Today;
            TXT_From.Value = new DateTime(dt2.Year, dt2.Month, 1);
            TXT_To.Value = new DateTime(dt2.Year, dt2.Month, 1).AddMonths(1).AddDays(-1).AddHours(23).AddMinutes(59);
            displayAllData(null, null);
        }

        /// <summary>
        /// December of the current year, with btn_Month12 highlighted. AddMonths(1) moves into
        /// January of the next year, and AddDays(-1) steps back to 31 December at 23:59.
        /// </summary>
        private void Button_Click_15(object sender, RoutedEventArgs e)
        {
            btn_Month12.Background = Brushes.Green;


            BrushConverter converter = new BrushConverter();

            btn_Month1.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month2.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month3.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month4.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month5.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month6.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month7.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month8.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month9.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month10.Background = (Brush)converter.ConvertFrom("#FF673AB7");
            btn_Month11.Background = (Brush)converter.ConvertFrom("#FF673AB7");

            int.TryParse(DateTime.Now.ToString("yyyy"), out int result2);
            DateTime dt2 = new DateTime(result2, 12, 1);

            var dt = DateTime.Today;
            TXT_From.Value = new DateTime(dt2.Year, dt2.Month, 1);
            TXT_To.Value = new DateTime(dt2.Year, dt2.Month, 1).AddMonths(1).AddDays(-1).AddHours(23).AddMinutes(59);

            displayAllData(null, null);
        }

        /// <summary>
        /// Toggles the St_AllMonth panel. In both branches dgv_DaftarToday ends visible and the two
        /// ranking grids hidden, so only the panel's visibility differs.
        /// </summary>
        private void btn_Filter_Click(object sender, RoutedEventArgs e)
        {
            _BillSaleLog.Visibility = Visibility.Hidden;
            dgv_DaftarToday.Visibility = Visibility.Visible;

            if (St_AllMonth.Visibility == Visibility.Visible)
            {
                St_AllMonth.Visibility = Visibility.Hidden;
                dg2_Copy1.Visibility = Visibility.Hidden;
                dg2_Copy2.Visibility = Visibility.Hidden;
                dgv_DaftarToday.Visibility = Visibility.Visible;

            }
            else
            {
                St_AllMonth.Visibility = Visibility.Visible;
                dgv_DaftarToday.Visibility = Visibility.Visible;

                dg2_Copy1.Visibility = Visibility.Hidden;
                dg2_Copy2.Visibility = Visibility.Hidden;


            }
        }

        /// <summary>
        /// Produces the same per-product ranking over whole days as displayAllData's grid step, but
        /// shows dg2_Copy1 and computes no totals or charts. An empty range returns with dg2_Copy1
        /// visible and still holding its previous list.
        /// </summary>
        private void btn_BigSales_Click(object sender, RoutedEventArgs e)
        {
            rd_All.IsChecked = false;
            rd_bills.IsChecked = false;
            rd_recallBills.IsChecked = false;
            rd_PuBills.IsChecked = false;
            rd_recallPu.IsChecked = false;
            dg2_Copy1.Visibility = Visibility.Visible;
            dg2_Copy2.Visibility = Visibility.Hidden;
            dg_GroupSales.Visibility = Visibility.Hidden;
            dgv_DaftarToday.Visibility = Visibility.Hidden;


            List<BillItem> ab = LoadDatedBillItems();
            if (ab.Count() == 0)
                return;

            var allSoldProducts = new Dictionary<int, TempSoldProducts>();

            foreach (var item in ab)
            {
                if (item.SelectedConnector != null)
                {
                    int productId = item.SelectedConnector.Product.ID;

                    if (!allSoldProducts.TryGetValue(productId, out var tempProduct))
                    {
                        tempProduct = new TempSoldProducts { Prod = item.SelectedConnector.Product };
                        allSoldProducts[productId] = tempProduct;
                    }

                    tempProduct.Sold.Add(item);
                }
            }

            var sortedTopProducts = allSoldProducts.Values
                .OrderByDescending(x => x.TotalSoldAmount)
                .ToList();

            dg2_Copy1.ItemsSource = sortedTopProducts;

        }

        /// <summary>
        /// Ranks purchased products by the summed Amount of supplier bill lines in the whole-day
        /// range and shows them in dg2_Copy2.
        /// </summary>
        private void TopPurchasesBtnClick(object sender, RoutedEventArgs e)
        {
            rd_All.IsChecked = false;
            rd_bills.IsChecked = false;
            rd_recallBills.IsChecked = false;
            rd_PuBills.IsChecked = false;
            rd_recallPu.IsChecked = false;
            dg2_Copy2.Visibility = Visibility.Visible;
            dg2_Copy1.Visibility = Visibility.Hidden;
            dg_GroupSales.Visibility = Visibility.Hidden;
            dgv_DaftarToday.Visibility = Visibility.Hidden;


            // Load pulls every supplier bill line into the Local collection. The date filter then
            // runs in memory over Local, where DateTime.Date can be used.
            My.Entities.BillItemSupliers.Load();

            // The query is deferred: Count() and the foreach below each walk Local and apply the
            // filter again.
            var x = My.Entities.BillItemSupliers.Local.Where(z => z.OwnerBill != null && z.OwnerBill.Time >= TXT_From.Value.Date && z.OwnerBill.Time < TXT_To.Value.Date.AddDays(1));
            if (x.Count() == 0) return;
            var allPurchasedProducts = new Dictionary<int, TempBuyProducts>();

            foreach (var item in x)
            {
                // Every supplier line in range must have a SelectedConnector with its Product.
                // Lines are grouped by that product's ID.
                int productId = item.SelectedConnector.Product.ID;

                if (!allPurchasedProducts.TryGetValue(productId, out var tempProduct))
                {
                    tempProduct = new TempBuyProducts { Prod = item.SelectedConnector.Product };
                    allPurchasedProducts[productId] = tempProduct;
                }

                tempProduct.Buy.Add(item);
            }


            // Sort the products by TotalBuyAmount in descending order
            var sortedTopProducts = allPurchasedProducts.Values
                .OrderByDescending(x => x.TotalBuyAmount)
                .ToList();

            dg2_Copy2.ItemsSource = sortedTopProducts;


        }
        /// <summary>
        /// Prints a document for the ledger row selected in dgv_DaftarToday, chosen by its
        /// Type_Sand. Other types, or no selection, print nothing.
        /// </summary>
        private void Button_Click_16(object sender, RoutedEventArgs e)
        {
            object selectedItem = dgv_DaftarToday.SelectedItem;
            if (selectedItem is DaftarToDay daftar)
            {
                // Customer collections look up a Customer and supplier payments a Supplier by
                // XCode, then print a payment receipt. If none matches, nothing is printed.
                if (daftar.Type_Sand == "تسديد دفعة للمورد")
                {
                    var sup = My.Entities.Suppliers.FirstOrDefault(q => q.CodeSup == daftar.XCode);
                    if (sup == null)
                    {
                        return;
                    }
                    printPayment(daftar, sup.CurrentWallet, sup.CurrentWalletRep);
                    return;
                }
                if (daftar.Type_Sand == "تحصيل دفعة من عميل")
                {
                    var cust = My.Entities.Customers.FirstOrDefault(q => q.CodeCust == daftar.XCode);
                    if (cust == null)
                    {
                        return;
                    }
                    printPayment(daftar, cust.CurrentWallet, cust.CurrentWalletRep);
                    return;
                }
                // Sales and purchase invoice rows pass their Bill_ID to the matching invoice
                // printer, which warns when no bill has that ID.
                if (daftar.Type_Sand == "فاتورة مبيعات")
                {
                    pritnSalesBill(daftar.Bill_ID);
                }
                if (daftar.Type_Sand == "فاتورة مشتريات")
                {
                    pritnPurBill(daftar.Bill_ID);
                }
            }
        }
        /// <summary>
        /// Prints one sales invoice from My.Entities.Bills, with its BillItems as DataSet1, on
        /// BillsA4.rdlc or Bills8Cm.rdlc.
        /// </summary>
        private void pritnSalesBill(int? BillId)
        {
            var bill = My.Entities.Bills.FirstOrDefault(i => i.ID == BillId);
            if (bill == null)
            {
                MessageBox.Show(Loc.T("Msg.Reports.InvoiceNotFound"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            Model.Helper.Profile Profile = ProfileManagment.Load_My();
            if (Profile == null)
            {
                System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Settings.SetupProfileFirst"), Loc.T("Msg.Common.Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }

            // itemsTotal is the gross of the lines, Price times Amount for each, before the bill's
            // discount. It is sent as Total, while TotalPrice is sent as TotalAfterDis.
            decimal itemsTotal = bill.BillItems.Sum(q => q.Price * q.Amount);

            // Example: TotalPrice 250 and PaidPrice 200 give Remain 50.0. With a customer
            // CurrentWallet of 30, OldTotal prints 80.0.
            decimal remain = bill.TotalPrice - bill.PaidPrice;
            // Several report slots carry other data: To_Address gets the logged-in user name,
            // To_Phone the bill's Discount, To_Email the customer code, and TaxNum the bill ID. A
            // bill without a customer prints an empty name and code and a wallet of 0.
            ReportParameter[] ps = new ReportParameter[]
            {
    new ReportParameter("Title", Loc.P("Print.Title.SalesInvoice")),
                new ReportParameter("Cmp_Name",Profile.Name) ,
    new ReportParameter("ImagePath","file:///"+Profile.ImagePath) ,
                new ReportParameter("Cmp_Address",Profile.Address),
                new ReportParameter("Cmp_City",""),

                new ReportParameter("Cmp_Phone",Profile.Phone),
                new ReportParameter("TaxNum",bill.ID.ToString()),
                new ReportParameter("Date",bill.Time.ToString()),
                new ReportParameter("BarCode"," "),
                new ReportParameter("To_Name",bill.Customer?.Name.ToString() ?? ""),
                new ReportParameter("To_Address",My.Account.Username.ToString()),
                new ReportParameter("To_Phone",bill.Discount.ToString("F1")),
                new ReportParameter("To_Email",bill.Customer?.CodeCust.ToString() ?? ""),
                new ReportParameter("Paid",bill.PaidPrice.ToString("F1")),
                new ReportParameter("Remain",remain.ToString("F1")),
                new ReportParameter("TotalAfterDis",bill.TotalPrice.ToString("F1")),
                new ReportParameter("Total",itemsTotal.ToString("F1")),
                new ReportParameter("Footer",Profile.Footer),
                  new ReportParameter("OldTotal",((bill.Customer?.CurrentWallet ?? 0) + remain).ToString("F1")),
                 new ReportParameter("RasedNow",bill.Customer?.CurrentWalletRep ?? ""),


            };

            new RDCLDirectPrint(CHK_A4.IsChecked.Value ? "BillsA4.rdlc" : "Bills8Cm.rdlc", "DataSet1", bill.BillItems, ps).Print();

        }
        /// <summary>
        /// Supplier counterpart of pritnSalesBill, reading My.Entities.BillSupliers and its
        /// BillItemSupliers and filling the same slots from bill.Supplier. It reads Supplier
        /// directly, so the bill must have one.
        /// </summary>
        private void pritnPurBill(int? BillId)
        {
            var bill = My.Entities.BillSupliers.FirstOrDefault(i => i.ID == BillId);
            if (bill == null)
            {
                MessageBox.Show(Loc.T("Msg.Reports.InvoiceNotFound"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            Model.Helper.Profile Profile = ProfileManagment.Load_My();
            if (Profile == null)
            {
                System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Settings.SetupProfileFirst"), Loc.T("Msg.Common.Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }
            decimal itemsTotal = bill.BillItemSupliers.Sum(q => q.Price * q.Amount);
            decimal remain = bill.TotalPrice - bill.PaidPrice;
            ReportParameter[] ps = new ReportParameter[]
            {
                new ReportParameter("Title", Loc.P("Print.Title.PurchaseInvoice")),
                new ReportParameter("Cmp_Name",Profile.Name) ,
                 new ReportParameter("ImagePath","file:///"+Profile.ImagePath) ,
                   new ReportParameter("Cmp_Address",Profile.Address),
                      new ReportParameter("Cmp_City",""),

                      new ReportParameter("Cmp_Phone",Profile.Phone),
                      new ReportParameter("TaxNum",bill.ID.ToString()),
                 new ReportParameter("Date",bill.Time.ToString()),
                new ReportParameter("BarCode"," "),
                new ReportParameter("To_Name",bill.Supplier.Name.ToString()),
                 new ReportParameter("To_Address",My.Account.Username.ToString()),
                  new ReportParameter("To_Phone",bill.Discount.ToString("F1")),
                  new ReportParameter("To_Email",bill.Supplier.CodeSup.ToString()),
                           new ReportParameter("Paid",bill.PaidPrice.ToString("F1")),
                    new ReportParameter("Remain",remain.ToString("F1")),
                           new ReportParameter("TotalAfterDis",bill.TotalPrice.ToString("F1")),
                    new ReportParameter("Total",itemsTotal.ToString("F1")),
                    new ReportParameter("Footer",Profile.Footer),
                    new ReportParameter("OldTotal",(bill.Supplier.CurrentWallet + remain).ToString("F1")),
                 new ReportParameter("RasedNow",bill.Supplier.CurrentWalletRep),


            };
            new RDCLDirectPrint(CHK_A4.IsChecked.Value ? "BillsA4.rdlc" : "Bills8Cm.rdlc", "DataSet1", bill.BillItemSupliers, ps).Print();

        }
        /// <summary>
        /// Prints a payment receipt for one ledger row using parameters only. The Sales dataset is
        /// an empty List&lt;Bill&gt;, so the report has no detail rows. wallet and walletRep come
        /// from the supplier or customer that Button_Click_16 found.
        /// </summary>
        private void printPayment(DaftarToDay daftar, decimal wallet, string walletRep)
        {
            Model.Helper.Profile Profile = ProfileManagment.Load_My();
            if (Profile == null)
            {
                System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Settings.SetupProfileFirst"), Loc.T("Msg.Common.Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }

            // Code carries the wallet minus this row's Paid; for example, wallet 500 and Paid 120
            // print 380.00. Cmp_City carries walletRep, To_Address the store name of the row's
            // Issuer, and Date the print time rather than the row's Time.
            ReportParameter[] ps = new ReportParameter[]
            {
                new ReportParameter("ImagePath","file:///"+Profile.ImagePath) ,
                new ReportParameter("TaxNum",daftar.Bill_ID.ToString()),
                new ReportParameter("Date",DateTime.Now.ToString()),
                new ReportParameter("To_Name",daftar.NameX),
                new ReportParameter("To_Address",daftar.Issuer.Name_Store),
                new ReportParameter("To_Phone",""),
                new ReportParameter("Code",(wallet-daftar.Paid).ToString("F2")),
                new ReportParameter("Paid",daftar.Paid.ToString()),
                new ReportParameter("Cmp_City",walletRep),
            };
            new RDCLDirectPrint(CHK_A4.IsChecked.Value ? "PaymentA4.rdlc" : "Payment.rdlc", "Sales", new List<Bill>(), ps).Print();

        }

        /// <summary>
        /// Replaces the ledger grid with _BillSaleLog and binds a view over Stores_Products.Local,
        /// the set the constructor loaded, so no database query runs here.
        /// </summary>
        private void Button_Click_17(object sender, RoutedEventArgs e)
        {
            _BillSaleLog.Visibility = Visibility.Visible;
            dgv_DaftarToday.Visibility = Visibility.Hidden;
            // cutoff keeps the time of day. Example: at 14:00 now, a product added at 15:00 thirty
            // days ago falls after the cutoff and is left out.
            DateTime cutoff = DateTime.Now.AddDays(-30);
            // Lists products added on or before the date 30 days ago, year included.
            var data = My.Entities.Stores_Products.Local.Where(z => z.Product.DateAdd <= cutoff).ToList();
            _BillSaleLog.ItemsSource = CollectionViewSource.GetDefaultView(data);
        }

        /// <summary>
        /// Rebuilds the per-product ranking in dg2_Copy1 from a fresh MatrixEntities read, then
        /// prints it through PrintBill8CB, which reads the grid back instead of taking the list.
        /// </summary>
        private void topSalesPrintClick(object sender, RoutedEventArgs e)
        {
            #region getData
            dg2_Copy1.Visibility = Visibility.Visible;
            dg2_Copy2.Visibility = Visibility.Hidden;
            dgv_DaftarToday.Visibility = Visibility.Hidden;
            // The inclusive end is the last tick of the To day. The start uses TXT_From.Value with
            // its time of day, not midnight.
            DateTime toInclusive = TXT_To.Value.Date.AddDays(1).AddTicks(-1);


            // using var keeps the context open until the method returns, which is after
            // PrintBill8CB prints. The Includes load OwnerBill, SelectedConnector and its Product,
            // which is what the grouping and the TempSoldProducts members read.
            using var db = new MatrixEntities();
            var billItems = db.BillItems
                .Include(z => z.OwnerBill)
                .Include(z => z.SelectedConnector)
                .Include(z => z.SelectedConnector.Product)
                .Where(z =>
                    z.OwnerBill != null &&
                    z.OwnerBill.Time >= TXT_From.Value &&
                    z.OwnerBill.Time <= toInclusive)
                .ToList();

            var allSoldProducts = new Dictionary<int, TempSoldProducts>();

            foreach (var item in billItems)
            {
                // Lines without a SelectedConnector are skipped, as in displayAllData.
                if (item.SelectedConnector == null)
                    continue;
                int productId = item.SelectedConnector.Product.ID;

                if (!allSoldProducts.TryGetValue(productId, out var tempProduct))
                {
                    tempProduct = new TempSoldProducts { Prod = item.SelectedConnector.Product };
                    allSoldProducts[productId] = tempProduct;
                }

                tempProduct.Sold.Add(item);
            }
            var sortedTopProducts = allSoldProducts.Values
                .OrderByDescending(x => x.TotalSoldAmount)
                .ToList();

            dg2_Copy1.ItemsSource = sortedTopProducts;
            #endregion
            PrintBill8CB(null);
        }
        /// <summary>
        /// Prints the TempSoldProducts in dg2_Copy1's Items, in grid order, on topSales.rdlc as
        /// DataSet1. The summed quantity is sent as Total and the summed value as Paid.
        /// </summary>
        private void PrintBill8CB(object _printeditems)
        {
            var printeditems = dg2_Copy1.Items.OfType<TempSoldProducts>();
            if (printeditems == null)
            {
                MessageBox.Show("no data to print");
                return;
            }
            Model.Helper.Profile Profile = ProfileManagment.Load_My();
            if (Profile == null)
            {
                System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Settings.SetupProfileFirst"), Loc.T("Msg.Common.Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }

            // printeditems is a lazy OfType sequence over the grid items, enumerated again by each
            // Sum and by the report. Example: products with 5 and 4 units worth 100 and 60 send
            // totals of 9 units and 160.
            decimal totalQty = printeditems.Sum(i => i.TotalSoldAmount);
            decimal totalValue = printeditems.Sum(i => i.TotalSoldValue);
            ReportParameter[] ps = new ReportParameter[]
            {
                new ReportParameter("Title", Loc.P("Print.Title.BestSelling")),
                new ReportParameter("To_Address",My.Account.Username.ToString()),
                new ReportParameter("Cmp_Name",Profile.Name) ,
                new ReportParameter("ImagePath","file:///"+Profile.ImagePath) ,
                new ReportParameter("Cmp_Address",Profile.Address),
                new ReportParameter("Date",DateTime.Now.ToString()),
                new ReportParameter("Total",totalQty.ToString()),
                new ReportParameter("Paid",totalValue.ToString()),
            };
            new global::QuateFen.Reports.RDCLDirectPrint("topSales.rdlc", "DataSet1", printeditems, ps).Print();
        }

        /// <summary>
        /// Rebuilds the purchase ranking in dg2_Copy2 and prints it through PrintTopPurchase.
        /// </summary>
        private void topPurchasePrintClick(object sender, RoutedEventArgs e)
        {
            #region getData
            dg2_Copy1.Visibility = Visibility.Hidden;
            dg2_Copy2.Visibility = Visibility.Visible;
            dgv_DaftarToday.Visibility = Visibility.Hidden;

            // Filters BillItemSupliers.Local without calling Load, so it sees only supplier lines
            // already in memory, such as those TopPurchasesBtnClick loads. With none, dg2_Copy2
            // gets an empty list and the report prints zero totals. The start keeps TXT_From's
            // time of day, and the end is the exclusive midnight after the To day.
            var x = My.Entities.BillItemSupliers.Local
                    .Where(z => z.OwnerBill != null &&
                        z.OwnerBill.Time >= TXT_From.Value &&
                        z.OwnerBill.Time < TXT_To.Value.Date.AddDays(1));

            var allSoldProducts = new Dictionary<int, TempBuyProducts>();

            foreach (var item in x)
            {
                int productId = item.SelectedConnector.Product.ID;

                if (!allSoldProducts.TryGetValue(productId, out var tempProduct))
                {
                    tempProduct = new TempBuyProducts { Prod = item.SelectedConnector.Product };
                    allSoldProducts[productId] = tempProduct;
                }

                tempProduct.Buy.Add(item);
            }

            // Sort the products by TotalBuyAmount in descending order
            var sortedTopProducts = allSoldProducts.Values
                .OrderByDescending(x => x.TotalBuyAmount)
                .ToList();

            dg2_Copy2.ItemsSource = sortedTopProducts;
            #endregion
            PrintTopPurchase();
        }

        /// <summary>
        /// Uses the same report and parameter layout as PrintBill8CB, fed with the TempBuyProducts
        /// in dg2_Copy2 and summing TotalBuyAmount and TotalBuyValue.
        /// </summary>
        private void PrintTopPurchase()
        {
            var printeditems = dg2_Copy2.Items.OfType<TempBuyProducts>();
            if (printeditems == null)
            {
                MessageBox.Show("no data to print");
                return;
            }
            Model.Helper.Profile Profile = ProfileManagment.Load_My();
            if (Profile == null)
            {
                System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Settings.SetupProfileFirst"), Loc.T("Msg.Common.Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }

            decimal totalQty = printeditems.Sum(i => i.TotalBuyAmount);
            decimal totalValue = printeditems.Sum(i => i.TotalBuyValue);
            ReportParameter[] ps = new ReportParameter[]
            {
                new ReportParameter("Title", Loc.P("Print.Title.MostPurchased")),
                new ReportParameter("To_Address",My.Account.Username.ToString()),
                new ReportParameter("Cmp_Name",Profile.Name) ,
                new ReportParameter("ImagePath","file:///"+Profile.ImagePath) ,
                new ReportParameter("Cmp_Address",Profile.Address),
                new ReportParameter("Date",DateTime.Now.ToString()),
                new ReportParameter("Total",totalQty.ToString()),
                new ReportParameter("Paid",totalValue.ToString()),
            };
            new global::QuateFen.Reports.RDCLDirectPrint("topSales.rdlc", "DataSet1", printeditems, ps).Print();

        }

        private void btn_Close(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Shows in ItemsDg every bill line from bills in My.Entities.Bills.Local whose day lies
        /// within the picker range, both ends inclusive, and hides the other grids. It walks the
        /// in-memory Local collection, so no query runs and .Date can be used.
        /// </summary>
        private void btn_AllSales(object sender, RoutedEventArgs e)
        {
            dg2_Copy2.Visibility = Visibility.Hidden;
            dg_GroupSales.Visibility = Visibility.Hidden;

            dg2_Copy1.Visibility = Visibility.Hidden;
            dgv_DaftarToday.Visibility = Visibility.Hidden;
            ItemsDg.Visibility = Visibility.Visible;

            if (Txt_ToDate.Text == null || Txt_FromDate.Text == null)
            {
                MessageBox.Show(Loc.T("Msg.Reports.SelectDate"));
                return;
            }

            List<BillItem> ab = new List<BillItem>();
            foreach (var item in My.Entities.Bills.Local)
            {
                // Example: From day 3 at 15:00 and To day 5 at 08:00 keep bills from any time on
                // days 3, 4 and 5.
                if (item.Time.Date >= TXT_From.Value.Date)
                {
                    if (item.Time.Date <= TXT_To.Value.Date)
                    {
                        ab.AddRange(item.BillItems);
                    }
                }
            }
            ItemsDg.ItemsSource = ab;
        }

        /// <summary>
        /// Recomputes the summary boxes with LoadData, then shows only sales-invoice rows of the
        /// range in the ledger grid and stores them in data for printing. Both steps read the
        /// ledger through LoadDaftarRangeRows, so the range is queried twice.
        /// </summary>
        private void btn_F_Bills(object sender, RoutedEventArgs e)
        {
            rd_smallsal.IsChecked = false;
            rd_Bigsal.IsChecked = false;
            _BillSaleLog.Visibility = Visibility.Hidden;
            dgv_DaftarToday.Visibility = Visibility.Visible;

            dg2_Copy1.Visibility = Visibility.Hidden;
            dg2_Copy2.Visibility = Visibility.Hidden;
            if (Txt_ToDate.Text == "" || Txt_FromDate.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Reports.SelectValidPeriod"), Loc.T("Ledger.Main.WindowTitle"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            else
            {
                LoadData();
                var ss = CMP_Sanad.Text;
                // The type filter runs in memory on the full range list.
                data = LoadDaftarRangeRows().Where(x => x.Type_Sand == "فاتورة مبيعات").ToList();
                dgv_DaftarToday.ItemsSource = CollectionViewSource.GetDefaultView(data);
            }
        }
        /// <summary>
        /// Runs the same flow as btn_F_Bills but keeps every Type_Sand, so data holds all ledger
        /// rows in the range.
        /// </summary>
        private void rd_All_Click(object sender, RoutedEventArgs e)
        {
            rd_smallsal.IsChecked = false;
            rd_Bigsal.IsChecked = false;
            _BillSaleLog.Visibility = Visibility.Hidden;
            dgv_DaftarToday.Visibility = Visibility.Visible;

            dg2_Copy1.Visibility = Visibility.Hidden;
            dg2_Copy2.Visibility = Visibility.Hidden;
            if (Txt_ToDate.Text == "" || Txt_FromDate.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Reports.SelectValidPeriod"), Loc.T("Ledger.Main.WindowTitle"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            else
            {
                LoadData();
                var ss = CMP_Sanad.Text;
                data = LoadDaftarRangeRows();
                dgv_DaftarToday.ItemsSource = CollectionViewSource.GetDefaultView(data);
            }
        }

        /// <summary>
        /// Runs the same flow, keeping the Type_Sand whose Amount total LoadData shows in
        /// txt_RecallSales.
        /// </summary>
        private void rd_recallBills_Click(object sender, RoutedEventArgs e)
        {
            rd_smallsal.IsChecked = false;
            rd_Bigsal.IsChecked = false;
            _BillSaleLog.Visibility = Visibility.Hidden;
            dgv_DaftarToday.Visibility = Visibility.Visible;

            dg2_Copy1.Visibility = Visibility.Hidden;
            dg2_Copy2.Visibility = Visibility.Hidden;
            if (Txt_ToDate.Text == "" || Txt_FromDate.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Reports.SelectValidPeriod"), Loc.T("Ledger.Main.WindowTitle"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            else
            {
                LoadData();
                var ss = CMP_Sanad.Text;
                data = LoadDaftarRangeRows().Where(x => x.Type_Sand == "مرتجع مبيعات").ToList();
                dgv_DaftarToday.ItemsSource = CollectionViewSource.GetDefaultView(data);

            }
        }

        /// <summary>
        /// Runs the same flow, keeping purchase-invoice rows, whose Amount total LoadData shows in
        /// txt_TotalPu.
        /// </summary>
        private void rd_PuBills_Click(object sender, RoutedEventArgs e)
        {
            rd_smallsal.IsChecked = false;
            rd_Bigsal.IsChecked = false;
            _BillSaleLog.Visibility = Visibility.Hidden;
            dgv_DaftarToday.Visibility = Visibility.Visible;

            dg2_Copy1.Visibility = Visibility.Hidden;
            dg2_Copy2.Visibility = Visibility.Hidden;
            if (Txt_ToDate.Text == "" || Txt_FromDate.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Reports.SelectValidPeriod"), Loc.T("Ledger.Main.WindowTitle"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            else
            {
                LoadData();
                var ss = CMP_Sanad.Text;
                data = LoadDaftarRangeRows().Where(x => x.Type_Sand == "فاتورة مشتريات").ToList();
                dgv_DaftarToday.ItemsSource = CollectionViewSource.GetDefaultView(data);

            }
        }

        /// <summary>
        /// Runs the same flow, keeping the Type_Sand whose Amount total LoadData shows in
        /// txt_RecallPu.
        /// </summary>
        private void rd_recallPu_Click(object sender, RoutedEventArgs e)
        {
            rd_smallsal.IsChecked = false;
            rd_Bigsal.IsChecked = false;
            _BillSaleLog.Visibility = Visibility.Hidden;
            dgv_DaftarToday.Visibility = Visibility.Visible;

            dg2_Copy1.Visibility = Visibility.Hidden;
            dg2_Copy2.Visibility = Visibility.Hidden;
            if (Txt_ToDate.Text == "" || Txt_FromDate.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Reports.SelectValidPeriod"), Loc.T("Ledger.Main.WindowTitle"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            else
            {
                LoadData();
                var ss = CMP_Sanad.Text;
                data = LoadDaftarRangeRows().Where(x => x.Type_Sand == "مرتجع مشتريات").ToList();
                dgv_DaftarToday.ItemsSource = CollectionViewSource.GetDefaultView(data);

            }
        }

        /// <summary>
        /// Sums the range's bill lines per connector group of their menu item and shows the groups
        /// in dg_GroupSales, ordered by summed Amount. Lines without a menu item, or whose menu
        /// item has no group, are skipped.
        /// </summary>
        private void SalesGroup(object sender, RoutedEventArgs e)
        {
            rd_All.IsChecked = false;
            rd_bills.IsChecked = false;
            rd_recallBills.IsChecked = false;
            rd_PuBills.IsChecked = false;
            rd_recallPu.IsChecked = false;
            dg2_Copy1.Visibility = Visibility.Hidden;
            dg2_Copy2.Visibility = Visibility.Hidden;
            dgv_DaftarToday.Visibility = Visibility.Hidden;
            dg_GroupSales.Visibility = Visibility.Visible;
            List<BillItem> ab = LoadDatedBillItems();
            if (ab.Count() == 0)
                return;

            var allSoldProducts = new Dictionary<int, TempSoldProducts>();

            foreach (var item in ab)
            {
                if (item.TheMenu != null)
                {
                    if (item.TheMenu.SelectedConnectorGroup != null)
                    {
                        // Lines are grouped by the menu item's connector group, which is also the
                        // stored object.
                        int productId = item.TheMenu.SelectedConnectorGroup.ID;

                        if (!allSoldProducts.TryGetValue(productId, out var tempProduct))
                        {
                            // Only Grou is set, so Prod stays null. NameGro and IdG carry the
                            // group's Type_Group and ID.
                            tempProduct = new TempSoldProducts { Grou = item.TheMenu.SelectedConnectorGroup };
                            allSoldProducts[productId] = tempProduct;
                        }

                        tempProduct.Sold.Add(item);
                    }
                }

            }

            // Example: two lines of Amount 3 in group 4 and one line of Amount 5 in group 2 rank
            // group 4 (6) before group 2 (5).
            var sortedTopProducts = allSoldProducts.Values
                .OrderByDescending(x => x.TotalSoldAmount)
                .ToList();

            dg_GroupSales.ItemsSource = sortedTopProducts;
        }

        /// <summary>
        /// Shows dg2_Copy2 and hides the four st_ panels without reloading any data.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            dg2_Copy2.Visibility = Visibility.Visible;
            st_1.Visibility = Visibility.Hidden;
            st_2.Visibility = Visibility.Hidden;
            st_3.Visibility = Visibility.Hidden;
            st_4.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Accumulator for one customer in the customer charts. Customer is set when that
        /// customer's first bill is met, and TotalSales grows with each bill.
        /// </summary>
        public class TempCustomerSales
        {
            public Customer Customer { get; set; }
            public decimal TotalSales { get; set; }
        }

        /// <summary>
        /// Per-product purchase accumulator used by both purchase-ranking paths. Name and Id read
        /// straight through Prod, and their empty setters accept writes and drop them. The totals
        /// are recomputed from Buy on every read, so they always match the lines added.
        /// </summary>
        public class TempBuyProducts
        {
            public Product Prod { get; set; }
            public string Name { get => Prod.Name; set { } }
            public int Id { get => Prod.ID; set { } }
            /// <summary>
            /// Example: lines with Amount 2 and 5 and Total 20 and 50 give TotalBuyAmount 7 and
            /// TotalBuyValue 70.
            /// </summary>
            public decimal TotalBuyAmount => Buy.Sum(x => x.Amount);
            public decimal TotalBuyValue => Buy.Sum(x => x.Total);
            public List<BillItemSuplier> Buy { get; } = new();
        }

        /// <summary>
        /// Per-menu-item accumulator for LoadSalesData. It raises PropertyChanged when Prod or Grou
        /// changes, including for the Name, Id, NameGro and IdG values derived from them. Setting
        /// them and adding to Sold raise nothing, and the totals are recomputed from Sold on each
        /// read.
        /// </summary>
        public class TempSoldTheMenu : System.ComponentModel.INotifyPropertyChanged
        {
            private Product? prod;
            private Group? grou;

            public TheMenu? them { get; set; }

            public Product? Prod
            {
                get => prod;
                set
                {
                    // The notification fires only on a real change, so assigning the same object
                    // again raises nothing.
                    if (prod != value)
                    {
                        prod = value;
                        OnPropertyChanged(nameof(Prod));
                        OnPropertyChanged(nameof(Name));
                        OnPropertyChanged(nameof(Id));
                    }
                }
            }

            public Group? Grou
            {
                get => grou;
                set
                {
                    if (grou != value)
                    {
                        grou = value;
                        OnPropertyChanged(nameof(Grou));
                        OnPropertyChanged(nameof(NameGro));
                        OnPropertyChanged(nameof(IdG));
                    }
                }
            }

            /// <summary>
            /// The fallback texts and 0 are returned when the referenced object is null. Because
            /// LoadSalesData sets only them, Name returns "Unknown Product" for its entries.
            /// </summary>
            public string NameGro => Grou?.Type_Group ?? "Unknown Group";
            public string Name => Prod?.Name ?? "Unknown Product";
            public int Id => Prod?.ID ?? 0;
            public int IdG => Grou?.ID ?? 0;

            public decimal TotalSoldAmount => Sold?.Sum(x => x.Amount) ?? 0;
            public decimal TotalSoldValue => Sold?.Sum(x => x.Total) ?? 0;

            public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

            /// <summary>
            /// Raises the event with the given name. Using nameof at the call sites keeps the names
            /// in step with the properties.
            /// </summary>
            protected void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }

            public List<BillItem> Sold { get; } = new List<BillItem>();
        }

        /// <summary>
        /// Per-product or per-group sales accumulator: the product rankings set Prod and SalesGroup
        /// sets Grou. Name and Id read through Prod, and NameGro and IdG through Grou, with no null
        /// check, so the members read from an entry must match the one that was set.
        /// </summary>
        public class TempSoldProducts
        {
            public Product Prod { get; set; }
            public Group Grou { get; set; }
            public string NameGro { get => Grou.Type_Group; set { } }
            public string Name { get => Prod.Name; set { } }
            public int Id { get => Prod.ID; set { } }
            public int IdG { get => Grou.ID; set { } }
            /// <summary>
            /// Amount and Total sums over Sold, computed on every read. The rankings sort by
            /// TotalSoldAmount, and PrintBill8CB also sums TotalSoldValue.
            /// </summary>
            public decimal TotalSoldAmount => Sold.Sum(x => x.Amount);
            public decimal TotalSoldValue => Sold.Sum(x => x.Total);
            public List<BillItem> Sold { get; } = new();
        }
    }
}
