using QuateFen.Helper;
using QuateFen.Model;
using System;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Windows.Data;

namespace QuateFen.Helper
{
    /// <summary>
    /// Shared menu-group name/lifecycle rules used by every window that adds, renames or deletes groups.
    /// </summary>
    public static class GroupRules
    {
        /// <summary>The system group. It must never be renamed or deleted.</summary>
        public const string SystemGroupName = "المنتجات";

        /// <summary>Trim only.</summary>
        public static string Normalize(string name)
        {
            // Null becomes an empty string, so callers can test Length == 0 for blank input.
            return (name ?? "").Trim();
        }

        /// <summary>Normalized, case-insensitive comparison used by the window-facing rules.</summary>
        public static bool SameName(string a, string b)
        {
            return string.Equals(Normalize(a), Normalize(b), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>True for the protected system group.</summary>
        public static bool IsSystemGroup(Group g)
        {
            return g != null && SameName(g.Type_Group, SystemGroupName);
        }

        /// <summary>Live (not deleted) group with this name, other than <paramref name="exceptId"/>.
        /// An exact ordinal match is preferred over a <see cref="SameName"/> match.</summary>
        public static Group FindLive(string name, int exceptId = 0)
        {
            // NoAutoDetect wraps reads of Local. The same pattern appears around every Local scan
            // in this class.
            using (new EfPerf.NoAutoDetect())
            {
                var live = My.Entities.Groups.Local
                    .Where(g => !g.Deleted && g.ID != exceptId);
                // The exact ordinal match goes first, so when two live groups differ only by case
                // or spacing, the one typed exactly is returned.
                return live.FirstOrDefault(g => string.Equals(g.Type_Group, name, StringComparison.Ordinal))
                    ?? live.FirstOrDefault(g => SameName(g.Type_Group, name));
            }
        }

        /// <summary>The most recent deleted group with this name on the local set.</summary>
        public static Group FindDeleted(string name)
        {
            using (new EfPerf.NoAutoDetect())
            {
                // The highest ID wins when several deleted rows share the name, so a revival picks
                // the newest one.
                return My.Entities.Groups.Local
                    .Where(g => g.Deleted && SameName(g.Type_Group, name))
                    .OrderByDescending(g => g.ID)
                    .FirstOrDefault();
            }
        }

        /// <summary>Live, non-deleted menu rows in a group. Exact name match.</summary>
        public static int LiveItemCount(Group g)
        {
            if (g == null) return 0;
            using (new EfPerf.NoAutoDetect())
            {
                // This uses an ordinal comparison on the stored name, matching how Rename relabels
                // Marka, so counts stay consistent after a rename.
                return My.Entities.Menus.Local
                    .Count(m => !m.Deleted && string.Equals(m.Marka, g.Type_Group, StringComparison.Ordinal));
            }
        }

        /// <summary>
        /// The grid's data source: a live view over the context's local Groups set, showing live rows only.
        /// </summary>
        public static ICollectionView LiveView(bool includeSystemGroup = true)
        {
            ListCollectionView view;
            using (new EfPerf.NoAutoDetect())
            {
                view = new ListCollectionView(My.Entities.Groups.Local);
            }
            // Live filtering on Deleted and Type_Group makes a soft-deleted or renamed row leave
            // or enter the view without a refresh.
            view.Filter = o => o is Group g && !g.Deleted && (includeSystemGroup || !IsSystemGroup(g));
            try
            {
                if (view.CanChangeLiveFiltering)
                {
                    view.LiveFilteringProperties.Add(nameof(Group.Deleted));
                    view.LiveFilteringProperties.Add(nameof(Group.Type_Group));
                    view.IsLiveFiltering = true;
                }
            }
            catch (Exception) { /* live filtering is a nicety, not a requirement */ }
            return view;
        }

        /// <summary>
        /// The shared Add rule: a soft-deleted group with the same name is REVIVED instead of creating a
        /// second row; a revival also soft-deletes live junction rows left under that group. Changes are
        /// saved immediately and reverted in memory on save failure.
        /// </summary>
        public static GroupAddOutcome AddOrRevive(string typedName, string printer, string section,
                                                  out Group group)
        {
            group = null;
            string name = Normalize(typedName);
            if (name.Length == 0) return GroupAddOutcome.Empty;

            // The live-duplicate check runs before the revive path, so a deleted twin is never
            // revived alongside a live group of the same name.
            if (FindLive(name) != null) return GroupAddOutcome.Duplicate;

            Group existing = FindDeleted(name);
            if (existing != null)
            {
                string old = existing.Printer, oldSec = existing.Section;
                // The old routing rows are captured before Deleted is flipped. The revived group
                // then starts with no junction rows and routes from the new Printer scalar.
                var priorRouting = LiveRoutingOf(existing);
                existing.Deleted = false;
                existing.Printer = printer;
                existing.Section = section;
                foreach (var j in priorRouting) j.Deleted = true;
                if (!My.Entities.TrySaveChangesWithMessageBox("إرجاع مجموعة محذوفة"))
                {
                    existing.Deleted = true;
                    existing.Printer = old;
                    existing.Section = oldSec;
                    foreach (var j in priorRouting) j.Deleted = false;
                    // After the in-memory values are restored, the entries are forced back to
                    // Unchanged, so a later unrelated save does not write these reverted edits.
                    Settle(existing);
                    foreach (var j in priorRouting) Settle(j);
                    // The cache is cleared even on failure, because ResolveForGroup may have
                    // cached state from between the edit and the revert.
                    PrinterRouting.InvalidateCache();
                    return GroupAddOutcome.SaveFailed;
                }
                PrinterRouting.InvalidateCache();
                group = existing;
                return GroupAddOutcome.Revived;
            }

            Group g = new Group { Type_Group = name, Printer = printer, Section = section };
            using (new EfPerf.NoAutoDetect())
            {
                My.Entities.Groups.Add(g);
            }
            if (!My.Entities.TrySaveChangesWithMessageBox("إضافة مجموعة"))
            {
                // The new group is detached rather than left Added, otherwise the next SaveChanges
                // anywhere would retry the insert.
                Detach(g);
                return GroupAddOutcome.SaveFailed;
            }
            group = g;
            return GroupAddOutcome.Added;
        }

        /// <summary>
        /// Soft-delete a group and ALL its live junction rows in ONE save. Reverts everything on save failure.
        /// </summary>
        public static bool Delete(Group g)
        {
            if (g == null || IsSystemGroup(g)) return false;
            // The rows are loaded before the group is flagged, so the group and its routing change
            // together in a single save.
            var rows = LiveRoutingOf(g);
            g.Deleted = true;
            foreach (var r in rows) r.Deleted = true;
            if (!My.Entities.TrySaveChangesWithMessageBox("حذف مجموعة"))
            {
                g.Deleted = false;
                foreach (var r in rows) r.Deleted = false;
                Settle(g);
                foreach (var r in rows) Settle(r);
                PrinterRouting.InvalidateCache();
                return false;
            }
            PrinterRouting.InvalidateCache();
            return true;
        }

        /// <summary>
        /// Shared Edit rule: blank/system/duplicate/deleted-name refusals; on a rename the menu rows are
        /// relabelled to the new name. Reverts everything on save failure.
        /// </summary>
        public static GroupRenameOutcome Rename(Group g, string typedName, string printer, string section)
        {
            string name = Normalize(typedName);
            if (name.Length == 0) return GroupRenameOutcome.Empty;
            // The system group may still change printer, section, or the case and spacing of its
            // name; only a different name is refused.
            if (IsSystemGroup(g) && !SameName(name, g.Type_Group)) return GroupRenameOutcome.SystemGroup;
            // Same name after trimming keeps the STORED name, so group and menu rows are not relabelled.
            if (string.Equals(name, Normalize(g.Type_Group), StringComparison.Ordinal)) name = g.Type_Group;

            Group live = FindLive(name, g.ID);
            // A live match that is SameName-equal to this group's current name is allowed, which
            // permits case-only renames.
            if (live != null && !SameName(g.Type_Group, live.Type_Group)) return GroupRenameOutcome.Duplicate;
            // A name held by a deleted group is refused, so AddOrRevive can still revive that
            // group later by name.
            if (!SameName(name, g.Type_Group) && FindDeleted(name) != null) return GroupRenameOutcome.DeletedName;

            string oldName = g.Type_Group, oldPrinter = g.Printer, oldSection = g.Section;
            var relabeled = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<TheMenu, string>>();
            g.Type_Group = name;
            // Blank printer or section values keep the current ones instead of clearing them.
            if (!string.IsNullOrWhiteSpace(printer)) g.Printer = printer;
            if (!string.IsNullOrWhiteSpace(section)) g.Section = section;

            if (!string.Equals(oldName, name, StringComparison.Ordinal))
            {
                // The whole Menus table is loaded so rows not yet tracked are also relabelled. If
                // the load fails, only already-tracked rows are renamed.
                try { My.Entities.Menus.Load(); } catch (Exception) { }   // every menu row, incl. ones this context never loaded
                foreach (TheMenu mi in My.Entities.Menus.Local.Where(x => string.Equals(x.Marka, oldName, StringComparison.Ordinal)).ToList())
                {
                    relabeled.Add(new System.Collections.Generic.KeyValuePair<TheMenu, string>(mi, mi.Marka));
                    mi.Marka = name;
                }
            }

            if (!My.Entities.TrySaveChangesWithMessageBox("تعديل المجموعة"))
            {
                g.Type_Group = oldName;
                g.Printer = oldPrinter;
                g.Section = oldSection;
                foreach (var r in relabeled) r.Key.Marka = r.Value;
                Settle(g);
                foreach (var r in relabeled) Settle(r.Key);
                // The cache is not cleared here because routing is keyed by ID and the group's
                // printer has been restored.
                return GroupRenameOutcome.SaveFailed;
            }
            PrinterRouting.InvalidateCache();
            return GroupRenameOutcome.Ok;
        }

        /// <summary>LIVE (junction Deleted=false) routing rows of a group, after loading the whole
        /// GroupPrinters table. Empty when the set cannot be read.</summary>
        private static System.Collections.Generic.List<GroupPrinter> LiveRoutingOf(Group g)
        {
            try
            {
                // The whole table is loaded first so rows this context never saw are also
                // soft-deleted with the group.
                My.Entities.GroupPrinters.Load();
                using (new EfPerf.NoAutoDetect())
                {
                    return My.Entities.GroupPrinters.Local
                        .Where(x => x.Group_ID == g.ID && !x.Deleted).ToList();
                }
            }
            catch (Exception) { return new System.Collections.Generic.List<GroupPrinter>(); }
        }

        /// <summary>Mark an entity Unchanged after a failed save.</summary>
        private static void Settle(object entity)
        {
            try { My.Entities.Entry(entity).State = System.Data.Entity.EntityState.Unchanged; }
            catch (Exception) { }
        }

        private static void Detach(object entity)
        {
            try { My.Entities.Entry(entity).State = System.Data.Entity.EntityState.Detached; }
            catch (Exception) { }
        }
    }
}
