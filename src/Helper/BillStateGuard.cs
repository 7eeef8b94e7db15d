/*
 * Checks whether a bill may move to a requested state and returns a pass or fail result that
 * carries a localized reason and a fixed English reason. CanTransitionTo handles a null bill and
 * the Delivering rule itself. It hands the Finished case to ValidateFinishedTransition, which
 * rejects bills with no items and then applies a payment rule chosen by the bill type. Any other
 * target state passes without checks.
 */
using QuateFen.Model;

namespace QuateFen.Helper
{
    public static class BillStateGuard
    {
        /// <summary>
        /// The setters are private, so instances come only from Ok and Fail; Ok leaves both reasons
        /// null.
        /// </summary>
        public sealed class ValidationResult
        {
            public bool IsValid { get; private set; }
            public string ReasonAr { get; private set; }
            public string ReasonEn { get; private set; }

            public static ValidationResult Ok() => new ValidationResult { IsValid = true };
            public static ValidationResult Fail(string reasonAr, string reasonEn) =>
                new ValidationResult { IsValid = false, ReasonAr = reasonAr, ReasonEn = reasonEn };
        }

        /// <summary>
        /// Only Finished and Delivering are constrained. The bill's current state matters only for
        /// Delivering, so moving to Finished from any state depends on nothing but items and
        /// payment.
        /// </summary>
        public static ValidationResult CanTransitionTo(Bill bill, BillState targetState)
        {
            if (bill == null)
                return ValidationResult.Fail(Loc.T("Ui.BillStateGuard.BillMissing"), "Internal error: bill is null.");

            switch (targetState)
            {
                case BillState.Finished:
                    return ValidateFinishedTransition(bill);

                case BillState.Delivering:
                    if (bill.State == BillState.Preparing)
                        return ValidationResult.Ok();
                    return ValidationResult.Fail(Loc.T("Ui.BillStateGuard.DeliveringOnlyFromPreparing"),
                        "Can only move to Delivering from Preparing.");

                default:
                    return ValidationResult.Ok();
            }
        }

        private static ValidationResult ValidateFinishedTransition(Bill bill)
        {
            if (bill.BillItems == null || bill.BillItems.Count == 0)
                return ValidationResult.Fail(Loc.T("Ui.BillStateGuard.CannotFinishEmpty"),
                    "Cannot finish an empty bill.");

            decimal remaining;
            // If the RemainingPrice getter throws, the balance falls back to TotalPrice minus
            // PaidPrice; for example, 100 minus 60 gives 40.
            try { remaining = bill.RemainingPrice; } catch { remaining = bill.TotalPrice - bill.PaidPrice; }

            switch (bill.BillType)
            {
                // Cash bills compare PaidPrice with TotalPrice directly. A cash bill with a total
                // of 50 and 49.99 paid fails, while overpayment passes.
                case BillTypes.Cash:
                    if (bill.PaidPrice < bill.TotalPrice)
                        return ValidationResult.Fail(
                            Loc.F("Ui.BillStateGuard.CashUnderpaid", bill.PaidPrice, bill.TotalPrice),
                            "Cash bill: PaidPrice < TotalPrice. Complete payment first.");
                    break;

                // Postpay and Installment bills fail whenever remaining is above zero; zero or
                // negative remaining passes.
                case BillTypes.Postpay:
                    if (remaining > 0)
                        return ValidationResult.Fail(
                            Loc.F("Ui.BillStateGuard.PostpayOutstanding", remaining),
                            "Postpay bill has outstanding balance.");
                    break;

                case BillTypes.Installment:
                    if (remaining > 0)
                        return ValidationResult.Fail(
                            Loc.F("Ui.BillStateGuard.InstallmentOutstanding", remaining),
                            "Installment bill has outstanding.");
                    break;

                default:
                    // Unlisted bill types use the same paid-versus-total rule as cash bills.
                    if (bill.PaidPrice < bill.TotalPrice)
                        return ValidationResult.Fail(Loc.T("Ui.BillStateGuard.PaidLessThanTotal"),
                            "PaidPrice < TotalPrice for unknown bill type.");
                    break;
            }

            return ValidationResult.Ok();
        }
    }
}
