/*
 * Saves and loads strings or byte arrays as files encrypted with Windows DPAPI under the
 * current-user scope, so only the same Windows user can read them back. Saves create the folder
 * first and write through a temp file that then replaces or moves onto the target. Loads return
 * null both for a missing file and for any decryption failure, so callers cannot tell the two
 * apart.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace QuateFen.Helper
{
    /// <summary>
    /// تخزين ملفات محلية بشفرة DPAPI (مرتبطة بمستخدم ويندوز).
    /// Atomic write عشان لو البرنامج اتعطل في النص ميبقاش عندك ملف مقطوع.
    /// </summary>
    public static class DpapiStore
    {
        public static void SaveString(string path, string text)
        {
            EnsureDir(path);
            // Null text is saved as an empty string, so LoadString later returns an empty string
            // rather than null for it.
            var bytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(text ?? ""), null, DataProtectionScope.CurrentUser);
            AtomicWrite(path, bytes);
        }

        public static string LoadString(string path)
        {
            if (!File.Exists(path)) return null;
            try
            {
                var bytes = ProtectedData.Unprotect(File.ReadAllBytes(path), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(bytes);
            }
            catch { return null; }
        }

        public static void SaveBytes(string path, byte[] data)
        {
            EnsureDir(path);
            var bytes = ProtectedData.Protect(data ?? new byte[0], null, DataProtectionScope.CurrentUser);
            AtomicWrite(path, bytes);
        }

        public static byte[] LoadBytes(string path)
        {
            if (!File.Exists(path)) return null;
            try { return ProtectedData.Unprotect(File.ReadAllBytes(path), null, DataProtectionScope.CurrentUser); }
            catch { return null; }
        }

        private static void EnsureDir(string path)
        {
            var dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);
        }

        /// <summary>كتابة ذرّية: 1) كتابة في ملف مؤقت. 2) استبدال atomic بـ File.Replace.</summary>
        private static void AtomicWrite(string path, byte[] bytes)
        {
            var tmp = path + ".tmp";
            File.WriteAllBytes(tmp, bytes);
            try
            {
                // File.Replace needs an existing destination, so a first save moves the temp file
                // instead; if either step throws, the fallback deletes and moves, and if that also
                // fails the error is swallowed and the .tmp file stays.
                if (File.Exists(path))
                    File.Replace(tmp, path, null);
                else
                    File.Move(tmp, path);
            }
            catch
            {
                // fallback: لو File.Replace فشل لأي سبب، Delete + Move (non-atomic بس best-effort)
                try
                {
                    if (File.Exists(path)) File.Delete(path);
                    File.Move(tmp, path);
                }
                catch { /* ignore */ }
            }
        }
    }
}
