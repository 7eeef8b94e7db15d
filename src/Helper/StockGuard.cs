namespace QuateFen.Helper
{
    /// <summary>
    /// What a sale does when the stock its recipes need is short; the mode is the one chosen in
    /// Settings.
    /// </summary>
    public static class StockGuard
    {
        /// <summary>
        /// The numeric values are what StockGuardModeSelector persists, and they match the order of
        /// the Settings combo box.
        /// </summary>
        public enum GuardMode
        {
            WarnOnly = 0,
            Block = 1,
            Disabled = 2,
        }

        public static GuardMode Mode => StockGuardModeSelector.Current;
    }
}
