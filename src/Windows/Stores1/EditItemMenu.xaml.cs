/*
 * Lets the user edit one menu item's name, price, group (Marka) and picture, then writes the
 * changes through the shared My.Entities context. The constructor loads the groups, binds the
 * group box and fills the fields from the passed entity. Image picks and clears are only recorded
 * in two fields, and nothing touches the entity until btnSaveEdit runs. Saving checks the input,
 * writes one log row before and one after changing the entity, copies any new picture into the
 * ProductsImages folder, and then commits everything with a single SaveChanges call. The rest of
 * the file handles window chrome and a dark/light theme switch.
 */
using QuateFen.Helper;
using QuateFen.Model;
using Microsoft.Win32;
using System;
using System.Data.Entity;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace QuateFen.Windows.Stores1
{
    public partial class EditItemMenu : Window
    {
        /// <summary>
        /// The entity being edited. Save changes it in place, so the edits are tracked by the
        /// shared context and are not a detached copy.
        /// </summary>
        private TheMenu menu;
        /// <summary>
        /// The file the user picked, which has not been copied yet. A clear resets it to null, and
        /// a new pick clears _clearImage, so at most one of the two pending image actions is in
        /// effect.
        /// </summary>
        private string _newImagePath = null;
        private bool _clearImage = false;
        private bool _isDarkTheme = true;

        /// <summary>
        /// Every saved picture is copied here, and LoadImage looks here when a stored path no
        /// longer exists.
        /// </summary>
        private static readonly string ImagesFolder =
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProductsImages");

        public EditItemMenu(TheMenu product)
        {
            InitializeComponent();

            // Groups are loaded into the context before LiveView is bound, so the list is filled
            // when the window opens.
            My.Entities.Groups.Load();
            Marka.ItemsSource = GroupRules.LiveView(true);

            // Creating the folder does nothing if it already exists. It makes sure a later
            // File.Copy has a target folder.
            Directory.CreateDirectory(ImagesFolder);

            menu = product;
            setvalues();
        }

        private void setvalues()
        {
            ProductName.Text = menu.Name;
            ProductPrice.Text = menu.Price.ToString();
            ProductIDLabel.Text = menu.ID.ToString();

            // When no group matches the stored text, that text is still shown in the editable box,
            // so saving without a change keeps it.
            var grp = GroupRules.FindLive(menu.Marka, 0);
            if (grp != null)
                Marka.SelectedItem = grp;
            else
                Marka.Text = menu.Marka;

            LoadImage(menu.Image);
        }

        /// <summary>
        /// Shows the placeholder with a different message for each of three cases: no path, file
        /// missing, or decoding failed. Otherwise it shows the picture and its file name.
        /// </summary>
        private void LoadImage(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                ProductImageDisplay.Source = null;
                ProductImageDisplay.Visibility = Visibility.Collapsed;
                ImgPlaceholderBorder.Visibility = Visibility.Visible;
                ImagePathLabel.Text = Loc.T("Msg.Menu.NoImage");
                return;
            }

            string resolved = path;
            // A stored path may point outside the images folder, or to a location that has moved.
            // In that case the same file name is tried inside ImagesFolder before giving up.
            if (!File.Exists(resolved))
            {
                string inFolder = Path.Combine(ImagesFolder, Path.GetFileName(path));
                if (File.Exists(inFolder)) resolved = inFolder;
            }

            if (!File.Exists(resolved))
            {
                ProductImageDisplay.Source = null;
                ProductImageDisplay.Visibility = Visibility.Collapsed;
                ImgPlaceholderBorder.Visibility = Visibility.Visible;
                ImagePathLabel.Text = Loc.T("Msg.Menu.FileNotFound");
                return;
            }

            try
            {
                var bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.UriSource = new Uri(resolved, UriKind.Absolute);
                // OnLoad reads the whole file during EndInit, so the file is not kept locked
                // afterwards. A locked file would block later copies or deletes.
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                // Decodes the image at a width of 270 pixels, which keeps memory use small for a
                // preview.
                bmp.DecodePixelWidth = 270;
                bmp.EndInit();
                bmp.Freeze();
                ProductImageDisplay.Source = bmp;
                ProductImageDisplay.Visibility = Visibility.Visible;
                ImgPlaceholderBorder.Visibility = Visibility.Collapsed;
                ImagePathLabel.Text = Path.GetFileName(resolved);
            }
            catch
            {
                ProductImageDisplay.Source = null;
                ProductImageDisplay.Visibility = Visibility.Collapsed;
                ImgPlaceholderBorder.Visibility = Visibility.Visible;
                ImagePathLabel.Text = Loc.T("Msg.Menu.ImageLoadFailed");
            }
        }

        private void BtnPickImage_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog
            {
                Title  = Loc.T("Ui.EditItemMenu.PickImageTitle"),
                Filter = Loc.T("Ui.EditItemMenu.ImageFilter")
            };
            // Cancelling the dialog leaves any earlier pick or clear as it was.
            if (dlg.ShowDialog() != true) return;

            _newImagePath = dlg.FileName;
            _clearImage   = false;
            LoadImage(_newImagePath);
        }

        private void BtnClearImage_Click(object sender, RoutedEventArgs e)
        {
            ProductImageDisplay.Source = null;
            ProductImageDisplay.Visibility = Visibility.Collapsed;
            ImgPlaceholderBorder.Visibility = Visibility.Visible;
            ImagePathLabel.Text = Loc.T("Msg.Menu.NoImageSelected");
            _newImagePath = null;
            _clearImage   = true;
        }

        /// <summary>
        /// Copies the picked file under a name built from the item ID, a timestamp to the second
        /// and the original extension. For example, ID 42 with a .png gives item_42_ followed by 14
        /// digits and .png. If the copy fails, a warning is shown and the current menu.Image is
        /// returned, so the entity keeps its old picture.
        /// </summary>
        private string SaveImageToAppFolder(string src)
        {
            try
            {
                string ext      = Path.GetExtension(src);
                string newName  = $"item_{menu.ID}_{DateTime.Now:yyyyMMddHHmmss}{ext}";
                string destPath = Path.Combine(ImagesFolder, newName);
                File.Copy(src, destPath, overwrite: true);
                return destPath;
            }
            catch (Exception ex)
            {
                MessageBox.Show(Loc.F("Msg.EditItemMenu.ImageSaveFailed", ex.Message), Loc.T("Common.Error"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return menu.Image;
            }
        }

        private void btnSaveEdit(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(ProductName.Text))
            { MessageBox.Show(Loc.T("Msg.Menu.EnterItemName"), Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Error); return; }

            // If the price does not parse, nothing is logged or changed. decimal.TryParse uses the
            // current culture's number format.
            if (!decimal.TryParse(ProductPrice.Text, out decimal price))
            { MessageBox.Show(Loc.T("Msg.Menu.InvalidPrice"), Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Error); return; }

            // The first log row records the values before any field is assigned. The second, after
            // the assignments, records the new values. Both are committed by the same SaveChanges
            // call.
            AddToProductLog(menu, "قبل التعديل");
            menu.Name  = ProductName.Text;
            menu.Price = price;
            // Prefers the group picked from the list, then looks one up from the typed text. If
            // neither matches, the raw text is stored and SelectedConnectorGroup is left
            // unchanged.
            var mg = Marka.SelectedItem as Group ?? GroupRules.FindLive(Marka.Text, 0);
            menu.Marka = mg != null ? mg.Type_Group : Marka.Text;
            if (mg != null) menu.SelectedConnectorGroup = mg;

            // A clear takes priority over a pick. If neither happened, menu.Image is not changed.
            if (_clearImage)
                menu.Image = null;
            else if (!string.IsNullOrEmpty(_newImagePath))
                menu.Image = SaveImageToAppFolder(_newImagePath);

            AddToProductLog(menu, "بعد التعديل");
            My.Entities.SaveChanges();

            MessageBox.Show(Loc.T("Msg.Menu.ItemUpdated"), Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Information);
            this.Close();
        }

        private void AddToProductLog(TheMenu pro, string des)
        {
            // Only the Add call runs inside the NoAutoDetect scope from EfPerf, and that scope is
            // disposed straight after it.
            using (new QuateFen.Helper.EfPerf.NoAutoDetect())
            {
                My.Entities.Product_Log.Add(new Product_Log
                {
                    Barcode = pro.ID.ToString(), DateAdd = DateTime.Now,
                    Marka = pro.Marka, Price = pro.Price, PriceCash = pro.Price,
                    QTY = 0, SanedType = des
                });
            }
        }

        /// <summary>
        /// After the group dialog closes, groups are loaded again and the box is rebound, so any
        /// new groups appear in the list.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            My.Entities.Groups.Load();
            new Groups.AddGroups().ShowDialogOwned(this);
            Marka.ItemsSource = GroupRules.LiveView(true);
        }

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        { if (e.ButtonState == MouseButtonState.Pressed) DragMove(); }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        { this.Close(); }

        private void MinBtnClick(object sender, RoutedEventArgs e)
        { this.WindowState = WindowState.Minimized; }

        private void ToggleTheme_Click(object sender, RoutedEventArgs e)
        {
            // The window starts in dark mode, so the first click switches to light.
            _isDarkTheme = !_isDarkTheme;
            ApplyTheme(_isDarkTheme);
            ThemeToggleIcon.Kind = _isDarkTheme
                ? MaterialDesignThemes.Wpf.PackIconKind.WeatherNight
                : MaterialDesignThemes.Wpf.PackIconKind.WhiteBalanceSunny;
        }

        /// <summary>
        /// Puts new brushes under fixed keys in this window's own Resources and swaps the ComboBox
        /// item style to match. Only this window is affected, not the application resources.
        /// </summary>
        private void ApplyTheme(bool dark)
        {
            var r = this.Resources;
            if (dark)
            {
                r["PrimaryColor"]    = B("#2C3E50"); r["BackgroundMain"]  = B("#1E1E1E");
                r["CardBackground"]  = B("#2D2D2D"); r["BorderColor"]     = B("#3A3A3A");
                r["TextPrimary"]     = B("#E0E0E0"); r["TextSecondary"]   = B("#AAAAAA");
                r["InputBackground"] = B("#242424"); r["PlaceholderBg"]   = B("#1A2535");
                r["ComboBoxBackground"]          = B("#242424");
                r["ComboBoxForeground"]          = B("#E0E0E0");
                r["ComboBoxDropdownBg"]          = B("#2D2D2D");
                r["ComboBoxItemHoverBackground"] = B("#3D4E63");
                r["ComboBoxItemHoverForeground"] = B("#FFFFFF");
                r["ComboBoxItemSelectedBg"]      = B("#1E4080");
                this.Background = B("#1E1E1E");
                Marka.ItemContainerStyle = (Style)this.Resources["DarkComboBoxItemStyle"];
            }
            else
            {
                r["PrimaryColor"]    = B("#1A6B9A"); r["BackgroundMain"]  = B("#F4F6F9");
                r["CardBackground"]  = B("#FFFFFF"); r["BorderColor"]     = B("#DCDCDC");
                r["TextPrimary"]     = B("#1A1A2E"); r["TextSecondary"]   = B("#555555");
                r["InputBackground"] = B("#F9F9F9"); r["PlaceholderBg"]   = B("#E8EEF5");
                r["ComboBoxBackground"]          = B("#FFFFFF");
                r["ComboBoxForeground"]          = B("#1A1A2E");
                r["ComboBoxDropdownBg"]          = B("#FFFFFF");
                r["ComboBoxItemHoverBackground"] = B("#E0EEFF");
                r["ComboBoxItemHoverForeground"] = B("#1A6B9A");
                r["ComboBoxItemSelectedBg"]      = B("#C5DCF5");
                this.Background = B("#F4F6F9");
                Marka.ItemContainerStyle = (Style)this.Resources["LightComboBoxItemStyle"];
            }
        }

        /// <summary>
        /// Turns a "#RRGGBB" string into a new brush through ColorConverter. Each call makes a
        /// separate instance.
        /// </summary>
        private static SolidColorBrush B(string hex)
        { var brush = new SolidColorBrush(); brush.Color = (Color)ColorConverter.ConvertFromString(hex); return brush; }
    }
}
