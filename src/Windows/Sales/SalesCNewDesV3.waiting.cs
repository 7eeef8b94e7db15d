/*
 * Holds a WPF sales window's cart as a waiting bill and resumes held bills into the cart, with
 * menu filtering, order-mode switches and closing cleanup alongside. AddToWaiting checks the
 * customer fields and sets the order type and table state. It then calls CreateBillFromCurrent,
 * which either writes a new WaitingBill or rewrites the resumed one in the shared My.Entities
 * context, and queues lines in PrintList and PrintData. PrintMultiple then sends those lines out
 * per printer. ShowWaiting and NewBillFromWaiting load a held bill and set ReturnedBill and
 * MaxIndex. CartProducts_BeginningEdit uses that state to lock the loaded rows, and
 * CartProducts_CellEditEnding uses it to log removals and amount changes in BillChanges for the
 * next save.
 */
using Elysium.Controls;
using MaterialDesignThemes.Wpf;
using QuateFen.Helper;
using QuateFen.Model;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DataGridCellInfo = System.Windows.Controls.DataGridCellInfo;
using TextBox = System.Windows.Controls.TextBox;

namespace QuateFen.Windows.Sales
{
    public partial class SalesCNewDesV3 : Elysium.Controls.Window
    {
        private void AddToWaiting(object sender, RoutedEventArgs e)
        {
            // Each check returns before anything changes, so a rejected click leaves the cart and
            // form as they were. The checks compare only with the empty string, so a box holding
            // spaces passes.
            if (DebtorNames.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Customers.EnterName"), Loc.T("Msg.Customers.CaptionCustomers"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (Phone.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Common.EnterPhone"), Loc.T("Msg.Customers.CaptionCustomers"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (Address.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Customers.EnterAddress"), Loc.T("Msg.Customers.CaptionCustomers"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            decimal deliverypric = 0;
            // TryParse leaves 0 when the text is not a number, so an empty or non-numeric delivery
            // box gives a delivery charge of 0 rather than an error.
            decimal.TryParse(DeliveryPrice.Text, out deliverypric);
            CurrentBill.Delivery = deliverypric;
            if (CurrentBill.BillItems.Count == 0)
            {
                MessageBox.Show(Loc.T("Msg.Cashier.NoItemsToHold"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            Txt_Total.Text = "0";
            CurrentBill.DeliveryMan = DeliveryMan.Text;
            tableID = Txt_ID_Table.Text;
            // This test always holds here because the empty case returned above.
            if (CurrentBill.BillItems.Count > 0)
            {
                // Only the delivery choice also moves the bill to Preparing and stamps the current
                // time.
                if (takeawayRadio.IsChecked == true)
                    CurrentBill.OrderType = OrderTypes.Takeaway;
                if (inplaceRadio.IsChecked == true)
                    CurrentBill.OrderType = OrderTypes.InPlace;
                if (deliveryRadio.IsChecked == true)
                {
                    CurrentBill.OrderType = OrderTypes.Delivery;
                    CurrentBill.State = BillState.Preparing;
                    CurrentBill.Time = DateTime.Now;
                }
                // AddCustomer supplies the customer whose name is copied onto every saved line. A
                // null result aborts the hold, with the order type already set on CurrentBill.
                var newCustomer = AddCustomer();
                if (newCustomer == null)
                    return;
                CurrentBill.Customer = newCustomer;
                int TableIID;
                // An empty or non-numeric table box parses to 0 and skips the table update. For a
                // real table, status 1 is flipped to 0 and the colour to Red on the same context
                // that the save in CreateBillFromCurrent uses.
                int.TryParse(Txt_ID_Table.Text, out TableIID);
                if (TableIID != 0)
                {
                    Tables ChangeTableSattuts = My.Entities.Tabless.FirstOrDefault(i => i.ID == TableIID);
                    if (ChangeTableSattuts.Status == 1)
                    {
                        ChangeTableSattuts.Status = 0;
                        ChangeTableSattuts.Color = "Red";
                    }
                }
                // Clearing MaxIndex unlocks every cart row: CartProducts_BeginningEdit compares
                // row indexes with it, and a comparison against null is false.
                MaxIndex = null;
                // CreateBillFromCurrent both saves and fills PrintList and PrintData with the
                // lines to send. On failure it has already emptied both, so returning here prints
                // nothing.
                if (CreateBillFromCurrent() == false)
                    return;
                if (printbill.IsChecked == true)
                {
                    // For the delivery group header, the queued lines are printed first. Order
                    // charges for Delivery are applied next, and then the full bill goes to
                    // PrintBill8C with a copy of the cart's items.
                    if (Group_T.Header == "دليفري")
                    {
                        PrintMultiple();
                        ApplyOrderCharges(OrderTypes.Delivery);
                        PrintBill8C(CurrentBill.BillItems.ToList(), CurrentBill);
                    }
                    else
                    {
                        PrintMultiple();
                    }
                    PrintList.Clear();
                }
                else
                {
                    // Without printing, the queued lines are dropped here so they are not sent
                    // with the next hold.
                    PrintData.PrintingData.Clear();
                    PrintList.Clear();
                }
                // NewBill runs only after printing, since the printing above reads CurrentBill and
                // its items.
                NewBill();
                Notes.Text = "";
            }
            // Txt_ID_Wating_B goes back to 0 after the save wrote the new ID into it, and the view
            // returns to the table list.
            Txt_ID_Wating_B.Text = "0";
            St_AllTables.Visibility = Visibility.Visible;
            grid_Form.Visibility = Visibility.Collapsed;
            DliveryBox.Visibility = Visibility.Collapsed;
        }

        private void PrintMultiple()
        {
            foreach (var item in PrintData.PrintingData)
            {
                // PrintingData is keyed by printer name. The static RDCLDirectPrint.PrinterName
                // must hold each key before its PrintWaitingBillFast call, so each entry's data
                // reaches its own printer.
                QuateFen.Reports.RDCLDirectPrint.PrinterName = item.Key;
                PrintWaitingBillFast(item.Value.data);
            }
            // Clearing stops the same lines printing again. A fresh PrinterSettings carries the
            // system default printer, which is put back into the shared name so later prints don't
            // go to the last printer used.
            PrintData.PrintingData.Clear();
            System.Drawing.Printing.PrinterSettings settings = new System.Drawing.Printing.PrinterSettings();
            QuateFen.Reports.RDCLDirectPrint.PrinterName = settings.PrinterName;
        }

        private void ShowWaiting(object sender, RoutedEventArgs e)
        {
            // The held-bill list opens modally over this window. Only a true dialog result loads a
            // bill, but the total below is recomputed either way.
            WaitingBillsWindow waitingWindow = new WaitingBillsWindow();
            waitingWindow.Owner = this;
            if (waitingWindow.ShowDialog() == true)
            {
                // The cart is held first, under the bill it was resumed from, if any.
                NewBillFromWaiting(waitingWindow.ReturnedBill);
                // NewBillFromWaiting has already set ReturnedBill. These lines also keep the
                // loaded items in returneditems and show the bill's customer name, delivery man
                // and phone.
                ReturnedBill = waitingWindow.ReturnedBill;
                LBL_ReturnedCusstName.Text = waitingWindow.ReturnedBill.NameCust;
                returneditems = waitingWindow.ReturnedBill.BillItems.ToList();
                DeliveryMan.Text = waitingWindow.ReturnedBill.DeliveryMan;
                Phone.Text = waitingWindow.ReturnedBill.PhoneCust;
            }
            decimal totalvalue = 0;
            // Null items count as 0, and an empty or missing cart shows 0.00.
            if (CurrentBill?.BillItems != null && CurrentBill.BillItems.Any())
            {
                totalvalue = CurrentBill.BillItems.Sum(q => q?.Total ?? 0);
            }
            Txt_Total.Text = totalvalue.ToString("F2");
        }

        public bool CreateBillFromCurrent()
        {
            // Returns true only when the save succeeds. A resumed bill (ReturnedBill set) is
            // rewritten in place; otherwise a new WaitingBill is built. Both paths copy every cart
            // line and every BillChanges entry and queue lines for printing.
            using (new EfPerf.NoAutoDetect())
            {
                WaitingBill waitingBill;
                if (ReturnedBill != null)
                {
                    // The resumed bill is looked up by ID only among entities already tracked in
                    // Local, so no database query runs. Its old lines are snapshotted before the
                    // collection is cleared so they can still be compared.
                    var returned = My.Entities.WaitingBills.Local.FirstOrDefault(q => q.ID == ReturnedBill.ID);
                    waitingBill = returned;
                    var oldendItems = returned.BillItems.ToList();
                    returned.BillItems.Clear();
                    foreach (var item in CurrentBill.BillItems)
                    {
                        // A cart line matches an old line when both menu ID and Marka are equal;
                        // with duplicates, the first old line is used.
                        var correspodingItem = oldendItems.FirstOrDefault(i => i.TheMenu.ID == item.TheMenu.ID && i.Marka == item.Marka);
                        if (correspodingItem != null)
                        {
                            // Only the difference is printed: old 2 and new 5 queues a copy with
                            // Amount 3, old 3 and new 1 queues -2, and an unchanged amount queues
                            // nothing. PrintList still gets the whole cart item.
                            if (item.Amount != correspodingItem.Amount)
                            {
                                PrintList.Add(item);
                                var diff = CreateBillItem(item);
                                diff.Amount = item.Amount - correspodingItem.Amount;
                                PrintData.AddToData(diff);
                            }
                        }
                        else
                        {
                            // A cart line with no matching old line is queued in full.
                            PrintList.Add(item);
                            PrintData.AddToData(item);
                        }
                        // Every cart line, changed or not, becomes a new WaitingBillItem, so the
                        // bill's lines mirror the cart. ProductID takes the cart item's ID.
                        returned.BillItems.Add(new WaitingBillItem()
                        {
                            Amount = item.Amount,
                            Discount = 0,
                            OwnerBill = returned,
                            Price = item.Price,
                            Name = item.Name,
                            TheMenu = item.TheMenu,
                            NameCust = CurrentBill.Customer.Name,
                            ProductID = item.ID,
                            SelectedConnector = item.SelectedConnector,
                            xElmo3tr = item.xElmo3tr,
                            Marka = item.Marka,
                            Section = item.Section
                        });
                    }
                    returned.PhoneCust = Phone.Text;
                    returned.NameCust = DebtorNames.Text;
                    returned.Delivery = CurrentBill.Delivery;
                    returned.DeliveryMan = CurrentBill.DeliveryMan;
                    // The bill is flagged Modified explicitly so that its updated phone, name,
                    // delivery charge and delivery man are written by the save.
                    My.Entities.Entry(returned).State = System.Data.Entity.EntityState.Modified;
                    // CurrentBill.BillChanges, the log of removals and amount edits made in
                    // CartProducts_CellEditEnding, is appended to the bill's existing changes
                    // rather than replacing them.
                    foreach (var change in CurrentBill.BillChanges)
                    {
                        returned.BillChanges.Add(new WaitingBillChanges()
                        {
                            Name = change.Name,
                            Amount = change.Amount,
                            Description = change.Description,
                            Price = change.Price,
                            SelectedConnector = change.SelectedConnector,
                        });
                    }
                }
                else
                {
                    // The table and waiting IDs are also kept in the tableID and ID_WaitingB
                    // fields. A table box that does not parse gives TableID 0.
                    tableID = Txt_ID_Table.Text;
                    ID_WaitingB = Txt_ID_Wating_B.Text;
                    int.TryParse(Txt_ID_Table.Text, out int tableIdInt);
                    int.TryParse(Txt_ID_Wating_B.Text, out int walletIdInt);
                    var newWaitingBill = new WaitingBill()
                    {
                        Date = DateTime.Now,
                        Issuer = My.Account,
                        Shift = My.CurrentShift,
                        NameCust = DebtorNames.Text,
                        PhoneCust = Phone.Text,
                        TableID = tableIdInt,
                        Delivery = CurrentBill.Delivery,
                        DeliveryMan = CurrentBill.DeliveryMan,
                    };
                    waitingBill = newWaitingBill;
                    newWaitingBill.BillItems.Clear();

                    // For a new bill every line is queued in full, unlike the resumed path, which
                    // queues only differences.
                    foreach (var item in CurrentBill.BillItems)
                    {
                        newWaitingBill.BillItems.Add(new WaitingBillItem()
                        {
                            Amount = item.Amount,
                            Discount = 0,
                            OwnerBill = newWaitingBill,
                            Price = item.Price,
                            Name = item.Name,
                            TheMenu = item.TheMenu,
                            Marka = item.Marka,
                            NameCust = CurrentBill.Customer.Name,
                            ProductID = item.ID,
                            SelectedConnector = item.SelectedConnector,
                            xElmo3tr = item.xElmo3tr,
                            Section = item.Section
                        });
                        PrintList.Add(item);
                        PrintData.AddToData(item);
                    }
                    My.Entities.WaitingBills.Add(newWaitingBill);
                    foreach (var change in CurrentBill.BillChanges)
                    {
                        newWaitingBill.BillChanges.Add(new WaitingBillChanges()
                        {
                            Name = change.Name,
                            Amount = change.Amount,
                            Description = change.Description,
                            Price = change.Price,
                            SelectedConnector = change.SelectedConnector,
                        });
                    }
                }
                // When a bill that was never stored fails to save, it is detached with all its
                // lines and changes and removed from Local, so a later save on the shared context
                // won't insert it again. Errors while detaching are ignored, and a resumed bill is
                // left as it is.
                if (!My.Entities.TrySaveChangesWithMessageBox("حفظ الأوردر في الانتظار"))
                {
                    if (My.Entities.Entry(waitingBill).State == System.Data.Entity.EntityState.Added)
                    {
                        try
                        {
                            // ToList snapshots each collection before its entries are detached.
                            foreach (var item in waitingBill.BillItems.ToList())
                            {
                                My.Entities.Entry(item).State = System.Data.Entity.EntityState.Detached;
                            }
                            foreach (var change in waitingBill.BillChanges.ToList())
                            {
                                My.Entities.Entry(change).State = System.Data.Entity.EntityState.Detached;
                            }
                            My.Entities.Entry(waitingBill).State = System.Data.Entity.EntityState.Detached;
                            My.Entities.WaitingBills.Local.Remove(waitingBill);
                        }
                        catch
                        {
                        }
                    }
                    // The print queues are emptied so nothing from a failed save gets printed.
                    PrintData.PrintingData.Clear();
                    PrintList.Clear();
                    return false;
                }
                // The ID is read after the save, so a new bill shows its stored ID. Clearing
                // ReturnedBill and returneditems makes the next hold create a new bill instead of
                // rewriting this one.
                Txt_ID_Wating_B.Text = waitingBill.ID.ToString();
                ReturnedBill = null;
                returneditems = null;
                return true;
            }
        }

        private BillItem CreateBillItem(BillItem item)
        {
            // Copies a cart line for the print queue, with OwnerBill set to CurrentBill and TimeA
            // set to now. The caller then overwrites Amount with the difference, leaving the cart
            // line itself unchanged.
            return new BillItem()
            {
                Amount = item.Amount,
                Discount = item.Discount,
                OwnerBill = CurrentBill,
                Price = item.Price,
                Name = item.Name,
                ID = item.ID,
                TheMenu = item.TheMenu,
                TimeA = DateTime.Now,
                SelectedConnector = item.SelectedConnector,
                xElmo3tr = item.xElmo3tr,
                Marka = item.Marka,
                Section = item.Section
            };
        }

        public void NewBillFromWaiting(WaitingBill oldBill)
        {
            // A cart that already has items is held first, as a new bill or under the bill it was
            // resumed from. If that save fails, the chosen bill is not loaded and the cart stays
            // as it was.
            if (CurrentBill.BillItems.Count > 0)
            {
                // اذا بيوجد منتجات فالله يا معلم
                if (CreateBillFromCurrent() == false)
                    return;
                NewBill();
            }

            // isCurrentBillReturned and MaxIndex together lock the loaded rows against editing in
            // CartProducts_BeginningEdit.
            isCurrentBillReturned = true;
            CurrentBill.BillItems.Clear();
            foreach (var item in oldBill.BillItems)
            {
                // Each loaded line keeps the waiting line's ID, which CartProducts_CellEditEnding
                // later uses to find the WaitingBillItem to delete.
                var newBilliTem = new BillItem() { Amount = item.Amount, Discount = item.Discount, OwnerBill = CurrentBill, Price = item.Price, Name = item.Name, ID = item.ID, TheMenu = item.TheMenu, SelectedConnector = item.SelectedConnector, xElmo3tr = item.xElmo3tr, Marka = item.Marka, Section = item.Section };
                CurrentBill.BillItems.Add(newBilliTem);
            }
            // MaxIndex is the index of the last loaded row. A bill with 3 lines gives 2, so rows 0
            // to 2 are locked and rows added later stay editable; an empty bill gives -1 and locks
            // nothing.
            MaxIndex = oldBill.BillItems.Count - 1;
            ReturnedBill = oldBill;
            DeliveryPrice.Text = oldBill.Delivery.ToString("F2");
            Phone.Text = oldBill.PhoneCust;
            DebtorNames.Text = oldBill.NameCust;
            DeliveryMan.Text = oldBill.DeliveryMan;
            DeliveryPrice.Text = oldBill.Delivery.ToString("F1");
            CurrentBill.DeliveryMan = oldBill.DeliveryMan;

            // Customer details are filled only when the address box is empty. The tracked
            // customers in Local are searched by phone first, then by name when there is no phone
            // or no match, so no database query runs.
            if (string.IsNullOrEmpty(Address.Text))
            {
                Customer existingCustomer;
                using (new EfPerf.NoAutoDetect())
                {
                    existingCustomer = !string.IsNullOrEmpty(oldBill.PhoneCust) ? My.Entities.Customers.Local.FirstOrDefault(c => c.Numper_Phone == oldBill.PhoneCust) : null;
                    if (existingCustomer == null)
                        existingCustomer = My.Entities.Customers.Local.FirstOrDefault(c => c.Name == oldBill.NameCust);
                }
                if (existingCustomer != null)
                {
                    // The address box is filled from the customer's Company field, the name box
                    // only when it is empty, and the wallet box from the customer's Point.
                    Address.Text = existingCustomer.Company;
                    if (string.IsNullOrEmpty(DebtorNames.Text))
                    {
                        DebtorNames.Text = existingCustomer.Name;
                    }
                    Customer = existingCustomer;
                    Wallet.Text = existingCustomer.Point.ToString();
                }
            }

            // For a loaded bill, column 9 is hidden and columns 10 and 11 are shown; these indexes
            // follow the grid's column order.
            CartProducts.Columns[9].Visibility = Visibility.Collapsed;
            CartProducts.Columns[10].Visibility = Visibility.Visible;
            CartProducts.Columns[11].Visibility = Visibility.Visible;
            // The cart grid is enabled here only for delivery and takeaway; for other order types
            // its enabled state is left unchanged.
            if (CurrentBill.OrderType == OrderTypes.Delivery || CurrentBill.OrderType == OrderTypes.Takeaway)
            {
                CartProducts.IsEnabled = true;
            }
        }

        private List<TheMenu> MenusOfGroup(string marka)
        {
            using (new EfPerf.NoAutoDetect())
            {
                // استخدام My.Entities.Menus.Local لتجنب طلبات متكررة لقاعدة البيانات
                return My.Entities.Menus.Local.Where(x => x.Marka != "المنتجات" && x.Marka == marka && !x.Deleted).ToList();
            }
        }

        private List<TheMenu> AllLiveMenus()
        {
            using (new EfPerf.NoAutoDetect())
            {
                // استخدام My.Entities.Menus.Local لتجنب طلبات متكررة لقاعدة البيانات
                return My.Entities.Menus.Local.Where(x => x.Marka != "المنتجات" && x.Marka != "" && !x.Deleted).ToList();
            }
        }

        private void MarkaClicked(object sender, RoutedEventArgs e)
        {
            if (sender is Button marka)
            {
                // A group click switches the filter to by-name with the button text and then fills
                // Products_img. The localized all-items label shows every live menu instead of one
                // group.
                Byname.IsChecked = true;
                Filtertxt.Text = marka.Content.ToString();
                var selectedMarka = marka.Content as string;
                if (selectedMarka == Loc.T("Ui.SalesCNewDesV3.AllItemsGroup"))
                {
                    Products_img.ItemsSource = AllLiveMenus();
                    return;
                }
                Products_img.ItemsSource = MenusOfGroup(selectedMarka);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }

        private void DebtorNames_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {

        }

        private void CartProducts_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // Rows at or before MaxIndex came from the held bill, so their edits are cancelled.
            // With MaxIndex null the comparison is false and every row is editable.
            if (isCurrentBillReturned == true)
            {
                if (e.Row.GetIndex() <= MaxIndex)
                {
                    e.Cancel = true;
                }
            }
        }

        private void CartProducts_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Only the amount column, display index 5, is handled; edits in any other column just
            // recompute the total at the end.
            if (e.Column.DisplayIndex == 5) //  amount
            {
                var value = Methods.GetCellValue(CartProducts, e.Row.GetIndex(), e.Column.DisplayIndex);
                var item = CartProducts.Items[e.Row.GetIndex()] as BillItem;
                decimal newAmount = 0;
                // TryParse guards the Parse below. A non-numeric entry shows a message and returns
                // without recomputing the total.
                if (decimal.TryParse(value, out newAmount))
                {
                    var newAmountN = decimal.Parse(value);
                    // An amount of zero or less asks to remove the line; answering No puts the old
                    // amount back into the editing text box.
                    if (newAmountN <= 0)
                    {
                        if (MessageBox.Show(Loc.T("Msg.Cashier.ConfirmRemoveItem"), Loc.T("Msg.Common.ConfirmTitle"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            int tableIdInt;
                            int.TryParse(Txt_ID_Table.Text, out tableIdInt);

                            if (tableIdInt != 0)
                            {
                                // With a table ID, the saved waiting line is looked up by the cart
                                // item's ID through a database query on WaitingBillItems.
                                var waitingBiiItem = My.Entities.WaitingBillItems.FirstOrDefault(i => i.ID == item.ID);
                                // Without a resumed bill there is nothing saved to delete, so only
                                // the cart loses the row.
                                if (ReturnedBill == null)
                                {
                                    MessageBox.Show(Loc.T("Msg.Cashier.ItemRemovedFromCart"));
                                    CurrentBill.BillItems.Remove(CartProducts.Items[e.Row.GetIndex()] as BillItem);
                                    var totalvalueM = CurrentBill.BillItems.Sum(q => q.Total);
                                    Txt_Total.Text = totalvalueM.ToString("F2");
                                    return;
                                }

                                CurrentBill.BillItems.Remove(item);
                                // The line is removed from the resumed bill and deleted from the
                                // context; it is only written on the next save. A row added since
                                // the resume has no saved line, so only the cart loses it.
                                if (waitingBiiItem != null)
                                {
                                    ReturnedBill.BillItems.Remove(waitingBiiItem); // يعنى شيل الصنف من الفاتورة المنتظرة
                                    My.Entities.WaitingBillItems.Remove(waitingBiiItem); // و شيل الصنف من الداتابيز
                                }
                                if (ReturnedBill != null)
                                {
                                    // Each removal on a resumed bill is logged as a BillChanges
                                    // entry with the removed amount. CreateBillFromCurrent copies
                                    // that entry onto the waiting bill at the next save.
                                    CurrentBill.BillChanges.Add(new BillChanges()
                                    {
                                        SelectedConnector = item.SelectedConnector,
                                        Name = item.Name,
                                        Amount = item.Amount,
                                        Price = item.Price,
                                        Description = "حذف"
                                    });
                                }
                            }
                            else
                            {
                                // Without a table, the row leaves the cart only and any saved line
                                // of a resumed bill is kept; the removal is still logged.
                                MessageBox.Show(Loc.T("Msg.Cashier.ItemRemovedFromCart"));
                                CurrentBill.BillItems.Remove(CartProducts.Items[e.Row.GetIndex()] as BillItem);
                                var totalvalueM = CurrentBill.BillItems.Sum(q => q.Total);
                                Txt_Total.Text = totalvalueM.ToString("F2");
                                if (ReturnedBill != null)
                                {
                                    CurrentBill.BillChanges.Add(new BillChanges()
                                    {
                                        SelectedConnector = item.SelectedConnector,
                                        Name = item.Name,
                                        Amount = item.Amount,
                                        Price = item.Price,
                                        Description = "حذف"
                                    });
                                }
                                return;
                            }

                            var totalvalue = CurrentBill.BillItems.Sum(q => q.Total);
                            Txt_Total.Text = totalvalue.ToString("F2");
                            return;
                        }
                        if (item != null)
                        {
                            if (e.EditingElement is TextBox txt)
                            {
                                txt.Text = item.Amount.ToString();
                            }
                        }

                        return;
                    }
                    using (MatrixEntities entities = new MatrixEntities())
                    {
                        var currentConnector = entities.Stores_Products.FirstOrDefault(q => q.ID == item.ID);
                        if (ReturnedBill != null)
                        {
                            // For a resumed bill the change is logged as its absolute size, with
                            // the direction in the description. Going from 2 to 5 logs Amount 3 as
                            // an increase, and 5 to 2 logs Amount 3 as a decrease.
                            var diff = newAmountN - item.Amount;
                            CurrentBill.BillChanges.Add(new BillChanges()
                            {
                                SelectedConnector = item.SelectedConnector,
                                Name = item.Name,
                                Amount = Math.Abs(diff),
                                Price = item.Price,
                                Description = diff > 0 ? "اضافة كمية" : "تقليل الكمية"
                            });
                        }
                        // The new amount is applied only after logging, because the difference is
                        // computed from the old amount.
                        item.Amount = newAmountN;

                    }
                }
                else
                {
                    MessageBox.Show(Loc.T("Msg.Common.InvalidCount"));
                    return;
                }
            }
            // The total is the sum of every line's Total, shown with two decimals.
            var totalvalue2 = CurrentBill.BillItems.Sum(q => q.Total);
            Txt_Total.Text = totalvalue2.ToString("F2");
        }

        private void BTN_EmptyCard_Click(object sender, RoutedEventArgs e)
        {
            // Clears every cart line after a Yes; nothing else on the form is reset here.
            if (MessageBox.Show(Loc.T("Msg.Common.ConfirmClearAllItems"), Loc.T("Msg.Common.ConfirmTitle"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                CurrentBill.BillItems.Clear();
        }


        private void SalesWinElement_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void SalesWinElement_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // On closing, CurrentBillProperty is removed through reflection from two private
            // static tables kept by DependencyProperty. A missing entry in the registered list
            // raises TargetInvocationException, which is caught and written to the console.
            var properties = typeof(DependencyProperty).GetField("RegisteredPropertyList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
            .GetValue(null);
            var remove = properties.GetType().GetMethod("Remove");
            try
            {
                remove.Invoke(properties, new object[] { CurrentBillProperty });
            }
            catch (System.Reflection.TargetInvocationException)
            {
                System.Console.WriteLine("Does not exist in list");
            }
            // PropertyFromName is a Hashtable whose keys are not the property itself, so the key
            // is found by scanning for the entry whose value is CurrentBillProperty. The last
            // match is removed, and nothing is removed when none matches.
            var hash = (System.Collections.Hashtable)typeof(DependencyProperty).GetField("PropertyFromName",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .GetValue(null);
            Object key = null;


            foreach (System.Collections.DictionaryEntry pair in hash)
            {
                if (pair.Value == (object)CurrentBillProperty)
                {
                    key = pair.Key;
                }
            }

            if (key != null)
            {
                hash.Remove(key);
            }
        }

        private void Sample1_DialogHost_OnDialogClosing(object sender, DialogClosingEventArgs eventArgs)
        {

        }

        private void cashRadio_Click(object sender, RoutedEventArgs e)
        {
            // The payment radios only toggle St_Paid: cash hides it and postpay shows it.
            St_Paid.Visibility = Visibility.Collapsed;
        }

        private void postpayRadio_Click(object sender, RoutedEventArgs e)
        {
            St_Paid.Visibility = Visibility.Visible;
        }

        private void postpayRadio_Checked(object sender, RoutedEventArgs e)
        {
            if (cashRadio.IsChecked == true)
            {
                St_Paid.Visibility = Visibility.Visible;
            }
            else
            {
                St_Paid.Visibility = Visibility.Collapsed;
            }
        }

        private void PrintBill(object sender, RoutedEventArgs e)
        {
            // Under ar-EG the bill is sent straight to print; under any other language the invoice
            // is only displayed.
            if (My.MyLanguage == "ar-EG")
            {
                new PrintAr(My.Config, CurrentBill).PrintReport();
                return;
            }
            new PrintAr(My.Config, CurrentBill).DisplayInvoice();
        }

        private void btn_Takeaway_Click(object sender, RoutedEventArgs e)
        {
            // Switches the form to takeaway. Quantity editing and saving are enabled, and the
            // waiting, table, delivery and preview controls are hidden. The table ID is set to 0
            // so no table is touched.
            using (new EfPerf.NoAutoDetect())
            {
                dg_qty.IsReadOnly = false;
                SaveBillBtn.IsEnabled = true;
                takeawayRadio.IsChecked = true;
                deliveryRadio.IsChecked = false;
                inplaceRadio.IsChecked = false;
                grid_Form.Visibility = Visibility.Visible;
                SaveBillBtn.Visibility = Visibility.Visible;
                btn_AddToWaiting.Visibility = Visibility.Collapsed;
                St_AllTables.Visibility = Visibility.Collapsed;
                DliveryBox.Visibility = Visibility.Collapsed;
                btn_PerviewPrint.Visibility = Visibility.Collapsed;
                CartProducts.IsEnabled = true;
                Group_T.Header = "تيك أواي";
                Txt_ID_Table.Text = "0";
                decimal totalvalue = 0;
                if (CurrentBill != null && CurrentBill.BillItems != null && CurrentBill.BillItems.Any())
                {
                    totalvalue = CurrentBill.BillItems.Sum(q => q.Total);
                }
                Txt_Total.Text = totalvalue.ToString("F2");
                Type = OrderTypes.Takeaway;
                // The customer fields get non-empty placeholder values, so the empty-field checks
                // in AddToWaiting would pass without real customer data.
                DeliveryPrice.Text = "0";
                Phone.Text = "0";
                DebtorNames.Text = "عميل نقدي";
                Address.Text = "0";
            }
        }

        private void ConverTable_Click(object sender, RoutedEventArgs e)
        {
            // Only Yes goes ahead; No and Cancel both leave everything unchanged. On Yes, the
            // current table ID is copied into txt_ConvertTableAfter and the form and delivery box
            // are hidden.
            if (MessageBox.Show(Loc.T("Msg.Tables.ConfirmMoveTable"), "Confirmation", MessageBoxButton.YesNoCancel) == MessageBoxResult.Yes)
            {

                txt_ConvertTableAfter.Text = Txt_ID_Table.Text;
                grid_Form.Visibility = Visibility.Collapsed;
                DliveryBox.Visibility = Visibility.Collapsed;
            }
        }
    }
}
