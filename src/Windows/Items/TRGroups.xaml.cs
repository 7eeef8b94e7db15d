/*
 * Lists the product log rows of one group passed in by the caller, filters them by a free-text
 * search and by an optional date range, and shows their total value and quantity. The constructor
 * loads Product_Log into the context's Local cache and binds the grid to a collection view whose
 * Filter is Products_Filter. Changing ProductsFilterString or the grid selection refreshes that
 * view, and selecting a row also recomputes the stock summary for the barcode in txt_NameItems.
 * The print button sends the rows currently shown in the grid to an RDLC report, and closing the
 * window rolls back tracked modifications in My.Entities.
 */
using QuateFen.Helper;
using QuateFen.Model;
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;



namespace QuateFen.Windows.Items
{
    /// <summary>
    /// Interaction logic for TRGroups.xaml
    /// </summary>
    public partial class TRGroups : Window
    {
        private readonly string _group;
        public TRGroups(string group)
        {
            InitializeComponent();
            // Load fills Local, so the Local queries here and in UpdateCalculations see every
            // Product_Log row and not just this group's.
            My.Entities.Product_Log.Load();

            _group = group;
            DataContext = this;
            // The Local query is lazy, so the sums below and the view enumerate the group rows at
            // the time they run.
            var products = My.Entities.Product_Log.Local.Where(i =>
                         i.Marka == group);

            MyProductsCollection = CollectionViewSource.GetDefaultView(products);
            MyProductsCollection.Filter = Products_Filter;
            Products.ItemsSource = MyProductsCollection;
            // These totals cover the whole group, before any search text or date range is applied.
            txt_Total.Text = products.Sum(i => i.Total).ToString();
            txt_Total_Qty.Text = products.Sum(i => i.QTY).ToString();

        }

        private void FilterCollection(ICollectionView collection)
        {
            // Refresh re-runs Products_Filter on every item; the null check allows a call before
            // the view is set.
            collection?.Refresh();
        }

        public ICollectionView MyProductsCollection { get; set; }

        private string _productsFilterString;
        public string ProductsFilterString
        {
            get => _productsFilterString;
            set
            {
                _productsFilterString = value;
                // Each assignment refreshes the view at once, so the grid follows the search text
                // as it changes.
                FilterCollection(MyProductsCollection);
            }
        }

        public bool Products_Filter(object obj)
        {
            // The match is a case-insensitive substring test against "Barcode Name ID" joined by
            // spaces, with the search text trimmed; for example "ab1" matches a row with barcode
            // "AB12". A row with a null barcode always passes.
            if (!(obj is Product_Log p)) return false;
            if (string.IsNullOrEmpty(ProductsFilterString)) return true;
            if (p.Barcode == null) return true;
            return string.Format("{0} {1} {2}"
                    , p.Barcode, p.Name, p.ID).ToLower().Contains
                (ProductsFilterString.Trim().ToLower());
        }

        private void ShowCartWindow()
        {
            // The cart window is created once and then reused for later clicks.
            if (My.CartWindow == null)
            {
                My.CartWindow = new BarcodeGeneratorCart();
            }

            My.CartWindow.Show();
        }



        private void ShowBarcodeCartButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ShowCartWindow();
        }




        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // At least one format must be checked; if both are, the report is printed twice, once
            // per layout.
            if (printbill.IsChecked == false && printbillA4.IsChecked == false)
            {
                System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Reports.ChoosePrintFormat"), Loc.T("Msg.Common.Error"),
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                return;
            }

            var p = ProfileManagment.Load_My();
            if (p == null)
            {
                System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Settings.SetupProfileFirst"), Loc.T("Msg.Common.Error"),
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                return;
            }

            // Products.Items follows the filtered view, so only the rows currently visible are
            // printed.
            var sales = Products.Items.Cast<Product_Log>().ToList();
            var param = new[]
            {
                      new Microsoft.Reporting.WinForms.ReportParameter("StoreName", p.Name),
                      new Microsoft.Reporting.WinForms.ReportParameter("StoreID", p.Phone),
                      new Microsoft.Reporting.WinForms.ReportParameter("Address", p.Address),
                                 new Microsoft.Reporting.WinForms.ReportParameter("ImagePath","file:///" +  p.ImagePath),
                      new Microsoft.Reporting.WinForms.ReportParameter("BarCode",""),
                      new Microsoft.Reporting.WinForms.ReportParameter("Date",DateTime.Now.ToString())
                    };

            if (printbill.IsChecked == true)
            {
                var rep = new QuateFen.Reports.RDCLDirectPrint("ItemsReport8cm.rdlc", "Sales", sales, param);
                rep.Print();
            }
            if (printbillA4.IsChecked == true)
            {

                var rep = new QuateFen.Reports.RDCLDirectPrint("ItemsReportA4.rdlc", "Sales", sales, param);
                rep.Print();
            }

        }
        protected override void OnClosed(EventArgs e)
        {
            // The list is copied with ToList before the loop changes entry states, so the
            // tracker's collection is not changed during enumeration.
            foreach (var entry in My.Entities.ChangeTracker.Entries().Where
                (x => x.State != EntityState.Unchanged).ToList())
            {
                // Only Modified entries are reverted; Added and Deleted entries keep their state.
                // Copying the original values back and marking the entry Unchanged discards the
                // edits, so a later SaveChanges on the same context does not write them.
                if (entry.State == EntityState.Modified)
                {
                    entry.CurrentValues.SetValues(entry.OriginalValues);
                    entry.State = EntityState.Unchanged;
                }
            }
            base.OnClosed(e);
        }

        private void Products_GotFocus(object sender, RoutedEventArgs e)
        {

            // A click on a checkbox cell starts the edit and flips the box in one step, so the
            // user does not have to click once to select and again to toggle.
            if (e.OriginalSource is DataGridCell cell && cell.Column is DataGridCheckBoxColumn)
            {
                Products.BeginEdit();
                if (cell.Content is CheckBox checkBox) checkBox.IsChecked = !checkBox.IsChecked;
            }
        }



        public void UpdateCalculations()
        {
            // Each of the five lists keeps the rows of one SanedType value whose Barcode equals
            // the text in txt_NameItems, taken from Local and not from the grid's view.
            var firstBalanceList = My.Entities.Product_Log.Local.Where(x => x.SanedType == "رصيد إفتتاحي للصنف" && x.Barcode == txt_NameItems.Text.ToString());
            var salesList = My.Entities.Product_Log.Local.Where(x => x.SanedType == "مبيعات" && x.Barcode == txt_NameItems.Text.ToString());

            var buysList = My.Entities.Product_Log.Local.Where(x => x.SanedType == "مشتريات" && x.Barcode == txt_NameItems.Text.ToString());
            var returnSalesList = My.Entities.Product_Log.Local.Where(x => x.SanedType == "مرتجع مبيعات" && x.Barcode == txt_NameItems.Text.ToString());
            var returnBuysList = My.Entities.Product_Log.Local.Where(x => x.SanedType == "مرتجع مشتريات" && x.Barcode == txt_NameItems.Text.ToString());

            decimal startBalance = firstBalanceList.Sum(x => x.QTY);
            decimal sales = salesList.Sum(x => x.QTY);

            decimal returnSales = returnSalesList.Sum(x => x.QTY);
            decimal buys = buysList.Sum(x => x.QTY);
            decimal returnBuys = returnBuysList.Sum(x => x.QTY);

            Lable_StartR.Content = string.Format("{0} :  {1}", My.MyLanguage == "ar-EG" ? "رصيد إفتتاحي" : "Opening Balance", Convert.ToDecimal(startBalance).ToString("F2"));


            label_Sales.Content = string.Format("{0} :  {1}", My.MyLanguage == "ar-EG" ? "المبيعات" : "Sales", Convert.ToDecimal(sales).ToString("F2"));



            // Opening balance plus purchases and sales returns, minus sales and purchase returns;
            // for example 10 - 4 + 6 + 1 - 2 gives 11.
            var total = startBalance - sales + buys + returnSales - returnBuys;


            label_Pu.Content = string.Format("{0} :  {1}", My.MyLanguage == "ar-EG" ? "المشتريات" : "Purchases", Convert.ToDecimal(buys).ToString("F2"));
            label_RecallSales.Content = string.Format("{0} :  {1}", My.MyLanguage == "ar-EG" ? "مرتجع مبيعات" : "Sales Returns", Convert.ToDecimal(returnSales).ToString("F2"));
            label_RecallPu.Content = string.Format("{0} :  {1}", My.MyLanguage == "ar-EG" ? "مرتجع مشتريات" : "Purchase Returns", Convert.ToDecimal(returnBuys).ToString("F2"));



            Lable_RasedNow.Content = string.Format("{0} :  {1}", My.MyLanguage == "ar-EG" ? "الكمية الحالية" : "Current Quantity", Convert.ToDecimal(total).ToString("F2"));
        }
        private void Products_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The view is refreshed first so the filter is re-applied before the summary labels
            // are recomputed.
            FilterCollection(MyProductsCollection);
            UpdateCalculations();
        }


        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless both dates are set.
            if (dt_From.SelectedDate == null || dt_To.SelectedDate == null)
            {
                return;
            }

            var DateFrom = (DateTime)dt_From.SelectedDate;
            var from = DateFrom.Date;
            var DateTo = (DateTime)dt_To.SelectedDate;
            var to = DateTo.Date;


            // For a single day the range runs from midnight to 23:59:59.100 of that day.
            if (from == to)
            {
                DateFrom = from.AddHours(23);
                DateFrom = DateFrom.AddMinutes(59);
                DateFrom = DateFrom.AddSeconds(59);

                to = DateFrom.AddMilliseconds(100);


                // The database is queried directly, and the materialized list replaces the grid's
                // source. The text filter is attached again, so the search still applies.
                MyProductsCollection = CollectionViewSource.GetDefaultView(My.Entities.Product_Log.Where(x => x.Marka == _group && x.DateAdd >= from && x.DateAdd <= to).ToList());

                MyProductsCollection.Filter = Products_Filter;
                Products.ItemsSource = MyProductsCollection;

                UpdateCalculations();

                decimal sumtotal = 0;
                decimal sumqty = 0;
                // Products.Items holds only the rows that pass the filter, so these totals follow
                // the search text, unlike the totals set in the constructor.
                for (int c = 0; c < Products.Items.Count; c++)
                {
                    // Each value is added as a decimal, so fractional amounts are kept.
                    sumtotal += Convert.ToDecimal((Products.Items[c] as Product_Log).Total);
                    sumqty += Convert.ToDecimal((Products.Items[c] as Product_Log).QTY);
                }

                txt_Total.Text = sumtotal.ToString();
                txt_Total_Qty.Text = sumqty.ToString();
            }
            else
            {

                var From = from.AddHours(0);

                From = From.AddMinutes(0);
                From = From.AddSeconds(0);

                // For a range of several days the lower bound is midnight plus 100 ms on the first
                // day.
                var From2 = From.AddMilliseconds(100);


                var TO = to.AddHours(23);
                TO = TO.AddMinutes(59);
                TO = TO.AddSeconds(59);

                // The upper bound is 23:59:59.100 on the last day. If the first date is later than
                // the last, no row falls in the range and both totals show 0.
                var TO2 = TO.AddMilliseconds(100);


                MyProductsCollection = CollectionViewSource.GetDefaultView(My.Entities.Product_Log.Where(x => x.Marka == _group && x.DateAdd >= From2 && x.DateAdd <= TO2).ToList());

                MyProductsCollection.Filter = Products_Filter;
                Products.ItemsSource = MyProductsCollection;

                UpdateCalculations();

                decimal sumtotal = 0;
                decimal sumqty = 0;
                for (int c = 0; c < Products.Items.Count; c++)
                {
                    sumtotal += Convert.ToDecimal((Products.Items[c] as Product_Log).Total);
                    sumqty += Convert.ToDecimal((Products.Items[c] as Product_Log).QTY);
                }

                txt_Total.Text = sumtotal.ToString();
                txt_Total_Qty.Text = sumqty.ToString();



            }
        }
        private void btn_Close(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btn_Minimize(object sender, RoutedEventArgs e)
        {
            // Minimizing only changes the window state and keeps the loaded data and filters.
            WindowState = WindowState.Minimized;
        }
    }
}
