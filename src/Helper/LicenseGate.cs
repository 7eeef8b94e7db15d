using System;

namespace QuateFen.Helper
{
    /// <summary>
    /// The start's licence check: the stored licence, then the clock-rollback policy.
    /// </summary>
    public static class LicenseGate
    {
        /// <summary>
        /// True when no licence is active or the policy stops this run, so AddSerial must gate the
        /// start; message is the policy's notice, if any.
        /// </summary>
        public static bool IsDue(out string message)
        {
            message = null;
            LicenseManager.LoadAndValidateLicense();
            if (!LicenseManager.StatusMessage.StartsWith("Active", StringComparison.Ordinal)) return true;

            GuardDecision decision = LicensePolicyGuard.Evaluate(LicenseManager.ActiveVersion);
            message = decision.Message;
            return decision.Result == GuardResult.Block || decision.Result == GuardResult.RequireOnline;
        }
    }
}
