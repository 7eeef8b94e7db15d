/*
 * Exercises GroupRules, which adds, renames, deletes and revives menu groups in the Groups set
 * loaded into My.Entities. It also exercises LowStockAlertSelector, which keeps the alert
 * frequency and the last day shown in files. Each group test seeds or loads rows, sets a fresh
 * My.Entities and loads the sets the rules read. It then disposes and nulls the context in
 * finally, so the static context is not left to other tests. The first test shows that refusals
 * change nothing, and the second walks one group through its whole life, checking the database
 * through separate contexts.
 */
using System;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Reflection;
using QuateFen.Helper;
using QuateFen.Model;
using Xunit;

namespace QuateFen.Tests
{
    /// <summary>
    /// The rules behind the group windows (AddGroups_V2, EditG, AddGroups) and the low-stock
    /// alert's frequency. GroupRules works on the shared My.Entities.
    /// </summary>
    [Collection("QuateFen.db")]
    public class InventoryTests
    {
        /// <summary>The refusals return before anything is saved, so they run everywhere.</summary>
        [SqliteFact]
        public void GroupRules_RefuseBlankDuplicateSystemAndDeletedNames_AndChangeNothing()
        {
            // Seeds through a separate context: a live group, a deleted one, the system group if
            // none has its name yet, and two menu rows of the live group, one of them deleted.
            using (var db = new MatrixEntities())
            {
                db.Groups.Add(new Group { Type_Group = "عصائر", Printer = "P1" });
                db.Groups.Add(new Group { Type_Group = "مخبوزات", Deleted = true });
                // Adds the system group only when no row has its name, so reruns against the same
                // file don't add a second one.
                if (!db.Groups.Any(g => g.Type_Group == GroupRules.SystemGroupName))
                    db.Groups.Add(new Group { Type_Group = GroupRules.SystemGroupName });
                db.Menus.Add(new TheMenu { Name = "برتقال", Barcode = "601", Marka = "عصائر" });
                db.Menus.Add(new TheMenu { Name = "مانجو", Barcode = "602", Marka = "عصائر", Deleted = true });
                db.SaveChanges();
            }

            // A fresh shared context, so the rules see the rows loaded from the database.
            My.Entities = new MatrixEntities();
            try
            {
                My.Entities.Groups.Load();
                My.Entities.Menus.Load();
                Group juices = My.Entities.Groups.Local.Single(g => g.Type_Group == "عصائر");
                // Needs exactly one live system group.
                Group system = My.Entities.Groups.Local.Single(g => g.Type_Group == GroupRules.SystemGroupName && !g.Deleted);

                // Names are trimmed before they are checked: blank gives Empty, and "  عصائر "
                // matches the existing group.
                Assert.Equal(GroupAddOutcome.Empty, GroupRules.AddOrRevive("   ", "P1", "", out _));
                Assert.Equal(GroupAddOutcome.Duplicate, GroupRules.AddOrRevive("  عصائر ", "P2", "", out Group none));
                // On a refusal the out group is null.
                Assert.Null(none);

                Assert.Equal(GroupRenameOutcome.Empty, GroupRules.Rename(juices, " ", "", ""));
                // Renaming to the system group's name counts as a duplicate.
                Assert.Equal(GroupRenameOutcome.Duplicate, GroupRules.Rename(juices, GroupRules.SystemGroupName, "", ""));
                // A name held by a deleted group is refused as DeletedName; a rename does not
                // revive it.
                Assert.Equal(GroupRenameOutcome.DeletedName, GroupRules.Rename(juices, "مخبوزات", "", ""));
                Assert.True(GroupRules.IsSystemGroup(system));
                // The system group can be neither renamed nor deleted.
                Assert.Equal(GroupRenameOutcome.SystemGroup, GroupRules.Rename(system, "أخرى", "", ""));
                Assert.False(GroupRules.Delete(system));

                // Only live menu rows count toward the delete prompt's note.
                Assert.Equal(1, GroupRules.LiveItemCount(juices));
                Assert.Equal("عصائر", juices.Type_Group);
                Assert.False(system.Deleted);
                // None of the refusals left a pending change in the shared context.
                Assert.False(My.Entities.ChangeTracker.HasChanges());
            }
            finally
            {
                // Disposes and clears the static context so later tests don't pick up this one.
                My.Entities.Dispose();
                My.Entities = null;
            }
        }

        [SqliteFact]
        public void GroupRules_AddRenameDeleteAndRevive_KeepOneRowPerName()
        {
            My.Entities = new MatrixEntities();
            try
            {
                // The rules look at the context's local set, as the windows do after loading it.
                My.Entities.Groups.Load();
                // The added name is stored trimmed.
                Assert.Equal(GroupAddOutcome.Added, GroupRules.AddOrRevive("  مشروبات ", "P1", "Bar", out Group drinks));
                Assert.Equal("مشروبات", drinks.Type_Group);
                Assert.Equal(GroupAddOutcome.Duplicate, GroupRules.AddOrRevive("مشروبات", "P2", "Bar", out _));

                // A menu row and a printer route for the group, saved so the rename and delete
                // below have rows to carry along.
                My.Entities.Menus.Add(new TheMenu { Name = "شاي", Barcode = "501", Marka = "مشروبات" });
                My.Entities.GroupPrinters.Add(new GroupPrinter { Group_ID = drinks.ID, PrinterName = "P1", Copies = 1 });
                My.Entities.SaveChanges();

                // A rename relabels the group's menu rows; a blank printer keeps the current one.
                Assert.Equal(GroupRenameOutcome.Ok, GroupRules.Rename(drinks, "مشروبات ساخنة", "", ""));
                Assert.Equal("P1", drinks.Printer);
                // The menu row, found by barcode, follows the rename in the local set.
                Assert.Equal("مشروبات ساخنة", My.Entities.Menus.Local.Single(m => m.Barcode == "501").Marka);

                // Delete takes the routing rows with it, in the database too.
                Assert.True(GroupRules.Delete(drinks));
                // A new context reads the stored rows, so Delete must have saved its changes.
                using (var db = new MatrixEntities())
                {
                    Assert.True(db.Groups.Single(g => g.ID == drinks.ID).Deleted);
                    Assert.True(db.GroupPrinters.Single(p => p.Group_ID == drinks.ID).Deleted);
                }

                // Adding the name again brings the deleted row back instead of a second row.
                Assert.Equal(GroupAddOutcome.Revived, GroupRules.AddOrRevive("مشروبات ساخنة", "P2", "Kitchen", out Group revived));
                // Same instance: reviving reuses the tracked row, clears Deleted and takes the new
                // printer.
                Assert.Same(drinks, revived);
                Assert.False(revived.Deleted);
                Assert.Equal("P2", revived.Printer);
                // Only one row holds the name in the database.
                using (var db = new MatrixEntities())
                    Assert.Equal(1, db.Groups.Count(g => g.Type_Group == "مشروبات ساخنة"));

                // The system group may change its printer but not its name.
                Group system = GroupRules.FindLive(GroupRules.SystemGroupName);
                if (system == null)
                    Assert.Equal(GroupAddOutcome.Added, GroupRules.AddOrRevive(GroupRules.SystemGroupName, "P1", "", out system));
                // Renaming to its own name with a new printer is accepted.
                Assert.Equal(GroupRenameOutcome.Ok, GroupRules.Rename(system, GroupRules.SystemGroupName, "P3", ""));
                Assert.Equal("P3", system.Printer);
            }
            finally
            {
                My.Entities.Dispose();
                My.Entities = null;
            }
        }

        /// <summary>
        /// Clears the private static cache so Current and ShouldShow read the files again, as at a
        /// new start.
        /// </summary>
        private static void ForgetCache()
            => typeof(LowStockAlertSelector).GetField("_cache", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

        /// <summary>
        /// Path of a file in the QuateFen folder under the fixture's LocalApplicationData.
        /// </summary>
        private static string AlertFile(string name)
            => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QuateFen", name);

        [Fact]
        public void LowStockAlert_OncePerDay_ShowsOnlyTheFirstTimeEachDay_AndTheChoiceIsKept()
        {
            // With no last-shown record, today's first check must show.
            File.Delete(AlertFile("low_stock_alert_last.txt"));
            LowStockAlertSelector.Set(LowStockAlertSelector.AlertFrequency.OncePerDay);
            ForgetCache();
            Assert.Equal(LowStockAlertSelector.AlertFrequency.OncePerDay, LowStockAlertSelector.Current);
            // The first call today shows and records the day, and the second doesn't; with the
            // cache cleared it still doesn't, so the record is in the file, not only in memory.
            Assert.True(LowStockAlertSelector.ShouldShow());
            Assert.False(LowStockAlertSelector.ShouldShow());
            ForgetCache();
            Assert.False(LowStockAlertSelector.ShouldShow());

            // Off never shows; EveryOpen shows on each call whatever the record says.
            LowStockAlertSelector.Set(LowStockAlertSelector.AlertFrequency.Off);
            Assert.False(LowStockAlertSelector.ShouldShow());
            LowStockAlertSelector.Set(LowStockAlertSelector.AlertFrequency.EveryOpen);
            Assert.True(LowStockAlertSelector.ShouldShow());
            Assert.True(LowStockAlertSelector.ShouldShow());

            // A number the enum does not know falls back to showing on every open.
            File.WriteAllText(AlertFile("low_stock_alert_mode.txt"), "7");
            ForgetCache();
            Assert.Equal(LowStockAlertSelector.AlertFrequency.EveryOpen, LowStockAlertSelector.Current);
        }
    }
}
