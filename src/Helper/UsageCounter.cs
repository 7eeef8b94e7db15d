/*
 * Keeps a running usage count inside the shared UsageState, loading and saving the whole state on
 * each call.
 */
using System;

namespace QuateFen.Helper
{
    /// <summary>
    /// عداد محلي للفواتير/العمليات - يستخدم لمنع تجاوز الحد
    /// </summary>
    public static class UsageCounter
    {
        public static long GetCounter()
        {
            var st = UsageStateStore.Load();
            return st.Counter;
        }

        public static void Increment(long by)
        {
            // Non-positive steps count as one, and overflow throws rather than wraps.
            if (by <= 0) by = 1;
            var st = UsageStateStore.Load();
            st.Counter = checked(st.Counter + by);
            st.LastRunUtc = DateTime.UtcNow;
            UsageStateStore.Save(st);
        }
    }
}
