/*
 * Edits the saved business profile and the first `Configs` row, then writes both back. The
 * constructor fills the controls from `ProfileManagment.Load_My()` (or a new profile) and from
 * that row. `SaveData` runs every check before changing anything, updates the row, saves the
 * profile, and calls `SaveTablesNum`, which converts service and VAT to fractions, may append
 * table rows, and commits all database edits with one `SaveChanges`. Language choices go through
 * `Loc` only when they differ from the stored ones. Service and VAT are shown as percentages and
 * stored as fractions, so `ShowService` and `SaveTablesNum` must stay inverse.
 */
using QuateFen.Helper;
using QuateFen.Model;
using QuateFen.Model.Helper;
using Microsoft.Win32;
using System;
using System.Drawing.Printing;
using System.Linq;
using System.Windows;

namespace QuateFen.Windows
{
    /// <summary>
    /// Interaction logic for profile window.xaml
    /// </summary>
    public partial class Profile : Window
    {
        private Model.Helper.Profile _Profile;
        public Profile()
        {
            InitializeComponent();
            // A null result means no saved profile, and a fresh one is used so the field reads and
            // writes below have an object to work on.
            var mydata = ProfileManagment.Load_My();
            if (mydata == null)
            {
                _Profile = new Model.Helper.Profile();
            }
            else
            {
                _Profile = mydata;
            }
            TXT_CmpName.Text = _Profile.Name;
            TXT_CmpAddress.Text = _Profile.Address;
            // The phone box shows `Footer`, and `SaveData` writes it back to `Footer`.
            TXT_CmpPhone.Text = _Profile.Footer;
            if (_Profile.NameC != null)
            {
                txt_LineLogo.Text = _Profile.NameC.ToString();
            }
            txt_Currency.Text = (_Profile.Currency ?? "");
            lbl_PointsCurrency.Text = Loc.CurrencyName(false);
            TXT_PrinterName.ItemsSource = PrinterSettings.InstalledPrinters;
            TXT_PrinterName_8CM.ItemsSource = PrinterSettings.InstalledPrinters;
            // With no saved printer the first installed printer is preselected; a saved name is
            // then applied through `Text`.
            if (_Profile.PrinterName == null)
            {
                TXT_PrinterName.SelectedIndex = 0;
            }
            if (_Profile.PrinterName8CM == null)
            {
                TXT_PrinterName_8CM.SelectedIndex = 0;
            }
            TXT_PrinterName.Text = _Profile.PrinterName;
            TXT_PrinterName_8CM.Text = _Profile.PrinterName8CM;
            // The A4 box is only the inverse of `Is8CM` here; `SaveData` reads `CHK_8CM` alone.
            CHK_8CM.IsChecked = _Profile.Is8CM;
            CHK_A4.IsChecked = !_Profile.Is8CM;
            ShowService();
            // The constructor needs at least one `Configs` row; only the first is read here, and
            // `SaveData` writes that same row back.
            var c = My.Entities.Configs.FirstOrDefault();
            ServiceDelivery.Text = c.ServiceDelivery.ToString();
            txt_Count_R_AddWating_T.Text = c.Count_AddWating_Bill.ToString();
            txt_Count_R_AddWating_Delievery.Text = c.Count_AddWating_Delivery_Bill.ToString();
            txt_Count_R_T_Takaway.Text = c.Count_PE_Bill.ToString();
            txt_PointTorvirel.Text = c.PointTorvirel.ToString();
            // An `Active_Delivery` of 0 selects the first item and any other value selects the
            // second; `SaveData` maps these back to 0 and 1.
            if (c.Active_Delivery == 0)
            {
                com_Active_D.SelectedIndex = 0;
            }
            else
            {
                com_Active_D.SelectedIndex = 1;
            }
            // Preselect the saved screen-size (target resolution) preset.
            string currentTarget = string.IsNullOrWhiteSpace(c.TargetResolution)
                ? "Auto" : c.TargetResolution;
            // Items are matched on their `Tag`; if no tag equals the stored value, the next line
            // falls back to the first item.
            foreach (System.Windows.Controls.ComboBoxItem item in com_TargetResolution.Items)
            {
                if ((string)item.Tag == currentTarget) { com_TargetResolution.SelectedItem = item; break; }
            }
            if (com_TargetResolution.SelectedItem == null) com_TargetResolution.SelectedIndex = 0;
            // Preselect the saved business type preset. Empty values fall back
            // to Restaurant & Cafe.
            string currentBiz = string.IsNullOrWhiteSpace(c.BusinessType)
                ? "RestaurantCafe" : c.BusinessType;
            // Same tag matching as the resolution list, with the same fallback to the first item.
            foreach (System.Windows.Controls.ComboBoxItem item in com_BusinessType.Items)
            {
                if ((string)item.Tag == currentBiz) { com_BusinessType.SelectedItem = item; break; }
            }
            if (com_BusinessType.SelectedItem == null) com_BusinessType.SelectedIndex = 0;
            string languageUi;
            string languagePrint;
            // One item per supported language is built for each list, with the stored language
            // preselected; if none matches, nothing is selected and `SaveData` keeps the stored
            // value.
            Loc.SavedChoice(out languageUi, out languagePrint);
            foreach (var lang in Loc.Supported)
            {
                com_UiLanguage.Items.Add(new System.Windows.Controls.ComboBoxItem
                {
                    Content = Loc.NativeName(lang),
                    Tag = lang,
                    IsSelected = lang == languageUi
                });
                com_PrintLanguage.Items.Add(new System.Windows.Controls.ComboBoxItem
                {
                    Content = Loc.NativeName(lang),
                    Tag = lang,
                    IsSelected = lang == languagePrint
                });
            }
        }

        private void ChooseImage_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog
            {
                Filter = "Image files|*.png;*.jpeg"
            };
            if (dlg.ShowDialog() == true)
            {
                // Only the first chosen path is kept, and it is stored on the profile only when
                // `SaveData` later saves.
                _Profile.ImagePath = dlg.FileNames.First();
            }
        }

        private void SaveData(object sender, RoutedEventArgs e)
        {
            // An empty table count becomes 0, so the save goes ahead and adds no tables.
            if (Tables.Text == "")
            {
                Tables.Text = "0";
            }
            if (TXT_CmpName.Text == "")
            {
                _ = MessageBox.Show(Loc.T("Msg.Settings.EnterValidData"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if (TXT_PrinterName_8CM.Text == "")
            {
                _ = MessageBox.Show(Loc.T("Msg.Tables.EnterValidTableCount"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if (TXT_CmpPhone.Text == "")
            {
                _ = MessageBox.Show(Loc.T("Msg.Tables.EnterValidTableCount"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if (TXT_CmpAddress.Text == "")
            {
                _ = MessageBox.Show(Loc.T("Msg.Tables.EnterValidTableCount"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if (TXT_PrinterName.Text == "")
            {
                _ = MessageBox.Show(Loc.T("Msg.Tables.EnterValidTableCount"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if (TXT_PrinterName_8CM.Text == "")
            {
                _ = MessageBox.Show(Loc.T("Msg.Tables.EnterValidTableCount"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // This parse uses the current culture; a negative count parses and makes the table
            // loop add nothing.
            if (!int.TryParse(Tables.Text, out int tableNum))
            {
                _ = MessageBox.Show(Loc.T("Msg.Tables.EnterValidTableCount"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // Culture-invariant validation in the allowed 0..100 range (no throw).
            var sty = System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowDecimalPoint;
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            // An input of "12.5" passes and is stored later as 0.125. "12,5" fails because the
            // invariant culture allows only "." as the decimal point, and "101" fails the range
            // check.
            if (!decimal.TryParse(Service.Text, sty, inv, out decimal serviceVal) || serviceVal < 0 || serviceVal > 100)
            {
                MessageBox.Show(Loc.T("Msg.Settings.EnterValidServiceCharge"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (!decimal.TryParse(VAT.Text, sty, inv, out decimal vatVal) || vatVal < 0 || vatVal > 100)
            {
                MessageBox.Show(Loc.T("Msg.Settings.EnterValidVat"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // The delivery charge and counts use the current culture; counts above 32767 are refused.
            if (!decimal.TryParse(ServiceDelivery.Text, out decimal serviceDelivery)
                || !short.TryParse(txt_Count_R_AddWating_T.Text, out short countAddWating)
                || !short.TryParse(txt_Count_R_AddWating_Delievery.Text, out short countAddWatingDelivery)
                || !short.TryParse(txt_Count_R_T_Takaway.Text, out short countPe)
                || !short.TryParse(txt_PointTorvirel.Text, out short pointTorvirel))
            {
                _ = MessageBox.Show(Loc.T("Msg.Settings.EnterValidData"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // Any index other than 0, including -1 when nothing is selected, gives 1.
            int active_D = 0;
            if (com_Active_D.SelectedIndex == 0)
            {
                active_D = 0;
            }
            else
            {
                active_D = 1;
            }
            //***************Add values**********// 
            var R_Calc = My.Entities.Configs.FirstOrDefault();
            // The delivery charge and counts were parsed and checked above.
            R_Calc.ServiceDelivery = serviceDelivery;
            R_Calc.Active_Delivery = active_D;
            R_Calc.Count_AddWating_Bill = countAddWating;
            R_Calc.Count_AddWating_Delivery_Bill = countAddWatingDelivery;
            R_Calc.Count_PE_Bill = countPe;
            R_Calc.PointTorvirel = pointTorvirel;
            // Persist the chosen screen-size preset by its stable tag.
            R_Calc.TargetResolution = (com_TargetResolution.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Tag as string ?? "Auto";
            // Persist the chosen business type by its stable tag.
            R_Calc.BusinessType = (com_BusinessType.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Tag as string ?? "RestaurantCafe";
            //profile
            _Profile.Name = TXT_CmpName.Text;
            _Profile.Address = TXT_CmpAddress.Text;
            _Profile.Footer = TXT_CmpPhone.Text;
            _Profile.NameC = txt_LineLogo.Text;
            // Single currency now; expansions are derived. Any lingering "|"
            // from earlier builds is stripped defensively.
            _Profile.Currency = (txt_Currency.Text ?? "").Replace("|", "").Trim();
            // `Is8CM` comes from `CHK_8CM` only, so the A4 box has no effect on what is saved.
            _Profile.Is8CM = CHK_8CM.IsChecked.Value;
            _Profile.PrinterName = TXT_PrinterName.Text;
            _Profile.PrinterName8CM = TXT_PrinterName_8CM.Text;
            // The profile is written here, after all input checks above have passed.
            ProfileManagment.SaveProfile(_Profile);
            //company
            R_Calc.CompanyName = TXT_CmpName.Text;
            R_Calc.CompanyAddress = TXT_CmpAddress.Text;

            // This call performs the commit for every `R_Calc` change above; its result is always
            // true and is ignored.
            _ = SaveTablesNum(tableNum, serviceVal, vatVal);
            _ = System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Common.DataSaved"));
            string savedCulture;
            string savedPrintCulture;
            Loc.SavedChoice(out savedCulture, out savedPrintCulture);
            // With no language selected, the stored value is used, so no change is detected.
            string chosenCulture = (com_UiLanguage.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Tag as string ?? savedCulture;
            string chosenPrintCulture = (com_PrintLanguage.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Tag as string ?? savedPrintCulture;
            bool cultureChanged = chosenCulture != savedCulture;
            bool printCultureChanged = chosenPrintCulture != savedPrintCulture;
            if (cultureChanged || printCultureChanged)
            {
                // `SaveChoice` reports success as a bool; a success shows the restart notice, and
                // a failure shows a warning.
                if (Loc.SaveChoice(chosenCulture, chosenPrintCulture))
                {
                    _ = MessageBox.Show(Loc.T("Settings.Language.Restart"), Loc.T("Settings.Language.Header"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    MessageBox.Show(Loc.T("Settings.Language.SaveFailed"), Loc.T("Common.Error"), MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            // The window closes even when the language save fails, since the other settings have
            // already been saved.
            Close();
        }
        void ShowService()
        {
            var c = My.Entities.Configs.FirstOrDefault();
            if (c == null)
            {
                return;
            }
            // A stored 0.125 shows as "12.5" and 0.15 as "15". The invariant culture keeps ".",
            // which matches the invariant parse in `SaveData`.
            Service.Text = (c.Service * 100).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
            VAT.Text = (c.VAT * 100).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
        }
        bool SaveTablesNum(int num, decimal servce, decimal vat)
        {
            var c = My.Entities.Configs.FirstOrDefault();
            c.TableNum = num;
            // Percentages become fractions, so 15 is stored as 0.15.
            c.Service = servce / 100;
            c.VAT = vat / 100;
            bool add = true;
            // When any tables already exist the user is asked first. "No" skips adding tables but
            // still saves the config, and "Yes" appends, so 5 existing tables and a count of 10
            // leave 15.
            if (My.Entities.Tabless.Any())
            {
                add = MessageBox.Show(Loc.T("Msg.Tables.ConfirmAddTables"), Loc.T("Common.Warning"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
            }
            if (add)
            {
                for (int i = 0; i < num; i++)
                {
                    // New tables start with `Status` 1 and `Color` "Green".
                    var row = new Tables { Status = 1, Color = "Green" };
                    My.Entities.Tabless.Add(row);
                }
            }
            // This single commit covers the config edits made in `SaveData` and any new tables.
            _ = My.Entities.SaveChanges();
            return true;
        }
        private void OpenPrinterSetup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The setup window is modal and owned by this one; any exception while creating or
                // showing it is shown as a message, and this window stays open.
                var w = new Printers.PrinterSetupWindow { Owner = this };
                _ = w.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(Loc.F("Msg.Profile.OpenPrinterSetupFailed", ex.Message));
            }
        }
    }
}
