/*
 * Holds a decimal wallet amount together with a string named WalletRP.
 */
namespace QuateFen.Helper.Models
{
    public class CustomerWallet
    {
        public string WalletRP { get; set; }
        public decimal Wallet { get; set; }
    }
}
