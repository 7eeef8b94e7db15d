/*
 * Returns midnight of the latest given weekday on or before the date: Wednesday with a Monday
 * start gives Monday.
 */
using System;

namespace QuateFen.Helper
{
    public static class DateTimeExtensions
    {
        public static DateTime StartOfWeek(this DateTime dt, DayOfWeek startOfWeek)
        {
            int diff = (7 + (dt.DayOfWeek - startOfWeek)) % 7;
            return dt.AddDays(-1 * diff).Date;
        }
    }
}
