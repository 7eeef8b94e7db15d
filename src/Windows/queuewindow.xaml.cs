/*
 * Shows the rows of the MessageQueue table in a grid and refreshes them every five seconds.
 * LoadQueue is the only path that fills the grid. It runs from the constructor, each timer tick,
 * the refresh button, the pending-only checkbox and the reset button. Each call opens its own
 * SQLite connection, maps every row to a QueueMessageItem and can keep only pending or partial
 * rows. It then binds the list. The connection string is cached once, and closing the window stops
 * the timer.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using QuateFen.Helper;

namespace QuateFen.Windows
{
    public partial class QueueWindow : Window
    {
        private DatabaseHelper _dbHelper;
        /// <summary>
        /// Stopped in OnClosed so ticks no longer reload a closed window.
        /// </summary>
        private DispatcherTimer _autoRefreshTimer;
        private string _connectionString;
        /// <summary>
        /// MessageBox.Show runs a nested message loop, so timer ticks keep calling LoadQueue while
        /// an error box is open. This flag makes those later failures return silently instead of
        /// stacking more boxes.
        /// </summary>
        private bool _isShowingLoadError;

        public QueueWindow(DatabaseHelper dbHelper)
        {
            InitializeComponent();
            _dbHelper = dbHelper;
            // Read once here and reused by every later load.
            _connectionString = _dbHelper.GetConnectionString();
            // The first load runs before the timer starts, so the grid is filled at once rather
            // than after the first five-second tick.
            LoadQueue();

            // تحديث تلقائي كل 5 ثواني
            _autoRefreshTimer = new DispatcherTimer();
            _autoRefreshTimer.Interval = TimeSpan.FromSeconds(5);
            _autoRefreshTimer.Tick += (s, e) => LoadQueue();
            _autoRefreshTimer.Start();
        }

        private void LoadQueue()
        {
            try
            {
                var messages = new List<QueueMessageItem>();

                // A new connection per load, disposed at the end of the block, so no connection is
                // held between ticks.
                using (var conn = new SQLiteConnection(_connectionString))
                {
                    conn.Open();
                    // The reader below uses column ordinals 0 to 13, so any change to this column
                    // list must keep the same order. Rows come newest first by CreatedAt.
                    string sql = @"SELECT Id, PhoneNumber, Sender, Message, OriginalMessageTime, 
                                          Keyword, ReplyType, Status, RetryCount, CreatedAt, LastAttempt,
                                          HasKeywordMatch, HasReplied, VoicePath
                                   FROM MessageQueue 
                                   ORDER BY CreatedAt DESC";

                    using (var cmd = new SQLiteCommand(sql, conn))
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Only Keyword, ReplyType, VoicePath and LastAttempt are checked for
                            // NULL. A NULL in any other column throws, and the whole load ends in
                            // the catch block with the grid unchanged. The flag columns count as
                            // true only when they hold exactly 1, so a stored 2 reads as false.
                            var msg = new QueueMessageItem
                            {
                                Id = reader.GetInt32(0),
                                PhoneNumber = reader.GetString(1),
                                Sender = reader.GetString(2),
                                Message = reader.GetString(3),
                                OriginalMessageTime = reader.GetDateTime(4),
                                Keyword = reader.IsDBNull(5) ? "" : reader.GetString(5),
                                ReplyType = reader.IsDBNull(6) ? "" : reader.GetString(6),
                                Status = reader.GetString(7),
                                RetryCount = reader.GetInt32(8),
                                CreatedAt = reader.GetDateTime(9),
                                LastAttempt = reader.IsDBNull(10) ? (DateTime?)null : reader.GetDateTime(10),
                                HasKeywordMatch = reader.GetInt32(11) == 1,
                                HasReplied = reader.GetInt32(12) == 1,
                                VoicePath = reader.IsDBNull(13) ? "" : reader.GetString(13)
                            };
                            messages.Add(msg);
                        }
                    }
                }

                // تصفية حسب خيار "إظهار المعلقة فقط"
                if (ChkShowPendingOnly.IsChecked == true)
                {
                    // Filtering happens in memory after every row is read, and the comparison is
                    // case-sensitive, so a status of "Pending" would be dropped.
                    messages = messages.Where(m => m.Status == "pending" || m.Status == "partial").ToList();
                }

                // A new list replaces the grid's source on every call, including each timer tick.
                QueueDataGrid.ItemsSource = messages;
                // The count is taken after filtering, so it reflects only the rows shown.
                TxtStatus.Text = Loc.F("Ui.QueueWindow.MessagesCount", messages.Count);
            }
            catch (Exception ex)
            {
                if (_isShowingLoadError)
                    return;
                _isShowingLoadError = true;
                try
                {
                    MessageBox.Show(Loc.F("Msg.QueueWindow.LoadFailed", ex.Message));
                }
                finally
                {
                    // Cleared once the box is dismissed, so the next failure shows a message
                    // again.
                    _isShowingLoadError = false;
                }
            }
        }

        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            LoadQueue();
        }

        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _dbHelper.ResetStuckTasks(60);
                // Reloaded before the confirmation so the grid already shows the reset state.
                // LoadQueue handles its own errors, so only a failure in ResetStuckTasks reaches
                // the catch below.
                LoadQueue();
                MessageBox.Show(Loc.T("Msg.WhatsApp.StuckTasksReset"));
            }
            catch (Exception ex)
            {
                MessageBox.Show(Loc.F("Msg.QueueWindow.ResetFailed", ex.Message));
            }
        }

        private async void BtnProcessSelected_Click(object sender, RoutedEventArgs e)
        {
            var selectedItems = QueueDataGrid.SelectedItems.Cast<QueueMessageItem>().ToList();
            // An empty selection shows a prompt and stops. Otherwise only the number of selected
            // rows is reported.
            if (selectedItems.Count == 0)
            {
                MessageBox.Show(Loc.T("Msg.WhatsApp.SelectAtLeastOneMessage"));
                return;
            }
            MessageBox.Show(Loc.F("Msg.QueueWindow.MessagesSelected", selectedItems.Count));
        }

        private void ChkShowPendingOnly_Changed(object sender, RoutedEventArgs e)
        {
            // Re-reads the table from the database instead of filtering the current list, so
            // unchecking brings back the non-pending rows.
            LoadQueue();
        }

        protected override void OnClosed(EventArgs e)
        {
            _autoRefreshTimer?.Stop();
            base.OnClosed(e);
        }

        /// <summary>
        /// Row model for the grid, with one property per selected column. These are plain
        /// auto-properties with no change notification, so the grid only updates when LoadQueue
        /// assigns a new list.
        /// </summary>
        public class QueueMessageItem
        {
            public int Id { get; set; }
            public string PhoneNumber { get; set; }
            public string Sender { get; set; }
            public string Message { get; set; }
            public string Keyword { get; set; }
            public string ReplyType { get; set; }
            public string Status { get; set; }
            public int RetryCount { get; set; }
            public DateTime CreatedAt { get; set; }
            public DateTime? LastAttempt { get; set; }
            public DateTime OriginalMessageTime { get; set; }
            public bool HasKeywordMatch { get; set; }
            public bool HasReplied { get; set; }
            public string VoicePath { get; set; }
        }
    }
}
