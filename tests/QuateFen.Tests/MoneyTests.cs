/*
 * Writes the journal rows of two shifts into the shared test database and checks the drawer
 * balance, the shift's totals and the financial summary read back from them. Every figure is taken
 * for one shift only, so the second shift's rows act as noise that must not leak in.
 * Variables.CalculateShiftRased reads My.CurrentShift, which the test sets and then restores so
 * other tests in the collection see it unchanged. An unknown shift id and a null current shift
 * both give zeros.
 */
using System;
using QuateFen.Helper;
using QuateFen.Model;
using Xunit;

namespace QuateFen.Tests
{
    /// <summary>
    /// The drawer balance and the shift summary over the journal rows (DaftarToDays) of a shift,
    /// written the way the sales, purchase, expense and safe windows write them.
    /// </summary>
    [Collection("QuateFen.db")]
    public class MoneyTests
    {
        /// <summary>
        /// Paid, delivery, service and discount default to zero, so most rows carry only a type and
        /// an amount.
        /// </summary>
        private static void Row(Shift shift, string type, decimal amount, decimal paid = 0m,
            decimal delivery = 0m, decimal service = 0m, decimal discount = 0m)
        {
            My.Entities.DaftarToDays.Add(new DaftarToDay
            {
                Shift = shift, Type_Sand = type, Amount = amount, Paid = paid, Delievery = delivery,
                TotalService = service, TotalDisLE = discount, Time = DateTime.Now, NameMandoub = "0"
            });
        }

        [SqliteFact]
        public void ShiftRows_GiveTheDrawerBalance_TheShiftTotals_AndTheSummary()
        {
            Shift shift = My.Entities.Shifts.Add(new Shift { StartTime = DateTime.Now, Name_Store = "الفرع" });
            // A second shift in the same store; its rows must not reach any of the first shift's
            // figures.
            Shift other = My.Entities.Shifts.Add(new Shift { StartTime = DateTime.Now, Name_Store = "الفرع" });
            // Amount 1200 but paid 1000: the sales figures below count what was paid, 1000 + 80 =
            // 1080.
            Row(shift, "فاتورة مبيعات", 1200m, paid: 1000m, delivery: 50m, service: 30m, discount: 10m);
            Row(shift, "فاتورة مبيعات", 80m, paid: 80m);
            Row(shift, "تحصيل دفعة من عميل", 200m);
            Row(shift, "صرف مرتجع مبيعات", 150m);
            Row(shift, "تسديد دفعة لعميل", 50m);
            Row(shift, "فاتورة مشتريات", 500m, paid: 400m);
            Row(shift, "تسديد دفعة للمورد", 30m);
            Row(shift, "صرف مرتجع مشتريات", 10m);
            Row(shift, "تحصيل دفعة من المورد", 20m);
            Row(shift, "رصيد مستلم من الخزنة", 300m);
            Row(shift, "ترحيل الي الخزنة", 500m);
            Row(shift, "سند مصروفات", 100m, paid: 100m);
            Row(shift, "تكاليف خدمة", 20m, paid: 20m);
            // Money that only moves inside the safe does not reach the drawer.
            Row(shift, "رصيد مضاف للخزنة", 700m);
            // Large values, so any leak from this shift would show in every assertion.
            Row(other, "فاتورة مبيعات", 999m, paid: 999m, delivery: 9m);
            Row(other, "سند مصروفات", 999m, paid: 999m);
            My.Entities.SaveChanges();

            // My.CurrentShift is shared state, kept here to be put back in the finally block.
            Shift saved = My.CurrentShift;
            try
            {
                My.CurrentShift = shift;
                // Sales 1080 + collected 200 - refunds 150 - paid back 50 = 1080; purchases
                // 400 + 30 - 10 - 20 = 400; 1080 + 300 from the safe - 400 - 100 expenses
                // - 500 to the safe + 20 service costs = 400.
                Assert.Equal(400m, Variables.CalculateShiftRased());
                Assert.Equal(1080m, shift.TotalSales);
                Assert.Equal(150m, shift.TotalRecallSales);
                Assert.Equal(400m, shift.TotalPu);
                // Only the 10 of the purchase refund row.
                Assert.Equal(10m, shift.TotalRecallPu);
                Assert.Equal(100m, shift.TotalExpenses);
                // The delivery, service and discount totals come from the one sales row that
                // carries them.
                Assert.Equal(50m, shift.TotalDelievery);
                Assert.Equal(30m, shift.TotalSer);
                Assert.Equal(10m, shift.TotalDisc);

                Variables.FinancialSummary summary = Variables.GetFinancialSummaryByShiftId(shift.ID);
                Assert.Equal(1080m, summary.TotalSales);
                Assert.Equal(400m, summary.TotalPurchases);
                Assert.Equal(100m, summary.TotalExpenses);
                Assert.Equal(50m, summary.TotalDelievery);
                // One row in the shift has a delivery, so the count is 1.
                Assert.Equal(1m, summary.TotalDelieveryCount);

                // A shift id with no rows gives zeros rather than failing.
                Variables.FinancialSummary none = Variables.GetFinancialSummaryByShiftId(-1);
                Assert.Equal(0m, none.TotalSales + none.TotalPurchases + none.TotalExpenses + none.TotalDelieveryCount);

                // With no current shift the balance is 0, whatever rows exist.
                My.CurrentShift = null;
                Assert.Equal(0m, Variables.CalculateShiftRased());
            }
            finally
            {
                My.CurrentShift = saved;
            }
        }
    }
}
