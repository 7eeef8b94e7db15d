/*
 * Lists shifts and their totals for a date range and store, and prints them. The grid is bound to
 * the data list, which is filled from shifts already tracked in My.Entities (its Local
 * collection), so no database query is made for it. The store list and the sales, expense and
 * purchase totals come from the database through short-lived MatrixEntities contexts. Loading
 * filters the local list by day range and store name, then awaits LoadDataAsync for the totals.
 * Printing sends the current data list and the total text boxes to an RDLC report.
 */
using QuateFen.Helper;
using QuateFen.Model;
using QuateFen.Windows.Dafter;
using QuateFen.Reports;
using Microsoft.Reporting.WinForms;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using MessageBox = System.Windows.MessageBox;

namespace QuateFen.Windows.Shifts
{
    /// <summary>
    /// Interaction logic for ReportTrackingShifts.xaml
    /// </summary>
    public partial class ReportTrackingShifts : Window
    {
        /// <summary>
        /// Opens the live view of the current shift as a modal dialog owned by this window.
        /// </summary>
        private void OpenCurrentShift_Click(object sender, RoutedEventArgs e) => new TrackingShiftsNow { Owner = this }.ShowDialog();

        private List<Shift> data;

        public ReportTrackingShifts()
        {
            InitializeComponent();
            Language = System.Windows.Markup.XmlLanguage.GetLanguage(My.MyLanguage);
            DataContext = this;

            // Local holds only the shifts already loaded into the shared context, so the grid can
            // start out partial or empty.
            data = My.Entities.Shifts.Local.ToList();
            dgv_Shift.ItemsSource = CollectionViewSource.GetDefaultView(data);

            using (MatrixEntities MatrixE = new MatrixEntities())
            {
                // Each distinct store name becomes one combo entry, and the first one is selected.
                CMP_Sanad.ItemsSource = MatrixE.Shifts.Select(q => new { q.Name_Store }).Distinct().ToList();
                CMP_Sanad.DisplayMemberPath = "Name_Store";
                CMP_Sanad.SelectedIndex = 0;
            }
        }



        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Totals are summed across every store for the chosen days. The store filter is not
        /// applied here.
        /// </summary>
        private async Task LoadDataAsync()
        {
            DateTime from = TXT_From.SelectedDate.Value;
            DateTime to = TXT_To.SelectedDate.Value;

            to = to.AddHours(23).AddMinutes(59).AddSeconds(59).AddMilliseconds(100);

            DateTime date1 = DateTime.Parse(TXT_From.Text);
            DateTime date2 = DateTime.Parse(TXT_To.Text);

            // Normalize to full day boundaries
            date1 = date1.Date;                       // midnight
            // The range is widened to whole days. For example, 3 to 5 March runs from 3 March
            // 00:00 to 5 March 23:59:59.9999999.
            to = date2.Date.AddDays(1).AddTicks(-1);  // end of day (23:59:59.9999999)

            using (QuateFen.Model.MatrixEntities context = new QuateFen.Model.MatrixEntities())
            {
                var query = context.Shifts.Where(q => q.StartTime >= date1 && q.StartTime <= to);

                // Only shifts with an accountant are counted. The nullable sum turns an empty
                // range into 0 instead of an exception.
                decimal totalSales = (await query.Where(x => x.Accountant != null).SumAsync(x => (decimal?)x.TotalSales)) ?? 0;
                txt_TotalSales.Text = totalSales.ToString("F2");

                decimal totalExpenses = (await query.Where(x => x.Accountant != null).SumAsync(x => (decimal?)x.TotalExpenses)) ?? 0;
                Txt_Total_EX.Text = totalExpenses.ToString("F2");

                decimal totalPu = (await query.Where(x => x.Accountant != null).SumAsync(x => (decimal?)x.TotalPu)) ?? 0;
                txt_totalPu.Text = totalPu.ToString("F2");
            }
        }

        private async void Btn_LoadData_Click(object sender, RoutedEventArgs e)
        {
            // Nothing loads until both dates are picked.
            if (!TXT_From.SelectedDate.HasValue || !TXT_To.SelectedDate.HasValue)
            {
                return;
            }

            using (QuateFen.Model.MatrixEntities MatrixE = new QuateFen.Model.MatrixEntities())
            {
                DateTime date1 = DateTime.Parse(TXT_From.Text);
                DateTime date2 = DateTime.Parse(TXT_To.Text);
                DateTime to;

                // The filter compares StartTime.Date, so when the dates differ, shifts that start
                // on date2 still match, because their date equals date2 at midnight.
                if (date1 == date2)
                {
                    DateTime endOfDay = date1.AddHours(23).AddMinutes(59).AddSeconds(59).AddMilliseconds(100);
                    to = endOfDay;
                }
                else
                {
                    to = date2;
                }

                // This filters the shifts held locally. It keeps only those whose store name
                // exactly matches the combo text.
                data = My.Entities.Shifts.Local.Where(q =>
                    q.StartTime.Date >= date1 &&
                    q.StartTime.Date <= to &&
                    q.Name_Store.Equals(CMP_Sanad.Text)
                ).ToList();

                dgv_Shift.ItemsSource = CollectionViewSource.GetDefaultView(data);

                // Run async totals
                await LoadDataAsync();
            }
        }

        private void Btn_PrintData_Click(object sender, RoutedEventArgs e)
        {
            Model.Helper.Profile MyProfile = ProfileManagment.Load_My();
            if (MyProfile == null)
            {
                System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Settings.SetupProfileFirst"), Loc.T("Msg.Common.Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }
            // The totals are taken as text from the text boxes. If nothing was loaded, they print
            // whatever those boxes show.
            ReportParameter[] r = new ReportParameter[] { 
            new ReportParameter("Cmp_Name",MyProfile.Name),
            new ReportParameter("Cmp_Address", MyProfile.Address), 
            new ReportParameter("Cmp_City", "  "), 
            new ReportParameter ("Cmp_Phone", MyProfile.Phone),
            
                new ReportParameter ("Date", TXT_From.Text+"-"+TXT_To.Text ),
            new ReportParameter("ImagePath", "file:///"+ MyProfile.ImagePath),
            new ReportParameter("Cmp_Name", MyProfile.Name),
            new ReportParameter("SalesAmount", txt_TotalSales.Text.ToString()),
            new ReportParameter("PreAmount", txt_totalPu.Text.ToString()),
            new ReportParameter("Expenses", Txt_Total_EX.Text.ToString())
            };

            // The A4 checkbox picks the report layout. Each row carries the accountant's username,
            // or null if there is no accountant.
            RDCLDirectPrint iReport = new RDCLDirectPrint(CHK_A4.IsChecked.Value ? "ShiftA4.rdlc" : "Shift8CM2.rdlc", "Shift", data.Select(q => new { q.ID, q.Name_Store, Username = q.Accountant?.Username, q.EndTime, q.StartTime }), r);
            iReport.Print();
        }

        private void showAllData(object sender, RoutedEventArgs e)
        {
            // Resets the grid to every locally tracked shift and ignores the date and store
            // filters.
            data = My.Entities.Shifts.Local.ToList();
            dgv_Shift.ItemsSource = CollectionViewSource.GetDefaultView(data);
        }

        private void btn_Report(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn == null)
            {
                return;
            }

            // The clicked button's DataContext is the row's Shift. The ledger window receives its
            // ID through the idS text box.
            var row = btn.DataContext as Shift;
            if (row == null)
            {
                return;
            }

            new Dafters_V3_R_Shift { idS = { Text = row.ID.ToString() } }.ShowDialog();
        }
    }
}
