/*
 * Adds new menu items (TheMenu rows) to the shared My.Entities context, either as one item with a
 * single price or as separate small, medium and large rows derived from one base barcode and name.
 * The constructor loads several entity sets so that FindLiveMenu and NextMenuCode can search the
 * in-memory Menus.Local and Products.Local collections instead of querying. SaveBtn_Click sends
 * the form to InsertItemsMenu or to the per-size inserts. Each insert validates the form, checks
 * for duplicates, adds the row, and detaches it again if the save fails. A picture chosen by
 * dialog or drag-and-drop is kept in the image and filename fields until the first insert writes
 * it to disk through SaveImage. The checkbox handlers switch between the single-price and per-size
 * price panels and turn automatic barcode generation on or off.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Management;
using System.Printing;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Microsoft.Win32;

using QuateFen.Helper;
using QuateFen.Model;

using MaterialDesignThemes.Wpf;

using QuateFen.Windows.Groups;
using QuateFen.Windows.Items;

using static QuateFen.My;
using Group = QuateFen.Model.Group;

namespace QuateFen.Windows.Stores1
{
    /// <summary>
    /// Interaction logic for EditItemMenu_V2.xaml
    /// </summary>
    public partial class EditItemMenu_V2 : Window
    {
        /// <summary>
        /// The filename
        /// </summary>
        string filename;
        /// <summary>
        /// The image
        /// </summary>
        BitmapImage image;

        /// <summary>
        /// Initializes a new instance of the <see cref="EditItemMenu_V2"/> class.
        /// </summary>
        public EditItemMenu_V2()
        {
            // InitializeComponent must run before any named control is touched. The Load calls
            // below fill the context's Local collections, and the duplicate and next-code lookups
            // in this window read only those collections.
            this.InitializeComponent();
            Methods.SetPermissions(this);
            Entities.Suppliers.Load();
            Entities.Stores.Load();
            Entities.Stores_Products.Load();
            Entities.Products.Load();
            Entities.Menus.Load();
            Entities.Units.Load();
            // Auto-code starts on; the direct call at the end of the constructor puts the next
            // free code into the barcode box and locks it.
            this.ch_AutoCode_Menu.IsChecked = true;


            // Inserts accept only a Model.Group as SelectedItem, so the combo is bound to group
            // objects and shows their Type_Group text.
            this.MarkaMenu.ItemsSource = GroupRules.LiveView(false);
            this.MarkaMenu.DisplayMemberPath = "Type_Group";
            // Both arguments are passed as null because the handler never reads them.
            this.CheckBox_CheckedMenu(null, null);
        }

        // ── ComboBox item style swap ─────────────────────────────────────
        private void SetComboBoxItemStyle(bool isDark)
        {
            // Picks one of two item container styles from the window's resources by key.
            if (isDark)
                this.MarkaMenu.ItemContainerStyle =
                    (Style)this.Resources["DarkComboBoxItemStyle"];
            else
                this.MarkaMenu.ItemContainerStyle =
                    (Style)this.Resources["LightComboBoxItemStyle"];
        }

        /// <summary>
        /// Numbers the validation text box.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="TextCompositionEventArgs"/> instance containing the event data.</param>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // The pattern matches any run of characters other than digits and the dot. A match
            // marks the input as handled, so it never reaches the box: typing "a" is blocked,
            // while "5" or "." gets through. Only each typed chunk is checked, so a text such as
            // "1..2" can still be built up, and the later decimal.TryParse decides whether it is a
            // price.
            Regex regex = new Regex("[^0-9.]+");
            e.Handled = regex.IsMatch(e.Text);
        }


        /// <summary>
        /// Handles the Click event of the Button_5 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            // Only a Button whose DataContext is a Store_Product_Connector opens the dialog; any
            // other sender or context does nothing.
            var btn = sender as Button;
            if (btn != null)
            {
                var sp = btn.DataContext as Store_Product_Connector;
                if (sp != null)
                {
                    // Opens TRItems for the connector's product as a dialog owned by this window,
                    // passing false through unchanged.
                    WindowHelpers.ShowDialogOwned(new TRItems(sp.Product, false), this);
                }
            }
        }
        /// <summary>
        /// Inserts the items menu.
        /// </summary>
        private void InsertItemsMenu()
        {
            // Single-size path. It checks three things in order: a non-empty barcode, a parseable
            // price, then a selected group. Each failure shows an error and returns before
            // anything is added to the context.
            if (this.ProductBarode_Menu.Text == "")
            {
                System.Windows.MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Menu.InvalidCode"), QuateFen.Helper.Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return;
            }

            decimal lastPrice;
            // TryParse uses the current culture, so the accepted decimal separator follows the
            // machine settings.
            if (!decimal.TryParse(ProductPrice_Menu.Text, out lastPrice))
            {
                System.Windows.MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Menu.EnterValidPrice"), QuateFen.Helper.Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return;
            }

            // The row keeps both the combo's display Text (as Marka) and the selected Group object
            // (as SelectedConnectorGroup).
            var mm_1 = MarkaMenu.SelectedItem as Model.Group;
            if (mm_1 == null)
            {
                System.Windows.MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Items.SelectGroup"), QuateFen.Helper.Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return;
            }

            // Image holds the generated stored file name, or null when no picture was chosen.
            var _Menu_insert = new TheMenu
            {
                Barcode = this.ProductBarode_Menu.Text,
                Name = this.ProductName_Menu.Text,
                Price = lastPrice,
                Marka = this.MarkaMenu.Text,
                SelectedConnectorGroup = mm_1,
                Image = this.filename
            };

            // SaveImage writes the chosen picture and then clears the image field, so the picture
            // is written only once per selection.
            if (this.image != null)
                SaveImage();
            Product_Log productStore_log = new Product_Log
            {
                Barcode = _Menu_insert.Barcode,
                DateAdd = DateTime.Now,
                Marka = _Menu_insert.Marka,
                Price = lastPrice,
                PriceCash = 0,
                QTY = 0,
                SanedType = "رصيد إفتتاحي للصنف",
                Store = null,
            };
            // The single path checks the barcode only, against non-deleted rows already in
            // Menus.Local, including rows added earlier in this session.
            TheMenu cleanLiveMenu = FindLiveMenu(_Menu_insert.Barcode);
            if (cleanLiveMenu != null)
            {
                System.Windows.MessageBox.Show(QuateFen.Helper.Loc.F("Msg.EditItemMenu_V2.BarcodeInUse", _Menu_insert.Barcode, cleanLiveMenu.Name), QuateFen.Helper.Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return;
            }
            // Add runs inside an EfPerf.NoAutoDetect scope, and that scope ends before the save.
            using (new EfPerf.NoAutoDetect())
            {
                My.Entities.Menus.Add(_Menu_insert);
            }
            // The helper shows its own message on failure and returns false. The text argument is
            // passed to it unchanged.
            if (!QuateFen.Helper.SafeSaveExtensions.TrySaveChangesWithMessageBox(My.Entities, "إضافة صنف للمنيو"))
            {
                // Save failed — pull the item out of the context so it can't be included in a later save
                try { My.Entities.Entry(_Menu_insert).State = System.Data.Entity.EntityState.Detached; } catch (Exception) { }
                // The row is also taken out of Menus.Local, so that FindLiveMenu and NextMenuCode
                // no longer see a barcode that was never stored.
                My.Entities.Menus.Local.Remove(_Menu_insert);
                return; // error already shown; don't report phantom success or clear the form
            }
            System.Windows.MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Items.AddedSuccessfully"), QuateFen.Helper.Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            // Clearing resets only the name and price boxes; the barcode is refreshed below.
            this.ClearitemsMenu();
            this.ProductName_Menu.Focus();



            // The barcode just saved is now in Menus.Local, so with auto-code on, NextMenuCode
            // returns a higher number. With auto-code off, the barcode box is emptied and
            // unlocked.
            this.CheckBox_CheckedMenu(null, null);
        }


        /// <summary>
        /// Inserts the items menu_ small.
        /// </summary>
        /// <returns>true on success so callers can decide whether to show success.</returns>
        private bool InsertItemsMenuSmall()
        {
            // Small-size path. It validates the barcode, then the group, then the small price, and
            // returns false on the first failure so SaveBtn_Click can hold back its success
            // message.
            if (this.ProductBarode_Menu.Text == "")
            {
                System.Windows.MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Menu.InvalidCode"), QuateFen.Helper.Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return false;
            }
            var mm_1 = MarkaMenu.SelectedItem as Model.Group;
            if (mm_1 == null)
            {
                System.Windows.MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Items.SelectGroup"), QuateFen.Helper.Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return false;
            }

            decimal price_small;
            if (!decimal.TryParse(this.txt_PriceSmall.Text, out price_small))
            {
                System.Windows.MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Menu.InvalidSmallPrice"), QuateFen.Helper.Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return false;
            }

            decimal lastPrice;
            // The parse result is ignored here; unparseable main-price text leaves lastPrice at 0
            // and shows no message.
            decimal.TryParse(ProductPrice_Menu.Text, out lastPrice);

            // For example, base barcode "1005" and name "Tea" give "1005-S" and "Tea  S", with two
            // spaces before the letter.
            string smallBarcode = this.ProductBarode_Menu.Text + "-S";
            string smallName = this.ProductName_Menu.Text + "  S";

            // Dup guard — check the target barcode AND the target name against the live set
            // before anything is written.
            TheMenu dupliS = FindLiveMenu(smallBarcode, smallName);
            // The match is on either the suffixed barcode or the suffixed name, so a row with the
            // same name but a different barcode also blocks the insert.
            if (dupliS != null)
            {
                System.Windows.MessageBox.Show(QuateFen.Helper.Loc.F("Msg.EditItemMenu_V2.SmallSizeExists", dupliS.Name, dupliS.Barcode), QuateFen.Helper.Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return false;
            }

            var _Menu_insert = new TheMenu
            {
                Barcode = smallBarcode,
                Name = smallName,
                Price = price_small,
                Marka = this.MarkaMenu.Text,
                SelectedConnectorGroup = mm_1,
                Image = this.filename
            };

            // When another size was inserted first in the same save, SaveImage has already cleared
            // image, so this write is skipped. Every size still stores the same filename in Image.
            if (this.image != null)
                SaveImage();
            Product_Log productStore_log = new Product_Log
            {
                Barcode = _Menu_insert.Barcode,
                DateAdd = DateTime.Now,
                Marka = _Menu_insert.Marka,
                Price = lastPrice,
                PriceCash = 0,
                QTY = 0,
                SanedType = "رصيد إفتتاحي للصنف",
                Store = null,
            };
            using (new EfPerf.NoAutoDetect())
            {
                My.Entities.Menus.Add(_Menu_insert);
            }
            // On failure the row is detached and removed from Local, the same way as in the
            // single-size path.
            if (!QuateFen.Helper.SafeSaveExtensions.TrySaveChangesWithMessageBox(My.Entities, "إضافة صنف للمنيو"))
            {
                try { My.Entities.Entry(_Menu_insert).State = System.Data.Entity.EntityState.Detached; } catch (Exception) { }
                My.Entities.Menus.Local.Remove(_Menu_insert);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Inserts the items menu_ middle.
        /// </summary>
        /// <returns>true on success so callers can decide whether to show success.</returns>
        private bool InsertItemsMenuMiddle()
        {
            // Medium-size path. It works like the small one, but reads txt_PriceMidd and uses the
            // "-M" and "  M" suffixes.
            if (this.ProductBarode_Menu.Text == "")
            {
                System.Windows.MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Menu.InvalidCode"), QuateFen.Helper.Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return false;
            }
            var mm_1 = MarkaMenu.SelectedItem as Model.Group;
            if (mm_1 == null)
            {
                System.Windows.MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Items.SelectGroup"), QuateFen.Helper.Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return false;
            }

            decimal price_middle;
            if (!decimal.TryParse(this.txt_PriceMidd.Text, out price_middle))
            {
                System.Windows.MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Menu.InvalidMediumPrice"), QuateFen.Helper.Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return false;
            }

            decimal lastPrice;
            decimal.TryParse(ProductPrice_Menu.Text, out lastPrice);

            // For example, "1005" and "Tea" become "1005-M" and "Tea  M".
            string middleBarcode = this.ProductBarode_Menu.Text + "-M";
            string middleName = this.ProductName_Menu.Text + "  M";

            // Dup guard — check the target barcode AND the target name against the live set
            // before anything is written.
            TheMenu dupliM = FindLiveMenu(middleBarcode, middleName);
            // Blocks the insert when any live row already has the suffixed barcode or the suffixed
            // name.
            if (dupliM != null)
            {
                System.Windows.MessageBox.Show(QuateFen.Helper.Loc.F("Msg.EditItemMenu_V2.MediumSizeExists", dupliM.Name, dupliM.Barcode), QuateFen.Helper.Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return false;
            }

            var _Menu_insert = new TheMenu
            {
                Barcode = middleBarcode,
                Name = middleName,
                Price = price_middle,
                Marka = this.MarkaMenu.Text,
                SelectedConnectorGroup = mm_1,
                Image = this.filename
            };

            if (this.image != null)
                SaveImage();
            Product_Log productStore_log = new Product_Log
            {
                Barcode = _Menu_insert.Barcode,
                DateAdd = DateTime.Now,
                Marka = _Menu_insert.Marka,
                Price = lastPrice,
                PriceCash = 0,
                QTY = 0,
                SanedType = "رصيد إفتتاحي للصنف",
                Store = null,
            };
            using (new EfPerf.NoAutoDetect())
            {
                My.Entities.Menus.Add(_Menu_insert);
            }
            if (!QuateFen.Helper.SafeSaveExtensions.TrySaveChangesWithMessageBox(My.Entities, "إضافة صنف للمنيو"))
            {
                try { My.Entities.Entry(_Menu_insert).State = System.Data.Entity.EntityState.Detached; } catch (Exception) { }
                My.Entities.Menus.Local.Remove(_Menu_insert);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Inserts the items menu_ larg.
        /// </summary>
        /// <returns>true on success so callers can decide whether to show success.</returns>
        private bool InsertItemsMenuLarg()
        {
            // Large-size path. It works like the small one, but reads txt_PriceLarg and uses the
            // "-L" and "  L" suffixes.
            if (this.ProductBarode_Menu.Text == "")
            {
                System.Windows.MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Menu.InvalidCode"), QuateFen.Helper.Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return false;
            }
            var mm_1 = MarkaMenu.SelectedItem as Model.Group;
            if (mm_1 == null)
            {
                System.Windows.MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Items.SelectGroup"), QuateFen.Helper.Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return false;
            }

            decimal price_large;
            if (!decimal.TryParse(this.txt_PriceLarg.Text, out price_large))
            {
                System.Windows.MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Menu.InvalidLargePrice"), QuateFen.Helper.Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return false;
            }

            decimal lastPrice;
            decimal.TryParse(this.ProductPrice_Menu.Text, out lastPrice);

            // For example, "1005" and "Tea" become "1005-L" and "Tea  L".
            string largeBarcode = this.ProductBarode_Menu.Text + "-L";
            string largeName = this.ProductName_Menu.Text + "  L";

            // Dup guard — check the target barcode AND the target name against the live set
            // before anything is written.
            TheMenu dupliL = FindLiveMenu(largeBarcode, largeName);
            // Blocks the insert when any live row already has the suffixed barcode or the suffixed
            // name.
            if (dupliL != null)
            {
                System.Windows.MessageBox.Show(
                    QuateFen.Helper.Loc.F("Msg.EditItemMenu_V2.LargeSizeExists", dupliL.Name, dupliL.Barcode),
                    QuateFen.Helper.Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"),
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            var _Menu_insert = new TheMenu
            {
                Barcode = largeBarcode,
                Name = largeName,
                Price = price_large,
                Marka = this.MarkaMenu.Text,
                SelectedConnectorGroup = mm_1,
                Image = this.filename
            };

            if (this.image != null)
                SaveImage();
            Product_Log productStore_log = new Product_Log
            {
                Barcode = _Menu_insert.Barcode,
                DateAdd = DateTime.Now,
                Marka = _Menu_insert.Marka,
                Price = lastPrice,
                PriceCash = 0,
                QTY = 0,
                SanedType = "رصيد إفتتاحي للصنف",
                Store = null,
            };
            using (new EfPerf.NoAutoDetect())
            {
                My.Entities.Menus.Add(_Menu_insert);
            }
            if (!QuateFen.Helper.SafeSaveExtensions.TrySaveChangesWithMessageBox(My.Entities, "إضافة صنف للمنيو"))
            {
                try { My.Entities.Entry(_Menu_insert).State = System.Data.Entity.EntityState.Detached; } catch (Exception) { }
                My.Entities.Menus.Local.Remove(_Menu_insert);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Clearitemses the menu.
        /// </summary>
        private void ClearitemsMenu()
        {
            // The barcode, the group selection and the picture fields are left as they are;
            // callers refresh the barcode afterwards.
            this.ProductName_Menu.Text = "";
            this.ProductPrice_Menu.Text = "";
            
            txt_PriceLarg.Text = "";
            txt_PriceMidd.Text = "";
            txt_PriceSmall.Text = "";
        }

        /// <summary>
        /// Handles the Click event of the Button_2 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            // Groups and Units are loaded before the group editor opens. After the dialog closes,
            // the combo source is rebuilt so that groups added there appear.
            Entities.Groups.Load();
            My.Entities.Units.Load();
            WindowHelpers.ShowDialogOwned(new AddGroups_V2(), this);
            this.MarkaMenu.ItemsSource = GroupRules.LiveView(false);
        }

        private void btn_Close(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Runs both as the checkbox's event handler and as a plain refresh called with null
        /// arguments.
        /// </summary>
        private void CheckBox_CheckedMenu(object sender, RoutedEventArgs e)
        {
            // Can fire before widgets are assigned (animation/XAML attachment).
            if (this.ch_AutoCode_Menu == null)
                return;
            // Any exception from generating the code is swallowed, and the barcode box then keeps
            // its previous text.
            try
            {
                if (this.ch_AutoCode_Menu.IsChecked == true)
                {
                    var nextCode = NextMenuCode();
                    if (ProductBarode_Menu != null)
                    {
                        ProductBarode_Menu.Text = nextCode;
                        // The box is disabled so the generated code cannot be edited by hand.
                        ProductBarode_Menu.IsEnabled = false;
                    }
                }
                else
                {
                    if (ProductBarode_Menu != null)
                    {
                        // With auto-code off, the box is emptied and made editable so the user can
                        // type a code.
                        ProductBarode_Menu.Text = "";
                        ProductBarode_Menu.IsEnabled = true;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void AddImageBtnClick(object sender, RoutedEventArgs e)
        {
            // The "All Files" choice lets any file through; LoadImage rejects files that cannot be
            // decoded.
            OpenFileDialog op = new OpenFileDialog
            {
                DefaultExt = ".png",
                Filter = "Image Files (*.jpg;*.jpeg;*.png;*.bmp;*.gif)|*.jpg;*.jpeg;*.png;*.bmp;*.gif|All Files (*.*)|*.*",
            };

            if (op.ShowDialog() == true)
            {
                LoadImage(op.FileName);
            }
        }

        private void SaveImage()
        {
            // Environment.CurrentDirectory is the process working directory, which may differ from
            // the executable's folder.
            var folderPath = Path.Combine(Environment.CurrentDirectory, "ProductsImages");

            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(folderPath);

            // The file keeps the original file name behind a unique prefix given when the picture
            // is chosen, and FileMode.Create overwrites an existing file of that name. The
            // content is always PNG-encoded, whatever the extension says.
            string fileName = Path.Combine(folderPath, filename);

            using (FileStream fileStream = new FileStream(fileName, FileMode.Create))
            {
                var encoder = new PngBitmapEncoder();

                // The frame is built from the full loaded bitmap, not from the circular preview
                // shown in the window.
                encoder.Frames.Add(BitmapFrame.Create(image));
                encoder.Save(fileStream);
            }
            // Clearing image makes later inserts in the same save skip the write. filename stays
            // set, so those rows point to the same file.
            this.image = null;
        }

        /// <summary>
        /// When any size box is checked, the single-price panel st_Price is collapsed and the size
        /// panel st_All_Pr is shown. Checking small also shows its own price group.
        /// </summary>
        private void ch_SmallPr(object sender, RoutedEventArgs e)
        {
            if (ch_PriceS.IsChecked == true)
            {
                st_Price.Visibility = Visibility.Collapsed;
                gr_PriceS.Visibility = Visibility.Visible;
                st_All_Pr.Visibility = Visibility.Visible;
                return;
            }
            // After small is unchecked, the single price stays hidden while medium or large is
            // still checked. Otherwise the single price comes back and the size panel is
            // collapsed.
            if (ch_PriceM.IsChecked == true || ch_PriceL.IsChecked == true)
            {
                st_Price.Visibility = Visibility.Collapsed;

            }
            else
            {
                st_Price.Visibility = Visibility.Visible;
                st_All_Pr.Visibility = Visibility.Collapsed;
            }

            // Hidden, unlike Collapsed, keeps the group's layout space, so the other size fields
            // do not shift.
            gr_PriceS.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Mirrors ch_SmallPr for the medium size and its gr_PriceM group.
        /// </summary>
        private void ch_PriceM_Click(object sender, RoutedEventArgs e)
        {
            if (ch_PriceM.IsChecked == true)
            {
                st_Price.Visibility = Visibility.Collapsed;
                gr_PriceM.Visibility = Visibility.Visible;
                st_All_Pr.Visibility = Visibility.Visible;
                return;
            }
            if (ch_PriceS.IsChecked == true || ch_PriceL.IsChecked == true)
            {
                st_Price.Visibility = Visibility.Collapsed;
            }
            else
            {
                st_Price.Visibility = Visibility.Visible;
                st_All_Pr.Visibility = Visibility.Collapsed;
            }

            gr_PriceM.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Mirrors ch_SmallPr for the large size and its gr_PriceL group.
        /// </summary>
        private void ch_PriceL_Click(object sender, RoutedEventArgs e)
        {
            if (ch_PriceL.IsChecked == true)
            {
                st_Price.Visibility = Visibility.Collapsed;
                gr_PriceL.Visibility = Visibility.Visible;
                st_All_Pr.Visibility = Visibility.Visible;
                return;
            }
            if (ch_PriceM.IsChecked == true || ch_PriceS.IsChecked == true)
            {
                st_Price.Visibility = Visibility.Collapsed;

            }
            else
            {
                st_Price.Visibility = Visibility.Visible;
                st_All_Pr.Visibility = Visibility.Collapsed;
            }
            gr_PriceL.Visibility = Visibility.Hidden;
        }

        // ── SAVE HANDLERS ─────────────────────────────────────────────────────────
        private void SaveBtn_Click(object sender, RoutedEventArgs e)
        {
            // Only the name is checked here; every other field is validated inside the insert that
            // uses it.
            if (this.ProductName_Menu.Text == "")
            {
                System.Windows.MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Menu.EnterDataCorrectly"), QuateFen.Helper.Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return;
            }

            // When any size box is checked, only the size rows are created. The main price box is
            // then parsed but never saved as a price.
            if (this.ch_PriceL.IsChecked == true ||
                this.ch_PriceM.IsChecked == true ||
                this.ch_PriceS.IsChecked == true)
            {
                // Only announce success if every enabled size actually saved.
                bool allOk = true;
                // The order is medium, small, then large. On a bool, &= does not short-circuit, so
                // every checked size is tried even after an earlier one fails. For example, if
                // medium fails, small and large can still be saved, but no success message is
                // shown and the form is not cleared.
                if (this.ch_PriceM.IsChecked == true)
                    allOk &= InsertItemsMenuMiddle();
                if (this.ch_PriceS.IsChecked == true)
                    allOk &= InsertItemsMenuSmall();
                if (this.ch_PriceL.IsChecked == true)
                    allOk &= InsertItemsMenuLarg();
                if (!allOk) return;
                System.Windows.MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Items.AddedSuccessfully"), QuateFen.Helper.Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                this.ClearitemsMenu();
                this.ProductName_Menu.Focus();
                this.CheckBox_CheckedMenu(null, null);
            }
            else
            {
                // No size box is checked, so exactly one row is created from the main price.
                InsertItemsMenu();
            }
        }


        // Find a live, non-deleted menu row by barcode (and optionally name) in Menus.Local.
        private static TheMenu FindLiveMenu(string barcode, string name = null)
        {
            // Searches only the entities already in the context's Local collection, never the
            // database, and skips rows marked Deleted. A barcode match needs a non-null stored
            // barcode; a name match is tried only when name is given. The first match is returned,
            // or null.
            using (new EfPerf.NoAutoDetect())
            {
                return My.Entities.Menus.Local
                    .FirstOrDefault(x => !x.Deleted
                        && ((x.Barcode != null && x.Barcode == barcode)
                            || (name != null && x.Name == name)));
            }
        }

        // Next unused numeric barcode for a new menu item. Barcodes are compared by their
        // numeric part (any "-S"/"-M"/"-L" suffix is ignored), starting above 999.
        private static string NextMenuCode()
        {
            // Worked case: Menus holds "1005-S" and Products holds "1200" and "X1". The numeric
            // parts are 1005 and 1200 ("X1" does not parse), so maxN becomes 1200 and the
            // candidate is 1201. With no usable barcodes the result is "1000".
            long maxN = 999;
            var all = new System.Collections.Generic.List<string>();
            try
            {
                // A failure while collecting barcodes is swallowed, and the codes gathered up to
                // that point are still used.
                if (My.Entities != null)
                {
                    using (new EfPerf.NoAutoDetect())
                    {
                        if (My.Entities.Menus != null)
                            all.AddRange(My.Entities.Menus.Local.Select(m => m.Barcode));
                        if (My.Entities.Products != null)
                            all.AddRange(My.Entities.Products.Local.Select(pr => pr.Barcode));
                    }
                }
            }
            catch (Exception) { }

            foreach (string c in all)
            {
                // A null barcode becomes an empty string, which fails the parse and is skipped.
                string trimmed = (c ?? "").Trim();
                int dash = trimmed.IndexOf('-');
                // Only text before the first dash is kept. A leading dash gives IndexOf 0, so "-7"
                // stays whole, parses to -7 and is below maxN.
                if (dash > 0) trimmed = trimmed.Substring(0, dash);
                // Numbers of 100000000 or more are left out of the maximum.
                if (long.TryParse(trimmed, out long n) && n > maxN && n < 100000000)
                    maxN = n;
            }
            // The loop steps past any candidate that a live menu row already uses as its exact
            // barcode.
            long candidate = maxN + 1;
            while (FindLiveMenu(candidate.ToString()) != null) candidate++;
            return candidate.ToString();
        }

        /// <summary>
        /// Does the same as the unchecked branch of CheckBox_CheckedMenu, but without a try block.
        /// </summary>
        private void CheckBox_UncheckedMenu(object sender, RoutedEventArgs e)
        {
            if (this.ProductBarode_Menu != null)
            {
                this.ProductBarode_Menu.IsEnabled = true;
                this.ProductBarode_Menu.Text = "";
            }
        }

        private void LoadImage(string filePath)
        {
            try
            {
                // With OnLoad, the file is decoded completely during EndInit. Decode errors are
                // therefore raised here and land in the catch.
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = new Uri(filePath);
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.EndInit();

                // A bitmap that decodes to zero width or height is rejected with the localized
                // message.
                if (bitmap.PixelWidth == 0 || bitmap.PixelHeight == 0)
                    throw new Exception(QuateFen.Helper.Loc.T("Ui.EditItemMenu_V2.NotValidImage"));

                // The circular crop is only for display; the full bitmap is what SaveImage later
                // encodes.
                ImageSource croppedImage = CropToCircle(bitmap);

                // The fields and controls are updated only after the crop succeeds, so a failed
                // load leaves the previous picture in place.
                Image.Source = croppedImage;
                Image.Visibility = Visibility.Visible;
                ImagePlaceholder.Visibility = Visibility.Collapsed;
                image = bitmap;
                // The stored name is the GUID as 32 hex digits, an underscore, then the original
                // file name, for example "<32 hex digits>_photo.jpg".
                filename = Guid.NewGuid().ToString("N") + "_" + Path.GetFileName(filePath);
                ImageFileName.Text = Path.GetFileName(filePath);
                RemoveImageBtn.IsEnabled = true;
            }
            catch (Exception ex)
            {
                // Any failure, including a bad path or a decode error, is shown together with the
                // exception message.
                System.Windows.MessageBox.Show(QuateFen.Helper.Loc.F("Msg.EditItemMenu_V2.ImageLoadFailed", ex.Message), QuateFen.Helper.Loc.T("Common.Error"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // ── Theme Toggle ──────────────────────────────────────────────────
        private void ToggleTheme_Click(object sender, RoutedEventArgs e)
        {
            // The icon's Kind serves as the current mode: the night icon means dark mode is on, so
            // a click switches to light. Only the icon changes here.
            if (ThemeToggleIcon.Kind == PackIconKind.WeatherNight)
                SwitchToLightMode();
            else
                SwitchToDarkMode();
        }

        private void SwitchToDarkMode()
        {
            ThemeToggleIcon.Kind = PackIconKind.WeatherNight;
        }

        private void SwitchToLightMode()
        {
            ThemeToggleIcon.Kind = PackIconKind.WeatherSunny;
        }

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button to be down, which holds because this handles
            // MouseLeftButtonDown.
            DragMove();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void MinBtnClick(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private ImageSource CropToCircle(BitmapImage source)
        {
            // The largest centered square is cut out. For example, 800×600 gives size 600, offsetX
            // 100 and offsetY 0.
            int size = Math.Min(source.PixelWidth, source.PixelHeight);
            int offsetX = (source.PixelWidth - size) / 2;
            int offsetY = (source.PixelHeight - size) / 2;

            var croppedBitmap = new CroppedBitmap(source, new Int32Rect(offsetX, offsetY, size, size));

            var visual = new DrawingVisual();
            using (var context = visual.RenderOpen())
            {
                // The ellipse clip leaves the square's corners transparent, and the Pbgra32 target
                // keeps that alpha.
                var clipGeometry = new EllipseGeometry(new Rect(0, 0, size, size));
                context.PushClip(clipGeometry);
                context.DrawImage(croppedBitmap, new Rect(0, 0, size, size));
            }

            // At 96 DPI one device-independent unit is one pixel, so the size×size drawing fills
            // the size×size target exactly.
            var renderedImage = new RenderTargetBitmap(size, size, 96, 96, PixelFormats.Pbgra32);
            renderedImage.Render(visual);

            return renderedImage;
        }

        private void RemoveImageBtn_Click(object sender, RoutedEventArgs e)
        {
            // After the reset, the next insert stores a null Image and skips SaveImage.
            image = null;
            filename = null;
            Image.Source = null;
            Image.Visibility = Visibility.Collapsed;
            ImagePlaceholder.Visibility = Visibility.Visible;
            ImageFileName.Text = "";
            RemoveImageBtn.IsEnabled = false;
        }

        private void ImageContainer_DragEnter(object sender, DragEventArgs e)
        {
            // The Copy effect is set only for file drops; other data leaves the effects unchanged.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effects = DragDropEffects.Copy;
        }

        private void ImageContainer_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // When several files are dropped, only the first is loaded; the rest are ignored.
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (files != null && files.Length > 0)
                    LoadImage(files[0]);
            }
        }
    }
}
