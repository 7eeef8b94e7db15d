/*
 * Stores and reads the message, conversation, reply, scan-tracking and keyword records of a SQLite
 * database, using the connectionString and LogDebug members of this partial class. Every public
 * and private method here opens its own connection for the length of one call and shares no other
 * state, so calls can come in any order. Incoming text goes through SaveIncomingMessage into
 * Messages, and UpdateConversation keeps one Conversations row per phone. SaveReply then writes
 * the reply into Messages, Conversations, ReplyLog and Replies in one transaction. Most readers
 * (last reply, unread count, sync, report) take their data from Replies, and failures are caught
 * and turned into defaults such as 0, DateTime.MinValue, an empty collection or null.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace QuateFen.Windows
{
    public partial class DatabaseHelper
    {
        // ══════════════════════════════════════════════════════
        // 🆕 إنشاء UNIQUE INDEX على messages لمنع التكرار
        // ══════════════════════════════════════════════════════
        private void EnsureMessagesUniqueIndex()
        {
            // The index makes (PhoneNumber, Message, MessageTime) unique, which backs up the
            // read-before-insert check in SaveIncomingMessage. IF NOT EXISTS lets this run on
            // every start without error. If the table already holds duplicate triples, SQLite
            // refuses to build the index. That error is only logged, and the table is left as it
            // was.
            try
            {
                using var conn = new SQLiteConnection(connectionString);
                conn.Open();
                using var cmd = new SQLiteCommand(@"
                CREATE UNIQUE INDEX IF NOT EXISTS
                    idx_messages_unique
                ON Messages (PhoneNumber, Message, MessageTime)", conn);
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                LogDebug("⚠️ EnsureMessagesUniqueIndex: " + ex.Message);
            }
        }

        // ══════════════════════════════════════════════════════
        // 🆕 حفظ رسالة واردة مع منع التكرار بـ UNIQUE INDEX
        // ══════════════════════════════════════════════════════
        public int SaveIncomingMessage(
            string phoneNumber,
            string senderName,
            string messageText,
            DateTime messageTime)
        {
            // Returns the Id of the stored row: the existing row's Id when the same phone, text
            // and second are already present, or the new Id after an insert. It returns 0 on any
            // exception, so callers should treat 0 as "not saved".
            try
            {
                using var conn = new SQLiteConnection(connectionString);
                // One connection serves both the duplicate check and the insert, so
                // last_insert_rowid() below reads the rowid from this insert and no other.
                conn.Open();

                // تقريب الوقت لأقرب ثانية لمنع تكرار بفرق ملي ثانية
                var normalizedTime = new DateTime(
                    messageTime.Year, messageTime.Month, messageTime.Day,
                    messageTime.Hour, messageTime.Minute, messageTime.Second);

                // فحص التكرار أولاً
                using var checkCmd = new SQLiteCommand(@"
                SELECT Id FROM Messages
                WHERE PhoneNumber = @phone
                AND   Message     = @msg
                AND   MessageTime = @time", conn);

                // Null phone or text is bound as an empty string, so a null input matches earlier
                // rows stored with an empty value.
                checkCmd.Parameters.AddWithValue("@phone", phoneNumber ?? "");
                checkCmd.Parameters.AddWithValue("@msg", messageText ?? "");
                checkCmd.Parameters.AddWithValue("@time", normalizedTime);

                var existing = checkCmd.ExecuteScalar();
                // ExecuteScalar gives null when no row matches. Any non-null result is the Id of
                // the duplicate.
                if (existing != null)
                    return Convert.ToInt32(existing); // موجودة بالفعل — إرجاع ID فقط

                // إدراج جديد
                using var insertCmd = new SQLiteCommand(@"
                INSERT INTO Messages
                    (PhoneNumber, SenderName, Message, MessageTime, Status)
                VALUES
                    (@phone, @sender, @msg, @time, 'وارد');
                SELECT last_insert_rowid();", conn);

                // If another writer stores the same triple between the check and this insert, the
                // unique index (when present) rejects this row. The catch below then returns 0
                // instead of an Id.
                insertCmd.Parameters.AddWithValue("@phone", phoneNumber ?? "");
                insertCmd.Parameters.AddWithValue("@sender", senderName ?? "");
                insertCmd.Parameters.AddWithValue("@msg", messageText ?? "");
                insertCmd.Parameters.AddWithValue("@time", normalizedTime);

                // The INSERT produces no result set, so the scalar is the value of the trailing
                // SELECT last_insert_rowid(), which is the new row's Id.
                return Convert.ToInt32(insertCmd.ExecuteScalar());
            }
            catch (Exception ex)
            {
                LogDebug("❌ SaveIncomingMessage: " + ex.Message);
                return 0;
            }
        }

        // ========== ✅ دالة جديدة 1: الحصول على آخر وقت رد ==========
        public DateTime GetLastReplyTime(string phoneNumber)
        {
            // Reads the newest ReplyTime from Replies for one phone. No row, a NULL time or an
            // error all give DateTime.MinValue, so callers cannot tell these cases apart.
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    using (var cmd = new SQLiteCommand(
                        @"SELECT ReplyTime FROM Replies 
                            WHERE PhoneNumber = @phone 
                            ORDER BY ReplyTime DESC LIMIT 1", conn))
                    {
                        cmd.Parameters.AddWithValue("@phone", phoneNumber ?? "");
                        var result = cmd.ExecuteScalar();
                        if (result != null && result != DBNull.Value)
                        {
                            return Convert.ToDateTime(result);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug($"⚠️ خطأ في جلب وقت آخر رد: {ex.Message}");
            }
            return DateTime.MinValue;
        }

        // ========== ✅ دالة جديدة 2: تحديث سجل الفحص ==========
        public void UpdateScanTracking(string phoneNumber, string contactName, DateTime lastScanTime, bool isActive = true)
        {
            // Upserts one ScanTracking row per phone; ON CONFLICT(PhoneNumber) needs a unique
            // constraint on that column. The first call inserts ScanCount 1 and each later call
            // adds 1, so three calls leave 3. Name, time and IsActive are overwritten on every
            // call.
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    using (var cmd = new SQLiteCommand(@"
                INSERT INTO ScanTracking (PhoneNumber, ContactName, LastScanTime, IsActive, ScanCount)
                VALUES (@phone, @name, @time, @isActive, 1)
                ON CONFLICT(PhoneNumber) DO UPDATE SET
                    ContactName = @name,
                    LastScanTime = @time,
                    IsActive = @isActive,
                    ScanCount = ScanCount + 1", conn))
                    {
                        cmd.Parameters.AddWithValue("@phone", phoneNumber ?? "");
                        cmd.Parameters.AddWithValue("@name", contactName ?? "");
                        cmd.Parameters.AddWithValue("@time", lastScanTime);
                        // The flag is bound as 1 or 0, not as a bool.
                        cmd.Parameters.AddWithValue("@isActive", isActive ? 1 : 0);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug($"⚠️ خطأ في تحديث سجل الفحص: {ex.Message}");
            }
        }

        // ========== ✅ دالة جديدة 3: الحصول على تفاصيل آخر رد ==========
        public (string Reply, DateTime ReplyTime, bool Success) GetLastReplyDetails(string phoneNumber)
        {
            // Returns the newest Replies row for the phone as a tuple. When there is no row or an
            // error occurs, it returns ("", DateTime.MinValue, false), which matches a real failed
            // reply with an empty text except for the time.
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    using (var cmd = new SQLiteCommand(
                        @"SELECT ReplyText, ReplyTime, Success FROM Replies 
                            WHERE PhoneNumber = @phone 
                            ORDER BY ReplyTime DESC LIMIT 1", conn))
                    {
                        cmd.Parameters.AddWithValue("@phone", phoneNumber ?? "");
                        using (var reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                string reply = reader["ReplyText"]?.ToString() ?? "";
                                // A NULL ReplyTime or Success makes Convert throw. The catch then
                                // turns the whole result into the default tuple.
                                DateTime replyTime = Convert.ToDateTime(reader["ReplyTime"]);
                                bool success = Convert.ToBoolean(reader["Success"]);
                                return (reply, replyTime, success);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug($"⚠️ خطأ في جلب تفاصيل آخر رد: {ex.Message}");
            }
            return ("", DateTime.MinValue, false);
        }

        // ========== ✅ دالة جديدة 4: تحديث حالة الرد في المحادثات ==========
        public void UpdateConversationReplyStatus(string phoneNumber, string replyText, bool success, string replyType = "text")
        {
            // Runs two separate UPDATEs with no transaction, so the first can succeed while the
            // second fails. Phones with no existing row in a table are skipped silently, because
            // UPDATE inserts nothing.
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();

                    // 1. تحديث جدول Conversations
                    using (var cmd = new SQLiteCommand(@"
                UPDATE Conversations 
                SET LastReply = @reply, 
                    LastReplyTime = @time
                WHERE PhoneNumber = @phone", conn))
                    {
                        cmd.Parameters.AddWithValue("@reply", replyText ?? "");
                        // DateTime.Now is read separately for each statement, so the two stored
                        // times can differ by a few milliseconds.
                        cmd.Parameters.AddWithValue("@time", DateTime.Now);
                        cmd.Parameters.AddWithValue("@phone", phoneNumber ?? "");
                        cmd.ExecuteNonQuery();
                    }

                    // 2. تحديث ScanTracking
                    using (var cmd = new SQLiteCommand(@"
                UPDATE ScanTracking 
                SET LastReplyTime = @time
                WHERE PhoneNumber = @phone", conn))
                    {
                        cmd.Parameters.AddWithValue("@time", DateTime.Now);
                        cmd.Parameters.AddWithValue("@phone", phoneNumber ?? "");
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug($"⚠️ خطأ في تحديث حالة الرد: {ex.Message}");
            }
        }

        // ========== ✅ دالة جديدة 5: الحصول على كل المحادثات مع آخر رد ==========
        public List<(string PhoneNumber, string ContactName, DateTime LastContactTime, string LastReply)> GetAllConversationsWithLastReplies()
        {
            // The list is created before the try, so rows read before an error are still returned.
            var result = new List<(string PhoneNumber, string ContactName, DateTime LastContactTime, string LastReply)>();
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    // Only conversations with IsActive = 1 are listed, newest incoming message
                    // first. The LastContactTime field gets LastReplyTime, or the fixed 2000-01-01
                    // when no reply was recorded, and it does not get LastMessageTime.
                    using (var cmd = new SQLiteCommand(
                        @"SELECT c.PhoneNumber, c.SenderName, 
                       COALESCE(c.LastReplyTime, '2000-01-01') as LastReplyTime,
                       COALESCE(c.LastReply, '') as LastReply
                FROM Conversations c
                WHERE c.IsActive = 1
                ORDER BY c.LastMessageTime DESC", conn))
                    {
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                result.Add((
                                    PhoneNumber: reader["PhoneNumber"]?.ToString() ?? "",
                                    ContactName: reader["SenderName"]?.ToString() ?? "",
                                    LastContactTime: Convert.ToDateTime(reader["LastReplyTime"]),
                                    LastReply: reader["LastReply"]?.ToString() ?? ""
                                ));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug($"❌ خطأ في جلب المحادثات: {ex.Message}");
            }
            return result;
        }

        // ========== ✅ دالة جديدة 6: تحديث وقت الفحص ==========
        public void UpdateLastScanTime(string phoneNumber, DateTime scanTime)
        {
            // Changes only a ScanTracking row that already exists; for an unknown phone nothing is
            // written. Use UpdateScanTracking when the row may need to be created.
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    using (var cmd = new SQLiteCommand(
                        @"UPDATE ScanTracking 
                SET LastScanTime = @time, ScanCount = ScanCount + 1
                WHERE PhoneNumber = @phone", conn))
                    {
                        cmd.Parameters.AddWithValue("@time", scanTime);
                        cmd.Parameters.AddWithValue("@phone", phoneNumber ?? "");
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug($"⚠️ خطأ في تحديث وقت الفحص: {ex.Message}");
            }
        }

        // ========== ✅ دالة جديدة 7: الحصول على عدد الرسائل غير المقروءة ==========
        public int GetUnreadCount(string phoneNumber)
        {
            // Counts messages not yet replied to that arrived after the newest reply in Replies.
            // With no reply on record, the 2000-01-01 fallback lets every unreplied message count.
            // Deleting old replies with DeleteOldReplies can therefore raise this count for that
            // phone.
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    using (var cmd = new SQLiteCommand(
                        @"SELECT COUNT(*) FROM Messages 
                WHERE PhoneNumber = @phone 
                AND IsReplied = 0
                AND MessageTime > COALESCE(
                    (SELECT MAX(ReplyTime) FROM Replies WHERE PhoneNumber = @phone), 
                    '2000-01-01'
                )", conn))
                    {
                        cmd.Parameters.AddWithValue("@phone", phoneNumber ?? "");
                        // COUNT(*) always returns one row, so the scalar is never null here.
                        return Convert.ToInt32(cmd.ExecuteScalar());
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug($"⚠️ خطأ في جلب عدد غير المقروء: {ex.Message}");
                return 0;
            }
        }

        // ========== ✅ دالة جديدة: مزامنة بيانات Conversations مع Replies ==========
        public void SyncConversationsWithReplies()
        {
            // Copies the newest reply text and time from Replies into every conversation that has
            // at least one reply. The EXISTS filter leaves conversations without replies
            // untouched, so their values are not set to NULL. Call it after changes to Replies
            // that did not go through SaveReply.
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();

                    // تحديث آخر رد في Conversations من جدول Replies
                    using (var cmd = new SQLiteCommand(
                        @"UPDATE Conversations 
                SET LastReply = (
                    SELECT ReplyText FROM Replies 
                    WHERE Replies.PhoneNumber = Conversations.PhoneNumber 
                    ORDER BY ReplyTime DESC LIMIT 1
                ),
                LastReplyTime = (
                    SELECT ReplyTime FROM Replies 
                    WHERE Replies.PhoneNumber = Conversations.PhoneNumber 
                    ORDER BY ReplyTime DESC LIMIT 1
                )
                WHERE EXISTS (
                    SELECT 1 FROM Replies 
                    WHERE Replies.PhoneNumber = Conversations.PhoneNumber
                )", conn))
                    {
                        // The row count is the number of conversations updated, not the number of
                        // replies read.
                        int rows = cmd.ExecuteNonQuery();
                        LogDebug($"🔄 تمت مزامنة {rows} محادثة مع جدول Replies");
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug($"❌ خطأ في مزامنة البيانات: {ex.Message}");
            }
        }

        // ========== ✅ دالة جديدة: حذف السجلات القديمة ==========
        public void DeleteOldReplies(int daysOld = 30)
        {
            // The cutoff is now minus daysOld days. With the default of 30, it removes replies
            // more than 30 days old. With 0, it removes every reply older than this moment. A
            // negative value moves the cutoff into the future, so it also removes recent replies.
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    using (var cmd = new SQLiteCommand(
                        @"DELETE FROM Replies 
                WHERE ReplyTime < @cutoffDate", conn))
                    {
                        cmd.Parameters.AddWithValue("@cutoffDate", DateTime.Now.AddDays(-daysOld));
                        // Only Replies is trimmed; ReplyLog and the Messages columns keep their
                        // copies.
                        int deleted = cmd.ExecuteNonQuery();
                        LogDebug($"🗑️ تم حذف {deleted} رد قديم (أقدم من {daysOld} يوم)");
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug($"⚠️ خطأ في حذف الردود القديمة: {ex.Message}");
            }
        }

        // ========== ✅ دالة جديدة: تقرير شامل بالمحادثات ==========
        public Dictionary<string, object> GetConversationDetailedReport(string phoneNumber)
        {
            // Builds a report that holds only the keys that could be filled. With no Conversations
            // row, the conversation keys are missing while RecentReplies and the totals are still
            // added. After an error, the report holds whatever was added before it.
            var report = new Dictionary<string, object>();
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();

                    // معلومات المحادثة
                    using (var cmd = new SQLiteCommand(
                        @"SELECT * FROM Conversations WHERE PhoneNumber = @phone", conn))
                    {
                        // Unlike most methods here, the phone is bound without a null fallback. A
                        // null phone binds as NULL, PhoneNumber = NULL matches nothing, and the
                        // report then holds only an empty RecentReplies and zero totals.
                        cmd.Parameters.AddWithValue("@phone", phoneNumber);
                        using (var reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                report["PhoneNumber"] = reader["PhoneNumber"]?.ToString() ?? "";
                                report["ContactName"] = reader["SenderName"]?.ToString() ?? "";
                                report["LastMessage"] = reader["LastMessage"]?.ToString() ?? "";
                                // A NULL LastMessageTime makes Convert throw, which stops the
                                // report at this point. LastReplyTime is checked for DBNull and
                                // becomes DateTime.MinValue instead.
                                report["LastMessageTime"] = Convert.ToDateTime(reader["LastMessageTime"]);
                                report["LastReply"] = reader["LastReply"]?.ToString() ?? "";
                                report["LastReplyTime"] = reader["LastReplyTime"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(reader["LastReplyTime"]);
                                report["TotalMessages"] = Convert.ToInt32(reader["TotalMessages"]);
                                report["UnreadCount"] = Convert.ToInt32(reader["UnreadCount"]);
                            }
                        }
                    }

                    // آخر 5 ردود
                    string query = @"
                SELECT ReplyText, ReplyTime, Success FROM Replies 
                WHERE PhoneNumber = @phone 
                ORDER BY ReplyTime DESC LIMIT 5";

                    var repliesList = new List<string>();
                    using (var cmd = new SQLiteCommand(query, conn))
                    {
                        cmd.Parameters.AddWithValue("@phone", phoneNumber);
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                string status = Convert.ToBoolean(reader["Success"]) ? "✅" : "❌";
                                // Each entry is a mark for success or failure, then the text and a
                                // short "HH:mm dd/MM" time. The list is newest first and has at
                                // most 5 entries.
                                repliesList.Add($"{status} {reader["ReplyText"]} - {Convert.ToDateTime(reader["ReplyTime"]):HH:mm dd/MM}");
                            }
                        }
                    }
                    report["RecentReplies"] = repliesList;

                    // إحصائيات الردود
                    using (var cmd = new SQLiteCommand(
                        @"SELECT 
                    COUNT(*) as TotalReplies,
                    SUM(CASE WHEN Success = 1 THEN 1 ELSE 0 END) as SuccessfulReplies,
                    SUM(CASE WHEN Success = 0 THEN 1 ELSE 0 END) as FailedReplies
                FROM Replies WHERE PhoneNumber = @phone", conn))
                    {
                        // With no replies, COUNT gives 0 but SUM gives NULL, so the two SUM
                        // columns are checked for DBNull and set to 0.
                        cmd.Parameters.AddWithValue("@phone", phoneNumber);
                        using (var reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                report["TotalReplies"] = Convert.ToInt32(reader["TotalReplies"]);
                                report["SuccessfulReplies"] = reader["SuccessfulReplies"] == DBNull.Value ? 0 : Convert.ToInt32(reader["SuccessfulReplies"]);
                                report["FailedReplies"] = reader["FailedReplies"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FailedReplies"]);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug($"❌ خطأ في جلب التقرير: {ex.Message}");
            }
            return report;
        }

        /// <summary>
        /// Finds a replied message with the same phone and text whose time is less than 60 seconds
        /// away in either direction. For example, stored 10:15:30 matches a query time of 10:16:20
        /// (a 50 s gap) but not 10:16:40 (a 70 s gap).
        /// </summary>
        public bool IsMessageReplied(string phoneNumber, string messageText, DateTime messageTime)
        {
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();

                    // ✅ التحقق بدقيق أكثر - مطابقة الرسالة والوقت
                    var query = @"
                SELECT COUNT(*) FROM Messages m
                WHERE m.PhoneNumber = @phone 
                AND m.Message = @msg 
                AND abs(strftime('%s', m.MessageTime) - strftime('%s', @time)) < 60
                AND m.IsReplied = 1";

                    var cmd = new SQLiteCommand(query, conn);
                    cmd.Parameters.AddWithValue("@phone", phoneNumber);
                    cmd.Parameters.AddWithValue("@msg", messageText);
                    // The time is sent as a "yyyy-MM-dd HH:mm:ss" string so that strftime can
                    // parse it. Fractional seconds are dropped here as well.
                    cmd.Parameters.AddWithValue("@time", messageTime.ToString("yyyy-MM-dd HH:mm:ss"));

                    int count = Convert.ToInt32(cmd.ExecuteScalar());
                    return count > 0;
                }
            }
            catch (Exception ex)
            {
                LogDebug($"⚠️ خطأ في التحقق من الرد: {ex.Message}");
                return false;
            }
        }


        // تحديث المحادثة
        private void UpdateConversation(string phoneNumber, string senderName, string lastMessage)
        {
            // Upserts the Conversations row for the phone. The first message creates it with
            // UnreadCount and TotalMessages set to 1, and each later message adds 1 to both and
            // replaces the sender and last text. SaveReply sets UnreadCount back to 0. Errors are
            // swallowed with no log.
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();

                    // ✅ استعلام الـ UPSERT
                    var cmd = new SQLiteCommand(@"
                        INSERT INTO Conversations (PhoneNumber, SenderName, LastMessage, LastMessageTime, UnreadCount, TotalMessages)
                        VALUES (@phone, @sender, @lastMessage, @time, 1, 1)
                        ON CONFLICT(PhoneNumber) DO UPDATE SET
                            LastMessage = @lastMessage,
                            LastMessageTime = @time,
                            UnreadCount = UnreadCount + 1,
                            TotalMessages = TotalMessages + 1,
                            SenderName = @sender;", conn);

                    cmd.Parameters.AddWithValue("@phone", phoneNumber ?? "");
                    // A null sender is stored as a fixed placeholder name, which overwrites any
                    // name saved before.
                    cmd.Parameters.AddWithValue("@sender", senderName ?? "غير معروف");
                    cmd.Parameters.AddWithValue("@lastMessage", lastMessage ?? "");
                    // LastMessageTime is the time of this call, not the time of the message.
                    cmd.Parameters.AddWithValue("@time", DateTime.Now);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception)
            {
                // تجاهل الخطأ بصمت
            }
        }

        // حفظ الرد
        public void SaveReply(int messageId, string phoneNumber, string originalMessage, string reply, bool success)
        {
            // Writes the reply to four tables in one transaction: it marks the message, resets the
            // conversation's unread count, and appends to both ReplyLog and Replies. If any write
            // throws before Commit, disposing the uncommitted transaction rolls all of them back,
            // and the error goes to ErrorLog rather than LogDebug.
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    using var tx = conn.BeginTransaction();

                    // تحديث الرسالة
                    var cmd1 = new SQLiteCommand(@"
                        UPDATE Messages 
                        SET IsReplied = 1, Reply = @reply, ReplyTime = @time, Status = 'تم الرد'
                        WHERE Id = @messageId;", conn);
                    cmd1.Parameters.AddWithValue("@reply", reply ?? "");
                    cmd1.Parameters.AddWithValue("@time", DateTime.Now);
                    cmd1.Parameters.AddWithValue("@messageId", messageId);
                    cmd1.ExecuteNonQuery();

                    // تحديث المحادثة
                    var cmd2 = new SQLiteCommand(@"
                        UPDATE Conversations 
                        SET LastReply = @reply, LastReplyTime = @time, UnreadCount = 0
                        WHERE PhoneNumber = @phone;", conn);
                    cmd2.Parameters.AddWithValue("@reply", reply ?? "");
                    cmd2.Parameters.AddWithValue("@time", DateTime.Now);
                    cmd2.Parameters.AddWithValue("@phone", phoneNumber ?? "");
                    cmd2.ExecuteNonQuery();

                    // تسجيل في ReplyLog
                    var cmd3 = new SQLiteCommand(@"
                        INSERT INTO ReplyLog (MessageId, PhoneNumber, OriginalMessage, ReplySent, ReplyTime, Success)
                        VALUES (@messageId, @phone, @original, @reply, @time, @success);", conn);
                    cmd3.Parameters.AddWithValue("@messageId", messageId);
                    cmd3.Parameters.AddWithValue("@phone", phoneNumber ?? "");
                    cmd3.Parameters.AddWithValue("@original", originalMessage ?? "");
                    cmd3.Parameters.AddWithValue("@reply", reply ?? "");
                    cmd3.Parameters.AddWithValue("@time", DateTime.Now);
                    cmd3.Parameters.AddWithValue("@success", success ? 1 : 0);
                    cmd3.ExecuteNonQuery();

                    // ✅ تسجيل في Replies أيضاً - مهم جداً!
                    var cmd4 = new SQLiteCommand(@"
                        INSERT INTO Replies (MessageId, PhoneNumber, OriginalMessage, ReplyText, ReplyTime, Success)
                        VALUES (@messageId, @phone, @original, @reply, @time, @success);", conn);
                    cmd4.Parameters.AddWithValue("@messageId", messageId);
                    cmd4.Parameters.AddWithValue("@phone", phoneNumber ?? "");
                    cmd4.Parameters.AddWithValue("@original", originalMessage ?? "");
                    cmd4.Parameters.AddWithValue("@reply", reply ?? "");
                    cmd4.Parameters.AddWithValue("@time", DateTime.Now);
                    cmd4.Parameters.AddWithValue("@success", success ? 1 : 0);
                    cmd4.ExecuteNonQuery();
                    tx.Commit();

                    // تحديث إحصائيات الكلمات المفتاحية
                    UpdateKeywordStats(originalMessage);
                }
            }
            catch (Exception ex)
            {
                // تسجيل الخطأ
                QuateFen.Helper.ErrorLog.Write(ex, "DatabaseHelper.SaveReply");
            }
        }

        /// <summary>
        /// Adds 1 to UseCount and sets LastUsed on every keyword found in the message as a
        /// substring, once per keyword no matter how often it occurs. Contains is ordinal and
        /// case-sensitive. A NULL or empty Keyword reads as "", and since every string contains "",
        /// it matches any non-empty message.
        /// </summary>
        private void UpdateKeywordStats(string message)
        {
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    var cmd = new SQLiteCommand("SELECT Keyword FROM Keywords", conn);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var keyword = reader["Keyword"].ToString();
                            if (!string.IsNullOrEmpty(message) && message.Contains(keyword))
                            {
                                var updateCmd = new SQLiteCommand(
                                    @"UPDATE Keywords 
                                        SET UseCount = UseCount + 1, LastUsed = @time 
                                        WHERE Keyword = @keyword;", conn);
                                updateCmd.Parameters.AddWithValue("@time", DateTime.Now);
                                updateCmd.Parameters.AddWithValue("@keyword", keyword);
                                updateCmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // تجاهل
            }
        }

        // الحصول على رد ذكي
        public string GetSmartReply(string message)
        {
            try
            {
                // Empty or null input returns null without touching the database.
                if (string.IsNullOrEmpty(message)) return null;

                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    // Keywords are tested in order of Priority, highest first, then UseCount. The
                    // first one contained in the message wins. For example, if keywords with
                    // priority 2 and 5 both appear, the priority-5 template is returned. Because
                    // SaveReply raises UseCount, ties go to the keywords used most often.
                    var cmd = new SQLiteCommand(
                        "SELECT Keyword, ReplyTemplate FROM Keywords ORDER BY Priority DESC, UseCount DESC", conn);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var keyword = reader["Keyword"].ToString();
                            if (message.Contains(keyword))
                            {
                                return reader["ReplyTemplate"].ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // تجاهل
            }
            // Null means no keyword matched or an error occurred.
            return null;
        }

        // تحليل نوع الرسالة
        private string AnalyzeMessageType(string message)
        {
            // Tests fixed word groups in a set order and returns the category of the first group
            // with a match. A message that fits two groups gets only the earlier one, and anything
            // without a match, including empty input, gets the default category.
            if (string.IsNullOrEmpty(message)) return "عام";

            message = message.ToLower();

            if (message.Contains("السعر") || message.Contains("بكام") || message.Contains("كام"))
                return "استفسار سعر";
            if (message.Contains("طلب") || message.Contains("اشتري") || message.Contains("شراء"))
                return "طلب شراء";
            if (message.Contains("السلام عليكم") || message.Contains("مرحبا"))
                return "ترحيب";
            if (message.Contains("شكوى") || message.Contains("مشكلة"))
                return "شكوى";
            if (message.Contains("استفسار") || message.Contains("سؤال"))
                return "استفسار عام";

            return "عام";
        }

        // تسجيل نتيجة الإرسال
        public void LogSendResult(int messageId, string phoneNumber, bool success, string errorMessage = "")
        {
            // Sets IsReplied from the success flag, so a failed send stores 0 even when SaveReply
            // had set 1 before. The order of these two calls decides the final state.
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    var cmd = new SQLiteCommand(@"UPDATE Messages SET 
                          IsReplied = @success,
                          ReplyTime = @time,
                          Status = @status
                          WHERE Id = @id", conn);
                    cmd.Parameters.AddWithValue("@id", messageId);
                    cmd.Parameters.AddWithValue("@success", success ? 1 : 0);
                    cmd.Parameters.AddWithValue("@time", DateTime.Now);
                    // On failure, Status is a fixed prefix plus errorMessage. With the default
                    // empty message, only the prefix is stored.
                    cmd.Parameters.AddWithValue("@status", success ? "تم الرد" : "فشل: " + errorMessage);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                LogDebug($"❌ خطأ في تسجيل نتيجة الإرسال: {ex.Message}");
            }
        }

        // استخراج الكلمات المفتاحية
        private string ExtractKeywords(string message)
        {
            // Returns the listed words found in the message, joined by commas in array order, for
            // example "w1,w6" when only the first and sixth are present. Each word is tested once,
            // so none repeats. A word that contains another listed word adds both, and a message
            // with no match gives an empty string.
            if (string.IsNullOrEmpty(message)) return "";

            var words = new List<string>();
            string[] keywords = { "السعر", "بكام", "كام", "طلب", "اشتري", "السلام", "مرحبا", "شكوى", "مشكلة", "استفسار" };

            foreach (var word in keywords)
            {
                if (message.Contains(word))
                    words.Add(word);
            }

            return string.Join(",", words);
        }
    }
}
