/*
 * Copies a database file from the application directory into a Backups subfolder under a
 * timestamped name, then thins out older copies of that file. BackupDB builds the new name, copies
 * only when the source exists, and passes the base name and extension to Prune. Prune keeps the
 * newest copy of each of the latest 30 days plus the 5 newest overall, and deletes the rest. Every
 * failure in both methods is swallowed, so a backup or a prune can fail with no visible sign.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;


namespace QuateFen
{
    class BackUps
    {
        static string appDir = AppDomain.CurrentDomain.BaseDirectory;
        static string backupDir = Path.Combine(appDir, "Backups");

        public static void BackupDB(string srcFilename)
        {
            try
            {
                if (!Directory.Exists(backupDir))
                {
                    Directory.CreateDirectory(backupDir);
                }

                // Uses the invariant culture and the same pattern that Prune parses, so Prune can
                // read these names back. For example, data.db saved at 14:05:09 becomes
                // data_<yyyy-MM-dd>_14-05-09.db.
                string timestamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss", CultureInfo.InvariantCulture);

                string fileNameWithoutExt = Path.GetFileNameWithoutExtension(srcFilename);
                string extension = Path.GetExtension(srcFilename);
                string newFilename = fileNameWithoutExt + "_" + timestamp + extension;

                string srcFilePath = Path.Combine(appDir, srcFilename);
                string destFilePath = Path.Combine(backupDir, newFilename);

                if (File.Exists(srcFilePath))
                {
                    // Helper.DbSafeCopy.Checkpoint runs before the copy. Prune runs only after
                    // File.Copy succeeds, because an exception from the copy skips it.
                    Helper.DbSafeCopy.Checkpoint();
                    File.Copy(srcFilePath, destFilePath, true);
                    Prune(fileNameWithoutExt, extension);
                }
            }
            catch (Exception)
            {
            }
        }

        private static void Prune(string fileNameWithoutExt, string extension,
                                  int keepDays = 30, int minKeep = 5)
        {
            try
            {
                if (!Directory.Exists(backupDir)) return;
                // Files that match this pattern but whose suffix is not a parseable timestamp are
                // left out of the list, so they are never deleted.
                string[] all = Directory.GetFiles(backupDir, fileNameWithoutExt + "_*" + extension);
                if (all.Length <= minKeep) return;

                var parsed = new List<Tuple<DateTime, string>>();
                string prefix = fileNameWithoutExt + "_";
                foreach (string f in all)
                {
                    string noExt = Path.GetFileNameWithoutExtension(f);
                    if (noExt.Length <= prefix.Length) continue;
                    string stamp = noExt.Substring(prefix.Length);
                    DateTime ts;
                    if (DateTime.TryParseExact(stamp, "yyyy-MM-dd_HH-mm-ss", CultureInfo.InvariantCulture,
                                               DateTimeStyles.None, out ts))
                    {
                        parsed.Add(Tuple.Create(ts, f));
                    }
                }

                if (parsed.Count <= minKeep) return;

                parsed.Sort((a, b) => b.Item1.CompareTo(a.Item1));

                var keep = new HashSet<string>();
                var daysKept = new HashSet<string>();
                foreach (var entry in parsed)
                {
                    string day = entry.Item1.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    if (daysKept.Count < keepDays || daysKept.Contains(day))
                    {
                        // The list is sorted newest first, so daysKept.Add returns true only for
                        // the newest entry of each day. This keeps one file per day for up to
                        // keepDays distinct days. Older files from a day that is already counted
                        // are not kept by this rule.
                        if (daysKept.Add(day)) keep.Add(entry.Item2);
                    }
                }

                for (int i = 0; i < parsed.Count && i < minKeep; i++)
                    keep.Add(parsed[i].Item2);

                long newestSize = 0;
                long maxSize = 0;
                try
                {
                    newestSize = new FileInfo(parsed[0].Item2).Length;
                    foreach (var entry in parsed)
                    {
                        long sz = new FileInfo(entry.Item2).Length;
                        if (sz > maxSize) maxSize = sz;
                    }
                }
                catch { }
                // Deletion is skipped when the newest backup is under three quarters of the
                // largest one. For example, a largest size of 1000 and a newest size of 700 gives
                // 700 < 750, so nothing is removed. If reading sizes fails before any size is
                // read, both values stay 0 and pruning goes ahead.
                if (maxSize > 0 && newestSize > 0 && newestSize < maxSize * 3 / 4) return;

                foreach (var entry in parsed)
                {
                    if (keep.Contains(entry.Item2)) continue;
                    try { File.Delete(entry.Item2); } catch { }
                }
            }
            catch
            {
            }
        }
    }

}
