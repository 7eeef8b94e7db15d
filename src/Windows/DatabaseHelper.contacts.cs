/*
 * Creates the SQLite schema for a WhatsApp automation tool and provides queries over its contact,
 * scan-tracking and campaign tables. InitializeDatabase builds every table and seeds the single
 * ExtractionTracking row, so it must run before any other method here. CreateCampaign writes a
 * campaign and its number queue in one transaction. The remaining methods read and write
 * ScanTracking, Contacts and ExtractionTracking, plus one that reads numbers out of the browser's
 * IndexedDB through a ChromeDriver. Each method opens and disposes its own connection from
 * connectionString, and some catch errors and return an empty or default value while others let
 * exceptions propagate.
 */
namespace QuateFen.Windows
{
    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.IO;
    using QuateFen.WhatsApp.Models;
    using Newtonsoft.Json;
    using System.Linq;
    using System.Threading;
    using System.Collections;
    using OpenQA.Selenium.Chrome;
    using OpenQA.Selenium;

    public partial class DatabaseHelper
    {
        /// <summary>
        /// Builds the database file and schema. Every statement uses IF NOT EXISTS or OR IGNORE, so
        /// running it again on an existing file changes nothing; a column added to one of these
        /// CREATE statements will not appear in a table that already exists.
        /// </summary>
        private void InitializeDatabase()
        {
            // For a bare file name GetDirectoryName returns an empty string, so the emptiness
            // check skips creating a directory and the file goes in the working directory.
            string directory = Path.GetDirectoryName(dbPath);
            if (!Directory.Exists(directory) && !string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            if (!File.Exists(dbPath))
            {
                // The file is created only when missing; an existing database keeps its data.
                SQLiteConnection.CreateFile(dbPath);
            }

            using (var conn = new SQLiteConnection(connectionString))
            {
                conn.Open();

                // جدول مهام النظام
                string createTaskTable = @"
CREATE TABLE IF NOT EXISTS SystemTasks (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    TaskName TEXT NOT NULL,
    Status TEXT DEFAULT 'pending',
    Priority INTEGER DEFAULT 0,
    CreatedAt DATETIME DEFAULT CURRENT_TIMESTAMP,
    StartedAt DATETIME,
    CompletedAt DATETIME,
    LastError TEXT,
    IsActive BOOLEAN DEFAULT 1
)";
                // Status starts as 'pending' and IsActive as 1 for any task row inserted without
                // them.
                using (var cmd = new SQLiteCommand(createTaskTable, conn))
                    cmd.ExecuteNonQuery();

                // جدول الحملات
                // جدول الحملات مع الأعمدة الجديدة
                using (var cmd = new SQLiteCommand(@"
                    CREATE TABLE IF NOT EXISTS WhatsAppCampaigns (
                        Id INTEGER PRIMARY KEY AUTOINCREMENT,
                        Name TEXT NOT NULL,
                        Message TEXT NOT NULL,
                        ImagePath TEXT,
                        IsActive INTEGER DEFAULT 1,
                        CreatedAt DATETIME DEFAULT CURRENT_TIMESTAMP,
                        TotalNumbers INTEGER DEFAULT 0,
                        SentCount INTEGER DEFAULT 0,
                        FailedCount INTEGER DEFAULT 0,
                        DelayBetweenMessages INTEGER DEFAULT 5,
                        IsHeadless INTEGER DEFAULT 0,
                        SendAsPageName TEXT,
                        Status TEXT DEFAULT 'Ready',
                        Progress INTEGER DEFAULT 0,
                        IsCompleted INTEGER DEFAULT 0
                    );", conn))
                {
                    // DelayBetweenMessages defaults to 5 and Status to 'Ready' when an insert
                    // omits them; CreateCampaign always supplies every column, so these defaults
                    // apply only to other inserts.
                    cmd.ExecuteNonQuery();
                }

                // جدول قوائم الأرقام لكل حملة
                using (var cmd = new SQLiteCommand(@"
                    CREATE TABLE IF NOT EXISTS WhatsAppCampaignQueue (
                        Id INTEGER PRIMARY KEY AUTOINCREMENT,
                        CampaignId INTEGER NOT NULL,
                        PhoneNumber TEXT NOT NULL,
                        Status TEXT DEFAULT 'pending',
                        AddedAt DATETIME DEFAULT CURRENT_TIMESTAMP,
                        SentAt DATETIME,
                        ErrorMessage TEXT,
                        FOREIGN KEY(CampaignId) REFERENCES WhatsAppCampaigns(Id) ON DELETE CASCADE
                    );", conn))
                {
                    // Each queue row points to a campaign by CampaignId; SQLite applies the ON
                    // DELETE CASCADE only on connections where foreign-key enforcement is turned
                    // on.
                    cmd.ExecuteNonQuery();
                }

                // جدول سجل الإرسال (تجنب التكرار)
                using (var cmd = new SQLiteCommand(@"
                    CREATE TABLE IF NOT EXISTS WhatsAppSentLog (
                        Id INTEGER PRIMARY KEY AUTOINCREMENT,
                        CampaignId INTEGER NOT NULL,
                        PhoneNumber TEXT NOT NULL,
                        SentAt DATETIME DEFAULT CURRENT_TIMESTAMP,
                        Status TEXT,
                        Response TEXT
                    );", conn))
                {
                    // No unique constraint here, so the same CampaignId and PhoneNumber pair can
                    // be logged more than once.
                    cmd.ExecuteNonQuery();
                }

                // Logged after the first four tables; the tables below are created after this
                // message.
                Log("تم التأكد من وجود الجداول.");
                // جدول تتبع المحادثات
                string createTrackingTable = @"
CREATE TABLE IF NOT EXISTS ScanTracking (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    PhoneNumber TEXT NOT NULL UNIQUE,
    ContactName TEXT,
    LastScanTime DATETIME,
    LastMessageTime DATETIME,
    LastMessageText TEXT,
    LastSender TEXT,
    LastReplyTime DATETIME,
    LastProcessedTime DATETIME,
    ScanCount INTEGER DEFAULT 0,
    Priority INTEGER DEFAULT 0,
    IsActive BOOLEAN DEFAULT 1
)";
                // PhoneNumber is UNIQUE, so ScanTracking holds at most one row per number, and it
                // is the table most readers in this file query.
                using (var cmd = new SQLiteCommand(createTrackingTable, conn))
                    cmd.ExecuteNonQuery();

                // جدول الردود المجدولة
                string createQueueTable = @"
CREATE TABLE IF NOT EXISTS MessageQueue (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    PhoneNumber TEXT NOT NULL,
    Sender TEXT,
    Message TEXT NOT NULL,
    OriginalMessageTime DATETIME,
    Keyword TEXT,
    ReplyType TEXT,
    ReplyText TEXT,
    MediaPath TEXT,
    Status TEXT DEFAULT 'pending',
    RetryCount INTEGER DEFAULT 0,
    Priority INTEGER DEFAULT 0,
    CreatedAt DATETIME DEFAULT CURRENT_TIMESTAMP,
    LastAttempt DATETIME,
    HasKeywordMatch INTEGER DEFAULT 0,
    TextSent INTEGER DEFAULT 0,
    VoiceSent INTEGER DEFAULT 0,
    ImageSent INTEGER DEFAULT 0,
    TextErrorMessage TEXT,
    VoiceErrorMessage TEXT,
    ImageErrorMessage TEXT,
    ReplyTime DATETIME,
    HasReplied INTEGER DEFAULT 0
)";
                // Each reply row carries separate sent flags and error texts for text, voice and
                // image, so one part can succeed while another fails.
                using (var cmd = new SQLiteCommand(createQueueTable, conn))
                    cmd.ExecuteNonQuery();


                // الفريد على (PhoneNumber + Message + OriginalMessageTime)
                using (var cmd = new SQLiteCommand(
                    @"CREATE UNIQUE INDEX IF NOT EXISTS idx_messagequeue_unique ON MessageQueue (PhoneNumber, Message, OriginalMessageTime)", conn))
                {
                    // Rejects a second row with the same phone, message and original time. SQLite
                    // treats NULLs as distinct in a unique index, so rows with a NULL
                    // OriginalMessageTime are not deduplicated by it.
                    cmd.ExecuteNonQuery();
                }


                // جدول الردود المخصصة
                string createRepliesTable = @"
CREATE TABLE IF NOT EXISTS CustomReplies (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Keyword TEXT NOT NULL UNIQUE,
    ReplyType TEXT NOT NULL,
    TextContent TEXT,
    MediaPath TEXT,
    MediaType TEXT,
    VoicePath TEXT,
    Priority INTEGER DEFAULT 0,
    IsActive BOOLEAN DEFAULT 1,
    UseCount INTEGER DEFAULT 0,
    LastUsed DATETIME,
    CreatedAt DATETIME DEFAULT CURRENT_TIMESTAMP,
    Notes TEXT
)";
                // Keyword is UNIQUE, so each keyword maps to at most one custom reply.
                using (var cmd = new SQLiteCommand(createRepliesTable, conn))
                    cmd.ExecuteNonQuery();

                // جدول الرسائل المستلمة
                string createMessagesTable = @"
CREATE TABLE IF NOT EXISTS Messages (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    PhoneNumber TEXT NOT NULL,
    SenderName TEXT,
    Message TEXT NOT NULL,
    MessageTime DATETIME NOT NULL,
    MessageType TEXT,
    Keywords TEXT,
    IsRead BOOLEAN DEFAULT 0,
    IsReplied BOOLEAN DEFAULT 0,
    Reply TEXT,
    ReplyTime DATETIME,
    Status TEXT
)";
                // MessageTime is NOT NULL, so every stored message needs a time.
                using (var cmd = new SQLiteCommand(createMessagesTable, conn))
                    cmd.ExecuteNonQuery();

                // جدول المحادثات
                string createConversationsTable = @"
CREATE TABLE IF NOT EXISTS Conversations (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    PhoneNumber TEXT NOT NULL UNIQUE,
    SenderName TEXT,
    LastMessage TEXT,
    LastMessageTime DATETIME,
    UnreadCount INTEGER DEFAULT 0,
    TotalMessages INTEGER DEFAULT 0,
    LastReply TEXT,
    LastReplyTime DATETIME,
    IsActive BOOLEAN DEFAULT 1
)";
                // One conversation row per phone number because of the UNIQUE constraint.
                using (var cmd = new SQLiteCommand(createConversationsTable, conn))
                    cmd.ExecuteNonQuery();

                // جدول الكلمات المفتاحية
                string createKeywordsTable = @"
CREATE TABLE IF NOT EXISTS Keywords (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Keyword TEXT NOT NULL UNIQUE,
    ReplyTemplate TEXT,
    Category TEXT,
    Priority INTEGER DEFAULT 0,
    UseCount INTEGER DEFAULT 0,
    LastUsed DATETIME
)";
                // Keyword is UNIQUE, as in CustomReplies.
                using (var cmd = new SQLiteCommand(createKeywordsTable, conn))
                    cmd.ExecuteNonQuery();

                // جدول سجل الردود
                string createAutoReplyLogTable = @"
CREATE TABLE IF NOT EXISTS ReplyLog (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    MessageId INTEGER,
    PhoneNumber TEXT NOT NULL,
    SenderName TEXT,
    OriginalMessage TEXT,
    MatchedKeyword TEXT,
    ReplyType TEXT,
    ReplyText TEXT,
    MediaPath TEXT,
    VoicePath TEXT,
    SentAt DATETIME DEFAULT CURRENT_TIMESTAMP,
    Success BOOLEAN DEFAULT 0,
    ErrorMessage TEXT,
    FOREIGN KEY(MessageId) REFERENCES Messages(Id)
)";
                // The string named createAutoReplyLogTable creates the table ReplyLog.
                using (var cmd = new SQLiteCommand(createAutoReplyLogTable, conn))
                    cmd.ExecuteNonQuery();
                // The string named createReplyLogTable creates the table AutoReplyLog; both log
                // tables reference Messages(Id).
                string createReplyLogTable = @"
CREATE TABLE IF NOT EXISTS AutoReplyLog (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    MessageId INTEGER,
    PhoneNumber TEXT,
    OriginalMessage TEXT,
    MatchedKeyword TEXT,
    ReplyType TEXT,
    ReplyContent TEXT,
    MediaPath TEXT,
    ReplyTime DATETIME,
    Success BOOLEAN,
    ErrorMessage TEXT,
    FOREIGN KEY(MessageId) REFERENCES Messages(Id)
)";
                // Unlike ReplyLog, Success here has no default and SentAt is replaced by ReplyTime
                // with no default.
                using (var cmd = new SQLiteCommand(createReplyLogTable, conn))
                    cmd.ExecuteNonQuery();

                // جدول جهات الاتصال (لحفظ الأرقام التي ترسل فقط)
                string createContactsTable = @"
CREATE TABLE IF NOT EXISTS Contacts (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    PhoneNumber TEXT NOT NULL UNIQUE,
    ContactName TEXT,
    LastSeen DATETIME,
    LastMessageTime DATETIME,
    LastMessage TEXT,
    IsActive BOOLEAN DEFAULT 1,
    CreatedAt DATETIME DEFAULT CURRENT_TIMESTAMP
)";
                // PhoneNumber is UNIQUE, which SaveContact relies on through INSERT OR IGNORE.
                using (var cmd = new SQLiteCommand(createContactsTable, conn))
                    cmd.ExecuteNonQuery();

                // جدول تتبع آخر موضع استخراج (لإصلاح مشكلة التكرار)
                string createExtractionTrackingTable = @"
CREATE TABLE IF NOT EXISTS ExtractionTracking (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    LastProcessedIndex INTEGER DEFAULT 0,
    LastProcessedPhone TEXT,
    LastExtractionDate DATETIME,
    TotalExtracted INTEGER DEFAULT 0
)";
                // Holds a single progress row that GetLastProcessedIndex and
                // UpdateLastProcessedIndex address by Id = 1.
                using (var cmd = new SQLiteCommand(createExtractionTrackingTable, conn))
                    cmd.ExecuteNonQuery();

                // إدخال سجل افتراضي
                string insertDefaultTracking = @"
INSERT OR IGNORE INTO ExtractionTracking (Id, LastProcessedIndex, LastExtractionDate) 
VALUES (1, 0, datetime('now'))";
                // Inserts row 1 once; on later runs the primary-key clash is ignored, so a saved
                // index survives restarts.
                using (var cmd = new SQLiteCommand(insertDefaultTracking, conn))
                    cmd.ExecuteNonQuery();

                // Called inside the using block after all tables exist, while this connection is
                // still open.
                EnsureSystemTasks();
            }
        }
        /// <summary>
        /// Inserts the campaign row and one 'pending' queue row per number in a single transaction.
        /// If any insert throws, Commit is never reached and disposing the transaction rolls
        /// everything back, so no campaign is left without its queue. Example: three numbers give
        /// one campaign row, three queue rows sharing its Id, and a log line reporting 3.
        /// </summary>
        public void CreateCampaign(WhatsAppCampaign campaign, List<string> phoneNumbers)
        {
            using (var conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                using (var transaction = conn.BeginTransaction())
                {
                    long campaignId;
                    // The INSERT and SELECT last_insert_rowid() run in one command on this
                    // connection, so the scalar returned is the new campaign's Id.
                    using (var cmd = new SQLiteCommand(@"
                        INSERT INTO WhatsAppCampaigns 
                        (Name, Message, ImagePath, IsActive, CreatedAt, TotalNumbers, SentCount, FailedCount, 
                         DelayBetweenMessages, IsHeadless, SendAsPageName, Status, Progress, IsCompleted)
                        VALUES 
                        (@name, @message, @image, @isActive, @created, @total, @sent, @failed, 
                         @delay, @headless, @page, @status, @progress, @completed);
                        SELECT last_insert_rowid();", conn, transaction))
                    {
                        cmd.Parameters.AddWithValue("@name", campaign.Name);
                        cmd.Parameters.AddWithValue("@message", campaign.Message);
                        // A null ImagePath is stored as an empty string, not NULL; SendAsPageName
                        // below is treated the same way.
                        cmd.Parameters.AddWithValue("@image", campaign.ImagePath ?? "");
                        cmd.Parameters.AddWithValue("@isActive", campaign.IsActive ? 1 : 0);
                        cmd.Parameters.AddWithValue("@created", campaign.CreatedAt);
                        // TotalNumbers is stored as set on the campaign object, not computed from
                        // phoneNumbers.Count.
                        cmd.Parameters.AddWithValue("@total", campaign.TotalNumbers);
                        cmd.Parameters.AddWithValue("@sent", campaign.SentCount);
                        cmd.Parameters.AddWithValue("@failed", campaign.FailedCount);
                        cmd.Parameters.AddWithValue("@delay", campaign.DelayBetweenMessages);
                        cmd.Parameters.AddWithValue("@headless", campaign.IsHeadless ? 1 : 0);
                        cmd.Parameters.AddWithValue("@page", campaign.SendAsPageName ?? "");
                        cmd.Parameters.AddWithValue("@status", campaign.Status);
                        cmd.Parameters.AddWithValue("@progress", campaign.Progress);
                        cmd.Parameters.AddWithValue("@completed", campaign.IsCompleted ? 1 : 0);
                        // SQLite returns the rowid as a 64-bit integer, hence the cast to long.
                        campaignId = (long)cmd.ExecuteScalar();
                    }
                    // Numbers are inserted as given; duplicates in the list become duplicate queue
                    // rows, since the queue table has no unique constraint on them.
                    foreach (string phone in phoneNumbers)
                    {
                        using (var cmd = new SQLiteCommand(@"
                            INSERT INTO WhatsAppCampaignQueue (CampaignId, PhoneNumber, Status)
                            VALUES (@campaignId, @phone, 'pending');", conn, transaction))
                        {
                            cmd.Parameters.AddWithValue("@campaignId", campaignId);
                            cmd.Parameters.AddWithValue("@phone", phone);
                            cmd.ExecuteNonQuery();
                        }
                    }

                    // Only after this commit are the campaign and its queue visible to other
                    // connections.
                    transaction.Commit();
                    Log($"تم إنشاء حملة جديدة بـ {phoneNumbers.Count} رقم.");
                }
            }
        }

        /// <summary>
        /// الحصول على جميع أسماء جهات الاتصال التي تم معالجتها سابقاً
        /// </summary>
        public HashSet<string> GetAllProcessedContactNames()
        {
            // The default comparer is case-sensitive, so names differing only in case are kept
            // separately.
            var contactNames = new HashSet<string>();

            using (var conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                // No try/catch here, so a database error reaches the caller.
                using (var cmd = new SQLiteCommand("SELECT ContactName FROM ScanTracking WHERE ContactName IS NOT NULL", conn))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The as cast yields null for non-text values, and empty names are then
                        // skipped along with nulls.
                        string contactName = reader["ContactName"] as string;
                        if (!string.IsNullOrEmpty(contactName))
                        {
                            contactNames.Add(contactName);
                        }
                    }
                }
            }

            return contactNames;
        }

        /// <summary>
        /// الحصول على بيانات آخر محادثة تمت معالجتها (اسم وجهة الاتصال ورقم الهاتف ووقت الفحص)
        /// </summary>
        public (string ContactName, string PhoneNumber, DateTime LastScanTime)? GetLastProcessedChat()
        {
            // Returns null when ScanTracking has no rows; otherwise the row with the latest
            // LastScanTime.
            using (var conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                // In descending order SQLite puts NULL times last, so a row with NULL LastScanTime
                // is chosen only when no row has a time.
                using (var cmd = new SQLiteCommand(
                    "SELECT ContactName, PhoneNumber, LastScanTime FROM ScanTracking ORDER BY LastScanTime DESC LIMIT 1",
                    conn))
                using (var reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // A NULL name or number comes back as an empty string, because
                        // DBNull.ToString returns one; a NULL LastScanTime makes
                        // Convert.ToDateTime throw, and nothing here catches it.
                        return (
                            ContactName: reader["ContactName"]?.ToString(),
                            PhoneNumber: reader["PhoneNumber"]?.ToString(),
                            LastScanTime: Convert.ToDateTime(reader["LastScanTime"])
                        );
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns up to count numbers, newest scan first. Any error is logged and the list
        /// gathered so far, usually empty, is returned instead of an exception.
        /// </summary>
        public List<string> GetLastExtractedNumbers(int count = 30)
        {
            var numbers = new List<string>();

            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();

                    var query = "SELECT PhoneNumber FROM ScanTracking WHERE PhoneNumber IS NOT NULL AND PhoneNumber != '' ORDER BY LastScanTime DESC LIMIT @count";

                    var cmd = new SQLiteCommand(query, conn);
                    // SQLite treats a negative LIMIT as no limit, so a negative count returns
                    // every matching row.
                    cmd.Parameters.AddWithValue("@count", count);

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            numbers.Add(reader.GetString(0));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug($"⚠️ خطأ في جلب آخر الأرقام: {ex.Message}");
            }

            return numbers;
        }


        /// <summary>
        /// الحصول على جميع جهات الاتصال التي تمت محاولة فحصها
        /// </summary>
        public HashSet<string> GetAllAttemptedContactNames()
        {
            // DISTINCT in the query and the set both remove duplicates; unlike
            // GetAllProcessedContactNames, empty names are filtered in SQL.
            var contactNames = new HashSet<string>();

            using (var conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                var cmd = new SQLiteCommand(
                    "SELECT DISTINCT ContactName FROM ScanTracking WHERE ContactName IS NOT NULL AND ContactName != ''",
                    conn);

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // GetString is safe from NULL here because the query excludes NULL and
                        // empty names.
                        contactNames.Add(reader.GetString(0));
                    }
                }
            }

            return contactNames;
        }

        /// <summary>
        /// Runs a script in the page that reads the 'conversations', 'contacts' and 'messages'
        /// object stores of the 'whatsapp' IndexedDB database and returns the numbers it finds.
        /// Failures are logged and whatever was collected, usually an empty list, is returned.
        /// </summary>
        public List<string> ExtractAllNumbersFromIndexedDB(ChromeDriver driver)
        {
            var allNumbers = new List<string>();

            // The two-second sleep runs before the script on every call, blocking the calling
            // thread.
            try
            {
                // انتظر لتحميل الصفحة
                Thread.Sleep(2000);

                // البحث في جميع قواعد البيانات والمتاجر
                var script = @"
            const storeNames = ['conversations', 'contacts', 'messages'];
            let allNumbers = new Set();
            
            async function getAllNumbers() {
                for (let storeName of storeNames) {
                    try {
                        const db = await new Promise((resolve, reject) => {
                            const request = indexedDB.open('whatsapp');
                            request.onsuccess = () => resolve(request.result);
                            request.onerror = () => reject(request.error);
                        });
                        
                        if (db.objectStoreNames.contains(storeName)) {
                            const tx = db.transaction(storeName, 'readonly');
                            const store = tx.objectStore(storeName);
                            const data = await new Promise((resolve, reject) => {
                                const getReq = store.getAll();
                                getReq.onsuccess = () => resolve(getReq.result);
                                getReq.onerror = () => reject(getReq.error);
                            });
                            
                            data.forEach(item => {
                                if (item.phoneNumber) allNumbers.add(item.phoneNumber);
                                if (item.jid) {
                                    let jid = item.jid.replace('@s.whatsapp.net', '');
                                    if (jid.length > 5) allNumbers.add(jid);
                                }
                            });
                        }
                    } catch (e) { console.log(e); }
                }
                return Array.from(allNumbers);
            }
            return getAllNumbers();
        ";

                // If the result is not enumerable the as cast gives null and the list stays empty;
                // the wait is bounded by the driver's script timeout.
                var result = driver.ExecuteAsyncScript(script.ToString()) as IEnumerable;
                if (result != null)
                {
                    // A null element becomes an empty string, so the list can contain empty
                    // entries.
                    foreach (var item in result)
                        allNumbers.Add(item?.ToString() ?? "");
                }

                Log($"✅ IndexedDB: تم استخراج {allNumbers.Count} رقم مباشرة");
            }
            catch (Exception ex) { Log($"⚠️ IndexedDB فشل: {ex.Message}"); }

            return allNumbers;
        }


        /// <summary>
        /// Maps contact name to phone number from ScanTracking. Rows without a trimmed name or
        /// number are skipped. Errors are logged and the entries read so far are returned.
        /// </summary>
        public Dictionary<string, string> GetAllSavedContacts()
        {
            // Keys compare without case, so 'Ali' and 'ALI' share one entry.
            var contacts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();

                    // جلب من ScanTracking
                    using (var cmd = new SQLiteCommand(
                        "SELECT ContactName, PhoneNumber FROM ScanTracking WHERE PhoneNumber IS NOT NULL AND PhoneNumber <> ''", conn))
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string name = reader["ContactName"]?.ToString()?.Trim() ?? "";
                            string phone = reader["PhoneNumber"]?.ToString()?.Trim() ?? "";

                            if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(phone))
                            {
                                // When two rows share a name, the later row overwrites the
                                // earlier; without ORDER BY, which row comes last is not defined.
                                contacts[name] = phone;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log("❌ GetAllSavedContacts error: " + ex.Message);
            }

            return contacts;
        }
        /// <summary>
        /// Same set as GetLastExtractedNumbers without the limit or order; errors are logged
        /// through LogDebug and an empty or partial set is returned.
        /// </summary>
        public HashSet<string> GetAllAttemptedContactNumbers()
        {
            var numbers = new HashSet<string>();

            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    using (var cmd = new SQLiteCommand(
                        "SELECT DISTINCT PhoneNumber FROM ScanTracking WHERE PhoneNumber IS NOT NULL AND PhoneNumber != ''",
                        conn))
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string phoneNumber = reader.GetString(0);
                            if (!string.IsNullOrEmpty(phoneNumber))
                            {
                                numbers.Add(phoneNumber);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug($"⚠️ خطأ في GetAllAttemptedContactNumbers: {ex.Message}");
            }

            return numbers;
        }




        /// <summary>
        /// Returns the number with the latest LastScanTime, or null when the table has no matching
        /// rows or the query fails.
        /// </summary>
        public string GetLastProcessedNumber()
        {
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    var query = @"SELECT PhoneNumber FROM ScanTracking WHERE PhoneNumber IS NOT NULL AND PhoneNumber != '' ORDER BY LastScanTime DESC LIMIT 1";

                    using (var cmd = new SQLiteCommand(query, conn))
                    {
                        // ExecuteScalar returns null for an empty result, which the
                        // null-conditional passes through as null.
                        return cmd.ExecuteScalar()?.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug($"⚠️ خطأ في GetLastProcessedNumber: {ex.Message}");
                return null;
            }
        }
        /// <summary>
        /// Forwards to the _logDebug delegate; when it is not set the message is dropped.
        /// </summary>
        private void Log(string message)
        {
            _logDebug?.Invoke(message);
        }

        /// <summary>
        /// Reads the Contacts table, not ScanTracking, so it reflects numbers saved through
        /// SaveContact rather than scanned ones. Errors propagate to the caller.
        /// </summary>
        public HashSet<string> GetAllProcessedContactNumbers()
        {
            var numbers = new HashSet<string>();
            using (var conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                using (var cmd = new SQLiteCommand("SELECT DISTINCT PhoneNumber FROM Contacts WHERE PhoneNumber IS NOT NULL AND PhoneNumber != ''", conn))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string number = reader.GetString(0);
                        if (!string.IsNullOrEmpty(number))
                        {
                            numbers.Add(number);
                        }
                    }
                }
            }
            return numbers;
        }
        /// <summary>
        /// Adds a contact once per number. INSERT OR IGNORE on the UNIQUE PhoneNumber means a
        /// number that already exists keeps its original name and LastSeen; this method never
        /// updates them.
        /// </summary>
        public void SaveContact(string phoneNumber, string contactName)
        {
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    string query = @"
                INSERT OR IGNORE INTO Contacts (PhoneNumber, ContactName, LastSeen)
                VALUES (@phone, @name, @now)";

                    using (var cmd = new SQLiteCommand(query, conn))
                    {
                        // A null phoneNumber violates NOT NULL; the exception is caught below and
                        // only logged.
                        cmd.Parameters.AddWithValue("@phone", phoneNumber);
                        cmd.Parameters.AddWithValue("@name", contactName ?? "");
                        // LastSeen is local time from DateTime.Now, while UpdateLastProcessedIndex
                        // stores UTC via SQLite datetime('now').
                        cmd.Parameters.AddWithValue("@now", DateTime.Now);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug($"❌ خطأ في حفظ جهة الاتصال: {ex.Message}");
            }
        }

        /// <summary>⭐ جلب آخر موضع استخراج (LastProcessedIndex)</summary>
        public int GetLastProcessedIndex()
        {
            // Returns 0 when row 1 is missing, when the value cannot be converted, or when any
            // exception occurs, so a failed read looks the same as a fresh start.
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    var query = "SELECT LastProcessedIndex FROM ExtractionTracking WHERE Id = 1";

                    using (var cmd = new SQLiteCommand(query, conn))
                    {
                        var result = cmd.ExecuteScalar();
                        return result != null ? Convert.ToInt32(result) : 0;
                    }
                }
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Overwrites the single progress row. If row 1 does not exist the UPDATE matches nothing
        /// and nothing is saved; InitializeDatabase inserts that row.
        /// </summary>
        public void UpdateLastProcessedIndex(int index, string lastPhone = "")
        {
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    var query = @"
                UPDATE ExtractionTracking 
                SET LastProcessedIndex = @index, 
                    LastProcessedPhone = @phone,
                    LastExtractionDate = datetime('now')
                WHERE Id = 1";

                    using (var cmd = new SQLiteCommand(query, conn))
                    {
                        cmd.Parameters.AddWithValue("@index", index);
                        // A null lastPhone is stored as an empty string.
                        cmd.Parameters.AddWithValue("@phone", lastPhone ?? "");
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug($"❌ خطأ في تحديث LastProcessedIndex: {ex.Message}");
            }
        }

        /// <summary>
        /// Reports whether Contacts holds this exact number.
        /// </summary>
        public bool IsContactExists(string phoneNumber)
        {
            try
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    // Comparison is exact text equality, so the same number written in two formats
                    // counts as different.
                    string query = "SELECT COUNT(*) FROM Contacts WHERE PhoneNumber = @phone";

                    using (var cmd = new SQLiteCommand(query, conn))
                    {
                        cmd.Parameters.AddWithValue("@phone", phoneNumber);
                        int count = Convert.ToInt32(cmd.ExecuteScalar());
                        return count > 0;
                    }
                }
            }
            catch
            {
                // Any error is reported as false, so a database failure cannot be told apart from
                // a missing contact.
                return false;
            }
        }
    }
}
