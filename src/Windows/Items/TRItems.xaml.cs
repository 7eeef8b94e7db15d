/*
 * Shows the movement log of one product over a date range in a WPF window. The constructor either
 * receives a product and loads its header and its last 30 days of logs, or, in pick mode, fills a
 * combo box whose selection sets the product and runs the same load. LoadAndBind queries logs
 * through LogsForProduct, totals two SanedType categories into the summary boxes, wraps the list
 * in a collection view filtered by ProductsFilterString and then refreshes the header. The product
 * field is the state every loader checks first, and printing sends the grid's currently shown rows
 * to one or both report layouts.
 */
using QuateFen;
using QuateFen.Helper;
using QuateFen.Model;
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
using System.Windows.Input;

namespace QuateFen.Windows.Items
{
    /// <summary>
    /// حركة صنف واحد.
    /// </summary>
    public partial class TRItems : Window
    {
        private Product product;

        /// <summary>
        /// Starts from the global My.Theme setting, where 1 selects dark; a stored override for
        /// this window, read in the constructor, replaces it.
        /// </summary>
        private bool _isDarkMode = My.Theme == 1;

        private List<Product_Log> logsList = new List<Product_Log>();

        private string _productsFilterString;

        public TRItems(Product product = null, bool pickItem = false)
        {
            InitializeComponent();
            // Binding to the window itself exposes ProductsFilterString to the XAML, and its
            // setter refreshes the view.
            DataContext = this;
            this.product = product;
            // The override is keyed by this window type's full name, the same key
            // ToggleTheme_Click writes.
            var ovItems = ThemeOverrideStore.Get(typeof(TRItems).FullName);
            if (ovItems.HasValue)
            {
                _isDarkMode = ovItems.Value;
                App.ApplyThemeToWindow(this, _isDarkMode);
            }

            if (ThemeToggleIcon != null)
                ThemeToggleIcon.Kind = _isDarkMode ? MaterialDesignThemes.Wpf.PackIconKind.WeatherSunny : MaterialDesignThemes.Wpf.PackIconKind.WeatherNight;

            // In pick mode there is no product yet, so only the picker list loads; logs load later
            // from cmb_Item_SelectionChanged.
            if (product == null && pickItem)
            {
                pnl_PickItem.Visibility = Visibility.Visible;
                txt_NameItems.Text = Loc.T("Items.TRItems.PickItemHint");
                dt_From.SelectedDate = DateTime.Today.AddDays(-30);
                dt_To.SelectedDate = DateTime.Today;
                LoadPickList();
                Loaded += (s, e) =>
                {
                    try { cmb_Item.Focus(); } catch { }
                };
                return;
            }

            // With no product and no pick mode there is nothing to show, so the warning appears
            // and Close is deferred to the Loaded event.
            if (product == null)
            {
                MessageBox.Show(Loc.T("Msg.Items.NoItemSelectedForMovement"), Loc.T("Msg.Items.TitleItemMovement"), MessageBoxButton.OK, MessageBoxImage.Warning);
                Loaded += (s, e) => { Close(); };
                return;
            }

            txt_NameItems.Text = product.Name;
            FillHeader();
            // The default range is the last 30 days including today; opened on 10 March it covers
            // 9 February to 10 March.
            dt_From.SelectedDate = DateTime.Today.AddDays(-30);
            dt_To.SelectedDate = DateTime.Today;
            LoadAndBind(dt_From.SelectedDate, dt_To.SelectedDate);
        }

        /// <summary>قائمة الأصناف للاختيار (عند الفتح دون صنف محدد).</summary>
        private void LoadPickList()
        {
            try
            {
                using (var p = new MatrixEntities())
                {
                    // Products with a null or empty name are left out. On failure the combo gets
                    // an empty list, so the window stays open with nothing to pick.
                    var all = p.Products.AsNoTracking()
                        .Where(x => x.Name != null && x.Name != "")
                        .OrderBy(x => x.Name)
                        .ToList();
                    cmb_Item.ItemsSource = all;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Write(ex, "TRItems.LoadPickList");
                cmb_Item.ItemsSource = new List<Product>();
            }
        }

        private void cmb_Item_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Choosing an item reloads with the current picker dates, which pick mode set to the
            // last 30 days.
            if (cmb_Item.SelectedItem is Product p)
            {
                product = p;
                txt_NameItems.Text = p.Name;
                LoadAndBind(dt_From.SelectedDate, dt_To.SelectedDate);
            }
        }

        private void FillHeader()
        {
            if (product == null) return;
            try
            {
                using (var p = new MatrixEntities())
                {
                    // The ID is copied to a local so the Entity Framework query captures a plain
                    // value.
                    int pid = product.ID;
                    var row = p.Products.AsNoTracking()
                        .Where(x => x.ID == pid)
                        .Select(x => new { x.Name, x.Barcode, x.Marka, x.Type_QTY })
                        .FirstOrDefault();
                    // Current stock is Amount summed over every store row of the product;
                    // DefaultIfEmpty(0) makes it 0 when there are none.
                    decimal cur = p.Stores_Products.AsNoTracking()
                        .Where(s => s.Product.ID == pid)
                        .Select(s => s.Amount)
                        .DefaultIfEmpty(0)
                        .Sum();
                    if (row != null)
                    {
                        txt_NameItems.Text = row.Name;
                        var metaBits = new List<string>();
                        if (!string.IsNullOrWhiteSpace(row.Barcode))
                            metaBits.Add(Loc.F("Ui.TRItems.CodeLabel", row.Barcode));
                        if (!string.IsNullOrWhiteSpace(row.Marka))
                            metaBits.Add(row.Marka);
                        if (!string.IsNullOrWhiteSpace(row.Type_QTY))
                            metaBits.Add(Loc.F("Ui.TRItems.UnitLabel", row.Type_QTY));
                        // Only non-blank parts are joined, so a barcode and a unit with no brand
                        // give two parts with one bullet between them.
                        txt_ItemMeta.Text = string.Join("  •  ", metaBits);
                    }
                    // The unit is appended only when present, so 12.5 with unit kg shows as "12.5
                    // kg".
                    txt_CurrentStock.Text = D(cur) + (row != null && !string.IsNullOrWhiteSpace(row.Type_QTY) ? " " + row.Type_QTY : "");
                }
            }
            catch
            {
                // عرض الرأس اختياري
            }
        }

        /// <summary>سجلات الصنف، ومنها المسجلة بـ Product NULL و ProID.</summary>
        private static IQueryable<Product_Log> LogsForProduct(MatrixEntities p,
            Product product)
        {
            int pid = product.ID;
            string name = product.Name;
            string barcode = product.Barcode;
            // Matches logs linked through the Product navigation, plus unlinked non-menu logs with
            // the same ProID whose name or barcode equals the product's current value. An unlinked
            // log whose name and barcode both differ from the current ones is excluded.
            return p.Product_Log.AsNoTracking()
                .Where(i => (i.Product != null && i.Product.ID == pid)
                    || (i.Product == null && i.IsMenu == false && i.ProID == pid && (i.Name == name || i.Barcode == barcode)));
        }

        public ICollectionView MyProductsCollection { get; set; }

        /// <summary>
        /// D keeps up to five decimals and D2 up to two, both in invariant culture so the separator
        /// is a dot; 3.14159 gives "3.14159" and "3.14", and 2.50 gives "2.5".
        /// </summary>
        private static string D(decimal v) => v.ToString("0.#####", System.Globalization.CultureInfo.InvariantCulture);
        private static string D2(decimal v) => v.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);

        public string ProductsFilterString
        {
            get => _productsFilterString;
            set
            {
                // Refresh reruns Products_Filter over every log. The view is null before the first
                // load, so ?. skips it.
                _productsFilterString = value;
                MyProductsCollection?.Refresh();
            }
        }

        public bool Products_Filter(object obj)
        {
            // Checks are ordinal, case-sensitive substring matches after trimming, and a blank
            // query shows every row; "12" matches ID 120 or any barcode containing 12.
            if (!(obj is Product_Log tr)) return false;
            if (string.IsNullOrWhiteSpace(ProductsFilterString)) return true;
            var q = ProductsFilterString.Trim();
            return (tr.SanedType ?? "").Contains(q) || (tr.Description ?? "").Contains(q)
                || (tr.Barcode ?? "").Contains(q) || (tr.Issuer_Username ?? "").Contains(q)
                || tr.ID.ToString().Contains(q);
        }

        private void LoadAndBind(DateTime? from, DateTime? to)
        {
            if (product == null) return;
            try
            {
                using (var p = new MatrixEntities())
                {
                    var query = LogsForProduct(p, product);
                    // The from bound is midnight of that day, inclusive. The to bound is midnight
                    // of the following day, exclusive, so to = 5 May keeps entries before 6 May
                    // 00:00.
                    if (from.HasValue)
                    {
                        var fromDay = from.Value.Date;
                        query = query.Where(i => i.DateAdd >= fromDay);
                    }

                    if (to.HasValue)
                    {
                        var afterToDay = to.Value.Date.AddDays(1);
                        query = query.Where(i => i.DateAdd < afterToDay);
                    }

                    // Newest first by ID.
                    logsList = query.OrderByDescending(i => i.ID).ToList();
                }
            }
            catch (Exception ex)
            {
                // On failure the list becomes empty, so the totals and grid show zero instead of
                // the previous product's rows.
                ErrorLog.Write(ex, "TRItems.LoadAndBind");
                MessageBox.Show(Loc.T("Msg.Items.MovementsReadFailed"), Loc.T("Msg.Items.TitleItemMovement"), MessageBoxButton.OK, MessageBoxImage.Warning);
                logsList = new List<Product_Log>();
            }

            // Totals cover the whole loaded range whatever the text filter; each category sums QTY
            // and LineCost for entries whose SanedType equals that exact string.
            var issuings = logsList.Where(x => x.SanedType == "مسحوبات تصنيع").ToList();
            var defects = logsList.Where(x => x.SanedType == "توالف").ToList();
            txt_Total_Qty.Text = D(issuings.Sum(i => i.QTY));
            txt_Total.Text = D2(issuings.Sum(i => i.LineCost));
            txt_Qty_Defects.Text = D(defects.Sum(i => i.QTY));
            txt_TotalDefects.Text = D2(defects.Sum(i => i.LineCost));
            // Each load builds a new list and so a new view, which is why the filter is assigned
            // again every time.
            MyProductsCollection = CollectionViewSource.GetDefaultView(logsList);
            MyProductsCollection.Filter = Products_Filter;
            Products.ItemsSource = MyProductsCollection;
            // The header is read again so current stock matches the data just loaded.
            FillHeader();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            LoadAndBind(dt_From.SelectedDate, dt_To.SelectedDate);
        }

        private void ShowAllPeriod_Click(object sender, RoutedEventArgs e)
        {
            // Clearing both dates removes both bounds and loads the product's full history.
            dt_From.SelectedDate = null;
            dt_To.SelectedDate = null;
            LoadAndBind(null, null);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (product == null) return;
            // At least one format must be checked; when both are checked, both reports print.
            if (printbill.IsChecked == false && printbillA4.IsChecked == false)
            {
                MessageBox.Show(Loc.T("Msg.Reports.ChoosePrintFormat"), Loc.T("Common.Print"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            var mo = QuateFen.Helper.ProfileManagment.Load_My();
            if (mo == null)
            {
                MessageBox.Show(Loc.T("Msg.Items.SetupProfileFirst"), Loc.T("Common.Print"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // Products.Items reflects the filtered view, so the report holds only the rows passing
            // the text filter, in displayed order.
            var data = Products.Items.Cast<Product_Log>().ToList();
            ReportParameter[] parms =
            {
                new ReportParameter("StoreName", mo.Name),
                new ReportParameter("StoreID", mo.Phone),
                new ReportParameter("Address", mo.Address),
                new ReportParameter("ImagePath", "file:///" + mo.ImagePath),
                new ReportParameter("BarCode", ""),
                new ReportParameter("Date", DateTime.Now.ToString())
            };
            if (printbill.IsChecked == true)
            {
                new RDCLDirectPrint("ItemsReport8cm.rdlc", "Sales", data, parms).Print();
            }

            if (printbillA4.IsChecked == true)
            {
                new RDCLDirectPrint("ItemsReportA4.rdlc", "Sales", data, parms).Print();
            }
        }

        private void ToggleTheme_Click(object sender, RoutedEventArgs e)
        {
            _isDarkMode = !_isDarkMode;
            // The constructor reads this stored value the next time the window opens.
            ThemeOverrideStore.Set(typeof(TRItems).FullName, _isDarkMode);
            App.ApplyThemeToWindow(this, _isDarkMode);
            if (ThemeToggleIcon != null)
                ThemeToggleIcon.Kind = _isDarkMode ? MaterialDesignThemes.Wpf.PackIconKind.WeatherSunny : MaterialDesignThemes.Wpf.PackIconKind.WeatherNight;
        }

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Any exception from DragMove, such as one raised when the button is no longer
            // pressed, is ignored.
            try { DragMove(); } catch (Exception) { }
        }

        private void MinBtnClick(object sender, RoutedEventArgs e) =>
            WindowState = WindowState.Minimized;

        private void btn_Close(object sender, RoutedEventArgs e) => Close();
    }
}
