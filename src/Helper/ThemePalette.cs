namespace QuateFen.Helper
{
    /// <summary>
    /// The colour palettes of ThemePaletteManager; stored by number in theme_palette.txt.
    /// </summary>
    public enum ThemePalette
    {
        Classic, MidnightPurple, RoyalNavy, EmeraldForest, SunsetAmber, RoseGold, SlateGraphite, TealOcean, CrimsonRuby, MochaBrown
    }
}
