/*
 * Reads and writes the bot's SQLite database, WhatsAppBot.db, covering message statistics and
 * search, a per-phone log of sent replies, the schedule for scanning chats, the outgoing
 * MessageQueue and stuck system tasks. Every method opens its own short-lived connection from the
 * shared static connection string and disposes it before returning, so no connection or
 * transaction state carries between calls. Most methods catch every exception, log it through
 * LogDebug or drop it, and return an empty list, zero, false or an empty string.
 * InsertQueueMessage, EnsureMessageQueueColumns and ExecuteNonQuery let exceptions reach the
 * caller. Schema helpers add missing columns or rebuild Replies, and on an older database
 * EnsureMessageQueueColumns must run before InsertQueueMessage, which writes VoicePath.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;

namespace QuateFen.Windows
{
    public partial class DatabaseHelper
    {
        // ✅ استخدام مسار ثابت للداتا بيس (في مجلد التشغيل)
        private static string dbPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WhatsAppBot.db");
        /// <summary>
        /// Built once when the type is initialised from dbPath, which resolves next to the running
        /// executable rather than the working directory, so every call in this class targets the
        /// same file whatever the current directory is.
        /// </summary>
        private static string connectionString = $"Data Source={dbPath};Version=3;";

        private static readonly object _dbLock = new object();

        #region Statistics

        /// <summary>
        /// Runs four separate queries on one connection and returns a dictionary keyed
        /// TotalMessages, RepliedMessages, ActiveConversations and TopKeywords. On success the
        /// three counts are boxed long values, because SQLite COUNT(*) comes back as Int64. If any
        /// query throws, the catch overwrites all four keys with boxed int 0 and an empty list, so
        /// a caller unboxing must allow for both int and long.
        /// </summary>
        public Dictionary<string, object> GetStatistics()
        {
            var stats = new Dictionary<string, object>();

            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();

                    // إجمالي الرسائل
                    using (var cmd = new SQLiteCommand("SELECT COUNT(*) FROM Messages", conn))
                        stats["TotalMessages"] = (long)cmd.ExecuteScalar();

                    // الرسائل المُردود عليها
                    using (var cmd = new SQLiteCommand("SELECT COUNT(*) FROM Messages WHERE IsReplied = 1", conn))
                        stats["RepliedMessages"] = (long)cmd.ExecuteScalar();

                    // المحادثات النشطة
                    using (var cmd = new SQLiteCommand("SELECT COUNT(*) FROM Conversations WHERE IsActive = 1", conn))
                        stats["ActiveConversations"] = (long)cmd.ExecuteScalar();

                    // أكثر 5 كلمات مفتاحية استخداماً
                    using (var cmd = new SQLiteCommand("SELECT Keyword, UseCount FROM Keywords ORDER BY UseCount DESC LIMIT 5", conn))
                    {
                        // Each entry is preformatted text rather than a pair: a keyword "hello"
                        // used 12 times becomes "hello (12)". At most five entries, highest
                        // UseCount first.
                        var keywords = new List<string>();
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                                keywords.Add($"{reader["Keyword"]} ({reader["UseCount"]})");
                        }
                        stats["TopKeywords"] = keywords;
                    }
                }
            }
            catch (Exception)
            {
                // Replaces any values already set by queries that succeeded before the failure, so
                // a partial result never mixes real counts with missing keys.
                stats["TotalMessages"] = 0;
                stats["RepliedMessages"] = 0;
                stats["ActiveConversations"] = 0;
                stats["TopKeywords"] = new List<string>();
            }

            return stats;
        }

        #endregion


        #region Message History

        /// <summary>
        /// Returns up to limit rows of Messages, newest MessageTime first, each mapped to a
        /// BotMessage with null text columns turned into empty strings.
        /// </summary>
        public List<BotMessage> GetRecentMessages(int limit = 50)
        {
            var messages = new List<BotMessage>();

            try
            {
                // On any exception the catch below swallows it and the method returns whatever
                // rows were read before the failure, which may be a partial list.
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();

                    using (var cmd = new SQLiteCommand(@"
                        SELECT * FROM Messages 
                        ORDER BY MessageTime DESC 
                        LIMIT @limit;", conn))
                    {
                        cmd.Parameters.AddWithValue("@limit", limit);

                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                messages.Add(new BotMessage
                                {
                                    Id = Convert.ToInt32(reader["Id"]),
                                    Time = Convert.ToDateTime(reader["MessageTime"]),
                                    Sender = reader["SenderName"]?.ToString() ?? "",
                                    PhoneNumber = reader["PhoneNumber"]?.ToString() ?? "",
                                    Message = reader["Message"]?.ToString() ?? "",
                                    Reply = reader["Reply"]?.ToString() ?? "",
                                    Status = reader["Status"]?.ToString() ?? ""
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // نظام صامت لجلب الرسائل
            }

            return messages;
        }

        #endregion

        #region Replies Tracking (منع الرد المتكرر)

        /// <summary>
        /// Scans the reader's result columns by name, ignoring case, and returns true on the first
        /// match; a reader with zero fields yields false.
        /// </summary>
        private bool ColumnExists(SQLiteDataReader reader, string columnName)
        {
            // ✅ التحقق من وجود عمود في النتائج
            for (int i = 0; i < reader.FieldCount; i++)
            {
                if (reader.GetName(i).Equals(columnName, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        private void CreateRepliesTable()
        {
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();

                    // ✅ جدول الردود
                    string sql = @"
                CREATE TABLE IF NOT EXISTS Replies (
                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                    MessageId INTEGER,
                    PhoneNumber TEXT,
                    OriginalMessage TEXT,
                    ReplyText TEXT,
                    ReplyTime DATETIME,
                    Success BOOLEAN,
                    FOREIGN KEY(MessageId) REFERENCES Messages(Id)
                )";

                    using (var cmd = new SQLiteCommand(sql, conn))
                        cmd.ExecuteNonQuery();

                    // ✅ التحقق من وجود الأعمال المطلوبة وإضافتها إذا لم تكن موجودة
                    string checkSql = "PRAGMA table_info(Replies)";
                    bool hasMessageId = false, hasPhone = false, hasOriginal = false,
                         hasReply = false, hasTime = false, hasSuccess = false;

                    using (var cmd = new SQLiteCommand(checkSql, conn))
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string colName = reader["name"].ToString();
                            if (colName == "MessageId") hasMessageId = true;
                            if (colName == "PhoneNumber") hasPhone = true;
                            if (colName == "OriginalMessage") hasOriginal = true;
                            if (colName == "ReplyText") hasReply = true;
                            if (colName == "ReplyTime") hasTime = true;
                            if (colName == "Success") hasSuccess = true;
                        }
                    }

                    // ✅ إذا لم تكن موجودة، احذف الجدول وأعد إنشاءه
                    if (!hasMessageId || !hasPhone || !hasOriginal || !hasReply || !hasTime || !hasSuccess)
                    {
                        try
                        {
                            // The drop has to come first because CREATE TABLE IF NOT EXISTS does
                            // nothing when a table of that name already exists, even with the
                            // wrong columns.
                            using (var cmd = new SQLiteCommand("DROP TABLE IF EXISTS Replies", conn))
                                cmd.ExecuteNonQuery();

                            using (var cmd = new SQLiteCommand(sql, conn))
                                cmd.ExecuteNonQuery();
                        }
                        catch (Exception)
                        {
                            // نظام صامت لإعادة إنشاء الجدول
                        }
                    }
                }
            }
            catch (Exception)
            {
                // نظام صامت لإنشاء الجدول
            }
        }

        /// <summary>
        /// Inserts one row into Replies stamped with the local time now and returns its new rowid,
        /// or 0 if anything throws. Null strings are stored as empty text and success as 1 or 0.
        /// The trailing SELECT last_insert_rowid() runs in the same command on the same connection,
        /// so it returns the id of this insert and not one from another connection.
        /// </summary>
        public int AddReply(int messageId, string phoneNumber, string originalMessage,
            string replyText, bool success)
        {
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();

                    using (var cmd = new SQLiteCommand(@"
                INSERT INTO Replies (MessageId, PhoneNumber, OriginalMessage, ReplyText, ReplyTime, Success)
                VALUES (@messageId, @phone, @original, @reply, @time, @success);
                SELECT last_insert_rowid();", conn))
                    {
                        cmd.Parameters.AddWithValue("@messageId", messageId);
                        cmd.Parameters.AddWithValue("@phone", phoneNumber ?? "");
                        cmd.Parameters.AddWithValue("@original", originalMessage ?? "");
                        cmd.Parameters.AddWithValue("@reply", replyText ?? "");
                        cmd.Parameters.AddWithValue("@time", DateTime.Now);
                        cmd.Parameters.AddWithValue("@success", success ? 1 : 0);

                        return Convert.ToInt32(cmd.ExecuteScalar());
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug($"❌ خطأ في إضافة رد: {ex.Message}");
                return 0;
            }
        }

        /// <summary>
        /// Returns the ReplyText of the most recent Replies row for the phone number, ordered by
        /// ReplyTime. An empty string comes back both when no row exists and on error, so callers
        /// cannot tell those cases from a reply whose stored text was empty.
        /// </summary>
        public string GetLastReply(string phoneNumber)
        {
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();

                    using (var cmd = new SQLiteCommand(@"
                SELECT ReplyText FROM Replies 
                WHERE PhoneNumber = @phone 
                ORDER BY ReplyTime DESC 
                LIMIT 1", conn))
                    {
                        cmd.Parameters.AddWithValue("@phone", phoneNumber ?? "");
                        return cmd.ExecuteScalar()?.ToString() ?? "";
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug($"⚠️ خطأ في جلب آخر رد: {ex.Message}");
                return "";
            }
        }

        /// <summary>
        /// Lists up to limit replies for one phone number, newest first, as tuples of time,
        /// original text, reply text and success. Success is read back with Convert.ToBoolean from
        /// the stored 1 or 0. On error the list read so far is returned.
        /// </summary>
        public List<(DateTime time, string original, string reply, bool success)>
            GetReplyHistory(string phoneNumber, int limit = 20)
        {
            var history = new List<(DateTime, string, string, bool)>();

            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();

                    using (var cmd = new SQLiteCommand(@"
                SELECT ReplyTime, OriginalMessage, ReplyText, Success 
                FROM Replies 
                WHERE PhoneNumber = @phone 
                ORDER BY ReplyTime DESC 
                LIMIT @limit", conn))
                    {
                        cmd.Parameters.AddWithValue("@phone", phoneNumber ?? "");
                        cmd.Parameters.AddWithValue("@limit", limit);

                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                history.Add((
                                    Convert.ToDateTime(reader["ReplyTime"]),
                                    reader["OriginalMessage"]?.ToString() ?? "",
                                    reader["ReplyText"]?.ToString() ?? "",
                                    Convert.ToBoolean(reader["Success"])
                                ));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug($"❌ خطأ في جلب سجل الردود: {ex.Message}");
            }

            return history;
        }

        #endregion

        #region Advanced Queue Management

        /// <summary>
        /// Plain holder for one chat's scan state; it carries no behaviour.
        /// </summary>
        public class ScanTrackingInfo
        {
            public string PhoneNumber { get; set; }
            public DateTime LastMessageTime { get; set; }
            public DateTime LastScanTime { get; set; }
            public string LastMessageText { get; set; }
        }

        /// <summary>
        /// Picks active chats from ScanTracking whose last scan is missing or older than the
        /// cutoff, up to maxChats. In SQLite ascending order puts NULL first, so never-scanned
        /// chats lead, then the longest-waiting ones. Priority only breaks ties between equal
        /// LastScanTime values. A chat with no scan time comes back with DateTime.MinValue.
        /// </summary>
        public List<(string phone, string name, DateTime lastScan)>
            GetChatsToScan(int maxChats = 10, int minMinutesBetweenScans = 5)
        {
            var result = new List<(string, string, DateTime)>();

            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();

                    using (var cmd = new SQLiteCommand(@"
                SELECT PhoneNumber, ContactName, LastScanTime 
                FROM ScanTracking 
                WHERE IsActive = 1 
                AND (LastScanTime IS NULL OR LastScanTime < @minTime)
                ORDER BY LastScanTime ASC, Priority DESC
                LIMIT @limit", conn))
                    {
                        // Cutoff is now minus minMinutesBetweenScans: with the default 5 at 10:00
                        // it is 09:55, so a chat scanned at 09:57 is skipped and one scanned at
                        // 09:50 is returned.
                        cmd.Parameters.AddWithValue("@minTime", DateTime.Now.AddMinutes(-minMinutesBetweenScans));
                        cmd.Parameters.AddWithValue("@limit", maxChats);

                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                result.Add((
                                    reader["PhoneNumber"]?.ToString() ?? "",
                                    reader["ContactName"]?.ToString() ?? "",
                                    reader["LastScanTime"] != DBNull.Value
                                        ? Convert.ToDateTime(reader["LastScanTime"])
                                        : DateTime.MinValue
                                ));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug($"❌ خطأ في جلب المحادثات للفحص: {ex.Message}");
            }

            return result;
        }

        /// <summary>
        /// Sets Priority on the ScanTracking row for this phone; if no row exists, nothing changes
        /// and no error is raised. A null phone matches the row stored under an empty string.
        /// </summary>
        public void UpdateChatPriority(string phoneNumber, int priority)
        {
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    using (var cmd = new SQLiteCommand(
                        "UPDATE ScanTracking SET Priority = @priority WHERE PhoneNumber = @phone", conn))
                    {
                        cmd.Parameters.AddWithValue("@priority", priority);
                        cmd.Parameters.AddWithValue("@phone", phoneNumber ?? "");
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug($"⚠️ خطأ في تحديث الأولوية: {ex.Message}");
            }
        }

        #endregion

        #region Search & Advanced Operations

        /// <summary>
        /// Finds up to 100 messages, newest first, whose text, sender, phone or reply contains the
        /// term. SQLite LIKE ignores case for ASCII letters only.
        /// </summary>
        public List<BotMessage> SearchMessages(string searchTerm)
        {
            var messages = new List<BotMessage>();

            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();

                    using (var cmd = new SQLiteCommand(@"
                        SELECT * FROM Messages 
                        WHERE Message LIKE @search 
                           OR SenderName LIKE @search 
                           OR PhoneNumber LIKE @search
                           OR Reply LIKE @search
                        ORDER BY MessageTime DESC 
                        LIMIT 100;", conn))
                    {
                        // The term is wrapped as "%term%", so "abc" becomes "%abc%". A null term
                        // interpolates to "%%", which matches every non-null value. Any % or _
                        // typed by the user acts as a wildcard rather than a literal character.
                        cmd.Parameters.AddWithValue("@search", $"%{searchTerm}%");

                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                messages.Add(new BotMessage
                                {
                                    Id = Convert.ToInt32(reader["Id"]),
                                    Time = Convert.ToDateTime(reader["MessageTime"]),
                                    Sender = reader["SenderName"]?.ToString() ?? "",
                                    PhoneNumber = reader["PhoneNumber"]?.ToString() ?? "",
                                    Message = reader["Message"]?.ToString() ?? "",
                                    Reply = reader["Reply"]?.ToString() ?? "",
                                    Status = reader["Status"]?.ToString() ?? ""
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // نظام صامت للبحث
            }

            return messages;
        }

        /// <summary>
        /// Returns the work still to send: MessageQueue rows in pending or retry, mapped through
        /// MapReaderToBotMessage. All retry rows come before all pending rows, then higher Priority
        /// first, then oldest CreatedAt first. For example, a retry row of priority 1 is listed
        /// ahead of a pending row of priority 9.
        /// </summary>
        public List<BotMessage> GetCurrentQueue()
        {
            var list = new List<BotMessage>();
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    // ترتيب الرسائل: السابقة أولاً، ثم الجديدة
                    using (var cmd = new SQLiteCommand(@"SELECT * FROM MessageQueue 
                           WHERE Status IN ('pending', 'retry') 
                           ORDER BY 
                               CASE Status WHEN 'retry' THEN 0 ELSE 1 END, 
                               Priority DESC, 
                               CreatedAt ASC", conn))
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                            list.Add(MapReaderToBotMessage(reader));
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug($"❌ خطأ في جلب الطابور الحالي: {ex.Message}");
            }
            return list;
        }
        /// <summary>
        /// Returns finished queue rows, completed or failed, with the most recent LastAttempt first
        /// and no row limit.
        /// </summary>
        public List<BotMessage> GetQueueHistory()
        {
            var list = new List<BotMessage>();
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    using (var cmd = new SQLiteCommand(@"SELECT * FROM MessageQueue 
                           WHERE Status IN ('completed', 'failed') 
                           ORDER BY LastAttempt DESC", conn))
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                            list.Add(MapReaderToBotMessage(reader));
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug($"❌ خطأ في جلب السجل: {ex.Message}");
            }
            return list;
        }

        /// <summary>
        /// True when at least one Messages row for the phone has IsReplied = 0 and a MessageTime
        /// strictly after since. Errors yield false, which reads the same as "nothing waiting".
        /// </summary>
        public bool HasUnrepliedMessages(string phoneNumber, DateTime since)
        {
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    using (var cmd = new SQLiteCommand(@"
                SELECT COUNT(*) FROM Messages 
                WHERE PhoneNumber = @phone 
                AND IsReplied = 0 
                AND MessageTime > @since", conn))
                    {
                        cmd.Parameters.AddWithValue("@phone", phoneNumber);
                        cmd.Parameters.AddWithValue("@since", since);
                        int count = Convert.ToInt32(cmd.ExecuteScalar());
                        return count > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug($"⚠️ خطأ في HasUnrepliedMessages: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// By default deletes only pending and retry rows, keeping completed and failed ones for
        /// GetQueueHistory; with includeHistory every MessageQueue row is removed.
        /// </summary>
        public void ClearQueue(bool includeHistory = false)
        {
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    // The SQL is picked from two fixed strings, so no caller data reaches the
                    // statement text.
                    string sql = includeHistory ?
                        "DELETE FROM MessageQueue" :
                        "DELETE FROM MessageQueue WHERE Status IN ('pending', 'retry')";

                    using (var cmd = new SQLiteCommand(sql, conn))
                        cmd.ExecuteNonQuery();

                    LogDebug($"🧹 تم مسح الطابور{(includeHistory ? " (مع التاريخ)" : "")}");
                }
            }
            catch (Exception ex)
            {
                LogDebug($"❌ خطأ في مسح الطابور: {ex.Message}");
            }
        }

        /// <summary>
        /// Returns SystemTasks rows stuck in inprogress to pending, clears StartedAt so the task
        /// looks unstarted, and records the reason in LastError.
        /// </summary>
        public void ResetStuckTasks(int timeoutMinutes = 5)
        {
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();

                    // إعادة تعيين المهام التي مرت فترة طويلة وهي في حالة inprogress
                    using (var cmd = new SQLiteCommand(@"
                UPDATE SystemTasks 
                SET Status = 'pending', 
                    StartedAt = NULL,
                    LastError = 'تم إعادة تعيين المهمة لأنها تجاوزت الوقت المحدد'
                WHERE Status = 'inprogress' 
                AND StartedAt < @timeout", conn))
                    {
                        // With the default of 5 minutes at 10:00 the cutoff is 09:55: a task
                        // started at 09:50 is reset, one started at 09:58 is left running. Tasks
                        // with a NULL StartedAt never match the comparison.
                        cmd.Parameters.AddWithValue("@timeout", DateTime.Now.AddMinutes(-timeoutMinutes));
                        int affected = cmd.ExecuteNonQuery();

                        // Logs only when rows changed, so periodic calls that find nothing stay
                        // silent.
                        if (affected > 0)
                        {
                            LogDebug($"🔄 تم إعادة تعيين {affected} مهمة عالقة (أكثر من {timeoutMinutes} دقائق)");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug($"❌ خطأ في إعادة تعيين المهام العالقة: {ex.Message}");
            }
        }


        /// <summary>
        /// Upserts one ScanTracking row per phone number: a new row starts with ScanCount 1, and an
        /// existing one gets the new name and time and ScanCount plus one. Writing LastScanTime
        /// keeps the chat out of GetChatsToScan until the minimum interval passes.
        /// </summary>
        public void RecordChatAttempt(string contactName, string phoneNumber = null, bool success = false)
        {
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();

                    // ✅ تسجيل المحاولة (سواء نجحت أم لا)
                    using (var cmd = new SQLiteCommand(@"
                INSERT INTO ScanTracking (PhoneNumber, ContactName, LastScanTime, ScanCount, IsActive)
                VALUES (@phone, @name, @time, 1, 1)
                ON CONFLICT(PhoneNumber) DO UPDATE SET
                    ContactName = @name,
                    LastScanTime = @time,
                    ScanCount = ScanCount + 1,
                    IsActive = 1", conn))
                    {
                        // SQLite's ON CONFLICT(PhoneNumber) needs a unique index or key on
                        // PhoneNumber. A null phone is stored as an empty string, so all attempts
                        // without a phone number share one row.
                        cmd.Parameters.AddWithValue("@phone", phoneNumber ?? "");
                        cmd.Parameters.AddWithValue("@name", contactName ?? "");
                        cmd.Parameters.AddWithValue("@time", DateTime.Now);
                        cmd.ExecuteNonQuery();
                    }

                    // ✅ سجل في الديباغ
                    LogDebug($"📝 تم تسجيل محاولة فتح المحادثة: {contactName} ({(success ? "نجاح" : "فشل")})");
                }
            }
            catch (Exception ex)
            {
                LogDebug($"⚠️ فشل تسجيل المحاولة لـ {contactName}: {ex.Message}");
            }
        }
        #endregion

        #region System Tasks

        public partial class SystemTask
        {
            public int Id { get; set; }
            public string TaskName { get; set; }
            /// <summary>
            /// Holds the same status words that ResetStuckTasks compares against, such as
            /// inprogress and pending.
            /// </summary>
            public string Status { get; set; }
            public int Priority { get; set; }
            public DateTime CreatedAt { get; set; }
            /// <summary>
            /// Nullable because ResetStuckTasks writes NULL here when it returns a task to pending.
            /// </summary>
            public DateTime? StartedAt { get; set; }
            public DateTime? CompletedAt { get; set; }
            public string LastError { get; set; }
            public bool IsActive { get; set; }
        }

        #endregion
        /// <summary>
        /// إدراج رسالة في الطابور مع دعم الوسائط والصوت (بديل صريح)
        /// </summary>
        public void InsertQueueMessage(BotMessage message)
        {
            // No catch here: connection, SQL or missing-column errors reach the caller, and
            // message.Id keeps its old value in that case.
            using (var conn = new SQLiteConnection(connectionString))
            {
                conn.Open();

                // INSERT OR IGNORE skips a row that breaks a table constraint without raising an
                // error, so a duplicate just yields zero affected rows.
                using (var cmd = new SQLiteCommand(
                                                    @"
            INSERT OR IGNORE INTO MessageQueue 
            (PhoneNumber, Sender, Message, OriginalMessageTime, Keyword, ReplyType, ReplyText, MediaPath, VoicePath, Status, RetryCount, HasKeywordMatch, Priority, CreatedAt)
            VALUES 
            (@phone, @sender, @message, @origTime, @keyword, @replyType, @replyText, @mediaPath, @voicePath, @status, @retry, @hasKeyword, @priority, @createdAt)",
                                                    conn))
                {
                    cmd.Parameters.AddWithValue("@phone", message.PhoneNumber ?? "");
                    cmd.Parameters.AddWithValue("@sender", message.Sender ?? "");
                    cmd.Parameters.AddWithValue("@message", message.Message ?? "");
                    cmd.Parameters.AddWithValue("@origTime", message.OriginalMessageTime);
                    // Optional fields are written as SQL NULL rather than empty strings, unlike
                    // phone, sender and message, which fall back to "".
                    cmd.Parameters.AddWithValue("@keyword", (object)message.MatchedKeyword ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@replyType", (object)message.ReplyType ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@replyText", (object)message.ReplyText ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@mediaPath", (object)message.MediaPath ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@voicePath", (object)message.VoicePath ?? DBNull.Value);
                    // A message with no status enters the queue as pending, which GetCurrentQueue
                    // then lists after any retry rows.
                    cmd.Parameters.AddWithValue("@status", message.Status ?? "pending");
                    cmd.Parameters.AddWithValue("@retry", message.RetryCount);
                    cmd.Parameters.AddWithValue("@hasKeyword", message.HasKeywordMatch ? 1 : 0);
                    cmd.Parameters.AddWithValue("@priority", message.Priority);
                    cmd.Parameters.AddWithValue("@createdAt", DateTime.Now);

                    int rows = cmd.ExecuteNonQuery();
                    // Affected rows decide which branch runs: 1 means a new row, 0 means the
                    // insert was ignored.
                    if (rows > 0)
                    {
                        // الحصول على الـ ID للرسالة المُدرجة
                        using (var getIdCmd = new SQLiteCommand("SELECT last_insert_rowid()", conn))
                        {
                            // last_insert_rowid is tracked per connection, and this is the same
                            // connection that ran the insert, so it is this row's id.
                            message.Id = Convert.ToInt32(getIdCmd.ExecuteScalar());
                        }
                        LogDebug($"✅ تم إدراج رسالة جديدة في MessageQueue (ID: {message.Id})");
                    }
                    else
                    {
                        LogDebug($"⏭️ الرسالة موجودة بالفعل (تم تخطي الإدراج)");
                        // Id 0 signals to the caller that nothing was inserted, since real rowids
                        // start at 1.
                        message.Id = 0; // علامة على أنها موجودة
                    }
                }
            }
        }
        
        private void EnsureMessageQueueColumns()
        {
            using (var conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                // check if column exists
                bool hasVoicePath = false;
                using (var cmd = new SQLiteCommand("PRAGMA table_info(MessageQueue)", conn))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Exact, case-sensitive name match; the loop stops at the first hit.
                        if (reader["name"].ToString() == "VoicePath")
                        {
                            hasVoicePath = true;
                            break;
                        }
                    }
                }
                if (!hasVoicePath)
                {
                    using (var cmd = new SQLiteCommand("ALTER TABLE MessageQueue ADD COLUMN VoicePath TEXT", conn))
                    {
                        cmd.ExecuteNonQuery();
                        LogDebug("✅ تم إضافة عمود VoicePath إلى MessageQueue");
                    }
                }
            }
        }

        private void EnsureMessagesNewColumns()
        {
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    using (var cmd = new SQLiteCommand("PRAGMA table_info(Messages)", conn))
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                            existing.Add(reader["name"].ToString());
                    }

                    // Column names and types come from this fixed map and are spliced into ALTER
                    // TABLE text. SQLite fills existing rows with a column's DEFAULT, so old rows
                    // read 0 for AddedToQueue and IsRead and NULL for the others.
                    var cols = new Dictionary<string, string>
            {
                { "MatchedKeyword",   "TEXT" },
                { "MessageType",      "TEXT" },
                { "OriginalMessageTime", "DATETIME" },
                { "AddedToQueue",     "INTEGER DEFAULT 0" },
                { "IsRead",           "INTEGER DEFAULT 0" },
            };

                    // If one ALTER throws, the loop stops and later columns are skipped, but the
                    // ones already added stay, so running it again finishes the rest.
                    foreach (var col in cols)
                    {
                        if (!existing.Contains(col.Key))
                        {
                            using (var cmd = new SQLiteCommand($"ALTER TABLE Messages ADD COLUMN {col.Key} {col.Value}", conn))
                                cmd.ExecuteNonQuery();
                            LogDebug($"✅ تم إضافة عمود {col.Key} إلى Messages");
                        }
                    }
                }
            }
            catch (Exception ex) { LogDebug($"❌ EnsureMessagesNewColumns: {ex.Message}"); }
        }

        /// <summary>
        /// Returns an unopened connection; the caller opens and disposes it.
        /// </summary>
        private SQLiteConnection GetConnection()
        {
            return new SQLiteConnection(connectionString);
        }

        /// <summary>
        /// تنفيذ استعلام بسيط بدون إرجاع نتائج
        /// </summary>
        private void ExecuteNonQuery(string sql, params (string name, object value)[] parameters)
        {
            using (var conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                using (var cmd = new SQLiteCommand(sql, conn))
                {
                    if (parameters != null)
                    {
                        foreach (var param in parameters)
                        {
                            cmd.Parameters.AddWithValue(param.name, param.value);
                        }
                    }
                    cmd.ExecuteNonQuery();
                }
            }
        }

        #region Queue Management

        /// <summary>
        /// إعادة محاولة الرسائل الفاشلة
        /// </summary>
        public void RetryFailedMessages()
        {
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();

                    using (var cmd = new SQLiteCommand(
                        "UPDATE MessageQueue SET Status = 'pending', RetryCount = 0 WHERE Status = 'failed'",
                        conn))
                    {
                        int rows = cmd.ExecuteNonQuery();
                        // rows is the count of failed rows moved; it is logged even when zero.
                        LogDebug($"🔄 تم إعادة {rows} رسالة فاشلة إلى الطابور");
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug($"❌ خطأ في إعادة المحاولة: {ex.Message}");
            }
        }

        #endregion
    }
}
