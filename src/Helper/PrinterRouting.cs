using QuateFen.Helper;
using QuateFen.Model;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Management;
using System.Printing;
using System.Text;
using System.Windows;

namespace QuateFen.Helper
{
    /// <summary>
    /// Per-printer routing over the <see cref="GroupPrinter"/> junction. The spawner, the settings UI
    /// and the test-print button all read from here.
    /// </summary>
    public static class PrinterRouting
    {
        /// <summary>
        /// The cache is keyed by group ID only, so any write to GroupPrinter rows or to
        /// Group.Printer leaves stale lists here until InvalidateCache runs.
        /// </summary>
        private static Dictionary<int, List<string>> _cache;        // groupId -> ordered printers
        private static bool _warnedThisSession;

        private static Dictionary<int, List<string>> Cache => _cache ?? (_cache = new Dictionary<int, List<string>>());

        /// <summary>Drop every cached resolution. Call after any GroupPrinter / Group printer write.</summary>
        public static void InvalidateCache() { _cache = null; }

        private static MatrixEntities _rowsLoadedFor;

        /// <summary>
        /// The routing rows of the shared context, read from the database once per context, so the
        /// bindings stored in an earlier session are seen and not added again.
        /// </summary>
        private static IEnumerable<GroupPrinter> Rows()
        {
            if (_rowsLoadedFor != My.Entities)
            {
                My.Entities.GroupPrinters.Load();
                _rowsLoadedFor = My.Entities;
            }
            return My.Entities.GroupPrinters.Local;
        }

        /// <summary>
        /// Ordered, de-duplicated printer list for a group, read from the GroupPrinter rows (Rows).
        /// Falls back to the legacy Group.Printer scalar ONLY when no live junction row exists — so an
        /// un-migrated group keeps behaving exactly as it did before the junction was seeded.
        /// </summary>
        public static List<string> ResolveForGroup(Group g)
        {
            if (g == null) return new List<string>();
            // The cached list is returned as-is to every caller, so a caller that mutates it
            // changes the routing for later lookups too.
            if (Cache.TryGetValue(g.ID, out List<string> cached)) return cached;

            List<string> result = null;
            try
            {
                // Names are trimmed and de-duplicated ignoring case, keeping first-seen order, so
                // " Kitchen" and "KITCHEN" give one entry.
                result = Rows()
                    .Where(x => x.Group_ID == g.ID && !x.Deleted && !string.IsNullOrWhiteSpace(x.PrinterName))
                    .Select(x => x.PrinterName.Trim())
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToList();
            }
            catch (Exception) { /* defensive — a broken junction must not break printing */ }

            // An empty result also covers the case where the junction read threw, so a failing
            // junction falls back to the scalar rather than routing nowhere.
            if (result == null || result.Count == 0)
            {
                result = string.IsNullOrWhiteSpace(g.Printer) ? new List<string>() : new List<string> { g.Printer.Trim() };
            }
            // Empty results are cached too, so a group with no printers is not re-scanned on every
            // call.
            Cache[g.ID] = result;
            return result;
        }

        public static List<string> ResolveForGroupId(int groupId)
        {
            // An unknown ID gives a null group, which ResolveForGroup turns into an empty list.
            try { return ResolveForGroup(My.Entities.Groups.Local.FirstOrDefault(x => x.ID == groupId)); }
            catch (Exception) { return new List<string>(); }
        }

        /// <summary>
        /// True when a group has NO live junction rows, i.e. its routing still comes from the legacy
        /// Group.Printer scalar.
        /// </summary>
        public static bool UsesLegacyFallback(int groupId)
        {
            try
            {
                // This must use the same liveness test as ResolveForGroup (not deleted, non-blank
                // name). Otherwise a group could be reported as legacy while it is actually routed
                // by the junction, or the reverse.
                return !Rows().Any(x => x.Group_ID == groupId && !x.Deleted && !string.IsNullOrWhiteSpace(x.PrinterName));
            }
            catch (Exception) { return true; }
        }

        /// <summary>
        /// Resolve the group a bill line belongs to: the connector's selected group first, otherwise by
        /// name (menu Marka, then SubGroup, then Marka) against the live in-memory Groups set.
        /// </summary>
        public static Group ResolveGroupFor(BillItem item)
        {
            if (item == null) return null;
            try
            {
                // The connector stamps the routed group explicitly — bind to THAT instance.
                if (item.SelectedConnectorGroup != null) return item.SelectedConnectorGroup;

                string name = item.TheMenu?.Marka;
                if (string.IsNullOrWhiteSpace(name)) name = item.SubGroup;
                if (string.IsNullOrWhiteSpace(name)) name = item.Marka;
                if (string.IsNullOrWhiteSpace(name)) return null;
                // The name match here is exact and case-sensitive, unlike GroupRules.SameName. A
                // name that differs only in case or surrounding spaces resolves to no group.
                return My.Entities.Groups.Local.FirstOrDefault(g => g.Type_Group == name && !g.Deleted);
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// The printer(s) one bill line is sent to: the group's routing, otherwise the item's own printer.
        /// </summary>
        public static List<string> ResolveForBillItem(BillItem item)
        {
            if (item == null) return new List<string>();
            Group g = ResolveGroupFor(item);
            if (g != null)
            {
                List<string> resolved = ResolveForGroup(g);
                // If the group exists but has no printer at all, the line falls back to the item's
                // own printer instead of being dropped.
                if (resolved.Count > 0) return resolved;
            }
            return string.IsNullOrWhiteSpace(item.Printer)
                ? new List<string>()
                : new List<string> { item.Printer.Trim() };
        }

        /// <summary>Every printer name the OS reports as installed. An empty list means "unknown", never "none".</summary>
        public static List<string> InstalledPrinters()
        {
            // Any failure to enumerate yields an empty list. Callers must read that as "unknown",
            // which is why IsInstalled then reports every name as missing.
            try { return System.Drawing.Printing.PrinterSettings.InstalledPrinters.Cast<string>().ToList(); }
            catch (Exception) { return new List<string>(); }
        }

        /// <summary>The Windows default printer -- the only sensible pre-selection (first-run / no bindings).</summary>
        public static string WindowsDefaultPrinter()
        {
            try { return new System.Drawing.Printing.PrinterSettings().PrinterName; }
            catch (Exception) { return null; }
        }

        public static bool IsInstalled(string name) =>
            !string.IsNullOrWhiteSpace(name) && InstalledPrinters().Any(p => string.Equals(p, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// The driver-side name that a stored (possibly hand-typed) printer name resolves to, or null.
        /// Exact case-insensitive match wins; otherwise the first installed printer that CONTAINS the
        /// name (driver names are often longer, e.g. a network queue name).
        /// </summary>
        public static string ResolveInstalled(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return null;
            try
            {
                List<string> installed = InstalledPrinters();
                string exact = installed.FirstOrDefault(p => string.Equals(p, name, StringComparison.OrdinalIgnoreCase));
                if (exact != null) return exact;
                // A substring match takes the first hit in OS order. A short stored name such as
                // "Bar" can therefore bind to any installed printer whose name contains it.
                return installed.FirstOrDefault(p => p.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0);
            }
            catch (Exception) { return null; }
        }

        /// <summary>Add a printer binding to a group, reviving a soft-deleted row.</summary>
        public static void Bind(Group g, string printerName)
        {
            if (g == null || string.IsNullOrWhiteSpace(printerName)) return;
            printerName = printerName.Trim();
            try
            {
                GroupPrinter existing = Rows()
                    .FirstOrDefault(x => x.Group_ID == g.ID && string.Equals(x.PrinterName, printerName, StringComparison.OrdinalIgnoreCase));
                // Reviving an existing row keeps its stored Copies value; only new rows start at
                // 0, which means "use the global count".
                if (existing != null) existing.Deleted = false;
                else My.Entities.GroupPrinters.Add(new GroupPrinter { Group_ID = g.ID, PrinterName = printerName, Copies = 0, Deleted = false });
                // This only changes tracked state. Nothing here saves, so the caller must call
                // SaveChanges for the binding to persist.
                MirrorToLegacy(g);
            }
            catch (Exception) { }
        }

        public static void Unbind(Group g, string printerName)
        {
            if (g == null || string.IsNullOrWhiteSpace(printerName)) return;
            try
            {
                GroupPrinter existing = Rows()
                    .FirstOrDefault(x => x.Group_ID == g.ID && string.Equals(x.PrinterName, printerName, StringComparison.OrdinalIgnoreCase));
                // An unknown name is a no-op apart from the mirror step. Unbinding the last live
                // printer also clears the legacy scalar so routing does not fall back to it.
                if (existing != null) { existing.Deleted = true; if (UsesLegacyFallback(g.ID)) g.Printer = null; }
                MirrorToLegacy(g);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Keep the legacy Group.Printer scalar pointed at the group's first live printer.
        /// </summary>
        private static void MirrorToLegacy(Group g)
        {
            // Invalidation must come before the resolve; otherwise the mirror would read the
            // pre-edit cached list.
            InvalidateCache();
            string first = ResolveForGroup(g).FirstOrDefault();
            // When no live printer remains, the scalar is left as it is here; Unbind clears it
            // before this runs when it removed the last live printer.
            if (!string.IsNullOrWhiteSpace(first)) g.Printer = first;
        }

        /// <summary>
        /// One-time upgrade: copy every non-blank legacy Group.Printer into the junction, ONLY for groups
        /// that have no live junction row. Idempotent. Returns the number of rows created.
        /// </summary>
        public static int SeedFromLegacy()
        {
            int created = 0;
            try
            {
                foreach (Group g in My.Entities.Groups.Local.Where(x => !x.Deleted).ToList())
                {
                    // Here liveness ignores blank printer names, unlike UsesLegacyFallback. A live
                    // row with a blank name therefore blocks seeding for that group.
                    bool hasRows = Rows().Any(x => x.Group_ID == g.ID && !x.Deleted);
                    if (hasRows) continue;
                    if (string.IsNullOrWhiteSpace(g.Printer)) continue;

                    My.Entities.GroupPrinters.Add(new GroupPrinter
                    {
                        Group_ID = g.ID,
                        PrinterName = g.Printer.Trim(),
                        Copies = 0,
                        Deleted = false
                    });
                    created++;
                }
                // The save runs only when rows were added, which keeps repeated startup calls free
                // of writes.
                if (created > 0) My.Entities.TrySaveChangesWithMessageBox("توجيه الطابعات");
                InvalidateCache();
            }
            catch (Exception) { /* never block startup */ }
            return created;
        }

        /// <summary>
        /// Warn once per session when a preview carries unroutable items or a resolved printer the OS
        /// cannot see. Returns false ("go back and fix") only when routing is strict and the operator declines.
        /// </summary>
        public static bool WarnOnceIfMisrouted(IEnumerable<BillItem> unroutedItems, IEnumerable<string> resolvedPrinterNames)
        {
            try
            {
                // The flag is set only when a warning is actually shown, so clean previews never
                // use up the one warning.
                if (_warnedThisSession) return true;
                List<string> missing = (resolvedPrinterNames ?? Enumerable.Empty<string>())
                    .Where(p => !string.IsNullOrWhiteSpace(p))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .Where(p => !IsInstalled(p))
                    .ToList();
                // A non-null sequence with no elements counts as no orphans.
                bool hasOrphans = unroutedItems != null && unroutedItems.Any();
                if (!hasOrphans && missing.Count == 0) return true;

                _warnedThisSession = true;
                StringBuilder msg = new StringBuilder(Loc.T("Msg.PrinterRouting.WarnHeader") + "\n");
                if (hasOrphans) msg.AppendLine(Loc.T("Msg.PrinterRouting.UnroutedItems"));
                if (missing.Count > 0) msg.AppendLine(Loc.F("Msg.PrinterRouting.PrintersNotInstalled", string.Join("، ", missing)));

                // In strict mode, choosing No returns false so the caller can stop. In the other
                // mode the box is informational and the result is always true.
                if (PrinterRoutingStrictSelector.Current)
                {
                    msg.Append("\n" + Loc.T("Msg.PrinterRouting.ContinueAnyway"));
                    return MessageBox.Show(msg.ToString(), Loc.T("Printers.Routing.WindowTitle"),
                        MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;
                }
                msg.Append("\n" + Loc.T("Msg.PrinterRouting.OpenSettingsHint"));
                MessageBox.Show(msg.ToString(), Loc.T("Printers.Routing.WindowTitle"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return true;
            }
            catch (Exception) { return true; }
        }

        /// <summary>Send a one-line test ticket to a specific printer — per-printer "Test print" button.</summary>
        public static void TestPrint(string printerName)
        {
            try
            {
                string resolved = ResolveInstalled(printerName);
                if (resolved == null)
                {
                    MessageBox.Show(Loc.F("Msg.PrinterRouting.PrinterNotAvailable", printerName),
                        Loc.T("Msg.Printers.TestPrint"), MessageBoxButton.OK, MessageBoxImage.Stop);
                    return;
                }
                var pd = new System.Drawing.Printing.PrintDocument
                {
                    DefaultPageSettings = { PaperSize = new System.Drawing.Printing.PaperSize("Custom80mm", 315, 1169), Margins = new System.Drawing.Printing.Margins(0, 0, 0, 0) },
                    PrinterSettings = { PrinterName = resolved }
                };
                pd.PrintPage += (s, e) =>
                {
                    var g = e.Graphics;
                    // The fonts are created and disposed inside each page callback, so nothing
                    // outlives the print job.
                    using (var title = new System.Drawing.Font(Loc.PrintFontFamily, 12, System.Drawing.FontStyle.Bold))
                    using (var line = new System.Drawing.Font(Loc.PrintFontFamily, 9, System.Drawing.FontStyle.Regular))
                    {
                        g.DrawString("TORVIREL — " + Loc.P("Print.TestPage.Title"), title, System.Drawing.Brushes.Black, 10, 10);
                        g.DrawString(resolved, line, System.Drawing.Brushes.Black, 10, 40);
                        g.DrawString(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), line, System.Drawing.Brushes.Black, 10, 60);
                    }
                };
                pd.Print();
            }
            catch (Exception ex)
            {
                // Driver and spooler errors from Print surface here with the exception text rather
                // than propagating.
                MessageBox.Show(Loc.F("Msg.PrinterRouting.TestPrintFailed", ex.Message), Loc.T("Msg.Printers.TestPrint"), MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        /// <summary>
        /// Per-printer ticket count: if ANY live GroupPrinter row maps this printer with Copies > 0, the
        /// highest such value wins; otherwise fall back to the caller's global count (Copies = 0 = use global).
        /// </summary>
        public static int CopiesFor(string printerName, int globalCount)
        {
            try
            {
                // The maximum is taken across every group bound to this printer. One group asking
                // for 3 copies makes every ticket to that printer 3 copies, e.g. copies of 0, 2
                // and 3 give 3, and all zeros give globalCount.
                int max = Rows()
                    .Where(x => !x.Deleted && x.Copies > 0 && string.Equals(x.PrinterName, printerName, StringComparison.OrdinalIgnoreCase))
                    .Select(x => x.Copies)
                    .DefaultIfEmpty(0)
                    .Max();
                return max > 0 ? max : globalCount;
            }
            catch (Exception) { return globalCount; }
        }
    }
}
