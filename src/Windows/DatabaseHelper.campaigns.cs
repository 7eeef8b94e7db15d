/*
 * Stores and reads the data behind WhatsApp campaigns, the message queue, per-number scan tracking
 * and keyword auto-replies in SQLite. Each method opens its own connection from connectionString
 * and disposes it before returning, so calls don't depend on each other's connection state. Most
 * read methods catch exceptions, log them through LogDebug and return a fallback (false, 0 or
 * null); UpdateCampaign, UpdateCampaignNumbers and EnsurePriceReply have no catch and let errors
 * reach the caller. Reply seeding and repair use GetAllCustomReplies and AddCustomReply, so
 * CustomReplies rows can be added here row by row.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using QuateFen.WhatsApp.Models;

namespace QuateFen.Windows
{
    public partial class DatabaseHelper
    {
        /// <summary>
        /// Overwrites every listed column of the campaign row whose Id matches campaign.Id. If no
        /// row matches, ExecuteNonQuery changes nothing and no row is inserted. Booleans are
        /// written as 1/0, and a null ImagePath or SendAsPageName is written as empty text rather
        /// than NULL.
        /// </summary>
        public void UpdateCampaign(WhatsAppCampaign campaign)
        {
            using (var conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                using (var cmd = new SQLiteCommand(@"
                    UPDATE WhatsAppCampaigns SET
                        Name = @name,
                        Message = @message,
                        ImagePath = @image,
                        IsActive = @isActive,
                        TotalNumbers = @total,
                        SentCount = @sent,
                        FailedCount = @failed,
                        DelayBetweenMessages = @delay,
                        IsHeadless = @headless,
                        SendAsPageName = @page,
                        Status = @status,
                        Progress = @progress,
                        IsCompleted = @completed
                    WHERE Id = @id", conn))
                {
                    cmd.Parameters.AddWithValue("@id", campaign.Id);
                    cmd.Parameters.AddWithValue("@name", campaign.Name);
                    cmd.Parameters.AddWithValue("@message", campaign.Message);
                    cmd.Parameters.AddWithValue("@image", campaign.ImagePath ?? "");
                    cmd.Parameters.AddWithValue("@isActive", campaign.IsActive ? 1 : 0);
                    cmd.Parameters.AddWithValue("@total", campaign.TotalNumbers);
                    cmd.Parameters.AddWithValue("@sent", campaign.SentCount);
                    cmd.Parameters.AddWithValue("@failed", campaign.FailedCount);
                    cmd.Parameters.AddWithValue("@delay", campaign.DelayBetweenMessages);
                    cmd.Parameters.AddWithValue("@headless", campaign.IsHeadless ? 1 : 0);
                    cmd.Parameters.AddWithValue("@page", campaign.SendAsPageName ?? "");
                    cmd.Parameters.AddWithValue("@status", campaign.Status);
                    cmd.Parameters.AddWithValue("@progress", campaign.Progress);
                    cmd.Parameters.AddWithValue("@completed", campaign.IsCompleted ? 1 : 0);
                    cmd.ExecuteNonQuery();
                }
                // Logs on every call, even when the Id matched no row, because the affected-row
                // count is not checked.
                Log($"تم تحديث الحملة {campaign.Id}.");
            }
        }

        /// <summary>
        /// Replaces a campaign's whole recipient queue and sets TotalNumbers to the new count.
        /// Duplicate numbers become separate queue rows and are counted. For example, a queue of 3
        /// numbers replaced by a list of 5 with one repeat ends with 5 rows and TotalNumbers 5. An
        /// empty list clears the queue and sets the total to 0.
        /// </summary>
        public void UpdateCampaignNumbers(int campaignId, List<string> newNumbers)
        {
            using (var conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                // The delete, the inserts and the total update share this transaction, so they
                // land together on Commit. If any step throws (a null list throws at the foreach,
                // after the delete), the transaction is disposed without Commit and rolls back,
                // leaving the old queue and total in place.
                using (var tran = conn.BeginTransaction())
                {
                    // مسح القديم
                    using (var clearCmd = new SQLiteCommand("DELETE FROM WhatsAppCampaignQueue WHERE CampaignId = @id", conn, tran))
                    {
                        clearCmd.Parameters.AddWithValue("@id", campaignId);
                        clearCmd.ExecuteNonQuery();
                    }
                    // إضافة الجديد
                    foreach (var num in newNumbers)
                    {
                        // Each insert must receive tran as well as conn; a command on this
                        // connection that leaves out the open transaction would fail instead of
                        // joining it.
                        using (var cmd = new SQLiteCommand("INSERT INTO WhatsAppCampaignQueue (CampaignId, PhoneNumber) VALUES (@id, @num)", conn, tran))
                        {
                            cmd.Parameters.AddWithValue("@id", campaignId);
                            cmd.Parameters.AddWithValue("@num", num);
                            cmd.ExecuteNonQuery();
                        }
                    }
                    // تحديث الإجمالي
                    using (var updCmd = new SQLiteCommand("UPDATE WhatsAppCampaigns SET TotalNumbers = @total WHERE Id = @id", conn, tran))
                    {
                        updCmd.Parameters.AddWithValue("@total", newNumbers.Count);
                        updCmd.Parameters.AddWithValue("@id", campaignId);
                        updCmd.ExecuteNonQuery();
                    }
                    // Commit runs only after the total is updated, so readers never see a new
                    // queue paired with the old TotalNumbers.
                    tran.Commit();
                    Log($"تم تحديث أرقام الحملة {campaignId} بعدد {newNumbers.Count}.");
                }
            }
        }

        /// <summary>
        /// Returns the campaign's queued numbers ordered by queue row Id, or an empty list when the
        /// campaign has none. Values are converted with ToString, so a NULL number comes back as
        /// empty text.
        /// </summary>
        public List<string> GetCampaignPhoneNumbers(int campaignId)
        {
            var list = new List<string>();
            using (var conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                using (var cmd = new SQLiteCommand("SELECT PhoneNumber FROM WhatsAppCampaignQueue WHERE CampaignId = @id ORDER BY Id", conn))
                {
                    cmd.Parameters.AddWithValue("@id", campaignId);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read()) list.Add(reader["PhoneNumber"].ToString());
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Collects every non-empty customer phone number. Only the query sits inside the try, so a
        /// failure in conn.Open still propagates. A query error (for example, a missing Customers
        /// table) is logged as a warning and the method returns whatever rows were read before the
        /// error, possibly none.
        /// </summary>
        public List<string> GetAllPhoneNumbers()
        {
            var list = new List<string>();
            using (var conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                string sql = "SELECT Phone FROM Customers WHERE Phone IS NOT NULL AND Phone != ''";
                try
                {
                    using (var cmd = new SQLiteCommand(sql, conn))
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read()) list.Add(reader["Phone"].ToString());
                    }
                }
                catch { Log("تحذير: جدول Customers غير موجود أو لا يحتوي على أرقام."); }
            }
            return list;
        }

        /// <summary>
        /// Marks the Messages row matching phone, text and time as read and sets AddedToQueue.
        /// IsRead becomes 1 even when addedToQueue is false. A match on zero rows is not an error,
        /// and any exception is logged and swallowed, so callers can't tell whether a row changed.
        /// </summary>
        public void MarkMessageAddedToQueue(string phoneNumber, string messageText, DateTime messageTime, bool addedToQueue = true)
        {
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();

                    // Drops the fractional seconds so the equality test runs at whole-second
                    // precision: 14:05:09.734 becomes 14:05:09.000. The new DateTime has Kind
                    // Unspecified, whatever Kind messageTime had.
                    DateTime searchTimeSeconds = new DateTime(messageTime.Year, messageTime.Month, messageTime.Day,
                                                              messageTime.Hour, messageTime.Minute, messageTime.Second);

                    string query = @"
                UPDATE Messages
                SET IsRead       = 1,
                    AddedToQueue = @added
                WHERE PhoneNumber = @phone
                AND   Message     = @msg
                AND   MessageTime = @time";

                    using (var cmd = new SQLiteCommand(query, conn))
                    {
                        // A null phone or text is sent as empty text, because in SQL a comparison
                        // with NULL is never true and would match no row.
                        cmd.Parameters.AddWithValue("@phone", phoneNumber ?? "");
                        cmd.Parameters.AddWithValue("@msg", messageText ?? "");
                        cmd.Parameters.AddWithValue("@time", searchTimeSeconds);
                        cmd.Parameters.AddWithValue("@added", addedToQueue ? 1 : 0);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug($"❌ MarkMessageAddedToQueue: {ex.Message}");
            }
        }
        // ✅ التحقق مما إذا كانت الرسالة موجودة في قائمة الانتظار بناءً على الرسالة الأصلية
        public bool IsMessageInQueue(string phoneNumber, string messageText, DateTime originalMessageTime)
        {
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    string query = @"
                SELECT COUNT(*) FROM MessageQueue 
                WHERE PhoneNumber = @phone 
                AND Message = @msg 
                AND OriginalMessageTime = @time";

                    using (var cmd = new SQLiteCommand(query, conn))
                    {
                        cmd.Parameters.AddWithValue("@phone", phoneNumber ?? "");
                        cmd.Parameters.AddWithValue("@msg", messageText ?? "");
                        cmd.Parameters.AddWithValue("@time", originalMessageTime);
                        return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug($"❌ خطأ في IsMessageInQueue: {ex.Message}");
                return false;
            }
        }

        // ✅ دالة لجلب إحصائيات الرسائل
        public int GetTotalMessagesCount()
        {
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    var cmd = new SQLiteCommand("SELECT COUNT(*) FROM MessageQueue", conn);
                    return Convert.ToInt32(cmd.ExecuteScalar());
                }
            }
            catch (Exception ex)
            {
                LogDebug($"❌ خطأ في GetTotalMessagesCount: {ex.Message}");
                return 0;
            }
        }

        /// <summary>
        /// Counts rows still to be sent: the statuses pending, retry and partial. A row whose
        /// Status is outside this list and the completed and failed lists is counted only by
        /// GetTotalMessagesCount, so the three group counts need not add up to the total.
        /// </summary>
        public int GetPendingCount()
        {
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    var cmd = new SQLiteCommand("SELECT COUNT(*) FROM MessageQueue WHERE Status IN ('pending', 'retry', 'partial')", conn);
                    return Convert.ToInt32(cmd.ExecuteScalar());
                }
            }
            catch (Exception ex)
            {
                LogDebug($"❌ خطأ في GetPendingCount: {ex.Message}");
                return 0;
            }
        }

        public int GetCompletedCount()
        {
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    var cmd = new SQLiteCommand("SELECT COUNT(*) FROM MessageQueue WHERE Status = 'completed'", conn);
                    return Convert.ToInt32(cmd.ExecuteScalar());
                }
            }
            catch (Exception ex)
            {
                LogDebug($"❌ خطأ في GetCompletedCount: {ex.Message}");
                return 0;
            }
        }

        /// <summary>
        /// Groups three failure statuses into one count. For example, 2 failed, 1 failed_permanent
        /// and 1 error_permanent rows give 4.
        /// </summary>
        public int GetFailedCount()
        {
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    var cmd = new SQLiteCommand("SELECT COUNT(*) FROM MessageQueue WHERE Status IN ('failed', 'failed_permanent', 'error_permanent')", conn);
                    return Convert.ToInt32(cmd.ExecuteScalar());
                }
            }
            catch (Exception ex)
            {
                LogDebug($"❌ خطأ في GetFailedCount: {ex.Message}");
                return 0;
            }
        }

        // ✅ دالة لتحديث وقت آخر رد للرقم
        public void UpdateLastReplyTime(string phoneNumber, DateTime replyTime)
        {
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    string query = @"
                INSERT INTO ScanTracking (PhoneNumber, LastReplyTime, ScanCount)
                VALUES (@phone, @time, 1)
                ON CONFLICT(PhoneNumber) DO UPDATE SET
                    LastReplyTime = @time,
                    ScanCount = ScanCount + 1";

                    using (var cmd = new SQLiteCommand(query, conn))
                    {
                        cmd.Parameters.AddWithValue("@phone", phoneNumber);
                        cmd.Parameters.AddWithValue("@time", replyTime);
                        cmd.ExecuteNonQuery();
                    }
                    LogDebug($"✅ تم تحديث LastReplyTime للرقم {phoneNumber} إلى {replyTime:HH:mm:ss}");
                }
            }
            catch (Exception ex)
            {
                LogDebug($"❌ خطأ في UpdateLastReplyTime: {ex.Message}");
            }
        }

        // ✅ دالة لجلب آخر معلومات المسح
        public ScanTrackingInfo GetLastScanInfo(string phoneNumber)
        {
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    using (var cmd = new SQLiteCommand(
                        "SELECT PhoneNumber, LastMessageTime, LastScanTime, LastMessageText FROM ScanTracking WHERE PhoneNumber = @phone",
                        conn))
                    {
                        cmd.Parameters.AddWithValue("@phone", phoneNumber);

                        using (var reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                // LastMessageText needs no DBNull check: DBNull.ToString returns
                                // an empty string, so a NULL column already yields "".
                                // LastReplyTime and ScanCount are not selected and stay at their
                                // defaults.
                                return new ScanTrackingInfo
                                {
                                    PhoneNumber = reader["PhoneNumber"].ToString(),
                                    LastMessageTime = reader["LastMessageTime"] == DBNull.Value ?
                                        DateTime.MinValue : Convert.ToDateTime(reader["LastMessageTime"]),
                                    LastScanTime = reader["LastScanTime"] == DBNull.Value ?
                                        DateTime.MinValue : Convert.ToDateTime(reader["LastScanTime"]),
                                    LastMessageText = reader["LastMessageText"]?.ToString() ?? ""
                                };
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug($"❌ خطأ في GetLastScanInfo: {ex.Message}");
            }
            return null;
        }

        /// <summary>
        /// Records the newest message seen for a number with the same upsert pattern as
        /// UpdateLastReplyTime, overwriting the text and times and incrementing ScanCount. A null
        /// lastMsg is passed as-is, unlike the "" substitution used elsewhere.
        /// </summary>
        public void UpdateScanTracking(string phoneNumber, string lastMsg, DateTime msgTime)
        {
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    using (var cmd = new SQLiteCommand(
                        @"INSERT INTO ScanTracking (PhoneNumber, LastMessageText, LastMessageTime, LastScanTime, ScanCount)
                  VALUES (@phone, @msg, @msgTime, @scanTime, 1)
                  ON CONFLICT(PhoneNumber) DO UPDATE SET
                    LastMessageText = @msg,
                    LastMessageTime = @msgTime,
                    LastScanTime = @scanTime,
                    ScanCount = ScanCount + 1",
                        conn))
                    {
                        cmd.Parameters.AddWithValue("@phone", phoneNumber);
                        cmd.Parameters.AddWithValue("@msg", lastMsg);
                        cmd.Parameters.AddWithValue("@msgTime", msgTime);
                        // The scan time is always the local clock at the moment of the write,
                        // never a value from the caller.
                        cmd.Parameters.AddWithValue("@scanTime", DateTime.Now);

                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug($"❌ خطأ في UpdateScanTracking: {ex.Message}");
            }
        }

        /// <summary>
        /// Repairs auto-replies in two passes. The first turns the voice reply for the keyword
        /// السعر into a text reply and clears both file paths. The second disables every voice
        /// reply whose audio file is missing. The order matters: after the first pass that reply is
        /// no longer voice, so the second pass leaves it active. Errors in either pass are logged
        /// and swallowed.
        /// </summary>
        public void FixReplyTypes()
        {
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();

                    // تحديث رد السعر ليكون نصياً
                    string updateQuery = @"UPDATE CustomReplies 
                               SET ReplyType = 'text', 
                                   MediaPath = '', 
                                   VoicePath = '' 
                               WHERE Keyword = 'السعر' AND ReplyType = 'voice'";

                    // Holds the row count from ExecuteNonQuery, so the success line is logged only
                    // when a row actually changed.
                    int updated = 0;
                    using (var cmd = new SQLiteCommand(updateQuery, conn))
                    {
                        updated = cmd.ExecuteNonQuery();
                    }

                    if (updated > 0)
                    {
                        LogDebug("✅ تم تغيير نوع رد 'السعر' من voice إلى text");
                    }

                    // جلب جميع الردود الصوتية وفحص ملفاتها
                    var allReplies = GetAllCustomReplies();
                    foreach (var reply in allReplies.Where(r => r.ReplyType == "voice").ToList())
                    {
                        // VoicePath wins when it is set; otherwise MediaPath is checked, the same
                        // fallback ValidateReplyFiles uses.
                        string filePath = !string.IsNullOrEmpty(reply.VoicePath) ? reply.VoicePath : reply.MediaPath;

                        // Only disables replies. A reply whose file exists is left as it is, and
                        // nothing here re-enables a reply once its file comes back.
                        if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                        {
                            // تعطيل الرد
                            using (var cmd = new SQLiteCommand(
                                "UPDATE CustomReplies SET IsActive = 0 WHERE Id = @id", conn))
                            {
                                cmd.Parameters.AddWithValue("@id", reply.Id);
                                cmd.ExecuteNonQuery();
                            }
                            LogDebug($"⚠️ تم تعطيل رد '{reply.Keyword}' لأن ملف الصوت غير موجود");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug($"❌ خطأ في إصلاح الردود: {ex.Message}");
            }
        }

        /// <summary>
        /// Loads one reply by Id, or returns null when the Id is absent or reading fails. Text
        /// columns turn NULL into "" through ToString. Convert.ToInt32 and Convert.ToBoolean throw
        /// InvalidCastException on DBNull, so a row with NULL Priority, IsActive or UseCount is
        /// caught here and also returns null.
        /// </summary>
        public CustomReply GetReplyById(int id)
        {
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    using (var cmd = new SQLiteCommand("SELECT * FROM CustomReplies WHERE Id = @id", conn))
                    {
                        cmd.Parameters.AddWithValue("@id", id);

                        using (var reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                return new CustomReply
                                {
                                    Id = Convert.ToInt32(reader["Id"]),
                                    Keyword = reader["Keyword"]?.ToString() ?? "",
                                    ReplyType = reader["ReplyType"]?.ToString() ?? "",
                                    TextContent = reader["TextContent"]?.ToString() ?? "",
                                    MediaPath = reader["MediaPath"]?.ToString() ?? "",
                                    MediaType = reader["MediaType"]?.ToString() ?? "",
                                    VoicePath = reader["VoicePath"]?.ToString() ?? "",
                                    Priority = Convert.ToInt32(reader["Priority"]),
                                    IsActive = Convert.ToBoolean(reader["IsActive"]),
                                    UseCount = Convert.ToInt32(reader["UseCount"]),
                                    Notes = reader["Notes"]?.ToString() ?? ""
                                };
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug($"❌ خطأ في جلب الرد: {ex.Message}");
            }
            return null;
        }

        // ✅ إضافة ردود إضافية مفيدة
        public void AddMoreDefaultReplies()
        {
            try
            {
                var additionalReplies = new List<CustomReply>
        {
            new CustomReply
            {
                Keyword = "تحت امرك",
                ReplyType = "text",
                TextContent = "تحت أمرك في أي وقت. هل تريد الاستفسار عن منتج معين؟",
                Priority = 7,
                IsActive = true,
                Notes = "رد على تحت امرك"
            },
            new CustomReply
            {
                Keyword = "يعني عامل كام",
                ReplyType = "text",
                TextContent = "السعر يختلف حسب المنتج. هل يمكنك توضيح المنتج المطلوب؟",
                Priority = 8,
                IsActive = true,
                Notes = "استفسار عن السعر"
            },
            new CustomReply
            {
                Keyword = "تفاصيل",
                ReplyType = "text",
                TextContent = "بالتأكيد! يمكنك زيارة موقعنا لمشاهدة التفاصيل الكاملة: https://example.com",
                Priority = 6,
                IsActive = true,
                Notes = "طلب تفاصيل"
            },
            new CustomReply
            {
                Keyword = "موجود",
                ReplyType = "text",
                TextContent = "نعم المنتج متوفر حالياً. هل تريد معرفة السعر؟",
                Priority = 7,
                IsActive = true,
                Notes = "استفسار عن التوفر"
            },
            new CustomReply
            {
                Keyword = "صوت",
                ReplyType = "voice",
                TextContent = "تفضل الرد الصوتي",
                MediaPath = @"C:\Users\YourUser\Desktop\voice.ogg", // ملف صوتي افتراضي
                VoicePath = @"C:\Users\YourUser\Desktop\voice.ogg",
                Priority = 9,
                IsActive = false, // معطل مؤقتاً لحين وجود ملف
                Notes = "رد صوتي تجريبي"
            },
            new CustomReply
            {
                Keyword = "عرض",
                ReplyType = "mixed",
                TextContent = "تفضل عرض السعر الخاص بنا",
                MediaPath = @"C:\Users\YourUser\Desktop\price.jpg", // صورة افتراضية
                MediaType = "image",
                Priority = 8,
                IsActive = false, // معطل مؤقتاً لحين وجود ملف
                Notes = "عرض سعر مع صورة"
            }
        };

                // Counts only inserts that AddCustomReply reports with a positive id, so skipped
                // or failed entries don't appear in the final log line.
                int added = 0;
                foreach (var reply in additionalReplies)
                {
                    // تحقق إذا الرد موجود مسبقاً
                    var existing = GetAllCustomReplies().FirstOrDefault(r => r.Keyword == reply.Keyword);
                    if (existing == null)
                    {
                        int id = AddCustomReply(reply);
                        if (id > 0)
                        {
                            added++;
                            LogDebug($"✅ تم إضافة رد: {reply.Keyword} (ID: {id})");
                        }
                    }
                    else
                    {
                        LogDebug($"⏭️ الرد موجود مسبقاً: {reply.Keyword}");
                    }
                }
                LogDebug($"✅ تم إضافة {added} رد جديد");
            }
            catch (Exception ex)
            {
                LogDebug($"❌ خطأ في إضافة الردود: {ex.Message}");
            }
        }

        // دالة مساعدة للتحقق من صحة الملفات
        private bool ValidateReplyFiles(CustomReply reply, out string errorMessage)
        {
            errorMessage = "";

            if (reply.ReplyType == "text") return true;

            if (reply.ReplyType == "voice" || reply.ReplyType == "mixed")
            {
                // For voice and mixed replies a sound file is required. VoicePath is used when
                // set, and MediaPath otherwise. A mixed reply with an empty VoicePath and an
                // existing image in MediaPath therefore passes this check on the image file.
                string voicePath = !string.IsNullOrEmpty(reply.VoicePath) ? reply.VoicePath : reply.MediaPath;

                if (string.IsNullOrEmpty(voicePath))
                {
                    errorMessage = "مسار الملف الصوتي فارغ";
                    return false;
                }

                if (!System.IO.File.Exists(voicePath))
                {
                    errorMessage = "ملف الصوت غير موجود: " + voicePath;
                    return false;
                }
            }

            if (reply.ReplyType == "image" || reply.ReplyType == "mixed")
            {
                // An empty MediaPath is allowed for image and mixed replies; only a path that is
                // set but missing fails.
                if (!string.IsNullOrEmpty(reply.MediaPath) && !System.IO.File.Exists(reply.MediaPath))
                {
                    errorMessage = "ملف الصورة غير موجود: " + reply.MediaPath;
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Seeds the starting set of replies, but only when CustomReplies is completely empty. One
        /// existing row, including one added by EnsurePriceReply or AddMoreDefaultReplies, skips
        /// all seeding. Any exception is swallowed without logging.
        /// </summary>
        public void InsertDefaultReplies()
        {
            try
            {
                // فحص إذا كان الرد الافتراضي موجود مسبقاً
                var existingReplies = GetAllCustomReplies();
                if (existingReplies.Count > 0)
                {
                    return; // لا تضيف إذا كانت موجودة
                }

                var defaultReplies = new List<CustomReply>
        {
            new CustomReply
            {
                Keyword = "01000000000",
                ReplyType = "voice",
                TextContent = "مرحباً بك! شكراً لاستفسارك عن السعر. يرجى إرسال تفاصيل المنتج المطلوب للتواصل معك.",
                Priority = 10,
                IsActive = true,
                Notes = "استفسار عن السعر"
            },

            new CustomReply
            {
                Keyword = "بكام",
                ReplyType = "text",
                TextContent = "السعر يختلف حسب المنتج والكمية. يرجى تحديد المنتج المطلوب.",
                Priority = 9,
                IsActive = true,
                Notes = "استفسار عن السعر"
            },
            new CustomReply
            {
                Keyword = "كام",
                ReplyType = "text",
                TextContent = "شكراً لاستفسارك. يرجى إرسال تفاصيل المنتج وسنرسل لك السعر المناسب.",
                Priority = 8,
                IsActive = true,
                Notes = "استفسار عن السعر"
            },
            new CustomReply
            {
                Keyword = "طلب",
                ReplyType = "text",
                TextContent = "شكراً لاهتمامك بالطلب! يرجى إرسال تفاصيل المنتج والكمية المطلوبة.",
                Priority = 10,
                IsActive = true,
                Notes = "طلب شراء"
            },
            new CustomReply
            {
                Keyword = "السلام عليكم",
                ReplyType = "text",
                TextContent = "وعليكم السلام ورحمة الله وبركاته! كيف يمكنني مساعدتك اليوم؟",
                Priority = 8,
                IsActive = true,
                Notes = "تحية"
            },
            new CustomReply
            {
                Keyword = "مرحبا",
                ReplyType = "text",
                TextContent = "مرحباً بك! كيف يمكننا خدمتك؟",
                Priority = 7,
                IsActive = true,
                Notes = "تحية"
            },
            new CustomReply
            {
                Keyword = "شكرا",
                ReplyType = "text",
                TextContent = "العفو، هذا واجبنا. هل هناك شيء آخر يمكننا مساعدتك به؟",
                Priority = 6,
                IsActive = true,
                Notes = "شكر"
            },
            new CustomReply
            {
                Keyword = "متوفر",
                ReplyType = "text",
                TextContent = "نعم متوفر حالياً. هل تريد معرفة السعر أو تقديم طلب؟",
                Priority = 8,
                IsActive = true,
                Notes = "استفسار عن التوفر"
            }
        };

                int addedCount = 0;
                foreach (var reply in defaultReplies)
                {
                    // A failed insert (id of 0 or less) doesn't stop the loop; the remaining
                    // entries are still attempted.
                    int id = AddCustomReply(reply);
                    if (id > 0)
                    {
                        addedCount++;
                    }
                }
            }
            catch (Exception)
            {
                // خطأ عام فقط
            }
        }

        /// <summary>
        /// Makes sure an active text reply exists for the keyword السعر. An inactive row with that
        /// keyword is not counted, so it results in a second, active row. No try block is present,
        /// so connection or SQL errors reach the caller.
        /// </summary>
        public void EnsurePriceReply()
        {
            using (var conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                string check = "SELECT COUNT(*) FROM CustomReplies WHERE Keyword = 'السعر' AND IsActive = 1";
                var cmd = new SQLiteCommand(check, conn);
                // The cast is to long because SQLite returns COUNT(*) as a 64-bit integer and a
                // boxed long can only be unboxed to long; casting straight to int would throw
                // InvalidCastException.
                if ((long)cmd.ExecuteScalar() == 0)
                {
                    var insert = new SQLiteCommand(@"
                INSERT INTO CustomReplies (Keyword, ReplyType, TextContent, Priority, IsActive, Notes)
                VALUES ('السعر', 'text', 'مرحباً بك! يرجى إرسال تفاصيل المنتج المطلوب للتواصل معك.', 10, 1, 'استفسار عن السعر')", conn);
                    insert.ExecuteNonQuery();
                    LogDebug("✅ تم إضافة رد لكلمة 'السعر'");
                }
            }
        }
    }
}
