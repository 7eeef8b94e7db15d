/*
 * Decides whether the signed-in account (My.Account) may use a named permission, and can show a
 * denial dialog. Has does the work and the other methods call it. It counts the check and grants
 * everything to accounts whose TypeU is exactly "مدير" or "Admin". For any other account it scans
 * the Permissions entries, reading each entry's Field and IsAllowed properties through reflection.
 * Require, HasAny and HasAll all go through Has, so every name they test updates the shared
 * counters. Fields holds enum member names as strings to pass in.
 */
using QuateFen.Model;
using System;
using System.Linq;
using System.Windows;

namespace QuateFen.Helper
{
    /// <summary>
    /// بوّابة الصلاحيات:
    /// - يقرأ الصلاحيات بطريقة reflection آمنة (يتعامل مع PermissionEntity الموجود بأي شكل).
    /// - المدير (TypeU == "مدير" or "Admin") يحصل تلقائياً على كل الصلاحيات.
    /// - عام: يُغطي كل النماذج اعتماداً على PermissionFields enum.
    ///
    /// استخدام:
    ///   if (!PermissionGate.Require(PermissionGate.Fields.Perm_DafterofToday, this)) return;
    /// </summary>
    public static class PermissionGate
    {
        // ════════════════════════════ ثوابت ════════════════════════════
        /// <summary>
        /// أسماء الصلاحيات الشائعة - مستخرجة من PermissionFields enum.
        /// </summary>
        public static class Fields
        {
            /// <summary>
            /// Each value is the enum member's name from ToString, so it matches a Permissions
            /// entry whose Field text is that name; Has ignores case when comparing.
            /// </summary>
            public static readonly string Perm_Setting       = PermissionFields.Perm_Setting.ToString();
            public static readonly string Perm_Sales         = PermissionFields.Perm_Sales.ToString();
            public static readonly string Perm_Stati         = PermissionFields.Perm_Stati.ToString();
            public static readonly string Perm_MStuff        = PermissionFields.Perm_MStuff.ToString();
            public static readonly string Perm_AddUser       = PermissionFields.Perm_AddUser.ToString();
            public static readonly string Perm_EditUser      = PermissionFields.Perm_EditUser.ToString();
            public static readonly string Perm_ReportShift   = PermissionFields.Perm_ReportShift.ToString();
            public static readonly string Perm_ReportRRased  = PermissionFields.Perm_ReportRRased.ToString();
            public static readonly string Perm_ReportCashDra = PermissionFields.Perm_ReportCashDra.ToString();
            public static readonly string Perm_Charts        = PermissionFields.Perm_Charts.ToString();
            public static readonly string Perm_Pu            = PermissionFields.Perm_Pu.ToString();
            public static readonly string Perm_Expenses      = PermissionFields.Perm_Expenses.ToString();
            public static readonly string Perm_TheMenu       = PermissionFields.Perm_TheMenu.ToString();
            public static readonly string Perm_Prod          = PermissionFields.Perm_Prod.ToString();
            public static readonly string Perm_recipy        = PermissionFields.Perm_recipy.ToString();
            public static readonly string Perm_Disc          = PermissionFields.Perm_Disc.ToString();
            public static readonly string Perm_DafterofToday = PermissionFields.Perm_DafterofToday.ToString();
            public static readonly string Perm_BillSales     = PermissionFields.Perm_BillSales.ToString();
            public static readonly string Perm_BillPu        = PermissionFields.Perm_BillPu.ToString();
            public static readonly string Perm_Mcust         = PermissionFields.Perm_Mcust.ToString();
            public static readonly string Perm_MSup          = PermissionFields.Perm_MSup.ToString();
            public static readonly string Perm_MGroup        = PermissionFields.Perm_MGroup.ToString();
            public static readonly string Perm_ReturnSales   = PermissionFields.Perm_ReturnSales.ToString();
            public static readonly string Perm_ReturnPu      = PermissionFields.Perm_ReturnPu.ToString();
            public static readonly string Perm_Backup        = PermissionFields.Perm_Backup.ToString();
        }

        // ════════════════════════════ سجل عدّاد ════════════════════════════
        private static long _checksPerformed;
        /// <summary>
        /// Both counters are changed only through Interlocked, so concurrent checks don't lose
        /// increments. The properties read them with Interlocked.Read so a 64-bit value isn't read
        /// half-written in a 32-bit process.
        /// </summary>
        private static long _denials;
        public static long ChecksPerformed => System.Threading.Interlocked.Read(ref _checksPerformed);
        public static long Denials => System.Threading.Interlocked.Read(ref _denials);

        // ════════════════════════════ Has / Require ════════════════════════════
        /// <summary>
        /// هل المستخدم الحالي عنده الصلاحية هذي؟
        /// المدير يحصل على كل شيء تلقائياً.
        /// </summary>
        public static bool Has(string permissionField)
        {
            // Counted before any validation, so even a null or empty name adds to ChecksPerformed.
            System.Threading.Interlocked.Increment(ref _checksPerformed);

            // An empty name returns false without adding to Denials.
            if (string.IsNullOrEmpty(permissionField)) return false;
            var acc = My.Account;
            if (acc == null) { System.Threading.Interlocked.Increment(ref _denials); return false; }

            // المدير يحصل على كل الصلاحيات
            if (acc.TypeU == "مدير" || acc.TypeU == "Admin") return true;

            // Only non-admin accounts reach this point. The role test above is exact and
            // case-sensitive, so "admin" gets no bypass. Any exception while walking the
            // collection or reading an entry counts as a denial.
            try
            {
                // قراءة بطريقة reflection آمنة
                var collection = acc.Permissions;
                // A null Permissions collection is refused in the same way as an account with no
                // matching entry.
                if (collection == null) { System.Threading.Interlocked.Increment(ref _denials); return false; }

                foreach (var p in collection)
                {
                    if (p == null) continue;
                    // Entries are read by property name, so any entry type with Field and
                    // IsAllowed properties works. A missing Field reads as "" and never matches a
                    // non-empty name.
                    var pField = GetPropertyString(p, "Field");
                    // The first matching entry decides and later duplicates are ignored. Example:
                    // with entries {Field="perm_sales", IsAllowed=false} and then
                    // {Field="Perm_Sales", IsAllowed=true}, a check for Perm_Sales returns false.
                    if (string.Equals(pField, permissionField, StringComparison.OrdinalIgnoreCase))
                    {
                        var allowed = GetPropertyBool(p, "IsAllowed");
                        if (!allowed) System.Threading.Interlocked.Increment(ref _denials);
                        return allowed;
                    }
                }
            }
            catch (Exception)
            {
                // أي خطأ = نرفض (نرجع false)
                System.Threading.Interlocked.Increment(ref _denials);
                return false;
            }

            // No matching entry means denied, so each non-admin account needs an explicit allowing
            // entry.
            System.Threading.Interlocked.Increment(ref _denials);
            return false;
        }

        /// <summary>
        /// شرط + رسالة رفض. الاستخدام:
        ///   if (!PermissionGate.Require(PermissionGate.Fields.Perm_DafterofToday, this)) return;
        /// </summary>
        public static bool Require(string permissionField, DependencyObject contextForDialog = null, string customDenyMessage = null)
        {
            // When Has passes, no dialog is shown.
            if (Has(permissionField)) return true;
            try
            {
                // customDenyMessage replaces the whole body. Otherwise the field name goes to
                // Loc.F with the key. Errors from showing the box are swallowed, so the caller
                // still just gets false.
                MessageBox.Show(
                    customDenyMessage ?? Loc.F("Ui.PermissionGate.NoPermissionForAction", permissionField),
                    Loc.T("Msg.Users.PermissionDenied"),
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch (Exception) { /* لا نكسر التدفق إذا فشل الـ MessageBox */ }
            return false;
        }

        /// <summary>صلاحية واحدة من عدة (Or)</summary>
        public static bool HasAny(params string[] permissionFields)
        {
            // Null or empty input returns false.
            if (permissionFields == null || permissionFields.Length == 0) return false;
            // Any stops at the first granted name, so later names are not checked or counted. Each
            // refused name checked before that still adds to Denials.
            return permissionFields.Any(p => Has(p));
        }

        /// <summary>جميع الصلاحيات (And)</summary>
        public static bool HasAll(params string[] permissionFields)
        {
            // Empty input returns false, whereas Enumerable.All on an empty array would return
            // true. All stops at the first refused name.
            if (permissionFields == null || permissionFields.Length == 0) return false;
            return permissionFields.All(p => Has(p));
        }

        // ════════════════════════════ Reflection helpers ════════════════════════════
        private static string GetPropertyString(object obj, string name)
        {
            try
            {
                var prop = obj.GetType().GetProperty(name);
                // Returns "" when the property is missing, its value is null or reading it throws,
                // so a failed lookup simply doesn't match.
                return prop?.GetValue(obj)?.ToString() ?? "";
            }
            catch { return ""; }
        }

        private static bool GetPropertyBool(object obj, string name)
        {
            try
            {
                var prop = obj.GetType().GetProperty(name);
                var v = prop?.GetValue(obj);
                // A real bool is used as is. Any other value is parsed from its text, so "True" or
                // "true" grant, while "1", "yes" or unparsable text deny.
                if (v is bool b) return b;
                if (v == null) return false;
                return bool.TryParse(v.ToString(), out var parsed) && parsed;
            }
            catch { return false; }
        }
    }
}
