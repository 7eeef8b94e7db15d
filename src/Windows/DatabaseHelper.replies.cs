/*
 * Stores and queries the SQLite data behind automatic replies. It covers the keyword-to-reply
 * table and its matching, a log of sent replies, reply and read flags on incoming messages, the
 * outgoing queue, and per-phone timestamps that record how far a conversation was processed. Every
 * method opens its own connection from connectionString, runs parameterized commands and closes
 * it, so calls share no open state. Most methods catch every exception and hand back a neutral
 * value (0, false, null, an empty or partial list, or DateTime.MinValue) rather than throw. The
 * schema helpers add the VoicePath, CreatedAt and LastProcessedTime columns, and the readers and
 * upsert below depend on those columns.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;

namespace QuateFen.Windows
{
    public partial class DatabaseHelper
    {
        /// <summary>
        /// Reads a row purely by column position, so the SELECT that feeds it must return exactly
        /// 25 columns in this order, from Id at 0 to CampaignId at 24. Text columns that hold NULL
        /// become "" and Status becomes "pending". The two time columns checked for NULL become
        /// null, and CampaignId becomes 0. Columns read with GetInt32, GetDateTime or GetBoolean
        /// without a DBNull check throw if the value is NULL.
        /// </summary>
        private BotMessage MapReaderToBotMessage(SQLiteDataReader reader)
        {
            var msg = new BotMessage();
            int i = 0;
            msg.Id = reader.GetInt32(i++);
            // The index is advanced after the read whether or not the value was NULL, which keeps
            // every later column on its fixed position.
            msg.PhoneNumber = reader.IsDBNull(i) ? "" : reader.GetString(i); i++;
            msg.Sender = reader.IsDBNull(i) ? "" : reader.GetString(i); i++;
            msg.Message = reader.IsDBNull(i) ? "" : reader.GetString(i); i++;
            msg.OriginalMessageTime = reader.GetDateTime(i); i++;
            msg.MatchedKeyword = reader.IsDBNull(i) ? "" : reader.GetString(i); i++;
            msg.ReplyType = reader.IsDBNull(i) ? "" : reader.GetString(i); i++;
            msg.ReplyText = reader.IsDBNull(i) ? "" : reader.GetString(i); i++;
            msg.MediaPath = reader.IsDBNull(i) ? "" : reader.GetString(i); i++;
            msg.Status = reader.IsDBNull(i) ? "pending" : reader.GetString(i); i++;
            msg.RetryCount = reader.GetInt32(i); i++;
            msg.Priority = reader.GetInt32(i); i++;
            msg.CreatedAt = reader.GetDateTime(i); i++;
            msg.LastAttempt = reader.IsDBNull(i) ? (DateTime?)null : reader.GetDateTime(i); i++;
            msg.HasKeywordMatch = reader.GetBoolean(i); i++;
            msg.TextSent = reader.GetBoolean(i); i++;
            msg.VoiceSent = reader.GetBoolean(i); i++;
            msg.ImageSent = reader.GetBoolean(i); i++;
            msg.TextErrorMessage = reader.IsDBNull(i) ? "" : reader.GetString(i); i++;
            msg.VoiceErrorMessage = reader.IsDBNull(i) ? "" : reader.GetString(i); i++;
            msg.ImageErrorMessage = reader.IsDBNull(i) ? "" : reader.GetString(i); i++;
            msg.ReplyTime = reader.IsDBNull(i) ? (DateTime?)null : reader.GetDateTime(i); i++;
            msg.HasReplied = reader.GetBoolean(i); i++;
            msg.VoicePath = reader.IsDBNull(i) ? "" : reader.GetString(i); i++;
            msg.CampaignId = reader.IsDBNull(i) ? 0 : reader.GetInt32(i); i++;
            return msg;
        }

        /// <summary>
        /// Removes one queue row by Id. An Id that matches nothing deletes nothing, and errors are
        /// only passed to LogDebug.
        /// </summary>
        public void DeleteQueueMessage(int queueId)
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();

                    using (SQLiteCommand cmd = new SQLiteCommand("DELETE FROM MessageQueue WHERE Id = @id", conn))
                    {
                        cmd.Parameters.AddWithValue("@id", queueId);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug($"❌ خطأ في حذف رسالة من الطابور: {ex.Message}");
            }
        }
      
        /// <summary>
        /// Deletes every row of MessageQueue with no filter. Errors are caught and passed to
        /// LogDebug, so the caller cannot tell whether anything was removed.
        /// </summary>
        public void ClearAllQueueMessages()
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();

                    using (SQLiteCommand cmd = new SQLiteCommand("DELETE FROM MessageQueue", conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug($"❌ خطأ في مسح الطابور: {ex.Message}");
            }
           
        }
        /// <summary>
        /// Returns all custom replies, active or not, sorted by Priority and then UseCount, both
        /// highest first. If a failure happens partway, the outer catch returns the replies already
        /// added rather than an empty list.
        /// </summary>
        public List<CustomReply> GetAllCustomReplies()
        {
            var replies = new List<CustomReply>();

            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    string query = "SELECT * FROM CustomReplies ORDER BY Priority DESC, UseCount DESC";

                    using (SQLiteCommand cmd = new SQLiteCommand(query, conn))
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Convert.ToInt32 throws on a NULL Id, which ends the loop through the
                            // outer catch. The text fields fall back to "" through the
                            // null-coalescing operator.
                            var reply = new CustomReply
                            {
                                Id = Convert.ToInt32(reader["Id"]),
                                Keyword = reader["Keyword"]?.ToString() ?? "",
                                ReplyType = reader["ReplyType"]?.ToString() ?? "",
                                TextContent = reader["TextContent"]?.ToString() ?? "",
                                MediaPath = reader["MediaPath"]?.ToString() ?? "",
                                MediaType = reader["MediaType"]?.ToString() ?? ""
                            };

                            // محاولة قراءة VoicePath إن وجد
                            try
                            {
                                // The separate try keeps a failed read of this column from
                                // discarding the whole row, so the list still loads before
                                // UpdateDatabaseSchema has added the column.
                                reply.VoicePath = reader["VoicePath"]?.ToString() ?? "";
                            }
                            catch
                            {
                                reply.VoicePath = "";
                            }

                            reply.Priority = Convert.ToInt32(reader["Priority"]);
                            reply.IsActive = Convert.ToBoolean(reader["IsActive"]);
                            reply.UseCount = Convert.ToInt32(reader["UseCount"]);

                            // If LastUsed cannot be converted, the empty catch leaves the property
                            // at its default value.
                            try
                            {
                                reply.LastUsed = reader["LastUsed"] != DBNull.Value ? Convert.ToDateTime(reader["LastUsed"]) : (DateTime?)null;
                            }
                            catch (Exception) { }

                            // ✅ قراءة CreatedAt إن وجد
                            try
                            {
                                // A NULL CreatedAt makes Convert.ToDateTime throw, and so does a
                                // missing column, so either case shows the current time instead of
                                // a stored one.
                                reply.CreatedAt = Convert.ToDateTime(reader["CreatedAt"]);
                            }
                            catch
                            {
                                reply.CreatedAt = DateTime.Now;
                            }

                            reply.Notes = reader["Notes"]?.ToString() ?? "";

                            replies.Add(reply);
                        }
                    }
                }
            }
            catch (Exception) { }

            return replies;
        }



        private void UpdateDatabaseSchema()
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();

                    // 1. التحقق من وجود عمود VoicePath
                    string checkVoicePathQuery = "PRAGMA table_info(CustomReplies)";
                    bool hasVoicePath = false;

                    using (var cmd = new SQLiteCommand(checkVoicePathQuery, conn))
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            if (reader["name"].ToString() == "VoicePath")
                            {
                                hasVoicePath = true;
                                break;
                            }
                        }
                    }

                    // The ALTER has its own try, so a failure here still lets the CreatedAt check
                    // below run.
                    if (!hasVoicePath)
                    {
                        try
                        {
                            using (var alterCmd = new SQLiteCommand(
                                "ALTER TABLE CustomReplies ADD COLUMN VoicePath TEXT", conn))
                            {
                                alterCmd.ExecuteNonQuery();
                                // ✅ تم: إضافة عمود VoicePath
                            }
                        }
                        catch (Exception) { }  // ✅ طبيعي
                    }

                    // 2. التحقق من وجود عمود CreatedAt
                    string checkCreatedAtQuery = "PRAGMA table_info(CustomReplies)";
                    bool hasCreatedAt = false;

                    using (var cmd = new SQLiteCommand(checkCreatedAtQuery, conn))
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            if (reader["name"].ToString() == "CreatedAt")
                            {
                                hasCreatedAt = true;
                                break;
                            }
                        }
                    }

                    if (!hasCreatedAt)
                    {
                        try
                        {
                            using (var alterCmd = new SQLiteCommand(
                                "ALTER TABLE CustomReplies ADD COLUMN CreatedAt DATETIME DEFAULT CURRENT_TIMESTAMP", conn))
                            {
                                alterCmd.ExecuteNonQuery();
                                // ✅ تم: إضافة عمود CreatedAt
                            }
                        }
                        catch (Exception) { }  // ✅ طبيعي
                    }
                }
            }
            catch (Exception) { }
        }


        /// <summary>
        /// Inserts a reply and returns its new row Id, or 0 if anything fails. The INSERT and
        /// last_insert_rowid() run as one batch on the same connection, so the Id returned belongs
        /// to this insert. VoicePath, UseCount, LastUsed and CreatedAt are not written, so they
        /// take whatever defaults the table defines.
        /// </summary>
        public int AddCustomReply(CustomReply reply)
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();

                    string query = @"
                INSERT INTO CustomReplies 
                (Keyword, ReplyType, TextContent, MediaPath, MediaType, Priority, IsActive, Notes)
                VALUES 
                (@keyword, @replyType, @textContent, @mediaPath, @mediaType, @priority, @isActive, @notes);
                SELECT last_insert_rowid();";

                    using (SQLiteCommand cmd = new SQLiteCommand(query, conn))
                    {
                        cmd.Parameters.AddWithValue("@keyword", reply.Keyword ?? "");
                        // A null ReplyType is stored as "text"; the other text fields fall back to
                        // "".
                        cmd.Parameters.AddWithValue("@replyType", reply.ReplyType ?? "text");
                        cmd.Parameters.AddWithValue("@textContent", reply.TextContent ?? "");
                        cmd.Parameters.AddWithValue("@mediaPath", reply.MediaPath ?? "");
                        cmd.Parameters.AddWithValue("@mediaType", reply.MediaType ?? "");
                        cmd.Parameters.AddWithValue("@priority", reply.Priority);
                        // Any value other than false is stored as 1, so an active reply is the
                        // default.
                        cmd.Parameters.AddWithValue("@isActive", reply.IsActive != false ? 1 : 0);
                        cmd.Parameters.AddWithValue("@notes", reply.Notes ?? "");

                        return Convert.ToInt32(cmd.ExecuteScalar());
                    }
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }


        /// <summary>
        /// Finds the first active reply whose keyword occurs in the message and bumps its usage.
        /// Returns null for blank input, when nothing matches, or on any error.
        /// </summary>
        public CustomReply FindReplyByKeyword(string message)
        {
            if (string.IsNullOrWhiteSpace(message)) return null;

            try
            {
                // ✅ تنظيف الرسالة من غير الحروف العربية والمسافات
                string cleanedMessage = System.Text.RegularExpressions.Regex.Replace(message, @"[^\u0600-\u06FF\s]", "").Trim();
                // Splits only on the space character, so words separated by tabs or newlines stay
                // joined in one element.
                var messageWords = cleanedMessage.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                using (SQLiteConnection conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();

                    // Reads VoicePath by name without a guard, unlike GetAllCustomReplies. If that
                    // read fails, the outer catch returns null for every message.
                    string query = "SELECT * FROM CustomReplies WHERE IsActive = 1 ORDER BY LENGTH(Keyword) DESC, Priority DESC, UseCount DESC";  // ✅ جرب الكلمات الأطول أولاً

                    List<CustomReply> possibleReplies = new List<CustomReply>();

                    using (var cmd = new SQLiteCommand(query, conn))
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var reply = new CustomReply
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
                            possibleReplies.Add(reply);
                        }
                    }

                    // ✅ البحث بكل الطرق المحتملة
                    foreach (var reply in possibleReplies)
                    {
                        // The keyword is only trimmed, not cleaned like the message. A keyword
                        // that contains characters the regex removed can therefore never match in
                        // any of the three tests.
                        string keyword = reply.Keyword.Trim();

                        // 1. تطابق كامل
                        if (cleanedMessage.Equals(keyword, StringComparison.OrdinalIgnoreCase))
                        {
                            LogDebug($"✅ تم العثور على رد (تطابق تام) للكلمة '{keyword}'");
                            // Usage is recorded before the reply is returned. Any keyword that
                            // matches, at whichever test, bumps UseCount.
                            UpdateReplyUsage(reply.Id);
                            return reply;
                        }

                        // 2. إذا كانت الكلمة منفصلة 
                        if (messageWords.Any(w => w.Equals(keyword, StringComparison.OrdinalIgnoreCase)))
                        {
                            LogDebug($"✅ تم العثور على رد (كلمة منفصلة) للكلمة '{keyword}'");
                            UpdateReplyUsage(reply.Id);
                            return reply;
                        }

                        // 3. إذا كانت الكلمة داخل الرسالة (كجزء من الجملة)
                        if (keyword.Length > 2 && cleanedMessage.Contains(keyword))
                        {
                            LogDebug($"✅ تم العثور على رد (احتواء) للكلمة '{keyword}'");
                            UpdateReplyUsage(reply.Id);
                            return reply;
                        }
                    }

                    LogDebug($"ℹ️ لم يتم العثور على رد للرسالة: {message}");
                    return null;
                }
            }
            catch (Exception ex)
            {
                LogDebug($"❌ خطأ في البحث عن رد: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Adds 1 to UseCount and sets LastUsed to the current local time for one reply. Errors are
        /// caught here, so a failed counter update never stops FindReplyByKeyword from returning
        /// its match.
        /// </summary>
        private void UpdateReplyUsage(int replyId)
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();

                    string query = "UPDATE CustomReplies SET UseCount = UseCount + 1, LastUsed = @lastUsed WHERE Id = @id";

                    using (SQLiteCommand cmd = new SQLiteCommand(query, conn))
                    {
                        cmd.Parameters.AddWithValue("@lastUsed", DateTime.Now);
                        cmd.Parameters.AddWithValue("@id", replyId);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug($"خطأ في تحديث استخدام الرد: {ex.Message}");
            }
        }

        /// <summary>
        /// Writes one row to AutoReplyLog for each reply attempt. The reply may be null, in which
        /// case the keyword, type, content and media fields are stored as "". Only TextContent goes
        /// into ReplyContent. All exceptions are swallowed, so a failed log write is invisible to
        /// the caller.
        /// </summary>
        public void LogAutoReply(int messageId, string phoneNumber, string originalMessage, CustomReply reply, bool success, string errorMessage = "")
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();

                    string query = @"
                INSERT INTO AutoReplyLog 
                (MessageId, PhoneNumber, OriginalMessage, MatchedKeyword, ReplyType, 
                 ReplyContent, MediaPath, ReplyTime, Success, ErrorMessage)
                VALUES 
                (@messageId, @phone, @original, @keyword, @replyType, 
                 @replyContent, @mediaPath, @time, @success, @error)";

                    using (SQLiteCommand cmd = new SQLiteCommand(query, conn))
                    {
                        cmd.Parameters.AddWithValue("@messageId", messageId);
                        cmd.Parameters.AddWithValue("@phone", phoneNumber ?? "");
                        cmd.Parameters.AddWithValue("@original", originalMessage ?? "");
                        cmd.Parameters.AddWithValue("@keyword", reply?.Keyword ?? "");
                        cmd.Parameters.AddWithValue("@replyType", reply?.ReplyType ?? "");
                        cmd.Parameters.AddWithValue("@replyContent", reply?.TextContent ?? "");
                        cmd.Parameters.AddWithValue("@mediaPath", reply?.MediaPath ?? "");
                        cmd.Parameters.AddWithValue("@time", DateTime.Now);
                        // Success is stored as an integer, 1 or 0.
                        cmd.Parameters.AddWithValue("@success", success ? 1 : 0);
                        cmd.Parameters.AddWithValue("@error", errorMessage ?? "");

                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception) { }
        }








        // ============================================
        // دوال الردود الآلية (Auto Replies Functions)
        // ============================================

        /// <summary>
        /// تسجيل رسالة تصحيح
        /// </summary>
        private void LogDebug(string message)
        {
            // Prefixes the message with the local time of day in 24-hour HH:mm:ss form inside
            // brackets.
            string logMessage = $"[{DateTime.Now:HH:mm:ss}] {message}";
        }

        /// <summary>
        /// حذف رد مخصص
        /// </summary>
        public bool DeleteCustomReply(int replyId)
        {
            // Returns true only when a row with that Id was actually deleted. An unknown Id and an
            // exception both return false.
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();

                    string query = "DELETE FROM CustomReplies WHERE Id = @id";

                    using (SQLiteCommand cmd = new SQLiteCommand(query, conn))
                    {
                        cmd.Parameters.AddWithValue("@id", replyId);
                        int rowsAffected = cmd.ExecuteNonQuery();
                        return rowsAffected > 0;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// تحديث رد مخصص
        /// </summary>
        public bool UpdateCustomReply(CustomReply reply)
        {
            // Overwrites the editable fields of the row matching reply.Id. VoicePath, UseCount,
            // LastUsed and CreatedAt are left unchanged. Returns false when no row has that Id or
            // when the update throws.
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();

                    string query = @"
                UPDATE CustomReplies 
                SET Keyword = @keyword,
                    ReplyType = @replyType,
                    TextContent = @textContent,
                    MediaPath = @mediaPath,
                    MediaType = @mediaType,
                    Priority = @priority,
                    IsActive = @isActive,
                    Notes = @notes
                WHERE Id = @id";

                    using (SQLiteCommand cmd = new SQLiteCommand(query, conn))
                    {
                        cmd.Parameters.AddWithValue("@id", reply.Id);
                        // Keyword has no "" fallback, unlike the other text parameters.
                        cmd.Parameters.AddWithValue("@keyword", reply.Keyword);
                        cmd.Parameters.AddWithValue("@replyType", reply.ReplyType ?? "text");
                        cmd.Parameters.AddWithValue("@textContent", reply.TextContent ?? "");
                        cmd.Parameters.AddWithValue("@mediaPath", reply.MediaPath ?? "");
                        cmd.Parameters.AddWithValue("@mediaType", reply.MediaType ?? "");
                        cmd.Parameters.AddWithValue("@priority", reply.Priority);
                        cmd.Parameters.AddWithValue("@isActive", reply.IsActive != false ? 1 : 0);
                        cmd.Parameters.AddWithValue("@notes", reply.Notes ?? "");

                        int rowsAffected = cmd.ExecuteNonQuery();
                        return rowsAffected > 0;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// إضافة الكلمات المفتاحية الافتراضية
        /// </summary>
        private void InsertDefaultKeywords()
        {
            // Seeds the Keywords table, which is a different table from CustomReplies, with
            // default keyword/reply/category/priority entries. Each entry is inserted only when a
            // row with the same keyword is absent, so repeated runs add no duplicates. This method
            // has no try/catch, so any database error propagates to the caller.
            var defaultKeywords = new Dictionary<string, (string reply, string category, int priority)>
            {
                 ["السعر"] = ("مرحباً بك! شكراً لاستفسارك عن السعر. يرجى إرسال تفاصيل المنتج المطلوب للتواصل معك.", "price", 10),
                ["بكام"] = ("السعر يختلف حسب المنتج والكمية. يرجى تحديد المنتج المطلوب.", "price", 9),
                ["كام"] = ("شكراً لاستفسارك. يرجى إرسال تفاصيل المنتج وسنرسل لك السعر المناسب.", "price", 8),
                ["طلب"] = ("شكراً لاهتمامك بالطلب! يرجى إرسال تفاصيل المنتج والكمية المطلوبة.", "order", 10),
                ["اشتري"] = ("نرحب بطلبك! يرجى إرسال تفاصيل المنتج وسيتم تأكيد الطلب فوراً.", "order", 9),
                ["عاوز"] = ("كيف يمكننا مساعدتك؟ يرجى توضيح طلبك.", "general", 7),
                
                ["السلام عليكم"] = ("وعليكم السلام ورحمة الله وبركاته! كيف يمكنني مساعدتك اليوم؟", "greeting", 8),
                ["مرحبا"] = ("مرحباً بك! كيف يمكننا خدمتك؟", "greeting", 7),
                
                ["شكوى"] = ("نأسف لسماع ذلك. يرجى توضيح المشكلة وسنحلها فوراً.", "complaint", 8),
                ["مشكلة"] = ("نعتذر عن الإزعاج. يرجى شرح المشكلة بالتفصيل.", "complaint", 8),
            };
            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                foreach (var keyword in defaultKeywords)
                {
                    // التحقق من عدم وجود الكلمة مسبقاً
                    string checkQuery = "SELECT COUNT(*) FROM Keywords WHERE Keyword = @keyword";
                    using (SQLiteCommand checkCmd = new SQLiteCommand(checkQuery, conn))
                    {
                        checkCmd.Parameters.AddWithValue("@keyword", keyword.Key);
                        // SQLite returns COUNT(*) as a 64-bit integer, which is why the result is
                        // cast to long.
                        long count = (long)checkCmd.ExecuteScalar();

                        if (count == 0)
                        {
                            string insertQuery = @"
                                INSERT INTO Keywords (Keyword, ReplyTemplate, Category, Priority) 
                                VALUES (@keyword, @reply, @category, @priority)";

                            using (SQLiteCommand insertCmd = new SQLiteCommand(insertQuery, conn))
                            {
                                insertCmd.Parameters.AddWithValue("@keyword", keyword.Key);
                                insertCmd.Parameters.AddWithValue("@reply", keyword.Value.reply);
                                insertCmd.Parameters.AddWithValue("@category", keyword.Value.category);
                                insertCmd.Parameters.AddWithValue("@priority", keyword.Value.priority);
                                insertCmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }

        }
 





        /// <summary>
        /// الحصول على سلسلة الاتصال
        /// </summary>
        public string GetConnectionString()
        {
            // Exposes the connection string that every method in this class uses to open its
            // connections.
            return connectionString;
        }
        /// <summary>
        /// تحديث حالة الرسالة
        /// </summary>
        public void UpdateMessageStatus(int messageId, string status)
        {
            // Sets Status on one row of Messages. Any exception is swallowed and the caller gets
            // no result.
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    var cmd = new SQLiteCommand(
                        "UPDATE Messages SET Status = @status WHERE Id = @id",
                        conn);
                    cmd.Parameters.AddWithValue("@status", status);
                    cmd.Parameters.AddWithValue("@id", messageId);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception) { }

        }

        /// <summary>
        /// Sets IsRead to 1. GetLastProcessedMessageTime counts such a message when it falls back
        /// to the Messages table.
        /// </summary>
        public void MarkMessageAsRead(int messageId)
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand("UPDATE Messages SET IsRead = 1 WHERE Id = @id", conn))
                    {
                        cmd.Parameters.AddWithValue("@id", messageId);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug($"❌ خطأ في MarkMessageAsRead: {ex.Message}");
            }
        }

        /// <summary>
        /// Marks a message as replied and stores the reply text. The replyType argument goes into
        /// the MessageType column and keyword into the Keywords column. Setting IsReplied to 1
        /// makes the message count in GetLastProcessedMessageTime's fallback.
        /// </summary>
        public void UpdateMessageReply(int messageId, string replyText, string replyType, string keyword)
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand(
                        @"UPDATE Messages 
                           SET IsReplied = 1, Reply = @reply, ReplyTime = @replyTime, 
                               Keywords = @keyword, MessageType = @replyType 
                           WHERE Id = @id", conn))
                    {
                        cmd.Parameters.AddWithValue("@id", messageId);
                        cmd.Parameters.AddWithValue("@reply", replyText);
                        // ReplyTime is written as local-time text in the form yyyy-MM-dd HH:mm:ss,
                        // not as a DateTime parameter.
                        cmd.Parameters.AddWithValue("@replyTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        cmd.Parameters.AddWithValue("@keyword", keyword);
                        cmd.Parameters.AddWithValue("@replyType", replyType);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug($"❌ خطأ في UpdateMessageReply: {ex.Message}");
            }
        }
        /// <summary>
        /// التأكد من وجود عمود LastProcessedTime في ScanTracking
        /// </summary>
        private void EnsureLastProcessedColumn()
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();

                    string checkQuery = "PRAGMA table_info(ScanTracking)";
                    bool hasColumn = false;

                    using (var cmd = new SQLiteCommand(checkQuery, conn))
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            if (reader["name"].ToString() == "LastProcessedTime")
                            {
                                hasColumn = true;
                                break;
                            }
                        }
                    }

                    if (!hasColumn)
                    {
                        using (var alterCmd = new SQLiteCommand("ALTER TABLE ScanTracking ADD COLUMN LastProcessedTime DATETIME", conn))
                        {
                            alterCmd.ExecuteNonQuery();
                            LogDebug("✅ تم إضافة عمود LastProcessedTime إلى ScanTracking");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug($"❌ خطأ في إضافة عمود LastProcessedTime: {ex.Message}");
            }
        }


     
    
       
    

        /// <summary>
        /// تحديث آخر وقت معالجة للمحادثة
        /// </summary>
        public void UpdateLastProcessedMessageTime(string phoneNumber, DateTime processedTime)
        {
            // Upserts the scan state for one phone number. The first call inserts a row with
            // ScanCount 1, and each later call sets LastProcessedTime to the given value and adds
            // 1 to ScanCount. After three calls, ScanCount is 3 and the stored time is the one
            // from the last call, even if it is earlier than the previous one. ON
            // CONFLICT(PhoneNumber) needs a unique constraint on PhoneNumber to take effect.
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();

                    string query = @"
                INSERT INTO ScanTracking (PhoneNumber, LastProcessedTime, ScanCount)
                VALUES (@phone, @time, 1)
                ON CONFLICT(PhoneNumber) DO UPDATE SET
                    LastProcessedTime = @time,
                    ScanCount = ScanCount + 1";

                    using (SQLiteCommand cmd = new SQLiteCommand(query, conn))
                    {
                        cmd.Parameters.AddWithValue("@phone", phoneNumber);
                        cmd.Parameters.AddWithValue("@time", processedTime);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug($"❌ خطأ في تحديث آخر وقت معالجة: {ex.Message}");
            }
        }

        /// <summary>
        /// الحصول على آخر وقت معالجة للمحادثة
        /// </summary>
        public DateTime GetLastProcessedMessageTime(string phoneNumber)
        {
            // Resolves the last processed time in this order: the ScanTracking value, then the
            // newest MessageTime among that phone's messages that are replied or read, then
            // DateTime.MinValue. Any exception also gives DateTime.MinValue.
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();

                    // ✅ أولاً: محاولة الحصول من ScanTracking
                    using (SQLiteCommand cmd = new SQLiteCommand(
                        "SELECT LastProcessedTime FROM ScanTracking WHERE PhoneNumber = @phone", conn))
                    {
                        cmd.Parameters.AddWithValue("@phone", phoneNumber);
                        object result = cmd.ExecuteScalar();

                        // ExecuteScalar returns null when no row exists and DBNull when the row's
                        // LastProcessedTime is NULL. Both cases fall through to the Messages
                        // query.
                        if (result != null && result != DBNull.Value)
                        {
                            return Convert.ToDateTime(result);
                        }
                    }

                    // ✅ ثانياً: من Messages
                    using (SQLiteCommand cmd = new SQLiteCommand(
                        "SELECT MAX(MessageTime) FROM Messages WHERE PhoneNumber = @phone AND (IsReplied = 1 OR IsRead = 1)", conn))
                    {
                        cmd.Parameters.AddWithValue("@phone", phoneNumber);
                        object result = cmd.ExecuteScalar();

                        // MAX over no matching rows yields NULL, which arrives as DBNull. The
                        // value is parsed from its text with DateTime.Parse, which uses the
                        // current culture.
                        if (result != null && result != DBNull.Value)
                        {
                            return DateTime.Parse(result.ToString());
                        }
                    }
                }
            }
            catch (Exception) { }

            return DateTime.MinValue;
        }

    }
}
