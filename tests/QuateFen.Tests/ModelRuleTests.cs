/*
 * Checks the bill and bill-line arithmetic and the change notices that keep a bill's totals
 * current when one of its lines is edited.
 */
using System.Collections.Generic;
using System.ComponentModel;
using QuateFen.Model;
using Xunit;

namespace QuateFen.Tests
{
    public class ModelRuleTests
    {
        [Fact]
        public void BillTotal_AddsServiceVatAndDelivery_ThenAppliesExtraAndDiscount()
        {
            var bill = new Bill { Service = 0.1m, VAT = 0.14m, Delivery = 20m, ExtraInstallment = 5m, Discount = 10m };
            // One line of 25 × 4 = 100; service and VAT are fractions (10 and 14), so 100 + 10 +
            // 14 + 20 delivery = 144.
            bill.BillItems.Add(new BillItem { Price = 25m, Amount = 4m });
            // 136.8 is 144 × 0.95, which fits a 5% extra added and a 10% discount taken off.
            Assert.Equal(136.8m, bill.TotalPrice);

            bill.Payments.Add(new Payment { Amount = 136.8m });
            Assert.Equal(0m, bill.RemainingPrice);
            Assert.True(bill.IsCompleteBill);
        }

        [Fact]
        public void BillItemTotal_TakesTheLineDiscountAsAPercentage()
        {
            // 50 × 2 = 100, less 10% = 90.
            Assert.Equal(90m, new BillItem { Price = 50m, Amount = 2m, Discount = 10m }.Total);
        }

        [Fact]
        public void ItemChanges_AreTold_ToTheBillTotal()
        {
            var bill = new Bill();
            var item = new BillItem { Price = 10m, Amount = 1m };
            bill.BillItems.Add(item);
            var told = new List<string>();
            bill.PropertyChanged += (s, e) => told.Add(e.PropertyName);

            // Only the line is edited, so the bill must pass the change on for both sums to be
            // raised.
            item.Amount = 3m;

            Assert.Contains("TotalPrice", told);
            Assert.Contains("RemainingPrice", told);
            Assert.Equal(30m, bill.TotalPrice);
        }

        [Fact]
        public void SetWithNotif_ByLambda_NamesTheProperty()
        {
            var unit = new Unit();
            var told = new List<string>();
            ((INotifyPropertyChanged)unit).PropertyChanged += (s, e) => told.Add(e.PropertyName);
            // Exactly one notice, named by the property itself.
            unit.Type_Unit = "كيلو";
            Assert.Equal(new[] { "Type_Unit" }, told);
        }
    }
}
