/*
 * Part of DatabaseHelper that keeps four SQLite tables: the ReplyLog audit table, the SystemTasks
 * rotation of recurring jobs, the MessageQueue of outgoing replies, and the ScanTracking
 * contact-to-phone lookup. Every method opens its own short-lived connection from the shared
 * connectionString, so none of them keeps state between calls and they can be called in any order
 * once the tables exist. Task scheduling follows a fixed cycle: EnsureSystemTasks seeds rows,
 * GetNextPendingTask picks one, StartTask and CompleteTask mark it, and when nothing is pending,
 * the finished tasks are reset so the cycle starts again. Queue rows are written by
 * SaveQueueMessage or AddQueueMessage, changed by UpdateQueueMessage or UpdateQueueMessageStatus,
 * and read back by the two Load methods.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Windows;

namespace QuateFen.Windows
{
    public partial class DatabaseHelper
    {
        /// <summary>
        /// Writes one audit row per reply attempt; any null text field on the message is stored as
        /// an empty string, so ReplyLog text columns hold "" rather than NULL for missing values.
        /// </summary>
        public void LogReply(BotMessage message, bool success, string errorMessage = "")
        {
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    using (var cmd = new SQLiteCommand(@"
                INSERT INTO ReplyLog 
                (MessageId, PhoneNumber, SenderName, OriginalMessage, MatchedKeyword, ReplyType, ReplyText, MediaPath, VoicePath, Success, ErrorMessage)
                VALUES 
                (@msgId, @phone, @sender, @original, @keyword, @replyType, @replyText, @mediaPath, @voicePath, @success, @error)", conn))
                    {
                        // MessageId is always written as 0 here, so the row is not linked to a
                        // specific Messages row through this method.
                        cmd.Parameters.AddWithValue("@msgId", 0);
                        cmd.Parameters.AddWithValue("@phone", message.PhoneNumber ?? "");
                        cmd.Parameters.AddWithValue("@sender", message.Sender ?? "");
                        cmd.Parameters.AddWithValue("@original", message.Message ?? "");
                        cmd.Parameters.AddWithValue("@keyword", message.MatchedKeyword ?? "");
                        cmd.Parameters.AddWithValue("@replyType", message.ReplyType ?? "");
                        cmd.Parameters.AddWithValue("@replyText", message.ReplyText ?? "");
                        cmd.Parameters.AddWithValue("@mediaPath", message.MediaPath ?? "");
                        cmd.Parameters.AddWithValue("@voicePath", message.VoicePath ?? "");
                        // The bool is stored as 1 or 0 to match the Success column, which defaults
                        // to 0.
                        cmd.Parameters.AddWithValue("@success", success ? 1 : 0);
                        cmd.Parameters.AddWithValue("@error", errorMessage ?? "");
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged and never rethrown, so a caller cannot tell from this
                // method whether the audit row was written.
                LogDebug("❌ خطأ في تسجيل الرد في ReplyLog: " + ex.Message);
            }
        }

        /// <summary>
        /// CREATE TABLE IF NOT EXISTS makes repeated calls harmless; the success message below is
        /// logged on every call, including when the table already existed.
        /// </summary>
        private void CreateReplyLogTable()
        {
            using (var conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                // SentAt is filled by the database with CURRENT_TIMESTAMP, which SQLite gives in
                // UTC, not from the local clock used elsewhere in this class.
                using (var cmd = new SQLiteCommand(@"
            CREATE TABLE IF NOT EXISTS ReplyLog (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                MessageId INTEGER,                   -- معرف الرسالة الأصلية (من Messages)
                PhoneNumber TEXT NOT NULL,
                SenderName TEXT,
                OriginalMessage TEXT,
                MatchedKeyword TEXT,
                ReplyType TEXT,                       -- نص، صوت، صورة، مختلط
                ReplyText TEXT,
                MediaPath TEXT,
                VoicePath TEXT,
                SentAt DATETIME DEFAULT CURRENT_TIMESTAMP,
                Success BOOLEAN DEFAULT 0,
                ErrorMessage TEXT,
                FOREIGN KEY(MessageId) REFERENCES Messages(Id)
            )", conn))
                {
                    cmd.ExecuteNonQuery();
                    LogDebug("✅ تم إنشاء جدول ReplyLog");
                }
            }
        }




        /// <summary>
        /// Seeds the three recurring tasks by name, inserting only the ones that are missing; an
        /// existing row keeps its stored priority even if it differs from the value listed here.
        /// </summary>
        public void EnsureSystemTasks()
        {
            using (var conn = new SQLiteConnection(connectionString))
            {
                conn.Open();

                // المهام المطلوبة مع ترتيبها (الأولوية تحدد الترتيب)
                var tasks = new[]
                {
            new { Name = "ScanUnreadChats", Priority = 1 },
            new { Name = "ProcessChats", Priority = 2 },
            new { Name = "ProcessQueue", Priority = 3 }
        };

                // Each name gets its own COUNT check, so a partly seeded table is completed
                // without creating duplicates; for example, with only ProcessChats present, just
                // ScanUnreadChats and ProcessQueue are inserted.
                foreach (var task in tasks)
                {
                    var checkCmd = new SQLiteCommand(
                        "SELECT COUNT(*) FROM SystemTasks WHERE TaskName = @name", conn);
                    checkCmd.Parameters.AddWithValue("@name", task.Name);

                    // COUNT(*) comes back from SQLite as a 64-bit integer, so the cast to long is
                    // required; casting straight to int would throw.
                    if ((long)checkCmd.ExecuteScalar() == 0)
                    {
                        // Only TaskName and Priority are given, so Status, IsActive and CreatedAt
                        // take whatever defaults the SystemTasks table defines.
                        var insertCmd = new SQLiteCommand(
                            "INSERT INTO SystemTasks (TaskName, Priority) VALUES (@name, @priority)", conn);
                        insertCmd.Parameters.AddWithValue("@name", task.Name);
                        insertCmd.Parameters.AddWithValue("@priority", task.Priority);
                        insertCmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Starts a new round of the task cycle by moving active tasks that are finished or failed
        /// back to pending; tasks still marked inprogress and inactive tasks are left unchanged.
        /// </summary>
        public void ResetAllCompletedTasks()
        {
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();

                    // إعادة تعيين جميع المهام المكتملة أو الفاشلة إلى pending
                    string sql = @"
                UPDATE SystemTasks 
                SET Status = 'pending', 
                    StartedAt = NULL, 
                    CompletedAt = NULL, 
                    LastError = NULL
                WHERE IsActive = 1 
                  AND Status IN ('completed', 'failed')";

                    // Exceptions are caught and logged, so GetNextPendingTask keeps going even if
                    // the reset fails.
                    using (var cmd = new SQLiteCommand(sql, conn))
                    {
                        // ExecuteNonQuery returns the number of rows changed, so a log line is
                        // written only when a new round actually began.
                        int count = cmd.ExecuteNonQuery();
                        if (count > 0)
                        {
                            LogDebug($"🔄 تم إعادة تعيين {count} مهمة لبدء دورة جديدة");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug($"❌ خطأ في إعادة تعيين المهام: {ex.Message}");
            }
        }

        /// <summary>
        /// Returns the active pending task with the lowest Priority number, with ties broken by the
        /// oldest CreatedAt; with the seeded values, ScanUnreadChats (1) runs before ProcessChats
        /// (2) and ProcessQueue (3).
        /// </summary>
        public SystemTask GetNextPendingTask()
        {
            using (var conn = new SQLiteConnection(connectionString))
            {
                conn.Open();

                // الأولوية: أولاً المهام التي حالتها pending
                string sql = @"
            SELECT * FROM SystemTasks 
            WHERE Status = 'pending' AND IsActive = 1 
            ORDER BY Priority ASC, CreatedAt ASC 
            LIMIT 1";

                // The reader is disposed at the end of this block before the reset runs, so the
                // same connection is free to run the second query below.
                using (var cmd = new SQLiteCommand(sql, conn))
                using (var reader = cmd.ExecuteReader())
                {
                    // Only the first row matters because the query already limits the result to
                    // one.
                    if (reader.Read())
                    {
                        return MapToSystemTask(reader);
                    }
                }

                // إذا لم توجد مهام pending، نعيد تعيين المهام المكتملة
                ResetAllCompletedTasks();

                // بعد إعادة التعيين، نبحث مرة أخرى عن مهمة
                using (var cmd = new SQLiteCommand(sql, conn))
                using (var reader = cmd.ExecuteReader())
                {
                    // The second query sees the reset because ResetAllCompletedTasks commits on
                    // its own connection before this runs; for example, three completed tasks
                    // become pending and ScanUnreadChats is returned.
                    if (reader.Read())
                    {
                        return MapToSystemTask(reader);
                    }
                }

                // Null means no active task could be made pending, for example when the table is
                // empty, every task is inactive, or the remaining tasks are still inprogress.
                return null;
            }
        }
        /// <summary>
        /// Maps the current row to a SystemTask; the nullable timestamps become null when the
        /// column is NULL, while a NULL LastError becomes an empty string because DBNull converts
        /// to empty text.
        /// </summary>
        private SystemTask MapToSystemTask(SQLiteDataReader reader)
        {
            // CreatedAt and Priority are converted without a NULL check, so rows read here are
            // expected to have both columns filled.
            return new SystemTask
            {
                Id = Convert.ToInt32(reader["Id"]),
                TaskName = reader["TaskName"].ToString(),
                Status = reader["Status"].ToString(),
                Priority = Convert.ToInt32(reader["Priority"]),
                CreatedAt = Convert.ToDateTime(reader["CreatedAt"]),
                StartedAt = reader["StartedAt"] != DBNull.Value ? Convert.ToDateTime(reader["StartedAt"]) : (DateTime?)null,
                CompletedAt = reader["CompletedAt"] != DBNull.Value ? Convert.ToDateTime(reader["CompletedAt"]) : (DateTime?)null,
                LastError = reader["LastError"]?.ToString(),
                IsActive = Convert.ToBoolean(reader["IsActive"])
            };
        }

        /// <summary>
        /// Marks a task as running and stamps StartedAt with local time; a task left in this state
        /// is not picked up again by GetNextPendingTask until CompleteTask or ResetAllTasks changes
        /// it.
        /// </summary>
        public void StartTask(int taskId)
        {
            using (var conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                var cmd = new SQLiteCommand(
                    "UPDATE SystemTasks SET Status = 'inprogress', StartedAt = @now WHERE Id = @id", conn);
                // DateTime.Now is local time, unlike the UTC CURRENT_TIMESTAMP defaults used by
                // the table definitions in this file.
                cmd.Parameters.AddWithValue("@now", DateTime.Now);
                cmd.Parameters.AddWithValue("@id", taskId);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Ends a task as completed or failed; both states are later moved back to pending by
        /// ResetAllCompletedTasks, so a failed task is retried in the next round.
        /// </summary>
        public void CompleteTask(int taskId, bool success, string error = null)
        {
            using (var conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                string status = success ? "completed" : "failed";
                var cmd = new SQLiteCommand(
                    "UPDATE SystemTasks SET Status = @status, CompletedAt = @now, LastError = @error WHERE Id = @id", conn);
                cmd.Parameters.AddWithValue("@status", status);
                cmd.Parameters.AddWithValue("@now", DateTime.Now);
                // A null error is stored as an empty string, so a successful task has "" in
                // LastError rather than NULL.
                cmd.Parameters.AddWithValue("@error", error ?? "");
                cmd.Parameters.AddWithValue("@id", taskId);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Moves every task back to pending with no filter on IsActive or Status, so tasks stuck in
        /// inprogress are also freed, and timestamps and errors are cleared.
        /// </summary>
        public void ResetAllTasks()
        {
            using (var conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                var cmd = new SQLiteCommand(
                    "UPDATE SystemTasks SET Status = 'pending', StartedAt = NULL, CompletedAt = NULL, LastError = NULL", conn);
                cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// حفظ رسالة في الطابور
        /// </summary>
        public int SaveQueueMessage(BotMessage message)
        {
            // Inserts a full queue row, including per-channel sent flags and error texts, and
            // returns the new row id; 0 is returned when the insert throws.
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    // Both statements run on the same connection, so last_insert_rowid() returns
                    // the id of this insert and ExecuteScalar reads it as the result.
                    using (var cmd = new SQLiteCommand(@"
                INSERT INTO MessageQueue 
                (PhoneNumber, Sender, Message, OriginalMessageTime, Keyword, ReplyType, ReplyText, MediaPath, Status, RetryCount, Priority,
                 HasKeywordMatch, TextSent, VoiceSent, ImageSent, TextErrorMessage, VoiceErrorMessage, ImageErrorMessage, ReplyTime)
                VALUES 
                (@phone, @sender, @msg, @time, @keyword, @replyType, @replyText, @mediaPath, @status, @retry, @priority,
                 @hasKeywordMatch, @textSent, @voiceSent, @imageSent, @textError, @voiceError, @imageError, @replyTime);
                SELECT last_insert_rowid();", conn))
                    {
                        cmd.Parameters.AddWithValue("@phone", message.PhoneNumber ?? "");
                        cmd.Parameters.AddWithValue("@sender", message.Sender ?? "");
                        cmd.Parameters.AddWithValue("@msg", message.Message ?? "");
                         // OriginalMessageTime is passed as it is, with no MinValue check, unlike
                         // ReplyTime below.
                         cmd.Parameters.AddWithValue("@time", message.OriginalMessageTime);
                        cmd.Parameters.AddWithValue("@keyword", message.MatchedKeyword ?? "");
                        cmd.Parameters.AddWithValue("@replyType", message.ReplyType ?? "");
                        cmd.Parameters.AddWithValue("@replyText", message.ReplyText ?? "");
                        cmd.Parameters.AddWithValue("@mediaPath", message.MediaPath ?? "");
                        // A null Status becomes pending, so a new message is picked up by both
                        // Load methods unless a status is set.
                        cmd.Parameters.AddWithValue("@status", message.Status ?? "pending");
                        cmd.Parameters.AddWithValue("@retry", message.RetryCount);
                        cmd.Parameters.AddWithValue("@priority", message.Priority);

                        cmd.Parameters.AddWithValue("@hasKeywordMatch", message.HasKeywordMatch ? 1 : 0);
                        cmd.Parameters.AddWithValue("@textSent", message.TextSent ? 1 : 0);
                        cmd.Parameters.AddWithValue("@voiceSent", message.VoiceSent ? 1 : 0);
                        cmd.Parameters.AddWithValue("@imageSent", message.ImageSent ? 1 : 0);
                        cmd.Parameters.AddWithValue("@textError", message.TextErrorMessage ?? "");
                        cmd.Parameters.AddWithValue("@voiceError", message.VoiceErrorMessage ?? "");
                        cmd.Parameters.AddWithValue("@imageError", message.ImageErrorMessage ?? "");
                        // DateTime.MinValue is used as the "not replied yet" value on the message
                        // and is stored as NULL; any other time is stored as it is.
                        cmd.Parameters.AddWithValue("@replyTime", message.ReplyTime == DateTime.MinValue ? DBNull.Value : (object)message.ReplyTime);

                        // ExecuteScalar returns a 64-bit rowid, and Convert.ToInt32 narrows it to
                        // the int the callers use as the message Id.
                        return Convert.ToInt32(cmd.ExecuteScalar());
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug("❌ خطأ في حفظ رسالة في الطابور: " + ex.Message);
                // Returning 0 lets callers check for a failed save without handling an exception.
                return 0;
            }
        }

        /// <summary>
        /// إضافة رسالة للطابور
        /// </summary>
        public int AddQueueMessage(BotMessage message)
        {
            // A shorter insert that sets only the basic fields and returns the new id, or 0 on
            // failure; sent flags and error columns take their table defaults.
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    // The column list here (MessageText, MessageTime, CreatedAt) differs from the
                    // one in SaveQueueMessage, so the two methods fill different columns of
                    // MessageQueue.
                    using (var cmd = new SQLiteCommand(@"
                INSERT INTO MessageQueue 
                (PhoneNumber, Sender, MessageText, MessageTime, ReplyText, MediaPath, 
                 Priority, Status, RetryCount, CreatedAt)
                VALUES 
                (@phone, @sender, @msg, @time, @reply, @media, 
                 @priority, @status, @retry, @created);
                SELECT last_insert_rowid();", conn))
                    {
                        cmd.Parameters.AddWithValue("@phone", message.PhoneNumber ?? "");
                        cmd.Parameters.AddWithValue("@sender", message.Sender ?? "");
                        cmd.Parameters.AddWithValue("@msg", message.Message ?? "");
                        // Times are stored as text in a fixed 24-hour format, so a message
                        // received at 2:05:09 PM is stored with the time part 14:05:09.
                        cmd.Parameters.AddWithValue("@time", message.MessageTime.ToString("yyyy-MM-dd HH:mm:ss"));
                        cmd.Parameters.AddWithValue("@reply", message.ReplyText ?? "");
                        cmd.Parameters.AddWithValue("@media", message.MediaPath ?? "");
                        // Priority is always 0 here, so these rows sort after any row with a
                        // higher priority in the Load methods, which order by Priority DESC.
                        cmd.Parameters.AddWithValue("@priority", 0);
                        cmd.Parameters.AddWithValue("@status", message.Status ?? "pending");
                        cmd.Parameters.AddWithValue("@retry", message.RetryCount);
                        cmd.Parameters.AddWithValue("@created", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                        return Convert.ToInt32(cmd.ExecuteScalar());
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug("❌ خطأ في إضافة رسالة للطابور: " + ex.Message);
                // As in SaveQueueMessage, 0 signals that the insert failed and was logged.
                return 0;
            }
        }

        /// <summary>
        /// تحديث رسالة في الطابور
        /// </summary>
        public void UpdateQueueMessage(BotMessage message)
        {
            // Overwrites the status, retry count, per-channel results and reply details of the row
            // with message.Id; if no row has that Id, nothing changes and no error is raised.
            using (var conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                // Unlike most methods in this class, there is no try/catch here, so database
                // errors reach the caller.
                var cmd = new SQLiteCommand(@"
            UPDATE MessageQueue SET
                Status = @status,
                RetryCount = @retry,
                TextSent = @textSent,
                VoiceSent = @voiceSent,
                ImageSent = @imageSent,
                TextErrorMessage = @textError,
                VoiceErrorMessage = @voiceError,
                ImageErrorMessage = @imageError,
                ReplyTime = @replyTime,
                LastAttempt = @lastAttempt,
                HasReplied = @hasReplied,
                Keyword = @keyword,
                ReplyType = @replyType,
                ReplyText = @replyText,
                MediaPath = @mediaPath,
                VoicePath = @voicePath
            WHERE Id = @id", conn);

                cmd.Parameters.AddWithValue("@id", message.Id);
                cmd.Parameters.AddWithValue("@status", message.Status ?? "pending");
                cmd.Parameters.AddWithValue("@retry", message.RetryCount);
                cmd.Parameters.AddWithValue("@textSent", message.TextSent ? 1 : 0);
                cmd.Parameters.AddWithValue("@voiceSent", message.VoiceSent ? 1 : 0);
                cmd.Parameters.AddWithValue("@imageSent", message.ImageSent ? 1 : 0);
                cmd.Parameters.AddWithValue("@textError", message.TextErrorMessage ?? "");
                cmd.Parameters.AddWithValue("@voiceError", message.VoiceErrorMessage ?? "");
                cmd.Parameters.AddWithValue("@imageError", message.ImageErrorMessage ?? "");
                // The same MinValue-to-NULL rule as in SaveQueueMessage keeps the "not replied
                // yet" state the same in both methods.
                cmd.Parameters.AddWithValue("@replyTime", message.ReplyTime == DateTime.MinValue ? DBNull.Value : (object)message.ReplyTime);
                // LastAttempt is always set to the current local time, so each call counts as a
                // new attempt whatever the other values are.
                cmd.Parameters.AddWithValue("@lastAttempt", DateTime.Now);
                cmd.Parameters.AddWithValue("@hasReplied", message.HasReplied ? 1 : 0);
                // Reply details that are null are stored as NULL here, while the three error texts
                // above are stored as "" when null, so the two groups are checked differently in
                // queries.
                cmd.Parameters.AddWithValue("@keyword", message.MatchedKeyword ?? (object)DBNull.Value);
                cmd.Parameters.AddWithValue("@replyType", message.ReplyType ?? (object)DBNull.Value);
                cmd.Parameters.AddWithValue("@replyText", message.ReplyText ?? (object)DBNull.Value);
                cmd.Parameters.AddWithValue("@mediaPath", message.MediaPath ?? (object)DBNull.Value);
                cmd.Parameters.AddWithValue("@voicePath", message.VoicePath ?? (object)DBNull.Value);
                // The command is not wrapped in using, but it is used only on this connection,
                // which the enclosing using closes.
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// تحديث جدول MessageQueue من الكود القديم
        /// </summary>
        private void UpdateMessageQueueSchema()
        {
            // Adds the per-channel tracking columns to an existing MessageQueue table when they
            // are missing, so a database created with the older layout can be used by the insert
            // and update methods above.
            using (var conn = new SQLiteConnection(connectionString))
            {
                conn.Open();

                // Keys are used directly as column names and values as column types in the ALTER
                // statement, so each entry must be a valid SQLite column name and definition.
                var columnsToAdd = new Dictionary<string, string>
        {
            { "HasKeywordMatch", "INTEGER DEFAULT 0" },
            { "TextSent", "INTEGER DEFAULT 0" },
            { "VoiceSent", "INTEGER DEFAULT 0" },
            { "ImageSent", "INTEGER DEFAULT 0" },
            { "TextErrorMessage", "TEXT" },
            { "VoiceErrorMessage", "TEXT" },
            { "ImageErrorMessage", "TEXT" },
            { "ReplyTime", "DATETIME" },
            { "HasReplied", "INTEGER DEFAULT 0" }
        };

                // Running this again is harmless: columns found in the table are skipped, so a
                // second run adds nothing.
                foreach (var column in columnsToAdd)
                {
                    bool exists = false;
                    using (var checkCmd = new SQLiteCommand("PRAGMA table_info(MessageQueue)", conn))
                    using (var reader = checkCmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            if (reader["name"].ToString() == column.Key)
                            {
                                exists = true;
                                break;
                            }
                        }
                    }

                    // SQLite fills existing rows with the DEFAULT given in ADD COLUMN, so old rows
                    // get 0 in the new flag columns and NULL in the text and time columns.
                    if (!exists)
                    {
                        // Errors are not caught here, so a failed ALTER stops the loop and the
                        // remaining columns are not added.
                        using (var alterCmd = new SQLiteCommand(
                            $"ALTER TABLE MessageQueue ADD COLUMN {column.Key} {column.Value}", conn))
                        {
                            alterCmd.ExecuteNonQuery();
                            LogDebug($"✅ تم إضافة عمود {column.Key} إلى MessageQueue");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Changes only Status and RetryCount, leaving the sent flags, errors and LastAttempt as
        /// they are; use UpdateQueueMessage when those must change too.
        /// </summary>
        public void UpdateQueueMessageStatus(int messageId, string status, int retryCount)
        {
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    // A missing Id updates no rows and raises no error; other failures are only
                    // logged.
                    using (var cmd = new SQLiteCommand(
                        "UPDATE MessageQueue SET Status = @status, RetryCount = @retry WHERE Id = @id", conn))
                    {
                        cmd.Parameters.AddWithValue("@status", status);
                        cmd.Parameters.AddWithValue("@retry", retryCount);
                        cmd.Parameters.AddWithValue("@id", messageId);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug("❌ خطأ في تحديث حالة الرسالة: " + ex.Message);
            }
        }




        /// <summary>
        /// تحميل الرسائل المعلقة
        /// </summary>
        public List<BotMessage> LoadPendingQueueMessages()
        {
            // The list is created before the try, so if reading fails part-way, the rows already
            // read are still returned.
            var messages = new List<BotMessage>();
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    // Includes partial as well as pending and retry, so messages with some
                    // channels sent and others still open are loaded again; higher Priority comes
                    // first, then older CreatedAt.
                    using (var cmd = new SQLiteCommand(@"SELECT * FROM MessageQueue 
                           WHERE Status IN ('pending', 'retry', 'partial')
                           ORDER BY Priority DESC, CreatedAt ASC", conn))
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            messages.Add(MapReaderToBotMessage(reader));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, so callers get an empty or partial list
                // rather than an exception.
                LogDebug("❌ خطأ في تحميل الرسائل المعلقة: " + ex.Message);
            }
            return messages;
        }






        /// <summary>
        /// تحميل طابور الرسائل
        /// </summary>
        public List<BotMessage> LoadQueueMessages()
        {
            // Same pattern as LoadPendingQueueMessages: on failure, the rows read so far are
            // returned.
            var messages = new List<BotMessage>();
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    // Only pending and retry rows are read here; partial rows are left out, which
                    // is the one difference from LoadPendingQueueMessages.
                    using (var cmd = new SQLiteCommand(@"SELECT * FROM MessageQueue 
                          WHERE Status = 'pending' OR Status = 'retry'
                          ORDER BY Priority DESC, CreatedAt ASC", conn))
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            messages.Add(MapReaderToBotMessage(reader));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug("❌ خطأ في تحميل الطابور: " + ex.Message);
            }
            // An empty list means either no rows were waiting or the query failed, since failures
            // are only logged.
            return messages;
        }

        /// <summary>
        /// الحصول على رقم الهاتف من الاسم (المحفوظ مسبقاً)
        /// </summary>
        public string GetPhoneNumberByName(string contactName)
        {
            // An empty name or the fixed placeholder name returns null without a query, so the
            // placeholder is never matched to a saved phone number.
            if (string.IsNullOrEmpty(contactName) || contactName == "غير معروف")
                return null;

            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    // COLLATE NOCASE compares names without regard to case, and ordering by
                    // LastScanTime DESC returns the most recently scanned number when the same
                    // name was saved more than once.
                    var cmd = new SQLiteCommand(
                        "SELECT PhoneNumber FROM ScanTracking WHERE ContactName = @name COLLATE NOCASE ORDER BY LastScanTime DESC LIMIT 1", conn);
                    cmd.Parameters.AddWithValue("@name", contactName);
                    // ExecuteScalar returns null when no row matches, so an unknown name gives
                    // null, the same result as an error.
                    return cmd.ExecuteScalar()?.ToString();
                }
            }
            catch (Exception ex)
            {
                LogDebug("خطأ في GetPhoneNumberByName: " + ex.Message);
                return null;
            }
        }





        /// <summary>
        /// حفظ رقم هاتف جديد مع الاسم
        /// </summary>
        public void SavePhoneNumber(string contactName, string phoneNumber)
        {
            // Saves a contact only if its phone number is not in ScanTracking yet; when the number
            // exists, its stored name is not updated.
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();

                    // --- التحقق من عدم وجود نفس الرقم مسبقاً ---
                    var checkCmd = new SQLiteCommand(
                        "SELECT COUNT(*) FROM ScanTracking WHERE PhoneNumber = @phone", conn);
                    // The duplicate check looks at the phone number only, so one name can be
                    // linked to several numbers, while each number is stored once.
                    checkCmd.Parameters.AddWithValue("@phone", phoneNumber);
                    int exists = Convert.ToInt32(checkCmd.ExecuteScalar());

                    // Any match stops the insert, so calling again with the same number and a new
                    // name changes nothing.
                    if (exists > 0)
                    {
                        Log("⏭️ الرقم " + phoneNumber + " موجود مسبقاً");
                        return;
                    }

                    // A new contact starts with ScanCount 1, is marked active, and uses local time
                    // as LastScanTime, which GetPhoneNumberByName uses to choose among rows with
                    // the same name.
                    var cmd = new SQLiteCommand(@"INSERT INTO ScanTracking (PhoneNumber, ContactName, LastScanTime, ScanCount, IsActive) 
                                   VALUES (@phone, @name, @time, 1, 1)", conn);
                    cmd.Parameters.AddWithValue("@phone", phoneNumber);
                    cmd.Parameters.AddWithValue("@name", contactName);
                    cmd.Parameters.AddWithValue("@time", DateTime.Now);
                    cmd.ExecuteNonQuery();
                    Log("✅ تم إدراج رقم " + phoneNumber + " للمستخدم " + contactName);
                }
            }
            catch (Exception ex)
            {
                Log("❌ خطأ في SavePhoneNumber: " + ex.Message);
            }
        }
    }

}
