/*
 * Shows product log rows of one fixed SanedType, excluding one Marka, and lets the user narrow
 * them with a text filter and a date range and print them as an RDLC report. The constructor and
 * the date button each load rows through a short-lived MatrixEntities context into logsList, wrap
 * it in its default ICollectionView with Products_Filter attached, and bind that view to the
 * Products grid. Setting ProductsFilterString or changing the selection refreshes the view, and a
 * selection change also recomputes per-barcode quantity labels from the shared My.Entities
 * context. Printing and the totals read the grid's Items, so they follow the current filter.
 */
using Microsoft.Reporting.WinForms;
using QuateFen.Helper;
using QuateFen.Model;
using QuateFen.Reports;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace QuateFen.Windows.Items {
    /// <summary>
    /// Interaction logic for DefectsTracking.xaml
    /// </summary>
    public partial class DefectsTracking : Window {
        /// <summary>
        /// Rows currently shown; replaced as a whole by the date button rather than edited in
        /// place.
        /// </summary>
        private List<Product_Log> logsList;
        private TheMenu product;
        public DefectsTracking() {
            InitializeComponent();
            // Lets bindings in the window resolve against this window's own properties, such as
            // ProductsFilterString.
            DataContext = this;
            // The context is disposed after ToList, so the loaded rows are not tracked by
            // My.Entities and edits to them are not saved through it.
            using (MatrixEntities entities = new MatrixEntities()) {
                DbSet<Product_Log> products = entities.Product_Log;
                // Runs as a database query, keeping rows whose SanedType equals the fixed value,
                // whose Marka differs from the excluded value, and whose shift matches
                // My.CurrentShift.
                logsList = products.Where(i => i.SanedType == "توالف" && i.Marka != "المنتجات" && i.Shift.ID == My.CurrentShift.ID).ToList();
                MyProductsCollection = CollectionViewSource.GetDefaultView(logsList);
                MyProductsCollection.Filter = Products_Filter;
                Products.ItemsSource = MyProductsCollection;
            }
        }


        /// <summary>
        /// Filters the passed in collection with the current filter string
        /// </summary>
        /// <param name="collection"></param>
        private void FilterCollection(ICollectionView collection) {
            // Refresh re-runs the view's Filter over every item; the null check skips it while no
            // view has been assigned yet.
            if (collection != null)
                collection.Refresh();
        }

        public ICollectionView MyProductsCollection { get; set; }

        private string _productsFilterString;
        /// <summary>
        /// FilterString bound to TextBox.Text property.
        /// </summary>
        public string ProductsFilterString {
            get { return _productsFilterString; }
            set {
                _productsFilterString = value;
                // Each assignment refreshes the view at once, so the grid updates as the bound
                // text changes.
                FilterCollection(MyProductsCollection);
            }
        }

        /// <summary>
        /// Filter implementation delegate.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public Boolean Products_Filter(object obj) {
            // Get our passed in product log object
            Product_Log product = obj as Product_Log;

            // Product log is null return false.
            if (product == null)
                return false;

            // FilterString is null or empty return true.
            if (string.IsNullOrEmpty(this.ProductsFilterString))
                return true;

            // Barcode is null return true.
            if (product.Barcode == null)
                return true;

            // Filter our product logs
            return (string.Format("{0} {1} {2}", product.Barcode, product.Name, product.ID).ToLower().Contains(ProductsFilterString.Trim().ToLower()));
        }

        /// <summary>
        /// Keeps one cart window in My.CartWindow, creating it only on first use and showing the
        /// same instance afterwards.
        /// </summary>
        private void ShowCartWindow() {
            if (My.CartWindow == null)
                My.CartWindow = new BarcodeGeneratorCart();
            My.CartWindow.Show();
        }

        private void ShowBarcodeCartButton_Click(object sender, RoutedEventArgs e) => ShowCartWindow();

        /// <summary>
        /// Prints the rows visible in the grid in the chosen formats; both run if both boxes are
        /// checked.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e) {
            if (printbill.IsChecked == false && printbillA4.IsChecked == false) {
                System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Reports.ChoosePrintFormat"), Loc.T("Msg.Common.Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                return;
            }

            // Store name, phone, address and logo path for the report header come from the saved
            // profile, so printing stops if none exists.
            var profile = ProfileManagment.Load_My();
            if (profile == null) {
                System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Settings.SetupProfileFirst"), Loc.T("Msg.Common.Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                return;
            }

            // Products.Items reflects the filtered view, so only rows passing Products_Filter are
            // printed.
            var orders = Products.Items.Cast<Product_Log>().ToList();

            ReportParameter[] parameters = new ReportParameter[]
                                {
                                new ReportParameter("StoreName", profile.Name),
                                new ReportParameter("StoreID", profile.Phone),
                                new ReportParameter("Address", profile.Address),
                                new ReportParameter("ImagePath", "file:///" + profile.ImagePath),
                                new ReportParameter("BarCode", ""),
                                new ReportParameter("Date", DateTime.Now.ToString())
                                };

            if (printbill.IsChecked == true) {

                // Both formats pass the same rows and parameters under the dataset name "Sales";
                // only the report layout file differs.
                var report = new RDCLDirectPrint("ItemsReport8cm.rdlc", "Sales", orders, parameters);

                report.Print();
            }

            if (printbillA4.IsChecked == true) {

                var report = new RDCLDirectPrint("ItemsReportA4.rdlc", "Sales", orders, parameters);

                report.Print();
            }

        }

        /// <summary>
        /// Called when window will close, resets unsaved entiteis to their original state
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosed(EventArgs e) {
            // ToList takes a snapshot first, because changing entry states while iterating the
            // change tracker would change the sequence being enumerated. Only Modified log entries
            // are reverted; other screens' pending work, and Added and Deleted entries, are left
            // as they are.
            foreach (var entry in My.Entities.ChangeTracker.Entries<Product_Log>().Where(x => x.State != System.Data.Entity.EntityState.Unchanged).ToList()) {
                if (entry.State == System.Data.Entity.EntityState.Modified) {
                    // Copies the original values back over the current ones, then marking the
                    // entry Unchanged removes it from the pending save.
                    entry.CurrentValues.SetValues(entry.OriginalValues);
                    entry.State = System.Data.Entity.EntityState.Unchanged;
                }
            }
            base.OnClosed(e);
        }

        private void Products_GotFocus(object sender, RoutedEventArgs e) {
            // Makes a single click on a checkbox cell toggle it: BeginEdit puts the cell in edit
            // mode so its content is the editing CheckBox.
            DataGridCell cell = e.OriginalSource as DataGridCell;
            if (cell != null) {
                if (cell.Column is DataGridCheckBoxColumn) {
                    Products.BeginEdit();
                    CheckBox chk = cell.Content as CheckBox;
                    if (chk != null) {
                        // Negating a null IsChecked leaves it null, so an indeterminate box stays
                        // indeterminate.
                        chk.IsChecked = !chk.IsChecked;
                    }
                }
            }
        }

        /// <summary>
        /// Sums QTY per log type for the barcode typed in txt_NameItems, reading only entries
        /// already loaded into My.Entities, not logsList or the database.
        /// </summary>
        public void UpdateCalculations() {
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
            
            // Label captions switch between Arabic and English on My.MyLanguage being "ar-EG";
            // amounts use two decimals.
            Lable_StartR.Content = string.Format("{0} :  {1}", My.MyLanguage == "ar-EG" ? "رصيد إفتتاحي" : "Start Balance", Convert.ToDecimal(startBalance).ToString("F2"));

            label_Sales.Content = string.Format("{0} :  {1}", My.MyLanguage == "ar-EG" ? "المبيعات" : "Sales", Convert.ToDecimal(sales).ToString("F2"));
            // Current quantity is start minus sales plus purchases plus sales returns minus
            // purchase returns; for example 10 - 4 + 3 + 1 - 2 = 8, shown as "8.00".
            decimal nowRased = (startBalance - sales) + buys + returnSales - returnBuys;
            label_Pu.Content = string.Format("{0} :  {1}", My.MyLanguage == "ar-EG" ? "المشتريات" : "Purchases", Convert.ToDecimal(buys).ToString("F2"));
            label_RecallSales.Content = string.Format("{0} :  {1}", My.MyLanguage == "ar-EG" ? "مرتجع مبيعات" : "Sales Returns", Convert.ToDecimal(returnSales).ToString("F2"));
            label_RecallPu.Content = string.Format("{0} :  {1}", My.MyLanguage == "ar-EG" ? "مرتجع مشتريات" : "Purchase Returns", Convert.ToDecimal(returnBuys).ToString("F2"));
            Lable_RasedNow.Content = string.Format("{0} :  {1}", My.MyLanguage == "ar-EG" ? "الكمية الحالية" : "Current Quantity", Convert.ToDecimal(nowRased).ToString("F2"));
        }
        private void Products_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Re-applies the text filter before recomputing the quantity labels.
            FilterCollection(MyProductsCollection);
            UpdateCalculations();
        }

        /// <summary>
        /// Reloads the list by date; bounds are inclusive, an empty picker leaves that side open,
        /// and unlike the constructor no shift condition is applied.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e) {
            using (MatrixEntities entities = new MatrixEntities()) {
                var products = entities.Product_Log.AsQueryable();
                DateTime? from = dt_From.SelectedDate;
                DateTime? to = dt_To.SelectedDate;
                products = products.Where(i => i.SanedType == "توالف" && i.Marka != "المنتجات");
                if (from == null && to == null)
                    logsList = products.ToList();
                else if (from == null && to != null)
                    logsList = products.Where(i => i.DateAdd <= to.Value).ToList();
                else if (from != null && to == null)
                    logsList = products.Where(i => i.DateAdd >= from.Value).ToList();
                else {
                    logsList = products.Where(i => i.DateAdd >= from.Value && i.DateAdd <= to.Value).ToList();
                }
            }
            // The new list gets its own default view, so the filter must be attached again before
            // binding.
            MyProductsCollection = CollectionViewSource.GetDefaultView(logsList);
            MyProductsCollection.Filter = Products_Filter;
            Products.ItemsSource = MyProductsCollection;
            UpdateCalculations();

            // Totals and quantities are added as decimals, so fractional amounts are kept.
            decimal sum = 0;
            decimal sumRep = 0;
            // Totals run over Products.Items, so rows hidden by the text filter are left out.
            for (int i = 0; i < Products.Items.Count; i++) {
                Product_Log row = (Product_Log)Products.Items[i];
                sum += Convert.ToDecimal(row.Total);
                sumRep += Convert.ToDecimal(row.QTY);
            }
            txt_Total.Text = sum.ToString();
            txt_Total_Qty.Text = sumRep.ToString();
        }

        private void btn_Close(object sender, RoutedEventArgs e) => Close();
    }
}
