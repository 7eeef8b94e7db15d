namespace QuateFen.Helper
{
    /// <summary>
    /// The main window's layouts: A classic, B dashboard (MainLayoutB), C launchpad (MainLayoutC).
    /// The numeric values are what LayoutSelector saves.
    /// </summary>
    public enum MainLayout
    {
        A = 0,
        B = 1,
        C = 2,
    }
}
