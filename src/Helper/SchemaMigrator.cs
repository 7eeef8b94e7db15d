/*
 * Brings an existing SQLite database up to the current schema by adding missing columns and tables
 * in place. EnsureColumns opens the Entity Framework connection and runs each step in turn. Every
 * step catches its own failure and records it through Fail, so one failed step does not stop the
 * others. Fail keeps the latest message in LastFailure for ErrorLog.StartupFailureMessage and
 * writes it to the log.
 */
using System;
using System.Data;
using System.Data.SQLite;
using QuateFen.Model;

namespace QuateFen.Helper
{
    
    public static class SchemaMigrator
    {
        
        /// <summary>
        /// Applied only to write commands (UPDATE, CREATE, ALTER); the read queries keep the
        /// default timeout.
        /// </summary>
        private const int WriteTimeoutSeconds = 5;

        
        /// <summary>
        /// Safe to run on every start: each step checks first or uses IF NOT EXISTS, so a second
        /// run changes nothing. Opens the connection only if it is closed.
        /// </summary>
        public static void EnsureColumns(MatrixEntities db)
        {
            SQLiteConnection conn = null;
            try
            {
                conn = (SQLiteConnection)db.Database.Connection;
                if (conn.State != ConnectionState.Open) conn.Open();

                // تتبع تعديل الفاتورة (الكاشير يعدّل، والمدير يراقب).
                EnsureColumn(conn, "BillChanges", "EditedBy", "TEXT NULL");

                // مهلة الجلسة بالحضور — آخر نشاط للمستخدم حتى يُفرّق سطح المكتب بين
                // مستخدم يعمل على جهاز و«جلسة يتيمة» أُغلق سطح مكتبه بلا تسجيل خروج.
                EnsureColumn(conn, "Accountants", "SessionExpiry", "DATETIME NULL");

                // إنشاء جدول طابعات المجموعات إن لم يكن موجوداً
                EnsureTable(conn, "GroupPrinters",
                    "[ID] INTEGER PRIMARY KEY, [Group_ID] int NOT NULL, [PrinterName] nvarchar, [Copies] int NOT NULL DEFAULT 0, [Deleted] bit NOT NULL DEFAULT 0");

                // دقة النافذة المختارة في صفحة الإعدادات — تحكم حجم البرنامج والخطوط
                // على كل أجهزة العميل ليصبح الشكل موحداً.
                EnsureColumn(conn, "Configs", "TargetResolution", "TEXT NULL");

            
                EnsureColumn(conn, "Configs", "BusinessType", "TEXT NULL");

                
                EnsureOwnerIsAdmin(conn);
                
                EnsureColumn(conn, "Product_Log", "BalanceBefore", "decimal NULL");
                EnsureColumn(conn, "Product_Log", "BalanceAfter", "decimal NULL");
            }
            catch (Exception ex)
            {
                // Reached only by failures outside the individual steps, such as the connection
                // cast or Open.
                Fail("EnsureColumns", ex);
            }
        }

        
        /// <summary>
        /// Holds only the most recent failure; each Fail overwrites it, and a run without failures
        /// leaves the earlier value.
        /// </summary>
        public static string LastFailure { get; private set; }

        private static void Fail(string what, Exception ex)
        {
            try { LastFailure = ex.GetType().Name + ": " + ex.Message; } catch { }
            try { ErrorLog.Write("SchemaMigrator", what + ": " + ex.GetType().Name + ": " + ex.Message); } catch { }
        }

        
        /// <summary>
        /// Gives the owner role only to accounts whose TypeU is null or blank; a row with any role
        /// already set is never changed. An empty table is skipped.
        /// </summary>
        private static void EnsureOwnerIsAdmin(SQLiteConnection conn)
        {
            try
            {
                long total;
                using (SQLiteCommand c = conn.CreateCommand())
                {
                    c.CommandText = "SELECT COUNT(*) FROM Accountants;";
                    total = Convert.ToInt64(c.ExecuteScalar());
                }
                
                if (total == 0) return;

                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    // مهلة ٥ث فقط — الترحيل لا يجوز أن يجمّد تسجيل الدخول إذا العميل
                    // في نسخة أحدث يحمل قفلاً لحظياً على الملف المشترك.
                    cmd.CommandTimeout = WriteTimeoutSeconds;
                    cmd.CommandText =
                        "UPDATE Accountants SET TypeU = 'مدير' " +
                        "WHERE (TypeU IS NULL OR TRIM(TypeU) = '') " +
                        "  AND (TRIM(Username) IN ('مدير','admin','Admin') OR @total = 1);";
                    cmd.Parameters.AddWithValue("@total", total);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex) { Fail("EnsureOwnerIsAdmin", ex); }
        }

        
        /// <summary>
        /// An existing table is left as it is, even if its columns differ from columnsDdl.
        /// </summary>
        private static void EnsureTable(SQLiteConnection conn, string table, string columnsDdl)
        {
            try
            {
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandTimeout = WriteTimeoutSeconds;
                    cmd.CommandText = $"CREATE TABLE IF NOT EXISTS \"{table}\" ({columnsDdl});";
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex) { Fail("EnsureTable " + table, ex); }
        }

        private static void EnsureColumn(SQLiteConnection conn, string table, string column, string sqlType)
        {
            try
            {
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    // table_info returns one row per column. For a table that does not exist it
                    // returns no rows, so the ALTER below then fails and is recorded by Fail.
                    cmd.CommandText = $"PRAGMA table_info({table});";
                    using (var rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            // Case-insensitive, matching SQLite's own handling of column names, so
                            // "editedby" counts as present.
                            if (string.Equals(Convert.ToString(rdr["name"]), column,
                                StringComparison.OrdinalIgnoreCase))
                                return; // العمود موجود — NOOP
                        }
                    }
                }

                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    
                    cmd.CommandTimeout = WriteTimeoutSeconds;
                    // Table and column are placed directly into the SQL and not passed as
                    // parameters, so callers must pass fixed identifiers.
                    cmd.CommandText = $"ALTER TABLE {table} ADD COLUMN {column} {sqlType};";
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex) { Fail("EnsureColumn " + table + "." + column, ex); }
        }
    }
}
