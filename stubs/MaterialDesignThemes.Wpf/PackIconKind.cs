// Stand-in for the MaterialDesignThemes package (not served here), with only the members the program uses.
namespace MaterialDesignThemes.Wpf
{
    /// <summary>The icon names the program's XAML and code use, and no others.</summary>
    public enum PackIconKind
    {
        Application,
        Barcode,
        CheckCircle,
        Close,
        Cloud,
        ImagePlus,
        ImageRemove,
        LiveHelp,
        LiveOff,
        MoonAndStars,
        MoonWaningCrescent,
        Pencil,
        Plus,
        Qrcode,
        Truck,
        WeatherNight,
        WeatherSunny,
        Whatsapp,
        WhiteBalanceSunny,
        WindowMaximize,
        WindowMinimize,
        WindowRestore,
    }
}
