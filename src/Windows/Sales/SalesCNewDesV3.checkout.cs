/*
 * Runs the cashier checkout for this sales window. SaveBill refreshes charges, checks recipe
 * stock, saves the customer, asks for a discount, then queues loyalty points, payments, journal
 * rows and recipe stock deductions, and commits them in one SaveChanges. After that it stamps the
 * new bill ID onto the journal rows, prints, and resets the cart through BillSave.
 * ApplyRecipeStockForBill pairs with UndoRecipeStock, and WaitingBillCleanup.MarkDeleted pairs
 * with Undo, so a failed save can restore what was queued. CurrentBill, ReturnedBill and the
 * single My.Entities context are shared, so changes must be queued before the save and undone
 * after a failure. The other handlers print routed kitchen tickets, guard window closing, and
 * drive product lookup and filtering.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data.Entity;
using System.Diagnostics;
using System.Diagnostics.PerformanceData;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Data.SQLite;
using System.Windows.Markup;
using System.IO;
using Elysium.Controls;
using Microsoft.Reporting.WinForms;
using System.Management;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Printing;
using QuateFen.Model;
using QuateFen.Helper;
using Newtonsoft.Json;

using QuateFen.Helper.Models;
using Keys = System.Windows.Input.Key;
using QuateFen.Reports;

namespace QuateFen.Windows.Sales
{
    /// <summary>
    /// Interaction logic for SalesCNewDesV3.xaml
    /// </summary>
    public partial class SalesCNewDesV3 : Elysium.Controls.Window
    {
        /// <summary>
        /// Runs from the checkout button and also from OnClosing with null arguments, so it must
        /// not read sender or e. An early return before the save leaves the cart in place for the
        /// cashier to correct. The exceptions are the empty-cart path and the failed-customer path,
        /// which reset it.
        /// </summary>
        void SaveBill(object sender, RoutedEventArgs e)
        {
            // All the steps below run inside this scope, which is disposed on every exit from
            // SaveBill, including the early returns.
            using (new EfPerf.NoAutoDetect())
            {
            // Refresh the order charges before checkout.
            this.ApplyOrderCharges(this.Type);

            // Only PointTorvirel is read from this row, for loyalty points further down.
            Config theConfig = My.Entities.Configs.FirstOrDefault();
            // ---------------- StockGuard preflight ----------------
            var deliveryType = CurrentBill.Delivery;
            // Shortages come back as text lines and are always written to debug output. Only Block
            // mode stops the checkout; in any other mode the sale goes on with the shortage only
            // logged.
            var shortages = StockGuard.ValidateAllRecipe(CurrentBill.BillItems);
            if (shortages.Count > 0)
            {
                foreach (var shortage in shortages)
                    Debug.WriteLine(shortage);

                if (StockGuard.Mode == StockGuard.GuardMode.Block)
                {
                    // The message box has its own catch, so the return still happens even if the
                    // box cannot be shown.
                    try { MessageBox.Show(Loc.F("Msg.SalesCNewDesV3.InsufficientStock", "\n", string.Join("\n", shortages)), Loc.T("Msg.Cashier.StockErrorCaption"), MessageBoxButton.OK, MessageBoxImage.Error); } catch { }
                    return;
                }
            }
            // --------------------------------------------------------------------------------------
            if (CurrentBill.BillItems.Count == 0)
            {
                    // If this pass was opened from a waiting bill, retire that waiting
                    // bill before clearing the cart; undo the deletion if the save fails.
                    if (ReturnedBill != null)
                    {
                        // MarkDeleted returns the exact set it changed so Undo can restore it.
                        // ReturnedBill is cleared only after the deletion has been saved.
                        var deleted = WaitingBillCleanup.MarkDeleted(ReturnedBill);
                        if (My.Entities.TrySaveChangesWithMessageBox("إزالة الطلب المعلّق"))
                            ReturnedBill = null;
                        else
                        {
                            WaitingBillCleanup.Undo(deleted);
                            return;
                        }
                    }

                    // Resets the cart with the default releaseTable=true, so the table may be
                    // booked again.
                    BillSave();
                return;
            }
            // tableID is kept in a field because PrintWaitingBillFast uses it for the table label
            // on kitchen tickets.
            tableID = Txt_ID_Table.Text;
            Group_T.Header = "رقم الترابيزة";
            // A null customer stops the checkout. Only when _customerSaveFailed is set is the cart
            // also cleared, through BillSave(false), which leaves the table's status unchanged.
            var c = AddCustomer();
            if (c == null)
            {
                    // When the customer could not be saved, clear the cart without
                    // releasing the table.
                    if (_customerSaveFailed)
                    {
                        try { BillSave(false); } catch { }
                    }
                    return;
            }
            CurrentBill.Customer = c;
            // A bill recalled from the waiting list keeps its original table.
            if (ReturnedBill != null)
                CurrentBill.Table_ID = ReturnedBill.TableID;

            // From here on, values are written onto CurrentBill but nothing is saved until the
            // single save below.
            CurrentBill.DeliveryMan = DeliveryMan.Text;
            // paid stays null unless a postpay or installment bill has a valid initial payment.
            // Null later means the Payment row carries the whole total.
            decimal? paid = null;
            decimal baseline = CurrentBill.TotalPrice;
            if (CurrentBill.BillItems.Count == 0)
            {
                var disWin = new Discount2(CurrentBill.TotalPrice, 0);
                disWin.Saved = true;
                if (!disWin.Saved)
                    return;
                if (disWin.PDiscount100.IsChecked.Value)
                    CurrentBill.Discount = ClampDiscountPercent(disWin.Amount);
                else
                {
                    decimal paid2 = CurrentBill.TotalPrice;
                    CurrentBill.Discount = ClampDiscountPercent(Math.Round((disWin.Amount * 100m) / paid2, 2));
                }
            }
            else
            {
                // The discount dialog is modal. Cancelling it (Saved false) stops checkout before
                // any payment, journal or stock change is queued.
                var disWin = new Discount2(CurrentBill.TotalPrice, 0);
                disWin.ShowDialogOwned(this);
                if (!disWin.Saved)
                    return;
                // With the percent box checked, the amount is used as a percent. Otherwise it is a
                // money amount turned into a percent of the current total, rounded to two places:
                // 25 off a total of 200 gives 12.5. A zero total gives 0 instead of dividing. Both
                // results go through ClampDiscountPercent.
                if (disWin.PDiscount100.IsChecked.Value)
                    CurrentBill.Discount = ClampDiscountPercent(disWin.Amount);
                else
                {
                    decimal paid2 = CurrentBill.TotalPrice;
                    CurrentBill.Discount = ClampDiscountPercent(paid2 == 0 ? 0 : Math.Round((disWin.Amount * 100m) / paid2, 2));
                }
            }
            // total is read after the discount has been set on the bill, and it is the value the
            // loyalty points are based on.
            decimal total = CurrentBill.TotalPrice;
            // Handle loyalty points
            if (theConfig.PointTorvirel != 0)
            {
                // Points are the total divided by PointTorvirel, with fractions kept. For example,
                // a total of 250 at 50 adds 5 points and a total of 260 adds 5.2.
                decimal pt = total / theConfig.PointTorvirel;
                // The points change is queued on the customer entity and is committed with the
                // bill.
                CurrentBill.Customer.Point += pt;
            }
            // Edit mode skips both the initial-payment check and the Payment creation below, so an
            // edited bill gets no new Payment row.
            if (!Edit)
            {
            if (postpayRadio.IsChecked.GetValueOrDefault() || installmentRadio.IsChecked.GetValueOrDefault())
                {
                    // An empty or unparsable initial payment stops checkout with a warning. A
                    // parsed amount is checked against the total.
                    if (!string.IsNullOrWhiteSpace(InitialPaymentHolder.Text) && decimal.TryParse(InitialPaymentHolder.Text, out decimal dd))
                    {
                        // Clamp the entered amount into [0, total]; an amount outside
                        // that range is rejected.
                        decimal clamped = ClampInitialPayment(dd, CurrentBill.TotalPrice);
                        // For example, with a total of 300, an entry of 350 clamps to 300; that
                        // differs from the entry, so the cashier is warned and nothing is saved.
                        // An entry of 120 passes unchanged and becomes paid.
                        if (clamped != dd)
                        {
                            MessageBox.Show(
                                Loc.F("Msg.SalesCNewDesV3.InitialPaymentOutOfRange", CurrentBill.TotalPrice.ToString("0.##")),
                                Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                            return; // Don't save in an invalid state — user should edit
                        }
                        paid = clamped;
                    }
                    else
                    {
                        MessageBox.Show(Loc.T("Msg.SalesCNewDesV3.EnterValidInitialPayment"), "Warning", MessageBoxButton.YesNo);
                        return;
                    }
                }
            }
            // Always create Payment — cash and partial payments both need a Payment row
            // for the Shift Summary's "Sales" total to count this sale.
            if (!Edit)
            {
                // A postpay or installment bill records only its initial payment. Every other new
                // bill records its full TotalPrice.
                if (paid != null)
                {
                    var pm = new Payment()
                    {
                        Amount = paid.Value,
                        PaidPill = CurrentBill,
                        Shift = My.CurrentShift,
                        Time = DateTime.Now
                    };
                    CurrentBill.Payments.Add(pm);
                }
                else
                {
                    // Cash bill OR debt bill with no down payment — still needs a Payment
                    // row so the shift "Sales" total (and Shift Report) reflects the sale.
                    CurrentBill.Payments.Add(new Payment()
                    {
                        Amount = CurrentBill.TotalPrice,
                        PaidPill = CurrentBill,
                        Shift = My.CurrentShift,
                        Time = DateTime.Now
                    });
                }
            }
            // Track which journal rows are added by the journal helpers below so we can
            // set their Bill_ID after CurrentBill.ID is generated by SaveChanges.
            var __journalBefore = new HashSet<DaftarToDay>(
                My.Entities.ChangeTracker.Entries<DaftarToDay>()
                    .Where(en => en.State == EntityState.Added)
                    .Select(en => en.Entity));
            // A cash bill writes one journal entry, chosen by order type. Any non-cash bill writes
            // the deferred entry and lowers the customer's wallet by the unpaid part: a total of
            // 500 with 200 paid lowers it by 300, and with no initial payment by 500.
            if (cashRadio.IsChecked.GetValueOrDefault())
            {
                if (CurrentBill.OrderType == OrderTypes.Delivery)
                    insertDaftarToDat_Deilevery();
                if (CurrentBill.OrderType == OrderTypes.Takeaway)
                    insertDaftarToDat_Taka();
                if (CurrentBill.OrderType == OrderTypes.InPlace)
                    insertDaftarToDat();
                CurrentBill.BillType = BillTypes.Cash;
                CurrentBill.Time = DateTime.Now;
            }
            else
            {
                insertDaftarToDatAgel();
                CurrentBill.Customer.CurrentWallet = CurrentBill.Customer.CurrentWallet -
                    (CurrentBill.TotalPrice - (paid ?? 0));
                CurrentBill.BillType = BillTypes.Postpay;
                CurrentBill.Time = DateTime.Now;
            }
            // The bill joins the context with its payments and the customer changes. The new
            // journal rows are then found by diffing the Added DaftarToDay entries against the
            // snapshot taken before the journal helpers ran, so rows queued earlier by other code
            // are not touched.
            My.Entities.Bills.Add(CurrentBill);
            // Capture the new journal rows so we can stamp Bill_ID after the bill has an ID.
            var __journalAfter = My.Entities.ChangeTracker.Entries<DaftarToDay>()
                .Where(en => en.State == EntityState.Added)
                .Select(en => en.Entity)
                .Where(d => !__journalBefore.Contains(d))
                .ToList();
            // Stock accounting applies once per sale
            var __recipeApplied = ApplyRecipeStockForBill();
            // Retire the original waiting bill in the same save as the sale.
            var __waitingDeleted = ReturnedBill != null
                ? WaitingBillCleanup.MarkDeleted(ReturnedBill)
                : new List<object>();

            // A failed save undoes the stock deductions, the waiting-bill deletion and the other
            // pending changes, in that order. It then resets the cart without releasing the table.
            // Each step has its own catch, so one failure still lets the rest run.
            if (!My.Entities.TrySaveChangesWithMessageBox("حفظ الفاتورة"))
            {
                try { UndoRecipeStock(__recipeApplied); } catch (Exception) { }
                try { WaitingBillCleanup.Undo(__waitingDeleted); } catch (Exception) { }
                // Discard the pending changes queued in this pass.
                try { RollbackFailedBillSave(); } catch (Exception) { }
                ReturnedBill = null;
                returneditems = null;
                try { BillSave(false); } catch (Exception) { }
                return;
            }
            // CurrentBill.ID exists only after the first save, so the journal rows get their
            // Bill_ID in a second save. Rows that already hold the ID are skipped. A failure here
            // is logged, and the sale stays saved.
            try
            {
                // Stamp the new bill's ID onto the journal rows added in this pass.
                var __stampList = __journalAfter
                    .Where(d => d.Bill_ID != CurrentBill.ID)
                    .ToList();
                if (__stampList.Count > 0)
                {
                    // Skip change detection while stamping the journal rows.
                    bool __aut = My.Entities.Configuration.AutoDetectChangesEnabled;
                    try
                    {
                        // With change detection off and only Bill_ID flagged as modified, the
                        // second save writes just that column. The previous setting is restored in
                        // finally.
                        My.Entities.Configuration.AutoDetectChangesEnabled = false;
                        foreach (var d in __stampList)
                        {
                            d.Bill_ID = CurrentBill.ID;
                            // Mark only the Bill_ID property dirty.
                            My.Entities.Entry(d).Property(x => x.Bill_ID).IsModified = true;
                        }
                        My.Entities.SaveChangesSkippingDetect();
                    }
                    catch (Exception ex)
                    {
                        try { ErrorLog.Write(ex, "SaveBill.journalBillId"); } catch { }
                    }
                    finally { My.Entities.Configuration.AutoDetectChangesEnabled = __aut; }
                }
            }
            catch (Exception) { }
            // The bill and a copy of its item list are captured here, because BillSave replaces
            // CurrentBill before the queued receipt runs.
            if ((printbill.IsChecked ?? false) == true)
            {
                var billSnapshot = CurrentBill;
                var itemsSnapshot = CurrentBill.BillItems.ToList();
                // The kitchen ticket prints now, while CurrentBill and the notes still belong to
                // this bill. Delivery orders get no kitchen ticket here.
                try
                {
                    // A kitchen ticket prints only when the table box reads "0" and the order is
                    // not a delivery.
                    if (Txt_ID_Table.Text == "0" && billSnapshot.OrderType != OrderTypes.Delivery)
                        PrintWaitingBillFast(itemsSnapshot);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(Loc.F("Msg.SalesCNewDesV3.SavedButPrintFailed", ex.Message));
                }
                // Print the receipt after SaveBill returns.
                _ = System.Threading.Tasks.Task.Run(() =>
                {
                    try
                    {
                        // Dispatcher.Invoke moves the print back onto the UI thread. By then
                        // CurrentBill has been replaced, so only the snapshots are used.
                        Dispatcher.Invoke(() =>
                        {
                            try
                            {
                                // Delivery orders get no receipt here.
                                if (billSnapshot.OrderType != OrderTypes.Delivery)
                                    PrintBill8C(itemsSnapshot, billSnapshot);
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(Loc.F("Msg.SalesCNewDesV3.SavedButPrintFailed", ex.Message));
                            }
                        });
                    }
                    catch (Exception) { }
                });
            }
            if ((PrintA4.IsChecked ?? false) == true)
            {
                // The A4 invoice prints synchronously, before the cart is reset, because it reads
                // CurrentBill and the customer's wallet. As with the 8 cm print, an error is shown
                // and the checkout still resets, since the bill is already saved.
                try { PrintBillA4(CurrentBill.BillItems); }
                catch (Exception ex) { MessageBox.Show(Loc.F("Msg.SalesCNewDesV3.SavedButPrintFailed", ex.Message)); }
            }
            ReturnedBill = null;
            // The total box is recomputed from CurrentBill before BillSave replaces it. It falls
            // back to 0 when there are no items.
            var itemsExist = CurrentBill != null && CurrentBill.BillItems != null && CurrentBill.BillItems.Any();
            decimal s = 0;
            if (itemsExist)
            {
                s = CurrentBill.BillItems.Sum(q => q?.Total ?? 0);
            }
            Txt_Total.Text = s.ToString("F2");
            Filtertxt.Focus();
            // Shows the customer's wallet text after this sale's change.
            Wallet.Text = c.CurrentWalletRep;
            InitialPaymentHolder.Text = "";
            // Resets the cart and may book the table again; then the payment choice returns to
            // cash and the initial-payment panel is hidden.
            BillSave();
            cashRadio.IsChecked = true;
            St_Paid.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>Applies the bill's recipe (on_menu) stock deductions in ONE pass.
        /// Manufacturing deductions (connector.Amount) and the queued Product_Log rows
        /// are collected so UndoRecipeStock can revert them when the save fails.</summary>
        private RecipeStockApplied ApplyRecipeStockForBill()
        {
            // Nothing is saved here; the stock changes and log rows are only queued. For example,
            // two units of a menu item whose recipe uses 0.25 of a stock product lower that
            // connector by 0.5 and record (connector, 0.5) plus a manufacturing log row. Each item
            // with a menu also gets one sales log row for its sold amount.
            var result = new RecipeStockApplied();
            foreach (BillItem item in CurrentBill.BillItems)
            {
                TheMenu m = item.TheMenu;
                if (m != null && m.RelatedItemss != null)
                {
                    foreach (RelatedItems rel in m.RelatedItemss)
                    {
                        if (rel.Connector != null)
                        {
                            // The recipe amount is per unit sold, so it is multiplied by the
                            // item's amount.
                            decimal cAmount = rel.Amount * item.Amount;
                            rel.Connector.Amount -= cAmount;
                            My.Entities.Entry(rel.Connector).State = EntityState.Modified;
                            result.Deducted.Add(Tuple.Create(rel.Connector, cAmount));
                            result.Logs.Add(InsertPRoductLog2(rel.Connector, cAmount, item.Name, "مسحوبات تصنيع"));
                        }
                    }
                }
                if (item.TheMenu != null)
                {
                    result.Logs.Add(InsertPRoductLog(item, item.Amount));
                }
            }
            return result;
        }

        /// <summary>Reverts manufacturing deductions applied by ApplyRecipeStockForBill
        /// (called when the save fails so a rolled-back sale keeps its stock).</summary>
        private void UndoRecipeStock(RecipeStockApplied applied)
        {
            // A null record means nothing was applied, so there is nothing to revert.
            if (applied == null)
                return;
            // Each recorded amount is added back separately, so a connector deducted for two items
            // is restored twice.
            foreach (Tuple<Store_Product_Connector, decimal> rec in applied.Deducted)
                rec.Item1.Amount = rec.Item1.Amount + rec.Item2;
            // Detach the queued Product_Log inserts so a later save does not commit them.
            foreach (var log in applied.Logs)
            {
                // Detaching stops the queued Added log rows from being inserted by a later save. A
                // failure for one row does not stop the others.
                try { My.Entities.Entry(log).State = EntityState.Detached; } catch { }
            }
        }


        /// <summary>
        /// Does the same deductions and log rows as ApplyRecipeStockForBill but keeps no record for
        /// undo. It also marks each bill item modified and saves at once. It expects every item to
        /// have a menu with a related-items list and connectors.
        /// </summary>
        void UpdateProductAmounts()
        {
            foreach (BillItem bill_item in CurrentBill.BillItems)
            {
                foreach (var rel in bill_item.TheMenu.RelatedItemss)
                {
                    decimal cAmount = rel.Amount * bill_item.Amount;
                    rel.Connector.Amount -= cAmount;
                    My.Entities.Entry(rel.Connector).State = System.Data.Entity.EntityState.Modified;
                    InsertPRoductLog2(rel.Connector, cAmount, bill_item.Name, "مسحوبات تصنيع");
                }
                InsertPRoductLog(bill_item, bill_item.Amount);
                My.Entities.Entry(bill_item).State = System.Data.Entity.EntityState.Modified;
            }
            My.Entities.TrySaveChangesWithMessageBox("تحديث المخزون");
        }

        /// <summary>Clears the cart for a new sale. releaseTable=false leaves the
        /// table's status untouched.</summary>
        void BillSave(bool releaseTable = true)
        {
            // A non-numeric table box parses to 0, which skips the table step just as
            // releaseTable=false does.
            int TableIID;
            NewBill();
            int.TryParse(Txt_ID_Table.Text, out TableIID);
            if (!releaseTable)
                TableIID = 0;
            if (TableIID != 0)
            {
                Tables T = My.Entities.Tabless.FirstOrDefault(i => i.ID == TableIID);
                // When the table is not found, the method returns here, so Notes and the panels
                // below are not reset.
                if (T == null)
                    return;
                // Only tables with status 0 or 3 are booked to status 1. TryBook gets the status
                // read here, so a concurrent change makes the booking fail and shows its reason
                // instead of overwriting.
                if (T.Status == 0 || T.Status == 3)
                {
                    int oldStatus = T.Status;
                    var res = TableBookingService.TryBook(My.Entities, TableIID, 1, oldStatus, "Green");
                    if (res.Succeeded)
                    {
                        // The reload brings the local entity in line with the status TryBook
                        // wrote.
                        try { My.Entities.Entry(T).Reload(); } catch { }
                    }
                    else
                    {
                        // The table was changed concurrently; warn the cashier.
                        try { MessageBox.Show(res.ReasonAr, Loc.T("Msg.Tables.BookingConflictCaption"), MessageBoxButton.OK, MessageBoxImage.Warning); } catch { }
                    }
                }
            }
            Notes.Text = "";
            St_AllTables.Visibility = Visibility.Visible;
            grid_Form.Visibility = Visibility.Collapsed;
            DliveryBox.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Queues a log row for a menu item, priced at the bill item's price, with the default type
        /// marking it as a sale. The row is returned so a caller can detach it if the save fails.
        /// </summary>
        private Product_Log InsertPRoductLog(BillItem i, decimal Count, string sand = "مبيعات")
        {
            var li = new Product_Log
            {
                Barcode = i.TheMenu.Barcode,
                Name = i.TheMenu.Name,
                Shift = My.CurrentShift,
                ProID = i.TheMenu.ID,
                Description = "",
                Issuer_Username = My.Account.Username,
                DateAdd = DateTime.Now,
                Marka = i.TheMenu.Marka,
                Price = i.Price,
                QTY = Count,
                IsMenu = true,
                SanedType = sand
            };
            My.Entities.Product_Log.Add(li);
            return li;
        }
        /// <summary>
        /// Queues a log row for a stock product used by a recipe. The description holds the menu
        /// item name, and the prices come from the product.
        /// </summary>
        private Product_Log InsertPRoductLog2(Store_Product_Connector connector, decimal amount, string itemName, string sand = "مسحوبات تصنيع")
        {
            var li = new Product_Log
            {
                Barcode = connector.Product.Barcode,
                Name = connector.Product.Name,
                Shift = My.CurrentShift,
                ProID = connector.Product.ID,
                DateAdd = DateTime.Now,
                Marka = connector.Product.Marka,
                Price = connector.Product.FullExport,
                PriceCash = connector.Product.PriceCash,
                QTY = amount,
                Description = itemName,
                Issuer_Username = My.Account.Username,
                SanedType = sand,
                Store = connector.Store,
                Product = connector.Product,
            };
            My.Entities.Product_Log.Add(li);
            return li;
        }

        /// <summary>
        /// Re-applies the product filter only while a filter string is set.
        /// </summary>
        private void Checked(object sender, RoutedEventArgs e)
        {
            if (sender != null)
            {
                if (!string.IsNullOrEmpty(ProductsFilterString))
                    FilterCollection(MyProductsCollection);
            }
        }

        void AbortBill(object sender, RoutedEventArgs e)
        {
            // In edit mode the current bill is passed to NewBill, otherwise null. Nothing is
            // saved.
            NewBill(Edit ? CurrentBill : null);
        }
        /// <summary>
        /// Reads CurrentBill, its customer and OldCustomerWallet, so it must run before the cart is
        /// reset. Total is the sum of price times amount before the discount. TotalAfterOld adds
        /// the previous wallet balance to the bill total.
        /// </summary>
        void PrintBillA4(object _printeditems)
        {
            ReportParameter[] rp = new ReportParameter[]
        {
                    new ReportParameter("Cmp_Name",data.Name),
                    new ReportParameter("ImagePath","file:///" + data.ImagePath),
                    new ReportParameter("Cmp_Address",data.Address),
                    new ReportParameter("Cmp_City",CurrentBill.TotalPrice.ToString()),
                    new ReportParameter("Cmp_Phone",data.Phone),
                    new ReportParameter("TaxNum",CurrentBill.ID.ToString()),
                    new ReportParameter("Date",DateTime.Now.ToString()),
                    new ReportParameter("To_Name",CurrentBill.Customer.Name.ToString()),
                    new ReportParameter("To_Address",My.Account.Username.ToString()),
                    new ReportParameter("To_Phone",CurrentBill.Discount.ToString("F1")),
                    new ReportParameter("To_Email","contact@mail.example"),
                    new ReportParameter("Total",
                        CurrentBill.BillItems.Sum(q=>q.Price * q.Amount).ToString()),
                    new ReportParameter("TotalAfterDis",
                        CurrentBill.TotalPrice.ToString()),
                    new ReportParameter("OldTotal",OldCustomerWallet.WalletRP),
                    new ReportParameter("TotalAfterOld",
                        (CurrentBill.TotalPrice + OldCustomerWallet.Wallet).ToString()),
                    new ReportParameter("Installment",
                        CurrentBill.PaidPrice.ToString()),
                    new ReportParameter("TotalRemaning",
                        CurrentBill.Customer.CurrentWalletRep),
                    new ReportParameter("Service", CurrentBill.Service.ToString()),
                    new ReportParameter("VAT", CurrentBill.VAT.ToString()),
        };
            var r = new RDCLDirectPrint("SalesNewVersion.rdlc", "Sales", _printeditems, rp);
            r.Print();
        }

        /// <summary>
        /// Groups items by the printer keys from PrinterRouting. An item with several keys prints
        /// on each of them, and items with no key go together on one fallback ticket. Keys match
        /// without regard to case, so "Bar" and "bar" share a ticket.
        /// </summary>
        void PrintWaitingBillFast(object itemsList)
        {
            if (itemsList == null)
            {
                MessageBox.Show(Loc.T("Msg.Cashier.NothingToPrint"));
                return;
            }

            var items = itemsList as System.Collections.Generic.IEnumerable<BillItem>;
            if (items == null || !items.Any())
            {
                MessageBox.Show(Loc.T("Msg.Cashier.NoItemsToPrint"));
                return;
            }

            insertAutoID();

            string pWaiterTypeByReal = Type == OrderTypes.Delivery ? Loc.P("Print.Receipt.Delivery") : Type == OrderTypes.InPlace ? Loc.PF("Print.Kitchen.TableNo", tableID) : Loc.P("Print.Receipt.Takeaway");
            string customerName = CurrentBill?.Customer?.Name;
            string pWaitingReason = Notes?.Text ?? "";

            var byPrinter = new System.Collections.Generic.Dictionary<string,
                System.Collections.Generic.List<BillItem>>(System.StringComparer.OrdinalIgnoreCase);
            var unrouted = new System.Collections.Generic.List<BillItem>();

            foreach (BillItem bi in items)
            {
                var keys = PrinterRouting.ResolveForBillItem(bi);
                if (keys.Count == 0)
                {
                    unrouted.Add(bi);
                    continue;
                }
                foreach (string key in keys)
                {
                    if (!byPrinter.TryGetValue(key, out var list))
                    {
                        list = new System.Collections.Generic.List<BillItem>();
                        byPrinter[key] = list;
                    }
                    list.Add(bi);
                }
            }

            // Delivery and other orders read their default copy counts from separate config
            // values.
            int defaultCopies = Type == OrderTypes.Delivery
                ? System.Convert.ToInt32(My.Config.Count_AddWating_Delivery_Bill)
                : System.Convert.ToInt32(My.Config.Count_AddWating_Bill);

            // If the misroute warning is declined, skip printing and clear the notes.
            if (!PrinterRouting.WarnOnceIfMisrouted(unrouted, byPrinter.Keys))
            {
                Notes.Text = "";
                return;
            }

            foreach (var route in byPrinter)
            {
                // Each routed printer can override the default copy count, while the fallback
                // ticket always uses the default.
                int copies = PrinterRouting.CopiesFor(route.Key, defaultCopies);
                KitchenBillPrinter waiting_Bill_user = new KitchenBillPrinter(route.Value,
                    CurrentBill, route.Key, pWaiterTypeByReal, pWaitingReason);
                waiting_Bill_user.Print(copies);
            }

            if (unrouted.Count > 0)
            {
                KitchenBillPrinter waiting_Bill_user = new KitchenBillPrinter(unrouted,
                    CurrentBill, "مطبخ", pWaiterTypeByReal, pWaitingReason);
                waiting_Bill_user.Print(defaultCopies);
            }
            Notes.Text = "";
        }
        protected override void OnClosing(CancelEventArgs e)
        {
            // Closing with items in the cart asks whether to save. Yes runs the full checkout; No
            // cancels the close. An empty cart closes without asking.
            if (CurrentBill != null && CurrentBill.BillItems.Count != 0)
            {
                if (MessageBox.Show(Loc.T("Msg.SalesCNewDesV3.UnsavedItemsOnClose"), Loc.T("Common.Save"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    SaveBill(null, null);
                else
                    e.Cancel = true;
            }
            // The timer is stopped and its handler removed only when the window is really closing.
            if (!e.Cancel && countdownTimer != null)
            {
                try { countdownTimer.Stop(); countdownTimer.Tick -= CountdownTimer_Tick; } catch { }
            }
            base.OnClosing(e);
        }
        private void StoresComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Picking a store records its ID and rebuilds the product view from every menu with a
            // nonzero ID, read fresh from the database, with Products_Filter applied.
            Store s = StoresComboBox.SelectedItem as Store;
            if (s != null)
            {
                Store_ID = s.ID;
                Products_Data = My.Entities.Menus.Where(x => x.ID != 0).ToList();
                MyProductsCollection = new ListCollectionView(Products_Data);
                MyProductsCollection.Filter = Products_Filter;
                Products.ItemsSource = MyProductsCollection;
            }
        }
        private void Filtertxt_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter looks the barcode up only among entities already loaded into the context. In
            // name mode it selects the first store and only clears the box on a match. Otherwise
            // it selects the second store, adds the matching non-deleted menu to the cart and
            // refreshes the total.
            var tx = sender as TextBox;
            if (tx != null && e.Key == Keys.Return)
            {
                if (Byname.IsChecked.GetValueOrDefault())
                {
                    StoresComboBox.ItemsSource = MyStoresCollection;
                    StoresComboBox.SelectedIndex = 0;
                    var fst = My.Entities.Stores_Products.Local.FirstOrDefault(x => x.Product != null && x.Product.Barcode == tx.Text && x.Store.ID == (StoresComboBox.SelectedItem as Store)?.ID);
                    if (fst != null)
                    {
                        Filtertxt.Clear();
                        return;
                    }
                }
                else
                {
                    StoresComboBox.SelectedIndex = 1;
                    var fst = My.Entities.Menus.Local.FirstOrDefault(x => x.Name != null && x.Barcode == tx.Text && !x.Deleted);
                    if (fst != null)
                    {
                        DoMoveToCart(fst, fst.ID);
                        Filtertxt.Clear();
                        decimal s = CurrentBill.BillItems.Sum(q => q.Total);
                        Txt_Total.Text = s.ToString("F2");
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Switches to name mode with a fixed filter string, then pulls that value into the text
        /// box through its binding.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Byname.IsChecked = true;
            ProductsFilterString = "سيارة";
            Filtertxt.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
        }
    }
}
