/*
 * Lets a user record fixed assets, browse and filter them, process assets that have come due, and
 * print a report; each saved asset also gets a matching day-ledger entry. All rows come from
 * My.Entities.FixedAssetss.Local, which the constructor loads once. The main grid shows a filtered
 * view of that cache, and the check grid shows assets whose DateS has arrived; adding and editing
 * both save through the same context. Text filtering runs through FixedAssetss_Filter whenever the
 * filter string or the radio choice changes, while a date search replaces the main grid's source
 * with a plain list. Printing reads whatever rows the main grid holds at that moment.
 */
using Microsoft.Reporting.WinForms;
using QuateFen.Helper;
using QuateFen.Model;
using QuateFen.Model.Helper;
using QuateFen.Reports;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace QuateFen.Windows
{
    /// <summary>
    /// Interaction logic for AddFixedAssets.xaml
    /// </summary>
    public partial class AddFixedAssets : Window
    {
        /// <summary>
        /// Default view over the loaded local cache. Its Filter is FixedAssetss_Filter, so
        /// refreshing it re-applies the text filter to every cached asset, including assets added
        /// later through Add.
        /// </summary>
        public ICollectionView MyFixedAssetssCollection { get; set; }
        private string _FixedAssetssFilterString;
        public AddFixedAssets()
        {
            this.InitializeComponent();
      
            dt_Date.Text = DateTime.Now.ToString();
            // Load fills the context's Local collection, and every query in this window reads that
            // collection instead of going back to the database.
            My.Entities.FixedAssetss.Load();
            MyFixedAssetssCollection = CollectionViewSource.GetDefaultView(My.Entities.FixedAssetss.Local);
            MyFixedAssetssCollection.Filter = FixedAssetss_Filter;
            dg_FixedAssets.ItemsSource = MyFixedAssetssCollection;
            // When any asset's DateS is now or earlier, the window opens on the check grid of
            // those due assets instead of the main grid.
            if (My.Entities.FixedAssetss.Local.Any(x => x.DateS <= DateTime.Now))
            {
                dg_CHeck_FixedAssets.ItemsSource = My.Entities.FixedAssetss.Local.Where(x => x.DateS <= DateTime.Now);
                dg_CHeck_FixedAssets.Visibility = Visibility.Visible;
                dg_FixedAssets.Visibility = Visibility.Hidden;
            }
            // The total covers every cached asset, not just the rows a filter or date search
            // shows.
            var total = My.Entities.FixedAssetss.Local.Sum(x => x.Amount);
            txt_TotalAMount.Content = total.ToString("F2");
        }
        private void FilterCollection(ICollectionView collection)
        {
            if (collection != null)
            {
                collection.Refresh();
            }
        }
        /// <summary>
        /// Setting the text re-runs the filter at once, so the grid follows each change.
        /// </summary>
        public string FixedAssetssFilterString
        {
            get { return _FixedAssetssFilterString; }
            set
            {
                _FixedAssetssFilterString = value;
                FilterCollection(MyFixedAssetssCollection);
            }
        }
        /// <summary>
        /// Returns false only for objects that are not FixedAssets, and every asset passes when the
        /// filter text is empty. Otherwise the description, ID and DateS are joined into one string
        /// and matched case-insensitively against the trimmed text. For example, description
        /// "Truck" with ID 7 gives "truck7" followed by the date, so "ck7" matches. When Byid is
        /// unchecked, an asset whose DescriptionS is null falls through and passes.
        /// </summary>
        public bool FixedAssetss_Filter(object obj)
        {
            FixedAssets c = obj as FixedAssets;
            if (c != null)
            {
                if (!string.IsNullOrEmpty(FixedAssetssFilterString))
                {
                    if (Byid.IsChecked.Value)
                    {
                        return string.Format("{0}{1}{2}", c.DescriptionS,c.ID, c.DateS).ToLower().Contains(FixedAssetssFilterString.Trim().ToLower());
                    }
                    else 
                    {
                        if (c.DescriptionS != null)
                        {
                            return string.Format("{0}{1}{2}", c.DescriptionS, c.ID, c.DateS).ToLower().Contains(FixedAssetssFilterString.Trim().ToLower());
                        }

                    }
                }
                return true;
            }
            return false;
        }
        private void ClearItems()
        {
            txt_ItemsName.Text = "";
            txt_Amount.Text = "";
            txt_Nsba.Text = "";
            txt_QTY_Day.Text = "";
            txt_Description.Text = "";
        }
        /// <summary>
        /// A failed TryParse leaves 0 for the numbers and DateTime.MinValue for the date. The check
        /// below rejects a missing name, date, type or Nsba text and an amount that is empty or not
        /// above zero. Nsba may still parse to 0, and Day_S is not checked.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DateTime sales_date;
            DateTime.TryParse(dt_Date.Text, out sales_date);
            decimal.TryParse(txt_Amount.Text, out decimal Amount);
            decimal.TryParse(txt_Nsba.Text, out decimal Nsba);

            int.TryParse(txt_QTY_Day.Text, out int Day_S);
            if (txt_Amount.Text == "" || txt_Amount.Text == "0" || txt_ItemsName.Text == "" || dt_Date.Text == ""
                 || com_Type.Text == "" || txt_Nsba.Text == "" || Amount <= 0 || txt_ItemsName.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Assets.InvalidData"), Loc.T("Msg.Common.Attention"), MessageBoxButton.OK, MessageBoxImage.Stop);

                return;
            }
            var FixedAssetss = new FixedAssets()
            {
                NameItems = txt_ItemsName.Text,
                Amount = Amount,
                Nsba = Nsba,
                Type_Items = com_Type.Text,
                Day_S = Day_S,
                DescriptionS = txt_Description.Text,
                DateS = sales_date,
                DateAdd = DateTime.Now,
                UserAdd = My.Account.Username.ToString(),

            };
            // Each asset also writes a ledger row for the same amount, tied to the current
            // account, the current shift and that shift's store.
            var daftarToDay = new DaftarToDay()
            {
                Type_Sand = "أصول ثابتة",
                Amount =  Amount,
                Paid = 0,
                Profit = 0,
                Description = txt_Description.Text,
                NameX = "أصل ثابت",
                XCode ="0",
                ID_Store = My.CurrentShift.ID_Store,
                NameStore = My.CurrentShift.Name_Store,
                TotalDisLE = 0,
                NameMandoub = "0",
                Time = DateTime.Now,
                Issuer = My.Account,
                Shift = My.CurrentShift
            };

            // Both entities are added before the single SaveChanges, so one call writes both of
            // them.
            My.Entities.DaftarToDays.Add(daftarToDay);
            My.Entities.FixedAssetss.Add(FixedAssetss);
            My.Entities.SaveChanges();
            MessageBox.Show(Loc.T("Msg.AddFixedAssets.Saved"));
            ClearItems();
            // Add puts the new asset into Local, so this total already includes it.
            var total = My.Entities.FixedAssetss.Local.Sum(x => x.Amount);
            txt_TotalAMount.Content = total.ToString("F2");
        }

        /// <summary>
        /// Cancels any typed text that contains a character other than 0-9, so decimal points and
        /// minus signs cannot be typed into a box using this handler.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {

           
                Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
      
        }
        /// <summary>
        /// The date is always counted from now, not from the date already shown. Typing 30 sets it
        /// 30 days ahead, and empty or unparsable text gives 0 days, which is now.
        /// </summary>
        private void txt_QTY_Day_TextChanged(object sender,TextChangedEventArgs e)
        {
            if (dt_Date.Text == "")
            {
                dt_Date.Text = DateTime.Now.ToString();

            }
            int.TryParse(txt_QTY_Day.Text, out int Day_S);
            var selectedDate = DateTime.Now;
            var addTime = selectedDate.AddDays(Day_S);
            dt_Date.Text = addTime.ToString();

        }
        /// <summary>
        /// Keeps the two radio buttons exclusive by unchecking the other one. The other button's
        /// field can still be null while the window is being built, hence the null checks. The list
        /// is refreshed only when there is filter text, since without it every asset passes anyway.
        /// </summary>
        private void Checked(object sender, RoutedEventArgs e)
        {
            var s = (RadioButton)sender;
            if (s != null)
            {
                if (s.Name == "Byname")
                {
                    if (Byid != null)
                    {
                        this.Byid.IsChecked = false;
                    }
                }
                else
                {
                    if (Byname != null)
                    {
                        this.Byname.IsChecked = false;
                    }
                }
                if (!string.IsNullOrEmpty(FixedAssetssFilterString))
                {
                    FilterCollection(MyFixedAssetssCollection);
                }
            }
        }

        /// <summary>
        /// Processes one due asset: its Amount is reduced by Nsba percent of the row's Amount, and
        /// DateS moves to Day_S days from now. Example: Amount 1000 and Nsba 10 give 100, leaving
        /// 900; with Day_S 30 the asset comes due again 30 days later.
        /// </summary>
        private void Btn_Edit_Click(object sender, RoutedEventArgs e)
        {
            Button s = sender as Button;
            if (s != null)
            {
                var r = s.DataContext as FixedAssets;
                if (r != null)
                {
                    // The row's ID is written into FixedAFiltertxt and parsed back from there to
                    // look up the cached entity.
                    FixedAFiltertxt.Text = r.ID.ToString();

                    int.TryParse(FixedAFiltertxt.Text, out int orderid);

                    // here you get element from entity that you want to edit
                    var itemToEdit = My.Entities.FixedAssetss.Local.FirstOrDefault(x => x.ID == orderid);
                    //you do changes on that element
                    if (itemToEdit != null)
                    {
                        decimal NSBA = r.Amount * r.Nsba / 100;

                        itemToEdit.Amount = r.Amount - NSBA;
                        itemToEdit.DateS = DateTime.Now.AddDays(itemToEdit.Day_S);

                        My.Entities.Entry(itemToEdit).State = System.Data.Entity.EntityState.Modified;
                        My.Entities.SaveChanges();
                        MyFixedAssetssCollection.Refresh();
                        // The check grid's source is a deferred Where query, so refreshing its
                        // items re-runs the due-date test. An asset just moved into the future
                        // drops out, and once none remain the main grid is shown again.
                        dg_CHeck_FixedAssets.Items.Refresh();
                        if (dg_CHeck_FixedAssets.Items.Count == 0)
                        {
                            dg_CHeck_FixedAssets.Visibility = Visibility.Hidden;
                            dg_FixedAssets.Visibility = Visibility.Visible;
                        }

                    }
                }
            }
        }
        /// <summary>
        /// Repeats the constructor's due check when the window is shown.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (My.Entities.FixedAssetss.Local.Any(x => x.DateS <= DateTime.Now))
            {
                dg_CHeck_FixedAssets.ItemsSource = My.Entities.FixedAssetss.Local.Where(x => x.DateS <= DateTime.Now);
                dg_CHeck_FixedAssets.Visibility = Visibility.Visible;
                dg_FixedAssets.Visibility = Visibility.Hidden;
            }

        }
        /// <summary>
        /// Filters on DateAdd, the time the asset was saved, not on DateS. With both dates set, the
        /// range covers whole days: from day D1 to day D2 keeps assets added from midnight of D1 up
        /// to just before midnight after D2. A single date gives an open range on that side. The
        /// text filter does not apply to the resulting list.
        /// </summary>
        private void SearchByDate(object sender, SelectionChangedEventArgs e)
        {
            List<FixedAssets> filtered = null;
            if (FromDate.SelectedDate.HasValue && ToDate.SelectedDate.HasValue)
            {
                DateTime fromDate = FromDate.SelectedDate.Value.Date;
                DateTime toDate = ToDate.SelectedDate.Value.Date;
                filtered = My.Entities.FixedAssetss.Local.Where(i => i.DateAdd >= fromDate && i.DateAdd < toDate.AddDays(1)).ToList();
            }
            else
            {
                if (FromDate.SelectedDate.HasValue)
                {
                    DateTime fromDate = FromDate.SelectedDate.Value;
                    filtered = My.Entities.FixedAssetss.Local.Where(i => i.DateAdd >= fromDate).ToList();
                }
                else if (ToDate.SelectedDate.HasValue)
                {
                    DateTime toDate = ToDate.SelectedDate.Value;
                    filtered = My.Entities.FixedAssetss.Local.Where(i => i.DateAdd < toDate.Date.AddDays(1)).ToList();
                }
            }
            // The results replace the main grid's rows, which the print reads. The source is
            // cleared before it is reassigned, so the grid rebinds even to an equal list. When
            // neither date is set, the main grid shows every asset again.
            dg_FixedAssets.ItemsSource = null;
            dg_FixedAssets.ItemsSource = (System.Collections.IEnumerable)filtered ?? MyFixedAssetssCollection;
            dg_CHeck_FixedAssets.Visibility = Visibility.Hidden;
            dg_FixedAssets.Visibility = Visibility.Visible;

        }


        private void PrintBtnClick(object sender, RoutedEventArgs e)
        {
            // Both date pickers must have text even though the rows come from the grid, and the
            // dates go to the report exactly as displayed.
            if (FromDate.Text == "" || ToDate.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Common.InvalidPeriod"));
                return;
            }

            // The report uses the rows the main grid shows: the date search results, or the rows
            // passing its text filter.
            var list = dg_FixedAssets.Items.OfType<Model.FixedAssets>();
            // With no rows the method returns without showing a message.
            if (list.Count() == 0)
                return;

            QuateFen.Model.Helper.Profile profile = Helper.ProfileManagment.Load_My();
            if (profile == null)
            {
                System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Settings.SetupProfileFirst"), Loc.T("Msg.Common.Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop);
                return;
            }

            // The total is summed over the printed rows and formatted with one decimal, unlike the
            // two decimals shown on screen.
            ReportParameter[] parameters = new ReportParameter[]{new ReportParameter("Title", Loc.P("Print.Title.FixedAssets")),new ReportParameter("Cmp_Name",profile.Name),
                     new ReportParameter("ImagePath","file:///" + profile.ImagePath),
                            new ReportParameter("Cmp_Address", profile.Address),

                new ReportParameter("Cmp_City",""),new ReportParameter("Cmp_Phone",profile.Phone),new ReportParameter("FromDate",FromDate.Text),
                new ReportParameter("ToDate",ToDate.Text) ,new ReportParameter("BarCode"," "),new ReportParameter("To_Address",My.Account.Username.ToString()),
                new ReportParameter("Total",list.Sum(i=>i.Amount).ToString("F1")),new ReportParameter("Footer",profile.Footer),};
            // The A4 layout is used when printbillA4 is checked, otherwise the 8 cm one; both read
            // the rows as DataSet1.
            string path = (printbillA4.IsChecked.Value) == true ? "FixedAssetsA4.rdlc" : "FixedAssets8CM.rdlc";
            new RDCLDirectPrint(path, "DataSet1", list, parameters).Print();

        }

        private void btn_Close(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btn_Minimize(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
    }
}
