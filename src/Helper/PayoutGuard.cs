/*
 * Checks payout amounts with message boxes before the caller goes ahead. Each Require method
 * returns true to let the payout proceed, or false after telling the user why not. A payout above
 * the balance is refused outright for non-admin accounts. An admin must answer Yes to a prompt
 * whose default button is No.
 */
using System.Windows;

namespace QuateFen.Helper
{
    public static class PayoutGuard
    {
        public static bool IsAdmin()
        {
            // Any exception while reading the account counts as not admin, so such a failure takes
            // the stricter refusal path in RequireWithinBalance.
            try { return My.Account != null && My.Account.TypeU == "مدير"; }
            catch { return false; }
        }

        public static bool RequirePermission(string permissionField, DependencyObject owner = null)
        {
            return PermissionGate.Require(permissionField, owner, null);
        }

        public static bool RequirePositiveAmount(decimal amount, DependencyObject owner = null)
        {
            // Zero is rejected along with negative amounts.
            if (amount > 0) return true;

            MessageBox.Show(Loc.T("Msg.Safe.AmountMustBePositive2"), Loc.T("Msg.Safe.InvalidAmount2"),
                            MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }

        public static bool RequireWithinBalance(decimal amount, decimal availableBalance,
                                                string partyName, DependencyObject owner = null)
        {
            // Only the balance is rounded, and it uses the default to-even rounding. A balance of
            // 10.005 becomes 10.00, so an amount of 10.005 is then over the limit.
            decimal available = System.Math.Round(availableBalance, 2);
            if (amount <= available) return true;

            string availableText = available.ToString("0.##");
            string amountText = amount.ToString("0.##");

            if (!IsAdmin())
            {
                MessageBox.Show(Loc.F("Msg.PayoutGuard.OverBalanceNeedsManager", amountText, availableText),
                                Loc.T("Msg.Safe.NotAllowed"), MessageBoxButton.OK, MessageBoxImage.Stop);
                return false;
            }

            MessageBoxResult result = MessageBox.Show(
                string.IsNullOrWhiteSpace(partyName)
                    ? Loc.F("Msg.PayoutGuard.OverBalanceConfirmNoParty", amountText, availableText)
                    : Loc.F("Msg.PayoutGuard.OverBalanceConfirm", amountText, partyName, availableText),
                Loc.T("Msg.Safe.ManagerConfirmation"),
                MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);
            return result == MessageBoxResult.Yes;
        }
    }
}
