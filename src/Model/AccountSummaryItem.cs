/*
 * Pairs a description with an amount that is held as text.
 */
using QuateFen.Helper;

namespace QuateFen.Model
{
    public class AccountSummaryItem
    {
        public string Description { get; set; }
        public string Amount { get; set; }
    }
}
