/*
 * Tests the cashier's supporting logic without opening its window. StockGuard.ValidateAllRecipe
 * adds up recipe needs per stock row. PlayStationSession costs a session and counts down to its
 * end. A bill is saved and read back through MatrixEntities, TableBookingService frees tables, and
 * TablesLayoutSelector keeps its layout choice in a file. The two SqliteFact tests write to
 * QuateFen.db; the "QuateFen.db" collection keeps xUnit from running them at the same time as the
 * other classes in that collection. The settings tests change process-wide static state, and the
 * guard test puts WarnOnly back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using QuateFen.Helper;
using QuateFen.Model;
using Xunit;

namespace QuateFen.Tests
{
    /// <summary>
    /// What the cashier leans on outside its window: the stock guard's checkout preflight, the
    /// PC station sessions, a sold bill kept through MatrixEntities, the table freed at checkout
    /// and the tables layout kept between runs. The mode and layout files live under
    /// LocalApplicationData, a temporary directory set by the shared fixture.
    /// </summary>
    [Collection("QuateFen.db")]
    public class CashierTests
    {
        /// <summary>
        /// Builds an unsaved stock row holding only a product name and an amount, which is all the
        /// guard needs to name and compare it.
        /// </summary>
        private static Store_Product_Connector Stock(string name, decimal amount)
            => new Store_Product_Connector { Product = new Product { Name = name }, Amount = amount };

        /// <summary>
        /// Builds an unsaved bill line whose menu item carries the given recipe; the same name goes
        /// on the line and the menu, and the expected message below names lines by it.
        /// </summary>
        private static BillItem Line(string name, decimal amount, params RelatedItems[] recipe)
        {
            var menu = new TheMenu { Name = name, RelatedItemss = recipe.ToList() };
            return new BillItem { TheMenu = menu, Name = name, Amount = amount };
        }

        [Fact]
        public void StockGuard_FlagsARecipeShortOfStock_PassesOneThatIsCovered_AndChecksNothingWhenDisabled()
        {
            // One unit of flour in stock; the first line alone needs 2 × 0.3 = 0.6 of it, so it
            // fits.
            var flour = Stock("دقيق", 1m);
            // Cheese needs 2 × 0.1 = 0.2 of 5, and it stays covered even after the second line is
            // added.
            var cheese = Stock("جبنة", 5m);
            var items = new List<BillItem>
            {
                Line("برجر", 2m, new RelatedItems { Connector = flour, Amount = 0.3m }, new RelatedItems { Connector = cheese, Amount = 0.1m }),
            };
            // While everything is within stock, both active modes return an empty list.
            foreach (var mode in new[] { StockGuard.GuardMode.WarnOnly, StockGuard.GuardMode.Block })
                Assert.Empty(StockGuard.ValidateAllRecipe(items, mode));

            // A second line on the same flour: 0.6 + 0.5 is more than the 1 in stock.
            items.Add(Line("بيتزا", 1m, new RelatedItems { Connector = flour, Amount = 0.5m }));
            // Both lines are added up against the single flour row: 0.6 + 0.5 = 1.1 > 1. The
            // message gives the product, the lines that use it in order, the need and the stock;
            // cheese is not reported.
            foreach (var mode in new[] { StockGuard.GuardMode.WarnOnly, StockGuard.GuardMode.Block })
                Assert.Equal(new[] { "دقيق (برجر، بيتزا): 1.1 > 1" }, StockGuard.ValidateAllRecipe(items, mode));
            // Disabled reports nothing even with flour short.
            Assert.Empty(StockGuard.ValidateAllRecipe(items, StockGuard.GuardMode.Disabled));

            // Without a mode the check follows the one chosen in Settings.
            try
            {
                // StockGuardModeSelector.Set decides the mode the overload without a mode uses:
                // Disabled gives no messages, Block gives the one flour message.
                StockGuardModeSelector.Set(StockGuard.GuardMode.Disabled);
                Assert.Empty(StockGuard.ValidateAllRecipe(items));
                StockGuardModeSelector.Set(StockGuard.GuardMode.Block);
                Assert.Single(StockGuard.ValidateAllRecipe(items));
            }
            finally
            {
                // Restores WarnOnly even when an assertion fails, so later tests don't inherit
                // Block or Disabled.
                StockGuardModeSelector.Set(StockGuard.GuardMode.WarnOnly);
            }
        }

        [Fact]
        public void PlayStationSession_CostsItsMinutesAtTheHourlyRate_AndCountsDownToItsEnd()
        {
            // 90 minutes at 30 an hour: 1.5 × 30 = 45.
            var session = new PlayStationSession { SessionDuration = 90, HourlyRate = 30m };
            // TotalCost is read only after this call, which derives it from SessionDuration and
            // HourlyRate.
            session.CalculateTotalCost();
            Assert.Equal(45m, session.TotalCost);

            // Remaining time is measured from the clock at the call, so the bound allows for time
            // passing after EndTime is set: more than 9 minutes and at most 10.
            session.EndTime = DateTime.Now.AddMinutes(10);
            TimeSpan left = session.GetRemainingTime();
            Assert.True(left > TimeSpan.FromMinutes(9) && left <= TimeSpan.FromMinutes(10));

            // An EndTime already past gives a negative span, not zero.
            session.EndTime = DateTime.Now.AddMinutes(-1);
            Assert.True(session.GetRemainingTime() < TimeSpan.Zero);
        }

        [SqliteFact]
        public void SoldBill_KeepsItsItemsAndPayment_AndItsTotalsReadBack()
        {
            // The bill is saved in one context and read in a second, so the later assertions come
            // from stored rows, not from the first context's tracked objects.
            int billId;
            using (var db = new MatrixEntities())
            {
                var customer = new Customer { Name = "عميل نقدي", CodeCust = "1", Numper_Phone = "0", Company = "0" };
                var menu = new TheMenu { Name = "شاي", Price = 10m };
                var bill = new Bill
                {
                    Customer = customer,
                    OrderType = OrderTypes.InPlace,
                    BillType = BillTypes.Cash,
                    Service = 0.1m,
                    VAT = 0.14m,
                    Discount = 10m,
                    Time = DateTime.Now,
                };
                // Two lines of the same menu item that differ in Marka and price: 3 × 10 + 2 × 15
                // = 60.
                bill.BillItems.Add(new BillItem { TheMenu = menu, Name = menu.Name, Price = 10m, Amount = 3m, OwnerBill = bill, TimeA = DateTime.Now });
                bill.BillItems.Add(new BillItem { TheMenu = menu, Name = menu.Name, Marka = "كبير", Price = 15m, Amount = 2m, OwnerBill = bill, TimeA = DateTime.Now });
                // 60 + 6 service + 8.4 VAT, less 10 %.
                Assert.Equal(66.96m, bill.TotalPrice);
                // Pays exactly the computed total so the bill reads back as fully paid.
                bill.Payments.Add(new Payment { Amount = bill.TotalPrice, PaidPill = bill, Time = DateTime.Now });
                db.Bills.Add(bill);
                db.SaveChanges();
                // The key is assigned by SaveChanges and carried into the second context.
                billId = bill.ID;
            }

            using (var db = new MatrixEntities())
            {
                // Include brings the items, payments and customer into this fresh context; the
                // sums, totals and customer name below read them.
                Bill back = db.Bills.Include(b => b.BillItems).Include(b => b.Payments).Include(b => b.Customer)
                    .Single(b => b.ID == billId);
                Assert.Equal(2, back.BillItems.Count);
                // 3 + 2 across the two lines.
                Assert.Equal(5m, back.BillItems.Sum(i => i.Amount));
                Assert.Equal(66.96m, back.TotalPrice);
                Assert.Equal(66.96m, back.PaidPrice);
                // With the paid amount equal to the total, the bill counts as complete.
                Assert.True(back.IsCompleteBill);
                Assert.Equal(BillTypes.Cash, back.BillType);
                Assert.Equal(OrderTypes.InPlace, back.OrderType);
                Assert.Equal("عميل نقدي", back.Customer.Name);
            }
        }

        [SqliteFact]
        public void Checkout_FreesAHeldOrCheckedTable_AsBillSaveDoes()
        {
            using (var db = new MatrixEntities())
            {
                // One table held (Busy) and one waiting to be checked (Dirty); each is freed below
                // from its own status.
                var held = new Tables { StatusEnum = TableStatus.Busy };
                var check = new Tables { StatusEnum = TableStatus.Dirty };
                db.Tabless.Add(held);
                db.Tabless.Add(check);
                db.SaveChanges();

                // BillSave passes the status it read, so the table is freed only from that status.
                Assert.True(TableBookingService.TryBook(db, held.ID, 1, 0, "Green").Succeeded);
                // Arguments are table id, new status, expected status and new color; the expected
                // status differs because each table is freed from the status it was saved with.
                Assert.True(TableBookingService.TryBook(db, check.ID, 1, 3, "Green").Succeeded);
                // Reload rereads both rows so the status checked is the stored one, not the
                // tracked copy.
                db.Entry(held).Reload();
                db.Entry(check).Reload();
                Assert.Equal(TableStatus.Free, held.StatusEnum);
                Assert.Equal(TableStatus.Free, check.StatusEnum);
            }
        }

        [Fact]
        public void TablesLayout_KeepsItsChoiceBetweenRuns_AndFallsBackToT1OnABadFile()
        {
            // Reflection reaches the selector's private static _cache; setting it to null makes
            // the next Current read the file instead of the value kept by Set.
            var cache = typeof(TablesLayoutSelector).GetField("_cache",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            // The file Set writes, under the fixture's LocalApplicationData.
            string file = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "QuateFen", "tables_layout.txt");

            // Set followed by a cleared cache shows that the choice survives as it would across a
            // restart.
            TablesLayoutSelector.Set(TablesLayout.T5);
            cache.SetValue(null, null);
            Assert.Equal(TablesLayout.T5, TablesLayoutSelector.Current);

            // None of 0, 9 or the text T3 is accepted, and each falls back to T1; the layout is
            // left at T1 afterwards.
            foreach (string bad in new[] { "0", "9", "T3" })
            {
                System.IO.File.WriteAllText(file, bad);
                cache.SetValue(null, null);
                Assert.Equal(TablesLayout.T1, TablesLayoutSelector.Current);
            }
        }
    }
}
