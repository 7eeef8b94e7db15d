namespace QuateFen.Helper
{
    /// <summary>What LicensePolicyGuard.Evaluate decides after the clock check.</summary>
    public enum GuardResult
    {
        Ok,
        Block,
        Restricted,
        RequireOnline
    }
}
