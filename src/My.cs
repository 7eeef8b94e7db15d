using QuateFen.Helper;
using QuateFen.Model;
using QuateFen.Windows;
using System;
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;
using ZXing;
using ZXing.Common;

namespace QuateFen
{
    /// <summary>
    /// The program's session state: the shared context, the signed-in account and its open shift,
    /// the shop's settings row, and the chosen language and theme.
    /// </summary>
    public static class My
    {
        private static MatrixEntities _entities;

        /// <summary>
        /// The one context every window shares; created on first use, so QuateFen.db is opened
        /// only when something needs it.
        /// </summary>
        public static MatrixEntities Entities
        {
            get { return _entities ?? (_entities = new MatrixEntities()); }
            set { _entities = value; }
        }

        public static Accountant Account { get; set; }
        public static Shift CurrentShift { get; set; }
        public static Config Config { get; set; }
        public static string UserName { get; set; }
        public static string MyLanguage { get; set; } = "ar-EG";
        private static byte? _theme;

        private static string ThemeFilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "QuateFen", "theme_mode.txt");

        /// <summary>
        /// 0 light, 1 dark. Kept between runs beside ThemePaletteSelector's file: read once,
        /// written when set.
        /// </summary>
        public static byte Theme
        {
            get
            {
                if (!_theme.HasValue)
                {
                    byte value = 0;
                    try
                    {
                        if (File.Exists(ThemeFilePath)) byte.TryParse(File.ReadAllText(ThemeFilePath).Trim(), out value);
                    }
                    catch (Exception) { }
                    _theme = value;
                }
                return _theme.Value;
            }
            set
            {
                _theme = value;
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(ThemeFilePath));
                    File.WriteAllText(ThemeFilePath, value.ToString());
                }
                catch (Exception) { }
            }
        }

        private static ObservableCollection<BarcodeCartItem> _barcodeCart;

        /// <summary>
        /// The barcode-label cart the item windows fill and BarcodeGeneratorCart prints; it lives
        /// for the session, so closing the cart window keeps its items.
        /// </summary>
        public static ObservableCollection<BarcodeCartItem> BarcodeCart
        {
            get { return _barcodeCart ?? (_barcodeCart = new ObservableCollection<BarcodeCartItem>()); }
        }

        /// <summary>The open cart window, or null; the window clears it when it closes.</summary>
        public static BarcodeGeneratorCart CartWindow { get; set; }

        /// <summary>
        /// The Code 128 image of the text for a label; null when the text is blank or holds
        /// characters Code 128 cannot carry (such a label prints without bars).
        /// </summary>
        public static BitmapImage GenerateBarcode(string text)
        {
            using (System.Drawing.Bitmap bitmap = BarcodeBitmap(text))
            {
                if (bitmap == null) return null;
                using (MemoryStream stream = new MemoryStream())
                {
                    bitmap.Save(stream, ImageFormat.Png);
                    stream.Position = 0;
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();
                    // OnLoad reads the stream now, so it can be disposed on return.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = stream;
                    image.EndInit();
                    image.Freeze();
                    return image;
                }
            }
        }

        /// <summary>
        /// Writes the Code 128 image of the text as a PNG into the current directory and returns
        /// its bare file name; the report reads it from there and the caller deletes it. Nothing
        /// is written when the text cannot be encoded.
        /// </summary>
        public static string GenrateAndSaveImage(string text)
        {
            string fileName = "Barcode_" + text + ".png";
            using (System.Drawing.Bitmap bitmap = BarcodeBitmap(text))
            {
                if (bitmap != null)
                    bitmap.Save(Path.Combine(Directory.GetCurrentDirectory(), fileName), ImageFormat.Png);
            }
            return fileName;
        }

        private static System.Drawing.Bitmap BarcodeBitmap(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            BarcodeWriter writer = new BarcodeWriter
            {
                Format = BarcodeFormat.CODE_128,
                Options = new EncodingOptions { Width = 300, Height = 80, Margin = 2, PureBarcode = true }
            };
            try
            {
                return writer.Write(text);
            }
            catch (ArgumentException ex)
            {
                ErrorLog.Write(ex, "My.BarcodeBitmap");
                return null;
            }
        }
    }
}
