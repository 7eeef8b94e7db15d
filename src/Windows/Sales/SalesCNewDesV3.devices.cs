/*
 * Handles the cashier window's events: reopening delivery bills from the waiting list, taking
 * items out of the cart, looking up customers, opening permission-gated screens, and running timed
 * sessions on four stations named PC1 to PC4. Cart edits all work on the shared CurrentBill. While
 * ReturnedBill is set, each removal also appends a BillChanges entry, and emptying the cart saves
 * the bill through SaveBill instead of BillSave(true). Station sessions are saved through a new
 * MatrixEntities context each time, not through My.Entities, and the display is driven by one
 * shared countdownTimer. Start handlers set currentSession and remainingTime, start the timer,
 * save, draw the station, then call LoadActiveSessions, which re-reads running sessions and
 * re-hooks a single tick handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using QuateFen.Model;
using Microsoft.Reporting.WinForms;
using System.Data.Entity;
using System.Data.Entity.Migrations;

using Point = System.Windows.Point;
using Button = System.Windows.Controls.Button;
using Grid = System.Windows.Controls.Grid;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using QuateFen.Helper;

namespace QuateFen.Windows.Sales
{
    /// <summary>
    /// Interaction logic for SalesCNewDesV3.xaml
    /// </summary>
    public partial class SalesCNewDesV3
    {
        /// <summary>
        /// Lets the cashier pick a waiting delivery bill to reopen, and puts the screen into
        /// delivery mode whether or not one is picked. The dialog lists only bills with TableID 0.
        /// </summary>
        private void TrackDeliveryBtnClick(object sender, RoutedEventArgs e)
        {
            // The whole handler runs inside the helper's using scope, so the scope is disposed
            // when the handler ends, even if a step throws.
            using (new Helper.EfPerf.NoAutoDetect())
            {
                // Service is cleared on whichever bill is current at this point, before the dialog
                // can change anything.
                CurrentBill.Service = 0;
                dg_qty.IsReadOnly = true;
                var form = new WaitingBillsWindow { Owner = this };
                // The dialog gets table id "0", and its table-id column and convert button are
                // hidden, because every bill it lists has TableID 0.
                form.Txt_ID_Table.Text = "0";
                form.dg_TableId.Visibility = Visibility.Hidden;
                form.dg_btnConvert.Visibility = Visibility.Hidden;
                // The source is the context's Local collection, so only waiting bills already
                // loaded into My.Entities can appear; no database query runs here.
                var collectionViewSource = new System.Windows.Data.CollectionViewSource { Source = My.Entities.WaitingBills.Local };

                // Each item is cast to WaitingBill and accepted only when its TableID is 0, which
                // leaves out dine-in bills tied to a table.
                collectionViewSource.Filter += (s_f, e_f) =>
                {
                    e_f.Accepted = ((WaitingBill)e_f.Item).TableID == 0;
                };
                form.WaitingBillsDG.ItemsSource = collectionViewSource.View;

                // ShowDialog returns true only when the dialog sets DialogResult to true; a false
                // or null result takes the else branch.
                if (form.ShowDialog() == true)
                {

                    // NewBillFromWaiting runs before ReturnedBill is set. Once ReturnedBill is
                    // non-null, RemoveItem, RemoveAmount and TryRemoveWater start logging
                    // BillChanges, and btn_Close refuses to close the window.
                    NewBillFromWaiting(form.ReturnedBill);
                    ReturnedBill = form.ReturnedBill;
                    LBL_ReturnedCusstName.Text = form.ReturnedBill.NameCust;
                    // The reopened bill's items are copied here after NewBillFromWaiting has held
                    // the cart and loaded them into the current bill.
                    returneditems = form.ReturnedBill.BillItems.ToList();
                    Txt_ID_Table.Text = "0";
                    grid_Form.Visibility = Visibility.Visible;
                    // The cart grid is disabled here, but the end of the handler sets it enabled
                    // again for both branches.
                    CartProducts.IsEnabled = false;
                    DliveryBox.Visibility = Visibility.Visible;
                    St_AllTables.Visibility = Visibility.Collapsed;
                    St_TakaAway.Visibility = Visibility.Collapsed;
                    DebtorNames.Text = form.ReturnedBill.NameCust;
                }
                else
                {
                    // With no bill picked, the order form is hidden and the table panel shown
                    // again, while the delivery box stays visible.
                    Txt_ID_Table.Text = "0";
                    grid_Form.Visibility = Visibility.Collapsed;
                    DliveryBox.Visibility = Visibility.Visible;
                    CartProducts.IsEnabled = true;
                    St_AllTables.Visibility = Visibility.Visible;

                }
                // These steps run after either branch: saving is allowed, preview printing is not,
                // the delivery radio is the only one checked, and Type becomes Delivery.
                SaveBillBtn.IsEnabled = true;
                btn_PerviewPrint.IsEnabled = false;
                takeawayRadio.IsChecked = false;
                deliveryRadio.IsChecked = true;
                inplaceRadio.IsChecked = false;
                // An empty cart sums to 0 and shows as "0.00". F2 always gives two decimals, so
                // 12.5 becomes "12.50", using the current culture's decimal separator.
                var total = CurrentBill.BillItems.Sum(q => q.Total);
                DeliveryMan.Text = CurrentBill.DeliveryMan;
                Txt_Total.Text = total.ToString("F2");
                Type = OrderTypes.Delivery;
                CartProducts.IsEnabled = true;
            }
        }

        /// <summary>
        /// Checking Byname selects the first store entry; unchecking it, or an indeterminate state,
        /// selects the second.
        /// </summary>
        private void Byname_Click(object sender, RoutedEventArgs e)
        {
            if (Byname.IsChecked == true)
            {
                StoresComboBox.SelectedIndex = 0;
                return;
            }
            StoresComboBox.SelectedIndex = 1;
        }

        /// <summary>
        /// The window closes only when the cart is empty and no reopened bill is pending. The item
        /// check comes first, so a cart with items shows the save message even when ReturnedBill is
        /// also set.
        /// </summary>
        private void btn_Close(object sender, RoutedEventArgs e)
        {

            // A null CurrentBill skips to the ReturnedBill check instead of throwing.
            if (CurrentBill != null && CurrentBill.BillItems.Count != 0)
            {
                System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Cashier.SaveBeforeClose"), Loc.T("Msg.Common.Error"),
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            else if (ReturnedBill != null)
            {
                System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Cashier.CloseCheckFirst"), Loc.T("Msg.Common.Error"),
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            else
            {
                Close();
            }

        }

        /// <summary>
        /// Unlike btn_Close, this checks only the cart's items, not ReturnedBill. It then restores
        /// the table panel and hides the order form and delivery box.
        /// </summary>
        private void btn_Home_Click(object sender, RoutedEventArgs e)
        {

            if (CurrentBill != null && CurrentBill.BillItems.Count != 0)
            {
                System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Cashier.SaveBeforeHome"), Loc.T("Msg.Common.Error"),
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            else
            {
                btn_AddToWaiting.Visibility = Visibility.Visible;
                St_AllTables.Visibility = Visibility.Visible;
                grid_Form.Visibility = Visibility.Collapsed;
                DliveryBox.Visibility = Visibility.Collapsed;
            }

        }
        private void SaveExt(object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// The permission check reads the hidden Perm_Expenses button's IsEnabled, which
        /// Window_Loaded turns on from the account's allowed permissions.
        /// </summary>
        private void Perm_Exp_Click(object sender, RoutedEventArgs e)
        {
            if (!Perm_Expenses.IsEnabled)
            {
                MessageBox.Show(Loc.T("Msg.Users.NoScreenPermission"));
                return;
            }
            var dialog = new Windows.Expenses.AddExt_V2();
            Helper.WindowHelpers.ShowDialogOwned(dialog, this);
        }

        /// <summary>
        /// Does nothing when there is no selected row or the row is not a BillItem.
        /// </summary>
        private void DeleteBtn(object sender, RoutedEventArgs e)
        {
            if (!(CartProducts.SelectedItem is BillItem item))
            { return; }
            RemoveItem(item);
        }

        /// <summary>
        /// Takes the whole line out of the cart. While a reopened bill is being edited, it records
        /// the line's full amount and price with description "حذف". The line's fields are still
        /// readable after Remove because the item object is kept in the local variable.
        /// </summary>
        private void RemoveItem(BillItem item)
        {
            CurrentBill.BillItems.Remove(item);
            if (ReturnedBill != null)
            {
                CurrentBill.BillChanges.Add(new BillChanges
                {
                    SelectedConnector = item.SelectedConnector,
                    Name = item.Name,
                    Amount = item.Amount,
                    Price = item.Price,
                    Description = "حذف"
                });
            }
            // The total is recomputed from the remaining lines rather than by subtracting this
            // line, so it always matches the cart.
            var total = CurrentBill.BillItems.Sum(q => q.Total);
            Txt_Total.Text = total.ToString("F2");
        }

        /// <summary>
        /// Keeps the line in the cart and subtracts amount from it: a line of 5 reduced by 2 is
        /// left at 3. AddToDamgebtnclick calls this only when the damaged count differs from the
        /// line's amount, and calls RemoveItem otherwise.
        /// </summary>
        private void RemoveAmount(BillItem item, int amount)
        {
            item.Amount -= amount;

            // The change entry records the amount taken off, as the other "تقليل الكمية" entries
            // do; the statistics add these up as removed quantity.
            if (ReturnedBill != null)
            {
                CurrentBill.BillChanges.Add(new BillChanges
                {
                    SelectedConnector = item.SelectedConnector,
                    Name = item.Name,
                    Amount = amount,
                    Price = item.Price,
                    Description = "تقليل الكمية"
                });
            }

            var total = CurrentBill.BillItems.Sum(q => q.Total);
            Txt_Total.Text = total.ToString("F2");
        }

        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            Filtertxt.Text = "";
        }

        /// <summary>
        /// Books part or all of the selected line as damaged. Steps run in a fixed order: write the
        /// product log, shrink or remove the line, close out the bill if the cart is now empty,
        /// then save My.Entities.
        /// </summary>
        private void AddToDamgebtnclick(object sender, RoutedEventArgs e)
        {
            if (!(CartProducts.SelectedItem is BillItem item))
                return;

            // The Damage dialog gets the line's menu item and its amount cast to int, so 2.5
            // becomes 2.
            var inputDa = new Damage(item.TheMenu, (int)item.Amount);

            WindowHelpers.ShowDialogOwned(inputDa, this);

            // Cancelling the dialog leaves the line, the log and the bill untouched.
            if (!inputDa.isSaved)
                return;

            // The log entry is written with the label "توالف" before the cart is changed, using
            // the count the dialog returned.
            InsertPRoductLog(item, inputDa.Count, "توالف");

            // The count equals the amount only for whole amounts. For example, 3 and 3 removes the
            // line, while 3 and 1 leaves 2.
            if (item.Amount == inputDa.Count)
            {
                RemoveItem(item);
            }
            else
            {
                RemoveAmount(item, inputDa.Count);
            }

            // An emptied cart closes out the bill: a reopened bill goes through SaveBill(null,
            // null), a new one through BillSave(true).
            if (CurrentBill.BillItems.Count == 0)
            {
                if (ReturnedBill != null)
                {
                    SaveBill(null, null);
                }
                else
                {
                    BillSave(true);
                }
            }
            // The final save goes through the helper with the label "حفظ التالف", after the log
            // entry and any bill save have been made.
            Helper.SafeSaveExtensions.TrySaveChangesWithMessageBox(My.Entities, "حفظ التالف");
        }
        /// <summary>
        /// رمي الصنف من السلة بالاسم فقط (فاترينة المياه): كمية واحدة افتراضياً، وعرض الباقي في السلة.
        /// لا يسجّل في توالف ولا في مشغولة.
        /// </summary>
        private void RemoveWaterBtnClick(object sender, RoutedEventArgs e)
        {
            // The button's row DataContext is used first; the selected cart row is the fallback
            // when the sender has no BillItem behind it.
            var item = (sender as FrameworkElement)?.DataContext as BillItem;
            if (item == null)
                item = CartProducts.SelectedItem as BillItem;
            TryRemoveWater(item, askConfirm: true);
        }

        /// <summary>
        /// إنقاص المياه من سلة القائمة إن كان الصنف مياه. ترجع true إن وُجد تعديل أو اعتُبر الإجراء منتهياً.
        /// </summary>
        internal bool TryRemoveWater(BillItem item, bool askConfirm)
        {
            // These cases return false with no message: no item, no current bill, or an item that
            // is not in this bill's cart.
            if (item == null || CurrentBill == null || !CurrentBill.BillItems.Contains(item))
                return false;

            // The menu item's name is preferred for the water check; the line's own Name is used
            // only when the menu item is missing or its name is blank.
            var name = item.TheMenu != null && !string.IsNullOrWhiteSpace(item.TheMenu.Name)
                ? item.TheMenu.Name
                : item.Name;
            // Only this rejection shows a warning; the other false returns are silent.
            if (!WaterItemRule.IsWater(name))
            {
                MessageBox.Show(Loc.T("Msg.SalesCNewDesV3.RemoveWaterOnlyWater"), Loc.T("Common.Warning"),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            if (item.Amount <= 0)
                return false;

            // At most one unit is taken, or the whole remaining fraction if less than one is left.
            // An amount of 3 gives 1 (leaving 2), and 0.5 gives 0.5.
            var toRemove = item.Amount >= 1m ? 1m : item.Amount;
            if (askConfirm)
            {
                // The amount is formatted with the invariant culture and "0.##", so 1 shows as "1"
                // and 0.5 as "0.5", whatever the machine's culture is.
                var confirm = MessageBox.Show(
                    Loc.F("Msg.SalesCNewDesV3.RemoveWaterConfirm", toRemove.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture), item.Name),
                    Loc.T("Ui.SalesCNewDesV3.RemoveWater"),
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);
                if (confirm != MessageBoxResult.Yes)
                    return false;
            }

            // Because toRemove never exceeds the amount, this branch runs exactly when the amount
            // is one or less, so the line is removed instead of left at zero.
            if (item.Amount <= toRemove)
            {
                CurrentBill.BillItems.Remove(item);
            }
            else
            {
                item.Amount -= toRemove;
            }

            // The change entry records toRemove, not the line's remaining amount, and uses
            // RemoveWaterChangeDescription as its text.
            if (ReturnedBill != null)
            {
                CurrentBill.BillChanges.Add(new BillChanges
                {
                    SelectedConnector = item.SelectedConnector,
                    Name = item.Name,
                    Amount = toRemove,
                    Price = item.Price,
                    Description = RemoveWaterChangeDescription
                });
            }

            // إعادة رسم شبكة السلة حتى تختفي الصفوف المحذوفة ولا يبقى الرقم القديم
            try
            {
                // A failed refresh is ignored so that the total and the empty-cart save still run.
                CartProducts.Items.Refresh();
            }
            catch (Exception) { }

            var totalAfter = CurrentBill.BillItems.Sum(q => q.Total);
            Txt_Total.Text = totalAfter.ToString("F2");

            // An emptied cart is closed out the same way as after a damage entry: SaveBill for a
            // reopened bill, BillSave(true) otherwise.
            if (CurrentBill.BillItems.Count == 0)
            {
                if (ReturnedBill != null)
                    SaveBill(null, null);
                else
                    BillSave(true);
            }
            // True is returned only after the cart has actually changed.
            return true;
        }

        private void Button_Click_6(object sender, RoutedEventArgs e)
        {
            // Opens a second instance of this window, built with a null argument, as a dialog
            // owned by this one.
            WindowHelpers.ShowDialogOwned(new SalesCNewDesV3(null), this);
        }

        /// <summary>
        /// Every edit first clears the name, address, wallet and Customer, so a partial or
        /// unmatched number never leaves an old customer selected. A lookup then runs only at
        /// exactly 1 or exactly 11 characters; other lengths end with the fields empty.
        /// </summary>
        private void Phone_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            DebtorNames.Text = "";
            Address.Text = "";
            Wallet.Text = "";
            Customer = null;
            if (Phone.Text.Length == 1)
            {
                // The search covers only customers already loaded in Customers.Local and needs an
                // exact string match on Numper_Phone.
                var customer = My.Entities.Customers.Local.FirstOrDefault(i => i.Numper_Phone == Phone.Text);
                if (customer == null)
                    return;

                DebtorNames.Text = customer.Name;
                Address.Text = customer.Company;
                Customer = customer;
                Wallet.Text = customer.Point.ToString();
            }
            // At 11 characters the same exact-match lookup runs; on a match the fields are filled
            // from that customer.
            if (Phone.Text.Length != 11)
                return;

            var existingCustomer = My.Entities.Customers.Local.FirstOrDefault(i => i.Numper_Phone == Phone.Text);
            if (existingCustomer == null)
                return;

            DebtorNames.Text = existingCustomer.Name;
            Address.Text = existingCustomer.Company;
            Customer = existingCustomer;
            Wallet.Text = existingCustomer.Point.ToString();
        }

        /// <summary>
        /// Fills the customer fields from the customer chosen in the search dialog; closing it with
        /// no choice changes nothing.
        /// </summary>
        private void SearchCustomersBtnClick(object sender, RoutedEventArgs e)
        {
            var cust = new Cust.Customers();

            WindowHelpers.ShowDialogOwned(cust, this);

            if (cust.cust == null)
                return;

            // The phone is set first: its change handler clears the fields filled below.
            Phone.Text = cust.cust.Numper_Phone;
            if (cust.cust != null)
            {
                DebtorNames.Text = cust.cust.Name;
                Address.Text = cust.cust.Company;
                Customer = cust.cust;
            }

            // The wallet shows the chosen customer's Point value as plain text.
            Wallet.Text = cust.cust.Point.ToString();
        }


        private void VatTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {

        }
        /// <summary>
        /// Every allowed permission with a non-empty FieldName enables the Button of that name, if
        /// one exists. Perm_Expenses and Perm_TheMenu are checked this way by their handlers, and
        /// names that are not Buttons are skipped.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (var item in My.Account.Permissions.Where(q => q.IsAllowed && q.FieldName != ""))
            {
                if (FindName(item.FieldName) is Button btn)
                {
                    btn.IsEnabled = true;
                }
            }
            // A theme failure is swallowed so that it cannot stop the window from loading.
            try
            {
                UpdateDataGridTheme(CartProducts, _isDark);
                UpdateDataGridTheme(Products, _isDark);
            }
            catch { }

        }

        /// <summary>
        /// The menu row is found by comparing its ID, as text, with the button's Uid. One unit is
        /// added; with no match, the cart and total stay as they are.
        /// </summary>
        private void MoveToCart(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button btn))
            { return; }

            // This queries the Menus set itself, not its Local collection.
            var selectedItem = My.Entities.Menus.FirstOrDefault(i => i.ID.ToString() == btn.Uid);

            if (selectedItem != null)
            {
                DoMoveToCart(selectedItem, 1);

                var total = CurrentBill.BillItems.Sum(q => q.Total);

                Txt_Total.Text = total.ToString("F2");
            }
        }

        /// <summary>
        /// Switches the layout: the product panel is hidden, sc_Img takes column 0 and row 3
        /// spanning 5 rows and 3 columns, and gr_Sh moves to column 3 and row 3 spanning 3 rows and
        /// 2 columns.
        /// </summary>
        private void Button_Click_8(object sender, RoutedEventArgs e)
        {
            st_Pro.Visibility = Visibility.Collapsed;

            Grid.SetColumn(sc_Img, 0);
            Grid.SetRow(sc_Img, 3);
            Grid.SetRowSpan(sc_Img, 5);
            Grid.SetColumnSpan(sc_Img, 3);

            Grid.SetColumn(gr_Sh, 3);
            Grid.SetRow(gr_Sh, 3);
            Grid.SetRowSpan(gr_Sh, 3);
            Grid.SetColumnSpan(gr_Sh, 2);
        }

        /// <summary>
        /// This is gated on the hidden Perm_TheMenu button, as the expenses screen is on
        /// Perm_Expenses.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (!Perm_TheMenu.IsEnabled)
            {
                MessageBox.Show(Loc.T("Msg.Users.NoScreenPermission"));
                return;
            }
            var dialog = new Windows.Stores1.Menu_V2();
            Helper.WindowHelpers.ShowDialogOwned(dialog, this);
        }

        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            // When the edit dialog returns false, Show is called on this window.
            var result = WindowHelpers.ShowDialogOwned(new Windows.Stores1.EditItemMenu_V2(), this);

            if (result == false)
                Show();
        }
        /// <summary>
        /// Marks a station as free: green background, Start visible, End hidden. Names other than
        /// PC1 to PC4 are ignored. UpdateRemainingTimeDisplay sets the opposite, red state.
        /// </summary>
        private void RefreshDeviceDisplay(string deviceName)
        {
            switch (deviceName)
            {
                case "PC1":
                    br_pc1.Background = new SolidColorBrush(System.Windows.Media.Colors.Green);
                    btn_Start_PC1.Visibility = Visibility.Visible;
                    btnEND_PC1.Visibility = Visibility.Collapsed;
                    break;
                case "PC2":
                    br_pc2.Background = new SolidColorBrush(System.Windows.Media.Colors.Green);
                    btn_Start_PC2.Visibility = Visibility.Visible;
                    btnEND_PC2.Visibility = Visibility.Collapsed;
                    break;
                case "PC3":
                    br_pc3.Background = new SolidColorBrush(System.Windows.Media.Colors.Green);
                    btn_Start_PC3.Visibility = Visibility.Visible;
                    btnEND_PC3.Visibility = Visibility.Collapsed;
                    break;
                case "PC4":
                    br_pc4.Background = new SolidColorBrush(System.Windows.Media.Colors.Green);
                    btn_Start_PC4.Visibility = Visibility.Visible;
                    btnEND_PC4.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        // بدء التشغيل
        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            DurationSelectionWindow durationSelectionWindow = new DurationSelectionWindow();
            if (durationSelectionWindow.ShowDialog() == true)
            {
                int selectedDuration = durationSelectionWindow.SelectedDuration;
                // remainingTime is shared by all four start handlers. For example, 90 minutes
                // gives 1:30:00, and CountdownTimer_Tick then counts it down for currentSession
                // only.
                remainingTime = TimeSpan.FromMinutes(selectedDuration);

                // Starting any station replaces currentSession, so the per-tick countdown follows
                // only the most recently started station. The others are refreshed by the handler
                // that LoadActiveSessions installs.
                currentSession = new PlayStationSession()
                {
                    DeviceName = "PC1",
                    StartTime = DateTime.Now,
                    EndTime = DateTime.Now.AddMinutes(selectedDuration), // تحديد وقت الانتهاء
                    SessionDuration = selectedDuration,
                    HourlyRate = 30,
                    Type = "جاري"
                };

                // The cost is computed on the entity before it is saved, so the saved row includes
                // it.
                currentSession.CalculateTotalCost();

                // The timer is started before the row is saved, so ticks can begin even if the
                // save throws.
                countdownTimer.Start();
                SaveSessionToDatabase();

                UpdateRemainingTimeDisplay(currentSession);
                // Re-reading from the database re-hooks the session tick handler with a list that
                // includes the session just saved.
                LoadActiveSessions(); 
            }
        }

        // حفظ الجلسة في قاعدة البيانات
        private void SaveSessionToDatabase()
        {
            // A separate short-lived MatrixEntities context is used, so this save does not commit
            // any pending changes in My.Entities.
            using (var context = new MatrixEntities())
            {
                context.PlayStationSessions.Add(currentSession);
                context.SaveChanges();
            }
        }

        // تحديث العرض للوقت المتبقي
        private void UpdateRemainingTimeDisplay(PlayStationSession session)
        {
            // Shows a station as busy with its remaining time and start time. For the TimeSpan, hh
            // is the hours part only, so 1:30:00 shows as "01:30:00" and whole days are dropped.
            // For the DateTime start time, hh is the 12-hour clock, so 14:05:09 shows as
            // "02:05:09".
            switch (session.DeviceName)
            {
                case "PC1":
                    txt_PC1_End.Text = session.GetRemainingTime().ToString(@"hh\:mm\:ss");
                    txt_T_in.Text = session.StartTime.ToString(@"hh\:mm\:ss");
                    br_pc1.Background = new SolidColorBrush(System.Windows.Media.Colors.Red);
                    btn_Start_PC1.Visibility = Visibility.Collapsed;
                    btnEND_PC1.Visibility = Visibility.Visible;
                    break;

                case "PC2":
                    txt_PC2_End.Text = session.GetRemainingTime().ToString(@"hh\:mm\:ss");
                    txt_T_in_2.Text = session.StartTime.ToString(@"hh\:mm\:ss");
                    br_pc2.Background = new SolidColorBrush(System.Windows.Media.Colors.Red);
                    btn_Start_PC2.Visibility = Visibility.Collapsed;
                    btnEND_PC2.Visibility = Visibility.Visible;
                    break;

                case "PC3":
                    txt_PC3_End.Text = session.GetRemainingTime().ToString(@"hh\:mm\:ss");
                    txt_T_in_3.Text = session.StartTime.ToString(@"hh\:mm\:ss");
                    br_pc3.Background = new SolidColorBrush(System.Windows.Media.Colors.Red);
                    btn_Start_PC3.Visibility = Visibility.Collapsed;
                    btnEND_PC3.Visibility = Visibility.Visible;
                    break;

                case "PC4":
                    txt_PC4_End.Text = session.GetRemainingTime().ToString(@"hh\:mm\:ss");
                    txt_T_in_4.Text = session.StartTime.ToString(@"hh\:mm\:ss");
                    br_pc4.Background = new SolidColorBrush(System.Windows.Media.Colors.Red);
                    btn_Start_PC4.Visibility = Visibility.Collapsed;
                    btnEND_PC4.Visibility = Visibility.Visible;
                    break;
            }
        }

        // بدء العد التنازلي
        private void CountdownTimer_Tick(object sender, EventArgs e)
        {
            if (currentSession != null)
            {
                remainingTime = remainingTime.Subtract(TimeSpan.FromSeconds(1));
                UpdateRemainingTimeDisplay(currentSession);

                // When that session reaches zero it is notified once and no longer counted here. The
                // shared timer keeps running, so the tick handler still refreshes the other stations.
                if (remainingTime.TotalSeconds <= 0) // عندما ينتهي الوقت
                {
                    TriggerSessionEndNotification(currentSession);
                    currentSession = null;
                }
            }
        }

        /// <summary>
        /// Plays two 1000 Hz tones of 500 ms each; Console.Beep blocks, so the calling thread waits
        /// about a second.
        /// </summary>
        private void TriggerSessionEndNotification(PlayStationSession session)
        {
            Console.Beep(1000, 500);
            Console.Beep(1000, 500);
        }
        /// <summary>
        /// Reloads every session whose Type is "جاري" and whose EndTime is later than now, then
        /// redraws each station. Rows that fail the filter are not read, so their stations keep
        /// whatever look they already have.
        /// </summary>
        private void LoadActiveSessions()
        {
            try
            {
                using (var context = new MatrixEntities())
                {
                    var activeSessions = context.PlayStationSessions
                        .Where(s => s.Type == "جاري" && s.EndTime > DateTime.Now) // تحقق من أن الوقت لم ينتهِ
                        .ToList();

                    foreach (var session in activeSessions)
                    {
                        // A session can pass the query yet still have expired by the time
                        // GetRemainingTime is checked; it is then drawn as free.
                        if (session.GetRemainingTime() > TimeSpan.Zero)
                        {
                            // تحديث المتبقي
                            UpdateRemainingTimeDisplay(session);
                        }
                        else
                        {
                            // إذا انتهت الجلسة، إظهار زر "بدأ"
                            if (session.DeviceName == "PC1")
                            {
                                btn_Start_PC1.Visibility = Visibility.Visible;
                                btnEND_PC1.Visibility = Visibility.Collapsed;
                                br_pc1.Background = new SolidColorBrush(System.Windows.Media.Colors.Green);
                            }
                            if (session.DeviceName == "PC2")
                            {
                                btn_Start_PC2.Visibility = Visibility.Visible;
                                btnEND_PC2.Visibility = Visibility.Collapsed;
                                br_pc2.Background = new SolidColorBrush(System.Windows.Media.Colors.Green);
                            }
                            if (session.DeviceName == "PC3")
                            {
                                btn_Start_PC3.Visibility = Visibility.Visible;
                                btnEND_PC3.Visibility = Visibility.Collapsed;
                                br_pc3.Background = new SolidColorBrush(System.Windows.Media.Colors.Green);
                            }
                            if (session.DeviceName == "PC4")
                            {
                                btn_Start_PC4.Visibility = Visibility.Visible;
                                btnEND_PC4.Visibility = Visibility.Collapsed;
                                br_pc4.Background = new SolidColorBrush(System.Windows.Media.Colors.Green);
                            }
                        }
                    }

                    // The same list, loaded in a context that is disposed right after, is handed
                    // to the tick handler, which keeps updating these objects in memory.
                    StartCountdownForSessions(activeSessions);
                }
            }
            catch (Exception ex)
            {
                // Any failure in the query or the redraw shows the exception message in a single
                // error box; the tick handler is not re-hooked in that case.
                MessageBox.Show(Loc.F("Msg.SalesCNewDesV3.LoadSessionsFailed", ex.Message), Loc.T("Common.Error"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Installs the tick handler that redraws the given sessions on every tick. Remaining time
        /// is recomputed from EndTime each tick, so the display stays correct however many ticks
        /// are missed.
        /// </summary>
        private void StartCountdownForSessions(List<PlayStationSession> activeSessions)
        {
            // تأكد من عدم تراكم اشتراكات المؤقّت (كل مرة يفتح القسم يُنشأ handler جديد)
            if (_countdownSessionsHandler != null)
            {
                try { countdownTimer.Tick -= _countdownSessionsHandler; } catch (Exception) { }
            }

            // The new handler is stored in _countdownSessionsHandler so that the next call can
            // detach it, which keeps at most one such handler attached.
            _countdownSessionsHandler = (sender, e) =>
            {
                foreach (var session in activeSessions)
                {
                    var elapsedTime = session.EndTime - DateTime.Now;

                    if (elapsedTime > TimeSpan.Zero)
                    {
                        // SessionDuration is overwritten in memory with the whole minutes left: 12
                        // min 40 s gives 12. These objects came from a disposed context, so
                        // nothing here writes the value back to the database.
                        session.SessionDuration = (int)elapsedTime.TotalMinutes;
                        UpdateRemainingTimeDisplay(session);
                    }
                    else
                    {
                        // عندما تنتهي الجلسة
                        if (session.DeviceName == "PC1")
                        {
                            br_pc1.Background = new SolidColorBrush(System.Windows.Media.Colors.Green);
                            btn_Start_PC1.Visibility = Visibility.Visible;
                            btnEND_PC1.Visibility = Visibility.Collapsed;
                        }
                        if (session.DeviceName == "PC2")
                        {
                            br_pc2.Background = new SolidColorBrush(System.Windows.Media.Colors.Green);
                            btn_Start_PC2.Visibility = Visibility.Visible;
                            btnEND_PC2.Visibility = Visibility.Collapsed;
                        }
                        if (session.DeviceName == "PC3")
                        {
                            br_pc3.Background = new SolidColorBrush(System.Windows.Media.Colors.Green);
                            btn_Start_PC3.Visibility = Visibility.Visible;
                            btnEND_PC3.Visibility = Visibility.Collapsed;
                        }
                        if (session.DeviceName == "PC4")
                        {
                            br_pc4.Background = new SolidColorBrush(System.Windows.Media.Colors.Green);
                            btn_Start_PC4.Visibility = Visibility.Visible;
                            btnEND_PC4.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            };
            // This handler and CountdownTimer_Tick both run on the same timer ticks.
            countdownTimer.Tick += _countdownSessionsHandler;

            countdownTimer.Start();
        }

        /// <summary>
        /// Same steps as StartButton_Click, for PC2.
        /// </summary>
        private void StartPC2Button_Click(object sender, RoutedEventArgs e)
        {
            DurationSelectionWindow durationSelectionWindow = new DurationSelectionWindow();
            if (durationSelectionWindow.ShowDialog() == true)
            {
                int selectedDuration = durationSelectionWindow.SelectedDuration;
                remainingTime = TimeSpan.FromMinutes(selectedDuration);

                currentSession = new PlayStationSession()
                {
                    DeviceName = "PC2",
                    StartTime = DateTime.Now,
                    EndTime = DateTime.Now.AddMinutes(selectedDuration), // تحديد وقت الانتهاء
                    SessionDuration = selectedDuration,
                    HourlyRate = 30,
                    Type = "جاري"
                };

                currentSession.CalculateTotalCost();

                countdownTimer.Start();
                SaveSessionToDatabase();

                UpdateRemainingTimeDisplay(currentSession);
                LoadActiveSessions();
            }
        }

        /// <summary>
        /// Same steps as StartButton_Click, for PC3.
        /// </summary>
        private void StartPC3Button_Click(object sender, RoutedEventArgs e)
        {
            DurationSelectionWindow durationSelectionWindow = new DurationSelectionWindow();
            if (durationSelectionWindow.ShowDialog() == true)
            {
                int selectedDuration = durationSelectionWindow.SelectedDuration;
                remainingTime = TimeSpan.FromMinutes(selectedDuration);

                currentSession = new PlayStationSession()
                {
                    DeviceName = "PC3",
                    StartTime = DateTime.Now,
                    EndTime = DateTime.Now.AddMinutes(selectedDuration), // تحديد وقت الانتهاء
                    SessionDuration = selectedDuration,
                    HourlyRate = 30,
                    Type = "جاري"
                };

                currentSession.CalculateTotalCost();

                countdownTimer.Start();
                SaveSessionToDatabase();

                UpdateRemainingTimeDisplay(currentSession);
                LoadActiveSessions();
            }
        }

        /// <summary>
        /// Same steps as StartButton_Click, for PC4.
        /// </summary>
        private void StartPC4Button_Click(object sender, RoutedEventArgs e)
        {
            DurationSelectionWindow durationSelectionWindow = new DurationSelectionWindow();
            if (durationSelectionWindow.ShowDialog() == true)
            {
                int selectedDuration = durationSelectionWindow.SelectedDuration;
                remainingTime = TimeSpan.FromMinutes(selectedDuration);

                currentSession = new PlayStationSession()
                {
                    DeviceName = "PC4",
                    StartTime = DateTime.Now,
                    EndTime = DateTime.Now.AddMinutes(selectedDuration), // تحديد وقت الانتهاء
                    SessionDuration = selectedDuration,
                    HourlyRate = 30,
                    Type = "جاري"
                };

                currentSession.CalculateTotalCost();

                countdownTimer.Start();
                SaveSessionToDatabase();

                UpdateRemainingTimeDisplay(currentSession);
                LoadActiveSessions();
            }
        }

        // عند النهاية
        private void EndButton_Click(object sender, RoutedEventArgs e)
        {
            // The clicked End button is matched by reference to its station name; any other sender
            // does nothing.
            if (sender == btnEND_PC1)
                EndSession("PC1");
            else if (sender == btnEND_PC2)
                EndSession("PC2");
            else if (sender == btnEND_PC3)
                EndSession("PC3");
            else if (sender == btnEND_PC4)
                EndSession("PC4");
        }
    }

}
