/*
 * Controls how much bill history the shared context loads at startup. Months holds the window,
 * read from a settings file and cached, where 0 means load everything. LoadStartupBills loads
 * either all bills or only recent ones plus those in open shifts, and remembers whether it
 * filtered. EnsureFullBillsLoaded later loads the rest, once, when a caller needs the full
 * history.
 */
using System;
using System.Data.Entity;
using System.IO;
using System.Linq;
using QuateFen.Model;

namespace QuateFen.Helper
{
    public static class StartupLoadWindowSelector
    {
        private static int? _cache;
        private static string FilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "QuateFen", "startup_load_months.txt");

        private static bool _startupWasFiltered;
        private static bool _fullBillsLoaded;

        public static int Months
        {
            get
            {
                if (_cache.HasValue) return _cache.Value;
                int m = 0;
                try
                {
                    // Accepted values are 0 or 3 through 120; anything else, such as 1 or 200, is
                    // read as 0.
                    if (File.Exists(FilePath) && int.TryParse(File.ReadAllText(FilePath).Trim(), out int v)
                        && (v == 0 || (v >= 3 && v <= 120)))
                        m = v;
                }
                catch (Exception) { }
                _cache = m;
                return m;
            }
        }

        public static void Set(int months)
        {
            try
            {
                // Out-of-range values are ignored completely, leaving both the cache and the file
                // unchanged.
                if (months != 0 && (months < 3 || months > 120)) return;
                _cache = months;
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, months.ToString());
            }
            catch (Exception) { }
        }

        public static void LoadStartupBills()
        {
            int months = Months;
            if (months <= 0)
            {
                // With no window, every bill is loaded, and _startupWasFiltered stays false, so
                // EnsureFullBillsLoaded has nothing to do.
                My.Entities.Bills.Include("Shift").Load();
                return;
            }

            // The cutoff counts back from midnight today; with 6 months, bills from the same
            // calendar day six months earlier onward are kept.
            DateTime cutoff = DateTime.Today.AddMonths(-months);
            My.Entities.Bills
                .Where(b => b.Time >= cutoff || b.Shift.EndTime == null)
                .Include("Shift")
                .Load();
            _startupWasFiltered = true;
        }

        public static void EnsureFullBillsLoaded()
        {
            // Does nothing unless the startup load was filtered, and loads only once after a
            // success. A failed load leaves the flag false, so a later call tries again.
            if (!_startupWasFiltered || _fullBillsLoaded) return;
            try
            {
                My.Entities.Bills.Include("Shift").Load();
                _fullBillsLoaded = true;
            }
            catch (Exception) { }
        }
    }
}
