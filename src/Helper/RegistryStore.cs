/*
 * Reads and writes named string values under one subkey of HKEY_CURRENT_USER and swallows every
 * exception: a missing key, a missing or non-string value, or failed access reads as null, and a
 * failed write is silently dropped.
 */
using System;
using Microsoft.Win32;

namespace QuateFen.Helper
{
    /// <summary>
    /// تخزين قيمة نصية في Windows Registry تحت HKCU (لا يحتاج Admin).
    /// المسار: SOFTWARE\xxtrixxxtrix123.
    /// </summary>
    public static class RegistryStore
    {
        private const string RegPath = @"SOFTWARE\xxtrixxxtrix123";

        public static string GetString(string name)
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(RegPath))
                    return key?.GetValue(name, null) as string;
            }
            catch { return null; }
        }

        public static void SetString(string name, string value)
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(RegPath))
                    key?.SetValue(name, value ?? "");
            }
            catch (Exception) { }
        }
    }
}
