namespace QuateFen.Helper
{
    /// <summary>
    /// The cashier's tables panel layouts, picked in TablesLayoutChooser. The numeric values are
    /// what TablesLayoutSelector saves.
    /// </summary>
    public enum TablesLayout
    {
        T1 = 1,
        T2 = 2,
        T3 = 3,
        T4 = 4,
        T5 = 5,
        T6 = 6,
        T7 = 7,
    }
}
