using System;
using System.IO;

namespace QuateFen.Helper
{
    /// <summary>
    /// محاولة تقليل تلاعب الوقت (Time Rollback).
    /// الطريقة: نخزن آخر وقت استخدام UTC في Registry + ملف (احتياطي).
    /// لو الوقت الحالي أقدم من آخر وقت مسجل -> نعتبر تلاعب.
    /// </summary>
    public static class TimeGuard
    {
        private const string Reg_LastRun = "lr";

        private static string AppDataPath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "QuateFenData");

        private static string LastRunFile => Path.Combine(AppDataPath, "last_run.dat");

        /// <summary>
        /// Returns true only when the clock is more than five minutes behind the latest stored
        /// time; on false both stores are refreshed to now.
        /// </summary>
        public static bool DetectRollback(out string reason)
        {
            reason = null;

            DateTime now = DateTime.UtcNow;

            DateTime fromReg = ReadUtcFromRegistry();
            DateTime fromFile = ReadUtcFromFile();

            // pick the latest known timestamp
            DateTime last = (fromReg > fromFile) ? fromReg : fromFile;

            // First run, or both stores unreadable, means there is nothing to compare against and
            // no rollback is reported.
            if (last != DateTime.MinValue)
            {
                // allow small drift (5 min) to avoid false positives due to time sync
                if (now < last.AddMinutes(-5))
                {
                    reason = "تم رصد تلاعب بالوقت.\nآخر تشغيل: " + last.ToString("u") + "\nالآن: " + now.ToString("u");
                    return true;
                }
            }

            // update current timestamp (UTC)
            WriteUtcToRegistry(now);
            // After a rollback these writes are skipped, so the stored time stays at the later
            // value and the check keeps firing until the clock passes it.
            WriteUtcToFile(now);

            return false;
        }

        private static DateTime ReadUtcFromRegistry()
        {
            try
            {
                string s = RegistryStore.GetString(Reg_LastRun);
                if (string.IsNullOrEmpty(s)) return DateTime.MinValue;
                DateTime dt;
                if (DateTime.TryParse(s, null, System.Globalization.DateTimeStyles.AdjustToUniversal, out dt))
                    return dt.ToUniversalTime();
            }
            catch (System.Exception)
            {
            }

            return DateTime.MinValue;
        }

        private static void WriteUtcToRegistry(DateTime utc)
        {
            try
            {
                // The "u" format ends in Z and is parsed back with AdjustToUniversal, keeping the
                // value in UTC.
                RegistryStore.SetString(Reg_LastRun, utc.ToString("u"));
            }
            catch (System.Exception)
            {
            }
        }

        private static DateTime ReadUtcFromFile()
        {
            try
            {
                // يقرأ عبر DpapiStore اللي بيفك الـ DPAPI بتاع البرنامج نفسه.
                string text = DpapiStore.LoadString(LastRunFile);
                if (string.IsNullOrEmpty(text)) return DateTime.MinValue;
                DateTime dt;
                if (DateTime.TryParse(text, null, System.Globalization.DateTimeStyles.AdjustToUniversal, out dt))
                    return DateTime.SpecifyKind(dt, DateTimeKind.Utc);
            }
            catch (System.Exception)
            {
            }
            return DateTime.MinValue;
        }

        private static void WriteUtcToFile(DateTime utc)
        {
            try
            {
                // كتابة محمية DPAPI بدل النص العادي.
                DpapiStore.SaveString(LastRunFile, utc.ToString("u"));
            }
            catch (System.Exception)
            {
            }
        }
    }
}
