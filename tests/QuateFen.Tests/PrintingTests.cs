using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using QuateFen.Helper;
using QuateFen.Model;
using QuateFen.Windows.Sales;
using Xunit;
using ZXing;

namespace QuateFen.Tests
{
    /// <summary>
    /// Kitchen routing, the printer-setup checks and the barcode images. The barcode image is
    /// written to the current directory, so these share the database tests' fresh directory.
    /// </summary>
    [Collection("QuateFen.db")]
    public class PrintingTests
    {
        [SqliteFact]
        public void ABillLineGoesToItsGroupsPrinters_ElseTheGroupsOldPrinter_ElseItsOwn_WhateverTheStrictFlag()
        {
            var bound = new Group { Type_Group = "مشويات-توجيه" };
            var legacy = new Group { Type_Group = "مشروبات-توجيه", Printer = " Bar " };
            var bare = new Group { Type_Group = "حلويات-توجيه" };
            My.Entities.Groups.Add(bound);
            My.Entities.Groups.Add(legacy);
            My.Entities.Groups.Add(bare);
            My.Entities.SaveChanges();
            PrinterRouting.Bind(bound, "Grill");
            PrinterRouting.Bind(bound, "grill ");
            PrinterRouting.Bind(bound, "Fryer");
            My.Entities.SaveChanges();

            foreach (bool strict in new[] { true, false })
            {
                PrinterRoutingStrictSelector.Set(strict);
                Assert.Equal(new[] { "Grill", "Fryer" }, PrinterRouting.ResolveForBillItem(new BillItem { SelectedConnectorGroup = bound, Printer = "Own" }));
                // Without a connector group the line is matched to its group by name.
                Assert.Equal(new[] { "Bar" }, PrinterRouting.ResolveForBillItem(new BillItem { SubGroup = "مشروبات-توجيه", Printer = "Own" }));
                Assert.Equal(new[] { "Own" }, PrinterRouting.ResolveForBillItem(new BillItem { SubGroup = "حلويات-توجيه", Printer = " Own " }));
                Assert.Empty(PrinterRouting.ResolveForBillItem(new BillItem { SubGroup = "لا يوجد" }));
            }

            // Once its last printer is unbound, the group no longer routes to it.
            PrinterRouting.Unbind(bound, "Grill");
            PrinterRouting.Unbind(bound, "Fryer");
            Assert.Equal(new[] { "Own" }, PrinterRouting.ResolveForBillItem(new BillItem { SelectedConnectorGroup = bound, Printer = "Own" }));

            // The strict flag only decides whether the misroute warning may stop printing; it is
            // kept in a file, so a new session (an empty cache) reads it back.
            PrinterRoutingStrictSelector.Set(true);
            typeof(PrinterRoutingStrictSelector).GetField("_cache", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Assert.True(PrinterRoutingStrictSelector.Current);
            PrinterRoutingStrictSelector.Set(false);
        }

        /// <summary>
        /// A restart is a new context and an empty cache: the section's two printers and one's
        /// own copy count are read back from the database, and binding again adds no second row.
        /// </summary>
        [SqliteFact]
        public void ASectionsPrintersAndCopies_AreReadBackAfterARestart()
        {
            try
            {
                My.Entities = new MatrixEntities();
                var section = new Group { Type_Group = "قسم-بعد-التشغيل" };
                My.Entities.Groups.Add(section);
                My.Entities.SaveChanges();
                PrinterRouting.Bind(section, "Hot");
                PrinterRouting.Bind(section, "Cold");
                My.Entities.GroupPrinters.Local.Single(x => x.PrinterName == "Cold").Copies = 3;
                My.Entities.SaveChanges();

                My.Entities = new MatrixEntities();
                PrinterRouting.InvalidateCache();
                Group again = My.Entities.Groups.Single(g => g.ID == section.ID);
                Assert.Equal(new[] { "Hot", "Cold" }, PrinterRouting.ResolveForBillItem(new BillItem { SelectedConnectorGroup = again }));
                Assert.Equal(3, PrinterRouting.CopiesFor("Cold", 1));
                Assert.Equal(1, PrinterRouting.CopiesFor("Hot", 1));
                PrinterRouting.Bind(again, "Cold");
                Assert.Equal(2, My.Entities.GroupPrinters.Local.Count(x => x.Group_ID == section.ID));
            }
            finally
            {
                My.Entities = null;
                PrinterRouting.InvalidateCache();
            }
        }

        /// <summary>
        /// Receipts and kitchen tickets number orders by the shift's counter rows, so the numbering
        /// restarts once the shift's end deletes them, though the key keeps climbing.
        /// </summary>
        [SqliteFact]
        public void TheOrderNumberRestartsWhenTheShiftsCountersAreDeleted()
        {
            My.Entities.Count_IDs.Add(new Count_ID());
            My.Entities.Count_IDs.Add(new Count_ID());
            My.Entities.SaveChanges();
            My.Entities.Count_IDs.RemoveRange(My.Entities.Count_IDs);
            My.Entities.SaveChanges();
            My.Entities.Count_IDs.Add(new Count_ID());
            My.Entities.SaveChanges();
            Assert.Equal(1, RollPaper.LastOrderNo());
        }

        [Theory]
        [InlineData("192.168.1.50", true)]
        [InlineData(" 10.0.0.1 ", true)]
        [InlineData("192.168.1.256", false)]
        [InlineData("192.168.1", false)]
        [InlineData("192.168.1.+5", false)]
        [InlineData("", false)]
        public void LanPrinterAddress_MustBeFourNumbersUpTo255(string ip, bool valid)
        {
            Assert.Equal(valid, XPrinterSetup.IsValidIPv4(ip));
        }

        [Fact]
        public void ThermalPrintersAreTakenFromTheirNames_AndMissingBundledDriversAreNoticed()
        {
            Assert.True(XPrinterSetup.LooksLikeThermalPos("XP-80C (copy 1)"));
            Assert.True(XPrinterSetup.LooksLikeThermalPos("EPSON TM-T20II Receipt"));
            Assert.False(XPrinterSetup.LooksLikeThermalPos("Microsoft Print to PDF"));
            Assert.False(XPrinterSetup.LooksLikeThermalPos(" "));
            // No Assets\Drivers\XPrinter beside the program here: the setup window then reports
            // the missing driver files instead of offering the install.
            Assert.False(XPrinterSetup.DriverFilesPresent());
        }

        /// <summary>
        /// GenerateBarcode hands the same image to WPF as a BitmapImage, which Mono lacks, so the
        /// saved file of GenrateAndSaveImage is what is read back here.
        /// </summary>
        [Fact]
        public void TheBarcodeImageReadsBackAsItsText()
        {
            string name = My.GenrateAndSaveImage("6221234567890");
            Assert.Equal(name, Path.GetFileName(name));
            using (var image = new Bitmap(name))
            {
                Result read = new BarcodeReader().Decode(image);
                Assert.NotNull(read);
                Assert.Equal("6221234567890", read.Text);
            }
            File.Delete(name);

            Assert.False(File.Exists(My.GenrateAndSaveImage("")));
        }
    }
}
