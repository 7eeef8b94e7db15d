/*
 * Backs up and restores the application's SQLite database file, which sits in the executable's
 * base directory. A restore takes two steps: StageRestore copies a checked source into a pending
 * file beside the database, and ApplyPendingRestore later swaps that file in over the active one.
 * Each copy is verified with IsValidMatrixDb, which requires a minimum size, a passing integrity
 * check and four expected tables. Checkpoint flushes the write-ahead log into the main file so
 * that a plain file copy includes recent writes.
 */
using System;
using System.Data.SQLite;
using System.Globalization;
using System.IO;

namespace QuateFen.Helper
{
    public static class DbSafeCopy
    {
        /// <summary>
        /// ApplyPendingRestore looks for a file with this name in the base directory to decide
        /// whether a restore is waiting.
        /// </summary>
        public const string PendingName = "QuateFen.restore-pending.db";

        private static string BaseDir => AppDomain.CurrentDomain.BaseDirectory;

        public static bool Checkpoint()
        {
            try
            {
                var conn = My.Entities?.Database.Connection as SQLiteConnection;
                if (conn == null || conn.State != System.Data.ConnectionState.Open)
                    return false;
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "PRAGMA wal_checkpoint(TRUNCATE);";
                    cmd.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception) { return false; }
        }

        public static bool IsValidMatrixDb(string path, out string reason)
        {
            reason = null;
            try
            {
                if (!File.Exists(path)) { reason = Loc.T("Ui.DbSafeCopy.FileNotFound"); return false; }
                var fi = new FileInfo(path);
                // Files under 4096 bytes are rejected before any connection is attempted.
                if (fi.Length < 4096) { reason = Loc.T("Ui.DbSafeCopy.FileTooSmall"); return false; }

                // The candidate file is opened read-only, so checking it cannot alter it.
                var csb = new SQLiteConnectionStringBuilder { DataSource = path, Version = 3, ReadOnly = true };
                using (var conn = new SQLiteConnection(csb.ToString()))
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "PRAGMA integrity_check;";
                        string ic = Convert.ToString(cmd.ExecuteScalar());
                        // integrity_check returns the single row "ok" when it finds no problems;
                        // otherwise the text it returns is placed in the reason.
                        if (!string.Equals(ic, "ok", StringComparison.OrdinalIgnoreCase))
                        { reason = Loc.F("Ui.DbSafeCopy.IntegrityCheckFailed", ic); return false; }

                        cmd.CommandText =
                            "SELECT COUNT(*) FROM sqlite_master WHERE type='table' " +
                            "AND name IN ('Bills','BillItems','Accountants','Shifts');";
                        long n = Convert.ToInt64(cmd.ExecuteScalar());
                        // The IN list names four distinct tables, so a count below four means at
                        // least one of them is missing.
                        if (n < 4)
                        { reason = Loc.T("Ui.DbSafeCopy.NotTorvirelDb"); return false; }
                    }
                }
                return true;
            }
            catch (Exception ex) { reason = Loc.F("Ui.DbSafeCopy.ReadFailed", ex.Message); return false; }
        }

        public static bool BackupTo(string destPath, out string error)
        {
            error = null;
            string active = Path.Combine(BaseDir, "QuateFen.db");
            try
            {
                if (!File.Exists(active)) { error = Loc.T("Ui.DbSafeCopy.DbFileNotFound"); return false; }
                // Checkpoint's result is ignored; if it cannot run, the copy still goes ahead
                // using the main file alone.
                Checkpoint();
                File.Copy(active, destPath, true);
                // The written destination is checked again, so a backup is reported as successful
                // only if the copy itself passes.
                if (!IsValidMatrixDb(destPath, out string reason))
                { error = Loc.F("Ui.DbSafeCopy.WrittenCopyFailedCheck", reason); return false; }
                return true;
            }
            catch (Exception ex) { error = ex.Message; return false; }
        }

        public static bool StageRestore(string sourcePath, out string error)
        {
            error = null;
            try
            {
                // The source is checked first, so an invalid file never overwrites an existing
                // pending restore.
                if (!IsValidMatrixDb(sourcePath, out string reason))
                { error = reason; return false; }

                string pending = Path.Combine(BaseDir, PendingName);
                File.Copy(sourcePath, pending, true);
                // A staged copy that fails the check is deleted, so ApplyPendingRestore will not
                // pick it up.
                if (!IsValidMatrixDb(pending, out reason))
                {
                    try { File.Delete(pending); } catch { }
                    error = Loc.F("Ui.DbSafeCopy.StagingFailed", reason);
                    return false;
                }
                return true;
            }
            catch (Exception ex) { error = ex.Message; return false; }
        }

        /// <summary>
        /// Returns null when nothing is pending. Otherwise it returns a status string starting with
        /// REJECTED, APPLIED, APPLIED-BUT-UNVERIFIED or FAILED, which callers can branch on.
        /// </summary>
        public static string ApplyPendingRestore()
        {
            string pending = Path.Combine(BaseDir, PendingName);
            try
            {
                if (!File.Exists(pending)) return null;
                string active = Path.Combine(BaseDir, "QuateFen.db");
                if (!IsValidMatrixDb(pending, out string reason))
                {
                    try { File.Delete(pending); } catch { }
                    return "REJECTED: " + reason;
                }

                try
                {
                    // A timestamped snapshot of the current database goes into a Backups folder
                    // first. Any failure here is swallowed so that it does not stop the restore.
                    if (File.Exists(active))
                    {
                        string stamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss", CultureInfo.InvariantCulture);
                        string dir = Path.Combine(BaseDir, "Backups");
                        if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
                        File.Copy(active, Path.Combine(dir, "QuateFen_before-restore_" + stamp + ".db"), true);
                    }
                }
                catch (Exception) { }

                // Leftover WAL, shared-memory and journal files belong to the old database;
                // removing them keeps SQLite from applying them to the restored file.
                foreach (string extra in new[] { active + "-wal", active + "-shm", active + "-journal" })
                {
                    try { if (File.Exists(extra)) File.Delete(extra); } catch { }
                }

                File.Copy(pending, active, true);
                // The pending file is deleted only after the copy succeeds, so if the copy throws
                // it stays in place for another attempt.
                File.Delete(pending);

                if (!IsValidMatrixDb(active, out reason))
                    return "APPLIED-BUT-UNVERIFIED: " + reason;
                return "APPLIED";
            }
            catch (Exception ex) { return "FAILED: " + ex.Message; }
        }
    }
}
