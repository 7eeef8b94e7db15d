using System.Data.Entity;

namespace QuateFen.Helper
{
    /// <summary>
    /// LINQ extension لتحميل الـ DbSet مرة واحدة فقط (إذا كان Local فارغاً).
    /// </summary>
    public static class EFLoadOnce
    {
        public static void LoadOnce<T>(this DbSet<T> set) where T : class
        {
            if (set == null) return;
            // This loads only while nothing is tracked. Once Local holds any entity, even one
            // added by hand, Load is skipped and rows not yet loaded stay unloaded.
            if (set.Local == null || set.Local.Count == 0)
            {
                set.Load();
            }
        }
    }
}
