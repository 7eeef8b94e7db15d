/*
 * Keeps the licence line that decides the active edition and the transaction cap. CreateLicense
 * writes a pipe-separated record through DpapiStore into the roaming app-data folder, and
 * LoadAndValidateLicense reads it back and applies it. Validation falls back to Lite through
 * ForceLiteMode when the file is missing or unparsable, when the security-check date has passed
 * (which also deletes the file), when the expiry has passed, or when the DaftarToDays row count
 * reaches the cap. Each outcome is mirrored into AppPermissions.
 */
using QuateFen.Model;
using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Security.Cryptography;
using System.Management;

namespace QuateFen.Helper
{
    /// <summary>
    /// In-memory shape of one licence record; SaveLicenseData and LoadAndValidateLicense store its
    /// six fields in a fixed order.
    /// </summary>
    public class LicenseData
    {
        public MatrixVersion Version { get; set; }
        public DateTime ActivationDate { get; set; }
        public DateTime ExpiryDate { get; set; }
        public int MaxTransactions { get; set; }
        public int CycleDays { get; set; }
        public DateTime NextSecurityCheck { get; set; }
    }

    /// <summary>مدير الترخيص — سطر الترخيص اللي بيتحدد عليه نوع النسخة وحدود الفواتير.</summary>
    public static class LicenseManager
    {
        public static MatrixVersion ActiveVersion { get; private set; } = MatrixVersion.Lite;
        public static string StatusMessage { get; private set; } = "Not Activated";
        public static int CurrentMaxTransactions { get; private set; } = 50;
        private const string LicenseFileName = "MatrixLicense.dat";
        // مسار مخزن الترخيص (سطر الترخيص): AppData\Roaming\QuateFenData\MatrixLicense.dat
        private static string LicenseFolderPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "QuateFenData");
        private static string LicenseFilePath => Path.Combine(LicenseFolderPath, LicenseFileName);
        
        public static void CreateLicense(MatrixVersion version, int firebaseCycleDays, int firebaseMaxTrans)
        {
            // A zero or negative cap from the server falls back to 50, but the cycle days are used
            // as given, so 0 makes the next security check fall due on the very next load.
            int finalMaxTrans = firebaseMaxTrans > 0 ? firebaseMaxTrans : 50;

            // Only Trial expires; other editions get DateTime.MaxValue, so for them only the
            // security check and the cap can end the licence. Example: Trial with 7 cycle days
            // expires and needs a recheck 7 days after activation.
            LicenseData data = new LicenseData
            {
                Version = version,
                ActivationDate = DateTime.Now,
                ExpiryDate = version == MatrixVersion.Trial ? DateTime.Now.AddDays(firebaseCycleDays) : DateTime.MaxValue,
                MaxTransactions = finalMaxTrans,
                CycleDays = firebaseCycleDays,
                NextSecurityCheck = DateTime.Now.AddDays(firebaseCycleDays)
            };

            SaveLicenseData(data);
            ActiveVersion = version;
            CurrentMaxTransactions = data.MaxTransactions;

            AppPermissions.CurrentVersion = version;
            AppPermissions.LicenseName = version.ToString();
        }

        public static void LoadAndValidateLicense()
        {
            string data = DpapiStore.LoadString(LicenseFilePath);
            if (string.IsNullOrEmpty(data))
            {
                ForceLiteMode("ملف الترخيص غير موجود.");
                return;
            }

            try
            {
                // Fields are read by position as
                // Version|ExpiryTicks|MaxTransactions|ActivationTicks|NextCheckTicks|CycleDays,
                // matching SaveLicenseData; a short or malformed record throws and lands in the
                // catch.
                string[] parts = data.Split('|');
                LicenseData loadedData = new LicenseData
                {
                    Version = (MatrixVersion)Enum.Parse(typeof(MatrixVersion), parts[0]),
                    ExpiryDate = new DateTime(long.Parse(parts[1]), DateTimeKind.Utc),
                    MaxTransactions = int.Parse(parts[2]),
                    ActivationDate = new DateTime(long.Parse(parts[3]), DateTimeKind.Utc),
                    NextSecurityCheck = new DateTime(long.Parse(parts[4]), DateTimeKind.Utc),
                    CycleDays = int.Parse(parts[5])
                };

                // Cap and edition are set before the checks, so after a failed check this cap
                // stays in place while ForceLiteMode switches the edition to Lite.
                CurrentMaxTransactions = loadedData.MaxTransactions;
                ActiveVersion = loadedData.Version;

                // The periodic check runs first and deletes the file, so later loads report a
                // missing file until CreateLicense runs again.
                if (DateTime.Now >= loadedData.NextSecurityCheck)
                {
                    if (File.Exists(LicenseFilePath)) File.Delete(LicenseFilePath);
                    ForceLiteMode("حان موعد الفحص الدوري. يرجى إعادة التفعيل.");
                    return;
                }

                if (DateTime.Now > loadedData.ExpiryDate)
                {
                    ForceLiteMode("انتهت الفترة التجريبية.");
                    return;
                }

                // A database error counts as over the limit here, so an unreachable database also
                // forces Lite.
                if (CheckDatabaseLimits(loadedData.MaxTransactions))
                {
                    ForceLiteMode($"تم تجاوز الحد المسموح ({loadedData.MaxTransactions} عملية).");
                    return;
                }

                StatusMessage = $"Active: {loadedData.Version}";
                AppPermissions.CurrentVersion = loadedData.Version;
                AppPermissions.LicenseName = loadedData.Version.ToString();
            }
            catch
            {
                ForceLiteMode("خطأ في ملف الترخيص (Tampred File).");
            }
        }
        
        /// <summary>
        /// If the count query throws, the count is set one above the cap so callers see the limit
        /// as reached. Example: a cap of 50 with a failing database reports 51 of 50.
        /// </summary>
        public static void GetTransactionStatus(out int currentCount, out int maxLimit, out bool isLimitReached)
        {
            maxLimit = CurrentMaxTransactions;
            try
            {
                using (var db = new MatrixEntities())
                {
                    int count = db.DaftarToDays.Count();
                    currentCount = count;
                }
            }
            catch { currentCount = maxLimit + 1; }

            isLimitReached = currentCount >= maxLimit;
        }

        public static string GetUsageReport()
        {
            int count = 0;
            int max = 0;
            bool limitReached = false;

            GetTransactionStatus(out count, out max, out limitReached);

            // Remaining is clamped at zero, so an over-cap count shows 0 left rather than a
            // negative number.
            int remaining = max - count;
            if (remaining < 0) remaining = 0;

            return $"🔹 المستخدم: {count} / المسموح: {max} | المتبقي: {remaining}";
        }

        private static bool CheckDatabaseLimits(int limit)
        {
            try
            {
                using (var db = new MatrixEntities())
                {
                    if (db.DaftarToDays.Count() >= limit) return true;
                }
            }
            catch { return true; }
            return false;
        }

        private static void SaveLicenseData(LicenseData data)
        {
            if (!Directory.Exists(LicenseFolderPath)) Directory.CreateDirectory(LicenseFolderPath);
            string dataString = $"{data.Version}|{data.ExpiryDate.Ticks}|{data.MaxTransactions}|{data.ActivationDate.Ticks}|{data.NextSecurityCheck.Ticks}|{data.CycleDays}";
            DpapiStore.SaveString(LicenseFilePath, dataString);
        }

        private static void ForceLiteMode(string reason)
        {
            ActiveVersion = MatrixVersion.Lite;
            StatusMessage = reason;
            // The last cap is kept unless it is int.MaxValue or not positive, in which case it
            // resets to 50.
            if (CurrentMaxTransactions == int.MaxValue || CurrentMaxTransactions <= 0) CurrentMaxTransactions = 50;

            AppPermissions.CurrentVersion = MatrixVersion.Lite;
            AppPermissions.LicenseName = "Lite (Restricted)";
        }
        /// <summary>
        /// Removes the licence file and two serial files, then resets to Lite; if any delete
        /// throws, the remaining steps, the reset included, are skipped.
        /// </summary>
        public static void DeleteLicenseFiles()
        {
            try
            {
                // 1. حذف ملف الترخيص الأساسي (MatrixLicense.dat)
                if (File.Exists(LicenseFilePath))
                {
                    File.Delete(LicenseFilePath);
                }
                var dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Serial");
                if (File.Exists(dir))
                {
                    File.Delete(dir);
                }
                string serialKeyFile = Path.Combine(LicenseFolderPath, "MatrixLi.dat");
                if (File.Exists(serialKeyFile))
                {
                    File.Delete(serialKeyFile);
                }

                // إعادة ضبط الحالة في الذاكرة (Memory State)
                // يجب أن يتم هذا الجزء دائماً لضمان أن البرنامج يعكس الحالة الفعلية للملفات.
                ForceLiteMode("تم حذف الترخيص.");
                
            }
            catch (Exception)
            {
            }
        }
    }
}
