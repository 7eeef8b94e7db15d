/*
 * Marks today's arrivals, absences and departures for workers and browses the worker log. The
 * constructor loads workers, attendance (TRWorkers) and absences into the shared context, and
 * loadData splits them into lists. workerList holds workers with nothing recorded today, and
 * attendList holds today's arrivals not yet checked out. The attend, absent and leave handlers
 * move a worker between these lists, save, rebind the grids and append a WorkerLogs row. A second
 * panel shows logsList with text and date filters. The two view buttons swap which panel is
 * visible and which button uses the highlighted style.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using QuateFen.Model;

namespace QuateFen.Windows.Stuff
{
    public partial class StaffAttendance : Window
    {
        /// <summary>
        /// Today's TRWorkers whose CheckoutDate is still DateTime.MinValue, meaning checked in but
        /// not out. It is the source for LeavesDG.
        /// </summary>
        private List<TRWorkers> attendList = new List<TRWorkers> { };
        /// <summary>
        /// Non-deleted workers with no attendance or absence record dated today. It is the source
        /// for AttendanceDG.
        /// </summary>
        private List<Workers> workerList = new List<Workers> { };
        private List<Workers> trackList = new List<Workers> { };
        private List<Absent> absentList = new List<Absent> { };
        private List<WorkerLogs> logsList = new List<WorkerLogs> { };
        public StaffAttendance()
        {
          

            InitializeComponent();
            CurrentDate.SelectedDate = DateTime.Now;

            My.Entities.Workerss.Load();
            My.Entities.TRWorkerss.Load();
            My.Entities.Absents.Load();
            loadData();
            // Bound as a deferred query; RefreshAttendanceGrid later binds workerList itself.
            AttendanceDG.ItemsSource = workerList.Where(X => X.Deleted == false);
            LeavesDG.ItemsSource = attendList;

            logsList = My.Entities.WorkerLogs.ToList();
            trackWorkerDG.ItemsSource = logsList;

            AttendancePanel.Visibility = Visibility.Visible;
            LogPanel.Visibility = Visibility.Hidden;

            btn_AttendanceView.Style = (Style)this.FindResource("AddItemButton");
            btn_LogView.Style = (Style)this.FindResource("SecondaryButton");

            // TXT_From supplies the check-in and checkout moment used by the handlers below.
            TXT_From.Text = DateTime.Now + "";
        }
        private void loadData()
        {
            DateTime today = DateTime.Today;
            My.Entities.TRWorkerss.Load();
            My.Entities.Workerss.Load();
            // The filter runs in memory over Local after Load, so DateAdd.Date is ordinary LINQ.
            // It also sees entities added earlier through the same context.
            attendList = My.Entities.TRWorkerss.Local.Where(i => i.Worker != null && i.DateAdd.Date == today).ToList();
            absentList = My.Entities.Absents.Local.Where(i => i.Worker != null && i.DateAdd.Date == today).ToList();
            trackList = My.Entities.Workerss.Local.Where(X => X.Deleted == false).ToList();

            workerList = My.Entities.Workerss.Local.Where(X => X.Deleted == false).ToList();
            // The loop walks a copy because attendList is changed inside it. A worker with any
            // record today leaves workerList, even one already checked out. Remove finds the
            // worker because the context hands out one tracked instance per row.
            foreach (var s in attendList.ToList())
            {
                workerList.Remove(s.Worker);

                if (s.CheckoutDate != DateTime.MinValue)
                {
                    attendList.Remove(s);
                }
            }
            foreach (var s in absentList)
            {
                workerList.Remove(s.Worker);
            }
        }
        /// <summary>
        /// Each keystroke re-filters workerList by prefix with a culture-sensitive, case-sensitive
        /// StartsWith; empty text matches every worker. A later grid refresh rebinds the full list
        /// and drops the filter.
        /// </summary>
        private void Filtertxt_KeyDown(object sender, TextChangedEventArgs e)
        {
            List<Workers> empDetails;
            if (Byid.IsChecked.Value)
            {
                empDetails = workerList.Where(i => i.Code.StartsWith(Filtertxt.Text)).ToList();
            }
            else
            {
                empDetails = workerList.Where(i => i.Name.StartsWith(Filtertxt.Text)).ToList();
            }
            AttendanceDG.ItemsSource = empDetails;
        }
        private void LeavesFiltertxt_KeyDown(object sender, TextChangedEventArgs e)
        {
            List<TRWorkers> empDetails;
            if (Byid2.IsChecked.Value)
            {
                empDetails = attendList.Where(i => i.Worker.Code.StartsWith(SearchFiltertxt.Text)).ToList();
            }
            else
            {
                empDetails = attendList.Where(i => i.Worker.Name.StartsWith(SearchFiltertxt.Text)).ToList();
            }
            LeavesDG.ItemsSource = empDetails;
        }

        private void RefreshLeavesGrid()
        {
            LeavesDG.ItemsSource = null;
            LeavesDG.ItemsSource = attendList;
        }
        private void RefreshAttendanceGrid()
        {
            AttendanceDG.ItemsSource = null;
            AttendanceDG.ItemsSource = workerList;
        }
        private void RefreshLogGrid()
        {
            trackWorkerDG.ItemsSource = null;
            trackWorkerDG.ItemsSource = logsList;
        }

        /// <summary>
        /// DateAdd holds only today's date, so loadData's DateAdd.Date == today check finds this
        /// record on reopening. CheckoutDate = MinValue marks it as still open.
        /// </summary>
        private void WorkerAttendEvent(object sender, RoutedEventArgs e)
        {
            Workers w = AttendanceDG.SelectedItem as Workers;
            if (w == null)
            {
                return;
            }
            TRWorkers att = new TRWorkers()
            {
                DateAdd = DateTime.Now.Date,
                AttendanceDate = TXT_From.Value,
                CheckoutDate = DateTime.MinValue,
                Day = DateTime.Now.Day,
                Worker = w
            };
            workerList.Remove(w);
            attendList.Add(att);
            My.Entities.TRWorkerss.Add(att);
            My.Entities.SaveChanges();
            RefreshLeavesGrid();
            RefreshAttendanceGrid();

            InsertToWorkerLogs(w, "حضور", "حضور الي العمل");

        }
        /// <summary>
        /// The absent worker leaves workerList but joins no displayed list, so it disappears from
        /// both grids for today.
        /// </summary>
        private void WorkerAbsentEvent(object sender, RoutedEventArgs e)
        {
            Workers w = AttendanceDG.SelectedItem as Workers;
            if (w == null)
            {
                return;
            }
            Absent absent = new Absent()
            {
                DateAdd = DateTime.Now.Date,
                Day = DateTime.Now.Day,
                Worker = w,
                Description = ""
            };

            My.Entities.Absents.Add(absent);
            workerList.Remove(w);
            My.Entities.SaveChanges();
            RefreshAttendanceGrid();

            InsertToWorkerLogs(w, "غياب", "غياب من العمل");
        }
        /// <summary>
        /// The selected record is already tracked, so setting CheckoutDate and calling SaveChanges
        /// updates it in place. RefreshLogGrid runs before the new log row is written, so that row
        /// appears only after LogView_Click reloads logsList.
        /// </summary>
        private void WorkerLeaveEvent(object sender, RoutedEventArgs e)
        {
            TRWorkers w = LeavesDG.SelectedItem as TRWorkers;
            if (w == null)
            {
                return;
            }
            w.CheckoutDate = TXT_From.Value;
            My.Entities.SaveChanges();
            attendList.Remove(w);
            RefreshLeavesGrid();
            RefreshLogGrid();
            InsertToWorkerLogs(w.Worker, "انصراف", "انصراف من العمل");
        }

        private void Filtertxt_KeyDown3(object sender, TextChangedEventArgs e)
        {

            List<WorkerLogs> empDetails;
            if (Byid3.IsChecked.Value)
            {
                // WorkerId is formatted as text, so typing "12" matches IDs 12, 120 and 1234.
                empDetails = logsList.Where(i => $"{i.WorkerId}".StartsWith(Filtertxt3.Text)).ToList();
            }
            else
            {
                empDetails = logsList.Where(i => i.Name.StartsWith(Filtertxt3.Text)).ToList();
            }
            trackWorkerDG.ItemsSource = empDetails;
        }
        private void SearchByDate(object sender, SelectionChangedEventArgs e)
        {
            if (logsList == null)
            {
                return;
            }
            List<WorkerLogs> empDetails = null;
            // With both dates set, From 1st and To 3rd keeps rows where DateAdd is at or after the
            // 1st at 00:00 and before the 4th at 00:00. A From date alone is used with any time
            // part it carries. With no dates set, empDetails stays null and the grid is emptied.
            if (FromDate.SelectedDate.HasValue)
            {
                if (ToDate.SelectedDate.HasValue)
                {
                    // The upper bound is the start of the day after ToDate, so the whole end day is
                    // included.
                    var fromDate = FromDate.SelectedDate.Value.Date;
                    var toDate = ToDate.SelectedDate.Value.Date;
                    empDetails = logsList.Where(i => i.DateAdd >= fromDate && i.DateAdd < toDate.AddDays(1)).ToList();
                }
                else
                {
                    var fromDate = FromDate.SelectedDate.Value;
                    empDetails = logsList.Where(i => i.DateAdd >= fromDate).ToList();
                }
            }
            else if (ToDate.SelectedDate.HasValue)
            {
                var toDate = ToDate.SelectedDate.Value;
                empDetails = logsList.Where(i => i.DateAdd < toDate.Date.AddDays(1)).ToList();
            }
            trackWorkerDG.ItemsSource = empDetails;
        }


        /// <summary>
        /// The new row goes to the database only; logsList is not updated, so the log grid shows it
        /// after the next reload.
        /// </summary>
        private void InsertToWorkerLogs(Workers worker, string type, string description)
        {
            WorkerLogs attendance = new WorkerLogs()
            {
                DateAdd = DateTime.Now,
                AttendanceDate = TXT_From.Value,
                CheckoutDate = DateTime.MinValue,
                SanedType = type,
                Description = description,
                WorkerId = worker.ID,
                Name = worker.Name
            };
            My.Entities.WorkerLogs.Add(attendance);
            My.Entities.SaveChanges();
        }
        private void AttendanceView_Click(object sender, RoutedEventArgs e)
        {
            AttendancePanel.Visibility = Visibility.Visible;
            LogPanel.Visibility = Visibility.Hidden;
            btn_AttendanceView.Style = (Style)this.FindResource("AddItemButton");
            btn_LogView.Style = (Style)this.FindResource("SecondaryButton");
        }
        private void LogView_Click(object sender, RoutedEventArgs e)
        {
            AttendancePanel.Visibility = Visibility.Hidden;
            LogPanel.Visibility = Visibility.Visible;
            btn_AttendanceView.Style = (Style)this.FindResource("SecondaryButton");
            btn_LogView.Style = (Style)this.FindResource("AddItemButton");
            // Reloaded from the database each time the log panel opens, so new rows appear; any
            // active text or date filter is replaced by the full list.
            logsList = My.Entities.WorkerLogs.ToList();
            trackWorkerDG.ItemsSource = logsList;
        }
        private void TXT_From_ValueChanged(object sender, EventArgs e)
        {
            // Mirrors only the date part of TXT_From, in short date form, into Txt_FromDate.
            Txt_FromDate.Text = TXT_From.Value.Date.ToShortDateString();
        }
    }
}
