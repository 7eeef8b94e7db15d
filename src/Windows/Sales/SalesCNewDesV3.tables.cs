/*
 * Runs the sales window's table, takeaway and delivery modes. It switches the order form between
 * these modes and opens a table, offering any held (waiting) bills it has so one can be resumed.
 * It also moves a held bill to another table, settles a table bill by printing it and changing the
 * table's Status, finds or creates the bill's customer, and handles keyboard shortcuts. The
 * handlers share CurrentBill, Type, the My.Entities context and Txt_ID_Table.Text, which holds the
 * active table number. Takeaway and delivery write "0" there, and Button_Click_4 uses that "0" to
 * skip table closing. Table Status values 0, 1 and 3 decide which buttons appear when a table is
 * opened.
 */
using Elysium;
using QuateFen.Helper;
using QuateFen.Helper.Models;
using QuateFen.Model;
using QuateFen.Model.Helper;
using QuateFen.Reports;
using QuateFen.Windows.Sales.SalesExtraMang;
using Microsoft.Reporting.WinForms;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
namespace QuateFen.Windows.Sales
{
    public partial class SalesCNewDesV3 : Elysium.Controls.Window
    {
        // ------------------------------------------------------------------
        // Table conversion (InPlace)
        // ------------------------------------------------------------------
        private void Button_Click_55(object sender, RoutedEventArgs e)
        {
            // An empty target and a non-numeric target get the same message, and nothing is
            // changed before either check passes.
            if (txt_ConvertTableAfter.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Tables.InvalidTableNumber"));
                return;
            }
            if (!int.TryParse(txt_ConvertTableAfter.Text, out int l))
            {
                MessageBox.Show(Loc.T("Msg.Tables.InvalidTableNumber"));
                return;
            }

            // If the current table box is not numeric, TryParse leaves OldTable at 0, so the
            // lookup below then searches held bills with TableID 0.
            int.TryParse(Txt_ID_Table.Text, out int OldTable);
            int.TryParse(txt_ConvertTableAfter.Text, out int NewTable);

            // Only the Local cache of already loaded held bills is searched, and only the first
            // match is moved. For example, if table 4 has two held bills and 7 is entered, one
            // bill moves to table 7 and the other stays at table 4.
            var waitingBill = My.Entities.WaitingBills.Local.FirstOrDefault(x => x.TableID == OldTable);
            if (waitingBill != null) waitingBill.TableID = NewTable;
            // SaveChanges runs even when no held bill was found for the old table.
            My.Entities.SaveChanges();

            // AddToWaiting is called directly with null sender and arguments, not raised as an
            // event.
            AddToWaiting(null, null);

            grid_Form.Visibility = Visibility.Hidden;
            DliveryBox.Visibility = Visibility.Hidden;
            int.TryParse(Txt_ID_Table.Text, out int id);
            Txt_TimeEndOrder.Text = "0";
            this.Close();

        }

        // ctrl + F1
        private void SalesWinElement_KeyDown_1(object sender, KeyEventArgs e)
        {
            // Only the left Ctrl key counts as the modifier here and in the checks below, so F1
            // with right Ctrl takes the plain F1 path.
            if (e.Key == Key.F1 && Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                MessageBox.Show("ctrlF1");
            }
            else if (e.Key == Key.F1 && !Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                // The check is for Collapsed only, so a form that is Hidden still passes it. A
                // disabled save button also makes F1 do nothing.
                if (grid_Form.Visibility == Visibility.Collapsed) { return; }
                if (SaveBillBtn.IsEnabled == false) { return; }
                MessageBoxResult result = MessageBox.Show(Loc.T("Msg.Cashier.ConfirmCloseCheck"), "Confirmation", MessageBoxButton.YesNoCancel);
                // The bill is saved only on Yes, for a takeaway order, while the form is visible
                // and the group header still holds the takeaway label that TakeawayMode_Click sets.
                // Cancel, or Yes in any other state, leaves the bill untouched.
                if (result == MessageBoxResult.Yes && CurrentBill.OrderType == OrderTypes.Takeaway
                    && grid_Form.Visibility == Visibility.Visible && Group_T.Header.ToString() == "تيك أواي")
                {
                    SaveBill(null, null);
                }
                else if (result == MessageBoxResult.No)
                {
                    return;
                }
            }
            // The F1, F5 and Escape groups are separate if statements, but a single key event can
            // match only one of them.
            if (e.Key == Key.F5 && Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                MessageBox.Show("ctrlF1");
            }
            else if (e.Key == Key.F5 && !Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                // F5 goes back to the table grid only when the cart is empty, so an unfinished
                // invoice is not hidden behind the grid.
                if (CurrentBill != null && CurrentBill.BillItems.Count != 0)
                {
                    MessageBox.Show(Loc.T("Msg.Cashier.InvoiceInProgress"));
                    return;
                }

                btn_AddToWaiting.Visibility = Visibility.Visible;
                St_AllTables.Visibility = Visibility.Visible;
                grid_Form.Visibility = Visibility.Hidden;
                DliveryBox.Visibility = Visibility.Hidden;
            }
            if (e.Key == Key.Escape && Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                MessageBox.Show("ctrlF1");
            }
            else if (e.Key == Key.Escape && !Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                // Escape closes the window only when the current bill has no items. Otherwise it
                // shows the same in-progress message as F5.
                if (CurrentBill != null && CurrentBill.BillItems.Count != 0)
                {
                    MessageBox.Show(Loc.T("Msg.Cashier.InvoiceInProgress"));
                    return;
                }
                this.Close();
            }
        }

        private void TakeawayMode_Click(object sender, RoutedEventArgs e)
        {
            // The takeaway order type and the cash customer are set as the quick takeaway button
            // sets them, so the bill is not saved under the previous mode.
            btn_Takeaway_Click(sender, e);
            // Preview printing is turned off in takeaway mode. OpenTableEventClick turns it back
            // on for tables.
            btn_PerviewPrint.IsEnabled = false;
            takeawayRadio.IsChecked = true;
            deliveryRadio.IsChecked = false;
            inplaceRadio.IsChecked = false;
            SaveBillBtn.Visibility = Visibility.Visible;
            btn_AddToWaiting.Visibility = Visibility.Hidden;
            St_AllTables.Visibility = Visibility.Hidden;
            St_TakaAway.Visibility = Visibility.Hidden;
            grid_Form.Visibility = Visibility.Visible;
            DliveryBox.Visibility = Visibility.Hidden;
            Group_T.Header = "تيك أواي";
            // A table number of "0" makes Button_Click_4 skip the table-closing step, because it
            // only touches Tabless when the parsed number is not 0.
            Txt_ID_Table.Text = "0";

            // The total is recomputed from the bill items and shown with two decimals. For
            // example, items of 12.5 and 3 show as 15.50.
            decimal total = CurrentBill.BillItems.Sum(q => q.Total);
            Txt_Total.Text = total.ToString("F2");
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OpenTableEventClick(object sender, RoutedEventArgs e)
        {
            // The move warning appears only when the cart has items and the clicked button's label
            // differs, as text, from the table number currently shown.
            if (CurrentBill != null
                && CurrentBill.BillItems != null
                && CurrentBill.BillItems.Count > 0)
            {
                string targetTableLabel = (sender as Button)?.Content?.ToString();

                if (targetTableLabel != null && Txt_ID_Table.Text != targetTableLabel)
                {
                    MessageBoxResult moveResult = MessageBox.Show(
                        Loc.F("Msg.SalesCNewDesV3.MoveOpenItemsToTable",
                            CurrentBill.BillItems.Count,
                            Environment.NewLine,
                            targetTableLabel),
                        Loc.T("Common.Warning"),
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Warning);

                    // Any answer other than Yes leaves the cart, the mode and the current table
                    // unchanged.
                    if (moveResult != MessageBoxResult.Yes)
                    {
                        return;
                    }
                }
            }

            // Every change below runs inside the scope of an EfPerf.NoAutoDetect instance, which
            // is disposed at the end of the block.
            using (new EfPerf.NoAutoDetect())
            {
                Type = OrderTypes.InPlace;
                CurrentBill.OrderType = OrderTypes.InPlace;
                // The delivery and customer fields get placeholder values that are not empty, so
                // Button_Click_4's required-field checks pass for table orders.
                DeliveryPrice.Text = "0";
                Phone.Text = "0";
                DebtorNames.Text = "عميل نقدي";
                Address.Text = "0";
                Group_T.Header = "رقم الترابيزة";

                string tableName = (sender as Button).Content.ToString();
                // int.Parse throws a FormatException if the button's content is not a whole
                // number. Table buttons therefore need numeric labels that match Tabless IDs.
                int tableId = int.Parse(tableName);
                TableNumber = tableId;
                btn_AddToWaiting.Visibility = Visibility.Visible;

                // This reads the table row from the database. Its Status chooses the controls: 1
                // makes quantities editable and hides save and preview, 0 enables save and makes
                // quantities read-only, and 3 shows save and preview. Any other Status keeps the
                // controls as they were.
                var entity = My.Entities.Tabless.FirstOrDefault(i => i.ID == tableId);
                Txt_ID_Table.Text = tableName;
                tableID = tableName;

                CartProducts.IsEnabled = true;
                btn_PerviewPrint.IsEnabled = true;
                if (entity.Status == 1)
                {
                    dg_qty.IsReadOnly = false;
                    St_TakaAway.Visibility = Visibility.Hidden;
                    St_AllTables.Visibility = Visibility.Hidden;
                    grid_Form.Visibility = Visibility.Visible;
                    DliveryBox.Visibility = Visibility.Hidden;
                    SaveBillBtn.Visibility = Visibility.Hidden;
                    btn_PerviewPrint.Visibility = Visibility.Hidden;
                }
                else if (entity.Status == 0)
                {
                    SaveBillBtn.IsEnabled = true;
                    dg_qty.IsReadOnly = true;
                    SaveBillBtn.Visibility = Visibility.Visible;
                    btn_PerviewPrint.Visibility = Visibility.Visible;
                }
                else if (entity.Status == 3)
                {
                    SaveBillBtn.Visibility = Visibility.Visible;
                    btn_PerviewPrint.Visibility = Visibility.Visible;
                }
                // The dialog is owned by this window, so it stays above it while ShowDialog
                // blocks.
                var tableWindow = new WaitingBillsWindow
                {
                    Owner = this
                };

                tableWindow.Txt_ID_Table.Text = tableName;

                // The filtered view shows the dialog only this table's held bills from the Local
                // cache. _tid is a separate local that the filter lambda captures.
                var viewSource = new CollectionViewSource { Source = My.Entities.WaitingBills.Local };
                int _tid = tableId;
                viewSource.Filter += (s_f, e_f) => { e_f.Accepted = ((WaitingBill)e_f.Item).TableID == _tid; };
                tableWindow.WaitingBillsDG.ItemsSource = viewSource.View;

                // A table with no held orders goes straight to the form for a new order; one with
                // held orders offers them first.
                var Counter = My.Entities.WaitingBills.Local.Where(x => x.TableID == tableId).Count();
                // The dialog opens only when the table has held bills, and only a true dialog
                // result resumes one.
                if (Counter != 0 && tableWindow.ShowDialog() == true)
                {
                    // For a Status 3 table, a resumed bill is shown with the product cart
                    // disabled.
                    if (entity.Status == 3)
                    {
                        CartProducts.IsEnabled = false;
                    }
                    // NewBillFromWaiting holds the cart first, under the bill it was resumed
                    // from; ReturnedBill then keeps the chosen bill, so later printing can reach it.
                    NewBillFromWaiting(tableWindow.ReturnedBill);
                    ReturnedBill = tableWindow.ReturnedBill;
                    LBL_ReturnedCusstName.Text = tableWindow.ReturnedBill.NameCust;
                    returneditems = tableWindow.ReturnedBill.BillItems.ToList();
                    Txt_ID_Table.Text = tableName;

                    grid_Form.Visibility = Visibility.Visible;
                    DliveryBox.Visibility = Visibility.Hidden;
                    St_AllTables.Visibility = Visibility.Hidden;
                    St_TakaAway.Visibility = Visibility.Hidden;
                }
                else
                {
                    Txt_ID_Table.Text = tableName;
                    // If no held bills exist, the form opens for a new order and the table grid
                    // hides. If bills exist but the dialog was cancelled, for example with 2
                    // bills, the form stays hidden and the table grid stays visible.
                    grid_Form.Visibility = Counter == 0 ? Visibility.Visible : Visibility.Hidden;
                    DliveryBox.Visibility = Visibility.Hidden;
                    St_AllTables.Visibility = Counter == 0 ? Visibility.Hidden : Visibility.Visible;
                }
                btn_AddToWaiting.Visibility = Visibility.Visible;
                // Type is set again at the end, so the takeaway or delivery mode left over from
                // before cannot remain after a table is opened.
                decimal total = CurrentBill.BillItems.Sum(q => q.Total);
                Txt_Total.Text = total.ToString("F2");
                Type = OrderTypes.InPlace;
            }
        }
        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            // ── Validate required fields up front ───────────────────────────────
            if (DebtorNames.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Customers.EnterName"), Loc.T("Msg.Customers.CaptionCustomers"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if (Phone.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Common.EnterPhone"), Loc.T("Msg.Customers.CaptionCustomers"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if (Address.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Customers.EnterAddress"), Loc.T("Msg.Customers.CaptionCustomers"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // The tableID field is refreshed from the box before settling, because the box may
            // have been changed since the table was opened.
            tableID = Txt_ID_Table.Text;

            // The customer is attached before printing because PrintBill8C refuses a bill whose
            // Customer is null.
            CurrentBill.Customer = Customer;
            // An empty cart skips charges, printing and bill creation, but still reaches the
            // table-closing step below.
            if (CurrentBill.BillItems.Count > 0)
            {
                // ApplyOrderCharges runs before printing, so the printout reflects the charges it
                // applies for the current order type.
                ApplyOrderCharges(Type);

                // PrintA4 and printbill each call the same thermal print independently, so with
                // both checked the bill prints twice.
                if (PrintA4.IsChecked ?? false)
                {
                    PrintBill8C(CurrentBill.BillItems.ToList(), CurrentBill);
                }
                if (printbill.IsChecked == true)
                {
                    PrintBill8C(CurrentBill.BillItems.ToList(), CurrentBill);
                }

                int.TryParse(Txt_ID_Table.Text, out int TableIID);
                var tableRecord = My.Entities.Tabless.FirstOrDefault(i => i.ID == TableIID);

                MaxIndex = null;
                // Never rebuild (→ duplicate "0"-price rows persisted) after a failed customer save.
                if (!CreateBillFromCurrent()) return;
                // A new bill is started only after CreateBillFromCurrent reports success, so a
                // failed save keeps the current cart intact.
                NewBill(null);
            }

            int.TryParse(Txt_ID_Table.Text, out int TableID2);
            // Table 0, which covers takeaway, delivery or a non-numeric box, skips the table
            // update and leaves the form as it is.
            if (TableID2 != 0)
            {
                var tableToClose = My.Entities.Tabless.FirstOrDefault(i => i.ID == TableID2);
                // Only a Status 0 table is moved to Status 3 and colored Yellow. Tables already at
                // Status 1 or 3 are left unchanged.
                if (tableToClose.Status == 0)
                {
                    tableToClose.Status = 3;
                    tableToClose.Color = "Yellow";
                    My.Entities.SaveChanges();
                }
                St_AllTables.Visibility = Visibility.Visible;
                grid_Form.Visibility = Visibility.Hidden;
                DliveryBox.Visibility = Visibility.Hidden;
            }

        }
        private void PrintBill8C(List<BillItem> items, Bill currentBill)
        {
            // These error dialogs use the Windows Forms MessageBox, not the WPF one used elsewhere
            // in this file.
            if (currentBill == null || currentBill.Customer == null)
            {
                System.Windows.Forms.MessageBox.Show(
                    Loc.T("Msg.Cashier.NoInvoiceOrCustomer"),
                    Loc.T("Common.Error"),
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }


            var CompanyInfo = ProfileManagment.Load_My();

            if (CompanyInfo == null)
            {
                System.Windows.Forms.MessageBox.Show(
                    Loc.T("Msg.Cashier.CompanyInfoNotFound"),
                    Loc.T("Common.Error"),
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }


            // A null footer is replaced with "." on the loaded profile object before it is used
            // below.
            if (CompanyInfo.Footer == null)
                CompanyInfo.Footer = ".";


            Config settins = My.Entities.Configs.FirstOrDefault();
            var count = My.Entities.Count_IDs.Count();

            var ParameterID = new ReportParameter("ID_A", count.ToString());
            var ParameterCmp_Name = new ReportParameter("Cmp_Name", CompanyInfo.Name);
            var ParameterImage = new ReportParameter("ImagePath", "file:///" + CompanyInfo.ImagePath);
            var ParameterCmp_City = new ReportParameter("Cmp_City", currentBill.BillItems.Sum(q => q.Price * q.Amount).ToString());

            var ParameterCmp_Phone = new ReportParameter("Cmp_Phone", CompanyInfo.Phone);
            var ParameterTaxNum = new ReportParameter("TaxNum", "0");
            var ParameterDate = new ReportParameter("Date", DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
            var ParameterTo_Name = new ReportParameter("To_Name", currentBill.Customer.Name);
            var ParameterTo_Address = new ReportParameter("To_Address", currentBill.Customer.Company);
            var ParameterTo_Phone = new ReportParameter("To_Phone", currentBill.Customer.Numper_Phone);
            var ParameterTo_Email = new ReportParameter("To_Email", currentBill.Customer.ID.ToString());
            var ParameterTOTAL_VAT = new ReportParameter("CodeSup", currentBill.Discount.ToString("F2"));
            var ParameterTotal_WITH_JWL = new ReportParameter("Total", currentBill.BillItems.Sum(q => q.Price * q.Amount).ToString("F2"));
            var ParameterTotal_JWL = new ReportParameter("Delivery", currentBill.Delivery.ToString("F2"));
            var ParameterNotes = new ReportParameter("Notes", Notes.Text);
            var ParameterServices = new ReportParameter("Service", settins?.Service.ToString("F2") ?? "0.00");
            var ParameterVATT = new ReportParameter("VAT", settins?.VAT.ToString("F2") ?? "0.00");

            var ParameterFooter = new ReportParameter("Footer", CompanyInfo.Footer);
            var ParameterOldTotal = new ReportParameter("OldTotal", currentBill.Customer.CurrentWallet.ToString("F2"));
            var ParameterRemain = new ReportParameter("Remain", (currentBill.TotalPrice - currentBill.PaidPrice).ToString("F2"));
            var ParameterPaid = new ReportParameter("Paid", currentBill.PaidPrice.ToString("F2"));

            var wallet = new CustomerWallet { Wallet = currentBill.Customer?.CurrentWallet ?? 0 };

            // Resolve discount display value for the thermal printer
            string discountStr = currentBill.Discount > 0 ? currentBill.Discount.ToString("F2") : "0.00";

            // Order types map to print layouts: InPlace prints as DineIn, and any type not listed
            // falls back to the Takeaway layout.
            BillPrintType printType;
            switch (currentBill.OrderType)
            {
                case OrderTypes.Takeaway:
                    printType = BillPrintType.Takeaway;
                    break;
                case OrderTypes.Delivery:
                    printType = BillPrintType.Delivery;
                    break;
                case OrderTypes.InPlace:
                    printType = BillPrintType.DineIn;
                    break;
                default:
                    printType = BillPrintType.Takeaway;
                    break;
            }
            // ReturnedBill is the held bill last resumed in OpenTableEventClick. It stays set
            // until it is assigned again.
            var printer = new FastBillPrinter(currentBill, items, wallet, discountStr, printType, ReturnedBill);
            printer.Print();

        }

        private void NewWaterTextChanged(object sender, TextChangedEventArgs e)
        {
            // A non-numeric entry parses to 0, so a cleared or invalid box changes nothing, and
            // neither does a zero or negative count.
            int.TryParse(NewWater.Text, out int waterCount);

            if (waterCount == 0)
            {
                return;
            }
            if (waterCount <= 0)
            {
                return;
            }
            // The cart items are copied to a list before looping. Only the first item whose Name
            // equals the fixed product name gets the new amount.
            foreach (var item in CartProducts.Items.OfType<BillItem>().ToList())
            {
                if (item.Name == "مياة معدنية")
                {
                    item.Amount = waterCount;
                    // The total is summed from CurrentBill.BillItems, not from the cart's
                    // displayed items, so the two must hold the same objects for the total to
                    // reflect the new amount.
                    decimal total = CurrentBill.BillItems.Sum(q => q.Total);
                    Txt_Total.Text = total.ToString("F2");
                    return;
                }
            }
        }

        private Customer AddCustomer()
        {
            // The flag is set to true only when the final save fails. Validation failures and a
            // declined confirmation also return null but leave it false, which lets a caller tell
            // the cases apart.
            _customerSaveFailed = false;
            if (DebtorNames.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Customers.EnterName"), Loc.T("Msg.Customers.CaptionCustomers"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return null;
            }
            if (Phone.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Common.EnterPhone"), Loc.T("Msg.Customers.CaptionCustomers"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return null;
            }
            if (Address.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Customers.EnterAddress"), Loc.T("Msg.Customers.CaptionCustomers"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return null;
            }

            // Try locating an existing customer by phone first; fall back to name match.
            string __phone = (Phone.Text ?? "").Trim();
            // A phone counts as real only if, after trimming, it is longer than 3 characters and
            // not "0". For example, "0" and "123" skip the phone lookup, while "01234" is
            // searched.
            bool __hasRealPhone = __phone.Length > 3 && __phone != "0";
            var existByPhone = __hasRealPhone
                ? My.Entities.Customers.FirstOrDefault(x => x.Numper_Phone == __phone)
                : null;
            if (existByPhone == null)
            {
                // The name match compares the untrimmed name text exactly, and it runs only when
                // no customer was found by phone.
                var existByName = My.Entities.Customers.FirstOrDefault(x => x.Name == DebtorNames.Text);
                if (existByName != null)
                {
                    // Name matched but has no meaningful phone yet → use this one to add the phone.
                    string __existPhone = (existByName.Numper_Phone ?? "").Trim();
                    // No confirmation is needed when the typed phone is not real, the stored phone
                    // is short or "0", or both phones are equal. For example, stored "0" with
                    // typed "01234" is adopted directly, while stored "01111" with typed "02222"
                    // asks first.
                    bool __namedBlank = !__hasRealPhone
                        || __existPhone.Length <= 3 || __existPhone == "0" || __existPhone == __phone;
                    if (!__namedBlank)
                    {
                        // Different phone on a same-name record → confirm before assigning.
                        if (MessageBox.Show(
                            Loc.F("Msg.SalesCNewDesV3.SameNameCustomerUpdatePhone",
                                existByName.Name,
                                __existPhone,
                                __phone,
                                Environment.NewLine),
                            Loc.T("Msg.Customers.ConfirmCustomerDetails"),
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Question) != MessageBoxResult.Yes)
                        {
                            return null;
                        }
                    }
                    // From here on, the name-matched record is updated exactly like a record found
                    // by phone.
                    existByPhone = existByName;
                }
            }

            bool __dirty = true;
            if (existByPhone != null)
            {
                // Update existing record; save only if any field changed.
                __dirty = existByPhone.Numper_Phone != Phone.Text
                       || existByPhone.Company != Address.Text;
                // The typed phone and address replace the stored ones in every case, including
                // when the typed phone is a placeholder such as "0".
                existByPhone.Numper_Phone = Phone.Text;
                existByPhone.Company = Address.Text;
            }
            else
            {
                // Generate next available CodeCust by scanning max numeric value.
                int lastCode = 0;
                // All customer codes are loaded into memory, because parsing them as numbers
                // cannot run in the database query.
                foreach (var raw in My.Entities.Customers.Select(c => c.CodeCust).ToList())
                {
                    if (int.TryParse(raw, out int n) && n > lastCode) lastCode = n;
                }
                lastCode++;
                while (My.Entities.Customers.Any(c => c.CodeCust == lastCode.ToString())) { lastCode++; }
                var newCustomer = new Customer
                {
                    CodeCust = lastCode.ToString(),
                    Name = DebtorNames.Text,
                    Numper_Phone = Phone.Text,
                    Company = Address.Text,
                    InitialWallet = 0
                };
                // A new customer always leaves the dirty flag true, so it is saved below.
                My.Entities.Customers.Add(newCustomer);
                existByPhone = newCustomer;
            }

            // The customer is attached to the bill before saving, so it stays attached even when
            // the save then fails.
            CurrentBill.Customer = existByPhone;
            // An existing record with no changes returns without calling save.
            if (!__dirty) return existByPhone;
            if (!My.Entities.TrySaveChangesWithMessageBox("حفظ بيانات العميل"))
            {
                // A failed save returns null and raises the flag. The record stays attached to
                // CurrentBill and its changes remain in the context.
                _customerSaveFailed = true;
                return null;
            }
            return existByPhone;
        }

        private void DeliveryBtnClick(object sender, RoutedEventArgs e)
        {
            // Delivery mode starts with the save button disabled, and this handler does not enable
            // it again.
            btn_PerviewPrint.IsEnabled = false;
            takeawayRadio.IsChecked = false;
            deliveryRadio.IsChecked = true;
            inplaceRadio.IsChecked = false;
            SaveBillBtn.IsEnabled = false;
            CartProducts.IsEnabled = true;
            SaveBillBtn.Visibility = Visibility.Visible;
            btn_AddToWaiting.Visibility = Visibility.Visible;
            St_AllTables.Visibility = Visibility.Hidden;
            St_TakaAway.Visibility = Visibility.Hidden;
            grid_Form.Visibility = Visibility.Visible;
            DliveryBox.Visibility = Visibility.Visible;
            Group_T.Header = "دليفري";
            // A table number of "0" keeps Button_Click_4 from changing any table's Status when a
            // delivery bill is settled.
            Txt_ID_Table.Text = "0";


            decimal total = CurrentBill.BillItems.Sum(q => q.Total);
            Txt_Total.Text = total.ToString("F2");
            // Type is set after the total is shown. Button_Click_4 later passes it to
            // ApplyOrderCharges.
            Type = OrderTypes.Delivery;

            // The delivery fee comes from the first Configs row, or 0 when there is none.
            var Delivery = My.Entities.Configs.FirstOrDefault();
            DeliveryPrice.Text = Delivery?.ServiceDelivery.ToString() ?? "0";
        }

        private void DeliveryTextChanged(object sender, TextChangedEventArgs e)
        {
            decimal.TryParse(DeliveryPrice.Text, out decimal hedd);
        }

    }
}
