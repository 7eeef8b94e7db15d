/*
 * Holds process-wide static settings, such as visibility flags, notice day counts and a product
 * code, and computes shift money totals from DaftarToDays and Product_Log rows through
 * MatrixEntities. CalculateShiftRased works on My.CurrentShift. It loads every row of that shift,
 * sums the rows by their Type_Sand label, writes several totals back onto the shift object and
 * returns the net drawer balance. The two summary methods take a shift id, read that shift's rows
 * and return small result objects without changing any state. Each method opens and disposes its
 * own context.
 */
using System.Linq;

namespace QuateFen.Helper
{
    public class Variables
    {
        public static string ProductCode;
        
        /// <summary>
        /// All of these flags start as true. Because they are public static, one copy is shared by
        /// the whole process.
        /// </summary>
        public static bool showShift = true;
        public static bool ShowBanks = true;
        public static bool ShowSyana = true;
        public static bool ShowWorker = true;
        public static bool ShowMandobus = true;
        public static bool ShowRetial = true;
        public static bool ShowNotCust = true;
        public static bool ShowNotSup = true;
        public static bool ShowDemandLimit = true;
        public static bool ShowPriceG = true;
        public static bool ShowAmount = true;
        public static bool ShowSheek = true;
        public static bool ShowFixedAsset = true;
        public static bool ShowInsto = true;
        public static bool creating = true;

        /// <summary>
        /// new decimal() is zero, so the balance starts at 0.
        /// </summary>
        public static decimal CurrentRased = new decimal();

        public static int NotifyDaysLoan = 0;
        public static int NotifyDaysInsto = 0;
        public static int TypeNas = 0;

        public static decimal CalculateShiftRased()
        {
            // When no shift is open, this returns 0 before any database work, and no shift totals
            // are written.
            if (My.CurrentShift == null) return 0;

            using (var shift_db = new Model.MatrixEntities())
            {
                // ToList runs a single query for the shift, so all the sums below run in memory
                // over this list. A label with no rows sums to 0.
                var Daftar = shift_db.DaftarToDays.Where(x => x.Shift.ID == My.CurrentShift.ID).ToList();

                decimal TotalService = Daftar.Where(x => x.Type_Sand == "فاتورة مبيعات" && x.Shift.ID == My.CurrentShift.ID).Sum(x => x.TotalService);
                decimal TotalDiscount = Daftar.Where(x => x.Type_Sand == "فاتورة مبيعات" && x.Shift.ID == My.CurrentShift.ID).Sum(x => x.TotalDisLE);
                decimal TotalDelievery = Daftar.Where(x => x.Type_Sand == "فاتورة مبيعات" && x.Shift.ID == My.CurrentShift.ID).Sum(x => x.Delievery);
                decimal TotalSales = Daftar.Where(x => x.Type_Sand == "فاتورة مبيعات" && x.Shift.ID == My.CurrentShift.ID).Sum(x => x.Paid);
                decimal TotalServiceCosts = Daftar.Where(x => x.Type_Sand == "تكاليف خدمة" && x.Shift.ID == My.CurrentShift.ID).Sum(x => x.Paid);
                decimal TotalRecallSanedSales = Daftar.Where(x => x.Type_Sand == "صرف مرتجع مبيعات" && x.Shift.ID == My.CurrentShift.ID).Sum(x => x.Amount);
                decimal TotalInput = Daftar.Where(x => x.Type_Sand == "تحصيل دفعة من عميل" && x.Shift.ID == My.CurrentShift.ID).Sum(x => x.Amount);
                decimal TotalOutput = Daftar.Where(x => x.Type_Sand == "تسديد دفعة لعميل" && x.Shift.ID == My.CurrentShift.ID).Sum(x => x.Amount);

                // Net sales cash, for example: Paid 500 + collected 100 - returns paid out 50 -
                // paid to customers 20 = 530.
                decimal TotalSalesF = TotalSales + TotalInput - TotalRecallSanedSales - TotalOutput;

                decimal TotalPu = Daftar.Where(x => x.Type_Sand == "فاتورة مشتريات" && x.Shift.ID == My.CurrentShift.ID).Sum(x => x.Paid);
                decimal TotalRecallSanedPu = Daftar.Where(x => x.Type_Sand == "صرف مرتجع مشتريات" && x.Shift.ID == My.CurrentShift.ID).Sum(x => x.Amount);
                decimal TotalPaidToSupplier = Daftar.Where(x => x.Type_Sand == "تسديد دفعة للمورد" && x.Shift.ID == My.CurrentShift.ID).Sum(x => x.Amount);
                decimal TotalCollectedFromSupplier = Daftar.Where(x => x.Type_Sand == "تحصيل دفعة من المورد" && x.Shift.ID == My.CurrentShift.ID).Sum(x => x.Amount);

                // Net purchase cash, for example: Paid 300 + paid to suppliers 100 - returns 40 -
                // collected from suppliers 10 = 350.
                decimal TotalPuF = TotalPu + TotalPaidToSupplier - TotalRecallSanedPu - TotalCollectedFromSupplier;

                decimal TotalMoneyReceive = Daftar.Where(x => x.Type_Sand == "رصيد مستلم من الخزنة" && x.Shift.ID == My.CurrentShift.ID).Sum(x => x.Amount);
                decimal TotalSheekReceive = Daftar.Where(x => x.Type_Sand == "رصيد مستلم من شيك" && x.Shift.ID == My.CurrentShift.ID).Sum(x => x.Amount);
                decimal TotalSheekPaid = Daftar.Where(x => x.Type_Sand == "دفع شيك" && x.Shift.ID == My.CurrentShift.ID).Sum(x => x.Amount);
                decimal TotalTransfeedToCashbox = Daftar.Where(x => x.Type_Sand == "ترحيل الي الخزنة" && x.Shift.ID == My.CurrentShift.ID).Sum(x => x.Amount);
                decimal TotalExpenses = Daftar.Where(x => x.Type_Sand == "سند مصروفات" && x.Shift.ID == My.CurrentShift.ID).Sum(x => x.Amount);
                decimal TotalSessions = Daftar.Where(x => x.Type_Sand == "جلسات" && x.Shift.ID == My.CurrentShift.ID).Sum(x => x.Amount);

                // Continuing the examples: 530 + treasury received 200 + cheques received 0 -
                // cheques paid 0 + sessions 50 - 350 - expenses 30 - transferred to cashbox 100 +
                // service costs 20 = 320. Service costs are added here, not subtracted.
                decimal drawerBalance = TotalSalesF + TotalMoneyReceive + TotalSheekReceive
                    - TotalSheekPaid + TotalSessions - TotalPuF - TotalExpenses - TotalTransfeedToCashbox + TotalServiceCosts;

                // These assignments change only the in-memory shift object, because SaveChanges is
                // never called on shift_db. TotalSales stores the gross Paid sum, not the net
                // TotalSalesF.
                My.CurrentShift.TotalDelievery = TotalDelievery;
                My.CurrentShift.TotalSer = TotalService;
                My.CurrentShift.TotalDisc = TotalDiscount;
                My.CurrentShift.TotalSales = TotalSales;
                My.CurrentShift.TotalRecallSales = TotalRecallSanedSales;
                My.CurrentShift.TotalExpenses = TotalExpenses;
                My.CurrentShift.TotalPu = TotalPu;
                My.CurrentShift.TotalRecallPu = TotalRecallSanedPu;

                return drawerBalance;
            }

        }

        /// <summary>
        /// Unlike CalculateShiftRased, this reads any shift by id and writes nothing back. An id
        /// with no rows gives all zeros.
        /// </summary>
        public static FinancialSummary GetFinancialSummaryByShiftId(int shiftId)
        {
            using (var shift_db = new Model.MatrixEntities())
            {
                var Daftar = shift_db.DaftarToDays
                    .Where(x => x.Shift.ID == shiftId)
                    .ToList();

                decimal TotalSales = Daftar.Where(x => x.Type_Sand == "فاتورة مبيعات").Sum(x => x.Paid);
                // Only sales rows with a positive delivery charge count. For example, three rows
                // with delivery 10, 0 and 15 give a total of 25 and a count of 2.
                var deliveryDaftars = Daftar.Where(x => x.Type_Sand == "فاتورة مبيعات" && x.Delievery > 0);
                decimal TotalDelievery = deliveryDaftars.Sum(x => x.Delievery);
                int TotalDelieveryCount = deliveryDaftars.Count();
                decimal TotalPurchases = Daftar.Where(x => x.Type_Sand == "فاتورة مشتريات").Sum(x => x.Paid);
                decimal TotalExpenses = Daftar.Where(x => x.Type_Sand == "سند مصروفات").Sum(x => x.Amount);

                // TotalCash is never set here, so it stays at its default of 0.
                return new FinancialSummary
                {
                    TotalSales = TotalSales,
                    TotalPurchases = TotalPurchases,
                    TotalExpenses = TotalExpenses,
                    TotalDelievery = TotalDelievery,
                    TotalDelieveryCount = TotalDelieveryCount
                };
            }

        }

        /// <summary>
        /// Reads Product_Log instead of DaftarToDays, keeping only rows with the defect label for
        /// the given shift.
        /// </summary>
        public static FinancialSummaryDefects GetFinancialSummaryByTotalDefects(int shiftId)
        {
            using (var shift_db = new Model.MatrixEntities())
            {
                var Daftar = shift_db.Product_Log
                    .Where(x => x.Shift.ID == shiftId)
                    .ToList();

                // The two figures come from disjoint rows: Price is summed where Marka equals the
                // products label, and QTY where Marka is anything else.
                decimal TotalDefects = Daftar.Where(x => x.SanedType == "توالف" && x.Marka == "المنتجات").Sum(x => x.Price);
                decimal TotalDefectsCount = Daftar.Where(x => x.SanedType == "توالف" && x.Marka != "المنتجات").Sum(x => x.QTY);

                return new FinancialSummaryDefects
                {
                    TotalDefects = TotalDefects,
                    TotalDefectsCount = TotalDefectsCount,
                };
            }

        }

        /// <summary>
        /// TotalDelieveryCount is decimal, so the int count from GetFinancialSummaryByShiftId is
        /// converted to it implicitly.
        /// </summary>
        public class FinancialSummary
        {
            public decimal TotalSales { get; set; }
            public decimal TotalPurchases { get; set; }
            public decimal TotalExpenses { get; set; }
            public decimal TotalCash { get; set; }
            public decimal TotalDelievery { get; set; }
            public decimal TotalDelieveryCount { get; set; }
        }

        public class FinancialSummaryDefects
        {
            public decimal TotalDefects { get; set; }
            public decimal TotalDefectsCount { get; set; }
        }
    }
}
