/*
 * Keeps the application's SQLite data in shape and gives access to it: the constructor migrates
 * and seeds the schema, incoming chat messages are stored without duplicates, and WhatsApp
 * campaigns are started, paused, listed, deleted and tracked. Each public method opens its own
 * connection from connectionString and closes it before returning, so calls share no connection
 * state. A campaign's numbers move between WhatsAppCampaignQueue and the main MessageQueue.
 * AddCampaignToMainQueue marks them 'processing' and copies them across, and
 * RemoveCampaignFromMainQueue returns still-unsent ones to 'pending'. ToggleCampaignStatus chooses
 * between the two from the campaign's stored Status.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Windows;
using QuateFen.WhatsApp.Models;

namespace QuateFen.Windows
{
    /// <summary>
    /// فئة إدارة قاعدة البيانات
    /// </summary>
    public partial class DatabaseHelper
    {
        private readonly Action<string> _logDebug;

        /// <summary>
        /// Runs the schema steps in a fixed order, since later steps extend tables, columns and
        /// rows created by earlier ones. For example, the CampaignId column is added to
        /// MessageQueue only after the main tables exist. It then logs how many custom replies are
        /// active and up to five of their keywords. Any exception from any step is written to the
        /// error log and swallowed, so the object is still constructed even when the schema is only
        /// partly migrated.
        /// </summary>
        public DatabaseHelper()
        {
            try
            {
                InitializeDatabase();
                EnsureMessageQueueColumns();
                EnsureMessagesNewColumns();
                EnsureMessagesUniqueIndex();
                UpdateDatabaseSchema();
                CreateRepliesTable();
                InsertDefaultReplies();
                AddMoreDefaultReplies();
                FixReplyTypes();
                EnsureLastProcessedColumn();
                InitCampaignsTables();      // ← إضافة جدول الحملات
                EnsureMessageQueueCampaignIdColumn();   // ← إضافة الـ CampaignId للطابور الرئيسي
                // The active count is filtered in memory from the full list, so the log line shows
                // both numbers, for example "3 of 8".
                var allReplies = GetAllCustomReplies();
                var activeReplies = allReplies.Where(r => r.IsActive).ToList();

                LogDebug($"✅ {activeReplies.Count} رد نشط من أصل {allReplies.Count}");

                foreach (var reply in activeReplies.Take(5))
                {
                    LogDebug($"   - {reply.Keyword}: {reply.ReplyType}");
                }
            }
            catch (Exception ex)
            {
                QuateFen.Helper.ErrorLog.Write(ex, "DatabaseHelper");
            }
        }

        /// <summary>
        /// Adds the nullable CampaignId column to MessageQueue only when it is missing, so running
        /// this on every start is harmless. Existing rows get NULL in the new column.
        /// </summary>
        private void EnsureMessageQueueCampaignIdColumn()
        {
            using (var conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                // إضافة العمود CampaignId إذا لم يكن موجودًا
                bool hasColumn = false;
                using (var cmd = new SQLiteCommand("PRAGMA table_info(MessageQueue)", conn))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (reader["name"].ToString() == "CampaignId")
                        { hasColumn = true; break; }
                    }
                }
                if (!hasColumn)
                {
                    using (var cmd = new SQLiteCommand(
                        "ALTER TABLE MessageQueue ADD COLUMN CampaignId INTEGER", conn))
                    {
                        cmd.ExecuteNonQuery();
                        LogDebug("✅ تم إضافة عمود CampaignId إلى MessageQueue");
                    }
                }
            }
        }
        /// <summary>
        /// Copies every 'pending' number of one campaign into MessageQueue as a new 'pending'
        /// message that carries the campaign's text and image. Each copied number is marked
        /// 'processing' in the campaign queue, and the campaign is set to Running with IsActive =
        /// 1. All writes share one transaction. On the early returns (unknown campaign, or no
        /// pending numbers) the transaction is disposed without Commit, so nothing is written and
        /// the campaign's Status is left unchanged. For example, a campaign with 3 pending numbers
        /// yields 3 MessageQueue rows and 3 'processing' rows.
        /// </summary>
        public void AddCampaignToMainQueue(int campaignId)
        {
            using (var conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                using (var transaction = conn.BeginTransaction())
                {
                    // جلب الرسالة والصورة من الحملة
                    string campaignMessage = "";
                    string imagePath = "";
                    string selectCamp = "SELECT Message, ImagePath FROM WhatsAppCampaigns WHERE Id = @id";
                    using (var cmd = new SQLiteCommand(selectCamp, conn, transaction))
                    {
                        cmd.Parameters.AddWithValue("@id", campaignId);
                        using (var r = cmd.ExecuteReader())
                        {
                            if (r.Read())
                            {
                                // A NULL column comes back as DBNull, whose ToString gives an
                                // empty string, so a campaign with no image stores "" as
                                // MediaPath.
                                campaignMessage = r["Message"]?.ToString() ?? "";
                                imagePath = r["ImagePath"]?.ToString() ?? "";
                            }
                            else
                            {
                                LogDebug($"⚠️ الحملة {campaignId} غير موجودة");
                                return;
                            }
                        }
                    }

                    // جلب الأرقام المعلقة في الحملة
                    string selectPending = "SELECT PhoneNumber FROM WhatsAppCampaignQueue WHERE CampaignId = @id AND Status = 'pending'";
                    // Phones are buffered into a list first so the reader is closed before the
                    // same tables are written inside the transaction.
                    var phones = new List<string>();
                    using (var cmd = new SQLiteCommand(selectPending, conn, transaction))
                    {
                        cmd.Parameters.AddWithValue("@id", campaignId);
                        using (var r = cmd.ExecuteReader())
                        {
                            while (r.Read())
                                phones.Add(r["PhoneNumber"].ToString());
                        }
                    }

                    if (phones.Count == 0)
                    {
                        LogDebug($"ℹ️ لا توجد أرقام معلقة للحملة {campaignId}");
                        return;
                    }

                    // نقل كل رقم إلى طابور MessageQueue
                    int added = 0;
                    foreach (var phone in phones)
                    {
                        // CreatedAt and OriginalMessageTime both get the current local time. The
                        // reply-tracking flags start at 0 and the keyword and reply fields start
                        // empty, so the row looks like a fresh, unsent queue entry.
                        string insertSql = @"
                    INSERT INTO MessageQueue 
                    (PhoneNumber, Message, MediaPath, Status, CreatedAt, CampaignId, OriginalMessageTime,
                     HasKeywordMatch, TextSent, VoiceSent, ImageSent,
                     Keyword, ReplyType, ReplyText, VoicePath)
                    VALUES 
                    (@phone, @msg, @media, 'pending', @now, @campaignId, @origTime,
                     0, 0, 0, 0,
                     '', '', '', '')";
                        using (var cmd = new SQLiteCommand(insertSql, conn, transaction))
                        {
                            cmd.Parameters.AddWithValue("@phone", phone);
                            cmd.Parameters.AddWithValue("@msg", campaignMessage);
                            cmd.Parameters.AddWithValue("@media", imagePath ?? "");
                            cmd.Parameters.AddWithValue("@now", DateTime.Now);
                            cmd.Parameters.AddWithValue("@campaignId", campaignId);
                            cmd.Parameters.AddWithValue("@origTime", DateTime.Now);
                            cmd.ExecuteNonQuery();
                            added++;
                        }
                        // تحديث حالة الرقم في الحملة إلى processing
                        string updateSql = "UPDATE WhatsAppCampaignQueue SET Status = 'processing' WHERE CampaignId = @id AND PhoneNumber = @phone";
                        using (var cmd = new SQLiteCommand(updateSql, conn, transaction))
                        {
                            cmd.Parameters.AddWithValue("@id", campaignId);
                            cmd.Parameters.AddWithValue("@phone", phone);
                            cmd.ExecuteNonQuery();
                        }
                    }

                    // تحديث حالة الحملة إلى Running
                    string updateCamp = "UPDATE WhatsAppCampaigns SET Status = 'Running', IsActive = 1 WHERE Id = @id";
                    using (var cmd = new SQLiteCommand(updateCamp, conn, transaction))
                    {
                        cmd.Parameters.AddWithValue("@id", campaignId);
                        cmd.ExecuteNonQuery();
                    }

                    transaction.Commit();
                    LogDebug($"✅ تم إضافة {added} رسالة من الحملة {campaignId} إلى الطابور الرئيسي");
                }
            }
        }

        /// <summary>
        /// Reverses AddCampaignToMainQueue for numbers not yet sent, then sets the campaign to
        /// Paused in one transaction. Only Status changes on the campaign; IsActive keeps its
        /// current value.
        /// </summary>
        public void RemoveCampaignFromMainQueue(int campaignId)
        {
            using (var conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                using (var transaction = conn.BeginTransaction())
                {
                    // إعادة الأرقام التي ستُحذف من الطابور الرئيسي إلى pending في طابور الحملة
                    string resetSql = @"
                UPDATE WhatsAppCampaignQueue SET Status = 'pending'
                WHERE CampaignId = @id AND Status = 'processing'
                AND PhoneNumber IN (SELECT PhoneNumber FROM MessageQueue WHERE CampaignId = @id AND Status = 'pending')";
                    using (var cmd = new SQLiteCommand(resetSql, conn, transaction))
                    {
                        cmd.Parameters.AddWithValue("@id", campaignId);
                        cmd.ExecuteNonQuery();
                    }
                    // حذف الرسائل المعلقة لهذه الحملة من الطابور الرئيسي
                    string deleteSql = @"
                DELETE FROM MessageQueue 
                WHERE CampaignId = @id AND Status = 'pending'";
                    using (var cmd = new SQLiteCommand(deleteSql, conn, transaction))
                    {
                        cmd.Parameters.AddWithValue("@id", campaignId);
                        int deleted = cmd.ExecuteNonQuery();
                        LogDebug($"🗑️ تم حذف {deleted} رسالة معلقة للحملة {campaignId} من الطابور الرئيسي");
                    }
                    // تحديث حالة الحملة إلى Paused
                    string updateCamp = "UPDATE WhatsAppCampaigns SET Status = 'Paused' WHERE Id = @id";
                    using (var cmd = new SQLiteCommand(updateCamp, conn, transaction))
                    {
                        cmd.Parameters.AddWithValue("@id", campaignId);
                        cmd.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Pauses a campaign whose Status is "Running" or its Arabic equivalent and resumes it in
        /// any other case, for example "Paused" or "Ready". An unknown id does nothing. The
        /// connection opened here stays open while the called method opens and commits on its own
        /// separate connection.
        /// </summary>
        public void ToggleCampaignStatus(int campaignId)
        {
            using (var conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                // جلب الحالة الحالية
                string selectSql = "SELECT Status, IsActive FROM WhatsAppCampaigns WHERE Id = @id";
                string currentStatus = "";
                using (var cmd = new SQLiteCommand(selectSql, conn))
                {
                    cmd.Parameters.AddWithValue("@id", campaignId);
                    using (var r = cmd.ExecuteReader())
                    {
                        if (r.Read())
                        {
                            currentStatus = r["Status"]?.ToString() ?? "";
                            bool isActive = Convert.ToBoolean(r["IsActive"]);
                        }
                        else return;
                    }
                }
                if (currentStatus == "Running" || currentStatus == "قيد التشغيل")
                {
                    // إيقاف مؤقت: إزالة من الطابور
                    RemoveCampaignFromMainQueue(campaignId);
                }
                else
                {
                    // استئناف: إضافة إلى الطابور
                    AddCampaignToMainQueue(campaignId);
                }
            }
        }
        /// <summary>
        /// Stores one incoming message and returns its row Id. If an identical message already
        /// exists, it returns that row's Id instead, and it returns 0 when any error is caught and
        /// logged. Null phone and text become "" in both the duplicate check and the insert, so the
        /// two always compare the same values. A null keyword or message type is stored as SQL
        /// NULL.
        /// </summary>
        public int SaveIncomingMessage(
    string phoneNumber,
    string senderName,
    string messageText,
    DateTime messageTime,
    string matchedKeyword = null,
    string messageType = null,
    DateTime? originalMessageTime = null)
        {
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();

                    // ✅ تقليم الميكروثوانية — التوقيت "الصافي" بالثوانى
                    DateTime msgTimeClean = new DateTime(
                        messageTime.Year, messageTime.Month, messageTime.Day,
                        messageTime.Hour, messageTime.Minute, messageTime.Second);

                    // ✅ originalMessageTime يحمل السجل القديم الأصلي (للرسائل المتطابقة)
                    //    أو نفس الوقت الجديد (للرسائل العادية)
                    DateTime origTime = originalMessageTime.HasValue
                        ? new DateTime(
                            originalMessageTime.Value.Year,
                            originalMessageTime.Value.Month,
                            originalMessageTime.Value.Day,
                            originalMessageTime.Value.Hour,
                            originalMessageTime.Value.Minute,
                            originalMessageTime.Value.Second)
                        : msgTimeClean;

                    // 🛡️ تحقق من عدم التكرار: نفس الرقم + نفس النص + نفس الثانية
                    // (الرسائل المتطابقة ستختلف originalMessageTime لكن MessageTime = وقت الاكتشاف الحالي)
                    string checkSql = @"
                SELECT Id FROM Messages
                WHERE PhoneNumber = @phone
                AND   Message     = @msg
                AND   MessageTime = @time";
                    // The duplicate key is phone, text and trimmed MessageTime.
                    // OriginalMessageTime is not part of it, so two rows may differ in it only if
                    // their MessageTime differs too.
                    using (var checkCmd = new SQLiteCommand(checkSql, conn))
                    {
                        checkCmd.Parameters.AddWithValue("@phone", phoneNumber ?? "");
                        checkCmd.Parameters.AddWithValue("@msg", messageText ?? "");
                        checkCmd.Parameters.AddWithValue("@time", msgTimeClean);
                        var existing = checkCmd.ExecuteScalar();
                        if (existing != null)
                        {
                            // موجودة مسبقاً — لا تكرار
                            return Convert.ToInt32(existing);
                        }
                    }

                    // ✅ إدخال الرسالة مع الحفاظ على OriginalMessageTime القديم للرسائل المتطابقة
                    string insertSql = @"
                INSERT INTO Messages
                    (PhoneNumber, SenderName, Message, MessageTime,
                     OriginalMessageTime, MatchedKeyword, MessageType,
                     IsRead, AddedToQueue, Status)
                VALUES
                    (@phone, @sender, @msg, @time,
                     @origTime, @keyword, @msgType,
                     0, 0, 'وارد');
                SELECT last_insert_rowid();";

                    // The INSERT and SELECT last_insert_rowid() run as one command on the same
                    // connection, so ExecuteScalar returns the Id of the row just inserted. New
                    // rows start unread, not yet queued, and with the incoming Status text.
                    using (var cmd = new SQLiteCommand(insertSql, conn))
                    {
                        cmd.Parameters.AddWithValue("@phone", phoneNumber ?? "");
                        cmd.Parameters.AddWithValue("@sender", senderName ?? "");
                        cmd.Parameters.AddWithValue("@msg", messageText ?? "");
                        cmd.Parameters.AddWithValue("@time", msgTimeClean);
                        cmd.Parameters.AddWithValue("@origTime", origTime);
                        cmd.Parameters.AddWithValue("@keyword", (object)matchedKeyword ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("@msgType", (object)messageType ?? DBNull.Value);
                        return Convert.ToInt32(cmd.ExecuteScalar());
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug("❌ SaveIncomingMessage: " + ex.Message);
                return 0;
            }
        }


        /// <summary>
        /// Creates the Campaigns and CampaignQueue tables if they are absent.
        /// UpdateCampaignQueueStatus writes to these tables, while the other campaign methods here
        /// use WhatsAppCampaigns and WhatsAppCampaignQueue.
        /// </summary>
        public void InitCampaignsTables()
        {
            ExecuteNonQuery(@"
        CREATE TABLE IF NOT EXISTS Campaigns (
            Id INTEGER PRIMARY KEY AUTOINCREMENT,
            Name TEXT NOT NULL,
            Message TEXT,
            ImagePath TEXT,
            IsActive INTEGER DEFAULT 1,
            CreatedAt TEXT,
            TotalNumbers INTEGER DEFAULT 0,
            SentCount INTEGER DEFAULT 0,
            FailedCount INTEGER DEFAULT 0
        )", null);

            ExecuteNonQuery(@"
        CREATE TABLE IF NOT EXISTS CampaignQueue (
            Id INTEGER PRIMARY KEY AUTOINCREMENT,
            CampaignId INTEGER,
            PhoneNumber TEXT,
            Status TEXT DEFAULT 'pending',
            AddedAt TEXT,
            SentAt TEXT,
            FOREIGN KEY(CampaignId) REFERENCES Campaigns(Id)
        )", null);
        }
        #region ========== دوال الحملات الجديدة ==========

        /// <summary>
        /// Returns every campaign, newest first. Ordering is on the stored CreatedAt value, and an
        /// empty table yields an empty list.
        /// </summary>
        public List<WhatsAppCampaign> GetAllCampaigns()
        {
            var list = new List<WhatsAppCampaign>();
            using (var conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                string sql = "SELECT * FROM WhatsAppCampaigns ORDER BY CreatedAt DESC";
                using (var cmd = new SQLiteCommand(sql, conn))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add(MapCampaignFromReader(reader));
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Builds a campaign from the current row of a SELECT * on WhatsAppCampaigns, so every
        /// column named here must exist in that table. The numeric and boolean columns must hold
        /// values, because Convert throws on DBNull. A NULL Name, Message, ImagePath or
        /// SendAsPageName becomes "".
        /// </summary>
        private WhatsAppCampaign MapCampaignFromReader(SQLiteDataReader reader)
        {
            return new WhatsAppCampaign
            {
                Id = Convert.ToInt32(reader["Id"]),
                Name = reader["Name"].ToString(),
                Message = reader["Message"].ToString(),
                ImagePath = reader["ImagePath"]?.ToString(),
                IsActive = Convert.ToBoolean(reader["IsActive"]),
                CreatedAt = Convert.ToDateTime(reader["CreatedAt"]),
                TotalNumbers = Convert.ToInt32(reader["TotalNumbers"]),
                SentCount = Convert.ToInt32(reader["SentCount"]),
                FailedCount = Convert.ToInt32(reader["FailedCount"]),
                DelayBetweenMessages = Convert.ToInt32(reader["DelayBetweenMessages"]),
                IsHeadless = Convert.ToBoolean(reader["IsHeadless"]),
                SendAsPageName = reader["SendAsPageName"]?.ToString(),
                Status = reader["Status"]?.ToString() ?? "Ready",
                Progress = Convert.ToInt32(reader["Progress"]),
                IsCompleted = Convert.ToBoolean(reader["IsCompleted"])
            };
        }

        /// <summary>
        /// Returns the campaign with this id, or null when no row matches.
        /// </summary>
        public WhatsAppCampaign GetCampaign(int id)
        {
            using (var conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                string sql = "SELECT * FROM WhatsAppCampaigns WHERE Id = @id";
                using (var cmd = new SQLiteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@id", id);
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            return MapCampaignFromReader(reader);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Moves 'failed' and 'skipped' numbers back to 'pending' so the next
        /// AddCampaignToMainQueue or GetNextCampaignQueueItem picks them up again. 'processing' and
        /// 'sent' rows and the campaign's counters are left as they are.
        /// </summary>
        public void ReactivatePendingForCampaign(int campaignId)
        {
            using (var conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                string sql = @"UPDATE WhatsAppCampaignQueue 
                       SET Status = 'pending' 
                       WHERE CampaignId = @id AND Status IN ('failed', 'skipped')";
                using (var cmd = new SQLiteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@id", campaignId);
                    cmd.ExecuteNonQuery();
                }
                Log($"تم إعادة تعيين الأرقام المعلقة للحملة {campaignId}.");
            }
        }

        /// <summary>
        /// Deletes the campaign's queue rows before the campaign row, inside one transaction, so
        /// neither is removed without the other. Messages this campaign already placed in
        /// MessageQueue keep their CampaignId and are not deleted.
        /// </summary>
        public void DeleteCampaign(int campaignId)
        {
            using (var conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                using (var transaction = conn.BeginTransaction())
                {
                    string deleteQueue = "DELETE FROM WhatsAppCampaignQueue WHERE CampaignId = @id";
                    using (var cmd = new SQLiteCommand(deleteQueue, conn, transaction))
                    {
                        cmd.Parameters.AddWithValue("@id", campaignId);
                        cmd.ExecuteNonQuery();
                    }

                    string deleteCamp = "DELETE FROM WhatsAppCampaigns WHERE Id = @id";
                    using (var cmd = new SQLiteCommand(deleteCamp, conn, transaction))
                    {
                        cmd.Parameters.AddWithValue("@id", campaignId);
                        cmd.ExecuteNonQuery();
                    }
                    transaction.Commit();
                    Log($"تم حذف الحملة {campaignId}.");
                }
            }
        }

        /// <summary>
        /// Lists a campaign's queue entries in the order they were added. Each entry is joined with
        /// its campaign's name, text, image and active flag. The inner join means an unknown
        /// campaign id returns an empty list.
        /// </summary>
        public List<WhatsAppCampaignQueueItem> GetQueueItems(int campaignId)
        {
            var list = new List<WhatsAppCampaignQueueItem>();
            using (var conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                string sql = @"
                    SELECT q.*, c.Name as CampaignName, c.Message, c.ImagePath, c.IsActive as CampaignIsActive
                    FROM WhatsAppCampaignQueue q
                    JOIN WhatsAppCampaigns c ON q.CampaignId = c.Id
                    WHERE q.CampaignId = @id
                    ORDER BY q.AddedAt";
                using (var cmd = new SQLiteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@id", campaignId);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            list.Add(new WhatsAppCampaignQueueItem
                            {
                                Id = Convert.ToInt32(reader["Id"]),
                                CampaignId = Convert.ToInt32(reader["CampaignId"]),
                                CampaignName = reader["CampaignName"].ToString(),
                                PhoneNumber = reader["PhoneNumber"].ToString(),
                                Status = reader["Status"].ToString(),
                                AddedAt = Convert.ToDateTime(reader["AddedAt"]),
                                SentAt = reader["SentAt"] != DBNull.Value ? Convert.ToDateTime(reader["SentAt"]) : (DateTime?)null,
                                CampaignIsActive = Convert.ToBoolean(reader["CampaignIsActive"]),
                                Message = reader["Message"].ToString(),
                                ImagePath = reader["ImagePath"]?.ToString()
                            });
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Sets one campaign queue row's Status and always overwrites ErrorMessage, with "" when
        /// none is given. SentAt is stamped with SQLite's CURRENT_TIMESTAMP, which is UTC, only for
        /// 'sent' or 'failed'. Any other status keeps the previous SentAt.
        /// </summary>
        public void UpdateQueueItemStatus(int queueItemId, string status, string errorMessage = null)
        {
            using (var conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                string sql = @"
                    UPDATE WhatsAppCampaignQueue 
                    SET Status = @status, 
                        SentAt = CASE WHEN @status IN ('sent','failed') THEN CURRENT_TIMESTAMP ELSE SentAt END,
                        ErrorMessage = @error
                    WHERE Id = @id";
                using (var cmd = new SQLiteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@status", status);
                    cmd.Parameters.AddWithValue("@error", errorMessage ?? "");
                    cmd.Parameters.AddWithValue("@id", queueItemId);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The increment happens inside the UPDATE, so concurrent callers do not lose counts. An
        /// unknown id changes no row.
        /// </summary>
        public void IncrementSentCount(int campaignId)
        {
            using (var conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                string sql = "UPDATE WhatsAppCampaigns SET SentCount = SentCount + 1 WHERE Id = @id";
                using (var cmd = new SQLiteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@id", campaignId);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public void IncrementFailedCount(int campaignId)
        {
            using (var conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                string sql = "UPDATE WhatsAppCampaigns SET FailedCount = FailedCount + 1 WHERE Id = @id";
                using (var cmd = new SQLiteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@id", campaignId);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns the oldest 'pending' number across all campaigns with IsActive = 1, or null when
        /// none is waiting. It does not change the row's status, so the caller has to update it,
        /// for example through UpdateQueueItemStatus, before asking again or the same item comes
        /// back.
        /// </summary>
        public WhatsAppCampaignQueueItem GetNextCampaignQueueItem()
        {
            using (var conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                string sql = @"
            SELECT q.*, c.Name as CampaignName, c.Message, c.ImagePath, c.IsActive as CampaignIsActive
            FROM WhatsAppCampaignQueue q
            JOIN WhatsAppCampaigns c ON q.CampaignId = c.Id
            WHERE q.Status = 'pending' AND c.IsActive = 1
            ORDER BY q.AddedAt ASC
            LIMIT 1";
                using (var cmd = new SQLiteCommand(sql, conn))
                using (var reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        return new WhatsAppCampaignQueueItem
                        {
                            Id = Convert.ToInt32(reader["Id"]),
                            CampaignId = Convert.ToInt32(reader["CampaignId"]),
                            CampaignName = reader["CampaignName"].ToString(),
                            PhoneNumber = reader["PhoneNumber"].ToString(),
                            Status = reader["Status"].ToString(),
                            AddedAt = Convert.ToDateTime(reader["AddedAt"]),
                            SentAt = reader["SentAt"] != DBNull.Value ? Convert.ToDateTime(reader["SentAt"]) : (DateTime?)null,
                            CampaignIsActive = Convert.ToBoolean(reader["CampaignIsActive"]),
                            Message = reader["Message"].ToString(),
                            ImagePath = reader["ImagePath"]?.ToString()
                        };
                    }
                }
            }
            return null;
        }

/// <summary>
/// Recomputes Progress as the whole-number percentage of queue rows that are 'sent' or 'failed',
/// measured against TotalNumbers. MAX(TotalNumbers,1) keeps the divisor at least 1, so a zero total
/// gives no division error. Integer division truncates: 7 finished out of 20 gives 700/20 = 35, and
/// 2 out of 3 gives 66. IsCompleted becomes 1 when no row is in any other status such as 'pending',
/// 'processing' or 'skipped'. A campaign with no queue rows therefore counts as completed.
/// </summary>
public void UpdateCampaignProgress(int campaignId)
{
    using (var conn = new SQLiteConnection(connectionString))
    {
        conn.Open();
        string sql = @"
            UPDATE WhatsAppCampaigns 
            SET Progress = (SELECT (COUNT(CASE WHEN Status IN ('sent','failed') THEN 1 END) * 100 / MAX(TotalNumbers,1)) 
                            FROM WhatsAppCampaignQueue WHERE CampaignId = @id),
                IsCompleted = (SELECT COUNT(*) FROM WhatsAppCampaignQueue 
                               WHERE CampaignId = @id AND Status NOT IN ('sent','failed')) = 0
            WHERE Id = @id";
        using (var cmd = new SQLiteCommand(sql, conn))
        {
            cmd.Parameters.AddWithValue("@id", campaignId);
            cmd.ExecuteNonQuery();
        }
    }
}
        /// <summary>
        /// Works on the CampaignQueue and Campaigns tables. It always stamps SentAt with the local
        /// time as text, whatever the status. Only 'sent' and 'failed' bump the matching counter on
        /// the campaign, and any other status updates the queue row alone. Each statement is a
        /// separate ExecuteNonQuery call.
        /// </summary>
        public void UpdateCampaignQueueStatus(int itemId, string status, int campaignId)
        {
            ExecuteNonQuery(
                "UPDATE CampaignQueue SET Status=@s, SentAt=@t WHERE Id=@id",
                ("@s", status),
                ("@t", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")),
                ("@id", itemId));

            if (status == "sent")
                ExecuteNonQuery("UPDATE Campaigns SET SentCount=SentCount+1 WHERE Id=@id", ("@id", campaignId));
            else if (status == "failed")
                ExecuteNonQuery("UPDATE Campaigns SET FailedCount=FailedCount+1 WHERE Id=@id", ("@id", campaignId));
        }

        #endregion
    }
}
