/*
 * Stores parsed orders and their line items in a SQLite file beside the executable, with one
 * connection per instance. The tables and indexes are created the first time any instance in the
 * process opens. Insert writes the order row and then each item inside one transaction, and copies
 * the generated row ids back onto the objects. Reads map order rows with MapOrder and then load
 * each order's items through a separate ListItems query. Timestamps are stored as round-trip "O"
 * strings and enums as their integer values, and every value is bound through AddP.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;

namespace QuateFen.Windows
{
    /// <summary>
    /// Mode-agnostic local order store. Backs the unified Orders window across
    /// both Humanlike and VPS modes. Schema is created on demand.
    /// </summary>
    public sealed class OrdersDb : IDisposable
    {
        // Avoid repeated DDL on every new connection (hot path: WhatsApp pump + UI).
        private static readonly object _initLock = new object();
        /// <summary>
        /// Static, so once any instance has run the DDL, later instances in this process skip it
        /// for as long as the process lives.
        /// </summary>
        private static bool _schemaReady;

        /// <summary>
        /// Each OrdersDb owns its own connection; callers create an instance, use it and dispose
        /// it.
        /// </summary>
        private readonly SQLiteConnection _conn;

        /// <summary>
        /// Resolved against the application base directory, not the current working directory, so
        /// the file's location does not depend on how the process was launched.
        /// </summary>
        private static string DbPath
        {
            get { return Path.Combine(
                    AppDomain.CurrentDomain.BaseDirectory,
                    "whatsapp_orders.db"); }
        }

        public OrdersDb()
        {
            _conn = new SQLiteConnection("Data Source=" + DbPath + ";");
            try
            {
                _conn.Open();
                EnsureSchema(_conn);
                ApplyPragmas(_conn);
            }
            catch
            {
                // The cleanup is wrapped so an error while disposing cannot replace the original
                // exception, which the bare throw rethrows with its stack intact.
                try
                {
                    _conn?.Dispose();
                }
                catch
                {
                }

                _conn = null;
                throw;
            }

        }

        // ───────────────────────── Schema ─────────────────────────

        private static void EnsureSchema(SQLiteConnection conn)
        {
            // This is a double-checked flag: the first test avoids taking the lock once the schema
            // is ready, and the second test inside the lock stops two racing threads from both
            // running the DDL.
            if (_schemaReady)
                return;

            lock (_initLock)
            {
                if (_schemaReady)
                    return;

                using (var c = conn.CreateCommand())
                {
                    c.CommandText = @"
CREATE TABLE IF NOT EXISTS WhatsAppOrders (
    Id              INTEGER PRIMARY KEY AUTOINCREMENT,
    ChatId          TEXT,
    CustomerName    TEXT,
    PhoneNumber     TEXT,
    Address         TEXT,
    RawMessage      TEXT,
    Source          INTEGER NOT NULL DEFAULT 0,
    ReceivedAtUtc   TEXT NOT NULL,
    ParserConfidence INTEGER NOT NULL DEFAULT 0,
    Status          INTEGER NOT NULL DEFAULT 0,
    LastError       TEXT,
    LinkedWaitingBillId INTEGER,
    FinalizedAtUtc  TEXT
);
CREATE INDEX IF NOT EXISTS IX_WhatsAppOrders_Status ON WhatsAppOrders(Status);
CREATE INDEX IF NOT EXISTS IX_WhatsAppOrders_ChatId ON WhatsAppOrders(ChatId);
CREATE INDEX IF NOT EXISTS IX_WhatsAppOrders_Received ON WhatsAppOrders(ReceivedAtUtc);

CREATE TABLE IF NOT EXISTS WhatsAppOrderItems (
    Id          INTEGER PRIMARY KEY AUTOINCREMENT,
    OrderId     INTEGER NOT NULL,
    RawText     TEXT,
    MenuId      INTEGER,
    DisplayName TEXT,
    Quantity    REAL NOT NULL DEFAULT 1,
    UnitPrice   REAL,
    FOREIGN KEY (OrderId) REFERENCES WhatsAppOrders(Id) ON DELETE CASCADE
);
CREATE INDEX IF NOT EXISTS IX_WhatsAppOrderItems_OrderId ON WhatsAppOrderItems(OrderId);
";
                    c.ExecuteNonQuery();
                }

                // The flag is set only after ExecuteNonQuery returns; if the DDL throws, it stays
                // false and the next instance retries.
                _schemaReady = true;
            }
        }

        private static void ApplyPragmas(SQLiteConnection conn)
        {
            // Non-fatal: some read-only or locked environments reject PRAGMAs but
            // the core CRUD still works.
            try
            {
                using (var c = conn.CreateCommand())
                {
                    // foreign_keys is a per-connection setting in SQLite, which is why this runs
                    // on every new connection rather than behind the _schemaReady flag.
                    c.CommandText =
                        "PRAGMA journal_mode=WAL;" +
                        "PRAGMA synchronous=NORMAL;" +
                        "PRAGMA foreign_keys=ON;";
                    c.ExecuteNonQuery();
                }
            }
            catch
            {
            }
        }

        // ───────────────────────── Insert ─────────────────────────

        /// <summary>Insert a parsed order + its items.</summary>
        public long Insert(WhatsAppOrder order)
        {
            if (order == null) throw new ArgumentNullException(nameof(order));

            // The order row and all its items commit together. If an item insert throws, disposing
            // the uncommitted transaction rolls everything back, but Ids already written onto
            // order and items stay set on those objects.
            using (var tx = _conn.BeginTransaction())
            {
                using (var cmd = _conn.CreateCommand())
                {
                    cmd.Transaction = tx;
                    // last_insert_rowid is read in the same command on the same connection, so it
                    // returns the Id of the row inserted just before it.
                    cmd.CommandText = @"
INSERT INTO WhatsAppOrders
  (ChatId, CustomerName, PhoneNumber, Address, RawMessage, Source,
   ReceivedAtUtc, ParserConfidence, Status, LastError, LinkedWaitingBillId, FinalizedAtUtc)
VALUES
  (@chatId, @custName, @phone, @addr, @raw, @src,
   @received, @conf, @status, @err, @linked, @finalized);
SELECT last_insert_rowid();";

                    AddP(cmd, "@chatId",    order.ChatId);
                    AddP(cmd, "@custName",  order.CustomerName);
                    AddP(cmd, "@phone",     order.PhoneNumber);
                    AddP(cmd, "@addr",      order.Address);
                    AddP(cmd, "@raw",       order.RawMessage);
                    AddP(cmd, "@src",       (int)order.Source);
                    // The "O" format produces fixed-layout UTC text. The ORDER BY and the >=
                    // cutoff comparison elsewhere compare these as strings, which match time order
                    // only while every stored value uses this same format.
                    AddP(cmd, "@received",  order.ReceivedAtUtc.ToString("O"));
                    AddP(cmd, "@conf",      order.ParserConfidence);
                    AddP(cmd, "@status",    (int)order.Status);
                    AddP(cmd, "@err",       order.LastError);
                    // A null int? boxes to a null reference, which then becomes DBNull.
                    AddP(cmd, "@linked",    (object)order.LinkedWaitingBillId ?? DBNull.Value);
                    // A missing timestamp becomes a null string and then DBNull; a present one
                    // uses the same "O" format as ReceivedAtUtc.
                    AddP(cmd, "@finalized", (object)(order.FinalizedAtUtc.HasValue
                                                       ? order.FinalizedAtUtc.Value.ToString("O")
                                                       : null) ?? DBNull.Value);
                    order.Id = Convert.ToInt64(cmd.ExecuteScalar());
                }

                if (order.Items != null)
                {
                    foreach (var it in order.Items)
                    {
                        // Each item is stamped with the new parent Id before its insert, and the
                        // object keeps that value afterwards.
                        it.OrderId = order.Id;
                        InsertItem(it, tx);
                    }
                }

                tx.Commit();
            }
            return order.Id;
        }

        private void InsertItem(WhatsAppOrderItem it, SQLiteTransaction tx)
        {
            using (var cmd = _conn.CreateCommand())
            {
                cmd.Transaction = tx;
                cmd.CommandText = @"
INSERT INTO WhatsAppOrderItems (OrderId, RawText, MenuId, DisplayName, Quantity, UnitPrice)
VALUES (@oid, @raw, @menuId, @disp, @qty, @price);
SELECT last_insert_rowid();";

                AddP(cmd, "@oid",    it.OrderId);
                AddP(cmd, "@raw",    it.RawText);
                AddP(cmd, "@menuId", (object)it.MenuId ?? DBNull.Value);
                AddP(cmd, "@disp",   it.DisplayName);
                // Decimal values are stored as REAL, so ListItems reads them back as double and
                // converts them to decimal.
                AddP(cmd, "@qty",    (double)it.Quantity);
                AddP(cmd, "@price",  it.UnitPrice.HasValue
                                       ? (object)(double)it.UnitPrice.Value
                                       : DBNull.Value);
                it.Id = Convert.ToInt64(cmd.ExecuteScalar());
            }
        }

        // ───────────────────────── Query ─────────────────────────

        public List<WhatsAppOrder> ListByStatus(WhatsAppOrderStatus status, int limit = 200)
        {
            var list = new List<WhatsAppOrder>();
            using (var cmd = _conn.CreateCommand())
            {
                // Newest first by the ReceivedAtUtc text. The limit is bound as a parameter, and
                // its default caps the result at 200 rows.
                cmd.CommandText = @"
SELECT Id, ChatId, CustomerName, PhoneNumber, Address, RawMessage, Source,
       ReceivedAtUtc, ParserConfidence, Status, LastError, LinkedWaitingBillId, FinalizedAtUtc
FROM WhatsAppOrders WHERE Status = @s
ORDER BY ReceivedAtUtc DESC LIMIT @lim;";
                AddP(cmd, "@s", (int)status);
                AddP(cmd, "@lim", limit);
                using (var r = cmd.ExecuteReader())
                    while (r.Read()) list.Add(MapOrder(r));
            }

            // Items are loaded only after the reader is closed, with one query per order, so 200
            // orders cost 201 queries in total.
            foreach (var o in list)
                o.Items = ListItems(o.Id);
            return list;
        }

        public WhatsAppOrder GetById(long id)
        {
            WhatsAppOrder o = null;
            using (var cmd = _conn.CreateCommand())
            {
                cmd.CommandText = @"
SELECT Id, ChatId, CustomerName, PhoneNumber, Address, RawMessage, Source,
       ReceivedAtUtc, ParserConfidence, Status, LastError, LinkedWaitingBillId, FinalizedAtUtc
FROM WhatsAppOrders WHERE Id = @id;";
                AddP(cmd, "@id", id);
                using (var r = cmd.ExecuteReader())
                    if (r.Read()) o = MapOrder(r);
            }

            // The result is null when no row has this id; items are only queried for an order that
            // was found.
            if (o != null)
                o.Items = ListItems(id);
            return o;
        }

        public List<WhatsAppOrderItem> ListItems(long orderId)
        {
            var list = new List<WhatsAppOrderItem>();
            using (var cmd = _conn.CreateCommand())
            {
                // Ordering by Id returns the items in the order Insert wrote them.
                cmd.CommandText = @"
SELECT Id, OrderId, RawText, MenuId, DisplayName, Quantity, UnitPrice
FROM WhatsAppOrderItems WHERE OrderId = @oid ORDER BY Id;";
                AddP(cmd, "@oid", orderId);
                using (var r = cmd.ExecuteReader())
                    while (r.Read())
                        list.Add(new WhatsAppOrderItem
                        {
                            Id          = r.GetInt64(0),
                            OrderId     = r.GetInt64(1),
                            RawText     = r.IsDBNull(2) ? null : r.GetString(2),
                            MenuId      = r.IsDBNull(3) ? (int?)null : r.GetInt32(3),
                            DisplayName = r.IsDBNull(4) ? null : r.GetString(4),
                            Quantity    = (decimal)r.GetDouble(5),
                            UnitPrice   = r.IsDBNull(6) ? (decimal?)null : (decimal)r.GetDouble(6),
                        });
            }
            return list;
        }

        public void UpdateStatus(long orderId, WhatsAppOrderStatus status,
                                 int? linkedWaitingBillId = null,
                                 string error = null)
        {
            using (var cmd = _conn.CreateCommand())
            {
                // All four columns are always overwritten. Omitting linkedWaitingBillId or error
                // writes NULL over the earlier values, and FinalizedAtUtc is stamped with the
                // current time whatever the status is.
                cmd.CommandText = @"
UPDATE WhatsAppOrders
SET Status = @s, LinkedWaitingBillId = @link, LastError = @err, FinalizedAtUtc = @when
WHERE Id = @id;";
                AddP(cmd, "@s",    (int)status);
                AddP(cmd, "@link", (object)linkedWaitingBillId ?? DBNull.Value);
                AddP(cmd, "@err",  error ?? (object)DBNull.Value);
                AddP(cmd, "@when", DateTime.UtcNow.ToString("O"));
                AddP(cmd, "@id",   orderId);
                // An id that matches no row updates zero rows without raising an error.
                cmd.ExecuteNonQuery();
            }
        }

        public bool ExistsForRecentMessage(string chatId, string rawMessage, TimeSpan window)
        {
            using (var cmd = _conn.CreateCommand())
            {
                // A null chatId or rawMessage binds NULL, and "= NULL" is never true in SQL, so
                // such messages never count as recent duplicates.
                cmd.CommandText = @"
SELECT COUNT(1) FROM WhatsAppOrders
WHERE ChatId = @c AND RawMessage = @r AND ReceivedAtUtc >= @cutoff;";
                AddP(cmd, "@c", chatId ?? (object)DBNull.Value);
                AddP(cmd, "@r", rawMessage ?? (object)DBNull.Value);
                // For example, with a 15-minute window at 12:00 UTC the cutoff is 11:45 UTC in "O"
                // text, and any row received at or after it counts.
                AddP(cmd, "@cutoff", (DateTime.UtcNow - window).ToString("O"));
                return Convert.ToInt64(cmd.ExecuteScalar()) > 0;
            }
        }

        public int CountPending()
        {
            using (var cmd = _conn.CreateCommand())
            {
                // Counts rows whose stored status integer is 0, which is also the schema default
                // for Status.
                cmd.CommandText = "SELECT COUNT(1) FROM WhatsAppOrders WHERE Status = 0";
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        // ───────────────────────── Helpers ─────────────────────────

        private WhatsAppOrder MapOrder(System.Data.IDataReader r)
        {
            // The column ordinals here must match the SELECT lists in ListByStatus and GetById.
            return new WhatsAppOrder
            {
                Id                  = r.GetInt64(0),
                ChatId              = r.IsDBNull(1) ? null : r.GetString(1),
                CustomerName        = r.IsDBNull(2) ? null : r.GetString(2),
                PhoneNumber         = r.IsDBNull(3) ? null : r.GetString(3),
                Address             = r.IsDBNull(4) ? null : r.GetString(4),
                RawMessage          = r.IsDBNull(5) ? null : r.GetString(5),
                Source              = (WhatsAppMode)r.GetInt32(6),
                ReceivedAtUtc       = DateTime.Parse(r.GetString(7), null, System.Globalization.DateTimeStyles.RoundtripKind),
                ParserConfidence    = r.GetInt32(8),
                Status              = (WhatsAppOrderStatus)r.GetInt32(9),
                LastError           = r.IsDBNull(10) ? null : r.GetString(10),
                LinkedWaitingBillId = r.IsDBNull(11) ? (int?)null : r.GetInt32(11),
                FinalizedAtUtc      = r.IsDBNull(12) ? (DateTime?)null : DateTime.Parse(r.GetString(12), null, System.Globalization.DateTimeStyles.RoundtripKind),
            };
        }

        private static void AddP(SQLiteCommand cmd, string name, object value)
        {
            var p = cmd.CreateParameter();
            p.ParameterName = name;
            // Converting null to DBNull here lets callers pass null references directly.
            p.Value = value ?? DBNull.Value;
            cmd.Parameters.Add(p);
        }

        public void Dispose()
        {
            // Close and Dispose are guarded separately, so an exception from one is swallowed and
            // the other still runs.
            try { _conn?.Close(); } catch { }
            try { _conn?.Dispose(); } catch { }
        }
    }
}
