/*
 * Runs a daily staff attendance screen: it lists active workers and lets the user record each as
 * present or absent, then check present workers out, and it keeps a searchable log of these
 * actions. The constructor loads the worker, attendance and absence tables into the context's
 * local cache, and loadData splits them into today's lists. Each action updates the in-memory
 * lists, saves through My.Entities, rebuilds the affected grid and writes a log row. A second
 * panel filters the log by worker id or name prefix and by date range.
 */
using QuateFen.Model;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace QuateFen.Windows.Stuff
{
    /// <summary>
    /// Interaction logic for Trac_Stuff.xaml
    /// </summary>
    public partial class Trac_Stuff
    {
        List<TRWorkers> attendList = new List<TRWorkers>();
        List<Workers> workerList = new List<Workers>();
        List<Workers> trackList = new List<Workers>();
        List<Absent> absentList = new List<Absent>();
        List<WorkerLogs> logsList = new List<WorkerLogs>();

        public Trac_Stuff()
        {
            InitializeComponent();
            CurrentDate.SelectedDate = DateTime.Now;
            My.Entities.Workerss.Load();
            My.Entities.TRWorkerss.Load();
            // Absents is loaded only here, and loadData reads Absents.Local, so this must run
            // before loadData.
            My.Entities.Absents.Load();
            loadData();


            AttendanceDG.ItemsSource = workerList.Where(X => X.Deleted == false);
            LeavesDG.ItemsSource = attendList;
            logsList = My.Entities.WorkerLogs.ToList();
            trackWorkerDG.ItemsSource = logsList;
            TXT_From.Text = DateTime.Now.ToString();

        }

        /// <summary>
        /// Builds today's lists from the local cache only. A worker with an attendance or absence
        /// row dated today is removed from workerList, so they cannot be marked twice. attendList
        /// keeps only rows still open, meaning their CheckoutDate is DateTime.MinValue.
        /// </summary>
        private void loadData()
        {

            var today = DateTime.Today;
            My.Entities.TRWorkerss.Load();
            My.Entities.Workerss.Load();
            attendList = My.Entities.TRWorkerss.Local.Where(i => i.Worker != null && i.DateAdd.Date == today).ToList();
            absentList = My.Entities.Absents.Local.Where(i => i.Worker != null && i.DateAdd.Date == today).ToList();
            trackList = My.Entities.Workerss.Local.Where(X => X.Deleted == false).ToList();
            workerList = My.Entities.Workerss.Local.Where(X => X.Deleted == false).ToList();

            // Loops over a copy because items are removed from attendList inside the loop, which
            // would otherwise make the enumerator throw.
            foreach (var worker in attendList.ToList())
            {
                // List.Remove returns false and does nothing when the worker is not in workerList.
                workerList.Remove(worker.Worker);
                if (worker.CheckoutDate != DateTime.MinValue)
                {
                    attendList.Remove(worker);
                }

            }
            foreach (var worker in absentList)
            {
                workerList.Remove(worker.Worker);

            }
        }

        /// <summary>
        /// Rebuilds the grid from workerList on every text change with a case-sensitive prefix
        /// match, and empty text matches everyone. The radio choice picks matching on Code or on
        /// Name.
        /// </summary>
        private void Filtertxt_KeyDown(object sender, TextChangedEventArgs e)
        {

            List<Workers> list;
            if (Byid.IsChecked.Value)
                list = workerList.Where(i => i.Code.StartsWith(Filtertxt.Text)).ToList();
            else
                list = workerList.Where(i => i.Name.StartsWith(Filtertxt.Text)).ToList();
            AttendanceDG.ItemsSource = list;
        }
        private void LeavesFiltertxt_KeyDown(object sender, TextChangedEventArgs e)
        {

            List<TRWorkers> list;
            if (Byid2.IsChecked.Value)
                list = attendList.Where(i => i.Worker.Code.StartsWith(SearchFiltertxt.Text)).ToList();
            else
                list = attendList.Where(i => i.Worker.Name.StartsWith(SearchFiltertxt.Text)).ToList();
            LeavesDG.ItemsSource = list;
        }

        /// <summary>
        /// Setting ItemsSource to null first forces the grid to read the plain List again, since
        /// List&lt;T&gt; sends no change notifications.
        /// </summary>
        void RefreshLeavesGrid()
        {
            LeavesDG.ItemsSource = null;
            LeavesDG.ItemsSource = attendList;
        }
        void RefreshAttendanceGrid()
        {
            AttendanceDG.ItemsSource = null;
            AttendanceDG.ItemsSource = workerList;
        }

        void RefreshLogGrid()
        {
            trackWorkerDG.ItemsSource = null;
            trackWorkerDG.ItemsSource = logsList;
        }
        private void WorkerAttendEvent(object sender, RoutedEventArgs e)
        {
            var worker = AttendanceDG.SelectedItem as Workers;
            if (worker == null)
                return;
            // DateAdd is today's date so loadData's today filter finds this row again.
            // CheckoutDate set to DateTime.MinValue marks the worker as still present until
            // WorkerLeaveEvent overwrites it.
            var workerModel = new TRWorkers
            {
                DateAdd = DateTime.Now.Date,
                AttendanceDate = TXT_From.Value,
                CheckoutDate = DateTime.MinValue,
                Day = DateTime.Now.Day,
                Worker = worker
            };
            workerList.Remove(worker);
            attendList.Add(workerModel);
            My.Entities.TRWorkerss.Add(workerModel);
            My.Entities.SaveChanges();
            RefreshLeavesGrid();
            RefreshAttendanceGrid();
            // InsertToWorkerLogs calls SaveChanges again, so the attendance row and its log row
            // are saved separately.
            InsertToWorkerLogs(worker, "حضور", "حضور الي العمل");


        }

        private void WorkerAbsentEvent(object sender, RoutedEventArgs e)
        {
            var worker = AttendanceDG.SelectedItem as Workers;
            if (worker == null)
                return;
            var workerModel = new Absent
            {
                DateAdd = DateTime.Now.Date,
                Day = DateTime.Now.Day,
                Worker = worker,
                Description = ""

            };

            My.Entities.Absents.Add(workerModel);
            // The worker leaves workerList, but absentList is not changed, since only loadData
            // reads it.
            workerList.Remove(worker);
            My.Entities.SaveChanges();
            RefreshAttendanceGrid();
            InsertToWorkerLogs(worker, "غياب", "غياب من العمل");
        }

        private void WorkerLeaveEvent(object sender, RoutedEventArgs e)
        {
            var worker = LeavesDG.SelectedItem as TRWorkers;
            if (worker == null)
                return;

            // Once CheckoutDate is no longer MinValue, loadData will also leave this row out of
            // attendList.
            worker.CheckoutDate = TXT_From.Value;
            My.Entities.SaveChanges();
            attendList.Remove(worker);
            RefreshLeavesGrid();
            RefreshLogGrid();
            InsertToWorkerLogs(worker.Worker, "انصراف", "انصراف من العمل");
        }
        /// <summary>
        /// Matches on the id's decimal text, so typing "1" keeps ids 1, 12 and 105.
        /// </summary>
        private void Filtertxt_KeyDown3(object sender, TextChangedEventArgs e)
        {
            List<WorkerLogs> list;
            if (Byid3.IsChecked.Value)
                list = logsList.Where(i => i.WorkerId.ToString().StartsWith(Filtertxt3.Text)).ToList();
            else
                list = logsList.Where(i => i.Name.StartsWith(Filtertxt3.Text)).ToList();
            trackWorkerDG.ItemsSource = list;
        }

        /// <summary>
        /// With both dates set, whole days are included: From 3rd and To 5th keeps DateAdd from the
        /// 3rd at 00:00 up to, but not including, the 6th at 00:00. With neither date set,
        /// filteredList stays null and the grid shows nothing.
        /// </summary>
        void SearchByDate(object sender, SelectionChangedEventArgs e)
        {
            if (logsList == null)
                return;
            List<WorkerLogs> filteredList = null;
            if (FromDate.SelectedDate.HasValue && ToDate.SelectedDate.HasValue)
            {
                var fromDate = FromDate.SelectedDate.Value.Date;
                var toDate = ToDate.SelectedDate.Value.Date;
                filteredList = logsList.Where(i => i.DateAdd >= fromDate && i.DateAdd < toDate.AddDays(1)).ToList();
            }
            else if (FromDate.SelectedDate.HasValue)
            {
                var fromDate = FromDate.SelectedDate.Value;
                filteredList = logsList.Where(i => i.DateAdd >= fromDate).ToList();
            }
            else if (ToDate.SelectedDate.HasValue)
            {
                var toDate = ToDate.SelectedDate.Value;
                filteredList = logsList.Where(i => i.DateAdd < toDate.Date.AddDays(1)).ToList();
            }
            trackWorkerDG.ItemsSource = filteredList;
        }


        /// <summary>
        /// Copies the worker's ID and Name into the log row and saves at once. logsList is not
        /// changed, so trackWorkerDG keeps the list read in the constructor.
        /// </summary>
        void InsertToWorkerLogs(Workers worker, string type, string description)
        {
            var workerLog = new WorkerLogs
            {

                DateAdd = DateTime.Now,
                SanedType = type,
                Description = description,
                WorkerId = worker.ID,
                Name = worker.Name

            };

            My.Entities.WorkerLogs.Add(workerLog);
            My.Entities.SaveChanges();


        }

 
        /// <summary>
        /// Shows the attendance panel and gives its button the "AddItemButton" style to mark it
        /// active. FindResource throws if either style key is missing.
        /// </summary>
        private void AttendanceView_Click(object sender, RoutedEventArgs e)
        {
            AttendancePanel.Visibility = Visibility.Visible;
            LogPanel.Visibility = Visibility.Hidden;
            btn_AttendanceView.Style = (Style)FindResource("AddItemButton");
            btn_LogView.Style = (Style)FindResource("SecondaryButton");
        }

        private void btn_Edit_User_Click(object sender, RoutedEventArgs e)
        {


        }
        private void LogView_Click(object sender, RoutedEventArgs e)
        {
            AttendancePanel.Visibility = Visibility.Hidden;
            LogPanel.Visibility = Visibility.Visible;
            btn_AttendanceView.Style = (Style)FindResource("SecondaryButton");
            btn_LogView.Style = (Style)FindResource("AddItemButton");



        }

        /// <summary>
        /// Shows only the date part of the picker's value, formatted as a short date for the
        /// current culture.
        /// </summary>
        private void TXT_From_ValueChanged(object sender, EventArgs e)
        {
           
                Txt_FromDate.Text = TXT_From.Value.Date.ToShortDateString();
        }
    }
}
