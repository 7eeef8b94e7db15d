/*
 * Pairs a product ID with a decimal amount, as plain data with no behaviour.
 */
namespace QuateFen.Model.Helper
{
    public class BillOriginalAmount
    {
        public int ProductID { get; set; }
        public decimal Amount { get; set; }
    }
}
