/*
 * Each instance opens its own SQLite connection to the database file beside the executable and, on
 * first use in the process, creates the log table and its indexes. Insert writes one reply-log row
 * and returns its new id, and the read methods return today's row count, today's token total or
 * the newest rows. The reply engine wraps each insert in a using block, so the connection lives
 * only as long as one operation.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace QuateFen.Windows
{
    /// <summary>
    /// SQLite store for AI auto-reply logs, kept in the AiReplyLog
    /// table of whatsapp_orders.db.
    /// </summary>
    public sealed class AiDb : IDisposable
    {
        // _initLock guards the one-time lazy schema setup.
        private static readonly object _initLock = new object();
        /// <summary>
        /// Static and set only after the CREATE batch succeeds, so a failed attempt is retried by
        /// the next constructor and a success is never repeated in this process.
        /// </summary>
        private static bool _schemaReady;

        /// <summary>
        /// Resolved against the application base directory rather than the current working
        /// directory, so the file location does not depend on how the process was started.
        /// </summary>
        private static string DbPath
        {
            get
            {
                string baseDir = AppDomain.CurrentDomain.BaseDirectory;
                return Path.Combine(baseDir, "whatsapp_orders.db");
            }
        }

        private readonly SQLiteConnection _conn;

        public AiDb()
        {
            _conn = new SQLiteConnection("Data Source=" + DbPath + ";");
            // If opening or schema setup throws, the connection is disposed here before
            // rethrowing, because the caller never receives an instance whose Dispose could
            // release it.
            try
            {
                _conn.Open();
                EnsureSchema(_conn);
            }
            catch
            {
                try { _conn?.Dispose(); } catch (Exception) { }
                throw;
            }
        }

        private static void EnsureSchema(SQLiteConnection conn)
        {
            // Double-checked: the unlocked read skips the lock once setup is done, and the second
            // check inside the lock stops two first-time constructors from both running the DDL.
            if (_schemaReady) return;
            lock (_initLock)
            {
                if (_schemaReady) return;
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    // IF NOT EXISTS makes the batch harmless against a file that already holds the
                    // table. CreatedAtUtc is TEXT, so the day filters below depend on how Insert
                    // formats it.
                    cmd.CommandText = @"
CREATE TABLE IF NOT EXISTS AiReplyLog (
    Id              INTEGER PRIMARY KEY AUTOINCREMENT,
    ChatId          TEXT,
    CustomerMessage TEXT,
    Provider        TEXT,
    Model           TEXT,
    ReplyText       TEXT,
    TokensUsed      INTEGER NOT NULL DEFAULT 0,
    LatencyMs       INTEGER NOT NULL DEFAULT 0,
    Strategy        TEXT,
    IsRefusal       INTEGER NOT NULL DEFAULT 0,
    WasSent         INTEGER NOT NULL DEFAULT 0,
    Error           TEXT,
    CreatedAtUtc    TEXT NOT NULL
);
CREATE INDEX IF NOT EXISTS IX_AiReplyLog_Created   ON AiReplyLog(CreatedAtUtc);
CREATE INDEX IF NOT EXISTS IX_AiReplyLog_ChatId    ON AiReplyLog(ChatId);
CREATE INDEX IF NOT EXISTS IX_AiReplyLog_Provider  ON AiReplyLog(Provider);
";
                    cmd.ExecuteNonQuery();
                }
                _schemaReady = true;
            }
        }

        public long Insert(AiReplyLog log)
        {
            if (log == null) throw new ArgumentNullException("log");
            using (SQLiteCommand cmd = _conn.CreateCommand())
            {
                // Insert and last_insert_rowid() run as one batch on the same connection, so the
                // scalar returned is this row's id.
                cmd.CommandText = @"
INSERT INTO AiReplyLog
  (ChatId, CustomerMessage, Provider, Model, ReplyText,
   TokensUsed, LatencyMs, Strategy, IsRefusal, WasSent, Error, CreatedAtUtc)
VALUES
  (@chatId, @msg, @provider, @model, @reply,
   @tokens, @latency, @strategy, @refusal, @sent, @err, @when);
SELECT last_insert_rowid();";
                AddP(cmd, "@chatId",   log.ChatId ?? (object)DBNull.Value);
                // Trim caps the customer message at 2000 characters and the reply at 5000. For
                // example, a 2500-character paste is stored as its first 2000. A null string
                // passes through and becomes DBNull.
                AddP(cmd, "@msg",      (object)Trim(log.CustomerMessage, 2000) ?? DBNull.Value);
                AddP(cmd, "@provider", log.Provider ?? (object)DBNull.Value);
                AddP(cmd, "@model",    log.Model    ?? (object)DBNull.Value);
                AddP(cmd, "@reply",    (object)Trim(log.ReplyText, 5000) ?? DBNull.Value);
                AddP(cmd, "@tokens",   log.TokensUsed);
                AddP(cmd, "@latency",  log.LatencyMs);
                AddP(cmd, "@strategy", log.Strategy ?? (object)DBNull.Value);
                AddP(cmd, "@refusal",  log.IsRefusal ? 1 : 0);
                AddP(cmd, "@sent",     log.WasSent   ? 1 : 0);
                AddP(cmd, "@err",      log.Error    ?? (object)DBNull.Value);
                // The round-trip "O" text begins with the yyyy-MM-dd day that SQLite's date()
                // extracts, and ListRecent parses it back with RoundtripKind.
                AddP(cmd, "@when",     log.CreatedAtUtc.ToString("O"));

                object scalar = cmd.ExecuteScalar();
                // The id is also written back onto the caller's object.
                log.Id = Convert.ToInt64(scalar);
            }
            return log.Id;
        }

        public int CountToday()
        {
            using (SQLiteCommand cmd = _conn.CreateCommand())
            {
                // date('now') is the current UTC day in SQLite, which matches the UTC timestamps
                // stored. The count includes skipped, refused and errored attempts, not only sent
                // replies.
                cmd.CommandText = "SELECT COUNT(1) FROM AiReplyLog WHERE date(CreatedAtUtc) = date('now')";
                object scalar = cmd.ExecuteScalar();
                return Convert.ToInt32(scalar);
            }
        }

        /// <summary>
        /// Total tokens recorded today across all AI providers.
        /// </summary>
        public long SumTokensToday()
        {
            using (SQLiteCommand cmd = _conn.CreateCommand())
            {
                // SUM over zero rows yields NULL, and COALESCE turns it into 0 so Convert.ToInt64
                // never sees DBNull.
                cmd.CommandText = "SELECT COALESCE(SUM(TokensUsed), 0) FROM AiReplyLog WHERE date(CreatedAtUtc) = date('now')";
                object scalar = cmd.ExecuteScalar();
                return Convert.ToInt64(scalar);
            }
        }

        /// <summary>
        /// Returns the newest rows first by Id, at most limit of them.
        /// </summary>
        public List<AiReplyLog> ListRecent(int limit = 50)
        {
            List<AiReplyLog> list = new List<AiReplyLog>();
            using (SQLiteCommand cmd = _conn.CreateCommand())
            {
                cmd.CommandText =
                    "SELECT Id, ChatId, CustomerMessage, Provider, Model, ReplyText, " +
                    "TokensUsed, LatencyMs, Strategy, IsRefusal, WasSent, Error, CreatedAtUtc " +
                    "FROM AiReplyLog ORDER BY Id DESC LIMIT @lim;";
                AddP(cmd, "@lim", limit);
                using (SQLiteDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        // Nullable TEXT columns map to null. The NOT NULL integer columns are read
                        // directly, and the two flags become true for any nonzero value.
                        list.Add(new AiReplyLog
                        {
                            Id              = r.GetInt64(0),
                            ChatId          = r.IsDBNull(1) ? null : r.GetString(1),
                            CustomerMessage = r.IsDBNull(2) ? null : r.GetString(2),
                            Provider        = r.IsDBNull(3) ? null : r.GetString(3),
                            Model           = r.IsDBNull(4) ? null : r.GetString(4),
                            ReplyText       = r.IsDBNull(5) ? null : r.GetString(5),
                            TokensUsed      = r.GetInt32(6),
                            LatencyMs       = r.GetInt64(7),
                            Strategy        = r.IsDBNull(8) ? null : r.GetString(8),
                            IsRefusal       = r.GetInt32(9) != 0,
                            WasSent         = r.GetInt32(10) != 0,
                            Error           = r.IsDBNull(11) ? null : r.GetString(11),
                            CreatedAtUtc    = DateTime.Parse(r.GetString(12), null,
                                                  System.Globalization.DateTimeStyles.RoundtripKind)
                        });
                    }
                }
            }
            return list;
        }

        private static void AddP(SQLiteCommand cmd, string name, object value)
        {
            SQLiteParameter p = cmd.CreateParameter();
            p.ParameterName = name;
            // Null becomes DBNull here as well, so a caller may pass a plain null.
            p.Value = value ?? DBNull.Value;
            cmd.Parameters.Add(p);
        }

        private static string Trim(string s, int max)
        {
            if (string.IsNullOrEmpty(s)) return s;
            return s.Length <= max ? s : s.Substring(0, max);
        }

        /// <summary>
        /// Close and Dispose each sit in their own try, so Dispose never throws.
        /// </summary>
        public void Dispose()
        {
            try { _conn?.Close(); } catch (Exception) { }
            try { _conn?.Dispose(); } catch (Exception) { }
        }
    }
}
