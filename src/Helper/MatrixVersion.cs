namespace QuateFen.Helper
{
    /// <summary>
    /// The licence edition. LicenseManager stores it by name and reads it back with Enum.Parse,
    /// so the names must not change.
    /// </summary>
    public enum MatrixVersion
    {
        Trial,
        Lite,
        Pro,
        Standard
    }
}
