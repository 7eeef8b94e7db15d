/*
 * Charts sales, purchase and expense totals from the ledger as three colored column series, over a
 * chosen range, the current week, the current month or the current year. The constructor loads the
 * DaftarToDays set once, and every total afterwards is computed in memory from its Local
 * collection. Each button handler picks a date range, writes fresh value collections and x-axis
 * labels into the shared ViewModel2 series and axis, then loadData hands those arrays to MyChart.
 * Day-based ranges go through monthPriod, which groups the rows once and fills every day, while
 * the year view sums whole months with the range overloads.
 */
using QuateFen.Helper;
using QuateFen.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Entity;
using System.Linq;
using QuateFen.Windows;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;
using Microsoft.Reporting.WinForms;
using MessageBox = System.Windows.MessageBox;
using ReportParameter = Microsoft.Reporting.WinForms.ReportParameter;
using System.IO.Compression;
using MaterialDesignThemes.Wpf;
using SkiaSharp;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.WPF;
        

namespace QuateFen.Windows.Charts
{
    /// <summary>
    /// Holds the series and axis arrays that every view of the window reuses; the handlers replace
    /// only the Values and Labels inside them, never the arrays themselves.
    /// </summary>
    internal class ViewModel2
    {
        /// <summary>
        /// The three columns per day (sales, purchases, expenses) and one axis each way; the
        /// window fills their values and labels.
        /// </summary>
        public ViewModel2()
        {
            // Order matters: the window writes sales to index 0, purchases to 1 and expenses to 2.
            Series = new ISeries[]
            {
                new ColumnSeries<decimal> { Name = Loc.T("Charts.Series.Sales"), Fill = new SolidColorPaint(ThemeColor("AccentGreen", "#16A34A")) },
                new ColumnSeries<decimal> { Name = Loc.T("Charts.Series.Purchases"), Fill = new SolidColorPaint(ThemeColor("AccentBlue", "#4F6EF7")) },
                new ColumnSeries<decimal> { Name = Loc.T("Charts.Series.Expenses"), Fill = new SolidColorPaint(ThemeColor("AccentRed", "#DC2626")) },
            };
            XAxes = new[] { new Axis() };
            YAxes = new[] { new Axis() };
        }

        public ISeries[] Series { get; set; }

        public Axis[] XAxes { get; set; }

        public Axis[] YAxes { get; set; }

        /// <summary>
        /// Resolve a theme brush → SKColor. Falls back to the literal color string if
        /// the key isn't registered.
        /// </summary>
        private static SKColor ThemeColor(string key, string fallback)
        {
            // Any exception from the resource lookup is swallowed, so a failing lookup falls
            // through to the literal color.
            try
            {
                // With no Application, or a key that maps to something other than a
                // SolidColorBrush, the pattern fails and the fallback is parsed; SKColor takes
                // red, green, blue, then alpha.
                if (Application.Current?.TryFindResource(key) is System.Windows.Media.SolidColorBrush sb)
                    return new SKColor(sb.Color.R, sb.Color.G, sb.Color.B, sb.Color.A);
            }
            catch { }
            return SKColor.Parse(fallback);
        }
    }

    /// <summary>
    /// Логика взаимодействия для ChartsDashboard.xaml
    /// </summary>
    public partial class ChartsDashboard : Window
    {
        ViewModel2 viewData;

        public ChartsDashboard()
        {
            InitializeComponent(); 
            
            viewData = new ViewModel2();
            // Fills the context's Local cache; every total below reads only Local, so this must
            // run before the first chart is drawn.
            My.Entities.DaftarToDays.Load();
            // Draws the current month on open into the three series and the x axis that ViewModel2
            // creates.
            MonthDisplayBtnClick(null, null);

        }
        

        private void loadData()
        {
            // Reassigns the same arrays to the chart after a handler has swapped their Values and
            // Labels.
            MyChart.Series = viewData.Series;
            MyChart.XAxes = viewData.XAxes;
            MyChart.YAxes = viewData.YAxes;
        }

        // ***********************************

        private void DisplayBtnClick(object sender, RoutedEventArgs e)
        {
            // Both pickers need a date; their order is not checked, so a From later than To makes
            // monthPriod's day loop run zero times and the chart gets empty series.
            if (!FromDate.SelectedDate.HasValue || !ToDate.SelectedDate.HasValue)
            {
                MessageBox.Show(Loc.T("Msg.Reports.EnterValidPeriod"), Loc.T("Msg.Common.Attention"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            monthPriod(FromDate.SelectedDate.Value, ToDate.SelectedDate.Value);

            loadData();
        }

        private void YearDisplayBtnClick(object sender, RoutedEventArgs e)
        {
            int year = DateTime.Now.Year;
            var sales = new ObservableCollection<decimal>();
            var purchases = new ObservableCollection<decimal>();
            var expenses = new ObservableCollection<decimal>();
            var days = new List<string>();

            // Each month is the half-open span from its first day up to the first day of the next
            // month; for month 12 AddMonths rolls to the next January, so the last day of December
            // is still counted. Labels are the month numbers 1 to 12.
            for (int i = 1; i <= 12; i++)
            {
                DateTime from = new DateTime(year, i, 1);
                DateTime to = from.AddMonths(1);
                sales.Add(TotalSalesOnDate(from, to));
                purchases.Add(TotalPurchasesOnDate(from, to));
                expenses.Add(TotalExpensesOnDate(from, to));
                days.Add(i.ToString());
            }
            viewData.Series[0].Values = sales;
            viewData.Series[1].Values = purchases;
            viewData.Series[2].Values = expenses;
            viewData.XAxes[0].Labels = days;
            loadData();
        }

        private void MonthDisplayBtnClick(object sender, RoutedEventArgs e)
        {
            int year = DateTime.Now.Year;
            int month = DateTime.Now.Month;
            DateTime from= new DateTime(year, month, 1);
            // Last day of the month, because monthPriod includes its end date: for a 30-day month,
            // from is day 1 and to is day 30, giving 30 columns.
            DateTime to = from.AddMonths(1).AddDays(-1);

            monthPriod(from, to);
            loadData();
        }

        private void WeekDisplayBtnClick(object sender, RoutedEventArgs e)
        {
            // Seven days inclusive, from the StartOfWeek result for Saturday through six days
            // later; monthPriod drops any time of day.
            DateTime from = DateTime.Now.StartOfWeek(DayOfWeek.Saturday);
            DateTime to = from.AddDays(6);
            monthPriod(from, to);
            loadData();

        }

        // ***********************************

        private decimal TotalSalesOnDate(DateTime day)
        {
            // Matches Time.Date exactly, so a day that carries a time of day matches no row.
            return My.Entities.DaftarToDays.Local.Where(i =>i.Type_Sand == "فاتورة مبيعات" &&i.Time.Date == day).Sum(i =>i.Amount);
        }

        private decimal TotalPurchasesOnDate(DateTime day)
        {
            return My.Entities.DaftarToDays.Local.Where(i =>  i.Type_Sand == "فاتورة مشتريات" &&  i.Time.Date == day).Sum(i => i.Amount);
        }

        private decimal TotalExpensesOnDate(DateTime day)
        {
            return My.Entities.DaftarToDays.Local.Where(i => i.Type_Sand == "سند مصروفات" && i.Time.Date == day).Sum(i => i.Amount);
        }

        private decimal TotalSalesOnDate(DateTime from,DateTime to)
        {
            // Half-open range: rows on from are counted, rows on to are not; Sum gives 0 when
            // nothing matches.
            return My.Entities.DaftarToDays.Local.Where(i => i.Type_Sand == "فاتورة مبيعات" && i.Time.Date >= from && i.Time.Date < to).Sum(i => i.Amount);
        }

        private decimal TotalPurchasesOnDate(DateTime from, DateTime to)
        {
            return My.Entities.DaftarToDays.Local.Where(i => i.Type_Sand == "فاتورة مشتريات" && i.Time.Date >= from && i.Time.Date < to).Sum(i => i.Amount);
        }

        private decimal TotalExpensesOnDate(DateTime from, DateTime to)
        {
            return My.Entities.DaftarToDays.Local.Where(i => i.Type_Sand == "سند مصروفات" && i.Time.Date >= from && i.Time.Date < to).Sum(i => i.Amount);
        }

        private void monthPriod(DateTime from, DateTime to)
        {
            var sales = new ObservableCollection<decimal>();
            var purchases = new ObservableCollection<decimal>();
            var expenses = new ObservableCollection<decimal>();
            var days = new List<string>();

            // Rows in the inclusive range are grouped by calendar date once, each key holding the
            // three per-type sums, so the day loop below does one lookup per day instead of three
            // scans.
            var byDay = My.Entities.DaftarToDays.Local
                .Where(i => i.Time.Date >= from.Date && i.Time.Date <= to.Date)
                .GroupBy(i => i.Time.Date)
                .ToDictionary(g => g.Key,
                              g => (Sales:     g.Where(i => i.Type_Sand == "فاتورة مبيعات").Sum(i => i.Amount),
                                    Purchases: g.Where(i => i.Type_Sand == "فاتورة مشتريات").Sum(i => i.Amount),
                                    Expenses:  g.Where(i => i.Type_Sand == "سند مصروفات").Sum(i => i.Amount)));

            for (DateTime day = from.Date; day <= to.Date; day = day.AddDays(1))
            {
                // On a day with no rows TryGetValue leaves v as the default tuple, so all three
                // columns get 0; a 3-day range with rows only on the middle day gives 0, x, 0.
                byDay.TryGetValue(day, out var v);
                sales.Add(v.Sales);
                purchases.Add(v.Purchases);
                expenses.Add(v.Expenses);
                // Labels use the current culture's short date format.
                days.Add(day.ToShortDateString());
            }

            // Fresh collections replace the old Values on each call, so nothing from the previous
            // range is left in the chart.
            viewData.Series[0].Values = sales;
            viewData.Series[1].Values = purchases;
            viewData.Series[2].Values = expenses;
            viewData.XAxes[0].Labels = days;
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
