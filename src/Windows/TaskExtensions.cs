/*
 * Drives a Chrome session on WhatsApp Web through Selenium. It finds chats with unread customer
 * messages, reads their latest messages, stores them through DatabaseHelper, queues the ones whose
 * text matches a stored keyword reply, and sends those replies as text, voice or image. Start arms
 * a periodic scan timer and a background loop that runs database-scheduled tasks; both try the
 * same _taskLock, so they take turns on the browser. Chat state lives in _chatSnapshots,
 * _activeChatIds, _lastOpenTime and _lastReplyTimes, keyed by contact name until a phone number is
 * found and then re-keyed to the phone. Incoming messages flow from OpenAndProcessSingleChat
 * through AddNewMessageAsync into SmartMessageQueue and the database, and queue passes hand each
 * message to ProcessSingleMessageCoreAsync, whose true result means finished and false means retry
 * later.
 */
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Interactions;
using OpenQA.Selenium.Support.Extensions;
using OpenQA.Selenium.Support.UI;
using SeleniumExtras.WaitHelpers;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using Keys = OpenQA.Selenium.Keys;
using Timer = System.Threading.Timer;

namespace QuateFen.Windows
{
    /// <summary>
    /// Holds the two cancellation wrappers and, as nested types, the bot processor and its data
    /// classes, so outside code reaches them through TaskExtensions.
    /// </summary>
    public static class TaskExtensions
    {
        /// <summary>
        /// Races the task against a completion source that the token completes. If the token wins,
        /// OperationCanceledException is thrown at once, but the wrapped task is not stopped: it
        /// keeps running and its later result or exception is not observed here. The completion
        /// source is passed as callback state, so the lambda captures nothing, and the using block
        /// removes the registration once the race is over.
        /// </summary>
        public static async Task<T> WithCancellation<T>(this Task<T> task, CancellationToken cancellationToken)
        {
            // The bool value is never read; the source only marks the moment of cancellation, and
            // TrySetResult is used so a repeated signal cannot throw.
            var tcs = new TaskCompletionSource<bool>();
            using (cancellationToken.Register(s => ((TaskCompletionSource<bool>)s).TrySetResult(true), tcs))
            {
                var finishedTask = await Task.WhenAny(task, tcs.Task);
                // WhenAny hands back the task that finished first, so a reference compare tells
                // the two apart; the token goes into the exception so a caller can match it to its
                // own source.
                if (finishedTask != task)
                    throw new OperationCanceledException(cancellationToken);
                // Awaiting the finished task returns its value, or rethrows its own exception
                // directly rather than wrapped in an AggregateException as .Result would.
                return await task;
            }
        }

        /// <summary>
        /// Same race as the generic overload, for tasks without a result; ProcessTasksAsync uses it
        /// to cap each scheduled task at ten minutes.
        /// </summary>
        public static async Task WithCancellation(this Task task, CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<bool>();
            using (cancellationToken.Register(s => ((TaskCompletionSource<bool>)s).TrySetResult(true), tcs))
            {
                var finishedTask = await Task.WhenAny(task, tcs.Task);
                if (finishedTask != task)
                    throw new OperationCanceledException(cancellationToken);
                await task;
            }
        }

        /// <summary>
        /// The methods here drive one shared ChromeDriver from a timer thread, a thread-pool loop
        /// and calls from the UI. The dictionaries and lists below are plain collections with no
        /// lock of their own; the semaphores decide which of those callers may act at a time.
        /// </summary>
        public class WhatsAppBotProcessor : IDisposable
        {
            /// <summary>
            /// When true, ProcessSingleQueueMessageAsync and ProcessMessageQueueAsync return at
            /// their first check without sending anything. It is read and written under
            /// _suspendLock.
            /// </summary>
            private bool _suspendQueueProcessor = false;
            /// <summary>
            /// Sets the flag under _suspendLock. A queue pass that is already past its entry check
            /// keeps running, because the flag is read at entry and not again during the pass.
            /// </summary>
            public void SuspendQueueProcessor(bool suspend)
            {
                lock (_suspendLock)
                {
                    _suspendQueueProcessor = suspend;
                    Log(suspend ? "⏸️ تم تعليق معالج الطابور مؤقتاً" : "▶️ تم استئناف معالج الطابور");
                }
            }
            /// <summary>
            /// Guards _suspendQueueProcessor between the UI thread that suspends and the worker
            /// threads that check it.
            /// </summary>
            private readonly object _suspendLock = new object();
            // ==================== أحداث الواجهة ====================
            public event Action<BotMessage> OnMessageRemoved;
            /// <summary>
            /// Not raised by the methods in this class.
            /// </summary>
            public event Action<BotMessage> OnMessageReplied;
            /// <summary>
            /// Raised by AddNewMessageAsync for every incoming message that gets a phone number,
            /// before any queue check, on whatever thread runs the scan.
            /// </summary>
            public event Action<BotMessage> OnNewMessageDetected;
            /// <summary>
            /// Raised by UpdateQueueStats with the text form of the same QueueStats passed to
            /// OnQueueStatsUpdated.
            /// </summary>
            public event Action<string> OnQueueStatsChanged;
            /// <summary>
            /// Raised by Start and Stop with a short status line; handlers run on the caller's
            /// thread.
            /// </summary>
            public event Action<string> OnStatusChanged;
            /// <summary>
            /// Raised by UpdateQueueStats after each quick scan, on the timer's thread-pool thread,
            /// so a UI handler has to marshal to its own thread.
            /// </summary>
            public event Action<QueueStats> OnQueueStatsUpdated;
            private System.Threading.Timer _taskTimer;
            /// <summary>
            /// Keeps StartTaskLoop from launching a second loop. Stop clears it, and the running
            /// loop sees that at its next condition check, after the current pass and delay.
            /// </summary>
            private bool _isTaskLoopRunning = false;
            // الخصائص العامة
            public IWebDriver Driver => _driver;
            /// <summary>
            /// The same driver object as Driver, exposed with its concrete type for callers that
            /// need ChromeDriver members such as ExecuteScript.
            /// </summary>
            public OpenQA.Selenium.Chrome.ChromeDriver Driver2 => _driver;
            public DatabaseHelper DbHelper => _dbHelper;
            public SmartMessageQueue MessageQueue => _messageQueue;

            // ==================== الخصائص الخاصة ====================
            private readonly ChromeDriver _driver;
            /// <summary>
            /// Most calls on it below use ?. so a null helper turns them into no-ops, but StartTask
            /// and CompleteTask are called directly once a task has been fetched.
            /// </summary>
            private readonly DatabaseHelper _dbHelper;
            /// <summary>
            /// Receives every log line; Log checks it for null before calling.
            /// </summary>
            private readonly Action<string> _logDebug;

            /// <summary>
            /// Lets one ManualScanUnreadAsync run at a time. WaitAsync(0) does not wait, so a
            /// second caller gets (0, 0) at once instead of queueing behind the first.
            /// </summary>
            private readonly SemaphoreSlim _manualScanSemaphore = new SemaphoreSlim(1, 1);
            /// <summary>
            /// Shared by ProcessTasksAsync and PerformQuickScanAsync. Both try it with a zero
            /// timeout and skip their turn if it is held, so a timer tick during a long task simply
            /// does nothing.
            /// </summary>
            private readonly SemaphoreSlim _taskLock = new SemaphoreSlim(1, 1);
            /// <summary>
            /// Serializes ProcessMessageQueueAsync. Unlike the other semaphores it is awaited
            /// without a timeout, so a second pass waits for the first to end.
            /// </summary>
            private readonly SemaphoreSlim _replySemaphore = new SemaphoreSlim(1, 1);
            private readonly SemaphoreSlim _filterLock = new SemaphoreSlim(1, 1);
            private readonly Dispatcher _dispatcher;

            /// <summary>
            /// Time each chat was last opened by a manual pass or Step3, keyed by phone when known
            /// and otherwise by name. ProcessFirstUnreadChatAsync and ManualScanUnreadAsync skip a
            /// chat opened less than 30 seconds ago, Step3 less than 10.
            /// </summary>
            private Dictionary<string, DateTime> _lastOpenTime = new Dictionary<string, DateTime>();

            /// <summary>
            /// Per-chat state keyed by phone number or, until one is found, by contact name;
            /// UpdateSnapshotKeys moves an entry from the name key to the phone key.
            /// </summary>
            private Dictionary<string, ChatSnapshot> _chatSnapshots = new Dictionary<string, ChatSnapshot>();
            /// <summary>
            /// Chat ids that ProcessActiveChatsAsync will open. AnalyzeChatStatus adds and removes
            /// ids, PerformQuickScanAsync adds every unread chat, and UpdateSnapshotKeys renames an
            /// id when the phone becomes known.
            /// </summary>
            private List<string> _activeChatIds = new List<string>();
            /// <summary>
            /// In-memory queue of keyword-matched messages; the database keeps its own copy, and
            /// queue passes reload from it when this queue is empty.
            /// </summary>
            private SmartMessageQueue _messageQueue = new SmartMessageQueue();

            private DateTime _lastSmartScanTime = DateTime.Now;
            /// <summary>
            /// Created by Start and disposed by Stop; its callback runs on a thread-pool thread.
            /// </summary>
            private System.Threading.Timer _smartScanTimer;
            /// <summary>
            /// Running flag set by Start and cleared by Stop. The timer callback returns early
            /// while it is false, and the task loop condition also needs it.
            /// </summary>
            private bool _isSmartScanRunning = false;
            private bool _isInitialScanDone = false;
            /// <summary>
            /// Set while a queue pass or a single-message pass runs. Both entry points return early
            /// when it is set, and AddNewMessageAsync starts a background pass only when it is
            /// clear.
            /// </summary>
            private bool _isProcessingMessages;
            /// <summary>
            /// Counted up together with _repliesSent each time a reply has at least one part sent;
            /// GetStats reports this one.
            /// </summary>
            private int _messagesProcessed = 0;
            private int _repliesSent = 0;

            // تتبع الردود
            private Dictionary<string, DateTime> _lastReplyTimes = new Dictionary<string, DateTime>();

            // الإعدادات
            private readonly BotSettings _settings;
            /// <summary>
            /// When false, no chat is opened, matched messages are saved but not queued, and queued
            /// non-campaign messages are closed with status auto_reply_disabled. Campaign messages
            /// are still sent.
            /// </summary>
            public bool AutoReplyEnabled { get; set; } = true;   // القيمة الافتراضية
            public bool IsReplyEnabled { get; set; } = true;      // يمكن تغييرها لاحقاً
            public bool IsScanEnabled { get; set; } = true; 

            // ==================== البناء ====================
            public WhatsAppBotProcessor(ChromeDriver driver, DatabaseHelper dbHelper, Action<string> logDebug, Dispatcher dispatcher, BotSettings settings)
            {
                // Nothing is validated here: a null driver or settings only fails when a method
                // first uses it.
                _driver = driver;
                _dbHelper = dbHelper;
                _logDebug = logDebug;
                _dispatcher = dispatcher;
                _settings = settings;           // ← نستخدم الإعدادات المحقونة
                Log("✅ تم تهيئة معالج البوت مع الإعدادات المخصصة");
            }

            /// <summary>
            /// A null logger drops the message silently.
            /// </summary>
            private void Log(string message)
            {
                _logDebug?.Invoke(message);
            }

            #region ==================== التحكم الأساسي ====================

            // ==================== إعادة تحميل الدردشة ====================
            public async Task EnsureMainChatListAsync(CancellationToken cancellationToken = default)
            {
                Log("🔄 إعادة تحميل واتساب ويب لإغلاق الدردشة...");
                // Navigating to the root page drops any open chat. The fixed PageLoadDelaySeconds
                // delay, not a check of the page, is what waits for the list, so a slow load can
                // still be in progress when this returns.
                _driver.Navigate().GoToUrl("https://web.whatsapp.com/");
                await Task.Delay(_settings.PageLoadDelaySeconds * 1000, cancellationToken);
                Log("✅ تم إعادة تحميل واتساب بنجاح وإغلاق الدردشة.");
            }


            // ==================== وظائف تشغيل البوت ====================

            /// <summary>
            /// التأكد من تحميل واتساب ويب قبل البدء
            /// </summary>
            public async Task<bool> EnsureWebLoadedAsync(CancellationToken cancellationToken = default)
            {
                // A cancelled token also lands in this catch: the delay throws
                // TaskCanceledException, which is turned into false like any other failure.
                try
                {
                    Log("🌐 التأكد من تحميل واتساب ويب...");
                    _driver.Navigate().GoToUrl("https://web.whatsapp.com/");
                    await Task.Delay(_settings.PageLoadDelaySeconds * 1000, cancellationToken);
                    Log("✅ واتساب ويب مفتوح وجاهز.");
                    return true;
                }
                catch (Exception ex)
                {
                    Log("❌ خطأ في التأكد من تحميل واتساب ويب: " + ex.Message);
                    return false;
                }
            }

            /// <summary>
            /// بدء تشغيل البوت
            /// </summary>
            public void Start()
            {
                // A second Start while running does nothing, so the timer and loop are never
                // duplicated.
                if (_isSmartScanRunning) return;

                _isSmartScanRunning = true;
                _lastSmartScanTime = DateTime.Now;
                _isInitialScanDone = false; // إجبار فحص أولي

                // The running flag is set before this call because the loop's condition reads it;
                // with the order swapped the loop would see false and end at once.
                StartTaskLoop();

                // بدء مؤقت الفحص الذكي
                int interval = _settings.ScanIntervalSeconds * 1000;
                // The timer callback is async void in effect. Exceptions are caught in
                // SmartScanTimerCallback, and overlapping ticks are dropped by the task lock.
                _smartScanTimer = new System.Threading.Timer(async _ =>
                {
                    // The due time equals the period, so the first scan comes one full interval
                    // after Start, e.g. 30 seconds later with ScanIntervalSeconds = 30.
                    await SmartScanTimerCallback();
                }, null, interval, interval);

                OnStatusChanged?.Invoke("✅ البوت يعمل – فحص غير المقروءة فقط");
                Log("🚀 تم تشغيل البوت (وضع غير المقروءة فقط)");
            }

            /// <summary>
            /// إيقاف البوت
            /// </summary>
            public void Stop()
            {
                // Stop does not wait for work in progress. A scan already inside
                // PerformQuickScanAsync or a task-loop pass runs to its end; the loop notices the
                // cleared flags at its next check.
                _isSmartScanRunning = false;
                _smartScanTimer?.Dispose();
                _smartScanTimer = null;
                _isTaskLoopRunning = false;
                OnStatusChanged?.Invoke("⏹️ البوت متوقف");
                Log("⏹️ تم إيقاف البوت");
            }
            /// <summary>
            /// دالة تنفيذها مؤقت الفحص الدوري
            /// </summary>
            private async Task SmartScanTimerCallback()
            {
                // The flag is checked again because a tick can still run after Stop has cleared it
                // and disposed the timer.
                try
                {
                    if (!_isSmartScanRunning)
                        return;

                    await PerformQuickScanAsync();
                }
                catch (Exception ex)
                {
                    // Catching here keeps an exception from escaping the async timer lambda, where
                    // nothing would observe it.
                    Log($"❌ خطأ غير متوقع في مؤقت الفحص: {ex.Message}");
                }
            }
            /// <summary>
            /// Starts one background loop that calls ProcessTasksAsync, then sleeps
            /// TaskLoopIntervalSeconds, until Stop clears a flag.
            /// </summary>
            private void StartTaskLoop()
            {
                if (_isTaskLoopRunning)
                    return;

                _isTaskLoopRunning = true;
                // The loop task is neither awaited nor stored, so nothing can wait for it to end;
                // an exception in one pass is logged and the next pass still runs.
                Task.Run(async () =>
                {
                    while (_isTaskLoopRunning && _isSmartScanRunning)
                    {
                        try
                        {
                            await ProcessTasksAsync();
                        }
                        catch (Exception ex)
                        {
                            Log("❌ خطأ في دورة المهام: " + ex.Message);
                        }
                        // The delay has no token, so after Stop the loop can sleep up to one full
                        // interval before it exits. A setting of 0 gives no pause between passes.
                        await Task.Delay(_settings.TaskLoopIntervalSeconds * 1000);
                    }
                });
            }
            /// <summary>
            /// Runs at most one database-scheduled task per call. The zero-timeout lock attempt
            /// makes a call return at once while a quick scan or another pass holds _taskLock.
            /// </summary>
            private async Task ProcessTasksAsync()
            {
                // قفل داخلي لضمان تشغيل مهمة واحدة فقط في نفس الوقت
                if (!await _taskLock.WaitAsync(0))
                    return;

                try
                {
                    // 1. إعادة الضبط للمهام العالقة
                    try { _dbHelper?.ResetStuckTasks(5); }
                    catch (Exception ex) { Log("⚠️ خطأ أثناء إعادة تعيين المهام العالقة: " + ex.Message); }

                    // 2. جلب المهمة ذات الأولوية
                    var nextTask = _dbHelper?.GetNextPendingTask();
                    // With no pending task the method returns; the finally block still releases
                    // the lock.
                    if (nextTask == null) return;

                    Log($"📋 بدء تنفيذ المهمة: {nextTask.TaskName} (الأولوية: {nextTask.Priority})");
                    // StartTask runs before the work and CompleteTask after it whatever the
                    // outcome, so a started task gets its completion record on success, failure,
                    // timeout or an unknown name.
                    _dbHelper.StartTask(nextTask.Id);

                    bool success = false;
                    string error = "";

                    // Each task gets ten minutes. ProcessQueue receives the token itself and can
                    // stop early; the other two tasks have no token, so on timeout they are left
                    // running in the background while the record is completed as failed.
                    using (var cts = new CancellationTokenSource(TimeSpan.FromMinutes(10)))
                    {
                        try
                        {
                            // Task names are matched exactly and case-sensitively against the
                            // three strings below.
                            switch (nextTask.TaskName)
                            {
                                case "ProcessChats":
                                    await ProcessActiveChatsAsync().WithCancellation(cts.Token);
                                    success = true;
                                    break;
                                case "ProcessQueue":
                                    await ProcessMessageQueueAsync(cts.Token).WithCancellation(cts.Token);
                                    success = true;
                                    break;
                                case "ScanUnreadChats":
                                    // The returned list is discarded here; unlike
                                    // PerformQuickScanAsync this path does not copy the previews
                                    // into the snapshots or the active list.
                                    await ScanUnreadChatsOnlyAsync().WithCancellation(cts.Token);
                                    success = true;
                                    break;
                                default:
                                    // An unknown name leaves success false and error empty, so the
                                    // task is completed as failed with no message.
                                    Log($"⚠️ مهمة غير معروفة: {nextTask.TaskName}");
                                    break;
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            // Any OperationCanceledException lands here, whether from the
                            // ten-minute race or from inside the task, and is recorded with the
                            // same timeout text.
                            error = "تم إلغاء المهمة بسبب تجاوز الوقت المحدد";
                            Log($"⏰ {error} للمهمة {nextTask.TaskName}");
                        }
                        catch (Exception ex)
                        {
                            error = ex.Message;
                            // Only the message text is kept; the stack trace is not stored with
                            // the task.
                            Log($"❌ فشل تنفيذ المهمة {nextTask.TaskName}: {error}");
                        }
                    }

                    _dbHelper.CompleteTask(nextTask.Id, success, error);
                    Log($"🏁 انتهت المهمة: {nextTask.TaskName} - {(success ? "✅" : "❌")}");
                }
                finally
                {
                    // Released in finally so an exception from StartTask or CompleteTask still
                    // frees the lock for the next pass.
                    _taskLock.Release();
                }
            }


            #endregion

            #region ==================== الفحص الذكي ====================

            // ==================== فحص قائمة المحادثات من الواجهة ====================
            private List<ChatPreview> ScanChatListFromUI()
            {
                // Reads up to the first 50 chat rows, builds a preview for each, and passes it to
                // AnalyzeChatStatus, which updates the snapshots and the active list. Any failure
                // is logged and the previews gathered so far are returned, possibly none.
                List<ChatPreview> previews = new List<ChatPreview>();

                try
                {
                    Log("\n🔍 بدء فحص قائمة المحادثات من الواجهة...");

                    // انتظار تحميل القائمة
                    var wait = new WebDriverWait(_driver, TimeSpan.FromSeconds(10));
                    // If no row appears within 10 seconds the wait throws
                    // WebDriverTimeoutException, which the outer catch logs, and an empty list is
                    // returned.
                    wait.Until(d => d.FindElements(By.XPath("//div[@role='row']")).Count > 0);

                    // جلب جميع المحادثات
                    var chatElements = _driver.FindElements(By.XPath("//div[@role='row']")).ToList();
                    // The cap keeps a scan short: with 80 rows visible, 50 are examined and the
                    // log shows both numbers.
                    int total = Math.Min(chatElements.Count, 50);
                    Log($"📋 عدد المحادثات في القائمة: {chatElements.Count} (سيتم فحص {total})");

                    for (int i = 0; i < total; i++)
                    {
                        try
                        {
                            var preview = ExtractChatPreview(chatElements[i]);
                            if (preview != null)
                            {
                                previews.Add(preview);
                                Log($"\n📱 محادثة {i + 1}/{total}:");
                                Log($"   👤 الاسم: {preview.ContactName}");
                                Log($"   📞 الرقم: {preview.PhoneNumber ?? "غير معروف"}");
                                Log($"   💬 آخر رسالة: \"{preview.LastMessagePreview}\"");
                                Log($"   👤 المرسل: {(preview.LastSender == "me" ? "أنا" : "العميل")}");
                                Log($"   ✅ حالة الإرسال: {GetStatusIcon(preview.MessageStatus)}");
                                Log($"   🔴 غير مقروء: {(preview.HasUnread ? "نعم" : "لا")}");


                                // Updates state as a side effect; the preview is also kept in the
                                // returned list.
                                AnalyzeChatStatus(preview);
                            }
                        }
                        catch (Exception ex)
                        {
                            // One row that fails is logged by index and the rest are still
                            // scanned.
                            Log($"⚠️ خطأ في تحليل محادثة {i}: {ex.Message}");
                        }
                    }

                    Log($"\n✅ اكتمل فحص القائمة: {previews.Count} محادثة");
                }
                catch (Exception ex)
                {
                    Log($"❌ خطأ في فحص قائمة المحادثات: {ex.Message}");
                }

                return previews;
            }

            /// <summary>
            /// Maps the status strings set by ExtractChatPreview to log icons; "unknown" and any
            /// other value fall to the question mark.
            /// </summary>
            private string GetStatusIcon(string status)
            {
                switch (status)
                {
                    case "sent": return "✅";
                    case "delivered": return "✅✅";
                    case "read": return "✅✅🔵";
                    case "received": return "📥";
                    default: return "❓";
                }
            }

            #endregion

            #region ==================== الخطوات الأساسية (حسب السياسة الجديدة) ====================

            // ==================== انتظار تحميل المحادثة ====================
            private async Task<bool> WaitForChatToLoad(ChromeDriver driver, int timeoutSeconds = 10)
            {
                // Polls every 150 ms until one of three markers of an open chat appears or the
                // deadline passes. With 15 seconds that is about 100 polls. Lookup errors during
                // the poll are ignored and the next poll tries again.
                var deadline = DateTime.Now.AddSeconds(timeoutSeconds);
                while (DateTime.Now < deadline)
                {
                    try
                    {
                        // خانة كتابة أو رسائل أو رأس
                        bool ready =
                            driver.FindElements(By.XPath(
                                "//footer//div[@contenteditable='true'] | " +
                                "//div[contains(@data-testid,'msg-container')] | " +
                                "//header//img[@alt]")                     // صورة البروفايل في الرأس
                            ).Count > 0;

                        if (ready) return true;
                    }
                    catch (Exception)
                    {
                        // تجاهل الأخطاء أثناء الانتظار
                    }
                    // The short pause keeps the poll from hammering the driver while the chat
                    // renders.
                    await Task.Delay(150);
                }
                return false;
            }

            // ==================== البحث عن العنصر ====================
            private static string ToXPathLiteral(string value)
            {
                // XPath 1.0 string literals have no escape character, so the quote style is chosen
                // to fit the value. With both quote kinds present, e.g. O'Neil "Jr", the result is
                // concat('O',"'",'Neil "Jr"'), which joins the pieces around each apostrophe. A
                // null value throws; the caller filters it out first.
                if (!value.Contains("'")) return "'" + value + "'";
                if (!value.Contains("\"")) return "\"" + value + "\"";
                return "concat('" + value.Replace("'", "',\"'\",'") + "')";
            }

            /// <summary>
            /// Looks up a chat row by name with four XPaths in order and returns the first row
            /// found, or null after five attempts. The first three match on contains, so a name
            /// that is part of another name, e.g. Ali inside Alia, can return that other row if it
            /// comes first on the page.
            /// </summary>
            private async Task<IWebElement> FindChatElementByName(string name)
            {
                if (string.IsNullOrEmpty(name)) return null;

                // The name goes into every XPath as a literal, so quotes in a contact name do not
                // break the query.
                string literal = ToXPathLiteral(name);

                // جرب XPath بعدة صيغ
                string[] xpaths = {
        $"//div[@role='row']//span[@dir='auto'][contains(text(),{literal})]/ancestor::div[@role='row']",
        $"//div[@role='row'][contains(@aria-label, {literal})]",
        $"//div[@role='row']//span[contains(text(),{literal})]/ancestor::div[@role='row']",
        $"//div[@role='row']"
    };

                // Attempts 0 to 2 wait one second after a miss; attempts 3 and 4 also wait two
                // seconds before looking. A name that is never found therefore costs about 5 × 1 s
                // + 2 × 2 s = 9 seconds plus the lookups.
                for (int attempt = 0; attempt < 5; attempt++)
                {
                    try
                    {
                        if (attempt > 2)
                        {
                            await Task.Delay(2000);
                        }

                        foreach (var xpath in xpaths)
                        {
                            var elements = _driver.FindElements(By.XPath(xpath));
                            if (elements.Count > 0)
                            {
                                // تصفية للتأكد من أن العنصر يحتوي على نص
                                // Any row matches this path, so only a row whose label or text
                                // holds the name is taken.
                                if (xpath == "//div[@role='row']")
                                {
                                    var filtered = elements.Where(e => {
                                        try
                                        {
                                            var label = e.GetAttribute("aria-label");
                                            if (!string.IsNullOrEmpty(label) && label.Contains(name))
                                                return true;
                                            return e.FindElements(By.XPath(".//span[@dir='auto']"))
                                                  .Any(s => !string.IsNullOrEmpty(s.Text) && s.Text.Contains(name));
                                        }
                                        catch { return false; }
                                    }).ToList();
                                    // No row holds the name, so the next XPath is tried; this is
                                    // the last one, so the attempt ends and the wait follows.
                                    if (!filtered.Any()) continue;
                                    return filtered.First();
                                }

                                // For the three specific XPaths, the first match in page order is
                                // returned without checking the rest.
                                return elements.First();
                            }
                        }
                    }
                    catch (StaleElementReferenceException)
                    {
                        // A row re-rendered during the lookup is logged and the next attempt runs
                        // after the wait.
                        Log($"  ⚠️ FindChatElementByName: StaleElementReferenceException في المحاولة {attempt + 1}");
                    }
                    catch (Exception ex)
                    {
                        Log($"  ⚠️ FindChatElementByName: خطأ في المحاولة {attempt + 1}: {ex.Message}");
                    }

                    await Task.Delay(1000);
                }

                return null;
            }

            // ==================== استخراج بيانات العميل من البروفايل ====================
            private async Task<ContactInfo> ExtractContactFromProfile(ChromeDriver driver)
            {
                // Opens the contact's profile from the chat header, reads the name and phone
                // number, then closes the profile with Escape. Returns null when the profile
                // cannot be opened, and otherwise a ContactInfo whose name or phone may still be
                // null.
                ContactInfo contact = new ContactInfo();

                try
                {
                    Log("🔍 فتح البروفايل لاستخراج الاسم والرقم...");

                    await CloseAnyPopupAsync();
                    await Task.Delay(_settings.QuickWaitMilliseconds);

                    // تجربة عدة مرات للنقر على زر البروفايل
                    bool profileOpened = false;
                    // The else branch returns on the first attempt when fewer than two header
                    // buttons exist, so later attempts only happen after a click was intercepted
                    // and the JavaScript click also failed. The pause after attempt n is n
                    // seconds: 1, 2, then 3.
                    for (int attempt = 1; attempt <= 3; attempt++)
                    {
                        try
                        {
                            var profileElements = driver.FindElements(By.XPath("//header//div[@role='button']"));
                            // The second header button is taken as the one that opens the profile;
                            // with fewer than two there is nothing to click.
                            if (profileElements.Count >= 2)
                            {
                                profileElements[1].Click();
                                await Task.Delay(_settings.OpenChatDelaySeconds * 1000);
                                Log("✅ تم فتح البروفايل");
                                profileOpened = true;
                                break;
                            }
                            else
                            {
                                Log("⚠️ لم نجد زر البروفايل");
                                return null;
                            }
                        }
                        catch (ElementClickInterceptedException)
                        {
                            // An overlay took the click; popups are closed and a JavaScript click
                            // is tried on a fresh lookup of the button.
                            Log($"  ⚠️ (محاولة {attempt}) زر البروفايل غير قابل للنقر. محاولة إغلاق النوافذ المنبثقة والنقر باستخدام JavaScript...");
                            await CloseAnyPopupAsync();
                            await Task.Delay(_settings.QuickWaitMilliseconds);

                            try
                            {
                                var profileElements = driver.FindElements(By.XPath("//header//div[@role='button']"));
                                if (profileElements.Count >= 2)
                                {
                                    ((IJavaScriptExecutor)driver).ExecuteScript("arguments[0].click();", profileElements[1]);
                                    await Task.Delay(_settings.OpenChatDelaySeconds * 1000);
                                    Log("✅ تم فتح البروفايل باستخدام JavaScript");
                                    profileOpened = true;
                                    break;
                                }
                            }
                            catch (Exception jsEx)
                            {
                                Log("  ❌ فشل النقر باستخدام JavaScript: " + jsEx.Message);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any other failure ends the lookup at once without further attempts.
                            Log($"⚠️ خطأ في فتح البروفايل: {ex.Message}");
                            return null;
                        }
                        await Task.Delay(1000 * attempt);
                    }

                    if (!profileOpened)
                    {
                        Log("❌ فشل فتح البروفايل بعد 3 محاولات");
                        return null;
                    }

                    // استخراج الاسم
                    try
                    {
                        // The first lookup takes the large-font title span inside selectable text;
                        // if none exists, the first auto-direction span inside copyable text is
                        // used.
                        var nameElements = driver.FindElements(By.XPath(
                            "//span[@data-testid='selectable-text']//span[contains(@style, '--x-fontSize: 24px')]"));
                        if (nameElements.Count > 0)
                        {
                            contact.Name = nameElements[0].Text;
                            Log("👤 الاسم المستخرج: " + contact.Name);
                        }
                        else
                        {
                            var titleElements = driver.FindElements(By.XPath("//div[contains(@class, 'copyable-text')]//span[@dir='auto']"));
                            if (titleElements.Count > 0)
                            {
                                contact.Name = titleElements[0].Text;
                                Log("👤 الاسم المستخرج (بديل): " + contact.Name);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log("⚠️ خطأ في استخراج الاسم: " + ex.Message);
                    }

                    // استخراج الرقم
                    contact.PhoneNumber = await ExtractPhoneNumberFromPageAsync(driver, contact.Name ?? "");
                    Log(contact.IsBusiness ? "🏢 حساب Business" : "👤 حساب عادي");

                    // إغلاق البروفايل
                    try
                    {
                        // Escape on the body closes the profile pane. A failure to close is
                        // ignored, so the contact found is still returned.
                        driver.FindElement(By.TagName("body")).SendKeys(Keys.Escape);
                        await Task.Delay(_settings.QuickWaitMilliseconds);
                        Log("✅ تم إغلاق البروفايل");
                    }
                    catch
                    {
                        // تجاهل خطأ الإغلاق
                    }

                    return contact;
                }
                catch (Exception ex)
                {
                    // Any other error drops what was read and returns null, so callers see the
                    // same result as a failed open.
                    Log("❌ خطأ في استخراج بيانات البروفايل: " + ex.Message);
                    return null;
                }
            }

            // ==================== استخراج الرقم من الصفحة ====================
            private async Task<string> ExtractPhoneNumberFromPageAsync(ChromeDriver driver, string expectedContactName)
            {
                // Tries five sources in order and returns the first number found, or null. The
                // initial PageLoadDelaySeconds wait gives the profile pane time to render before
                // any lookup.
                try
                {
                    Log("  🔍 محاولة استخراج الرقم من الصفحة...");
                    await Task.Delay(_settings.PageLoadDelaySeconds * 1000);

                    // 1: تحقق من اسم المحادثة في الهيدر
                    try
                    {
                        string activeContactName = driver.FindElement(By.XPath("//header//span[@dir='auto']")).Text;
                        // A mismatch is only logged; the search goes on. An empty expected name
                        // never logs, since every string contains the empty string.
                        if (!activeContactName.Contains(expectedContactName) && !expectedContactName.Contains(activeContactName))
                        {
                            Log($"  ⚠️ اسم المحادثة في الهيدر ({activeContactName}) لا يطابق الاسم المتوقع ({expectedContactName})");
                        }
                    }
                    catch { }

                    // 2: البحث في قسم "حول" بعد البروفايل
                    try
                    {
                        // The following axis reaches spans anywhere later in the page, not only
                        // inside the section found.
                        var aboutSection = driver.FindElements(By.XPath("//div[contains(text(),'حول') or contains(text(),'About')]")).FirstOrDefault();
                        if (aboutSection != null)
                        {
                            var phoneElements = aboutSection.FindElements(By.XPath(".//following::span[@data-testid='selectable-text']//span"));
                            foreach (var element in phoneElements)
                            {
                                // The pattern is an optional +20, 0020 or 20 prefix followed by 1
                                // and nine more digits. +201012345678 cleans to 201012345678, 12
                                // digits, and is kept; a bare 01012345678 matches only from its
                                // second digit, 1012345678, which is 10 digits and is passed over
                                // here.
                                var match = Regex.Match(element.Text, @"(\+20|0020|20)?(1[0-9]{9})");
                                if (match.Success)
                                {
                                    var cleanNumber = CleanPhoneNumber(match.Value);
                                    if (!string.IsNullOrEmpty(cleanNumber) && cleanNumber.Length >= 11)
                                    {
                                        Log($"  ✅ استخرجنا الرقم من قسم حول: {cleanNumber}");
                                        return cleanNumber;
                                    }
                                }
                            }
                        }
                    }
                    catch { }

                    // 3: البحث في الهيدر مباشرة عن الرقم
                    try
                    {
                        // Same pattern and length test as the section lookup above, applied to
                        // left-to-right spans in the header.
                        var headerElements = driver.FindElements(By.XPath("//header//span[contains(@dir, 'ltr')]"));
                        foreach (var element in headerElements)
                        {
                            var match = Regex.Match(element.Text, @"(\+20|0020|20)?(1[0-9]{9})");
                            if (match.Success)
                            {
                                var cleanNumber = CleanPhoneNumber(match.Value);
                                if (!string.IsNullOrEmpty(cleanNumber) && cleanNumber.Length >= 11)
                                {
                                    Log($"  ✅ استخرجنا الرقم من الهيدر: {cleanNumber}");
                                    return cleanNumber;
                                }
                            }
                        }
                    }
                    catch { }

                    // 4: البحث في عناصر النص (اختيار أطول رقم صحيح)
                    try
                    {
                        // Spans inside the chat's messages are skipped, so a number in a message,
                        // such as an order number, is not taken for the contact's phone.
                        var textElements = driver.FindElements(By.XPath("//span[@data-testid='selectable-text']//span[not(ancestor::div[contains(@class,'message-in') or contains(@class,'message-out')])]"));
                        // Collects every 10 to 15 digit run from the remaining selectable text, so
                        // the longest can be chosen after the loop.
                        var allMatches = new List<string>();

                        foreach (var element in textElements)
                        {
                            var text = element.Text;
                            if (!string.IsNullOrEmpty(text))
                            {
                                // Drops the Unicode directional isolate marks, whitespace, hyphens
                                // and brackets that break up displayed numbers, so +20 (101)
                                // 234-5678 becomes +201012345678 before matching.
                                var cleaned = Regex.Replace(text, @"[\u2066\u2069\s\-\(\)]", "");
                                // The match is greedy: a run of 20 digits yields its first 15, and
                                // the remaining 5 are too short to match again.
                                var matches = Regex.Matches(cleaned, @"(\+?\d{10,15})");
                                foreach (Match m in matches)
                                {
                                    var num = m.Value.Replace("+", "");
                                    if (num.Length >= 10 && num.Length <= 15)
                                        allMatches.Add(num);
                                }
                            }
                        }

                        if (allMatches.Count > 0)
                        {
                            // Longest wins, and ties keep the first found because
                            // OrderByDescending is stable. This result does not go through
                            // CleanPhoneNumber, so a leading zero stays, unlike the other sources.
                            var longest = allMatches.OrderByDescending(n => n.Length).FirstOrDefault();
                            Log($"  ✅ اخترنا أطول رقم: {longest}");
                            return longest;
                        }
                    }
                    catch { }

                    // 5: البحث في أي عنصر يحتوي على data-phone
                    try
                    {
                        // Last resort: any element carrying a data-phone attribute of at least 10
                        // characters. The raw value is logged and the cleaned value returned.
                        var phoneElements = driver.FindElements(By.XPath("//*[@data-phone]"));
                        foreach (var element in phoneElements)
                        {
                            var phoneAttr = element.GetAttribute("data-phone");
                            if (!string.IsNullOrEmpty(phoneAttr) && phoneAttr.Length >= 10)
                            {
                                Log($"  ✅ استخرجنا الرقم من data-phone: {phoneAttr}");
                                return CleanPhoneNumber(phoneAttr);
                            }
                        }
                    }
                    catch { }

                    Log("  ⚠️ لم نتمكن من استخراج الرقم من الصفحة");
                    // Reached when every source came up empty; callers treat null as no number.
                    return null;
                }
                catch (Exception ex)
                {
                    Log($"  ⚠️ خطأ في استخراج الرقم: {ex.Message}");
                    return null;
                }
            }

            #endregion

            #region ==================== معالجة المحادثات ====================
            // الدالة العامة التي تنتظر حتى يتم معالجة جميع المحادثات النشطة
            private async Task ProcessActiveChatsAsync()
            {
                // Called from the ProcessChats task. It opens each active chat that has a
                // snapshot, except chats whose last message is the account's own with nothing
                // unread, and logs totals. No token is passed on, so the task's ten-minute cancel
                // does not reach the chat work.
                Log("\n🔓 بدء معالجة المحادثات النشطة...");

                int newMessagesFound = 0;
                List<string> processedChats = new List<string>();  // لتتبع المحادثات التي تمت معالجتها

                var chatIdsToProcess = _activeChatIds.ToList();  // لنعمل على نسخة من قائمة المحادثات النشطة

                foreach (var chatId in chatIdsToProcess)
                {
                    // An id with no snapshot is skipped silently. After a re-key the copied list
                    // can still hold the old name, which no longer finds a snapshot.
                    if (_chatSnapshots.ContainsKey(chatId))
                    {
                        var snapshot = _chatSnapshots[chatId];

                        // تخطي محادثات آخر رسالة فيها مني مع عدم وجود غير مقروء
                        if (snapshot.LastSender == "me" && !snapshot.HasUnread)
                        {
                            Log($"  ⏭️ تخطي محادثة {snapshot.ContactName} (آخر رسالة مني)");
                            continue;
                        }

                        Log($"\n🔍 فتح محادثة: {snapshot.ContactName}");
                        // isManualScan is false here, so a chat scanned within the last 60 seconds
                        // returns 0 without being opened.
                        int msgs = await OpenAndProcessSingleChat(snapshot);
                        if (msgs > 0)
                        {
                            processedChats.Add(chatId); // المحادثة تمت معالجتها
                            newMessagesFound += msgs;
                        }
                    }
                }

                // The chat count covers only chats that yielded new messages; chats opened with
                // nothing new are not counted.
                Log($"\n📊 نتائج معالجة المحادثات: {processedChats.Count} محادثة، {newMessagesFound} رسالة جديدة");
            }



            /// <summary>
            /// Classifies a message element as "me" for outgoing or "customer" for incoming by
            /// looking for message-out or message-in in its class or outer HTML. Outgoing is tested
            /// first, so an element whose HTML holds both is classed as "me". Anything else gives
            /// "unknown".
            /// </summary>
            private string GetSenderType(IWebElement msg)
            {
                try
                {
                    var classAttr = msg.GetAttribute("class") ?? "";
                    var outerHtml = msg.GetAttribute("outerHTML") ?? "";

                    if (classAttr.Contains("message-out") || outerHtml.Contains("message-out"))
                        return "me";
                    if (classAttr.Contains("message-in") || outerHtml.Contains("message-in"))
                        return "customer";
                }
                catch (StaleElementReferenceException)
                {
                    Log("    ⚠️ StaleElementReferenceException في GetSenderType، إعادة محاولة...");
                    // After a stale element the same reference is tried once more after 500 ms;
                    // Thread.Sleep blocks the calling thread for that time.
                    Thread.Sleep(500);
                    try
                    {
                        var classAttr = msg.GetAttribute("class") ?? "";
                        var outerHtml = msg.GetAttribute("outerHTML") ?? "";
                        if (classAttr.Contains("message-out") || outerHtml.Contains("message-out"))
                            return "me";
                        if (classAttr.Contains("message-in") || outerHtml.Contains("message-in"))
                            return "customer";
                    }
                    catch { }
                    return "unknown";
                }
                catch { }

                return "unknown";
            }
            /// <summary>
            /// Wraps ExtractMessageTextInternal and tries once more after a 500 ms blocking pause
            /// when the element went stale; empty text means nothing usable was found.
            /// </summary>
            private string ExtractMessageText(IWebElement msg)
            {
                try
                {
                    return ExtractMessageTextInternal(msg);
                }
                catch (StaleElementReferenceException)
                {
                    Log($"    ⚠️ StaleElementReferenceException في ExtractMessageText، إعادة محاولة...");
                    System.Threading.Thread.Sleep(500);
                    try
                    {
                        return ExtractMessageTextInternal(msg);
                    }
                    catch { }
                }

                return "";
            }
            /// <summary>
            /// Pulls the visible text of one message, trying four sources in order and returning
            /// the first usable one. Most sources drop text of one character and text that is only
            /// a clock time, so a one-character reply is kept only through the line-joining path of
            /// the first source.
            /// </summary>
            private string ExtractMessageTextInternal(IWebElement msg)
            {
                try
                {
                    // الطريقة 1: من data-pre-plain-text (الأفضل)
                    var copyableDivs = msg.FindElements(By.XPath(".//div[@data-pre-plain-text]"));
                    foreach (var div in copyableDivs)
                    {
                        var t2 = div.FindElements(By.XPath(".//span[contains(@class,'selectable-text')]//span[@dir]"));
                        foreach (var t in t2)
                        {
                            string txt = t.Text?.Trim() ?? "";
                            // The first text span that is not a clock time and is longer than one
                            // character is taken as the message body.
                            if (!string.IsNullOrEmpty(txt) && !IsTimeOnly(txt) && txt.Length > 1)
                                return txt;
                        }
                        string full = div.Text?.Trim() ?? "";
                        if (!string.IsNullOrEmpty(full) && !IsTimeOnly(full))
                        {
                            // When no span qualified, the whole text of the block is split into
                            // lines, clock times are dropped, and the rest are joined with spaces.
                            var lines = full.Split('\n').Select(l => l.Trim())
                                            .Where(l => !string.IsNullOrEmpty(l) && !IsTimeOnly(l)).ToList();
                            if (lines.Count > 0) return string.Join(" ", lines);
                        }
                    }

                    // الطريقة 2: من selectable-text
                    foreach (var stEl in msg.FindElements(By.XPath(".//span[contains(@class,'selectable-text')]")))
                    {
                        // The innermost direction-marked span is preferred, and the outer span's
                        // text is used when none exists.
                        var deep = stEl.FindElements(By.XPath(".//span[@dir]")).FirstOrDefault();
                        string txt = (deep ?? stEl).Text?.Trim() ?? "";
                        if (!string.IsNullOrEmpty(txt) && !IsTimeOnly(txt) && txt.Length > 1) return txt;
                    }

                    // الطريقة 3: البحث الشامل عن كل النصوص وإختيار الأطول
                    var allTexts = msg.FindElements(By.XPath(".//span[@dir='ltr' or @dir='rtl' or @dir='auto']"))
                                      .Select(s => s.Text?.Trim() ?? "")
                                      .Where(t => !string.IsNullOrEmpty(t) && !IsTimeOnly(t) && t.Length > 1)
                                      .OrderByDescending(t => t.Length)
                                      .ToList();
                    if (allTexts.Count > 0)
                        return allTexts.First();

                    // Last source: the element's full text, split into lines, keeping the longest
                    // line that is not a time and is longer than one character.
                    string msgText = msg.Text?.Trim() ?? "";
                    if (!string.IsNullOrEmpty(msgText))
                    {
                        var lines = msgText.Split('\n').Select(l => l.Trim())
                                         .Where(l => !string.IsNullOrEmpty(l) && !IsTimeOnly(l) && l.Length > 1).ToList();
                        var best = lines.OrderByDescending(l => l.Length).FirstOrDefault();
                        if (!string.IsNullOrEmpty(best)) return best;
                    }
                }
                catch (StaleElementReferenceException)
                {
                    // Any failure gives empty text, which callers treat as no message.
                    return "";
                }
                catch (Exception)
                {
                    return "";
                }

                return "";
            }


            // ===== ExtractMessageTime =====
            private DateTime ExtractMessageTime(IWebElement msgElement)
            {
                // Finds a message's time from the data-pre-plain-text bracket, then a time-only
                // aria-label, then a span whose text is only a time. When nothing is found, or the
                // element goes stale, DateTime.Now is returned, so callers count such a message as
                // just arrived.
                try
                {
                    // تجميع عناصر المحتويات
                    var copyable = msgElement.FindElements(By.XPath(
                        "./ancestor-or-self::*[@data-pre-plain-text] | .//preceding-sibling::*[@data-pre-plain-text][1]"))
                        .ToList();
                    IWebElement container = null;
                    // Failing to reach the parent only skips the extra search inside it.
                    try { container = msgElement.FindElement(By.XPath("./parent::*")); } catch { }
                    if (container != null)
                    {
                        var inner = container.FindElements(By.XPath(".//*[@data-pre-plain-text]")).ToList();
                        copyable = copyable.Concat(inner).Distinct().ToList();
                    }

                    // 1 — من data-pre-plain-text
                    foreach (var div in copyable)
                    {
                        string preAttr = div.GetAttribute("data-pre-plain-text") ?? "";
                        if (string.IsNullOrEmpty(preAttr)) continue;
                        // A bracket such as [9:15 م, day/month/four-digit year] yields the time,
                        // the marker and the date; م counts as PM, so 9:15 becomes 21:15. A
                        // two-digit year does not match this pattern.
                        var m = System.Text.RegularExpressions.Regex.Match(preAttr,
                            @"\[(\d{1,2}:\d{2})\s*(ص|م|AM|PM|am|pm)?\s*,\s*(\d{1,2}/\d{1,2}/\d{4})\]");
                        if (m.Success)
                        {
                            var dt = ParseDateTime(m.Groups[3].Value, m.Groups[1].Value, m.Groups[2].Value.Trim());
                            if (dt != DateTime.MinValue) return dt;
                        }
                    }

                    // 2 — aria-label على span
                    foreach (var el in msgElement.FindElements(By.XPath(".//span[@aria-label and not(@data-icon)]")))
                    {
                        string lbl = el.GetAttribute("aria-label") ?? "";
                        if (string.IsNullOrEmpty(lbl)) continue;
                        var m = System.Text.RegularExpressions.Regex.Match(lbl,
                            @"^(\d{1,2}:\d{2})\s*(ص|م|AM|PM|am|pm)?$");
                        if (m.Success)
                        {
                            // These sources hold no date, so the time is placed today, or
                            // yesterday if that would be in the future.
                            return ParseTimeToday(m.Groups[1].Value, m.Groups[2].Value);
                        }
                    }

                    // 3 — نص span يطابق نمط الوقت فقط
                    foreach (var el in msgElement.FindElements(By.XPath(".//span")))
                    {
                        string txt = el.Text?.Trim() ?? "";
                        if (IsTimeOnly(txt))
                        {
                            var m = System.Text.RegularExpressions.Regex.Match(txt,
                                @"(\d{1,2}:\d{2})\s*(ص|م|AM|PM|am|pm)?");
                            if (m.Success)
                            {
                                return ParseTimeToday(m.Groups[1].Value, m.Groups[2].Value);
                            }
                        }
                    }
                }
                catch (StaleElementReferenceException) { return DateTime.Now; }
                catch (Exception ex)
                {
                    Log("⚠️ ExtractMessageTime: " + ex.Message);
                }
                return DateTime.Now;
            }

            // ===== ExtractOriginalMessageTime =====
            private DateTime ExtractOriginalMessageTime(IWebElement msgElement)
            {
                // Finds the message's own timestamp, or DateTime.MinValue when none is found.
                // MinValue lets GetLastNMessagesFromDOM tell a missing time apart, whereas
                // ExtractMessageTime falls back to DateTime.Now.
                try
                {
                    // نصعد حتى 6 مستويات للعثور على معلومات الوقت داخل أي مستوى
                    var current = msgElement;
                    // The first pass checks the element itself and each pass then moves to its
                    // parent, so six passes cover the element and five ancestors. Reaching the
                    // top, or any lookup error, ends the walk.
                    for (int up = 0; up < 6; up++)
                    {
                        try
                        {
                            string preAttr = current.GetAttribute("data-pre-plain-text") ?? "";
                            if (!string.IsNullOrEmpty(preAttr))
                            {
                                var dt = ParsePrePlainText(preAttr);
                                if (dt != DateTime.MinValue) return dt;
                            }
                            current = current.FindElement(By.XPath("./parent::*"));
                        }
                        catch { break; }
                    }

                    // بحث في الهيكل الداخلي
                    var preEls = msgElement.FindElements(By.XPath(".//*[@data-pre-plain-text]"));
                    foreach (var el in preEls)
                    {
                        string preAttr = el.GetAttribute("data-pre-plain-text") ?? "";
                        if (string.IsNullOrEmpty(preAttr)) continue;
                        var dt = ParsePrePlainText(preAttr);
                        if (dt != DateTime.MinValue) return dt;
                    }

                    // aria-label على span
                    foreach (var el in msgElement.FindElements(By.XPath(".//span[@aria-label]")))
                    {
                        string lbl = el.GetAttribute("aria-label") ?? "";
                        // ParseTimeString accepts only a label that is a clock time, so other
                        // aria-labels give MinValue and are skipped.
                        var dt2 = ParseTimeString(lbl);
                        if (dt2 != DateTime.MinValue) return dt2;
                    }

                    // نص span يطابق نمط الوقت فقط
                    foreach (var el in msgElement.FindElements(By.XPath(".//span")))
                    {
                        string txt = el.Text?.Trim() ?? "";
                        if (!IsTimeOnly(txt)) continue;
                        var dt = ParseTimeString(txt);
                        if (dt != DateTime.MinValue) return dt;
                    }
                }
                catch (StaleElementReferenceException) { }
                catch (Exception ex)
                {
                    Log("⚠️ ExtractOriginalMessageTime: " + ex.Message);
                }
                return DateTime.MinValue;
            }

            // ===== ParseTimeString — strict time-only parse =====
            private DateTime ParseTimeString(string text)
            {
                // Reads a string that is only a clock time, with an optional Arabic or English
                // AM/PM marker. "12:05 ص" gives 00:05, "3:40 PM" gives 15:40, and a time with no
                // marker is taken as 24-hour. Anything else gives MinValue.
                if (string.IsNullOrEmpty(text)) return DateTime.MinValue;
                try
                {
                    text = text.Trim();
                    var m = System.Text.RegularExpressions.Regex.Match(text,
                        @"^(\d{1,2}:\d{2})\s*(ص|م|AM|PM|am|pm)?$");
                    if (!m.Success) return DateTime.MinValue;

                    int hh = int.Parse(m.Groups[1].Value.Split(':')[0]);
                    int mm = int.Parse(m.Groups[1].Value.Split(':')[1]);
                    string ampm = m.Groups[2].Value.Trim();
                    if (ampm == "م" || ampm.ToLower() == "pm") { if (hh != 12) hh += 12; }
                    else if (ampm == "ص" || ampm.ToLower() == "am") { if (hh == 12) hh = 0; }
                    var dt = DateTime.Today.AddHours(hh).AddMinutes(mm);
                    // A result more than two minutes ahead of now is moved back a day: at 00:30,
                    // "11:50 PM" becomes 23:50 yesterday. The two-minute slack keeps a slightly
                    // fast page clock from shifting today's messages.
                    if (dt > DateTime.Now.AddMinutes(2)) dt = dt.AddDays(-1);
                    return dt;
                }
                catch { return DateTime.MinValue; }
            }

            // ===== ParsePrePlainText =====
            private DateTime ParsePrePlainText(string pre)
            {
                // Same bracket pattern as in ExtractMessageTime but with a 2 to 4 digit year;
                // BuildDateTime expands a short year.
                try
                {
                    var m = System.Text.RegularExpressions.Regex.Match(pre,
                        @"\[(\d{1,2}:\d{2})\s*(ص|م|AM|PM|am|pm)?\s*,\s*(\d{1,2}/\d{1,2}/\d{2,4})\]");
                    if (!m.Success) return DateTime.MinValue;
                    string timeStr = m.Groups[1].Value;
                    string ampm = m.Groups[2].Value.Trim();
                    string dateStr = m.Groups[3].Value;
                    return BuildDateTime(dateStr, timeStr, ampm);
                }
                catch { return DateTime.MinValue; }
            }

            // ===== BuildDateTime from d/M/yyyy + time string + ampm =====
            private DateTime BuildDateTime(string dateStr, string timeStr, string ampm)
            {
                // Reads the date as day/month/year: 5/3/24 becomes day 5 of month 3 in 2024. An
                // impossible date such as 31/2 makes the constructor throw, and the catch returns
                // MinValue.
                try
                {
                    var p = dateStr.Split('/');
                    if (p.Length != 3) return DateTime.MinValue;
                    int d = int.Parse(p[0]), mo = int.Parse(p[1]), y = int.Parse(p[2]);
                    // A two-digit year is placed in the 2000s, so 24 becomes 2024.
                    if (y < 100) y += 2000;
                    var tp = timeStr.Split(':');
                    int hh = int.Parse(tp[0]), mm = int.Parse(tp[1]);
                    if (ampm == "م" || ampm.ToLower() == "pm") { if (hh != 12) hh += 12; }
                    else if (ampm == "ص" || ampm.ToLower() == "am") { if (hh == 12) hh = 0; }
                    return new DateTime(y, mo, d, hh, mm, 0);
                }
                catch { return DateTime.MinValue; }
            }

            // ===== GetLastNMessagesFromDOM — slim: reads visible DOM =====
            private List<(string Sender, string Text, DateTime Time)> GetLastNMessagesFromDOM(int n)
            {
                // Returns up to n recent messages from the open chat as sender, text and time,
                // oldest first in page order. OpenAndProcessSingleChat calls it with
                // CutoffMessageCount × 3.
                var result = new List<(string Sender, string Text, DateTime Time)>();
                try
                {
                    // 1) scroll لآخر العناصر
                    var scrollableArea = _driver.FindElements(
                        By.XPath("//div[@data-testid='conversation-panel-messages'] | //div[contains(@class,'scrollable-y-q')]"))
                        .FirstOrDefault();
                    if (scrollableArea != null)
                        _driver.ExecuteScript("arguments[0].scrollTop = arguments[0].scrollHeight;", scrollableArea);

                    // 2) انتظار قصير
                    for (int attempt = 0; attempt < 4; attempt++)
                    {
                        // The blocking sleeps add at most 4 × 80 = 320 ms, and the wait ends early
                        // once a message container exists.
                        Thread.Sleep(80);
                        if (_driver.FindElements(By.XPath("//div[contains(@data-testid,'msg-container')]")).Count > 0) break;
                    }

                    // 3) جلب العناصر
                    var msgs = _driver.FindElements(By.XPath(
                        "//div[contains(@data-testid,'msg-container')] | " +
                        "//div[contains(@class,'message-in') " +
                        "       or contains(@class,'message-out')]")).ToList();

                    if (msgs.Count == 0) return result;

                    // Keeps the tail: with 45 elements and n = 30 the first 15 are skipped; with
                    // fewer than n elements nothing is skipped.
                    var lastN = msgs.Skip(Math.Max(0, msgs.Count - n)).ToList();

                    foreach (var msg in lastN)
                    {
                        try
                        {
                            var sender = GetSenderType(msg);
                            var text = ExtractMessageText(msg);
                            if (string.IsNullOrWhiteSpace(text)) continue;
                            if (IsTimeOnly(text)) continue;

                            var time = ExtractOriginalMessageTime(msg);
                            // A missing time becomes one second after the previous kept message,
                            // e.g. 14:05:01 after 14:05:00, or one hour before now for the first
                            // one. This keeps the list in order for the comparison with the last
                            // reply time.
                            if (time == DateTime.MinValue)
                                time = result.Count > 0 ? result.Last().Time.AddSeconds(1) : DateTime.Now.AddHours(-1);

                            result.Add((sender, text, time));
                        }
                        catch (StaleElementReferenceException) { }
                        catch { }
                    }
                }
                catch (Exception ex)
                {
                    Log("⚠️ GetLastNMessages: " + ex.Message);
                }
                return result;
            }
            /// <summary>
            /// Places a clock time today, or yesterday when it would be more than two minutes
            /// ahead. Unlike ParseTimeString it returns DateTime.Now on bad input rather than
            /// MinValue.
            /// </summary>
            private DateTime ParseTimeToday(string timeStr, string ampm)
            {
                try
                {
                    var p = timeStr.Split(':');
                    int hh = int.Parse(p[0]), mm = int.Parse(p[1]);
                    if (ampm == "م" || ampm.ToLower() == "pm") { if (hh != 12) hh += 12; }
                    else if (ampm == "ص" || ampm.ToLower() == "am") { if (hh == 12) hh = 0; }
                    var baseDate = DateTime.Today;
                    var dt = new DateTime(baseDate.Year, baseDate.Month, baseDate.Day, hh, mm, 0);
                    if (dt > DateTime.Now.AddMinutes(2)) dt = dt.AddDays(-1);
                    return dt;
                }
                catch { return DateTime.Now; }
            }

            /// <summary>
            /// Builds a full date and time, day first, from the parts matched in
            /// ExtractMessageTime. There is no short-year handling because that pattern requires
            /// four digits; bad input gives MinValue.
            /// </summary>
            private DateTime ParseDateTime(string dateStr, string timeStr, string ampm)
            {
                try
                {
                    var parts = dateStr.Split('/');
                    if (parts.Length != 3) return DateTime.MinValue;
                    int day = int.Parse(parts[0]), month = int.Parse(parts[1]), year = int.Parse(parts[2]);

                    var tp = timeStr.Split(':');
                    int hh = int.Parse(tp[0]), mm = int.Parse(tp[1]);

                    if (ampm == "م" || ampm.ToLower() == "pm") { if (hh != 12) hh += 12; }
                    else if (ampm == "ص" || ampm.ToLower() == "am") { if (hh == 12) hh = 0; }

                    return new DateTime(year, month, day, hh, mm, 0);
                }
                catch { return DateTime.MinValue; }
            }


            /// <summary>
            /// Another time reader that parses the bracket with DateTime.TryParse, whose date order
            /// follows the current culture. Its fallback reads a short direction-marked span as a
            /// TimeSpan, moves it back a day if it lies in the future, and ends with DateTime.Now.
            /// </summary>
            private DateTime ExtractMessageTimeInternal(IWebElement msg)
            {
                // البحث في data-pre-plain-text أولاً إن وجد
                var copyable = msg.FindElements(By.XPath(".//div[contains(@class, 'copyable-text') and @data-pre-plain-text]")).FirstOrDefault();
                if (copyable != null)
                {
                    string prePlain = copyable.GetAttribute("data-pre-plain-text") ?? "";
                    var match = System.Text.RegularExpressions.Regex.Match(prePlain, @"\[(\d{1,2}:\d{2}),\s*(\d{1,2}/\d{1,2}/\d{4})\]");
                    if (match.Success)
                    {
                        string datePart = match.Groups[2].Value;
                        string timePart = match.Groups[1].Value;
                        DateTime dt;
                        if (DateTime.TryParse(datePart + " " + timePart, out dt))
                            return dt;
                    }
                }

                // البحث عن عنصر الوقت
                var timeElement = msg.FindElements(By.XPath(".//div[contains(@class, 'copyable-text')]//span[contains(@dir, 'auto')]")).LastOrDefault();
                if (timeElement == null)
                    timeElement = msg.FindElements(By.XPath(".//span[contains(@dir, 'auto') and string-length(text()) <= 8]")).LastOrDefault();

                if (timeElement != null)
                {
                    string rawTime = timeElement.Text.Trim();
                    TimeSpan ts;
                    if (TimeSpan.TryParse(rawTime, out ts))
                    {
                        DateTime dt = DateTime.Today.Add(ts);
                        if (dt > DateTime.Now) dt = dt.AddDays(-1);
                        return dt;
                    }
                }
                return DateTime.Now;
            }

            /// <summary>
            /// Strips everything but digits and plus, drops a leading plus, then drops leading
            /// zeros. 00201012345678 becomes 201012345678, and 01012345678 becomes 1012345678.
            /// Empty or null input gives an empty string.
            /// </summary>
            private string CleanPhoneNumber(string rawNumber)
            {
                if (string.IsNullOrEmpty(rawNumber)) return "";

                try
                {
                    // إزالة جميع الأحرف غير الأرقام
                    string cleaned = Regex.Replace(rawNumber, @"[^\d+]", "");

                    // إزالة علامة + من البداية
                    if (cleaned.StartsWith("+"))
                        cleaned = cleaned.Substring(1);

                    // إزالة الأصفار من البداية
                    cleaned = cleaned.TrimStart('0');

                    return cleaned;
                }
                catch
                {
                    return rawNumber;
                }
            }

            /// <summary>
            /// استخراج بيانات المحادثة (يعالج العناصر الخادعة)
            /// </summary>
            private ChatPreview ExtractChatPreview(IWebElement chatElement)
            {
                // Builds a preview from one chat row: name, phone when the name is a number, last
                // message text, who sent it and its status, and an unread marker. LastMessageTime
                // is not set, so it keeps its default of DateTime.MinValue. Any exception returns
                // null.
                var preview = new ChatPreview();

                try
                {
                    // =========================
                    // 1️⃣ الاسم (أولوية للعنصر المرئي فقط)
                    // =========================
                    string name = null;

                    // Spans whose class mentions time are excluded so the timestamp in the row is
                    // not taken for the name.
                    var nameSpans = chatElement.FindElements(By.XPath(".//span[@dir='auto' and not(contains(@class,'time'))]"));

                    foreach (var s in nameSpans)
                    {
                        string t = s.Text?.Trim();

                        // The first span that is not a clock time and is longer than one character
                        // wins.
                        if (!string.IsNullOrEmpty(t) && !IsTimeOnly(t) && t.Length > 1)
                        {
                            name = t;
                            break;
                        }
                    }

                    // fallback لو مفيش
                    if (string.IsNullOrEmpty(name))
                    {
                        // When no span gave a name, the row's aria-label and then its title are
                        // tried.
                        var label = chatElement.GetAttribute("aria-label")?.Trim();
                        if (!string.IsNullOrEmpty(label) && !IsTimeOnly(label))
                            name = label;
                    }

                    if (string.IsNullOrEmpty(name))
                    {
                        var title = chatElement.GetAttribute("title")?.Trim();
                        if (!string.IsNullOrEmpty(title) && !IsTimeOnly(title))
                            name = title;
                    }

                    // تجاهل العناصر الخادعة (الوقت)
                    if (!string.IsNullOrEmpty(name) && IsTimeOnly(name))
                        name = null;

                    // A row with no usable name gets the placeholder that later filters treat as
                    // unknown.
                    preview.ContactName = name ?? "غير معروف";

                    // =========================
                    // 🔥 استخراج الرقم لو الاسم عبارة عن رقم
                    // =========================
                    if (!string.IsNullOrEmpty(preview.ContactName) && string.IsNullOrEmpty(preview.PhoneNumber))
                    {
                        // A fresh preview has no phone yet, so the name alone decides. A name such
                        // as +20 101 234 5678 cleans to 201012345678, which is 10 to 13 digits,
                        // and becomes the phone number.
                        string cleaned = Regex.Replace(preview.ContactName, @"[\u2066\u2069\s\+\-\(\)]", "");

                        if (Regex.IsMatch(cleaned, @"^\d{10,13}$"))
                        {
                            preview.PhoneNumber = CleanPhoneNumber(cleaned);
                        }
                    }

                    // =========================
                    // 2️⃣ آخر رسالة
                    // =========================
                    var lastMsgEl = chatElement.FindElements(By.XPath(
                        ".//span[@data-testid='last-msg'] | .//span[contains(@class,'_11JPr')]"))
                        .FirstOrDefault();

                    // An empty string, not null, when the row shows no last message.
                    preview.LastMessagePreview = lastMsgEl?.Text?.Trim() ?? "";

                    // =========================
                    // 3️⃣ المرسل + الحالة
                    // =========================
                    var statusIcons = chatElement.FindElements(By.XPath(
                        ".//span[contains(@data-icon,'msg-') or contains(@data-icon,'status-')]"));

                    // Any delivery-status icon in the row means the last message is the account's
                    // own; a row without one is taken as a customer message.
                    if (statusIcons.Count > 0)
                    {
                        preview.LastSender = "me";

                        string statusIcon = statusIcons.First().GetAttribute("data-icon") ?? "";

                        // The order matters because each later name is contained in the earlier
                        // ones: msg-dblcheck-ack gives read, msg-dblcheck gives delivered,
                        // msg-check gives sent, and a status icon without check gives unknown.
                        preview.MessageStatus =
                            statusIcon.Contains("dblcheck-ack") ? "read" :
                            statusIcon.Contains("dblcheck") ? "delivered" :
                            statusIcon.Contains("check") ? "sent" :
                            "unknown";
                    }
                    else
                    {
                        // Without a status icon the status is "received", which GetStatusIcon
                        // shows as an inbox.
                        preview.LastSender = "customer";
                        preview.MessageStatus = "received";
                    }

                    // =========================
                    // 4️⃣ غير مقروءة
                    // =========================
                    preview.HasUnread = chatElement.FindElements(By.XPath(
                        ".//span[@data-icon='unread'] | .//*[contains(@class,'unread')]")).Any();
                }
                catch (Exception ex)
                {
                    // A row that fails is reported by the caller as a null preview and skipped.
                    Log($"⚠️ ExtractChatPreview: {ex.Message}");
                    return null;
                }

                return preview;
            }

            /// <summary>
            /// تحليل حالة المحادثة
            /// </summary>
            private void AnalyzeChatStatus(ChatPreview preview)
            {
                // Keys the chat by phone when known, otherwise by name, then refreshes its last
                // reply time, its snapshot and its place in the active list.
                string chatId = !string.IsNullOrEmpty(preview.PhoneNumber) ? preview.PhoneNumber : preview.ContactName;

                DateTime lastReplyTime = DateTime.MinValue;
                // The last reply time is looked up only when a phone is known; otherwise MinValue
                // is stored.
                if (_dbHelper != null && !string.IsNullOrEmpty(preview.PhoneNumber))
                    lastReplyTime = _dbHelper.GetLastReplyTime(preview.PhoneNumber);

                // The stored value is overwritten on every scan, including with MinValue when no
                // phone is known.
                if (!_lastReplyTimes.ContainsKey(chatId))
                    _lastReplyTimes.Add(chatId, lastReplyTime);
                else
                    _lastReplyTimes[chatId] = lastReplyTime;

                // تحديث أو إنشاء لقطة محادثة
                if (!_chatSnapshots.ContainsKey(chatId))
                {
                    ChatSnapshot snapshot = new ChatSnapshot
                    {
                        PhoneNumber = preview.PhoneNumber,
                        ContactName = preview.ContactName,
                        LastMessage = preview.LastMessagePreview,
                        LastSender = preview.LastSender,
                        LastMessageTime = preview.LastMessageTime,
                        LastScanTime = DateTime.Now,
                        HasUnread = preview.HasUnread,
                        LastReplyTime = lastReplyTime,
                        LastProcessedMessageTime = DateTime.MinValue,
                        MessageStatus = preview.MessageStatus
                    };
                    _chatSnapshots.Add(chatId, snapshot);
                }
                else
                {
                    // An existing snapshot keeps its name, phone, reply time and processed-message
                    // time; only the fields read from the list row are refreshed, and LastScanTime
                    // is reset to now.
                    ChatSnapshot snapshot = _chatSnapshots[chatId];
                    snapshot.LastMessage = preview.LastMessagePreview;
                    snapshot.LastSender = preview.LastSender;
                    snapshot.LastMessageTime = preview.LastMessageTime;
                    snapshot.LastScanTime = DateTime.Now;
                    snapshot.HasUnread = preview.HasUnread;
                    snapshot.MessageStatus = preview.MessageStatus;
                }

                // تحديث القائمة النشطة
                if (preview.LastSender == "customer" || preview.HasUnread)
                {
                    // A chat is active while its last message came from the customer or it shows
                    // unread; otherwise it is removed so ProcessActiveChatsAsync will not open it.
                    if (!_activeChatIds.Contains(chatId))
                    {
                        _activeChatIds.Add(chatId);
                        Log($"   ➕ إضافة للنشطة: {preview.ContactName} (رقم: {preview.PhoneNumber ?? "غير معروف"})");
                    }
                }
                else
                {
                    if (_activeChatIds.Contains(chatId))
                    {
                        _activeChatIds.Remove(chatId);
                        Log($"   ➖ إزالة من النشطة: {preview.ContactName} (آخر رسالة مني)");
                    }
                }
            }



            /// <summary>
            /// الخطوة 2: التعرف على آخر محادثة فيها "غير مقروء"
            /// </summary>
            private async Task<List<ChatPreview>> Step2_GetUnreadChatsAsync(CancellationToken cancellationToken = default)
            {
                // Reads every visible chat row and returns previews for those with a name or
                // phone, all marked HasUnread. It does not click the unread filter itself:
                // ManualScanUnreadAsync clicks it first, while ProcessFirstUnreadChatAsync calls
                // this through GetUnreadChatsAsync without doing so.
                Log("📋 جلب المحادثات غير المقروءة...");

                List<ChatPreview> chatPreviews = new List<ChatPreview>();

                try
                {
                    // ✅ فحص سريع للعناصر الظاهرة (150ms × 10 = 1.5 ثانية أقصى)
                    List<IWebElement> chatElements = null;
                    for (int attempt = 0; attempt < 10; attempt++)
                    {
                        chatElements = _driver.FindElements(By.XPath("//div[@role='row']")).ToList();
                        if (chatElements.Count > 0) break;
                        await Task.Delay(150, cancellationToken);
                    }

                    // After ten empty polls the list is treated as having no chats.
                    if (chatElements == null || chatElements.Count == 0)
                    {
                        Log("ℹ️ لا توجد محادثات ظاهرة");
                        return chatPreviews;
                    }

                    Log($"  عدد الظاهرة: {chatElements.Count}");

                    for (int i = 0; i < chatElements.Count; i++)
                    {
                        // Checked once per row so a long list can be cancelled between rows.
                        cancellationToken.ThrowIfCancellationRequested();
                        try
                        {
                            var preview = ExtractChatPreview(chatElements[i]);
                            if (preview == null) continue;

                            // A name that is only a clock time means the row's timestamp was read
                            // as its name, so the row is skipped.
                            if (IsTimeOnly(preview.ContactName))
                            {
                                Log($"  ⏭️ تخطي (بدون اسم ورقم)");
                                continue;
                            }

                            // The placeholder name is kept only when a phone number was found in
                            // it.
                            if (string.IsNullOrEmpty(preview.ContactName) || preview.ContactName == "غير معروف")
                            {
                                if (string.IsNullOrEmpty(preview.PhoneNumber))
                                {
                                    Log($"  ⏭️ تخطي (بدون اسم ورقم)");
                                    continue;
                                }
                            }

                            preview.HasUnread = true;

                            // A known name without a phone is looked up in the database, saving a
                            // profile open later.
                            if (string.IsNullOrEmpty(preview.PhoneNumber) && !string.IsNullOrEmpty(preview.ContactName) && preview.ContactName != "غير معروف")
                            {
                                string cachedPhone = _dbHelper?.GetPhoneNumberByName(preview.ContactName);
                                if (!string.IsNullOrEmpty(cachedPhone))
                                {
                                    preview.PhoneNumber = cachedPhone;
                                    Log($"  📞 رقم من DB: {preview.ContactName} → {cachedPhone}");
                                }
                            }

                            chatPreviews.Add(preview);
                            Log($"  ✅ {i + 1}. {preview.ContactName}" +
                                (string.IsNullOrEmpty(preview.PhoneNumber) ? "" : $" ({preview.PhoneNumber})"));
                        }
                        catch (StaleElementReferenceException)
                        {
                            // إعادة جلب القائمة وإعادة المحاولة لنفس العنصر
                            chatElements = _driver.FindElements(By.XPath("//div[@role='row']")).ToList();
                            // The decrement undoes the loop's increment, so the same index is read
                            // from the fresh list; the loop bound follows the new list's count.
                            i--;
                            await Task.Delay(50, cancellationToken);
                        }
                        catch (Exception ex)
                        {
                            Log($"  ⚠️ {i + 1}: {ex.Message}");
                        }
                    }

                    Log($"✅ صالح للمعالجة: {chatPreviews.Count} من {chatElements.Count}");
                }
                catch (OperationCanceledException) { throw; }
                catch (Exception ex)
                {
                    Log($"❌ Step2_GetUnreadChatsAsync: {ex.Message}");
                }

                return chatPreviews;
            }

            /// <summary>
            /// فتح محادثة واحدة ومعالجة الرسائل الجديدة
            /// </summary>
            private async Task<int> OpenAndProcessSingleChat(ChatSnapshot snapshot, bool isManualScan = false, CancellationToken cancellationToken = default)
            {
                // Opens one chat by name, waits for it to load, finds its phone, reads recent
                // messages, and hands customer messages newer than the account's last message to
                // AddNewMessageAsync. Returns how many were handed over. IsProcessing marks the
                // snapshot busy, and every exit after it is set clears it.
                try
                {
                    if (!AutoReplyEnabled)
                    {
                        Log($"  ⏭️ الرد التلقائي معطل – تخطي محادثة {snapshot.ContactName}");
                        return 0;
                    }

                    // A missing name, or a name that is only a clock time, cannot be found in the
                    // list.
                    if (string.IsNullOrEmpty(snapshot.ContactName) || IsTimeOnly(snapshot.ContactName))
                    {
                        Log($"  ⛔ تخطي — اسم غير صالح: '{snapshot.ContactName}'");
                        return 0;
                    }

                    // تخطي إذا تم فحص المحادثة مؤخراً
                    if (!isManualScan && snapshot.LastScanTime != DateTime.MinValue)
                    {
                        // For non-manual callers, a snapshot scanned under 60 seconds ago is
                        // skipped, e.g. 45 seconds. Snapshots created by AnalyzeChatStatus,
                        // PerformQuickScanAsync and Step3 start with LastScanTime set to now, so
                        // they are skipped here for their first minute.
                        var ago = (DateTime.Now - snapshot.LastScanTime).TotalSeconds;
                        if (ago < 60)
                        {
                            Log($"  ⏭️ تخطي {snapshot.ContactName} — فُحصت منذ {ago:F0}ث");
                            return 0;
                        }
                    }

                    // A busy flag older than five minutes is treated as left over and cleared, and
                    // the chat is processed.
                    if (snapshot.IsProcessing)
                    {
                        if ((DateTime.Now - snapshot.ProcessingStartTime).TotalMinutes > 5)
                            snapshot.IsProcessing = false;
                        else
                        {
                            Log($"  ⏭️ {snapshot.ContactName} قيد المعالجة");
                            return 0;
                        }
                    }

                    snapshot.IsProcessing = true;
                    snapshot.ProcessingStartTime = DateTime.Now;
                    // Taken before the phone may be filled in, so UpdateSnapshotKeys can move
                    // entries stored under the name.
                    var oldKey = snapshot.ContactName;

                    // === فتح المحادثة (3 محاولات) ===
                    bool chatOpened = false;
                    // Each attempt runs the full FindChatElementByName search, which alone can
                    // take about nine seconds when the chat is missing.
                    for (int attempt = 1; attempt <= 3; attempt++)
                    {
                        try
                        {
                            var el = await FindChatElementByName(snapshot.ContactName);
                            if (el == null)
                            {
                                // On the last attempt the busy flag is cleared and 0 returned
                                // without opening anything.
                                if (attempt == 3) { snapshot.IsProcessing = false; return 0; }
                                await Task.Delay(2000, cancellationToken);
                                continue;
                            }

                            ((IJavaScriptExecutor)_driver).ExecuteScript(
                                "arguments[0].scrollIntoView({behavior:'smooth',block:'center'});", el);
                            await Task.Delay(_settings.QuickWaitMilliseconds, cancellationToken);
                            // Popups are closed just before the click so an overlay does not
                            // intercept it.
                            await CloseAnyPopupAsync();
                            el.Click();
                            chatOpened = true;
                            break;
                        }
                        catch (ElementClickInterceptedException)
                        {
                            Log($"  ⚠️ نقر مرفوض (محاولة {attempt})");
                            await CloseAnyPopupAsync();
                            await Task.Delay(1000, cancellationToken);
                        }
                        catch (StaleElementReferenceException)
                        {
                            await Task.Delay(1000, cancellationToken);
                        }
                        catch (Exception ex)
                        {
                            Log($"  ❌ فتح محاولة {attempt}: {ex.Message}");
                            if (attempt == 3) { snapshot.IsProcessing = false; return 0; }
                            // A general failure waits the configured open delay before the next
                            // attempt.
                            await Task.Delay(_settings.OpenChatDelaySeconds * 1000, cancellationToken);
                        }
                    }

                    if (!chatOpened) { snapshot.IsProcessing = false; return 0; }

                    // === بعد فتح المحادثة ===
                    snapshot.IsOpened = true;
                    snapshot.LastOpenTime = DateTime.Now;
                    snapshot.OpenCount++;

                    // A fixed delay, then up to 15 seconds of polling; a chat that never shows its
                    // input, messages or header image gives 0.
                    await Task.Delay(_settings.OpenChatDelaySeconds * 1000, cancellationToken);
                    if (!await WaitForChatToLoad(_driver, 15)) { snapshot.IsProcessing = false; return 0; }

                    // === استخراج الرقم (مرة واحدة فقط) ===
                    if (string.IsNullOrEmpty(snapshot.PhoneNumber))
                    {
                        // A phone saved earlier for this name is used first, avoiding a profile
                        // open.
                        var dbP = _dbHelper?.GetPhoneNumberByName(snapshot.ContactName);
                        if (!string.IsNullOrEmpty(dbP))
                        {
                            snapshot.PhoneNumber = dbP;
                            Log($"  ✅ رقم من DB: {dbP}");
                        }
                        else if (snapshot.LastProfileOpenTime == DateTime.MinValue ||
                                 (DateTime.Now - snapshot.LastProfileOpenTime).TotalMinutes > 30)
                        {
                            // The profile is opened at most once per 30 minutes per snapshot.
                            // LastProfileOpenTime is set even when no phone was found, so a failed
                            // lookup waits 30 minutes before the next try.
                            var c = await ExtractContactFromProfile(_driver);
                            snapshot.LastProfileOpenTime = DateTime.Now;
                            if (c?.PhoneNumber != null)
                            {
                                snapshot.PhoneNumber = c.PhoneNumber;
                                // The name-to-phone link is stored so later scans find the phone
                                // in the database.
                                _dbHelper?.SavePhoneNumber(snapshot.ContactName, c.PhoneNumber);
                                _dbHelper?.UpdateScanTracking(c.PhoneNumber, snapshot.ContactName, DateTime.Now, true);
                                Log($"  ✅ رقم من البروفايل: {c.PhoneNumber}");
                            }
                        }
                    }

                    // Once a phone is known, state stored under the name moves to the phone key.
                    UpdateSnapshotKeys(snapshot, oldKey);

                    // === قراءة الرسائل من DOM ===
                    var messages = GetLastNMessagesFromDOM(_settings.CutoffMessageCount * 3);

                    // No readable messages: the scan time is recorded and the view goes back to
                    // the list.
                    if (messages.Count == 0)
                    {
                        Log($"  ⚠️ لا رسائل في DOM");
                        snapshot.LastScanTime = DateTime.Now;
                        snapshot.IsProcessing = false;
                        await ReturnToListQuickAsync(cancellationToken);
                        return 0;
                    }

                    // === آخر رسالة أرسلتها أو وقت الرد السابق ===
                    DateTime lastMyMessageTime = DateTime.MinValue;
                    // Walking from the newest message back finds the account's latest message
                    // first.
                    for (int i = messages.Count - 1; i >= 0; i--)
                    {
                        if (messages[i].Sender == "me" && !string.IsNullOrEmpty(messages[i].Text))
                        {
                            lastMyMessageTime = messages[i].Time;
                            Log($"  📤 آخر ردي: \"{messages[i].Text}\" [{messages[i].Time:HH:mm:ss}]");
                            break;
                        }
                    }

                    // إذا ما لقينا رسالة مني في DOM، استخدم آخر ردي المسجل
                    if (lastMyMessageTime == DateTime.MinValue)
                    {
                        // When no message of the account is on screen, the snapshot's reply time
                        // is used, then the database's; with neither, every customer message
                        // counts as new.
                        if (snapshot.LastReplyTime != DateTime.MinValue)
                        {
                            lastMyMessageTime = snapshot.LastReplyTime;
                            Log($"  📤 آخر ردي من snapshot: [{lastMyMessageTime:HH:mm:ss}]");
                        }
                        else if (!string.IsNullOrEmpty(snapshot.PhoneNumber))
                        {
                            lastMyMessageTime = _dbHelper?.GetLastReplyTime(snapshot.PhoneNumber) ?? DateTime.MinValue;
                            if (lastMyMessageTime != DateTime.MinValue)
                            {
                                snapshot.LastReplyTime = lastMyMessageTime;
                                Log($"  📤 آخر ردي من DB: [{lastMyMessageTime:HH:mm:ss}]");
                            }
                        }
                    }

                    // Only for the log line; the filter below applies the same time test plus text
                    // checks.
                    int custCount = messages.Count(m => m.Sender == "customer" && m.Time > lastMyMessageTime);
                    Log($"  📊 آخر ردي=[{lastMyMessageTime:HH:mm}] | جديد={custCount}");

                    // === تصفية وترتيب ===
                    var newMsgs = messages
                        .Where(m => m.Sender == "customer" && !string.IsNullOrEmpty(m.Text) &&
                                    !IsTimeOnly(m.Text) && m.Text.Length > 1 && m.Time > lastMyMessageTime)
                        .OrderBy(m => m.Time).ToList();

                    // === فحص التكرار ===
                    var toAdd = new List<(string Sender, string Text, DateTime Time)>();
                    // Each candidate is checked against the database queue by phone, text and time
                    // cut to whole seconds, e.g. 14:05:01.734 becomes 14:05:01. A chat with no
                    // phone is checked with an empty phone string.
                    foreach (var m in newMsgs)
                    {
                        var normTime = NormalizeTime(m.Time);
                        if (!(_dbHelper?.IsMessageInQueue(snapshot.PhoneNumber ?? "", m.Text, normTime) ?? false))
                            toAdd.Add(m);
                        else
                            Log($"  ⏭️ موجود في DB: \"{m.Text}\" [{normTime:HH:mm:ss}]");
                    }

                    // === إضافة ===
                    int added = 0;
                    // Added one by one in time order; the contact name is passed as the sender.
                    foreach (var m in toAdd)
                    {
                        await AddNewMessageAsync(snapshot.ContactName, snapshot.PhoneNumber, m.Text, m.Time);
                        added++;
                    }

                    if (added > 0)
                    {
                        Log($"  ✅ أُضيف {added} رسالة");
                        // toAdd is in time order, so its last item is also the newest.
                        snapshot.LastMessage = toAdd.Last().Text;
                        snapshot.LastMessageTime = toAdd.Last().Time;

                        var lastNew = toAdd.Max(m => m.Time);
                        snapshot.LastProcessedMessageTime = lastNew;
                        if (!string.IsNullOrEmpty(snapshot.PhoneNumber))
                            _dbHelper?.UpdateLastProcessedMessageTime(snapshot.PhoneNumber, lastNew);
                    }
                    else
                    {
                        Log($"  ℹ️ لا جديد");
                    }

                    // تحديث LastProcessedMessageTime دائماً
                    if (newMsgs.Any())
                    {
                        // The high-water mark also moves when every new message was already in the
                        // database, so those messages stay behind it.
                        var maxNew = newMsgs.Max(m => m.Time);
                        if (maxNew > snapshot.LastProcessedMessageTime)
                        {
                            snapshot.LastProcessedMessageTime = maxNew;
                            if (!string.IsNullOrEmpty(snapshot.PhoneNumber))
                                _dbHelper?.UpdateLastProcessedMessageTime(snapshot.PhoneNumber, maxNew);
                        }
                    }

                    snapshot.LastScanTime = DateTime.Now;
                    snapshot.IsProcessing = false;
                    await ReturnToListQuickAsync(cancellationToken);
                    return added;
                }
                catch (OperationCanceledException)
                {
                    // Cancellation clears the busy flag and rethrows without going back to the
                    // list.
                    if (snapshot != null) snapshot.IsProcessing = false;
                    throw;
                }
                catch (Exception ex)
                {
                    Log($"  ❌ OpenAndProcessSingleChat: {ex.Message}");
                    if (snapshot != null) snapshot.IsProcessing = false;
                    // After an error the view is returned to the list, and any failure doing so is
                    // ignored.
                    try { await ReturnToListQuickAsync(cancellationToken); } catch { }
                    return 0;
                }

            }


            /// <summary>
            /// Moves state stored under the name key to the phone key in all four collections. The
            /// snapshot moves only when the phone key is free; the open and reply times overwrite
            /// any value under the phone key; an active id is removed and appended, so it moves to
            /// the end of the list.
            /// </summary>
            private void UpdateSnapshotKeys(ChatSnapshot snapshot, string oldKey)
            {
                var newKey = snapshot.PhoneNumber;
                if (string.IsNullOrEmpty(newKey) || oldKey == newKey) return;

                if (_chatSnapshots.ContainsKey(oldKey) && !_chatSnapshots.ContainsKey(newKey))
                {
                    _chatSnapshots[newKey] = snapshot;
                    _chatSnapshots.Remove(oldKey);
                }
                if (_lastOpenTime.ContainsKey(oldKey))
                {
                    _lastOpenTime[newKey] = _lastOpenTime[oldKey];
                    _lastOpenTime.Remove(oldKey);
                }
                if (_lastReplyTimes.ContainsKey(oldKey))
                {
                    _lastReplyTimes[newKey] = _lastReplyTimes[oldKey];
                    _lastReplyTimes.Remove(oldKey);
                }
                if (_activeChatIds.Contains(oldKey))
                {
                    _activeChatIds.Remove(oldKey);
                    _activeChatIds.Add(newKey);
                }
                Log($"  🔁 مفتاح: '{oldKey}' → '{newKey}'");
            }

            /// <summary>
            /// توحيد الوقت بدون ملي ثانية — لتفادي تكرار الرسائل المنسوخة
            /// </summary>
            private DateTime NormalizeTime(DateTime dt)
            {
                // Drops milliseconds and smaller ticks, so two readings of the same message a few
                // milliseconds apart compare equal. The result has DateTimeKind.Unspecified.
                return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);
            }

            public async Task<int> ProcessFirstUnreadChatAsync(CancellationToken cancellationToken = default)
            {
                // Opens the first visible chat that has a name or phone and was not opened in the
                // last 30 seconds, processes it as a manual scan, and returns how many new
                // messages it queued. The finally block records the open time and goes back to the
                // chat list even if processing throws.
                if (!AutoReplyEnabled)
                {
                    Log("⏭️ الرد التلقائي معطل – لن يتم فحص المحادثات غير المقروءة.");
                    return 0;
                }

                // This does not click the unread filter, so the rows are whatever the list is
                // showing now.
                var unreadChats = await GetUnreadChatsAsync(cancellationToken);
                if (unreadChats.Count == 0) return 0;

                ChatPreview chatToProcess = null;
                foreach (var c in unreadChats)
                {
                    // Rows whose name is a clock time, and placeholder rows without a phone, are
                    // skipped.
                    if (IsTimeOnly(c.ContactName)) continue;
                    if (c.ContactName == "غير معروف" && string.IsNullOrEmpty(c.PhoneNumber)) continue;

                    string chatId = !string.IsNullOrEmpty(c.PhoneNumber) ? c.PhoneNumber : c.ContactName;
                    if (_lastOpenTime.ContainsKey(chatId))
                    {
                        // Any chat opened less than 30 seconds ago, by this method or a manual
                        // scan, is passed over.
                        if ((DateTime.Now - _lastOpenTime[chatId]).TotalSeconds < 30)
                        {
                            Log($"  ⏭️ تخطي {c.ContactName} — فُتحت مؤخراً");
                            continue;
                        }
                    }
                    chatToProcess = c;
                    break;
                }

                if (chatToProcess == null)
                {
                    Log("ℹ️ لا توجد محادثات صالحة للمعالجة");
                    return 0;
                }

                string chatId2 = !string.IsNullOrEmpty(chatToProcess.PhoneNumber) ? chatToProcess.PhoneNumber : chatToProcess.ContactName;
                // A new snapshot starts with LastScanTime at MinValue, so the 60-second skip
                // cannot block it even if a caller passed isManualScan false.
                if (!_chatSnapshots.ContainsKey(chatId2))
                {
                    _chatSnapshots[chatId2] = new ChatSnapshot
                    {
                        PhoneNumber = chatToProcess.PhoneNumber,
                        ContactName = chatToProcess.ContactName,
                        LastMessage = chatToProcess.LastMessagePreview,
                        LastSender = chatToProcess.LastSender,
                        LastMessageTime = chatToProcess.LastMessageTime,
                        LastScanTime = DateTime.MinValue,
                        HasUnread = true,
                        LastReplyTime = DateTime.MinValue,
                        LastProcessedMessageTime = DateTime.MinValue,
                        MessageStatus = chatToProcess.MessageStatus,
                        LastProfileOpenTime = DateTime.MinValue
                    };
                }
                else { _chatSnapshots[chatId2].HasUnread = true; }

                int newMessages = 0;
                // Held here: once the phone is found the snapshot moves to the phone key
                // (UpdateSnapshotKeys), so chatId2 no longer finds it.
                var snapshot2 = _chatSnapshots[chatId2];
                try
                {
                    Log($"\n  🔍 فتح: {chatToProcess.ContactName}");
                    // Passed as a manual scan, so the recently-scanned skip is not applied.
                    newMessages = await OpenAndProcessSingleChat(snapshot2, true, cancellationToken);
                }
                finally
                {
                    // The open time is stored under the phone when one was found, and the old name
                    // entry is removed.
                    string finalKey = !string.IsNullOrEmpty(snapshot2.PhoneNumber)
                        ? snapshot2.PhoneNumber : chatId2;
                    _lastOpenTime[finalKey] = DateTime.Now;
                    if (finalKey != chatId2 && _lastOpenTime.ContainsKey(chatId2)) _lastOpenTime.Remove(chatId2);

                    try
                    {
                        // A reload is used only when going back without one fails.
                        await EnsureMainChatListWithoutReloadAsync(cancellationToken);
                    }
                    catch
                    {
                        await EnsureMainChatListAsync(cancellationToken);
                    }
                }

                return newMessages;
            }


            // ✅ ManualScanUnreadAsync — نفس منطق زر "الفحص الشامل" بالضبط
            public async Task<(int processedChats, int newMessages)> ManualScanUnreadAsync(CancellationToken cancellationToken = default)
            {
                // A second manual scan while one runs returns (0, 0) at once instead of waiting.
                if (!await _manualScanSemaphore.WaitAsync(0))
                {
                    Log("⏭️ فحص يدوي آخر قيد التشغيل");
                    return (0, 0);
                }

                try
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    Log("🚀 بدء الفحص اليدوي...");

                    // Starts from the main list so the unread filter can be found and clicked.
                    await EnsureMainChatListWithoutReloadAsync(cancellationToken);

                    // False means the filter button was not found; nothing is processed and the
                    // All tab is not restored.
                    if (!await ClickUnreadTabAsync(cancellationToken))
                    {
                        Log("❌ لم نجد زر 'غير مقروءة'");
                        return (0, 0);
                    }

                    // ✅ جلب كل العناصر الظاهرة (بدون تحميل صور — أسرع)
                    var unreadChats = await Step2_GetUnreadChatsAsync(cancellationToken);

                    if (unreadChats.Count == 0)
                    {
                        Log("ℹ️ لا توجد محادثات غير مقروءة");
                        // The list is switched back to All before returning, so the next scan
                        // starts unfiltered.
                        await Step1_ClickAllTabOnlyAsync(cancellationToken);
                        return (0, 0);
                    }

                    Log($"📋 {unreadChats.Count} محادثة غير مقروءة");

                    int processedChats = 0;
                    int totalNewMessages = 0;

                    // Rows that fail the name or recent-open checks are skipped, but the first row
                    // that passes ends the loop either way, so at most one chat is opened per
                    // manual scan.
                    foreach (var chat in unreadChats)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        string chatId = !string.IsNullOrEmpty(chat.PhoneNumber) ? chat.PhoneNumber : chat.ContactName;

                        if (IsTimeOnly(chat.ContactName))
                        {
                            Log($"  ⏭️ تخطي: اسم غير صالح '{chat.ContactName}'");
                            continue;
                        }
                        if (chat.ContactName == "غير معروف" && string.IsNullOrEmpty(chat.PhoneNumber))
                        {
                            Log($"  ⏭️ تخطي: لا اسم ولا رقم");
                            continue;
                        }

                        if (_lastOpenTime.ContainsKey(chatId))
                        {
                            if ((DateTime.Now - _lastOpenTime[chatId]).TotalSeconds < 30)
                            {
                                Log($"  ⏭️ تخطي {chat.ContactName} — فُتحت مؤخراً");
                                continue;
                            }
                        }

                        if (!_chatSnapshots.ContainsKey(chatId))
                        {
                            _chatSnapshots[chatId] = new ChatSnapshot
                            {
                                PhoneNumber = chat.PhoneNumber,
                                ContactName = chat.ContactName,
                                LastMessage = chat.LastMessagePreview,
                                LastSender = chat.LastSender,
                                LastMessageTime = chat.LastMessageTime,
                                LastScanTime = DateTime.MinValue,
                                HasUnread = true,
                                LastReplyTime = DateTime.MinValue,
                                LastProcessedMessageTime = DateTime.MinValue,
                                MessageStatus = chat.MessageStatus,
                                LastProfileOpenTime = DateTime.MinValue
                            };
                        }
                        else { _chatSnapshots[chatId].HasUnread = true; }

                        Log($"\n  🔍 فتح: {chat.ContactName}");
                        // Held here: the snapshot may move to the phone key while the chat is open.
                        var openedSnapshot = _chatSnapshots[chatId];
                        // Passed as a manual scan so the 60-second skip does not apply; the count
                        // returned drives the result tuple.
                        int foundMessages = await OpenAndProcessSingleChat(openedSnapshot, true, cancellationToken);

                        string key = !string.IsNullOrEmpty(openedSnapshot.PhoneNumber)
                            ? openedSnapshot.PhoneNumber : chatId;
                        // The open time is stored under the phone when one was found, and the old
                        // name entry is removed.
                        _lastOpenTime[key] = DateTime.Now;
                        if (key != chatId && _lastOpenTime.ContainsKey(chatId)) _lastOpenTime.Remove(chatId);

                        if (foundMessages <= 0)
                        {
                            // ✅ محادثة بدون رسائل جديدة — توقف فوراً (عناصر مرتبة)
                            break;
                        }

                        processedChats++;
                        totalNewMessages += foundMessages;
                        break; // أمان: معالجة محادثة واحدة فقط أثناء الفحص اليدوي
                    }

                    // Restores the All filter after the single chat has been handled.
                    await Step1_ClickAllTabOnlyAsync(cancellationToken);
                    Log($"\n📊 الفحص: {processedChats} محادثة | {totalNewMessages} رسالة");
                    return (processedChats, totalNewMessages);
                }
                finally
                {
                    // Released in finally, so cancellation or an error still frees the next manual
                    // scan.
                    _manualScanSemaphore.Release();
                }
            }



            /// <summary>
            /// Keeps digits only, takes the last 11 if there are more, and requires the 01 mobile
            /// prefix. 201012345678 becomes 01012345678 and passes; +20 10 1234 5678 passes the
            /// same way; a 10-digit 1012345678 fails.
            /// </summary>
            private bool IsValidEgyptianNumber(string number)
            {
                if (string.IsNullOrEmpty(number)) return false;
                string digits = Regex.Replace(number, @"[^\d]", "");
                if (digits.Length > 11) digits = digits.Substring(digits.Length - 11);
                return digits.Length == 11 && digits.StartsWith("01");
            }

            /// <summary>
            /// الخطوة 3: فتح كل محادثة واحدة تلو الأخرى ومعالجة الرسائل الجديدة
            /// </summary>
            private async Task<(int processedChats, int newMessages)> Step3_ProcessEachChatAsync(List<ChatPreview> unreadChats)
            {
                // Opens each listed chat in turn, skipping chats opened in the last 10 seconds,
                // and returns how many chats gave new messages and the total of those messages.
                Log("🔓 [الخطوة 3] بدء معالجة المحادثات واحدة تلو الأخرى...");

                int processedChats = 0;
                int totalNewMessages = 0;

                foreach (var chat in unreadChats)
                {
                    string chatId = !string.IsNullOrEmpty(chat.PhoneNumber) ? chat.PhoneNumber : chat.ContactName;

                    // تخطي المحادثات التي تم فتحها مؤخراً (خلال 10 ثوان)
                    if (_lastOpenTime.ContainsKey(chatId))
                    {
                        if ((DateTime.Now - _lastOpenTime[chatId]).TotalSeconds < 10)
                        {
                            Log($"   ⏭️ تخطي {chat.ContactName} (فُتحت مؤخراً)");
                            continue;
                        }
                    }

                    // تأكد من وجود اللقطة قبل الفتح
                    if (!_chatSnapshots.ContainsKey(chatId))
                    {
                        // A snapshot created here gets LastScanTime set to now, which the
                        // 60-second skip in OpenAndProcessSingleChat then treats as just scanned.
                        _chatSnapshots[chatId] = new ChatSnapshot
                        {
                            PhoneNumber = chat.PhoneNumber,
                            ContactName = chat.ContactName,
                            LastMessage = chat.LastMessagePreview,
                            LastSender = chat.LastSender,
                            LastMessageTime = chat.LastMessageTime,
                            LastScanTime = DateTime.Now,
                            HasUnread = chat.HasUnread,
                            LastReplyTime = DateTime.MinValue,
                            LastProcessedMessageTime = DateTime.MinValue,
                            MessageStatus = chat.MessageStatus
                        };
                    }

                    Log($"\n   🔍 فتح محادثة: {chat.ContactName}");
                    // Called with isManualScan=false, so the 60-second recently-scanned skip
                    // applies.
                    // Held here: the snapshot may move to the phone key while the chat is open.
                    var openedSnapshot = _chatSnapshots[chatId];
                    int msgs = await OpenAndProcessSingleChat(openedSnapshot);
                    if (msgs > 0)
                    {
                        processedChats++;
                        totalNewMessages += msgs;
                    }

                    // The open time is stored under the phone when one was found, and the old name
                    // entry is removed.
                    string key = !string.IsNullOrEmpty(openedSnapshot.PhoneNumber) ? openedSnapshot.PhoneNumber : chatId;
                    _lastOpenTime[key] = DateTime.Now;
                    if (key != chatId && _lastOpenTime.ContainsKey(chatId)) _lastOpenTime.Remove(chatId);
                }

                Log($"✅ [الخطوة 3] تمت معالجة {processedChats} محادثة تحتوي على رسائل جديدة، إجمالي الرسائل الجديدة: {totalNewMessages}.");
                return (processedChats, totalNewMessages);
            }

            /// <summary>
            /// الخطوة 5: حفظ الرسائل الجديدة في قاعدة البيانات وإضافة ما له كلمة مفتاحية إلى الطابور
            /// </summary>
            private async Task AddNewMessageAsync(string sender, string phoneNumber, string messageText, DateTime messageTime)
            {
                // Saves one incoming message, raises OnNewMessageDetected, forwards it to the
                // order source, and, when a keyword matches and auto reply is on, inserts it into
                // the database queue and memory queue. A message with neither a valid phone nor a
                // usable name, or whose phone cannot be found, is dropped before any save.
                if (string.IsNullOrWhiteSpace(messageText)) return;
                if (IsTimeOnly(messageText)) return;

                // --- Validation ---
                bool validNum = !string.IsNullOrEmpty(phoneNumber) && !IsTimeOnly(phoneNumber) && phoneNumber != "غير معروف" && IsValidEgyptianNumber(phoneNumber);
                bool validName = !string.IsNullOrEmpty(sender) && !IsTimeOnly(sender) && sender != "غير معروف";

                if (!validNum && !validName)
                {
                    Log($"  ⛔ تجاهل — رقم واسم غير صالحين: phone='{phoneNumber}' sender='{sender}'");
                    return;
                }

                // Cut to whole seconds like NormalizeTime, so this time matches the duplicate
                // checks made by callers.
                var normalized = new DateTime(messageTime.Year, messageTime.Month, messageTime.Day,
                                              messageTime.Hour, messageTime.Minute, messageTime.Second);
                string finalPhone = validNum ? phoneNumber : null;

                // إذا كان الاسم صالحاً، نحاول جلب الرقم من القاعدة
                if (string.IsNullOrEmpty(finalPhone) && validName && _dbHelper != null)
                {
                    // A phone found by name is used as stored, without passing the Egyptian number
                    // check again.
                    finalPhone = _dbHelper.GetPhoneNumberByName(sender);
                    if (!string.IsNullOrEmpty(finalPhone))
                        Log($"  📞 رقم من DB بالاسم: {sender} → {finalPhone}");
                }

                if (string.IsNullOrEmpty(finalPhone))
                {
                    Log($"  ⚠️ لا رقم صالح للرسالة من '{sender}' — تجاهل");
                    return;
                }

                Log($"  📥 رسالة من {sender} ({finalPhone}): \"{messageText}\"");

                // The keyword is matched before saving so the keyword and reply type are stored
                // with the message.
                var matched = _dbHelper?.FindReplyByKeyword(messageText);

                // --- حفظ الرسالة ---
                try
                {
                    // A save failure is logged and processing still goes on to the event, the
                    // order source and the queue.
                    _dbHelper?.SaveIncomingMessage(finalPhone, sender, messageText, normalized, matched?.Keyword, matched?.ReplyType, normalized);
                    Log($"  💾 حُفظت في Messages: \"{messageText}\" [{normalized:HH:mm:ss}]" + (matched != null ? " | كلمة: " + matched.Keyword : ""));
                }
                catch (Exception ex) { Log("  ❌ SaveIncomingMessage: " + ex.Message); }

                OnNewMessageDetected?.Invoke(new BotMessage
                {
                    Sender = sender,
                    PhoneNumber = finalPhone,
                    Message = messageText,
                    MessageTime = normalized,
                    OriginalMessageTime = normalized,
                    Status = "وارد"
                });

                // The orders pipeline (and the AI replies on it) sees the message too while the
                // hub runs in Humanlike mode; SeleniumOrderSource drops it while stopped. The chat
                // id is WhatsApp's: international digits, e.g. 01012345678 -> 201012345678@c.us.
                string chatDigits = Regex.Replace(finalPhone, @"\D", "");
                if (chatDigits.Length == 11 && chatDigits.StartsWith("01")) chatDigits = "2" + chatDigits;
                // normalized has Unspecified kind, which ToUniversalTime treats as local time. The
                // source id is the phone plus the second-precision time in sortable form, so two
                // sightings of the same message give the same id.
                SeleniumOrderSource.Instance.Push(new ScannedMessage
                {
                    ChatId = chatDigits + "@c.us",
                    ChatName = sender,
                    Body = messageText,
                    ReceivedAtUtc = normalized.ToUniversalTime(),
                    SourceMessageId = finalPhone + "_" + normalized.ToString("s"),
                });

                // --- الطابور ---
                if (matched == null)
                {
                    // Without a keyword the message stays in the messages table and is marked as
                    // not queued.
                    Log($"  ℹ️ لا كلمة مفتاحية — حُفظت في Messages فقط");
                    _dbHelper?.MarkMessageAddedToQueue(finalPhone, messageText, normalized, false);
                    return;
                }

                // Auto reply off: the message is saved and marked not queued, so it is not sent
                // later.
                if (!AutoReplyEnabled)
                {
                    Log($"  ⏭️ الرد التلقائي معطل — لن يتم إضافة الرسالة للطابور.");
                    _dbHelper?.MarkMessageAddedToQueue(finalPhone, messageText, normalized, false);
                    return;
                }

                // The memory check matches phone, text and exact second; the database check below
                // also covers messages loaded in earlier runs.
                if (_messageQueue.GetAllPending().Any(m => m.PhoneNumber == finalPhone && m.Message == messageText && m.OriginalMessageTime == normalized))
                {
                    Log($"  ⏭️ موجودة في الطابور (ذاكرة): \"{messageText}\"");
                    return;
                }
                if (_dbHelper?.IsMessageInQueue(finalPhone, messageText, normalized) ?? false)
                {
                    Log($"  ⏭️ موجودة في MessageQueue (DB): \"{messageText}\"");
                    return;
                }

                var queueMsg = new BotMessage
                {
                    Sender = sender,
                    PhoneNumber = finalPhone,
                    Message = messageText,
                    MessageTime = normalized,
                    OriginalMessageTime = normalized,
                    HasKeywordMatch = true,
                    MatchedKeyword = matched.Keyword,
                    ReplyType = matched.ReplyType,
                    ReplyText = matched.TextContent,
                    MediaPath = matched.MediaPath,
                    VoicePath = matched.VoicePath,
                    Status = "pending",
                    RetryCount = 0,
                    Priority = 0
                };

                // An Id above zero is taken as a new queue row. Any other value is treated as a
                // row that already exists, and the message is only marked as queued.
                _dbHelper?.InsertQueueMessage(queueMsg);
                if (queueMsg.Id > 0)
                {
                    _messageQueue.Enqueue(queueMsg);
                    Log($"  ✅ أضيفت للطابور (Id={queueMsg.Id})" + " | كلمة: " + matched.Keyword + " | نوع: " + matched.ReplyType + $" | وقت: [{normalized:HH:mm:ss}]");
                    _dbHelper?.MarkMessageAddedToQueue(finalPhone, messageText, normalized, true);
                    // The pass is started in the background and not awaited. It returns at once if
                    // the queue is suspended or busy, leaving the message for a later pass.
                    if (!_isProcessingMessages)
                        Task.Run(async () => await ProcessMessageQueueAsync());
                }
                else
                {
                    Log($"  ⏭️ الطابور: موجودة مسبقاً (UNIQUE INDEX)");
                    _dbHelper?.MarkMessageAddedToQueue(finalPhone, messageText, normalized, true);
                }
            }

            #endregion

            #region ==================== الفحص الذكي (مدمج) ====================

            // ==================== الفحص الشامل الدوري ====================
            private async Task PerformFullScanAsync()
            {
                // Kept as an empty async method; calling it does nothing.
                await Task.CompletedTask; // فارغة الآن – تم تعطيل الفحص الشامل الدوري
            }

            /// <summary>
            /// Timer-driven: clicks the unread filter, copies each visible chat into a snapshot,
            /// adds it to the active list, reports queue stats, and runs the queue when messages
            /// are pending. It does not open chats; ProcessChats tasks do that from the active
            /// list. Chats are added to the active list here but not removed.
            /// </summary>
            private async Task PerformQuickScanAsync()
            {
                // The task loop holds the same lock, so a scan never drives the browser or
                // changes the snapshots while a task does.
                if (!await _taskLock.WaitAsync(0))
                {
                    Log("⏭️ الفحص السريع مشغول – تخطي");
                    return;
                }

                try
                {
                    // Recorded at the start of each quick scan.
                    _lastSmartScanTime = DateTime.Now;
                    Log("\n⚡ بدء الفحص السريع (غير المقروءة فقط)...");

                    // جلب المحادثات غير المقروءة فقط
                    var chats = await ScanUnreadChatsOnlyAsync();
                    // One timestamp is shared by every snapshot created in this pass.
                    var now = DateTime.Now;

                    foreach (var item in chats)
                    {
                        string chatId = !string.IsNullOrEmpty(item.PhoneNumber) ? item.PhoneNumber : item.ContactName;
                        // An existing snapshot gets the row's fields but keeps its LastScanTime.
                        // LastMessageTime copied from a preview is DateTime.MinValue, because
                        // ExtractChatPreview does not set it.
                        if (_chatSnapshots.ContainsKey(chatId))
                        {
                            var snap = _chatSnapshots[chatId];
                            snap.LastMessage = item.LastMessagePreview;
                            snap.LastMessageTime = item.LastMessageTime;
                            snap.LastSender = item.LastSender;
                            snap.HasUnread = true;
                        }
                        else
                        {
                            _chatSnapshots[chatId] = new ChatSnapshot
                            {
                                PhoneNumber = item.PhoneNumber,
                                ContactName = item.ContactName,
                                LastMessage = item.LastMessagePreview,
                                LastSender = item.LastSender,
                                LastMessageTime = item.LastMessageTime,
                                LastScanTime = now,
                                HasUnread = true,
                                LastReplyTime = DateTime.MinValue,
                                LastProcessedMessageTime = DateTime.MinValue,
                                MessageStatus = item.MessageStatus
                            };
                        }
                        // Every unread chat becomes active, whatever its last sender.
                        if (!_activeChatIds.Contains(chatId))
                            _activeChatIds.Add(chatId);
                    }

                    Log($"✅ انتهى الفحص السريع – {_activeChatIds.Count} محادثة نشطة");
                    // Raised after the scan so the UI sees the current pending count.
                    UpdateQueueStats();

                    // Queue work runs before the lock is released, so no task starts on the
                    // browser while sends are under way.
                    if (_messageQueue.GetPendingCount() > 0)
                        await ProcessMessageQueueAsync();
                }
                catch (Exception ex)
                {
                    // An error is logged; the lock is still released in finally.
                    Log("❌ خطأ في الفحص السريع: " + ex.Message);
                }
                finally
                {
                    _taskLock.Release();
                }
            }

            /// <summary>
            /// Sends or retries one queued message: the first of the memory snapshot, or else the
            /// first pending database message, which is also put in the memory queue. Returns true
            /// whenever a message was attempted, sent or not; false when suspended, busy or empty.
            /// </summary>
            public async Task<bool> ProcessSingleQueueMessageAsync(CancellationToken cancellationToken = default)
            {
                // فحص التعليق
                lock (_suspendLock)
                {
                    if (_suspendQueueProcessor)
                    {
                        Log("⏭️ معالج الطابور معلق حالياً");
                        return false;
                    }
                }

                // Only this flag keeps it apart from a full queue pass; this method does not take
                // _replySemaphore.
                if (_isProcessingMessages)
                {
                    Log("⏭️ معالج الطابور مشغول بالفعل");
                    return false;
                }

                // الحصول على الرسالة
                BotMessage message = null;
                var snapshot = _messageQueue.GetQueueSnapshot().ToList();
                if (snapshot.Count > 0)
                    message = snapshot.First();

                if (message == null)
                {
                    // Only the first database message is added to the memory queue here; the
                    // others stay in the database for a full pass.
                    var dbMessages = _dbHelper?.LoadPendingQueueMessages() ?? new List<BotMessage>();
                    if (dbMessages.Count > 0)
                    {
                        message = dbMessages.First();
                        _messageQueue.Enqueue(message);
                    }
                    else
                    {
                        Log("ℹ️ لا توجد رسائل في الطابور.");
                        return false;
                    }
                }

                _isProcessingMessages = true;
                try
                {
                    Log($"⚡ معالجة رسالة واحدة من {message.Sender}...");
                    var result = await ProcessSingleMessageInternal(message, cancellationToken);

                    // True means finished, including a permanent failure, so the message leaves
                    // the memory queue; false keeps it there with its updated retry state.
                    if (result)
                    {
                        _messageQueue.RemoveMessage(message);
                        OnMessageRemoved?.Invoke(message);
                        Log($"✅ تمت إزالة الرسالة من الطابور.");
                    }
                    else
                    {
                        _messageQueue.UpdateMessage(message);
                        Log($"↩️ أعيدت الرسالة إلى الطابور للمحاولة لاحقاً.");
                    }
                    // Returns true even when the send failed, since a message was attempted.
                    return true;
                }
                finally
                {
                    // Cleared in finally so an exception from the send does not leave the queue
                    // locked out.
                    _isProcessingMessages = false;
                }
            }

            /// <summary>
            /// Handles one queued message and returns true when it is finished or false when it
            /// should be tried again. Checks run in this order: missing phone, auto reply off for
            /// non-campaign messages, a terminal status, campaign sending, then keyword replies.
            /// The message object is updated in place and written back through UpdateQueueMessage.
            /// </summary>
            private async Task<bool> ProcessSingleMessageCoreAsync(BotMessage message, CancellationToken cancellationToken = default)
            {
                try
                {
                    Log($"⚡ معالجة رسالة من {message.Sender} (محاولة {message.RetryCount + 1})");

                    // A message without a phone can never be sent, so it is closed at once.
                    if (string.IsNullOrEmpty(message.PhoneNumber))
                    {
                        Log($"❌ رقم الهاتف فارغ للرسالة من {message.Sender} – سيتم إزالتها من الطابور.");
                        message.Status = "invalid_number";
                        _dbHelper?.UpdateQueueMessage(message);
                        return true;
                    }

                    // فحص الرد التلقائي للرسائل غير التابعة لحملة
                    if (message.CampaignId <= 0 && !AutoReplyEnabled)
                    {
                        // Campaign messages pass this check; only auto replies are switched off.
                        Log($"⏭️ الرد التلقائي معطل – تجاهل رسالة من {message.Sender}");
                        message.Status = "auto_reply_disabled";
                        _dbHelper?.UpdateQueueMessage(message);
                        return true;
                    }

                    // Already finished messages return true without another database write.
                    if (message.Status == "completed" || message.Status == "failed_permanent" ||
                        message.Status == "no_keyword")
                    {
                        Log($"ℹ️ رسالة بحالة {message.Status} من {message.Sender}، يتم تخطيها.");
                        return true;
                    }

                    // رسائل الحملات
                    if (message.CampaignId > 0)
                    {
                        // A campaign sends its own message text and MediaPath, not a keyword
                        // reply. One sent part is enough for completed: text sent with the media
                        // file missing still counts as done.
                        Log($"📨 رسالة من حملة (ID: {message.CampaignId}) – سيتم إرسالها مباشرة");
                        bool campaignPartSucceeded = false;

                        // A part marked sent on an earlier try is not sent again, but still counts
                        // as a success.
                        if (!string.IsNullOrEmpty(message.Message) && !message.TextSent)
                        {
                            try
                            {
                                Log($"📤 إرسال نص الحملة إلى {message.PhoneNumber}...");
                                if (await SendTextOnlyAsync(message.PhoneNumber, message.Message, cancellationToken))
                                {
                                    message.TextSent = true;
                                    message.TextSentTime = DateTime.Now;
                                    message.TextErrorMessage = null;
                                    Log($"✅ تم إرسال نص الحملة بنجاح");
                                    campaignPartSucceeded = true;
                                }
                                else
                                {
                                    message.TextErrorMessage = "فشل إرسال نص الحملة";
                                    Log($"❌ فشل إرسال نص الحملة");
                                }
                            }
                            catch (Exception ex)
                            {
                                message.TextErrorMessage = ex.Message;
                                Log($"❌ استثناء أثناء إرسال نص الحملة: {ex.Message}");
                            }
                        }
                        else if (!string.IsNullOrEmpty(message.Message) && message.TextSent)
                        {
                            campaignPartSucceeded = true;
                        }

                        // Media is sent only if the file exists; a missing file is not treated as
                        // a failure.
                        if (!string.IsNullOrEmpty(message.MediaPath) && File.Exists(message.MediaPath) && !message.ImageSent)
                        {
                            try
                            {
                                Log($"📤 إرسال ميديا الحملة إلى {message.PhoneNumber}...");
                                if (await SendMediaOnlyAsync(message.PhoneNumber, message.MediaPath, cancellationToken))
                                {
                                    message.ImageSent = true;
                                    message.ImageSentTime = DateTime.Now;
                                    message.ImageErrorMessage = null;
                                    Log($"✅ تم إرسال ميديا الحملة بنجاح");
                                    campaignPartSucceeded = true;
                                }
                                else
                                {
                                    message.ImageErrorMessage = "فشل إرسال ميديا الحملة";
                                    Log($"❌ فشل إرسال ميديا الحملة");
                                }
                            }
                            catch (Exception ex)
                            {
                                message.ImageErrorMessage = ex.Message;
                                Log($"❌ استثناء أثناء إرسال ميديا الحملة: {ex.Message}");
                            }
                        }
                        else if (!string.IsNullOrEmpty(message.MediaPath) && message.ImageSent)
                        {
                            campaignPartSucceeded = true;
                        }

                        if (campaignPartSucceeded)
                        {
                            message.HasReplied = true;
                            message.ReplyTime = DateTime.Now;
                            message.Status = "completed";
                            message.LastScanResult = "تم إرسال رسالة الحملة بنجاح";
                            _dbHelper?.UpdateQueueMessage(message);
                            _dbHelper?.IncrementSentCount(message.CampaignId);
                            Log($"✅✅ تم إرسال رسالة الحملة (ID: {message.CampaignId}) بنجاح");
                            return true;
                        }
                        else
                        {
                            // Each fully failed try adds one; the third failure, RetryCount going
                            // from 2 to 3, makes it permanent and counts it as failed for the
                            // campaign.
                            message.RetryCount++;
                            string failReason = "فشل إرسال جميع مكونات الحملة";
                            message.LastScanResult = failReason;
                            Log($"❌ فشل إرسال رسالة الحملة (محاولة {message.RetryCount})");

                            if (message.RetryCount >= 3)
                            {
                                message.Status = "failed_permanent";
                                _dbHelper?.IncrementFailedCount(message.CampaignId);
                                Log($"❌ فشل نهائي لحملة {message.CampaignId} بعد 3 محاولات");
                                _dbHelper?.UpdateQueueMessage(message);
                                return true;
                            }
                            else
                            {
                                message.Status = "retry";
                                _dbHelper?.UpdateQueueMessage(message);
                                return false;
                            }
                        }
                    }

                    // الرسائل العادية
                    // A part that failed before is still needed, so a retry sends it again.
                    bool needText = !message.TextSent;
                    bool needVoice = !message.VoiceSent;
                    bool needImage = !message.ImageSent;

                    // All three flags are false on a new message, so this finishing branch is
                    // reached only by a message whose parts were all sent on earlier tries.
                    if (!needText && !needVoice && !needImage && message.HasReplied)
                    {
                        message.Status = "completed";
                        _dbHelper?.UpdateQueueMessage(message);
                        return true;
                    }

                    // --- جلب الرد من الكلمة المفتاحية ---
                    CustomReply reply = _dbHelper?.FindReplyByKeyword(message.Message);
                    // No reply now means the keyword was removed or changed; the message is closed
                    // without sending.
                    if (reply == null)
                    {
                        Log($"ℹ️ لا يوجد رد مخصص في قاعدة البيانات: {message.Message}");
                        message.Status = "no_keyword";
                        _dbHelper?.UpdateQueueMessage(message);
                        return true;
                    }

                    message.HasKeywordMatch = true;
                    message.MatchedKeyword = reply.Keyword;
                    message.ReplyType = reply.ReplyType;
                    message.ReplyText = reply.TextContent;
                    message.MediaPath = reply.MediaPath;
                    message.VoicePath = reply.VoicePath;

                    string textToSend = reply.TextContent;
                    string voicePath = string.IsNullOrEmpty(reply.VoicePath) ? null : reply.VoicePath;
                    // By default an image goes with any reply type except voice; the branches
                    // below adjust the paths for mixed, voice and image.
                    string imagePath = (!string.IsNullOrEmpty(reply.MediaPath) && reply.ReplyType?.ToLower() != "voice") ? reply.MediaPath : null;

                    // Mixed sends both files when both paths are set.
                    if (reply.ReplyType?.ToLower() == "mixed")
                    {
                        voicePath = string.IsNullOrEmpty(reply.VoicePath) ? null : reply.VoicePath;
                        imagePath = string.IsNullOrEmpty(reply.MediaPath) ? null : reply.MediaPath;
                    }
                    else if (reply.ReplyType?.ToLower() == "voice")
                    {
                        // ✅ الأولوية لـ Voice، وإلا نستخدم MediaPath
                        voicePath = string.IsNullOrEmpty(reply.VoicePath) ? reply.MediaPath : reply.VoicePath;
                        imagePath = null;
                    }
                    else if (reply.ReplyType?.ToLower() == "image")
                    {
                        // An image reply sends no voice, even if a voice path is stored.
                        imagePath = reply.MediaPath;
                        voicePath = null;
                    }

                    // Set by any part sent now or marked sent before; it decides between completed
                    // or partial and a retry.
                    bool anyPartSucceeded = false;

                    // Text is sent only if the reply has text and it was not sent on an earlier
                    // try.
                    if (!string.IsNullOrEmpty(textToSend) && needText)
                    {
                        try
                        {
                            Log($"📤 إرسال نص إلى {message.PhoneNumber}...");
                            if (await SendTextOnlyAsync(message.PhoneNumber, textToSend, cancellationToken))
                            {
                                message.TextSent = true;
                                message.TextSentTime = DateTime.Now;
                                message.TextErrorMessage = null;
                                Log($"✅ تم إرسال النص بنجاح");
                                anyPartSucceeded = true;
                            }
                            else
                            {
                                message.TextErrorMessage = "فشل إرسال النص";
                                Log($"❌ فشل إرسال النص");
                            }
                        }
                        catch (Exception ex)
                        {
                            message.TextErrorMessage = ex.Message;
                            Log($"❌ استثناء أثناء إرسال النص: {ex.Message}");
                        }
                    }
                    else if (!string.IsNullOrEmpty(textToSend) && message.TextSent)
                    {
                        // Text sent on an earlier try counts as success for this pass.
                        anyPartSucceeded = true;
                    }

                    // Voice files go through the same paste-and-send path as images.
                    if (!string.IsNullOrEmpty(voicePath) && File.Exists(voicePath) && needVoice)
                    {
                        try
                        {
                            Log($"📤 إرسال ملف صوتي إلى {message.PhoneNumber}...");
                            if (await SendMediaOnlyAsync(message.PhoneNumber, voicePath, cancellationToken))
                            {
                                message.VoiceSent = true;
                                message.VoiceSentTime = DateTime.Now;
                                message.VoiceErrorMessage = null;
                                Log($"✅ تم إرسال الصوت بنجاح");
                                anyPartSucceeded = true;
                            }
                            else
                            {
                                message.VoiceErrorMessage = "فشل إرسال الصوت";
                                Log($"❌ فشل إرسال الصوت");
                            }
                        }
                        catch (Exception ex)
                        {
                            message.VoiceErrorMessage = ex.Message;
                            Log($"❌ استثناء أثناء إرسال الصوت: {ex.Message}");
                        }
                    }
                    else if (!string.IsNullOrEmpty(voicePath) && message.VoiceSent)
                    {
                        anyPartSucceeded = true;
                    }

                    // The image needs an existing file and must not be marked sent already.
                    if (!string.IsNullOrEmpty(imagePath) && File.Exists(imagePath) && needImage)
                    {
                        try
                        {
                            Log($"📤 إرسال صورة إلى {message.PhoneNumber}...");
                            if (await SendMediaOnlyAsync(message.PhoneNumber, imagePath, cancellationToken))
                            {
                                message.ImageSent = true;
                                message.ImageSentTime = DateTime.Now;
                                message.ImageErrorMessage = null;
                                Log($"✅ تم إرسال الصورة بنجاح");
                                anyPartSucceeded = true;
                            }
                            else
                            {
                                message.ImageErrorMessage = "فشل إرسال الصورة";
                                Log($"❌ فشل إرسال الصورة");
                            }
                        }
                        catch (Exception ex)
                        {
                            message.ImageErrorMessage = ex.Message;
                            Log($"❌ استثناء أثناء إرسال الصورة: {ex.Message}");
                        }
                    }
                    else if (!string.IsNullOrEmpty(imagePath) && message.ImageSent)
                    {
                        anyPartSucceeded = true;
                    }

                    // Partial sends also return true, so the caller drops the message; the unsent
                    // part shows in the partial status rather than being retried here.
                    if (anyPartSucceeded)
                    {
                        message.HasReplied = true;
                        message.ReplyTime = DateTime.Now;
                        message.LastScanResult = "تم إرسال بعض المكونات بنجاح";

                        // Every part that has content must be marked sent for the message to be
                        // completed.
                        bool allRequiredSent = true;
                        if (!string.IsNullOrEmpty(textToSend) && !message.TextSent) allRequiredSent = false;
                        if (!string.IsNullOrEmpty(voicePath) && !message.VoiceSent) allRequiredSent = false;
                        if (!string.IsNullOrEmpty(imagePath) && !message.ImageSent) allRequiredSent = false;

                        message.Status = allRequiredSent ? "completed" : "partial";
                        Log($"✅✅ تمت معالجة الرسالة بنجاح (جزئي/كلي)");
                        _messagesProcessed++;
                        _repliesSent++;
                        if (!string.IsNullOrEmpty(message.PhoneNumber))
                            _lastReplyTimes[message.PhoneNumber] = message.OriginalMessageTime;
                        _dbHelper?.UpdateQueueMessage(message);
                        _dbHelper?.LogReply(message, allRequiredSent, "");
                        return true; // ✅ حذف الرسالة
                    }
                    else
                    {
                        // The status carries the attempt number, e.g. failed_attempt_2, until the
                        // third failure makes it permanent.
                        message.RetryCount++;
                        message.Status = $"failed_attempt_{message.RetryCount}";
                        message.LastScanResult = "فشل إرسال جميع المكونات";
                        Log($"❌ فشل إرسال الرد بالكامل (محاولة {message.RetryCount})");

                        if (message.RetryCount >= 3)
                        {
                            message.Status = "failed_permanent";
                            Log($"❌ فشل نهائي بعد 3 محاولات");
                            _dbHelper?.UpdateQueueMessage(message);
                            // The first non-null error among text, voice and image is logged with
                            // the reply.
                            _dbHelper?.LogReply(message, false, message.TextErrorMessage ?? message.VoiceErrorMessage ?? message.ImageErrorMessage);
                            return true; // ✅ حذف
                        }
                        else
                        {
                            _dbHelper?.UpdateQueueMessage(message);
                            _dbHelper?.LogReply(message, false, message.TextErrorMessage ?? message.VoiceErrorMessage ?? message.ImageErrorMessage);
                            return false; // إعادة محاولة
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // Cancellation leaves RetryCount and the database row as they were and asks
                    // for a retry.
                    Log($"⏹️ تم إلغاء معالجة الرسالة {message.Id}");
                    return false;
                }
                catch (Exception ex)
                {
                    // An unexpected error counts as an attempt: status error_N, and
                    // error_permanent with a true result at the third.
                    Log($"❌ خطأ غير متوقع في معالجة الرسالة: {ex.Message}");
                    message.RetryCount++;
                    message.ErrorMessage = ex.Message;
                    message.Status = $"error_{message.RetryCount}";
                    if (message.RetryCount >= 3)
                    {
                        message.Status = "error_permanent";
                        _dbHelper?.UpdateQueueMessage(message);
                        return true; // ✅ حذف
                    }
                    _dbHelper?.UpdateQueueMessage(message);
                    return false;
                }
            }

            /// <summary>
            /// Pass-through to ProcessSingleMessageCoreAsync.
            /// </summary>
            private async Task<bool> ProcessSingleMessageInternal(BotMessage message, CancellationToken cancellationToken = default)
            {
                return await ProcessSingleMessageCoreAsync(message, cancellationToken);
            }

            // ==================== معالجة طابور الرسائل ====================
            private async Task ProcessMessageQueueAsync(CancellationToken cancellationToken = default)
            {
                // فحص التعليق
                lock (_suspendLock)
                {
                    // Checked under the same lock SuspendQueueProcessor writes, so a suspend set
                    // before this point is seen and the pass does nothing.
                    if (_suspendQueueProcessor)
                    {
                        Log("⏭️ معالج الطابور معلق حالياً (فحص يدوي قيد التشغيل)");
                        return;
                    }
                }

                // A pass already running makes this one return at once instead of waiting on the
                // semaphore.
                if (_isProcessingMessages)
                {
                    Log("⏭️ معالج الطابور مشغول بالفعل – تخطي");
                    return;
                }

                // Awaited without a timeout, so a call that gets past the busy check waits for any
                // pass still holding it.
                await _replySemaphore.WaitAsync();
                try
                {
                    // Set inside the semaphore and cleared in finally, so other entry points skip
                    // while this pass runs.
                    _isProcessingMessages = true;

                    // The database is reloaded only when the memory queue is empty, so messages
                    // inserted directly into the database join only after memory has drained.
                    if (_messageQueue.GetPendingCount() == 0)
                    {
                        Log("📂 الطابور في الذاكرة فارغ، جاري تحميل الرسائل المعلقة من قاعدة البيانات...");
                        var dbMessages = _dbHelper?.LoadPendingQueueMessages() ?? new List<BotMessage>();
                        foreach (var m in dbMessages)
                            _messageQueue.Enqueue(m);
                        Log($"📦 تم تحميل {dbMessages.Count} رسالة إلى الطابور.");
                    }

                    int pendingCount = _messageQueue.GetPendingCount();
                    if (pendingCount == 0)
                    {
                        Log("ℹ️ لا توجد رسائل في الطابور للمعالجة.");
                        return;
                    }

                    var snapshot = _messageQueue.GetQueueSnapshot().ToList();
                    int total = snapshot.Count;
                    // HasKeywordMatch splits the snapshot for the log only; the core method
                    // decides what is sent.
                    int safe = snapshot.Count(m => m.HasKeywordMatch);
                    int unsafe_ = total - safe;

                    Log($"📊 إحصائيات الطابور قبل المعالجة:");
                    Log($"   - إجمالي الرسائل: {total}");
                    Log($"   - رسائل لها كلمة مفتاحية (صالحة للإرسال): {safe}");
                    Log($"   - رسائل بدون كلمة مفتاحية: {unsafe_}");

                    Log($"🚀 بدء معالج الطابور... عدد الرسائل في الطابور: {pendingCount}");

                    // Each message goes to ProcessSingleMessageCoreAsync with this pass's token;
                    // how true and false results change the queue is decided by SmartMessageQueue.
                    await _messageQueue.ProcessQueueAsync(
                        async (message) => await ProcessSingleMessageCoreAsync(message, cancellationToken)
                    );

                    Log($"🏁 انتهى معالج الطابور");
                }
                finally
                {
                    _isProcessingMessages = false;
                    _replySemaphore.Release();
                }
            }

            /// <summary>
            /// Waits up to timeoutSeconds for the chat's message box after navigating to a phone.
            /// Returns the box, or null when it never appears or the popup for an invalid number is
            /// seen, in which case that popup is closed first.
            /// </summary>
            private async Task<IWebElement> WaitForChatBox(string phoneNumber, int timeoutSeconds = 25)
            {
                var wait = new WebDriverWait(_driver, TimeSpan.FromSeconds(timeoutSeconds));
                IWebElement chatBox = null;
                bool invalidNumber = false;

                try
                {
                    // The lambda returns null to keep waiting; the first lookup to find the
                    // editable footer box ends the wait.
                    chatBox = wait.Until(d =>
                    {
                        // 1. فحص وجود خانة الكتابة (الأكثر شيوعاً)
                        try
                        {
                            return d.FindElement(By.XPath("//footer//div[@contenteditable='true'][@data-tab='10']"));
                        }
                        catch { }

                        // 2. فحص وجود رسالة الخطأ
                        try
                        {
                            d.FindElement(By.XPath("//div[@data-testid='popup-contents']//div[contains(text(),'رقم الهاتف')]"));
                            invalidNumber = true;
                            return null;
                        }
                        catch { }

                        return null; // استمر في الانتظار
                    });
                }
                catch (WebDriverTimeoutException)
                {
                    // في حالة انتهاء الانتظار، نفحص يدوياً مرة أخيرة إذا كانت رسالة خطأ
                    try
                    {
                        _driver.FindElement(By.XPath("//div[@data-testid='popup-contents']//div[contains(text(),'رقم الهاتف')]"));
                        // After a timeout the invalid-number popup is checked once more so the
                        // right message is logged.
                        invalidNumber = true;
                    }
                    catch { }
                }

                if (invalidNumber)
                {
                    Log($"❌ الرقم {phoneNumber} غير صالح");
                    try
                    {
                        // Closing the popup lets the next navigation start from a clean page.
                        _driver.FindElement(By.XPath("//div[@data-testid='popup-contents']//button")).Click();
                    }
                    catch { }
                    return null;
                }

                return chatBox;
            }

            /// <summary>
            /// Opens the chat for the phone by URL, types the text, and presses Enter. It returns
            /// true once Enter is pressed, without checking delivery. Every exception, cancellation
            /// included, is logged and turned into false, after trying to go back to the list.
            /// </summary>
            private async Task<bool> SendTextOnlyAsync(string phoneNumber, string text, CancellationToken cancellationToken = default)
            {
                if (string.IsNullOrEmpty(phoneNumber) || string.IsNullOrEmpty(text))
                {
                    return false;
                }

                try
                {
                    string url = $"https://web.whatsapp.com/send?phone={phoneNumber}";
                    _driver.Navigate().GoToUrl(url);
                    await Task.Delay(_settings.PageLoadDelaySeconds * 1000, cancellationToken);
                    await CloseAnyPopupAsync();

                    var chatBox = await WaitForChatBox(phoneNumber);
                    if (chatBox == null)
                    {
                        return false;
                    }

                    chatBox.Click();
                    // Each newline becomes Shift+Enter, which starts a new line instead of
                    // sending, so multi-line text goes as one message.
                    chatBox.SendKeys(text.Replace("\n", Keys.Shift + Keys.Enter));
                    // The typing delay gives the page time to take the text before Enter sends it.
                    await Task.Delay(_settings.TypingDelayMilliseconds, cancellationToken);
                    chatBox.SendKeys(Keys.Enter);
                    await Task.Delay(800, cancellationToken);
                    await CloseAnyPopupAsync();

                    // While the chat is still open, customer messages that arrived meanwhile are
                    // queued before the view goes back to the list.
                    await CheckForNewMessagesAfterSendAsync(phoneNumber, cancellationToken);
                    await ReturnToListQuickAsync(cancellationToken);
                    return true;
                }
                catch (Exception ex)
                {
                    Log($"❌ SendTextOnlyAsync: {ex.Message}");
                    try { await ReturnToListQuickAsync(cancellationToken); } catch { }
                    return false;
                }
            }


            /// <summary>
            /// Sends a file by copying it to the clipboard as a file drop and pasting it into the
            /// chat, with at most two attempts. Returns true once sending is confirmed or the send
            /// button was clicked. Unlike SendTextOnlyAsync it rethrows cancellation.
            /// </summary>
            private async Task<bool> SendMediaOnlyAsync(string phoneNumber, string mediaPath, CancellationToken cancellationToken = default)
            {
                if (string.IsNullOrEmpty(phoneNumber) || string.IsNullOrEmpty(mediaPath) || !File.Exists(mediaPath))
                {
                    return false;
                }

                // One retry is allowed for a cancelled dialog, a failed send or an exception.
                const int maxAttempts = 2;

                for (int attempt = 1; attempt <= maxAttempts; attempt++)
                {
                    try
                    {
                        Log($"  📤 إرسال ميديا إلى {phoneNumber} (محاولة {attempt})...");

                        // === الخطوة 1: فتح المحادثة ===
                        string url = $"https://web.whatsapp.com/send?phone={phoneNumber}";
                        _driver.Navigate().GoToUrl(url);
                        await Task.Delay(_settings.PageLoadDelaySeconds * 1000, cancellationToken);
                        await CloseAnyPopupAsync();
                        await Task.Delay(_settings.QuickWaitMilliseconds, cancellationToken);

                        var chatBox = await WaitForChatBox(phoneNumber);
                        if (chatBox == null)
                        {
                            Log($"  ❌ لم يُعثر على خانة الكتابة");
                            // A missing message box ends the send at once, with no second attempt.
                            return false;
                        }

                        // === الخطوة 2: نسخ إلى الحافظة ===
                        // A clipboard held by another process throws on the copy thread; the
                        // error is handed back and thrown here, so this attempt fails instead
                        // of the whole application.
                        Exception copyError = null;
                        var copyThread = new Thread(() =>
                        {
                            try
                            {
                                System.Windows.Clipboard.SetFileDropList(
                                    new System.Collections.Specialized.StringCollection { mediaPath });
                            }
                            catch (Exception ex) { copyError = ex; }
                        });
                        // WPF clipboard calls need a single-threaded apartment thread. Join blocks
                        // the current thread until the copy ends.
                        copyThread.SetApartmentState(ApartmentState.STA);
                        copyThread.Start();
                        copyThread.Join();
                        if (copyError != null) throw copyError;
                        await Task.Delay(_settings.QuickWaitMilliseconds, cancellationToken);

                        // === الخطوة 3: لصق ===
                        chatBox.Click();
                        // Pasting a file drop into the box opens the media preview.
                        chatBox.SendKeys(Keys.Control + "v");
                        await Task.Delay(_settings.MediaSendDelayMilliseconds, cancellationToken);

                        // === الخطوة 4: التعامل مع النوافذ المنبثقة ===
                        bool needsRetry = await HandleMediaDialogAsync(cancellationToken);
                        // True means a cancel or continue button was clicked. If no preview
                        // remains afterwards, the paste is retried once. A clicked send button
                        // gives false, so the send step below finds the media already sent.
                        if (needsRetry)
                        {
                            // When no preview remains after a cancel or continue click, the paste
                            // is retried.
                            bool fileReady = await IsFileReadyToSendAsync();
                            if (!fileReady)
                            {
                                Log($"  🔄 تم إلغاء النافذة — إعادة المحاولة {attempt}");
                                if (attempt < maxAttempts)
                                {
                                    await Task.Delay(1000, cancellationToken);
                                    continue;
                                }
                                return false;
                            }
                        }

                        // === الخطوة 5: إرسال ===
                        bool sendSuccess = await TrySendAsync(cancellationToken);
                        // A failed send gets one more full attempt, starting from navigation.
                        if (!sendSuccess && attempt < maxAttempts)
                        {
                            Log($"  🔄 فشل الإرسال — إعادة المحاولة");
                            await Task.Delay(1000, cancellationToken);
                            continue;
                        }
                        if (!sendSuccess)
                        {
                            return false;
                        }

                        await Task.Delay(1000, cancellationToken);
                        await CloseAnyPopupAsync();
                        await CheckForNewMessagesAfterSendAsync(phoneNumber, cancellationToken);
                        await ReturnToListQuickAsync(cancellationToken);

                        Log($"  ✅ تم إرسال الميديا بنجاح");
                        return true;
                    }
                    catch (OperationCanceledException) { throw; }
                    catch (Exception ex)
                    {
                        // Any other error is logged and the next attempt starts after one second.
                        Log($"  ❌ SendMediaOnlyAsync محاولة {attempt}: {ex.Message}");
                        if (attempt < maxAttempts) await Task.Delay(1000, cancellationToken);
                    }
                }

                // After every attempt failed, the view goes back to the list; errors doing so are
                // ignored.
                try { await ReturnToListQuickAsync(cancellationToken); } catch { }
                return false;
            }



            /// <summary>
            /// Looks for three dialogs in order and clicks the action for the first one that is
            /// shown and has a clickable button. A dialog found without such a button moves on to
            /// the next. Returns true after a cancel or continue click, false after a send click or
            /// when nothing was clicked.
            /// </summary>
            private async Task<bool> HandleMediaDialogAsync(CancellationToken ct)
            {
                await Task.Delay(500, ct);

                // ✅ ترتيب النوافذ: تجاهل أولاً، ثم متابعة، ثم إرسال مباشر
                var dialogs = new[]
                {
                    // النافذة: (اكتشاف XPath) → (زر الإجراء XPath) → (نوع الإجراء)
                    (detectXPath: "//div[contains(text(),'تجاهل') or contains(text(),'Dismiss')]",
                     actionXPath: "//button[contains(text(),'إلغاء')] | //div[@role='button'][contains(text(),'إلغاء')] | //button[contains(text(),'Cancel')]",
                     actionType: "cancel"),

                    (detectXPath: "//div[contains(text(),'متابعة') or contains(text(),'Continue')]",
                     actionXPath: "//button[contains(text(),'متابعة')] | //div[@role='button'][contains(text(),'متابعة')] | //button[contains(text(),'Continue')]",
                     actionType: "continue"),

                    (detectXPath: "//div[@data-testid='media-caption-input-container']",
                     actionXPath: "//div[@data-testid='send'] | //span[@data-icon='send']/..",
                     actionType: "send")
                };

                // Order matters: a dismiss dialog is cancelled before a continue dialog or the
                // caption box would be acted on.
                foreach (var dialog in dialogs)
                {
                    try
                    {
                        var detector = _driver.FindElements(By.XPath(dialog.detectXPath))
                            .FirstOrDefault(e => e.Displayed);
                        if (detector == null) continue;

                        Log($"  🔔 نافذة مكتشفة: {dialog.actionType}");

                        var actionBtn = _driver.FindElements(By.XPath(dialog.actionXPath))
                            .FirstOrDefault(e => e.Displayed && e.Enabled);

                        if (actionBtn != null)
                        {
                            // A JavaScript click is the fallback when a normal click is refused.
                            try { actionBtn.Click(); }
                            catch { ((IJavaScriptExecutor)_driver).ExecuteScript("arguments[0].click();", actionBtn); }

                            await Task.Delay(400, ct);
                            Log($"  ✅ تم الضغط على: {dialog.actionType}");
                            return dialog.actionType != "send";
                        }
                    }
                    catch { }
                }

                return false;
            }

            /// <summary>
            /// A preview, a thumbnail or the caption box counts as the file still waiting to be
            /// sent.
            /// </summary>
            private async Task<bool> IsFileReadyToSendAsync()
            {
                try
                {
                    await Task.Delay(300);
                    return _driver.FindElements(By.XPath(
                        "//div[contains(@class,'media-preview')] | " +
                        "//img[contains(@class,'media-thumb')] | " +
                        "//div[@data-testid='media-caption-input-container']")).Count > 0;
                }
                catch { return false; }
            }

            /// <summary>
            /// Sends the open media preview: Enter first, and if the caption box is still shown, a
            /// JavaScript click on a send button. The button path returns true after 800 ms without
            /// checking that the preview closed.
            /// </summary>
            private async Task<bool> TrySendAsync(CancellationToken ct)
            {
                try
                {
                    new Actions(_driver).SendKeys(Keys.Enter).Perform();
                    await Task.Delay(800, ct);
                    // Success for the Enter path means no visible caption container remains.
                    bool sent = !_driver.FindElements(By.XPath("//div[@data-testid='media-caption-input-container']"))
                        .Any(e => e.Displayed);
                    if (sent) return true;
                }
                catch { }

                try
                {
                    var btn = _driver.FindElements(By.XPath(
                        "//div[@data-testid='send' and @role='button'] | //span[@data-icon='send']/.. | " +
                        "//div[@aria-label='إرسال'] | //div[@aria-label='Send']"))
                        .FirstOrDefault(e => e.Displayed && e.Enabled);
                    if (btn != null)
                    {
                        ((IJavaScriptExecutor)_driver).ExecuteScript("arguments[0].click();", btn);
                        await Task.Delay(800, ct);
                        return true;
                    }
                }
                catch { }

                return false;
            }

            /// <summary>
            /// True for text that is only a clock time with an optional Arabic or English AM/PM
            /// marker, after trimming: "9:15", "09:15 PM" and "9:15م" match, "9:15:30" does not,
            /// and null or empty gives false. Callers use it to reject timestamps read as names or
            /// messages.
            /// </summary>
            private bool IsTimeOnly(string text)
            {
                if (string.IsNullOrEmpty(text)) return false;
                return System.Text.RegularExpressions.Regex.IsMatch(
                    text.Trim(), @"^\d{1,2}:\d{2}(\s*(ص|م|AM|PM|am|pm))?$");
            }


            // ✅ فحص رسائل جديدة بعد الإرسال — خفيف، بلا إغلاق المحادثة
            private async Task CheckForNewMessagesAfterSendAsync(string phoneNumber, CancellationToken ct)
            {
                // Runs right after a send while the chat is still open. It takes the last
                // CutoffMessageCount messages and queues customer messages timed within the last
                // two minutes. A message with no readable time gets DateTime.Now from
                // ExtractMessageTime and so counts as new; duplicates are left to
                // AddNewMessageAsync.
                try
                {
                    await Task.Delay(1000, ct);
                    var allMsgs = _driver.FindElements(
                        By.XPath("//div[contains(@data-testid,'msg-container')]")).ToList();
                    if (allMsgs.Count == 0)
                        allMsgs = _driver.FindElements(
                            By.XPath("//div[contains(@class,'message-in') or contains(@class,'message-out')]")).ToList();
                    if (allMsgs.Count == 0) return;

                    // With 25 messages and a cutoff of 10 the first 15 are skipped; a cutoff of 0
                    // skips them all, so nothing is checked.
                    int cutOff = Math.Min(_settings.CutoffMessageCount, allMsgs.Count);
                    var lastN = allMsgs.Skip(allMsgs.Count - cutOff).ToList();

                    var newCust = new List<(string Text, DateTime Time)>();
                    foreach (var msg in lastN)
                    {
                        try
                        {
                            var sender = GetSenderType(msg);
                            if (sender != "customer") continue;
                            var text = ExtractMessageText(msg);
                            if (string.IsNullOrWhiteSpace(text)) continue;
                            var t = ExtractMessageTime(msg);
                            if ((DateTime.Now - t).TotalMinutes <= 2)
                                newCust.Add((text, t));
                        }
                        catch { }
                    }

                    if (newCust.Count == 0) { Log($"  ✅ لا رسائل جديدة بعد الإرسال"); return; }

                    Log($"  📩 {newCust.Count} رسالة جديدة بعد الإرسال — إضافة للطابور");
                    string contactName = "";
                    try
                    {
                        // The outermost auto-direction span in the header is taken as the contact
                        // name; an empty name leaves AddNewMessageAsync to rely on the phone.
                        contactName = _driver.FindElements(
                            By.XPath("//header//span[@dir='auto' and not(ancestor::span[@dir='auto'])]")
                        ).FirstOrDefault()?.Text?.Trim() ?? "";
                    }
                    catch { }

                    // The phone is the one the message was sent to, not read again from the page.
                    foreach (var (msg, time) in newCust)
                        await AddNewMessageAsync(contactName, phoneNumber, msg, time);
                }
                catch (OperationCanceledException) { throw; }
                catch (Exception ex) { Log("  ⚠️ CheckForNewMessagesAfterSendAsync: " + ex.Message); }
            }

            /// <summary>
            /// Leaves an open chat in four escalating steps: a back button, Escape, browser Back,
            /// and finally a full reload. Each step stops as soon as IsOnChatList confirms the
            /// list. Cancellation is rethrown; other errors are logged.
            /// </summary>
            private async Task ReturnToListQuickAsync(CancellationToken ct = default)
            {
                try
                {
                    // ✅ محاولة 1: زر الرجوع
                    var btnXpaths = new[] {
            "//div[@data-testid='back']",
            "//button[@data-testid='back']",
            "//span[@data-icon='back']/..",
            "//div[@aria-label='رجوع']",
            "//div[@aria-label='Back']",
            "//header//div[@role='button'][1]"
        };

                    // The last XPath is the first header button, which serves as a back button
                    // when no labelled one exists.
                    foreach (var x in btnXpaths)
                    {
                        try
                        {
                            var back = _driver.FindElements(By.XPath(x))
                                .FirstOrDefault(e => e.Displayed && e.Enabled);
                            if (back == null) continue;

                            Log("  ⬅️ إغلاق المحادثة (زر الرجوع)");
                            try { back.Click(); }
                            catch { ((IJavaScriptExecutor)_driver).ExecuteScript("arguments[0].click();", back); }

                            // ✅ انتظار حتى تظهر القائمة
                            await WaitForListVisibleAsync(800, ct);

                            // تأكد أن زر الرجوع وصلنا للقائمة
                            if (IsOnChatList()) return;
                        }
                        catch { }
                    }

                    // ✅ محاولة 2: Escape
                    try
                    {
                        _driver.FindElement(By.TagName("body")).SendKeys(Keys.Escape);
                        await WaitForListVisibleAsync(500, ct);
                        if (IsOnChatList()) return;
                    }
                    catch { }

                    // ✅ محاولة 3: Back browser
                    try
                    {
                        _driver.Navigate().Back();
                        await WaitForListVisibleAsync(600, ct);
                        if (IsOnChatList()) return;
                    }
                    catch { }

                    // ✅ محاولة 4: reload (كحل أخير فقط)
                    Log("  🔄 reload كحل أخير");
                    // Reached only when the three quicker steps did not bring the list back.
                    _driver.Navigate().GoToUrl("https://web.whatsapp.com/");
                    await Task.Delay(_settings.PageLoadDelaySeconds * 1000, ct);
                }
                catch (OperationCanceledException) { throw; }
                catch (Exception ex) { Log("  ⚠️ ReturnToListQuickAsync: " + ex.Message); }
            }

            /// <summary>
            /// هل نحن في قائمة المحادثات أم داخل محادثة مفتوحة؟
            /// </summary>
            private bool IsOnChatList()
            {
                // Needs both chat rows and the chat list header, so an open chat, which also shows
                // rows in the side list, is not taken for the list when its header differs.
                try
                {
                    return _driver.FindElements(By.XPath("//div[@role='row']")).Count > 0
                        && _driver.FindElements(By.XPath("//header[@data-testid='chatlist-header']")).Count > 0;
                }
                catch { return false; }
            }

            /// <summary>
            /// انتظار حتى تظهر قائمة المحادثات (polling كل 80ms)
            /// </summary>
            private async Task WaitForListVisibleAsync(int maxMs, CancellationToken ct)
            {
                // Polls every 80 ms and returns silently when time runs out; callers check
                // IsOnChatList themselves. Cancellation during the delay throws, while
                // cancellation seen at the loop check just ends the wait.
                var deadline = DateTime.Now.AddMilliseconds(maxMs);
                while (DateTime.Now < deadline && !ct.IsCancellationRequested)
                {
                    if (IsOnChatList()) return;
                    await Task.Delay(80, ct);
                }
            }

            /// <summary>
            /// Same reload as EnsureWebLoadedAsync, but every failure, cancellation included, is
            /// logged and swallowed.
            /// </summary>
            public async Task ReloadWhatsAppWebAsync(CancellationToken cancellationToken = default)
            {
                try
                {
                    Log("🔄 إعادة تحميل واتساب ويب...");
                    _driver.Navigate().GoToUrl("https://web.whatsapp.com/");
                    await Task.Delay(_settings.PageLoadDelaySeconds * 1000, cancellationToken);
                    Log("✅ تم إعادة تحميل واتساب ويب بنجاح.");
                }
                catch (Exception ex)
                {
                    Log($"❌ خطأ في إعادة تحميل واتساب ويب: {ex.Message}");
                }
            }
            /// <summary>
            /// تحليل المحادثة بأمان – نسخة مع LastMyMessageTime
            /// </summary>
            private async Task<ConversationAnalysis> AnalyzeConversationSafelyAsync(ChromeDriver driver, DateTime lastMyReplyTime = default)
            {
                // Reads up to CutoffMessageCount recent messages, or 10 when that setting is 0 or
                // less, from newest to oldest into my and customer lists. Customer messages at or
                // before lastMyReplyTime are dropped, and later ones are filtered again against
                // the newest message of the account found on screen.
                int maxMessages = _settings.CutoffMessageCount > 0 ? _settings.CutoffMessageCount : 10;

                ConversationAnalysis result = new ConversationAnalysis
                {
                    LastSender = "unknown",
                    LastMessage = "",
                    LastMessageTime = DateTime.Now,
                    CustomerMessages = new List<Tuple<string, DateTime>>(),
                    MyMessages = new List<Tuple<string, DateTime>>(),
                    HasUnreadIcon = false,
                    MessageCount = 0,
                    LastMyMessageTime = null
                };

                try
                {
                    await Task.Delay(_settings.ScrollDelaySeconds * 1000);

                    // تحميل جميع الرسائل
                    var scrollableArea = driver.FindElements(By.XPath("//div[@data-testid='conversation-panel-messages']")).FirstOrDefault()
                                     ?? driver.FindElements(By.XPath("//div[contains(@class,'copyable-area')]//div[contains(@class,'scrollable')]")).FirstOrDefault()
                                     ?? driver.FindElements(By.XPath("//div[contains(@class,'message-in')]/ancestor::div[contains(@class,'scrollable')]")).FirstOrDefault()
                                     ?? driver.FindElement(By.TagName("body"));

                    // When no message panel is found the body element is scrolled instead.
                    driver.ExecuteScript("arguments[0].scrollTop = arguments[0].scrollHeight;", scrollableArea);
                    await Task.Delay(500);

                    var messages = driver.FindElements(By.XPath("//div[contains(@data-testid,'msg-container')]")).ToList();
                    if (messages.Count == 0)
                        messages = driver.FindElements(By.XPath("//div[contains(@class,'message-in') or contains(@class,'message-out')]")).ToList();

                    if (messages.Count == 0)
                    {
                        Log($"  ⚠️ لا توجد رسائل في هذه المحادثة");
                        return result;
                    }

                    result.MessageCount = messages.Count;

                    // Takes the last maxMessages elements; with fewer on the page, all of them.
                    var last10 = messages.Skip(Math.Max(0, messages.Count - maxMessages)).ToList();
                    Log($"  📨 إجمالي: {messages.Count} | " + $"سيتم فحص آخر {maxMessages} (CutoffMessageCount={_settings.CutoffMessageCount})");

                    var reversedMessages = last10.ToList();
                    // Newest first, so the first element seen is the latest message.
                    reversedMessages.Reverse();

                    int myMsgCount = 0;
                    int customerMsgCount = 0;
                    DateTime? lastMyTime = null;
                    DateTime now = DateTime.Now;

                    foreach (var msg in reversedMessages)
                    {
                        try
                        {
                            var sender = GetSenderType(msg);
                            var text = ExtractMessageText(msg);
                            if (string.IsNullOrEmpty(text)) continue;
                            var msgTime = ExtractMessageTime(msg);
                            // A time in the future, such as one placed yesterday wrongly, is
                            // capped at now.
                            if (msgTime > now) msgTime = now;

                            if (lastMyReplyTime != default && msgTime <= lastMyReplyTime && sender == "customer")
                            {
                                Log($"  ⏭️ تجاهل رسالة قديمة ({msgTime:HH:mm}) " +
                                    $"≤ آخر ردي ({lastMyReplyTime:HH:mm})");
                                continue;
                            }

                            if (sender == "me")
                            {
                                myMsgCount++;
                                result.MyMessages.Add(Tuple.Create(text, msgTime));
                                result.LastSender = "me";
                                if (lastMyTime == null || msgTime > lastMyTime)
                                {
                                    lastMyTime = msgTime;
                                    Log($"    📤 آخر رسالة مني: \"{text}\" في {msgTime:HH:mm:ss}");
                                }
                            }
                            else if (sender == "customer")
                            {
                                customerMsgCount++;
                                result.CustomerMessages.Add(Tuple.Create(text, msgTime));
                                result.LastSender = "customer";
                            }

                            // A reference compare with the first element picks the newest message;
                            // if its text was empty it was skipped, and LastMessage keeps its
                            // empty default.
                            if (msg == reversedMessages.First())
                            {
                                result.LastMessage = text;
                                result.LastMessageTime = msgTime;
                            }
                        }
                        catch (StaleElementReferenceException)
                        {
                            Log($"    ⚠️ عنصر قديم، تخطي...");
                        }
                        catch (Exception ex)
                        {
                            Log($"    ⚠️ خطأ في رسالة: {ex.Message}");
                        }
                    }

                    result.LastMyMessageTime = lastMyTime;
                    // Customer messages go back to oldest-first order for callers.
                    result.CustomerMessages.Reverse();

                    if (lastMyTime != null)
                    {
                        int originalCount = result.CustomerMessages.Count;
                        // Only customer messages strictly after the account's latest message are
                        // kept.
                        result.CustomerMessages = result.CustomerMessages
                            .Where(m => m.Item2 > lastMyTime.Value).ToList();
                        int filtered = originalCount - result.CustomerMessages.Count;
                        if (filtered > 0)
                            Log($"  🧹 تجاهل {filtered} " +
                                $"رسالة قبل ردي الأخير ({lastMyTime.Value:HH:mm})");
                    }

                    Log($"  📊 رسائلي={myMsgCount} | " +
                        $"رسائل العميل الجديدة={result.CustomerMessages.Count} | " +
                        $"آخر مرسل={result.LastSender}");
                }
                catch (Exception ex)
                {
                    Log($"  ❌ خطأ في تحليل المحادثة: {ex.Message}");
                }

                return result;
            }

            /// <summary>
            /// فحص المحادثات غير المقروءة فقط (مع السرعة وبدون lock)
            /// </summary>
            private async Task<List<ChatPreview>> ScanUnreadChatsOnlyAsync()
            {
                // ضغط زر غير مقروء
                bool tabClicked = await ClickUnreadTabAsync();
                if (!tabClicked)
                {
                    Log("❌ لم نتمكن من الضغط على زر 'غير مقروء'، لن يتم فحص أي محادثة.");
                    return new List<ChatPreview>();
                }

                List<ChatPreview> chats = new List<ChatPreview>();
                try
                {
                    Log("\n🔍 جلب المحادثات بعد تطبيق فلتر 'غير مقروء'...");
                    var wait = new WebDriverWait(_driver, TimeSpan.FromSeconds(10));
                    wait.Until(d => d.FindElements(By.XPath("//div[@role='row']")).Count > 0);

                    var chatElements = _driver.FindElements(By.XPath("//div[@role='row']")).ToList();
                    Log($"📋 عدد المحادثات الظاهرة: {chatElements.Count}");

                    for (int i = 0; i < chatElements.Count; i++)
                    {
                        try
                        {
                            var preview = ExtractChatPreview(chatElements[i]);
                            if (preview != null)
                            {
                                preview.HasUnread = true;
                                chats.Add(preview);
                                Log($"  {i + 1}. {preview.ContactName}");
                            }
                        }
                        catch (StaleElementReferenceException)
                        {
                            // A stale row is read once more from a fresh list at the same index,
                            // if that index still exists.
                            var freshList = _driver.FindElements(By.XPath("//div[@role='row']")).ToList();
                            if (i < freshList.Count)
                            {
                                var preview = ExtractChatPreview(freshList[i]);
                                if (preview != null)
                                {
                                    preview.HasUnread = true;
                                    chats.Add(preview);
                                    Log($"  {i + 1}. {preview.ContactName} (بعد استثناء)");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log($"  ⚠️ خطأ في المحادثة {i + 1}: {ex.Message}");
                        }
                    }

                    Log($"✅ اكتمل الجلب: {chats.Count} محادثة غير مقروء.");
                }
                catch (Exception ex) { Log("❌ خطأ في ScanUnreadChatsOnlyAsync: " + ex.Message); }
                return chats;
            }

            /// <summary>
            /// إغلاق أي نافذة منبثقة (تجاهل / متابعة / إغلاق) قبل فتح محادثة
            /// </summary>
            private async Task CloseAnyPopupAsync()
            {
                // Tries the XPaths in order and clicks the first displayed, enabled match, then
                // stops, so one call closes at most one popup. The last XPath is a send button
                // after the media caption box, so calling this while a media preview is open sends
                // it.
                try
                {
                    var popupXpaths = new[]
                    {
            "//div[@role='button'][@aria-label='إغلاق']",
            "//div[@role='button'][@aria-label='Close']",
            "//div[contains(text(),'تجاهل')]",
            "//button[contains(text(),'تجاهل')]",
            "//div[@role='button'][contains(text(),'تجاهل')]",
            "//div[contains(text(),'Dismiss')]",
            "//button[contains(text(),'Dismiss')]",
            "//button[contains(text(),'متابعة')]",
            "//div[@role='button'][contains(text(),'متابعة')]",
            "//button[contains(text(),'Continue')]",
            "//button[contains(text(),'حسناً')]",
            "//button[contains(text(),'OK')]",
            "//div[@data-testid='popup-contents']//button",
            "//div[@data-testid='media-caption-input-container']//following::div[@role='button'][@data-testid='send']"
        };

                    foreach (var xpath in popupXpaths)
                    {
                        try
                        {
                            var popups = _driver.FindElements(By.XPath(xpath)).Where(e => e.Displayed && e.Enabled).ToList();
                            if (popups.Count > 0)
                            {
                                // The log keeps the text after the last bracket, e.g.
                                // @aria-label='Close' from the close-button XPath.
                                Log($"  🔕 إغلاق popup: {xpath.Split('[').Last().TrimEnd(']')}");
                                try { popups.First().Click(); }
                                catch { ((IJavaScriptExecutor)_driver).ExecuteScript("arguments[0].click();", popups.First()); }
                                // A short pause lets the popup close before the caller acts on the
                                // page.
                                await Task.Delay(300);
                                break;
                            }
                        }
                        catch { }
                    }
                }
                catch { }
            }

            /// <summary>
            /// إغلاق نافذة إرسال الملف إن ظلت عالقة
            /// </summary>
            private async Task DismissMediaSendDialogAsync(CancellationToken ct = default)
            {
                // Clicks the first shown button from the list, send buttons first, then dismiss
                // and close buttons, so a visible send button sends the media rather than
                // discarding it. Two rounds are made, half a second apart, and at most one button
                // is clicked.
                var popupXpaths = new[]
                {
        // زر الإرسال/المتابعة (الأهم عند الضغط عليه يتم الإرسال)
        "//div[@data-testid='send' and @role='button']",
        "//span[@data-icon='send']/..",
        // زر التجاهل/الرفض
        "//div[contains(text(),'تجاهل') and @role='button']",
        "//button[contains(text(),'تجاهل')]",
        "//div[contains(text(),'Dismiss') and @role='button']",
        // زر الإغلاق
        "//div[@aria-label='إغلاق' and @role='button']",
        "//div[@aria-label='Close' and @role='button']",
        "//div[@data-testid='popup-contents']//button"
    };

                for (int attempt = 0; attempt < 2; attempt++)
                {
                    foreach (var xpath in popupXpaths)
                    {
                        try
                        {
                            var btn = _driver.FindElements(By.XPath(xpath)).FirstOrDefault(e => e.Displayed && e.Enabled);
                            if (btn != null)
                            {
                                Log("  ✅ إغلاق نافذة الإرسال");
                                try { btn.Click(); }
                                catch { ((IJavaScriptExecutor)_driver).ExecuteScript("arguments[0].click();", btn); }
                                await Task.Delay(300, ct);
                                return;
                            }
                        }
                        catch { }
                    }
                    if (attempt == 0) await Task.Delay(500, ct); // انتظر قليلاً ثم حاول مرة أخرى
                }
            }

            /// <summary>
            /// الخطوة 0: التأكد من تحميل واتساب ويب
            /// </summary>
            private async Task<bool> Step0_EnsureWhatsAppWebLoadedAsync()
            {
                // Navigates only when the current URL is not the WhatsApp Web page, then waits up
                // to 15 seconds for the side panel; any failure gives false.
                Log("🌐 [الخطوة 0] التأكد من فتح واتساب ويب...");
                try
                {
                    if (!_driver.Url.Contains("web.whatsapp.com"))
                    {
                        Log("⚠️ لسنا في صفحة الواتساب، جاري الانتقال...");
                        _driver.Navigate().GoToUrl("https://web.whatsapp.com/");
                        await Task.Delay(_settings.PageLoadDelaySeconds * 1000);
                    }
                    var wait = new WebDriverWait(_driver, TimeSpan.FromSeconds(15));
                    wait.Until(d => d.FindElement(By.XPath("//div[@id='side']")));
                    Log("✅ [الخطوة 0] واتساب ويب مفتوح وجاهز.");
                    return true;
                }
                catch (Exception ex) { Log("❌ [الخطوة 0] خطأ: " + ex.Message); return false; }
            }

            /// <summary>
            /// الضغط على زر "الكل"
            /// </summary>
            public async Task<bool> ClickAllTabAsync(CancellationToken cancellationToken = default)
            {
                // Returns to the main list, then clicks the first shown element whose text
                // contains the Arabic or English word for All. When none is found the page is
                // reloaded and false returned.
                try
                {
                    await EnsureMainChatListWithoutReloadAsync(cancellationToken);

                    var allTab = _driver.FindElements(By.XPath("//*[contains(text(), 'الكل') or contains(text(), 'All')]")).FirstOrDefault(e => e.Displayed);
                    if (allTab != null)
                    {
                        Log("🔽 جاري النقر على زر 'الكل'...");
                        ((IJavaScriptExecutor)_driver).ExecuteScript("arguments[0].scrollIntoView({block: 'center'});", allTab);
                        await Task.Delay(300, cancellationToken);
                        // A JavaScript click is the fallback only when the normal click is
                        // intercepted.
                        try { allTab.Click(); }
                        catch (OpenQA.Selenium.ElementClickInterceptedException) { ((IJavaScriptExecutor)_driver).ExecuteScript("arguments[0].click();", allTab); }
                        await Task.Delay(_settings.QuickWaitMilliseconds, cancellationToken);
                        return true;
                    }
                    else
                    {
                        Log("⚠️ لم يتم العثور على زر 'الكل'، جاري إعادة تحميل الصفحة...");
                        _driver.Navigate().GoToUrl("https://web.whatsapp.com/");
                        await Task.Delay(_settings.PageLoadDelaySeconds * 1000, cancellationToken);
                        return false;
                    }
                }
                catch (Exception ex) { Log("❌ خطأ في الضغط على 'الكل': " + ex.Message); return false; }
            }

            /// <summary>
            /// الضغط على زر "غير مقروءة" (نسخة محسّنة بـ polling)
            /// </summary>
            public async Task<bool> ClickUnreadTabAsync(CancellationToken cancellationToken = default)
            {
                // Returns to the main list, finds the unread filter by its text or by a button in
                // the side panel, clicks it, and waits up to two seconds for rows. It returns true
                // after the click whether or not rows appear; false means no button was found or
                // an error occurred.
                try
                {
                    await EnsureMainChatListWithoutReloadAsync(cancellationToken);

                    // 1) XPath متعدد الاستراتيجيات
                    IWebElement unreadTab = null;

                    // 1.1) البحث بالنص
                    var textMatches = _driver.FindElements(By.XPath(
                        "//*[text()='غير مقروءة' or text()='غير مقروء'" +
                        "    or text()='Unread' or text()='unread'" +
                        "   or contains(text(),'مقروء')" +
                        "   or contains(translate(text(),'UNREAD','unread'),'unread')]"))
                        .Where(e => e.Displayed).ToList();

                    if (textMatches.Count > 0)
                        unreadTab = textMatches.First();

                    // 1.2) فحص أزرار في منطقة القائمة فقط — role + text
                    if (unreadTab == null)
                    {
                        // Second search: buttons and list items inside the side panel whose text
                        // holds the Arabic stem or unread in any case.
                        var listItems = _driver.FindElements(By.XPath(
                            "//div[@id='side']//*[@role='button' or @role='listitem' or self::button]"))
                            .Where(e => e.Displayed).ToList();

                        foreach (var el in listItems)
                        {
                            try
                            {
                                var t = el.Text?.Trim() ?? "";
                                if (t.Contains("مقروء") || t.ToLower().Contains("unread"))
                                { unreadTab = el; break; }
                            }
                            catch { }
                        }
                    }

                    if (unreadTab == null)
                    {
                        Log("❌ لم يُعثر على زر 'غير مقروءة'.");
                        return false;
                    }

                    Log($"🔽 النقر على: '{unreadTab.Text}'");
                    // A JavaScript click is the fallback for any click failure.
                    try { unreadTab.Click(); }
                    catch { ((IJavaScriptExecutor)_driver).ExecuteScript("arguments[0].click();", unreadTab); }

                    // ✅ 2) polling سريع — 100ms × 20 = 2 ثانيتين أقصى
                    for (int i = 0; i < 20; i++)
                    {
                        await Task.Delay(100, cancellationToken);
                        int fc = _driver.FindElements(By.XPath("//div[@role='row']")).Count;
                        if (fc > 0)
                        {
                            Log($"📊 عدد المحادثات غير المقروءة: {fc}");
                            Log("✅ تم النقر على زر 'غير مقروءة' بنجاح.");
                            return true;
                        }
                    }

                    // 3) لا توجد محادثات — هذا قرار صحيح
                    Log("ℹ️ لا توجد محادثات غير مقروءة.");
                    return true;
                }
                catch (Exception ex) { Log("❌ ClickUnreadTabAsync: " + ex.Message); return false; }
            }

            /// <summary>
            /// Public entry to Step2_GetUnreadChatsAsync; it does not click the filter first.
            /// </summary>
            public async Task<List<ChatPreview>> GetUnreadChatsAsync(CancellationToken cancellationToken = default)
            {
                return await Step2_GetUnreadChatsAsync(cancellationToken);
            }

            /// <summary>
            /// النقر على زر "الكل" فقط بدون أي إعادة تصفية (مستخدم في الفحص اليدوي)
            /// </summary>
            private async Task<bool> Step1_ClickAllTabOnlyAsync(CancellationToken cancellationToken = default)
            {
                // Clicks an element whose whole text is exactly the Arabic or English word for
                // All, without returning to the list or reloading first. Returns false when none
                // is shown; cancellation is rethrown.
                try
                {
                    var allTab = _driver.FindElements(
                        By.XPath("//*[text()='الكل' or text()='All']"))
                        .FirstOrDefault(e => e.Displayed);

                    if (allTab != null)
                    {
                        try { allTab.Click(); }
                        catch
                        {
                            ((IJavaScriptExecutor)_driver).ExecuteScript("arguments[0].click();", allTab);
                        }
                        // A short pause lets the list re-render with the All filter.
                        await Task.Delay(150, cancellationToken);
                        return true;
                    }
                    return false;
                }
                catch (OperationCanceledException) { throw; }
                catch (Exception ex)
                {
                    Log("❌ Step1_ClickAllTabOnlyAsync: " + ex.Message);
                    return false;
                }
            }

            /// <summary>
            /// إغلاق أي نافذة منبثقة
            /// </summary>
            private void CloseAnyPopup()
            {
                // Synchronous variant that closes one labelled close button and blocks the thread
                // for QuickWaitMilliseconds after the click.
                try
                {
                    var popups = _driver.FindElements(By.XPath("//div[@role='button'][@aria-label='إغلاق' or @aria-label='Close']"));
                    if (popups.Count > 0)
                    {
                        popups.First().Click();
                        Thread.Sleep(_settings.QuickWaitMilliseconds);
                    }
                }
                catch { }
            }

            /// <summary>
            /// التحقق من صلاحية الجلسة
            /// </summary>
            private bool IsSessionValid()
            {
                // The session counts as valid when the page has a body; any driver error gives
                // false.
                try
                {
                    return _driver.FindElements(By.TagName("body")).Count > 0;
                }
                catch
                {
                    return false;
                }
            }

            /// <summary>
            /// تحديث إحصائيات الطابور
            /// </summary>
            private void UpdateQueueStats()
            {
                // FailedCount is set to 0 here, and CompletedCount, RetryCount and
                // CurrentProcessing keep their defaults, so the text form shows none for the
                // current message.
                QueueStats stats = new QueueStats
                {
                    PendingCount = _messageQueue?.GetPendingCount() ?? 0,
                    PriorityCount = _messageQueue?.GetPriorityCount() ?? 0,
                    FailedCount = 0
                };
                OnQueueStatsUpdated?.Invoke(stats);
                OnQueueStatsChanged?.Invoke(stats.ToString());
            }

            /// <summary>
            /// الحصول على إحصائيات البوت
            /// </summary>
            public BotStats GetStats()
            {
                // A snapshot of counters at call time; ProcessedMessages counts messages with at
                // least one reply part sent since this instance was made.
                return new BotStats
                {
                    TotalChats = _chatSnapshots.Count,
                    ActiveChats = _activeChatIds.Count,
                    QueueCount = _messageQueue?.GetPendingCount() ?? 0,
                    ProcessedMessages = _messagesProcessed
                };
            }

            /// <summary>
            /// Runs one full queue pass with no token; the suspend and busy checks in
            /// ProcessMessageQueueAsync still apply.
            /// </summary>
            public async Task ProcessQueueManuallyAsync()
            {
                await ProcessMessageQueueAsync();
            }

            // ==================== وظائف إضافية ====================
            public async Task EnsureMainChatListWithoutReloadAsync(CancellationToken cancellationToken = default)
            {
                // Returns to the main list without a reload when possible: nothing to do if
                // already there; browser Back when the header shows more than one button; then up
                // to five seconds for the side panel. Any failure falls back to a full reload
                // through EnsureMainChatListAsync.
                try
                {
                    if (IsOnChatList())
                        return;

                    // الخروج أولاً من المحادثة المفتوحة
                    if (_driver.FindElements(By.XPath("//header//div[@role='button']")).Count > 1)
                    {
                        Log("  ⬅️ نضغط زر الرجوع للخروج من المحادثة");
                        _driver.Navigate().Back();
                        // Up to 1.5 seconds for the list after Back.
                        await WaitForListVisibleAsync(1500, cancellationToken);
                    }

                    // الانتظار إذا لم تظهر القائمة بعد
                    if (!IsOnChatList())
                    {
                        var wait = new WebDriverWait(_driver, TimeSpan.FromSeconds(5));
                        // Throws after five seconds without the side panel, which sends control to
                        // the reload in the catch.
                        wait.Until(d => d.FindElements(By.XPath("//div[@id='side']")).Count > 0);
                    }

                    Log($"✅ نحن الآن في القائمة الرئيسية.");
                }
                catch (Exception ex)
                {
                    Log($"⚠️ EnsureMainChatList: {ex.Message}");
                    // A cancellation is caught here as well; the reload then navigates and its
                    // delay throws the cancellation again.
                    await EnsureMainChatListAsync(cancellationToken);
                }
            }
            /// <summary>
            /// الحصول على معلومات المحادثات النشطة
            /// </summary>
            public List<string> GetActiveChatsInfo()
            {
                // Lists up to 10 active chats that have snapshots, four lines each including a
                // blank separator. Ids without a snapshot are skipped and do not count toward the
                // 10.
                var info = new List<string>();
                int count = 0;

                foreach (var chatId in _activeChatIds)
                {
                    if (count >= 10) break;

                    if (_chatSnapshots.TryGetValue(chatId, out var snapshot))
                    {
                        string identifier = !string.IsNullOrEmpty(snapshot.PhoneNumber) ? snapshot.PhoneNumber : snapshot.ContactName;
                        info.Add($"• {snapshot.ContactName}: {identifier}");
                        info.Add($"  آخر رسالة: {snapshot.LastMessage ?? "لا يوجد"}");
                        info.Add($"  الوقت: {snapshot.LastMessageTime:HH:mm:ss dd/MM}");
                        info.Add("");
                        count++;
                    }
                }

                return info;
            }

            #endregion

            // ==================== الإغلاق ====================
            public void Dispose()
            {
                // Stops the timer and loop flags, then empties the memory queue; the database
                // queue and the driver are not touched here.
                Stop();
                _messageQueue?.Clear();
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Counters sent with OnQueueStatsUpdated; UpdateQueueStats fills only the pending and
            /// priority counts.
            /// </summary>
            public class QueueStats
            {
                public int PendingCount { get; set; }
                public int PriorityCount { get; set; }
                public int FailedCount { get; set; }
                public int CompletedCount { get; set; }
                public int RetryCount { get; set; }
                public BotMessage CurrentProcessing { get; set; }

                /// <summary>
                /// Produces the one-line summary passed to OnQueueStatsChanged.
                /// </summary>
                public override string ToString()
                {
                    return $"⚡ الحالي: {CurrentProcessing?.PhoneNumber ?? "لا يوجد"} | " +
                           $"⏳ في الانتظار: {PendingCount} | " +
                           $"✅ تم: {CompletedCount} | " +
                           $"❌ فشل: {FailedCount} | " +
                           $"🔁 إعادة: {RetryCount}";
                }
            }

            /// <summary>
            /// Counters returned by GetStats.
            /// </summary>
            public class BotStats
            {
                public int TotalChats { get; set; }
                public int ActiveChats { get; set; }
                public int QueueCount { get; set; }
                public int ProcessedMessages { get; set; }
            }
        }



        /// <summary>
        /// One chat row as read from the list. LastSender holds "me" or "customer", and
        /// MessageStatus holds sent, delivered, read, unknown or received.
        /// </summary>
        public class ChatPreview
        {
            public string PhoneNumber { get; set; }
            public string ContactName { get; set; }
            public string LastMessagePreview { get; set; }
            public string LastSender { get; set; }
            /// <summary>
            /// ExtractChatPreview does not set this, so it keeps DateTime.MinValue.
            /// </summary>
            public DateTime LastMessageTime { get; set; }
            public bool HasUnread { get; set; }
            public string MessageStatus { get; set; }
        }
        /// <summary>
        /// Result of AnalyzeConversationSafelyAsync; each message tuple holds the text and its
        /// time.
        /// </summary>
        public class ConversationAnalysis
        {
            public string MessageId { get; set; }
            /// <summary>
            /// Oldest first, and limited to messages after the account's latest message when one
            /// was found.
            /// </summary>
            public List<Tuple<string, DateTime>> CustomerMessages { get; set; } = new List<Tuple<string, DateTime>>();
            public List<Tuple<string, DateTime>> MyMessages { get; set; } = new List<Tuple<string, DateTime>>();
            public List<string> AllMessages { get; set; } = new List<string>();
            public bool HasUnread { get; set; }
            public string LastMessage { get; set; }
            public string LastSender { get; set; }
            public DateTime LastMessageTime { get; set; }
            public int MessageCount { get; set; }
            public bool HasUnreadIcon { get; set; }
            /// <summary>
            /// Null when no message of the account was found among those read.
            /// </summary>
            public DateTime? LastMyMessageTime { get; set; }
        }
        /// <summary>
        /// Name and phone read from a profile pane by ExtractContactFromProfile.
        /// </summary>
        public class ContactInfo
        {
            public string Name { get; set; }
            public string PhoneNumber { get; set; }
            public bool IsBusiness { get; set; }
        }
    }
}
