/*
 * Persisted state shared by the usage counter and the rollback guard, holding the count, the
 * strike tally and the timestamps.
 */
using System;
using System.Windows;
using QuateFen.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace QuateFen.Helper
{
    public class UsageState
    {
        public long Counter { get; set; }
        public int Strikes { get; set; }
        public DateTime LastRunUtc { get; set; }
        public DateTime LastOnlineCheckUtc { get; set; }

        public int Schema { get; set; }
    }
}
