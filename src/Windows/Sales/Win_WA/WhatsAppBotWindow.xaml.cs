/*
 * Runs the WPF dashboard for a WhatsApp auto-reply processor that works on the shared browser
 * session held by WhatsAppSessionManager. Once the processor is hooked, its events arrive through
 * Dispatcher.Invoke handlers that add each new message to a full in-memory history, update replied
 * messages in place, and push status text to the status bar. The history is shown twenty rows at a
 * time through a separate page collection, and the counters are recounted from the whole history
 * after each change. Buttons connect, start and stop the processor, page, search, export to CSV
 * and open the reply and queue windows. The processor is disposed when the window closes.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MaterialDesignThemes.Wpf;
using System.Windows.Media;
using Microsoft.Win32;
using QuateFen.Windows.Sales.Win_WA;
using QuateFen.Helper;

namespace QuateFen.Windows.Sales.Win_WA
{
    public partial class WhatsAppBotWindow : Window, INotifyPropertyChanged
    {
        // ==================== المتغيرات ====================
        private DatabaseHelper _dbHelper;
        /// <summary>
        /// Built once per window, either handed in by the second constructor or made by
        /// InitializeBotProcessor after a successful connect; null means the start, scan and test
        /// buttons refuse to run.
        /// </summary>
        private TaskExtensions.WhatsAppBotProcessor _botProcessor;
        private BotSettings _settings;
        /// <summary>
        /// Set once the processor's events are subscribed, so connecting again neither replaces the
        /// processor nor adds its handlers a second time.
        /// </summary>
        private bool _processorHooked;
        /// <summary>
        /// Holds only the rows of the current page, or of the first search results, and is the
        /// grid's ItemsSource; clearing and refilling it is how the grid changes.
        /// </summary>
        private readonly ObservableCollection<BotMessage> _messages = new ObservableCollection<BotMessage>();
        /// <summary>
        /// The full session history, newest first after each refresh; paging, counters, search and
        /// export all read from it.
        /// </summary>
        private List<BotMessage> _allMessages = new List<BotMessage>();
        /// <summary>
        /// Keys of messages already accepted, so a message the processor reports twice is shown
        /// only once; cleared together with the history.
        /// </summary>
        private readonly HashSet<string> _processedKeys = new HashSet<string>();

        /// <summary>
        /// These counters are recomputed from _allMessages by RefreshMessages and UpdateUIStats,
        /// and BtnStats_Click shows them as last computed.
        /// </summary>
        private int _totalMessages;
        private int _repliedCount;
        private int _pendingCount;
        private int _failedCount;
        private int _currentPage = 1;
        /// <summary>
        /// With 20 rows a page, 45 messages give ceil(45 / 20) = 3 pages, and page 3 skips 40 rows
        /// and shows 5.
        /// </summary>
        private int _pageSize = 20;
        private int _totalPages = 1;

        public event PropertyChangedEventHandler PropertyChanged;

        // ==================== المنشئ ====================
        public WhatsAppBotWindow()
        {
            InitializeComponent();

            // The grid is bound to the page collection before any data arrives, so later Clear and
            // Add calls on _messages are all that update it.
            MessagesDataGrid.ItemsSource = _messages;

            // The database must be opened before the second constructor builds a processor,
            // because InitializeBotProcessor passes _dbHelper into it.
            InitializeDatabase();
            InitializeUI();
        }

        /// <summary>
        /// The bot dashboard for a processor made by ConnectionWindow on its logged-in browser
        /// (that browser is the shared session, see WhatsAppSessionManager.Attach).
        /// </summary>
        public WhatsAppBotWindow(TaskExtensions.WhatsAppBotProcessor processor, BotSettings settings) : this()
        {
            // The processor is stored before InitializeBotProcessor runs, so that method keeps
            // this processor instead of making a new one, and only subscribes its events.
            _settings = settings;
            _botProcessor = processor;
            ConnectionStatus.Fill = new SolidColorBrush(Colors.Green);
            ConnectionStatusText.Text = Loc.T("Msg.WhatsApp.StatusConnected");
            InitializeBotProcessor();
        }

        // ==================== التهيئة ====================
        private void InitializeDatabase()
        {
            try
            {
                // If this throws, _dbHelper stays null and the reply and queue buttons return
                // without opening anything.
                _dbHelper = new DatabaseHelper();
                LogMessage("✅ تم تهيئة قاعدة البيانات");
            }
            catch (Exception ex)
            {
                LogMessage($"❌ خطأ في قاعدة البيانات: {ex.Message}");
            }
        }

        private void InitializeUI()
        {
            UpdateUIStats();
            LogMessage("✅ تم تهيئة الواجهة");
        }

        private void InitializeBotProcessor()
        {
            // Without a browser driver no processor can work, so the method warns and leaves
            // _botProcessor and the hook flag unchanged. A later connect can then try again.
            if (WhatsAppSessionManager.Driver == null)
            {
                MessageBox.Show(Loc.T("Msg.WhatsApp.BrowserNotConnected"), Loc.T("Common.Warning"),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Made once, on the shared browser session, unless ConnectionWindow handed one in;
            // connecting again keeps it and its handlers.
            if (_processorHooked) return;
            // A null _settings, as with the parameterless constructor, gives a processor with a
            // default BotSettings. The processor also gets LogMessage and this window's Dispatcher
            // for its own output.
            if (_botProcessor == null)
                _botProcessor = new TaskExtensions.WhatsAppBotProcessor(
                    WhatsAppSessionManager.Driver, _dbHelper, LogMessage, Dispatcher, _settings ?? new BotSettings());
            _processorHooked = true;

            // These handlers may be called from the processor's threads, so each one marshals to
            // the UI thread itself.
            _botProcessor.OnNewMessageDetected += OnNewMessageDetected;
            _botProcessor.OnQueueStatsChanged += OnQueueStatsChanged;
            _botProcessor.OnStatusChanged += OnBotStatusChanged;
            _botProcessor.OnMessageReplied += OnMessageReplied;
            LogMessage("✅ تم تهيئة معالج البوت");
        }

        private void OnMessageReplied(BotMessage updatedMessage)
        {
            // Invoke blocks the processor's thread until the UI update is done, so the processor
            // can only continue after this update has finished.
            this.Dispatcher.Invoke(() =>
            {
                // The match is by Id only. An Id that is not in the history changes nothing, but
                // the counters are still recounted and the log line still shows.
                var msg = _allMessages.FirstOrDefault(m => m.Id == updatedMessage.Id);
                if (msg != null)
                {
                    // ✅ تحديث جميع الخصائص
                    msg.HasReplied = updatedMessage.HasReplied;
                    // The fields are copied onto the instance already in the history. Because the
                    // page collection holds the same objects, no refresh of the page is needed to
                    // reach the shown row.
                    msg.Reply = updatedMessage.Reply;
                    msg.ReplyType = updatedMessage.ReplyType;
                    msg.Status = updatedMessage.Status;
                    msg.TextSent = updatedMessage.TextSent;
                    msg.VoiceSent = updatedMessage.VoiceSent;
                    msg.ImageSent = updatedMessage.ImageSent;
                    msg.TextErrorMessage = updatedMessage.TextErrorMessage;
                    msg.VoiceErrorMessage = updatedMessage.VoiceErrorMessage;
                    msg.ImageErrorMessage = updatedMessage.ImageErrorMessage;
                    msg.RetryCount = updatedMessage.RetryCount;
                }

                UpdateUIStats();
                LogMessage($"✅ تم تحديث حالة الرسالة من {updatedMessage.Sender}");
            });
        }

        /// <summary>
        /// Of the two OnQueueStatsChanged overloads, the subscription in InitializeBotProcessor
        /// uses the one whose signature matches the event's delegate type.
        /// </summary>
        private void OnQueueStatsChanged(string stats)
        {
            this.Dispatcher.Invoke(() =>
            {
                if (QueueStatsText != null)
                    QueueStatsText.Text = stats;
            });
        }

        private void OnNewMessageDetected(BotMessage message)
        {
            try
            {
                // تنفيذ في الخلفية
                this.Dispatcher.Invoke(() =>
                {
                    // Two reports with the same phone, text and time count as one message. The
                    // time uses the culture's long time pattern, usually to the second, so with
                    // phone 123 and text hello at 10:15:30 the key is 123_hello_10:15:30. The same
                    // text a second later gives a new key.
                    string key = $"{message.PhoneNumber}_{message.Message}_{message.MessageTime:T}";

                    if (!_processedKeys.Contains(key))
                    {
                        _processedKeys.Add(key);
                        // The message goes in at the front, and the page is reset to 1 so the
                        // newest message is on screen after the refresh.
                        _allMessages.Insert(0, message);

                        // إعادة تعيين الصفحة
                        _currentPage = 1;

                        // تحديث عرض الرسائل
                        RefreshMessages();

                        // تحديث شريط الحالة
                        if (StatusBarText != null)
                        {
                            StatusBarText.Text = $"📨 رسالة جديدة من {message.Sender}";
                        }
                    }
                });
            }
            catch (Exception)
            {
                // لا نسجل أخطاء التحديث
            }
        }

        /// <summary>
        /// Re-sorts, re-pages and recounts everything from the full history. It is the one path
        /// that keeps the page, the page label and the counters consistent. Any exception is
        /// swallowed, which leaves the grid as it was.
        /// </summary>
        private void RefreshMessages()
        {
            try
            {
                // تأكد من وجود البيانات
                if (_allMessages == null)
                    _allMessages = new List<BotMessage>();

                // ترتيب الرسائل من الأحدث للأقدم
                _allMessages = _allMessages.OrderByDescending(m => m.MessageTime).ToList();

                // حساب الصفحات
                _totalPages = (int)Math.Ceiling(_allMessages.Count / (double)_pageSize);

                // ضمان استمرارية الصفحة
                if (_currentPage < 1) _currentPage = 1;
                // On an empty history _totalPages is 0, so the page first becomes 1 and then 0,
                // and the label reads 0 of 0. The Skip below then gets -20, which Skip treats as
                // 0, so the page comes out empty.
                if (_currentPage > _totalPages) _currentPage = _totalPages;

                // تحديث معلومات الصفحة
                if (PageInfo != null)
                    PageInfo.Text = $"صفحة {_currentPage} من {_totalPages}";

                // الحصول على الصفحة الحالية
                var pageMessages = _allMessages
                    .Skip((_currentPage - 1) * _pageSize)
                    .Take(_pageSize)
                    .ToList();

                // تحديث العرض
                _messages.Clear();
                foreach (var msg in pageMessages)
                {
                    _messages.Add(msg);
                }

                // تحديث الإحصائيات
                _totalMessages = _allMessages.Count;
                // The counters overlap. Pending is the unreplied messages that also matched a
                // keyword, the new count is every unreplied message, and failed is read from
                // ReplyStatus, not from Status.
                _repliedCount = _allMessages.Count(m => m.HasReplied);
                _pendingCount = _allMessages.Count(m => !m.HasReplied && m.HasKeywordMatch);
                _failedCount = _allMessages.Count(m => m.ReplyStatus == "Failed");

                // تحديث الواجهة
                if (TotalMessagesCount != null)
                    TotalMessagesCount.Text = _totalMessages.ToString();
                if (RepliedCount != null)
                    RepliedCount.Text = _repliedCount.ToString();
                if (PendingCount != null)
                    PendingCount.Text = _pendingCount.ToString();
                if (FailedCount != null)
                    FailedCount.Text = _failedCount.ToString();


                // The unread figure has no field of its own and is rebuilt on each refresh.
                int unreadMessages = _allMessages.Count(m => !m.HasReplied);
                if (TxtUnreadCount != null)
                    TxtUnreadCount.Text = $"🆕 جديدة: {unreadMessages}";

                int registeredNumbers = _allMessages.Count(m => !string.IsNullOrEmpty(m.PhoneNumber));
                if (TxtNumbersCount != null)
                    TxtNumbersCount.Text = $"أرقام: {registeredNumbers}";
            }
            catch (Exception)
            {
                // لا تسجل أخطاء التحديث لتجنب التكرار
            }
        }

        /// <summary>
        /// This overload turns a QueueStats object into text through its ToString and writes it to
        /// the same text block.
        /// </summary>
        private void OnQueueStatsChanged(TaskExtensions.WhatsAppBotProcessor.QueueStats stats)
        {
            this.Dispatcher.Invoke(() =>
            {
                if (QueueStatsText != null)
                    QueueStatsText.Text = stats.ToString();
            });
        }

        private void OnBotStatusChanged(string status)
        {
            this.Dispatcher.Invoke(() =>
            {
                if (StatusBarText != null)
                    StatusBarText.Text = status;
            });
        }

        /// <summary>
        /// Recounts the same figures as RefreshMessages but leaves the page, the page label and the
        /// sort order alone. It suits updates that change a message's state but not the history's
        /// size or order.
        /// </summary>
        private void UpdateUIStats()
        {
            try
            {
                if (_allMessages == null) return;

                // حساب الإحصائيات
                _totalMessages = _allMessages.Count;
                _repliedCount = _allMessages.Count(m => m.HasReplied);
                _pendingCount = _allMessages.Count(m => !m.HasReplied && m.HasKeywordMatch);
                _failedCount = _allMessages.Count(m => m.ReplyStatus == "Failed");

                // تحديث الواجهة
                if (TotalMessagesCount != null)
                    TotalMessagesCount.Text = _totalMessages.ToString();
                if (RepliedCount != null)
                    RepliedCount.Text = _repliedCount.ToString();
                if (PendingCount != null)
                    PendingCount.Text = _pendingCount.ToString();
                if (FailedCount != null)
                    FailedCount.Text = _failedCount.ToString();

                int unreadMessages = _allMessages.Count(m => !m.HasReplied);
                if (TxtUnreadCount != null)
                    TxtUnreadCount.Text = $"🆕 جديدة: {unreadMessages}";

                int registeredNumbers = _allMessages.Count(m => !string.IsNullOrEmpty(m.PhoneNumber));
                if (TxtNumbersCount != null)
                    TxtNumbersCount.Text = $"أرقام: {registeredNumbers}";
            }
            catch (Exception)
            {
                // لا تسجل أخطاء التحديث
            }
        }

        /// <summary>
        /// Each call overwrites the status bar, so only the latest message stays visible.
        /// Dispatcher.Invoke lets the processor call this from any thread, and from the UI thread
        /// it runs directly.
        /// </summary>
        private void LogMessage(string message)
        {
            var logEntry = $"[{DateTime.Now:HH:mm:ss}] {message}";

            this.Dispatcher.Invoke(() =>
            {
                if (StatusBarText != null)
                    StatusBarText.Text = message;
            });
        }

        // ==================== الاتصال ====================
        private async void BtnConnect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (BtnConnect != null)
                    BtnConnect.IsEnabled = false;

                if (StatusBarText != null)
                    StatusBarText.Text = "جاري الاتصال بالواتساب...";

                // The connect call runs on a thread-pool thread so the window stays responsive.
                // The code after the await runs back on the UI thread and can touch controls
                // directly.
                bool connected = await Task.Run(() => WhatsAppSessionManager.Connect());

                if (connected)
                {
                    if (ConnectionStatus != null)
                        ConnectionStatus.Fill = new SolidColorBrush(Colors.Green);

                    if (ConnectionStatusText != null)
                        ConnectionStatusText.Text = Loc.T("Msg.WhatsApp.StatusConnected");

                    // This is where a processor is first made for a window opened without one. On
                    // a repeat connect the hook flag makes it a no-op.
                    InitializeBotProcessor();
                    LogMessage("✅ تم الاتصال بنجاح");
                }
                else
                {
                    if (ConnectionStatus != null)
                        ConnectionStatus.Fill = new SolidColorBrush(Colors.Red);

                    if (ConnectionStatusText != null)
                        ConnectionStatusText.Text = Loc.T("Msg.WhatsApp.ConnectionFailed");

                    LogMessage("❌ فشل الاتصال");
                }
            }
            catch (Exception ex)
            {
                LogMessage($"❌ خطأ: {ex.Message}");
            }
            finally
            {
                // The button is turned back on in finally, so a failed or throwing connect still
                // lets the user retry.
                if (BtnConnect != null)
                    BtnConnect.IsEnabled = true;
            }
        }

        // ==================== تشغيل البوت ====================
        private void BtnStartBot_Click(object sender, RoutedEventArgs e)
        {
            // Start needs a processor, which exists only after a successful connect or when
            // ConnectionWindow passed one in.
            if (_botProcessor == null)
            {
                MessageBox.Show(Loc.T("Msg.WhatsApp.ConnectFirst"), Loc.T("Common.Warning"),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            _botProcessor.Start();

            if (BotStatusLight != null)
                BotStatusLight.Fill = new SolidColorBrush(Colors.Green);

            if (BotStatusText != null)
                BotStatusText.Text = Loc.T("Msg.WhatsApp.StatusRunning");
        }

        private void BtnStopBot_Click(object sender, RoutedEventArgs e)
        {
            // With no processor there is nothing to stop, but the lights and text are still set to
            // stopped.
            _botProcessor?.Stop();

            if (BotStatusLight != null)
                BotStatusLight.Fill = new SolidColorBrush(Colors.Gray);

            if (BotStatusText != null)
                BotStatusText.Text = Loc.T("Msg.WhatsApp.StatusStopped");
        }

        private async void BtnQuickScan_Click(object sender, RoutedEventArgs e)
        {
            if (_botProcessor == null)
            {
                MessageBox.Show(Loc.T("Msg.WhatsApp.StartBotFirstPlease"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
        }

        private void BtnClearLog_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(Loc.T("Msg.WhatsApp.ConfirmClearLog"), Loc.T("Common.Confirm"),
                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Clearing the keys together with the history means a message the processor
                // reports again afterwards is accepted as new.
                _allMessages.Clear();
                _messages.Clear();
                _processedKeys.Clear();
                UpdateUIStats();
                LogMessage("🧹 تم مسح السجل");
            }
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The default name carries a timestamp, so repeated exports do not suggest the
                // same file.
                var saveFileDialog = new SaveFileDialog
                {
                    Filter = "CSV files (*.csv)|*.csv",
                    DefaultExt = "csv",
                    FileName = $"bot_log_{DateTime.Now:yyyyMMdd_HHmmss}.csv"
                };

                if (saveFileDialog.ShowDialog() == true)
                {
                    // Passing false overwrites a chosen file that already exists. Encoding.UTF8
                    // makes the writer put a byte-order mark before the first line.
                    using (var writer = new System.IO.StreamWriter(saveFileDialog.FileName, false, System.Text.Encoding.UTF8))
                    {
                        writer.WriteLine("الوقت,المرسل,رقم الهاتف,الرسالة,الرد,الحالة,نوع المحتوى");

                        // Rows follow the history's current order, newest first after the last
                        // refresh. Only the time of day is written, with no date.
                        foreach (var msg in _allMessages)
                        {
                            // Every field is wrapped in quotes with its inner quotes doubled, so
                            // commas and line breaks in message text stay inside one CSV cell.
                            writer.WriteLine($"\"{msg.MessageTime:HH:mm:ss}\"," +
                                           $"\"{CsvField(msg.Sender)}\"," +
                                           $"\"{CsvField(msg.PhoneNumber)}\"," +
                                           $"\"{CsvField(msg.Message)}\"," +
                                           $"\"{CsvField(msg.Reply)}\"," +
                                           $"\"{CsvField(msg.Status)}\"," +
                                           $"\"{CsvField(msg.ContentType)}\"");
                        }
                    }
                    LogMessage($"📤 تم تصدير {_allMessages.Count} رسالة");
                }
            }
            catch (Exception ex)
            {
                LogMessage($"❌ خطأ في التصدير: {ex.Message}");
            }
        }

        private static string CsvField(object value)
        {
            // Null becomes an empty field, and each quote is doubled: say "hi" becomes say ""hi"".
            return (value?.ToString() ?? "").Replace("\"", "\"\"");
        }

        // ==================== الصفحات والبحث ====================
        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            RefreshMessages();
        }

        private void BtnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // BtnNextPage uses _totalPages from the last refresh, so neither button moves past the
            // ends. Both go back to the paged view through RefreshMessages, even after a search.
            if (_currentPage > 1)
            {
                _currentPage--;
                RefreshMessages();
            }
        }

        private void BtnNextPage_Click(object sender, RoutedEventArgs e)
        {
            if (_currentPage < _totalPages)
            {
                _currentPage++;
                RefreshMessages();
            }
        }

        private void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            // An empty box goes back to the normal paged view. Otherwise the match is
            // case-insensitive on sender, message and reply, while the phone number is matched as
            // typed against the lowered text.
            string searchText = SearchBox.Text?.ToLower() ?? "";

            if (string.IsNullOrEmpty(searchText))
            {
                RefreshMessages();
                return;
            }

            var filtered = _allMessages.Where(m =>
                (m.Sender?.ToLower().Contains(searchText) ?? false) ||
                (m.Message?.ToLower().Contains(searchText) ?? false) ||
                (m.PhoneNumber?.Contains(searchText) ?? false) ||
                (m.Reply?.ToLower().Contains(searchText) ?? false)
            ).ToList();

            _messages.Clear();
            // Only the first 20 matches are shown. The page label and page count are not changed,
            // so paging or Refresh returns to the full history.
            foreach (var msg in filtered.Take(_pageSize))
            {
                _messages.Add(msg);
            }

            LogMessage($"🔍 تم العثور على {filtered.Count} نتيجة");
        }

        // ==================== الإحصائيات والاختبار ====================
        private void BtnStats_Click(object sender, RoutedEventArgs e)
        {
            // With no processor, a new BotStats is shown in place of live figures. The session
            // part uses the total counted now, while the other three counters are the ones stored
            // at the last recount.
            var stats = _botProcessor?.GetStats() ?? new TaskExtensions.WhatsAppBotProcessor.BotStats();

            MessageBox.Show(
                $"📊 إحصائيات البوت:\n\n" +
                $"إجمالي المحادثات: {stats.TotalChats}\n" +
                $"محادثات نشطة: {stats.ActiveChats}\n" +
                $"في الطابور: {stats.QueueCount}\n" +
                $"رسائل معالجة: {stats.ProcessedMessages}\n\n" +
                $"في هذه الجلسة:\n" +
                $"إجمالي الرسائل: {_allMessages.Count}\n" +
                $"تم الرد: {_repliedCount}\n" +
                $"في الانتظار: {_pendingCount}\n" +
                $"فشل: {_failedCount}",
                Loc.T("Msg.WhatsApp.BotStatistics"),
                MessageBoxButton.OK, MessageBoxImage.Information
            );
        }

        private void BtnTestScan_Click(object sender, RoutedEventArgs e)
        {
            if (_botProcessor == null)
            {
                MessageBox.Show(Loc.T("Msg.WhatsApp.StartBotFirst"));
                return;
            }
        }

        // ==================== اختبار الردود من قاعدة البيانات ====================
        private void TestDatabaseReplies()
        {
            // Needs _dbHelper to be set. It logs up to ten active replies in the order the
            // database returns them.
            var replies = _dbHelper.GetAllCustomReplies();
            LogMessage($"\n📊 الردود في قاعدة البيانات ({replies.Count}):");
            foreach (var r in replies.Where(r => r.IsActive).Take(10))
            {
                LogMessage($"  - {r.Keyword}: {r.ReplyType} (أولوية: {r.Priority})");
            }
        }

        private async void BtnTestFullScan_Click(object sender, RoutedEventArgs e)
        {
            if (_botProcessor == null)
            {
                MessageBox.Show(Loc.T("Msg.WhatsApp.StartBotFirst"));
                return;
            }

            LogMessage("\n🧪 بدء اختبار الفحص الكامل...");

            // The three-second wait gives the running processor time before its figures are read,
            // without blocking the UI thread.
            await Task.Delay(3000);

            var stats3 = _botProcessor.GetStats();

            LogMessage($"\n📊 نتائج الاختبار:");
            LogMessage($"   - إجمالي المحادثات: {stats3.TotalChats}");
            LogMessage($"   - محادثات نشطة: {stats3.ActiveChats}");
            LogMessage($"   - في الطابور: {stats3.QueueCount}");

            // Each entry of the active-chat info becomes one line in the result box.
            var activeChats = _botProcessor.GetActiveChatsInfo();
            string message = string.Join("\n", activeChats);

            MessageBox.Show(Loc.F("Msg.WhatsAppBotWindow.TestCompleted", message), Loc.T("Msg.WhatsApp.TestResult"));
        }

        private void BtnManageReplies_Click(object sender, RoutedEventArgs e)
        {
            if (_dbHelper == null) return;
            // ShowDialog keeps this window blocked until the replies manager is closed.
            var w = new RepliesManagerWindow(_dbHelper);
            w.Owner = this;
            w.ShowDialog();
        }

        private void BtnQueue_Click(object sender, RoutedEventArgs e)
        {
            // The queue of WhatsAppBot.db (MessageQueue), the one the processor sends from.
            if (_dbHelper == null) return;
            // The queue window is modeless with this window as owner, so it stays above the
            // dashboard while the bot keeps running.
            new QueueWindow(_dbHelper) { Owner = this }.Show();
        }

        private void BtnMinimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // The processor is disposed before the window closes.
            _botProcessor?.Dispose();
            Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Disposing here also covers closing by the title bar or the keyboard, not just the
            // close button.
            _botProcessor?.Dispose();
            base.OnClosing(e);
        }

        private void BtnManageReplies_Click_1(object sender, RoutedEventArgs e)
        {

        }

        private void ShowActiveReplies()
        {
            // Needs _dbHelper to be set. It shows the ten active replies with the highest
            // Priority.
            var activeReplies = _dbHelper.GetAllCustomReplies()
                .Where(r => r.IsActive)
                .ToList();

            string message = $"📋 الردود النشطة في قاعدة البيانات ({activeReplies.Count}):\n\n";

            foreach (var reply in activeReplies.OrderByDescending(r => r.Priority).Take(10))
            {
                message += $"• {reply.Keyword} - {reply.ReplyType} (أولوية: {reply.Priority})\n";
                if (!string.IsNullOrEmpty(reply.TextContent))
                {
                    // Math.Min keeps Substring in range for short texts. The dots are added every
                    // time, even when the whole text fits in 30 characters.
                    message += $"  رد: {reply.TextContent.Substring(0, Math.Min(30, reply.TextContent.Length))}...\n";
                }
            }

            // With 14 active replies, 10 are listed and the tail reports 4 more.
            if (activeReplies.Count > 10)
                message += $"\n... و{activeReplies.Count - 10} ردود أخرى";

            MessageBox.Show(message, Loc.T("Msg.WhatsApp.ActiveReplies"), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private async void RunFullScanTest()
        {
            if (_botProcessor == null)
            {
                MessageBox.Show(Loc.T("Msg.WhatsApp.StartBotFirst"));
                return;
            }

            // إضافة سجل
            LogMessage("\n🧪 بدء اختبار الفحص الكامل...");

            // تشغيل الفحص
            await Task.Delay(3000);

            // الحصول على النتائج
            var stats = _botProcessor.GetStats();

            LogMessage($"\n📊 نتائج الاختبار:");
            LogMessage($"   - إجمالي المحادثات: {stats.TotalChats}");
            LogMessage($"   - محادثات نشطة: {stats.ActiveChats}");
            LogMessage($"   - في الطابور: {stats.QueueCount}");

            // عرض المحادثات النشطة
            var activeChats = _botProcessor.GetActiveChatsInfo();
            string message = string.Join("\n", activeChats);

            // Reports the same figures and active-chat lines as BtnTestFullScan_Click, after the
            // same three-second wait.
            MessageBox.Show(Loc.F("Msg.WhatsAppBotWindow.TestCompleted", message), Loc.T("Msg.WhatsApp.TestResult"));
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // RunFullScanTest is async void, so this handler returns at its first await while the
            // test goes on.
            RunFullScanTest();
        }

        private void BtnLiveMode_Click(object sender, RoutedEventArgs e)
        {
            if (_botProcessor == null)
            {
                MessageBox.Show(Loc.T("Msg.WhatsApp.StartBotFirstPlease"));
                return;
            }

            // Both button captions contain مباشر, so the icon kind alone decides the direction:
            // LiveOff switches to the red stop look, and any other icon switches back to the green
            // start look. Only the button's appearance changes here.
            if (LiveModeText.Text.Contains("مباشر") && LiveModeIcon.Kind == PackIconKind.LiveOff)
            {
                LiveModeIcon.Kind = PackIconKind.LiveHelp;  // تغيير لل Live
                LiveModeIcon.Foreground = Brushes.Black;
                LiveModeText.Text = "إيقاف المباشر";
                BtnLiveMode.Background = new SolidColorBrush(Colors.Red);
            }
            else
            {
                LiveModeIcon.Kind = PackIconKind.LiveOff;  // تغيير لل Live
                LiveModeIcon.Foreground = Brushes.Red;
                LiveModeText.Text = "استقبال مباشر";
                BtnLiveMode.Background = new SolidColorBrush(Colors.Green);
            }
        }
    }
}
