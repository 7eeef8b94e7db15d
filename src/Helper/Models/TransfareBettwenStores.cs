/*
 * Pairs one product and one store with a decimal amount; both references are virtual.
 */
using QuateFen.Model;

namespace QuateFen.Helper.Models
{
    public class TransfareBettwenStores
    {
        public virtual Product Product { get; set; }
        public virtual Store Store { get; set; }
        public decimal Amount { get; set; }
    }
}
