/*
 * Checks MatrixEntities against the SQLite file in several ways. A new database must get a table
 * for every entity set, and the compiled model cached by EfModelCache must open the same file.
 * SaveChanges must stamp stock balances on Product_Log rows, WaitingBillCleanup must mark and
 * unmark deletions on the shared My.Entities, and TableBookingService must refuse a second
 * booking. Rows added here are not removed, so the assertions look up their own rows by name, key
 * or status instead of counting whole tables.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;
using System.Linq;
using QuateFen.Helper;
using QuateFen.Model;
using Xunit;

namespace QuateFen.Tests
{
    [Collection("QuateFen.db")]
    public class DataLayerTests
    {
        /// <summary>
        /// Lists table names straight from sqlite_master, apart from the EF model.
        /// </summary>
        private static List<string> Tables(DbContext ctx)
            => ctx.Database.SqlQuery<string>("SELECT name FROM sqlite_master WHERE type='table'").ToList();

        [SqliteFact]
        public void FreshDatabase_GetsEveryTable_AndTheCachedModelReadsBackWhatWasSaved()
        {
            using (var db = new MatrixEntities())
            {
                // The store-side (SSpace) container describes the sets as mapped to tables; each
                // set's Table name, or its Name when Table is null, must exist in the file.
                var container = ((IObjectContextAdapter)db).ObjectContext.MetadataWorkspace
                    .GetItems<EntityContainer>(DataSpace.SSpace).Single();
                var tables = Tables(db);
                Assert.All(container.EntitySets, set => Assert.Contains(set.Table ?? set.Name, tables));
                // The bill counter is the table that Login's own SQL rebuilds.
                Assert.Contains("Count_IDs", tables);
                // The singular name must not exist alongside the plural one.
                Assert.DoesNotContain("Count_ID", tables);
                // Counts the DbSet<> properties on the context; there must be at least as many
                // store sets, and extra sets without a property are allowed.
                int dbSets = typeof(MatrixEntities).GetProperties()
                    .Count(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>));
                Assert.True(container.EntitySets.Count >= dbSets);

                // The row saved here is what both later contexts must read back.
                db.Stores.Add(new Store { Name = "مخزن رئيسي" });
                db.SaveChanges();
            }

            // Once the first context has built the schema, the file reports having one and the
            // cached compiled model loads.
            Assert.True(EfModelCache.DbFileHasSchema());
            DbCompiledModel cached = EfModelCache.TryLoad();
            Assert.NotNull(cached);
            // A plain DbContext over the cached model and a new connection to the same file; true
            // makes the context own and dispose the connection.
            using (var again = new DbContext(new SQLiteConnection("Data Source=QuateFen.db;"), cached, true))
                Assert.Contains(again.Set<Store>().ToList(), s => s.Name == "مخزن رئيسي");
            // A second MatrixEntities in the same process must read the same row.
            using (var second = new MatrixEntities())
                Assert.Contains(second.Stores.ToList(), s => s.Name == "مخزن رئيسي");
        }

        /// <summary>
        /// Saves a new store, product and connector first, so later amount changes are tracked as
        /// modifications of a stored value.
        /// </summary>
        private static Store_Product_Connector NewStock(MatrixEntities db, decimal amount)
        {
            var store = new Store { Name = "مخزن" };
            var product = new Product { Name = "دقيق" };
            var connector = new Store_Product_Connector { Product = product, Store = store, Amount = amount };
            db.Stores_Products.Add(connector);
            db.SaveChanges();
            return connector;
        }

        [SqliteFact]
        public void SaveChanges_StampsBalances_AndAFailedSaveLeavesNoStamp()
        {
            using (var db = new MatrixEntities())
            {
                var connector = NewStock(db, 10m);
                // A purchase of 5 is logged in the same save that moves the connector from 10 to
                // 15.
                var log = new Product_Log { Product = connector.Product, Store = connector.Store, SanedType = "مشتريات", QTY = 5m };
                db.Product_Log.Add(log);
                connector.Amount = 15m;
                db.SaveChanges();
                // The save fills the log's balances from the connector's stored and new amounts.
                Assert.Equal(10m, log.BalanceBefore);
                Assert.Equal(15m, log.BalanceAfter);

                // A stock change with no log of its own gets an adjustment row.
                connector.Amount = 12m;
                db.SaveChanges();
                // The adjustment row is added to this context during the save, so Local finds it;
                // going from 15 to 12 gives QTY 3, the size of the drop.
                Product_Log auto = db.Product_Log.Local.Single(l => l.SanedType == StockBalanceStamper.AutoAdjustType);
                Assert.Equal(15m, auto.BalanceBefore);
                Assert.Equal(12m, auto.BalanceAfter);
                Assert.Equal(3m, auto.QTY);
            }

            using (var other = new MatrixEntities())
            {
                // Saves "dup" in its own context so that adding the same username again below
                // makes SaveChanges throw.
                other.Accountants.Add(new Accountant { Username = "dup" });
                other.SaveChanges();
            }
            using (var db = new MatrixEntities())
            {
                var connector = NewStock(db, 4m);
                var log = new Product_Log { Product = connector.Product, Store = connector.Store, SanedType = "توالف", QTY = 1m };
                db.Product_Log.Add(log);
                connector.Amount = 3m;
                db.Accountants.Add(new Accountant { Username = "dup" });
                // The whole save fails, and the log's balances stay null: no stamp outlives a
                // failed save.
                Assert.ThrowsAny<System.Exception>(() => db.SaveChanges());
                Assert.Null(log.BalanceBefore);
                Assert.Null(log.BalanceAfter);
            }
        }

        [SqliteFact]
        public void WaitingBillCleanup_MarksTheBillAndItsRowsDeleted_AndUndoRestoresThem()
        {
            // Uses the shared My.Entities, because the entity states checked below are read from
            // it.
            var bill = new WaitingBill();
            var item = new WaitingBillItem();
            bill.BillItems.Add(item);
            My.Entities.WaitingBills.Add(bill);
            My.Entities.SaveChanges();

            // MarkDeleted returns every entity it marked, here the bill and its item; that list is
            // what Undo takes back.
            List<object> marked = WaitingBillCleanup.MarkDeleted(bill);
            Assert.Contains(bill, marked);
            Assert.Contains(item, marked);
            Assert.Equal(EntityState.Deleted, My.Entities.Entry(bill).State);
            Assert.Equal(EntityState.Deleted, My.Entities.Entry(item).State);

            // Undo returns both to Unchanged, the state they had after the save.
            WaitingBillCleanup.Undo(marked);
            Assert.Equal(EntityState.Unchanged, My.Entities.Entry(bill).State);
            Assert.Equal(EntityState.Unchanged, My.Entities.Entry(item).State);
            // A new bill with no items, never added to the context, gives an empty list.
            Assert.Empty(WaitingBillCleanup.MarkDeleted(new WaitingBill()));
        }

        [SqliteFact]
        public void TableBooking_SecondBookingOfTheSameTableFails()
        {
            using (var db = new MatrixEntities())
            {
                // Status 0 is the state both bookings below expect.
                var table = new Tables { Status = 0, Color = "Green" };
                db.Tabless.Add(table);
                db.SaveChanges();

                // The first booking finds status 0 and sets status 1 and Red.
                Assert.True(TableBookingService.TryBook(db, table.ID, newStatus: 1, expectedStatus: 0, newColor: "Red").Succeeded);
                TableBookingService.BookingResult second = null;
                // The refusal's text is read through Loc, which needs WPF: under Mono only the
                // table row can tell that the second booking took nothing.
                try { second = TableBookingService.TryBook(db, table.ID, newStatus: 1, expectedStatus: 0, newColor: "Blue"); }
                catch (System.MissingMethodException) when (WpfFacade.InUse) { }
                // When the second call returned, it reports failure with no rows changed.
                if (second != null)
                {
                    Assert.False(second.Succeeded);
                    Assert.Equal(0, second.RowsAffected);
                }
                // Read with SQL so the tracked entity cannot hide the stored value; Red shows the
                // second booking wrote nothing.
                Assert.Equal("Red", db.Database.SqlQuery<string>("SELECT Color FROM Tabless WHERE ID = @p0", table.ID).Single());
            }
        }
    }
}
