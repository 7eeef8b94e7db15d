/*
 * Shows the stock log rows for one menu item in a filterable grid, reports sales and defect totals
 * over a chosen date range, and prints the visible rows as a receipt-size or A4 report. The
 * constructor and the date-range button each load rows through LogsForMenu with a short-lived
 * MatrixEntities context and bind them through an ICollectionView whose filter is Products_Filter.
 * UpdateCalculations instead reads the shared My.Entities context's local cache. On close,
 * modified entries in that shared context get their original values back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Reporting.WinForms;
using QuateFen.Helper;
using QuateFen.Model;
using QuateFen.Reports;
using System.Windows.Data;
using System.ComponentModel;
using System.Windows.Controls;

namespace QuateFen.Windows.Items
{
    /// <summary>
    /// Interaction logic for TRItemsMenu.xaml
    /// </summary>
    public partial class TRItemsMenu : Window
    {
        /// <summary>
        /// Rows currently behind the grid, replaced wholesale by the constructor and by each
        /// date-range query.
        /// </summary>
        private List<Product_Log> logsList;
        private TheMenu product;
        public TRItemsMenu(TheMenu product = null)
        {
            InitializeComponent();
            string name = product.Name;
            // Binding to the window itself lets the XAML reach ProductsFilterString and
            // MyProductsCollection.
            DataContext = this;

            // Both pickers start on today, but this first load applies no date condition.
            dt_From.SelectedDate = DateTime.Now;
            dt_To.SelectedDate = DateTime.Now;

            this.product = product;

            using (MatrixEntities res = new MatrixEntities())
            {
                logsList = LogsForMenu(res, product).OrderBy(i => i.ID).ToList();

                // The default view wraps logsList, so the grid shows these rows through
                // Products_Filter rather than the raw list.
                MyProductsCollection = CollectionViewSource.GetDefaultView(logsList);
                MyProductsCollection.Filter = new Predicate<object>(Products_Filter);
                Products.ItemsSource = MyProductsCollection;
            }
        }

        /// <summary>
        /// Refresh makes the view run Products_Filter again on every row; a null view, as before
        /// one is assigned, is skipped.
        /// </summary>
        private void FilterCollection(ICollectionView collection)
        {
            if (
            collection != null)
            {
                collection.Refresh();
            }
        }

        public ICollectionView MyProductsCollection { get; set; }
        private string _productsFilterString;
        /// <summary>
        /// Each assignment refreshes the view at once, so the grid narrows as the bound text
        /// changes.
        /// </summary>
        public string ProductsFilterString
        {
            get { return _productsFilterString; }
            set
            {
                _productsFilterString = value;
                FilterCollection(MyProductsCollection);
            }
        }

        /// <summary>
        /// Non-log objects are hidden. An empty filter or a null barcode keeps the row. Otherwise
        /// the trimmed, lower-cased filter must occur in "barcode name id"; for example " Cola "
        /// matches a row with barcode 123, name Cola and ID 5 through "123 cola 5".
        /// </summary>
        public bool Products_Filter(object obj)
        {
            var product = obj as Product_Log;
            if (product == null)
                return false;

            return string.IsNullOrEmpty(ProductsFilterString) ||
                product.Barcode == null || string.Format("{0} {1} {2}",
                    product.Barcode.ToString(),
                    product.Name,
                    product.ID.ToString()).ToLower().Contains(ProductsFilterString.Trim().ToLower());
        }

        /// <summary>
        /// A single cart window is kept in My.CartWindow and created only on first use, so later
        /// clicks show the same instance.
        /// </summary>
        private void ShowCartWindow()
        {
            if (My.CartWindow == null) My.CartWindow = new BarcodeGeneratorCart();
            My.CartWindow.Show();
        }

        private void ShowBarcodeCartButton_Click(object sender, RoutedEventArgs e)
        {
            ShowCartWindow();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // At least one format must be checked; when both are, two reports are printed in turn.
            if (printbill.IsChecked == false && printbillA4.IsChecked == false)
            {
                System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Reports.ChoosePrintFormat"),
                     Loc.T("Msg.Common.Error"),
                    System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Hand);
                return;
            }

            var profile = ProfileManagment.Load_My();
            if (profile == null)
            {
                System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Settings.SetupProfileFirst"),
                     Loc.T("Msg.Common.Error"),
                    System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Hand);
                return;
            }

            // Products.Items holds the rows that pass the current filter, so the report matches
            // what the grid shows.
            var data = Products.Items.Cast<Product_Log>().ToList();

            var reportParams = new ReportParameter[] {
                                new ReportParameter("StoreName", profile.Name),
                                new ReportParameter("StoreID", profile.Phone),
                                new ReportParameter("Address", profile.Address),
                                new ReportParameter("ImagePath", "file:///" + profile.ImagePath),
                                new ReportParameter("BarCode", ""),
                                new ReportParameter("Date", DateTime.Now.ToString()),
                            };

            if (printbill.IsChecked == true) new RDCLDirectPrint("ItemsReport8cm.rdlc", "Sales", data, reportParams).Print();
            if (printbillA4.IsChecked == true) new RDCLDirectPrint("ItemsReportA4.rdlc", "Sales", data, reportParams).Print();
        }
        /// <summary>
        /// Only entries in the Modified state have their current values set back to the originals
        /// and are marked Unchanged; added or deleted entries are left as they are.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            foreach (var entry in My.Entities.ChangeTracker.Entries().Where(x => x.State != System.Data.Entity.EntityState.Unchanged).ToList())
            {
                if (entry.State == System.Data.Entity.EntityState.Modified)
                {
                    entry.CurrentValues.SetValues(entry.OriginalValues);
                    entry.State = System.Data.Entity.EntityState.Unchanged;
                }
            }
            base.OnClosed(e);
        }

        private void Products_GotFocus(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// The totals come from rows already loaded into My.Entities.Product_Log.Local whose
        /// barcode equals the text in txt_NameItems, not from logsList. Each label pairs a
        /// SanedType value with its caption. Current quantity is opening − sales + purchases +
        /// sales returns − purchase returns; for example 10 − 4 + 6 + 1 − 2 = 11, shown as 11.00.
        /// </summary>
        public void UpdateCalculations()
        {
            var data = MyProductsCollection.Cast<Product_Log>();
            IEnumerable<Product_Log> foundRowsStartRensed = My.Entities.Product_Log.Local.Where(x => x.SanedType == "رصيد إفتتاحي للصنف" && x.Barcode == (txt_NameItems.Text.ToString())).ToList();
            IEnumerable<Product_Log> foundRowsSales = My.Entities.Product_Log.Local.Where(x => x.SanedType == "مبيعات" && x.Barcode == txt_NameItems.Text.ToString()).ToList();
            IEnumerable<Product_Log> foundRowsPurches = My.Entities.Product_Log.Local.Where(x => x.SanedType == "مشتريات" && x.Barcode == txt_NameItems.Text.ToString()).ToList();
            IEnumerable<Product_Log> foundRowsRecallSales = My.Entities.Product_Log.Local.Where(x => x.SanedType == "مرتجع مبيعات" && x.Barcode == txt_NameItems.Text.ToString()).ToList();
            IEnumerable<Product_Log> foundRowsRecallPurches = My.Entities.Product_Log.Local.Where(x => x.SanedType == "مرتجع مشتريات" && x.Barcode == txt_NameItems.Text.ToString()).ToList();

            var StartRensed = foundRowsStartRensed.Sum(x => x.QTY);
            var sales = foundRowsSales.Sum(x => x.QTY);
            var RecallSales = foundRowsRecallSales.Sum(x => x.QTY);
            var Purches = foundRowsPurches.Sum(x => x.QTY);
            var RecallPurches = foundRowsRecallPurches.Sum(x => x.QTY);
            Lable_StartR.Content = $"{(My.MyLanguage == "ar-EG" ? "رصيد إفتتاحي" : "Opening Balance")} :  {Convert.ToDecimal(StartRensed).ToString("F2")}";
            label_Sales.Content = $"{(My.MyLanguage == "ar-EG" ? "المبيعات" : "Sales")} :  {Convert.ToDecimal(sales).ToString("F2")}";

            var currentQty = ((StartRensed - sales) + Purches + RecallSales) - RecallPurches;
            label_Pu.Content = $"{(My.MyLanguage == "ar-EG" ? "المشتريات" : "Purchases")} :  {Convert.ToDecimal(Purches).ToString("F2")}";
            label_RecallSales.Content = $"{(My.MyLanguage == "ar-EG" ? "مرتجع مبيعات" : "Sales Returns")} :  {Convert.ToDecimal(RecallSales).ToString("F2")}";
            label_RecallPu.Content = $"{(My.MyLanguage == "ar-EG" ? "مرتجع مشتريات" : "Purchase Returns")} :  {Convert.ToDecimal(RecallPurches).ToString("F2")}";
            Lable_RasedNow.Content = $"{(My.MyLanguage == "ar-EG" ? "الكمية الحالية" : "Current Quantity")} :  {Convert.ToDecimal(currentQty).ToString("F2")}";

        }

        private void Products_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Menu rows match on ProID alone. Non-menu rows with no linked Product need the same ProID
        /// and also the menu's name or barcode. The menu fields are copied into locals so the query
        /// captures plain values. AsNoTracking keeps the results out of the context's change
        /// tracking.
        /// </summary>
        private static IQueryable<Product_Log> LogsForMenu(MatrixEntities p, TheMenu menu)
        {
            var menuId = menu.ID;
            var menuName = menu.Name;
            var menuBarcode = menu.Barcode;
            var res = p.Product_Log.AsNoTracking().Where(i => (i.IsMenu && i.ProID == menuId) || (!i.IsMenu && i.Product == null && i.ProID == menuId && (i.Name == menuName || i.Barcode == menuBarcode)));
            return res;
        }

        /// <summary>
        /// Keeps only the two SanedType values counted as sales and defects, then narrows by the
        /// picked dates when they are set.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            var from = dt_From.SelectedDate;
            var to = dt_To.SelectedDate;
            using (var res = new MatrixEntities())
            {
                var plogs = LogsForMenu(res, product).Where(i => (i.SanedType == "مبيعات" || i.SanedType == "توالف"));
                if (from != null)
                {
                    var fromDay = from.Value.Date;
                    plogs = plogs.Where(i => i.DateAdd >= fromDay);
                }

                if (to != null)
                {
                    var toDay = to.Value.Date;
                    // The upper bound is the start of the day after the "to" date, so every time
                    // on that day counts. With from = day D and to = day D+2, rows from D 00:00 up
                    // to, but not including, D+3 00:00 are kept.
                    var afterToDay = toDay.AddDays(1);

                    plogs = plogs.Where(i => i.DateAdd < afterToDay);
                }

                logsList = plogs.OrderBy(i => i.ID).ToList();
            }
            // These totals use every row loaded for the range, whatever the text filter hides in
            // the grid.
            var sales = logsList.Where(x => x.SanedType == "مبيعات").ToList();
            var defects = logsList.Where(x => x.SanedType == "توالف").ToList();

            txt_Total.Text = sales.Sum(i => i.Total).ToString();
            txt_Total_Qty.Text = sales.Sum(i => i.QTY).ToString();

            txt_TotalDefects.Text = defects.Sum(i => i.Total).ToString();
            txt_Qty_Defects.Text = defects.Sum(i => i.QTY).ToString();
            // A new list gets a new default view, so the filter has to be attached again before
            // the grid is rebound.
            MyProductsCollection = CollectionViewSource.GetDefaultView(logsList);
            MyProductsCollection.Filter = new Predicate<object>(Products_Filter);
            Products.ItemsSource = MyProductsCollection;
        }

        private void btn_Close(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
