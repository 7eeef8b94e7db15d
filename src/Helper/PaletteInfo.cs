/*
 * Holds one palette's display text, primary colour and light and dark resource paths, and turns
 * the colour text into a brush when asked.
 */
using System.Windows;
using System.Windows.Media;

namespace QuateFen.Helper
{
    /// <summary>
    /// معلومات لوحة لون واحدة (Metadata + Resource paths).
    /// </summary>
    public class PaletteInfo
    {
        public ThemePalette Id { get; set; }
        public string NameAr { get; set; }
        public string NameEn { get; set; }
        public string DescriptionAr { get; set; }
        public string PrimaryHex { get; set; }
        public string LightPath { get; set; }
        public string DarkPath { get; set; }

        public Brush PrimaryBrush
        {
            get
            {
                // A new brush is built on each read. Null text becomes black, and text the
                // converter can't parse gives Transparent instead of throwing.
                try { return (Brush)new BrushConverter().ConvertFromString(PrimaryHex ?? "#000000"); }
                catch { return Brushes.Transparent; }
            }
        }
    }
}
