/*
 * These tests check the program's database backup and staged restore, the pruning of dated
 * backups, the welcome wizard's starter replies and the preference selectors, all against real
 * files on disk. Each test wraps its work in Restore, which records the listed files and folder
 * contents first and puts them back on dispose. Scalar does raw SQL reads and writes, and
 * PutProgramDatabase places an EF-built database where DbSafeCopy looks. The preference test
 * clears the selectors' static caches with ForgetCaches, so that each read comes from the file.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using QuateFen.Helper;
using QuateFen.Model;
using QuateFen.Windows;
using Xunit;

namespace QuateFen.Tests
{
    /// <summary>
    /// Backup and restore, the starter replies of the welcome wizard, and the preference files.
    /// EF keeps QuateFen.db in the current directory (the fixture's temporary one), while
    /// DbSafeCopy and BackUps work on QuateFen.db and Backups\ in the program's folder; these tests
    /// put a program database there and leave that folder as they found it.
    /// </summary>
    [Collection("QuateFen.db")]
    public class BackupAndPreferenceTests
    {
        private static readonly string AppDir = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string LiveDb = Path.Combine(AppDir, "QuateFen.db");
        private static readonly string BackupsDir = Path.Combine(AppDir, "Backups");

        /// <summary>Puts files back as they were and removes what was added to the folders.</summary>
        private sealed class Restore : IDisposable
        {
            /// <summary>
            /// _files maps each path to its bytes at construction, or to null when the file did not
            /// exist. _folders maps each folder to its file list at that time, or to null when the
            /// folder was missing.
            /// </summary>
            private readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();
            private readonly Dictionary<string, string[]> _folders = new Dictionary<string, string[]>();

            public Restore(string[] files, params string[] folders)
            {
                foreach (string f in files) _files[f] = File.Exists(f) ? File.ReadAllBytes(f) : null;
                foreach (string d in folders) _folders[d] = Directory.Exists(d) ? Directory.GetFiles(d) : null;
            }

            /// <summary>
            /// Saved files are rewritten and files that did not exist before are deleted. In each
            /// folder still present, files missing from the snapshot are deleted, and the folder
            /// itself is removed only if it did not exist before and is now empty. Files already in
            /// a folder are left as they are, not rolled back.
            /// </summary>
            public void Dispose()
            {
                foreach (var f in _files)
                {
                    if (f.Value != null) File.WriteAllBytes(f.Key, f.Value);
                    else if (File.Exists(f.Key)) File.Delete(f.Key);
                }
                foreach (var d in _folders.Where(d => Directory.Exists(d.Key)))
                {
                    foreach (string added in Directory.GetFiles(d.Key).Except(d.Value ?? new string[0])) File.Delete(added);
                    if (d.Value == null && !Directory.EnumerateFileSystemEntries(d.Key).Any()) Directory.Delete(d.Key);
                }
            }
        }

        /// <summary>
        /// A connection is opened and disposed for each statement, so nothing stays open between
        /// the steps of a test. SQLite creates a path that does not exist yet, which is how
        /// foreign.db is made.
        /// </summary>
        private static object Scalar(string path, string sql)
        {
            using (var conn = new SQLiteConnection("Data Source=" + path + ";"))
            {
                conn.Open();
                using (var cmd = new SQLiteCommand(sql, conn)) return cmd.ExecuteScalar();
            }
        }

        /// <summary>The program's own database (EF's, in the current directory), copied to where DbSafeCopy looks.</summary>
        private static void PutProgramDatabase(string marker)
        {
            // EF writes this store into QuateFen.db in the current directory. The copy then has
            // the program's tables plus one row that can be found by its marker.
            using (var db = new MatrixEntities())
            {
                db.Stores.Add(new Store { Name = marker });
                db.SaveChanges();
            }
            using (var from = new SQLiteConnection("Data Source=QuateFen.db;"))
            using (var to = new SQLiteConnection("Data Source=" + LiveDb + ";"))
            {
                from.Open();
                to.Open();
                // A page count of -1 copies every page in one step, so the copy is a whole,
                // consistent database rather than a raw file copy.
                from.BackupDatabase(to, "main", "main", -1, null, 0);
            }
        }

        [SqliteFact]
        public void DbSafeCopy_BacksUpTheLiveDatabase_AppliesAStagedRestore_AndRefusesAForeignFile()
        {
            string pending = Path.Combine(AppDir, DbSafeCopy.PendingName);
            string backup = Path.Combine(Environment.CurrentDirectory, "backup.db");
            // The GUID makes the marker unique, so the counts below see only this run's row.
            string marker = "مخزن " + Guid.NewGuid().ToString("N");
            // Opening a WAL-mode file read-only (IsValidMatrixDb) leaves its -wal and -shm behind.
            using (new Restore(new[] { LiveDb, LiveDb + "-wal", LiveDb + "-shm", pending, pending + "-wal", pending + "-shm" }, BackupsDir))
            {
                PutProgramDatabase(marker);
                Assert.True(DbSafeCopy.BackupTo(backup, out string error), error);
                Assert.True(DbSafeCopy.IsValidMatrixDb(backup, out string reason), reason);

                // The marker row in the live database is renamed after the backup. The count of 1
                // after ApplyPendingRestore can then only come from the restored backup.
                Scalar(LiveDb, "UPDATE Stores SET Name = 'بعد النسخة' WHERE Name = '" + marker + "'");
                Assert.True(DbSafeCopy.StageRestore(backup, out error), error);
                Assert.True(File.Exists(pending));
                // This count is taken before applying, so safety copies left by earlier runs are
                // allowed for and the check below expects exactly one more.
                int safetyCopies = Directory.Exists(BackupsDir) ? Directory.GetFiles(BackupsDir, "QuateFen_before-restore_*.db").Length : 0;

                Assert.Equal("APPLIED", DbSafeCopy.ApplyPendingRestore());
                Assert.False(File.Exists(pending));
                Assert.Equal(1L, Scalar(LiveDb, "SELECT COUNT(*) FROM Stores WHERE Name = '" + marker + "'"));
                Assert.Equal(safetyCopies + 1, Directory.GetFiles(BackupsDir, "QuateFen_before-restore_*.db").Length);
                // With nothing staged, a second call returns null.
                Assert.Null(DbSafeCopy.ApplyPendingRestore());

                // A sound SQLite file without the program's tables. Under Mono the refusal's text
                // comes through Loc, which needs WPF; StageRestore reports that failure as its
                // error, so only the outcome is checked.
                string foreign = Path.Combine(Environment.CurrentDirectory, "foreign.db");
                Scalar(foreign, "CREATE TABLE Notes (Id INTEGER PRIMARY KEY, Text TEXT)");
                // This shows the file is a non-empty SQLite database, so the refusal below rests
                // on its missing tables.
                Assert.True(new FileInfo(foreign).Length >= 4096);
                Assert.False(DbSafeCopy.StageRestore(foreign, out error));
                Assert.False(File.Exists(pending));
            }
        }

        [SqliteFact]
        public void BackUps_KeepsTheNewestCopyOfEachOfThirtyDays_AndPrunesTheOldest()
        {
            using (new Restore(new[] { LiveDb }, BackupsDir))
            {
                // There is one noon copy for each of 31 days of one month, plus a second, earlier
                // copy of one of those days.
                File.WriteAllBytes(LiveDb, new byte[8192]);
                Directory.CreateDirectory(BackupsDir);
                for (int day = 1; day <= 31; day++)
                    File.WriteAllBytes(Path.Combine(BackupsDir, "QuateFen_2020-01-" + day.ToString("00") + "_12-00-00.db"), new byte[8192]);
                File.WriteAllBytes(Path.Combine(BackupsDir, "QuateFen_2020-01-20_08-00-00.db"), new byte[8192]);

                // BackUps is internal to the program.
                typeof(My).Assembly.GetType("QuateFen.BackUps").GetMethod("BackupDB").Invoke(null, new object[] { "QuateFen.db" });

                string[] left = Directory.GetFiles(BackupsDir, "QuateFen_*.db").Select(Path.GetFileName).ToArray();
                string today = "QuateFen_" + DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "_";
                Assert.Contains(left, n => n.StartsWith(today));
                // Worked case: today's new copy plus 31 old days makes 32 days. Keeping 30 drops
                // the two oldest days, leaving 29 old ones. The day with two copies keeps only its
                // newest, the noon one.
                Assert.Equal(29, left.Count(n => n.StartsWith("QuateFen_2020-01-")));
                Assert.Contains("QuateFen_2020-01-03_12-00-00.db", left);
                Assert.DoesNotContain("QuateFen_2020-01-02_12-00-00.db", left);
                Assert.DoesNotContain("QuateFen_2020-01-01_12-00-00.db", left);
                Assert.DoesNotContain("QuateFen_2020-01-20_08-00-00.db", left);
            }
        }

        [SqliteFact]
        public void StarterReplies_LandInTheBotDatabase_AndALaterRunAddsNoDuplicates()
        {
            string botDb = Path.Combine(AppDir, "WhatsAppBot.db");
            using (new Restore(new[] { botDb }))
            {
                // The bot database is deleted first, so the first pass starts with no earlier
                // replies. Restore puts the file back afterwards.
                if (File.Exists(botDb)) File.Delete(botDb);
                var db = new DatabaseHelper();

                // WelcomeWizard.ApplyAll's starter step (the window itself needs WPF).
                int Apply(out int skipped)
                {
                    var existing = db.GetAllCustomReplies();
                    int added = 0;
                    skipped = 0;
                    foreach (var reply in RestaurantStarterPack.Build("مطعم التجربة", "0100", "شارع النيل"))
                    {
                        if (existing.Any(r => r.Keyword == reply.Keyword)) { skipped++; continue; }
                        if (db.AddCustomReply(reply) > 0) added++;
                    }
                    return added;
                }

                int first = Apply(out int skippedFirst);
                Assert.True(first > 0);
                // On the first pass every keyword is either added or skipped, so the two counts
                // sum to the pack's size.
                Assert.Equal(RestaurantStarterPack.KeywordsList().Length, first + skippedFirst);
                var replies = db.GetAllCustomReplies();
                Assert.All(RestaurantStarterPack.KeywordsList(), k => Assert.Contains(replies, r => r.Keyword == k));
                // The reply for this keyword carries the phone number that was passed to Build.
                Assert.Contains("0100", replies.Single(r => r.Keyword == "شكوى").TextContent);

                // The second pass finds every keyword already stored, so it adds none, skips all
                // of them, and leaves the row count unchanged.
                Assert.Equal(0, Apply(out int skippedSecond));
                Assert.Equal(RestaurantStarterPack.KeywordsList().Length, skippedSecond);
                Assert.Equal(replies.Count, db.GetAllCustomReplies().Count);
            }
        }

        /// <summary>A new run starts with an empty cache, so the next read comes from the file.</summary>
        private static void ForgetCaches()
        {
            // The private static _cache field of each selector is set to null by reflection. The
            // field name is fixed here, so it must match in all four selectors.
            foreach (Type selector in new[] { typeof(SessionTimeoutSelector), typeof(StartupLoadWindowSelector), typeof(LowStockAlertSelector), typeof(ThemePaletteSelector) })
                selector.GetField("_cache", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        private static string[] PreferenceFiles()
        {
            // The preference files live under local application data, not the program folder. The
            // order matters, because the test writes files[0] to files[3] as timeout, load window,
            // alert mode and palette.
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QuateFen");
            return new[] { "session_timeout_minutes.txt", "startup_load_months.txt", "low_stock_alert_mode.txt", "theme_palette.txt" }
                .Select(n => Path.Combine(dir, n)).ToArray();
        }

        [Fact]
        public void PreferenceSelectors_KeepAChoiceBetweenRuns_AndFallBackToTheirDefaultOnABadFile()
        {
            string[] files = PreferenceFiles();
            using (new Restore(files))
            {
                // The finally clears the caches again, so values read from the test's files do not
                // carry into other tests once Restore has put the files back.
                try
                {
                    // Set writes each choice to its file, and clearing the caches afterwards makes
                    // the reads below come from disk, as in a new run.
                    SessionTimeoutSelector.Set(45);
                    StartupLoadWindowSelector.Set(6);
                    LowStockAlertSelector.Set(LowStockAlertSelector.AlertFrequency.OncePerDay);
                    ThemePaletteSelector.Set(ThemePalette.TealOcean);
                    Assert.All(files, f => Assert.True(File.Exists(f), f));
                    ForgetCaches();
                    Assert.Equal(45, SessionTimeoutSelector.Minutes);
                    Assert.Equal(6, StartupLoadWindowSelector.Months);
                    Assert.Equal(LowStockAlertSelector.AlertFrequency.OncePerDay, LowStockAlertSelector.Current);
                    Assert.Equal(ThemePalette.TealOcean, ThemePaletteSelector.Current);

                    // These are contents the selectors reject: 2000 minutes, 2 months, alert mode
                    // 7 and a palette name that is not one of the enum values. Each selector then
                    // falls back to its default: 0, 0, EveryOpen and Classic.
                    File.WriteAllText(files[0], "2000");
                    File.WriteAllText(files[1], "2");
                    File.WriteAllText(files[2], "7");
                    File.WriteAllText(files[3], "أزرق");
                    ForgetCaches();
                    Assert.Equal(0, SessionTimeoutSelector.Minutes);
                    Assert.Equal(0, StartupLoadWindowSelector.Months);
                    Assert.Equal(LowStockAlertSelector.AlertFrequency.EveryOpen, LowStockAlertSelector.Current);
                    Assert.Equal(ThemePalette.Classic, ThemePaletteSelector.Current);
                }
                finally { ForgetCaches(); }
            }
        }
    }
}
