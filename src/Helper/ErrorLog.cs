/*
 * Writes errors to a rotating UTF-8 log beside the executable and turns failures into messages for
 * the user. Both Write overloads funnel into Append, which serializes writers with a lock and
 * keeps at most one older file. The exception overload adds context: version, user, shift and
 * active window. ShowFriendly shows one message box at a time. StartupFailureMessage classifies a
 * startup exception, together with SchemaMigrator.LastFailure, by keywords.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace QuateFen.Helper
{
    
    public static class ErrorLog
    {
        /// <summary>
        /// 2 * 1024 * 1024 = 2,097,152 bytes; a log larger than this is rotated before the next
        /// write.
        /// </summary>
        private const long MaxBytes = 2 * 1024 * 1024;
        private static readonly object _lock = new object();
        /// <summary>
        /// 0 while no error box is open, 1 while one is; changed only through Interlocked so two
        /// threads cannot both open a box.
        /// </summary>
        private static int _boxShowing;

        
        public static string LogPath
        {
            get
            {
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs", "errors.log");
            }
        }

        
        /// <summary>
        /// Entry layout: one header line with timestamp, source, version, user, shift and window,
        /// then the full exception text, then an 80-dash separator. Any failure, including a failed
        /// file write, is swallowed so logging never throws into the caller.
        /// </summary>
        public static void Write(Exception ex, string source)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                sb.Append("  [").Append(source ?? "?").Append("]");
                sb.Append("  v").Append(SafeVersion());
                sb.Append("  user=").Append(SafeUser());
                sb.Append("  shift=").Append(SafeShift());
                sb.Append("  window=").Append(SafeWindow());
                sb.AppendLine();
                sb.AppendLine(Describe(ex));
                sb.AppendLine(new string('-', 80));

                Append(sb.ToString());
            }
            catch (Exception)
            {
                
            }
        }

        
        /// <summary>
        /// Single-line variant with no context fields; the message is written as given and can
        /// itself span lines.
        /// </summary>
        public static void Write(string source, string message)
        {
            try { Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "  [" + (source ?? "?") + "]  " + message + Environment.NewLine); }
            catch (Exception) { }
        }

        
        public static void ShowFriendly(Exception ex)
        {
            // حماية من العواصف: خطأ في الرسم يحدث كل ثانية يولّد نافذة فوق نافذة.
            if (Interlocked.CompareExchange(ref _boxShowing, 1, 0) != 0) return;
            try
            {
                Exception inner = ex;
                while (inner != null && inner.InnerException != null) inner = inner.InnerException;
                MessageBox.Show(Loc.F("Msg.ErrorLog.Unexpected", inner == null ? "Unknown" : inner.GetType().Name),
                    Loc.T("Common.Error"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception) { }
            finally { Interlocked.Exchange(ref _boxShowing, 0); }
        }

        
        public static string StartupFailureMessage(Exception ex)
        {
            // نحلّل نص الخطأ كله (بما فيه الداخلي) بحثاً عن السبب.
            string all = "";
            // Every level's type name and message are joined, so a keyword found at any depth
            // counts.
            for (Exception e = ex; e != null; e = e.InnerException) all += " " + e.GetType().Name + " " + e.Message;
            try { all += " " + SchemaMigrator.LastFailure; } catch { }
            all = all.ToLowerInvariant();

            string what;
            // Branches are tested in order and the first match wins. For example "database or disk
            // is full" contains neither "locked" nor "busy" nor the read-only words, so it falls
            // to the disk branch because it has both "disk" and "full".
            if (all.Contains("locked") || all.Contains("busy"))
            {
                what = "قاعدة البيانات مستخدمة حالياً من نسخة أخرى من البرنامج أو من برنامج آخر.\n" +
                       "أغلق أي نسخة مفتوحة من البرنامج (أو أعد تشغيل الجهاز) ثم افتح البرنامج مرة أخرى.";
            }
            else if (all.Contains("readonly") || all.Contains("read-only") || all.Contains("read only")
                     || all.Contains("unauthorizedaccess") || all.Contains("access to the path"))
            {
                what = "البرنامج لا يستطيع الكتابة في ملف قاعدة البيانات (QuateFen.db).\n" +
                       "تأكد أن الملف ليس «للقراءة فقط» وأن البرنامج يعمل بصلاحيات كافية على مجلده.";
            }
            else if (all.Contains("no such column") || all.Contains("no such table"))
            {
                what = "تعذر تحديث قاعدة البيانات إلى الإصدار الجديد.\n" +
                       "غالباً الملف مقفول أو للقراءة فقط أثناء التحديث. أغلق البرنامج وأعد فتحه، ولو تكرر تواصل مع الدعم الفني.";
            }
            else if (all.Contains("malformed") || all.Contains("not a database") || all.Contains("corrupt"))
            {
                what = "ملف قاعدة البيانات تالف أو غير صالح.\n" +
                       "لا تحذف الملف — تواصل مع الدعم الفني لاستعادة آخر نسخة احتياطية من مجلد Backups.";
            }
            else if (all.Contains("disk") && (all.Contains("full") || all.Contains("space")))
            {
                what = "مساحة القرص ممتلئة ولا يمكن تشغيل قاعدة البيانات.\n" +
                       "وفّر مساحة على القرص ثم افتح البرنامج مرة أخرى.";
            }
            else
            {
                what = "حدث خطأ أثناء تشغيل البرنامج.";
            }
            // Every result, including the generic fallback, ends by pointing the user to the log
            // file.
            return what + "\n\nتفاصيل الخطأ محفوظة في ملف: logs\\errors.log";
        }

        private static void Append(string text)
        {
            // The lock covers rotation and append together, so no thread appends while another
            // renames the file. Separate processes are not covered.
            lock (_lock)
            {
                string path = LogPath;
                Directory.CreateDirectory(Path.GetDirectoryName(path));

                
                try
                {
                    FileInfo fi = new FileInfo(path);
                    // Rotation: the current log becomes errors.1.log, replacing any earlier one,
                    // and the append then creates a fresh errors.log.
                    if (fi.Exists && fi.Length > MaxBytes)
                    {
                        string old = Path.Combine(fi.DirectoryName, "errors.1.log");
                        if (File.Exists(old)) File.Delete(old);
                        File.Move(path, old);
                    }
                }
                catch (Exception)
                {
                    // لو ما قدر يدوّر الملف، نكمل الإضافة في نفس الملف عادي.
                }

                // Exceptions here propagate to the Write callers, which swallow them.
                File.AppendAllText(path, text, Encoding.UTF8);
            }
        }

        private static string Describe(Exception ex)
        {
            // Only the top-level exception is checked for validation errors; inner exceptions
            // appear only through ToString.
            if (ex == null) return "(null exception)";

            StringBuilder sb = new StringBuilder();
            sb.Append(ex.ToString());

            try
            {
                System.Data.Entity.Validation.DbEntityValidationException valEx =
                    ex as System.Data.Entity.Validation.DbEntityValidationException;
                if (valEx != null)
                {
                    foreach (System.Data.Entity.Validation.DbEntityValidationResult entityResult in valEx.EntityValidationErrors)
                    {
                        foreach (System.Data.Entity.Validation.DbValidationError err in entityResult.ValidationErrors)
                        {
                            // One line per failing property, e.g. "  validation: Product.Name ->
                            // message".
                            sb.AppendLine().Append("  validation: ")
                              .Append(entityResult.Entry.Entity.GetType().Name)
                              .Append(".").Append(err.PropertyName)
                              .Append(" -> ").Append(err.ErrorMessage);
                        }
                    }
                }
            }
            catch
            {
            }

            return sb.ToString();
        }

        private static string SafeVersion()
        {
            try
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch { return "?"; }
        }

        private static string SafeUser()
        {
            try { return My.Account == null ? "-" : My.Account.Username; }
            catch { return "?"; }
        }

        private static string SafeShift()
        {
            try { return My.CurrentShift == null ? "-" : My.CurrentShift.ID.ToString(); }
            catch { return "?"; }
        }

        
        /// <summary>
        /// Windows can only be read on the UI thread, so from any other thread this returns "-"
        /// instead of touching them. The active window is preferred, otherwise the last one in the
        /// collection.
        /// </summary>
        private static string SafeWindow()
        {
            try
            {
                Application app = Application.Current;
                if (app == null || !app.Dispatcher.CheckAccess()) return "-";
                Window win = System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.Cast<Window>(app.Windows), w => w.IsActive)
                             ?? System.Linq.Enumerable.LastOrDefault(System.Linq.Enumerable.Cast<Window>(app.Windows));
                return win == null ? "-" : win.GetType().Name;
            }
            catch { return "?"; }
        }
    }
}
