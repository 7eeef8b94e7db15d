/*
 * Checks two purchase paths: turning a weighed-item scale barcode into a product code and
 * kilograms, and saving a supplier credit bill through Entity Framework against the SQLite
 * database. The save test builds and commits the bill, stock change and log row in one context. It
 * then opens a second context, so its assertions read stored rows rather than tracked objects.
 * Being in the QuateFen.db collection, it runs inside the shared temporary directory where the
 * program creates its database file.
 */
using System;
using System.Linq;
using QuateFen.Model;
using QuateFen.Windows.Purchases;
using Xunit;

namespace QuateFen.Tests
{
    [Collection("QuateFen.db")]
    public class PurchasesTests
    {
        [Fact]
        public void ScaleLabel_GivesTheProductCodeAndTheWeightInKilograms()
        {
            // Two prefix digits, five of product code, five of grams, then a check digit.
            var label = new PurchasesNew.WeightBarcodeInfo("2100123004509");
            // The product-code field 00123 becomes 123 with its leading zeros dropped, and the
            // weight field 00450 grams becomes 450 / 1000 = 0.45 kg.
            Assert.Equal(123, label.Barcode);
            Assert.Equal(0.45m, label.Weight);

            // Seven characters are too few for the thirteen-digit layout, so construction fails
            // with FormatException instead of yielding a partial label.
            Assert.Throws<FormatException>(() => new PurchasesNew.WeightBarcodeInfo("2100123"));
        }

        [SqliteFact]
        public void PurchaseSave_AddsTheStock_AndItsLogRowCarriesTheBalanceBeforeAndAfter()
        {
            int logId, connectorId, supplierId;
            using (var db = new MatrixEntities())
            {
                var supplier = new Supplier { Name = "مورد الدقيق", CodeSup = "1001" };
                // This store-product link starts with 4 in stock; the purchase below raises it to
                // 10.
                var connector = new Store_Product_Connector
                {
                    Store = new Store { Name = "مخزن المشتريات" },
                    Product = new Product { Name = "دقيق", Barcode = "5001", FullExport = 2m },
                    Amount = 4m
                };
                db.Suppliers.Add(supplier);
                db.Stores_Products.Add(connector);
                db.SaveChanges();

                // What PurchasesNew.SaveBill does for a credit bill of 6 at 2.5 with 10 paid down.
                var bill = new BillSuplier { Supplier = supplier, Time = DateTime.Now, BillType = BillTypesSup.Postpay };
                var line = new BillItemSuplier { Amount = 6m, Price = 2.5m, OwnerBill = bill, SelectedConnector = connector, xElmo3tr = "دقيق" };
                bill.BillItemSupliers.Add(line);
                bill.PaymentSupliers.Add(new PaymentSuplier { Amount = 10m, PaidPill = bill, Time = DateTime.Now });
                // 6 × 2.5 = 15, less the 10 paid, leaves 5 owed, so a wallet starting at 0 ends at
                // −5, which the last assertion expects.
                supplier.CurrentWallet -= bill.RemainingPrice;
                connector.Amount += line.Amount;
                // FullExport is overwritten with the purchase price, 2 becoming 2.5, which the
                // reopened context checks.
                connector.Product.FullExport = line.Price;
                // BalanceBefore and BalanceAfter are left unset here; the assertions expect saving
                // to fill them from the link's stock, 4 before and 10 after.
                var log = new Product_Log
                {
                    Product = connector.Product,
                    Store = connector.Store,
                    ProID = connector.Product.ID,
                    Name = connector.Product.Name,
                    Price = line.Price,
                    QTY = line.Amount,
                    SanedType = "مشتريات",
                    DateAdd = DateTime.Now
                };
                db.Product_Log.Add(log);
                db.BillSupliers.Add(bill);
                db.SaveChanges();
                // The IDs exist only after SaveChanges, when the database has assigned them, and
                // they carry the rows over to the fresh context below.
                logId = log.ID;
                connectorId = connector.ID;
                supplierId = supplier.ID;
            }

            using (var db = new MatrixEntities())
            {
                Product_Log log = db.Product_Log.Single(l => l.ID == logId);
                Assert.Equal(4m, log.BalanceBefore);
                Assert.Equal(10m, log.BalanceAfter);
                Assert.Equal(10m, db.Stores_Products.Single(c => c.ID == connectorId).Amount);
                Assert.Equal(2.5m, db.Stores_Products.Single(c => c.ID == connectorId).Product.FullExport);
                // The log covers the whole change, so no adjustment row was added beside it.
                Assert.DoesNotContain(db.Product_Log.Where(l => l.Store.Name == "مخزن المشتريات").ToList(),
                    l => l.ID != logId && l.BalanceAfter == 10m);
                Assert.Equal(-5m, db.Suppliers.Single(s => s.ID == supplierId).CurrentWallet);
            }
        }
    }
}
