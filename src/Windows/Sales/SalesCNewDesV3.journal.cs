/*
 * Moves menu items into the current bill's cart, lets the cashier edit cart lines in place, and
 * writes the journal (DaftarToDay) row that records a finished bill. The journal writers all work
 * from CurrentBill, read the delivery or initial-payment text boxes, and derive the pre-discount
 * total, VAT, service and profit through BillDiscountFactor and BillJournalProfit. Most writers
 * only Add the row to My.Entities and leave committing to the caller; insertDaftarToDatDelivery
 * and insertAutoID call SaveChanges themselves. Several writers also overwrite the bill's
 * Delivery, Service, VAT and OrderType before computing, so the call order relative to other bill
 * updates matters.
 */
using QuateFen.Helper;
using QuateFen.Model;
using System;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZXing;
using ZXing.QrCode;

namespace QuateFen.Windows.Sales
{
    public partial class SalesCNewDesV3 : Elysium.Controls.Window
    {
        /// <summary>
        /// Resolves which printer, section and kitchen sub-group a menu item goes to. It returns
        /// null when the item's group cannot be found, and a value with Cancelled set when the user
        /// closes the group picker without confirming. Callers must therefore check null and
        /// Cancelled separately.
        /// </summary>
        private PartGroupValue GetPartGroup(TheMenu menu)
        {
            // PartGroups are loaded into the context once per window instance, so later calls read
            // group.PartGroups from memory instead of querying again.
            if (!_partGroupsLoaded)
            {
                // Any load exception is swallowed and the flag is still set, so a failed load is
                // never retried and groups then show whatever the context already tracks.
                try { My.Entities.PartGroups.Load(); }
                catch (Exception) { }
                _partGroupsLoaded = true;
            }

            PartGroupValue returnValue = new PartGroupValue();
            // The group is looked up by the menu item's Marka value; a null result ends the method
            // with null.
            var group = GetGroup(menu.Marka);

            if (returnValue == null) return null;
            if (group == null) return null;

            // A group with no sub-groups needs no prompt: the item is routed to the group's
            // printer and section with a count of 1.
            if (group.PartGroups.Count == 0)
            {
                returnValue.PrinterName = group.Printer;
                returnValue.Count = 1;
                returnValue.Section = group.Section;
                return returnValue;
            }
            else
            {
                // The picker is modal, so the method blocks until the user confirms or closes it,
                // then copies the chosen sub-group name and quantity.
                var showDialog = new ShowGroups(group);
                showDialog.ShowDialog();
                if (!showDialog.Confirmed) return new PartGroupValue { Cancelled = true };
                returnValue.GroupName = showDialog.SelectedGroup;
                returnValue.Count = showDialog.Num;
                returnValue.PrinterName = group.Printer;
                returnValue.Section = group.Section;
                return returnValue;
            }
        }

        /// <summary>
        /// Handles a mouse click on the product list by adding the selected menu item to the bill
        /// with quantity 1 and refreshing the displayed bill total.
        /// </summary>
        private void MoveToCart(object sender, MouseButtonEventArgs e)
        {
            // When the product selection is not on the last row, the cart grid's selected index is
            // moved forward by one before the item is added.
            if (Products.Items.Count - 1 > Products.SelectedIndex)
            {
                CartProducts.SelectedIndex++;
            }
            var menu = Products.SelectedItem as TheMenu;

            if (menu != null)
            {
                // A null selection, for example a click on empty space, skips both the add and the
                // total refresh.
                DoMoveToCart(menu, 1);

                // The total shown is the plain sum of line totals formatted to two decimals, so
                // 12.5 + 7 shows as 19.50.
                decimal totalbill = CurrentBill.BillItems.Sum(q => q.Total);
                Txt_Total.Text = totalbill.ToString("F2");
            }

        }

        /// <summary>
        /// Double-clicking a cart cell edits the line according to the column's DisplayIndex: 4
        /// edits the unit price, 8 edits the line total, and 5 opens that column for inline
        /// editing. Because DisplayIndex is the on-screen position, reordering the grid's columns
        /// changes which edit a double-click starts.
        /// </summary>
        private void Cart_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var dataGrid = (sender as DataGrid);

            if (dataGrid != null)
            {
                var item = dataGrid.CurrentCell;
                var billItem = item.Item as BillItem;
                if (billItem != null)
                {

                    if (item.Column.DisplayIndex == 4)
                    {
                        var editPrice = new EditPrice(1);
                        editPrice.AmountTxt.Text = billItem.Price.ToString();
                        if (editPrice.ShowDialogOwned(this) == true)
                        {
                            // Negative entries are clamped to 0 before the cost check, so an entry
                            // of -5 is treated as a price of 0.
                            var newPrics = Math.Max(editPrice.Amount, 0M);
                            // Selling below the menu item's recipe cost (BuyPrice) needs explicit
                            // confirmation. Answering No leaves the line unchanged.
                            if (newPrics < billItem.TheMenu.BuyPrice)
                                if (MessageBox.Show(Loc.F("Msg.SalesCNewDesV3.PriceBelowWholesale", editPrice.Amount), Loc.T("Msg.Common.Caution"), MessageBoxButton.YesNo) == MessageBoxResult.No)
                                {
                                    return;
                                }
                            billItem.Price = newPrics;
                            // Quantity is re-derived as line total over the menu item's list price,
                            // so changing the price also changes Amount.
                            billItem.Amount = billItem.Total / billItem.TheMenu.Price;
                        }


                    }


                    // The new total is turned back into a quantity: entering 25 for an item whose
                    // list price is 10 sets Amount to 2.5. A list price of 0 makes this decimal
                    // division throw.
                    if (item.Column.DisplayIndex == 8)
                    {

                        var editPrice = new EditPrice(1);
                        editPrice.AmountTxt.Text = billItem.Total.ToString();
                        if (editPrice.ShowDialogOwned(this) == true)
                        {
                            decimal newTotal = 0;
                            // Unparsable input leaves newTotal at 0, which sets the quantity to
                            // 0.
                            decimal.TryParse(editPrice.AmountTxt.Text, out newTotal);
                            // Editing the total sets quantity only. The total is expressed as a
                            // multiple of the menu item's list price.
                            billItem.Amount = newTotal / billItem.TheMenu.Price;
                        }


                    }

                    // The grid's read-only flags are cleared and the current cell is moved to
                    // column 5 of the selected row before BeginEdit, because BeginEdit acts on the
                    // current cell and fails on a read-only grid.
                    if (item.Column.DisplayIndex == 5)
                    {

                        CartProducts.IsReadOnly = false;
                        CartProducts.Columns[5].IsReadOnly = false;
                        CartProducts.IsReadOnly = false;
                        CartProducts.CurrentCell = new DataGridCellInfo(CartProducts.SelectedItem, CartProducts.Columns[5]);
                        CartProducts.BeginEdit();
                    }


                    // The total is refreshed even when an edit dialog was cancelled or no editable
                    // column was hit; only the below-cost No answer returns before reaching here.
                    decimal totalbill = CurrentBill.BillItems.Sum(q => q.Total);
                    Txt_Total.Text = totalbill.ToString("F2");
                }

            }
        }

        /// <summary>
        /// Writes and immediately saves a journal row for a delivery bill, keyed by CurrentBill.ID
        /// rather than BillId, with Amount and Paid both equal to the bill total and per-section
        /// sales summed from line totals by each item's Section string.
        /// </summary>
        private void insertDaftarToDatDelivery()
        {
            var daftarToday = new DaftarToDay
            {
                Bill_ID = CurrentBill.ID,
                Type_Sand = "فاتورة مبيعات",
                Amount = CurrentBill.TotalPrice,
                Paid = CurrentBill.TotalPrice,
                Description = "دليفري",
                NameX = DebtorNames.Text,
                XCode = CurrentBill.Customer.CodeCust.ToString(),
                Profit = BillJournalProfit(),
                Time = DateTime.Now,
                Issuer = My.Account,
                Shift = My.CurrentShift,
                NameStore = My.CurrentShift.Name_Store,
                ID_Store = My.Account.ID_Store,
                ResturantSales = CurrentBill.BillItems.Where(i => i.Section == "المطعم").Sum(i => i.Total),
                CafeSales = CurrentBill.BillItems.Where(i => i.Section == "الكافيه").Sum(i => i.Total),
                KidsSales = CurrentBill.BillItems.Where(i => i.Section == "Kids Area").Sum(i => i.Total),
                PlayingSales = CurrentBill.BillItems.Where(i => i.Section == "صالة الالعاب").Sum(i => i.Total)
            };
            My.Entities.DaftarToDays.Add(daftarToday);
            My.Entities.SaveChanges();
        }
        /// <summary>
        /// Adds an empty Count_ID row and commits it immediately with SaveChanges.
        /// </summary>
        private void insertAutoID()
        {
            decimal delivery = 0;
            decimal.TryParse(DeliveryPrice.Text, out delivery);

            var autoid = new Count_ID
            {
            };
            My.Entities.Count_IDs.Add(autoid);
            My.Entities.SaveChanges();
        }

        /// <summary>
        /// Builds the journal row for a takeaway bill. It first rewrites the bill's charges:
        /// delivery from the text box (0 if unparsable), service forced to 0 and VAT from the first
        /// Configs row, which must exist because config is used without a null check.
        /// </summary>
        private void insertDaftarToDat_Taka()
        {
            decimal delivery = 0;
            decimal.TryParse(DeliveryPrice.Text, out delivery);



            CurrentBill.Delivery = delivery;

            var config = My.Entities.Configs.FirstOrDefault();

            CurrentBill.Service = 0;
            CurrentBill.VAT = config.VAT;
            CurrentBill.OrderType = Type;

            using (new MatrixEntities()) { }

            // The bill total is after discount; the following steps rebuild the pre-discount
            // amount so the journal can record the discount in money.
            decimal D_Bill = CurrentBill.TotalPrice;
            decimal Dis = CurrentBill.Discount;
            decimal P_Bill, T_disc;


            // At 100% or more, dividing by (1 - Dis/100) would hit zero or flip sign, so the full
            // price is rebuilt from line totals instead. With lines summing to 100, Service 0, VAT
            // 0.14 and Delivery 5 this gives 100 + 0 + 5 + 14 = 119.
            if (Dis >= 100)
            {
                decimal sum = CurrentBill.BillItems.Sum(q => q.Total);
                P_Bill = sum + (sum * CurrentBill.Service) + CurrentBill.Delivery + (sum * CurrentBill.VAT);
            }
            else
            {
                // Otherwise the discount is undone by division: a total of 90 with a 10% discount
                // gives 90 / 0.9 = 100, so T_disc is 10.
                P_Bill = D_Bill / (1 - (Dis / 100));
            }
            T_disc = P_Bill - CurrentBill.TotalPrice;



            // TotalVat and TotalService use only lines with a non-null Section and scale by
            // BillDiscountFactor: lines of 100, VAT 0.14 and a 10% discount give 100 × 0.14 × 0.9
            // = 12.6.
            var daftarToday = new DaftarToDay
            {
                Bill_ID = BillId,
                Type_Sand = "فاتورة مبيعات",
                Amount = CurrentBill.TotalPrice,
                Paid = CurrentBill.TotalPrice,
                Description = "فاتورة مبيعات نقدي",
                Type = "تيك اواي",
                NameX = DebtorNames.Text,
                XCode = CurrentBill.Customer.CodeCust.ToString(),
                Profit = BillJournalProfit(),
                Delievery = delivery,

                TotalDisLE = T_disc,
                TotalVat = CurrentBill.BillItems.Where(i => i.Section != null).Sum(i => i.Total) * CurrentBill.VAT * BillDiscountFactor(),
                TotalService = CurrentBill.BillItems.Where(i => i.Section != null).Sum(i => i.Total) * CurrentBill.Service * BillDiscountFactor(),

                Time = DateTime.Now,
                Issuer = My.Account,
                Shift = My.CurrentShift,
                NameStore = My.CurrentShift.Name_Store,
                ID_Store = My.Account.ID_Store,
                ResturantSales = CurrentBill.BillItems.Where(i => i.Section == "المطعم").Sum(i => i.Total),
                CafeSales = CurrentBill.BillItems.Where(i => i.Section == "الكافيه").Sum(i => i.Total),
                KidsSales = CurrentBill.BillItems.Where(i => i.Section == "Kids Area").Sum(i => i.Total),
                PlayingSales = CurrentBill.BillItems.Where(i => i.Section == "صالة الالعاب").Sum(i => i.Total)
            };
            // The row is only added to the context; nothing is saved until a later SaveChanges.
            My.Entities.DaftarToDays.Add(daftarToday);
        }
        /// <summary>
        /// Builds the journal row for a dine-in table bill, with the table number placed in the
        /// Type text; it applies the configured service and VAT before computing, unlike the
        /// takeaway writer.
        /// </summary>
        private void insertDaftarToDat()
        {
            decimal delivery = 0;
            decimal.TryParse(DeliveryPrice.Text, out delivery);



            CurrentBill.Delivery = delivery;

            var config = My.Entities.Configs.FirstOrDefault();
            CurrentBill.Service = config.Service;
            CurrentBill.VAT = config.VAT;
            CurrentBill.OrderType = Type;
            // For in-place orders this reassigns the same configured service and VAT already set
            // just above.
            if (CurrentBill.OrderType == OrderTypes.InPlace)
            {
                CurrentBill.Service = config.Service;
                CurrentBill.VAT = config.VAT;
            }

            using (new MatrixEntities()) { }

            decimal D_Bill = CurrentBill.TotalPrice;
            decimal Dis = CurrentBill.Discount;
            decimal P_Bill, T_disc;


            if (Dis >= 100)
            {
                decimal sum = CurrentBill.BillItems.Sum(q => q.Total);
                P_Bill = sum + (sum * CurrentBill.Service) + CurrentBill.Delivery + (sum * CurrentBill.VAT);
            }
            else
            {
                P_Bill = D_Bill / (1 - (Dis / 100));
            }
            T_disc = P_Bill - CurrentBill.TotalPrice;



            var daftarToday = new DaftarToDay
            {
                Bill_ID = BillId,
                Type_Sand = "فاتورة مبيعات",
                Type = "طاولة رقم  " + tableID.ToString(),
                Amount = CurrentBill.TotalPrice,
                Paid = CurrentBill.TotalPrice,
                Description = "فاتورة مبيعات نقدي",
                NameX = DebtorNames.Text,
                XCode = CurrentBill.Customer.CodeCust.ToString(),
                Profit = BillJournalProfit(),
                Delievery = delivery,


                TotalDisLE = T_disc,
                TotalVat = CurrentBill.BillItems.Where(i => i.Section != null).Sum(i => i.Total) * CurrentBill.VAT * BillDiscountFactor(),
                TotalService = CurrentBill.BillItems.Where(i => i.Section != null).Sum(i => i.Total) * CurrentBill.Service * BillDiscountFactor(),

                Time = DateTime.Now,
                Issuer = My.Account,
                Shift = My.CurrentShift,
                NameStore = My.CurrentShift.Name_Store,
                ID_Store = My.Account.ID_Store,
                ResturantSales = CurrentBill.BillItems.Where(i => i.Section == "المطعم").Sum(i => i.Total),
                CafeSales = CurrentBill.BillItems.Where(i => i.Section == "الكافيه").Sum(i => i.Total),
                KidsSales = CurrentBill.BillItems.Where(i => i.Section == "Kids Area").Sum(i => i.Total),
                PlayingSales = CurrentBill.BillItems.Where(i => i.Section == "صالة الالعاب").Sum(i => i.Total)
            };
            My.Entities.DaftarToDays.Add(daftarToday);



        }
        /// <summary>
        /// Builds the journal row for a delivery bill, applying the typed delivery fee, zero
        /// service and the configured VAT; service is restored only if the bill's order type turns
        /// out to be InPlace.
        /// </summary>
        private void insertDaftarToDat_Deilevery()
        {
            decimal delivery = 0;
            decimal.TryParse(DeliveryPrice.Text, out delivery);



            CurrentBill.Delivery = delivery;

            var config = My.Entities.Configs.FirstOrDefault();

            // Service starts at 0 so a delivery bill carries no service charge into TotalPrice or
            // TotalService.
            CurrentBill.Service = 0;
            CurrentBill.VAT = config.VAT;
            CurrentBill.OrderType = Type;
            if (CurrentBill.OrderType == OrderTypes.InPlace)
            {
                CurrentBill.Service = config.Service;
                CurrentBill.VAT = config.VAT;
            }

            using (new MatrixEntities()) { }

            decimal D_Bill = CurrentBill.TotalPrice;
            decimal Dis = CurrentBill.Discount;
            decimal P_Bill, T_disc;


            if (Dis >= 100)
            {
                decimal sum = CurrentBill.BillItems.Sum(q => q.Total);
                P_Bill = sum + (sum * CurrentBill.Service) + CurrentBill.Delivery + (sum * CurrentBill.VAT);
            }
            else
            {
                P_Bill = D_Bill / (1 - (Dis / 100));
            }
            T_disc = P_Bill - CurrentBill.TotalPrice;



            var daftarToday = new DaftarToDay
            {
                Bill_ID = BillId,
                Type_Sand = "فاتورة مبيعات",
                Type = "دليفري",
                Amount = CurrentBill.TotalPrice,
                Paid = CurrentBill.TotalPrice,
                Description = "فاتورة مبيعات نقدي",
                NameX = DebtorNames.Text,
                XCode = CurrentBill.Customer.CodeCust.ToString(),
                Profit = BillJournalProfit(),
                Delievery = delivery,

                TotalDisLE = T_disc,
                TotalVat = CurrentBill.BillItems.Where(i => i.Section != null).Sum(i => i.Total) * CurrentBill.VAT * BillDiscountFactor(),
                TotalService = CurrentBill.BillItems.Where(i => i.Section != null).Sum(i => i.Total) * CurrentBill.Service * BillDiscountFactor(),

                Time = DateTime.Now,
                Issuer = My.Account,
                Shift = My.CurrentShift,
                NameStore = My.CurrentShift.Name_Store,
                ID_Store = My.Account.ID_Store,
                ResturantSales = CurrentBill.BillItems.Where(i => i.Section == "المطعم").Sum(i => i.Total),
                CafeSales = CurrentBill.BillItems.Where(i => i.Section == "الكافيه").Sum(i => i.Total),
                KidsSales = CurrentBill.BillItems.Where(i => i.Section == "Kids Area").Sum(i => i.Total),
                PlayingSales = CurrentBill.BillItems.Where(i => i.Section == "صالة الالعاب").Sum(i => i.Total)
            };
            My.Entities.DaftarToDays.Add(daftarToday);
        }
        /// <summary>
        /// Builds the journal row for a credit sale, where Paid is only the initial payment and the
        /// customer's name replaces the debtor text box. Unlike the other writers it leaves the
        /// bill's Delivery, Service and VAT as they already are.
        /// </summary>
        private void insertDaftarToDatAgel()
        {
            decimal initialPayment;
            // An empty or unparsable initial payment leaves initialPayment at 0, so the whole bill
            // total is recorded as unpaid.
            decimal.TryParse(InitialPaymentHolder.Text, out initialPayment);


            decimal D_Bill = CurrentBill.TotalPrice;
            decimal Dis = CurrentBill.Discount;
            decimal P_Bill, T_disc;


            if (Dis >= 100)
            {
                decimal sum = CurrentBill.BillItems.Sum(q => q.Total);
                P_Bill = sum + (sum * CurrentBill.Service) + CurrentBill.Delivery + (sum * CurrentBill.VAT);
            }
            else
            {
                P_Bill = D_Bill / (1 - (Dis / 100));
            }
            T_disc = P_Bill - CurrentBill.TotalPrice;


            var daftarToday = new DaftarToDay
            {
                Bill_ID = BillId,
                Type_Sand = "فاتورة مبيعات",
                Amount = CurrentBill.TotalPrice,
                Paid = initialPayment,
                TotalDisLE = T_disc,
                Description = "فاتورة مبيعات اجل",
                Profit = BillJournalProfit(),
                NameX = CurrentBill.Customer.Name.ToString(),
                XCode = CurrentBill.Customer.CodeCust.ToString(),
                Time = DateTime.Now,
                Issuer = My.Account,
                Shift = My.CurrentShift,
                NameStore = My.CurrentShift.Name_Store,
                ID_Store = My.Account.ID_Store
            };
            My.Entities.DaftarToDays.Add(daftarToday);
        }

        /// <summary>
        /// Converts the bill's percentage adjustments into one multiplier: 1 plus (ExtraInstallment
        /// minus Discount) over 100. A 10% discount with no extra installment gives 0.9; with no
        /// bill the factor is neutral at 1.
        /// </summary>
        private decimal BillDiscountFactor()
        {
            if (CurrentBill == null) return 1;
            return (1 + ((CurrentBill.ExtraInstallment - CurrentBill.Discount) / 100));
        }

        /// <summary>
        /// Journal profit is the sum of line profits reduced by the share of the line value removed
        /// by the bill-level adjustment; with no bill it is 0.
        /// </summary>
        private decimal BillJournalProfit()
        {
            if (CurrentBill == null) return 0;
            var profit = CurrentBill.BillItems.Sum(q => q.Profit);
            var cost = CurrentBill.BillItems.Sum(q => q.Price * q.Amount);

            // With line profits of 50, line value (Price × Amount) of 200 and a factor of 0.9,
            // profit is 50 - 0.1 × 200 = 30. An extra installment makes the factor above 1 and
            // raises profit instead.
            return profit - (1 - BillDiscountFactor()) * cost;
        }

        /// <summary>
        /// Sets the bill's order type and the charges that go with it: in-place orders get no
        /// delivery fee but the configured service, other types get the typed delivery fee and no
        /// service, and all get the configured VAT.
        /// </summary>
        private void ApplyOrderCharges(OrderTypes type)
        {
            var config = My.Entities.Configs.FirstOrDefault();
            // Without a Configs row or a current bill the method changes nothing, leaving the
            // previous charges in place.
            if (config == null || CurrentBill == null) return;

            decimal delivery;
            decimal.TryParse(DeliveryPrice.Text, out delivery);

            CurrentBill.OrderType = type;
            // An unparsable delivery box gives 0, so a non-in-place order then carries no delivery
            // fee.
            CurrentBill.Delivery = type == OrderTypes.InPlace ? 0 : delivery;
            CurrentBill.VAT = config.VAT;
            CurrentBill.Service = type == OrderTypes.InPlace ? config.Service : 0;
        }

    }
}
