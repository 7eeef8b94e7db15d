/*
 * A WPF window for building and saving supplier purchase invoices. The user picks a supplier and a
 * store, finds products through the filter box, the product grid or a barcode (including
 * weight-scale barcodes), and builds a cart of BillItemSuplier lines on CurrentBill. SaveBill
 * checks the discount and payment input, adds payment records, lowers the supplier wallet by the
 * remaining amount, raises stock and overwrites product costs, queues product logs and saves
 * everything through the shared My.Entities context in one call. If that save fails,
 * RollbackFailedPurchaseSave reverses the in-memory changes. If it succeeds, a day-journal entry
 * is written, the invoice can be printed, and NewBill starts a fresh bill.
 */
using Microsoft.Reporting.WinForms;
using QuateFen;
using QuateFen.Helper;
using QuateFen.Helper.Models;
using QuateFen.HelperModels;
using QuateFen.Model;
using QuateFen.Model.Helper;
using QuateFen.Reports;
using QuateFen.Windows.Groups;
using QuateFen.Windows.Items;
using QuateFen.Windows.Suppliers;
using QuateFen.Windows.Units;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace QuateFen.Windows.Purchases
{
    public partial class PurchasesNew : Window
    {
        /// <summary>
        /// Registers CurrentBill as a dependency property with a null default. The CurrentBill
        /// wrapper reads and writes through this object, and SalesWinElement_Closing removes this
        /// same object from the framework's static registries by reflection.
        /// </summary>
        public static readonly DependencyProperty CurrentBillProperty = DependencyProperty.Register(nameof(CurrentBill), typeof(BillSuplier), typeof(PurchasesNew), new PropertyMetadata(null));

        public PurchasesNew _sales;

        /// <summary>
        /// Default collection view over the locally loaded stores. Load assigns it as the
        /// StoresComboBox item source.
        /// </summary>
        public ICollectionView MyStoresCollection { get; set; }
        /// <summary>
        /// Set by NewBill to the IsCompleteBill value of a bill passed in for editing. A freshly
        /// created bill sets it to false.
        /// </summary>
        public bool WasCurrentBillComplete { get; set; }

        /// <summary>
        /// Makes CurrentBill either an existing bill to edit (oldBill given, Edit becomes true) or
        /// a brand-new empty bill on the current shift (Edit becomes false). It then rebinds the
        /// window to it. SaveBill, AbortBill and Load call it, so every path that replaces the bill
        /// goes through here.
        /// </summary>
        public void NewBill(BillSuplier oldBill = null)
        {
            // A bill loaded or created here never starts in the returned state.
            isCurrentBillReturned = false;
            if (oldBill != null)
            {
                // Unhooks the bill being replaced before hooking the incoming one. Otherwise
                // removals on an old bill's item collection would still run
                // Sales_CollectionChanged.
                if (CurrentBill != null)
                    (CurrentBill.BillItemSupliers as NotifyCollectionBase<BillItemSuplier>).CollectionChanged -= Sales_CollectionChanged;
                WasCurrentBillComplete = oldBill.IsCompleteBill;
                CurrentBill = oldBill;
                // An edited bill is moved onto the shift that is open now.
                CurrentBill.Shift = My.CurrentShift;
                (CurrentBill.BillItemSupliers as NotifyCollectionBase<BillItemSuplier>).CollectionChanged += Sales_CollectionChanged;
                Edit = true;
                DebtorNames.SelectedItem = oldBill.Supplier;
            }
            else
            {
                // The relative index is one past the shift's sold-bill count. For example, a shift
                // with 4 sold bills gives RelativeIndex 5.
                CurrentBill = new BillSuplier()
                {
                    Shift = My.CurrentShift,
                    RelativeIndex = My.CurrentShift.SoldBills.Count + 1
                };

                WasCurrentBillComplete = false;
                // Copies whatever supplier the combo shows at this moment. This is null if nothing
                // is selected yet.
                CurrentBill.Supplier = DebtorNames.SelectedItem as Supplier;
                Edit = false;
            }
            // Resetting DataContext makes every binding in the window follow the new bill instead
            // of the old one.
            this.DataContext = CurrentBill;
            // MyProductsCollection is only created in StoresComboBox_SelectionChanged, so it is
            // null until a store has been selected. Hence the null-conditional refresh.
            MyProductsCollection?.Refresh();
        }

        /// <summary>
        /// Acts only on Remove actions whose sender is the current bill and that carry old items.
        /// Each removed line hands its amount back to its store connector and is then zeroed.
        /// </summary>
        private void Sales_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BillSuplier bill = sender as BillSuplier;
            {
                if (bill != null && bill == CurrentBill && e.OldItems != null && e.Action == NotifyCollectionChangedAction.Remove)
                {
                    foreach (BillItemSuplier item in e.OldItems)
                    {
                        // Example: a connector holding 10 with a removed line of 3 goes to 13, and
                        // the line's amount becomes 0.
                        item.SelectedConnector.Amount += item.Amount;
                        item.Amount = 0;
                    }
                }
            }
        }
        /// <summary>
        /// Refresh makes the view re-run Products_Filter over every row. A null view is ignored.
        /// </summary>
        private void FilterCollection(ICollectionView collection)
        { collection?.Refresh(); }
        public ICollectionView MyProductsCollection { get; set; }

        string _productsFilterString;
        /// <summary>
        /// View filter for the product grid. Only Store_Product_Connector rows can pass. With an
        /// empty filter string all of them pass. Otherwise the checked search mode decides which
        /// product text must contain the filter, compared case-insensitively.
        /// </summary>
        public bool Products_Filter(object obj)
        {
            if (obj is Store_Product_Connector __conn)
            {
                Product x = __conn.Product;
                if (!string.IsNullOrEmpty(ProductsFilterString))
                {
                    if (Byid.IsChecked == true)
                    {
                        // ID mode matches against "barcode id". For example, barcode "ABC" with ID
                        // 7 gives "abc 7", so a filter of "c 7" keeps the row.
                        if (!$"{x.Barcode} {x.ID}".ToLower().Contains(ProductsFilterString.ToLower()))
                            return false;
                    }
                    else if (Byname.IsChecked == true)
                    {
                        // Name mode matches against name plus brand. A product whose name is blank
                        // or whitespace is never rejected here, and the brand mode below does the
                        // same.
                        if (!string.IsNullOrWhiteSpace(x.Name) && !((x.Name + " " + x.Marka).ToLower().Contains(ProductsFilterString.ToLower())))
                            return false;
                    }
                    else if (Color.IsChecked == true)
                    {
                        if (!string.IsNullOrWhiteSpace(x.Name) && !((x.Marka ?? "").ToLower().Contains(ProductsFilterString.ToLower())))
                            return false;
                    }
                }
                // Also reached when no mode is checked, so an unmatched filter string then keeps
                // every row.
                return true;
            }

            // Rows of any other type are hidden.
            return false;
        }
        /// <summary>
        /// Each assignment immediately re-filters the product grid, so typing into a box bound to
        /// this property filters as the user types.
        /// </summary>
        public string ProductsFilterString
        {
            get { return _productsFilterString; }
            set
            {
                _productsFilterString = value;
                FilterCollection(MyProductsCollection);
            }
        }
        /// <summary>
        /// Handles the search-mode radio buttons. It unchecks the modes other than the one clicked,
        /// then re-applies the filter, but only when there is filter text to apply.
        /// </summary>
        private void SearchMode_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton __sen = (RadioButton)sender;
            if (__sen != null)
            {
                if (__sen.Name == "Byname")
                {
                    if (Byid != null && Color != null)
                        Byid.IsChecked = false;
                    Color.IsChecked = false;
                }
                else
                {
                    if (Byname != null)
                        Byname.IsChecked = false;
                }

                // With an empty filter every row already passes, so a refresh would change
                // nothing.
                if (!string.IsNullOrEmpty(ProductsFilterString))
                    FilterCollection(MyProductsCollection);
            }

        }

        public BillSuplier CurrentBill
        {
            get { return (BillSuplier)GetValue(CurrentBillProperty); }
            set { SetValue(CurrentBillProperty, value); }
        }
        /// <summary>
        /// Adds a store connector to the cart, or raises its amount when the bill already has a
        /// line for that connector. A supplier must be selected first. The amount defaults to 1,
        /// and the scale-barcode path passes a weight instead.
        /// </summary>
        private void DoMoveToCart(Store_Product_Connector __connector, int ConnectorID, decimal amount = 1)
        {
            if (!(DebtorNames.SelectedItem is Supplier _c)) { MessageBox.Show(Loc.T("Msg.PurchasesNew.SelectSupplier")); return; }
            {

                var connector = __connector;

                if (connector != null)
                {
                    var product = connector.Product;
                    var store = connector.Store;
                    // check if item is in bill
                    var item = CurrentBill.BillItemSupliers.FirstOrDefault(x => x.SelectedConnector.ID == connector.ID);
                    // Matching is by connector ID. The same product in another store would become
                    // a separate line.
                    if (item != null)
                    {
                        item.Amount += amount;
                    }
                    else
                    {
                        // A new line starts with the product's discount and name copied in, and
                        // links back to the current bill.
                        var billItem = new BillItemSuplier
                        {
                            Amount = amount,
                            OwnerBill = CurrentBill,
                            SelectedConnector = connector,
                            Discount = product.Discount,
                            xElmo3tr = product.Name
                        };

                        // The line price starts at the product's current cost (FullExport).
                        // ApplyPurchaseToStock later writes the line price back as the product's
                        // new cost.
                        billItem.Price = product.FullExport;
                        // The store name comes from the combo's text, while the store ID comes
                        // from the logged-in account, not from the selected store.
                        billItem.NameStore = StoresComboBox.Text;
                        billItem.ID_Store = My.Account.ID_Store;
                        billItem.ID = product.ID;
                        CurrentBill.BillItemSupliers.Add(billItem);
                        // Total and cart refresh happen only in the new-line branch. A raised
                        // amount on an existing line leaves Txt_Total as it was.
                        decimal total = CurrentBill.BillItemSupliers.Sum(q => q.Total);
                        Txt_Total.Text = total.ToString("F2");
                        RefreshCart();
                    }

                }
            }
        }

        /// <summary>
        /// Moves the selected product-grid row to the cart. It refuses a product already present by
        /// product ID across all cart lines, so double-click or Enter can never raise an existing
        /// line's amount, while the barcode path through DoMoveToCart can. sender and e are unused,
        /// which lets other handlers call it with nulls.
        /// </summary>
        private void MoveToCart(object sender, MouseButtonEventArgs e)
        {
            var x = Products.SelectedItem as Store_Product_Connector;
            if (x != null)
            {
                foreach (var item in CartProducts.ItemsSource)
                {
                    var prod = item as BillItemSuplier;

                    // Assumes every cart line has a connector with a product. Cart lines are
                    // created by DoMoveToCart, which always sets both.
                    if (x.Product.ID == prod.SelectedConnector.Product.ID)
                    {
                        MessageBox.Show(Loc.T("Msg.Purchases.ItemAlreadyInCart"));
                        return;
                    }

                }
                DoMoveToCart(x, x.ID);
            }
        }

        /// <summary>
        /// Lets Enter in the product grid act like a double-click. Other keys are ignored.
        /// </summary>
        private void MoveToCartByEnter(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return) return;
            MoveToCart(null, null);
        }

        /// <summary>
        /// Double-click on a cart cell. On the price column it opens a price dialog, and on the
        /// quantity column it switches the grid into edit mode so CartProducts_CellEditEnding can
        /// validate the typed quantity. Both paths then recompute the displayed total.
        /// </summary>
        private void Cart_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var x = sender as DataGrid;

            if (x != null)
            {
                var detail = x.CurrentCell;
                BillItemSuplier product = detail.Item as BillItemSuplier;

                if (product != null)
                {
                    // DisplayIndex is the column's on-screen position, so reordering grid columns
                    // changes which column opens which editor.
                    if (detail.Column.DisplayIndex == 4)
                    {

                        EditPriceP __n = new EditPriceP(1);
                        __n.AmountTxt.Text = product.Price.ToString();
                        if (__n.ShowDialog() == true)
                        {
                            // Negative entries are clamped. For example, -5 becomes 0 before the
                            // cost comparison.
                            decimal p = Math.Max(__n.Amount, 0);
                            // A price below the product's current cost needs a Yes. Answering No
                            // leaves the price unchanged and skips the total update.
                            if (p < product.SelectedConnector.Product.FullExport)
                            {
                                if (MessageBox.Show(Loc.F("Msg.PurchasesNew.PriceBelowWholesale", new object[] { __n.Amount }), Loc.T("Msg.Common.Caution"), MessageBoxButton.YesNo) == MessageBoxResult.No)
                                    return;
                            }
                            product.Price = p;
                        }
                    }
                    else if (detail.Column.DisplayIndex == 6)
                    {
                        // Lifts read-only on the grid and on the quantity column, then starts
                        // editing the selected row's quantity cell.
                        CartProducts.IsReadOnly = false;
                        CartProducts.Columns[6].IsReadOnly = false;
                        CartProducts.IsReadOnly = false;
                        CartProducts.CurrentCell = new DataGridCellInfo(CartProducts.SelectedItem, CartProducts.Columns[6]);
                        CartProducts.BeginEdit();
                    }

                    decimal total2 = CurrentBill.BillItemSupliers.Sum(q => q.Total);
                    Txt_Total.Text = total2.ToString("F2");
                }
            }
        }

        /// <summary>
        /// Builds one Product_Log per cart line with the line's price and quantity and adds each to
        /// the context without saving. They are saved together with the bill in SaveBill. The
        /// returned list lets RollbackFailedPurchaseSave detach exactly these entries if that save
        /// fails.
        /// </summary>
        private List<Product_Log> InsertPRoductLog()
        {
            List<Product_Log> added = new List<Product_Log>();
            foreach (var item in CurrentBill.BillItemSupliers)
            {
                Product_Log pl = new Product_Log
                {
                    Barcode = item.SelectedConnector.Product.Barcode,
                    Name = item.SelectedConnector.Product.Name,
                    ProID = item.SelectedConnector.Product.ID,
                    DateAdd = DateTime.Now,
                    Marka = item.SelectedConnector.Product.Marka,
                    Price = item.Price,
                    PriceCash = item.SelectedConnector.Product.PriceCash,
                    QTY = item.Amount,
                    SanedType = "مشتريات",
                    Product = item.SelectedConnector.Product,
                    Store = item.SelectedConnector.Store,
                    Shift = My.CurrentShift

                };
                // Issuer is left null when no account is logged in.
                pl.Issuer_Username = My.Account?.Username;
                My.Entities.Product_Log.Add(pl);
                added.Add(pl);

            }
            return added;
        }

        /// <summary>
        /// What ApplyPurchaseToStock changed for one line, kept so RollbackFailedPurchaseSave can
        /// reverse it: the connector, the quantity added, and the product's previous cost and date.
        /// </summary>
        private class PurchaseStockUndo
        {
            public Store_Product_Connector Connector { get; set; }
            public decimal Added { get; set; }
            public decimal OldCost { get; set; }
            public DateTime OldDateAdd { get; set; }
        }

        /// <summary>
        /// Adds each cart line's quantity to its store connector and makes the line price the
        /// product's new cost and date. It records an undo entry per line before changing anything.
        /// All products in one call share a single timestamp.
        /// </summary>
        private List<PurchaseStockUndo> ApplyPurchaseToStock()
        {
            var undo = new List<PurchaseStockUndo>();
            var purchaseTime = DateTime.Now;
            foreach (var item in CurrentBill.BillItemSupliers)
            {
                var connector = item.SelectedConnector;
                // Lines without a connector get no undo entry, so a rollback never touches them.
                if (connector == null) continue;
                var product = connector.Product;
                undo.Add(new PurchaseStockUndo
                {
                    Connector = connector,
                    Added = item.Amount,
                    OldCost = product == null ? 0 : product.FullExport,
                    OldDateAdd = product == null ? purchaseTime : product.DateAdd
                });
                // Example: a connector at 10 receiving a line of 4 becomes 14. A rollback then
                // subtracts the recorded 4 to return it to 10.
                connector.Amount += item.Amount;
                if (product != null)
                {
                    // The last line for a product wins if it appears in several lines.
                    product.FullExport = item.Price;
                    product.DateAdd = purchaseTime;
                }
            }
            return undo;
        }

        /// <summary>
        /// Reverses SaveBill's in-memory work after a failed save. It restores stock, costs and
        /// dates, restores the supplier wallet, detaches the queued logs and payments, and detaches
        /// the bill and its lines. It then rebuilds the bill's links so the cart stays on screen
        /// for another attempt.
        /// </summary>
        private void RollbackFailedPurchaseSave(Supplier supplier, decimal walletBefore,
            List<PurchaseStockUndo> undo, List<Product_Log> addedLogs)
        {
            foreach (var u in undo)
            {
                u.Connector.Amount -= u.Added;
                if (u.Connector.Product != null)
                {
                    u.Connector.Product.FullExport = u.OldCost;
                    u.Connector.Product.DateAdd = u.OldDateAdd;
                }
            }
            // Puts back the exact wallet value captured before the purchase instead of re-adding
            // an amount.
            if (supplier != null) supplier.CurrentWallet = walletBefore;
            foreach (var pl in addedLogs)
            {
                // Detaching keeps these logs out of the next SaveChanges. Each detach failure is
                // ignored so the remaining entries are still processed.
                try { My.Entities.Entry(pl).State = EntityState.Detached; } catch (Exception) { }
            }
            // Iterates a ToList copy because payments are removed from the live collection inside
            // the loop.
            foreach (var p in CurrentBill.PaymentSupliers.ToList())
            {
                CurrentBill.PaymentSupliers.Remove(p);
                try { My.Entities.Entry(p).State = EntityState.Detached; } catch (Exception) { }
            }
            // Lines, their connectors, the shift and the supplier are captured before anything is
            // detached. The loop below then reassigns them to the bill and its lines, whatever
            // detaching did to those links.
            var itemsSnapshot = CurrentBill.BillItemSupliers.ToList();
            var connsSnapshot = itemsSnapshot.Select(l => l.SelectedConnector).ToList();
            var oldShift = CurrentBill.Shift;
            var oldSupplier = CurrentBill.Supplier;
            foreach (var it in itemsSnapshot)
            {
                try { My.Entities.Entry(it).State = EntityState.Detached; } catch (Exception) { }
            }
            // The bill itself is detached last, after its lines.
            try { My.Entities.Entry(CurrentBill).State = EntityState.Detached; } catch (Exception) { }
            CurrentBill.Shift = oldShift;
            CurrentBill.Supplier = oldSupplier;
            // Each line gets its own connector back by index and is re-added to the bill only if
            // it is missing, so no line is duplicated.
            for (int i = 0; i < itemsSnapshot.Count; i++)
            {
                itemsSnapshot[i].SelectedConnector = connsSnapshot[i];
                itemsSnapshot[i].OwnerBill = CurrentBill;
                if (!CurrentBill.BillItemSupliers.Contains(itemsSnapshot[i]))
                    CurrentBill.BillItemSupliers.Add(itemsSnapshot[i]);
            }
            // Rebinds the grid and shows the recomputed total of the restored lines.
            RefreshCart();
            Txt_Total.Text = CurrentBill.BillItemSupliers.Sum(q => q.Total).ToString("F2");
        }

        /// <summary>
        /// Formats a quantity with up to five decimals and no trailing zeros, using the invariant
        /// culture. For example, 2.50000 gives "2.5" and 3 gives "3".
        /// </summary>
        private static string QtyText(decimal amount) =>
            amount.ToString("0.#####", System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// True while CurrentBill is an existing bill opened for editing. SaveBill skips the
        /// payment and time setup for such bills.
        /// </summary>
        bool Edit = false;
        /// <summary>
        /// Writes and saves the day-journal entry for a cash purchase, with Paid equal to the full
        /// bill total. It runs only after the bill save succeeded, so CurrentBill.ID is read from
        /// the stored bill.
        /// </summary>
        private void insertDaftarToDat()
        {
            DateTime date = DateTime.Now;
            DaftarToDay daftarToDay = new DaftarToDay
            {
                Bill_ID = CurrentBill.ID,
                Type_Sand = "فاتورة مشتريات",
                Amount = CurrentBill.TotalPrice,
                Paid = CurrentBill.TotalPrice,
                Profit = 0,
                Description = "فاتورة مشتريات نقدي",
                NameX = DebtorNames.Text,
                XCode = CurrentBill.Supplier.CodeSup.ToString(),
                Time = date,
                Issuer = My.Account,
                Shift = My.CurrentShift,
                NameStore = My.CurrentShift.Name_Store,
                ID_Store = My.Account.ID_Store
            };
            My.Entities.DaftarToDays.Add(daftarToDay);
            // This save is separate from the bill's save. A failure here is reported by the
            // helper's message box and does not undo the bill.
            My.Entities.TrySaveChangesWithMessageBox("حفظ قيد فاتورة المشتريات");
        }

        /// <summary>
        /// Credit-purchase version of the journal entry. Paid is the down payment typed in the
        /// form, or 0 when that text does not parse, and the name is taken from the bill's supplier
        /// rather than the combo text.
        /// </summary>
        private void insertDaftarToDatAgel()
        {
            decimal.TryParse(InitialPaymentHolder.Text, out decimal _initialPayment);

            DateTime date = DateTime.Now;
            DaftarToDay daftarToDay = new DaftarToDay
            {
                Bill_ID = CurrentBill.ID,
                Type_Sand = "فاتورة مشتريات",
                Amount = CurrentBill.TotalPrice,
                Profit = 0,
                Paid = _initialPayment,
                Description = "فاتورة مشتريات اجل",
                NameX = CurrentBill.Supplier.Name.ToString(),
                XCode = CurrentBill.Supplier.CodeSup.ToString(),
                Time = date,
                Issuer = My.Account,
                Shift = My.CurrentShift,
                NameStore = My.CurrentShift.Name_Store,
                ID_Store = My.Account.ID_Store
            };
            if (ch_NotP.IsChecked == true)
            {
                DateTime.TryParse(dt_DateP.Text, out DateTime _dp);
            }
            My.Entities.DaftarToDays.Add(daftarToDay);

            My.Entities.TrySaveChangesWithMessageBox("حفظ قيد فاتورة المشتريات");
        }

        /// <summary>
        /// Save button handler. It confirms with the user, validates supplier, cart and discount,
        /// and converts the discount to a percent. For new credit or installment bills it validates
        /// the down payment and reminder date. It then sets payments, bill type, order type and
        /// store, and applies wallet, stock and logs. Everything is saved in one call. A failed
        /// save is rolled back; a successful one leads to the journal entry, printing and a fresh
        /// bill.
        /// </summary>
        private void SaveBill(object sender, RoutedEventArgs e)
        {
            if (MessageBoxResult.Yes != MessageBox.Show(Loc.T("Msg.Purchases.ConfirmSaveInvoice"), Loc.T("Common.Warning"), MessageBoxButton.YesNo, MessageBoxImage.Question))
                return;

            Supplier _supplier = DebtorNames.SelectedItem as Supplier;
            if (_supplier == null)
            {
                MessageBox.Show(Loc.T("Msg.Items.SelectSupplier2"), Loc.T("Msg.Suppliers.SuppliersCompaniesTitle"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // A credit invoice is refused when the selected supplier's ID is 1.
            if (postpayRadio.IsChecked == true && _supplier.ID == 1)
            {
                MessageBox.Show(Loc.T("Msg.Purchases.CreditInvoiceNeedsNamedSupplier"), Loc.T("Msg.Suppliers.SuppliersCompaniesTitle"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            else if (CurrentBill.BillItemSupliers.Count == 0)
            {
                MessageBox.Show(Loc.T("Msg.Purchases.CartEmpty"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            decimal? initialPayment = null;

            decimal currentBillTotal = CurrentBill.TotalPrice;
            {
                // An empty discount field is written back as "0", so no discount is valid.
                if (DiscountValue.Text == "")
                    DiscountValue.Text = "0";

                if (!decimal.TryParse(DiscountValue.Text, out decimal __disc))
                {
                    MessageBox.Show(Loc.T("Msg.Purchases.InvalidDiscount"), Loc.T("Msg.Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                decimal totalAmount2 = CurrentBill.BillItemSupliers.Sum(q => q.Total);
                // Percent mode allows 0 to 100. Amount mode allows 0 up to the sum of line totals.
                if (ByPound.IsChecked.Value == false)
                {
                    if (__disc < 0 || __disc > 100)
                    {
                        MessageBox.Show(Loc.T("Msg.PurchasesNew.DiscountRangePercent"), Loc.T("Msg.Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                }
                else
                {
                    if (__disc < 0 || __disc > totalAmount2)
                    {
                        MessageBox.Show(Loc.F("Msg.PurchasesNew.DiscountRangeTotal", new object[] { totalAmount2.ToString("0.##") }), Loc.T("Msg.Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                }
                // Amount mode is stored as a percent of the line total. For example, 20 off a
                // total of 200 stores 20 * 100 / 200 = 10. A zero total stores 0 to avoid dividing
                // by zero.
                if (ByPound.IsChecked.Value)
                    //Pound
                    CurrentBill.Discount = (totalAmount2 == 0) ? 0 : (__disc * 100) / totalAmount2;
                else
                    //Percent
                    CurrentBill.Discount = __disc;

            }
            // Payment input is checked only for new bills. An edited bill keeps its existing
            // payments.
            if (!Edit)
            {
                if (postpayRadio.IsChecked == true || installmentRadio.IsChecked == true)
                {

                    // The down payment must parse and lie between 0 and the bill total. For
                    // example, with a total of 500, an entry of 600 is rejected and 0 is accepted.
                    if (!string.IsNullOrWhiteSpace(InitialPaymentHolder.Text) && decimal.TryParse(InitialPaymentHolder.Text, out decimal _payment))
                    {
                        if (_payment < 0 || _payment > CurrentBill.TotalPrice)
                        {
                            MessageBox.Show(Loc.F("Msg.PurchasesNew.DownPaymentRange", new object[] { CurrentBill.TotalPrice.ToString("0.##") }), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            return;
                        }
                        initialPayment = _payment;
                    }
                    else
                    {
                        // Whatever button is pressed on this message, the save stops.
                        MessageBox.Show(Loc.T("Msg.PurchasesNew.InvalidDownPayment"), "Warning", MessageBoxButton.YesNo);

                        return;
                    }



                    DateTime.TryParse(dt_DateP.Text, out DateTime __da);
                    // When the reminder option is checked, only an empty date text is refused. The
                    // parsed value is not checked.
                    if (ch_NotP.IsChecked.Value && dt_DateP.Text == "")
                    {
                        MessageBox.Show(Loc.T("Msg.Purchases.InvalidReminderDate"));
                        return;
                    }

                }
            }

            if (initialPayment.HasValue && CurrentBill.BillItemSupliers.Count == 0)
            {
                if (!Edit)
                {
                    MessageBox.Show(Loc.T("Msg.Purchases.CartEmpty"));
                    return;
                }
                else
                {
                    if (MessageBox.Show(Loc.T("Msg.PurchasesNew.DeleteEmptyBill"), Loc.T("Msg.PurchasesNew.EmptyCartTitle"), MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                        return;
                }
            }

            // An edited bill keeps its original time here.
            if (!Edit)
                CurrentBill.Time = DateTime.Now;
            CurrentBill.Supplier = DebtorNames.SelectedItem as Supplier;
            if (CurrentBill.BillItemSupliers.Count == 0)
                My.Entities.BillSupliers.Remove(CurrentBill);

            // initialPayment is only set in the credit and installment branch above. A new cash
            // bill therefore takes the else branch, which records one payment for the full total.
            if (!Edit)
            {
                if (initialPayment != null)
                {
                    var payment = new PaymentSuplier
                    {
                        Amount = initialPayment.Value,
                        PaidPill = CurrentBill,
                        Shift = My.CurrentShift,
                        Time = DateTime.Now
                    };
                    CurrentBill.PaymentSupliers.Add(payment);
                    // Bill type follows the checked payment radio. Each branch also stamps the
                    // account's store and the current time.
                    if (cashRadio.IsChecked == true)
                    {
                        CurrentBill.BillType = BillTypesSup.Cash;
                        CurrentBill.NameStore = My.Account.Name_Store;
                        CurrentBill.ID_Store = My.Account.ID_Store;
                        CurrentBill.Time = DateTime.Now;
                    }

                    if (postpayRadio.IsChecked == true)
                    {
                        CurrentBill.BillType = BillTypesSup.Postpay;
                        CurrentBill.NameStore = My.Account.Name_Store;
                        CurrentBill.ID_Store = My.Account.ID_Store;
                        CurrentBill.Time = DateTime.Now;
                    }

                    if (installmentRadio.IsChecked == true)
                    {
                        CurrentBill.BillType = BillTypesSup.Installment;
                        CurrentBill.NameStore = My.Account.Name_Store;
                        CurrentBill.ID_Store = My.Account.ID_Store;
                        CurrentBill.Time = DateTime.Now;
                    }

                    // Installment settings are taken only from fields that parse. A field that
                    // does not parse leaves the bill's value unchanged.
                    if (CurrentBill.BillType == BillTypesSup.Installment)
                    {
                        if (int.TryParse(InstallmentPeriodLengthHolder.Text, out int period))
                            CurrentBill.InstallmentPeriodLength = period;

                        if (int.TryParse(InstallmentPeriodsHolder.Text, out int periodsCount))
                            CurrentBill.InstallmentPeriods = periodsCount;

                        if (int.TryParse(ExtraInstallmentHolder.Text, out int increaseAmount))
                            CurrentBill.ExtraInstallment = increaseAmount;


                        if (InstallmentInitialDateHolder.SelectedDate is DateTime _date)
                            CurrentBill.InstallmentInitialDate = _date;
                    }
                }
                else
                {
                    CurrentBill.PaymentSupliers.Add(new PaymentSuplier
                    {
                        Amount = CurrentBill.TotalPrice,
                        PaidPill = CurrentBill,
                        Shift = My.CurrentShift,
                        Time = DateTime.Now
                    });
                }
            }


            // Order type follows the checked radio. Only delivery also sets the bill state to
            // preparing.
            if (takeawayRadio.IsChecked == true)
            {
                CurrentBill.OrderType = OrderTypesSup.Takeaway;
            }
            else if (inplaceRadio.IsChecked == true)
            {
                CurrentBill.OrderType = OrderTypesSup.InPlace;
            }
            else if (deliveryRadio.IsChecked == true)
            {
                CurrentBill.OrderType = OrderTypesSup.Delivery;
                CurrentBill.State = BillStateSup.Preparing;
                CurrentBill.Time = DateTime.Now;
            }

            CurrentBill.NameStore = My.Account.Name_Store;
            CurrentBill.ID_Store = My.Account.ID_Store;
            // New bills are stamped now. Edited bills keep the time they already have.
            CurrentBill.Time = Edit ? CurrentBill.Time : DateTime.Now;
            // Captured so RollbackFailedPurchaseSave can restore the exact previous wallet.
            decimal supplierWalletBeforeThisPurchase = _supplier.CurrentWallet;
            // The wallet drops by the unpaid part of the bill. For example, a wallet of 1000 with
            // 300 still owed becomes 700.
            _supplier.CurrentWallet -= CurrentBill.RemainingPrice;
            var stockUndo = ApplyPurchaseToStock();
            // Product logs are queued only for cash and postpay bills. For installment bills an
            // empty list is passed on, so rollback has nothing to detach.
            List<Product_Log> addedLogs = (cashRadio.IsChecked == true || postpayRadio.IsChecked == true)
                ? InsertPRoductLog() : new List<Product_Log>();
            My.Entities.BillSupliers.Add(CurrentBill);
            // TrySaveChangesWithMessageBox reports the failure to the user and returns false.
            if (!My.Entities.TrySaveChangesWithMessageBox("حفظ فاتورة المشتريات"))
            {
                // Any exception during rollback is swallowed. Either way the method returns with
                // the cart still loaded.
                try
                {
                    RollbackFailedPurchaseSave(_supplier, supplierWalletBeforeThisPurchase,
                        stockUndo, addedLogs);
                }
                catch (Exception) { }
                return;
            }
            #region Print
            // Journal entries are written only after the bill itself is saved.
            if (cashRadio.IsChecked == true)
                insertDaftarToDat();
            if (postpayRadio.IsChecked == true)
                insertDaftarToDatAgel();
            {
                // Printing happens before NewBill because both print methods read CurrentBill and
                // its supplier.
                if (printbill.IsChecked == true)
                    PrintBill8C(CurrentBill.BillItemSupliers);
                if (PrintA4.IsChecked == true)
                    PrintBillA4(CurrentBill.BillItemSupliers);

                NewBill();

                // Moving the supplier selection away and back raises DebtorNames_SelectionChanged,
                // which refreshes OldCustomerWallet from the wallet just reduced. For example,
                // index 2 of 3 jumps to (2 + 1) % 3 = 0 and then back to 2. With a single supplier
                // the index never changes.
                if (postpayRadio.IsChecked == true || installmentRadio.IsChecked == true)
                {
                    int _currentSelected = DebtorNames.SelectedIndex;
                    DebtorNames.SelectedIndex = (DebtorNames.SelectedIndex + 1) % DebtorNames.Items.Count;
                    DebtorNames.SelectedIndex = _currentSelected;
                }
                // The fresh bill has no lines, so this shows 0.00.
                decimal total1 = CurrentBill.BillItemSupliers.Sum(q => q.Total);
                Txt_Total.Text = total1.ToString("F2");
                Filtertxt.Focus();
                // Shows the selected supplier's updated balance through the shared balance
                // converter. It is empty when no supplier is selected.
                Wallet.Text = DebtorNames.SelectedItem is Supplier __s ?
                        Helper.BalanceDisplayConverter.Instance.Convert(__s.CurrentWalletRep, typeof(string), null, null) as string
                        : "";
                RefreshCart();
                DiscountValue.Text = "";
                this.DataContext = CurrentBill;
                InitialPaymentHolder.Text = "";
                // Replaces the grid source set by RefreshCart just above with an empty list. The
                // grid shows that empty list until the next RefreshCart.
                CartProducts.ItemsSource = new List<BillItem>();
                UpdatedItems = new List<SimpleProductChanges>();
                updatedProducts = new List<Store_Product_Connector>();
            }
            #endregion
        }

        /// <summary>
        /// Shared Checked handler that re-applies the product filter, but only when filter text
        /// exists.
        /// </summary>
        private void Checked(object sender, RoutedEventArgs e)
        {
            if (sender != null)
            {
                if (!string.IsNullOrEmpty(ProductsFilterString))
                    FilterCollection(MyProductsCollection);
            }
        }

        /// <summary>
        /// In edit mode the same bill object is passed back, so in-memory edits made to it stay.
        /// Otherwise a fresh bill is started.
        /// </summary>
        private void AbortBill(object sender, RoutedEventArgs e)
        { NewBill(Edit ? CurrentBill : null); }
        /// <summary>
        /// The store ID used before any store is selected. StoresComboBox_SelectionChanged
        /// overwrites it.
        /// </summary>
        public int Store_ID = 1;
        /// <summary>
        /// Connectors of the selected store, loaded from the database. They back
        /// MyProductsCollection.
        /// </summary>
        List<Store_Product_Connector> Products_Data;

        /// <summary>
        /// Opens the window for a new bill.
        /// </summary>
        public PurchasesNew() : this(null)
        {
        }

        /// <summary>
        /// Opens the window for a given bill, or a new one when null. Units and products are loaded
        /// into the context first, so the unit combo and later barcode lookups work on local data.
        /// Load then binds suppliers and stores and creates the bill.
        /// </summary>
        public PurchasesNew(BillSuplier _xbill)
        {
            InitializeComponent();
            xbill = _xbill;
            My.Entities.Units.Load();
            My.Entities.Products.Load();
            com_we7da.ItemsSource = My.Entities.Units.Local;
            com_we7da.DisplayMemberPath = "Type_Unit";
            Load();
            Keyboard.Focus(Filtertxt);
        }




        /// <summary>
        /// Binds language, stores and non-deleted suppliers, creates the bill through
        /// NewBill(xbill), and selects the first supplier. It is wrapped in Dispatcher.Invoke
        /// because SalesWinElement_Loaded runs it on a worker thread, and the controls may only be
        /// touched on the UI thread. Each run re-creates the bill from xbill and resets the
        /// supplier selection to index 0.
        /// </summary>
        private void Load()
        {
            this.Dispatcher.Invoke(() =>
            {
                Language = System.Windows.Markup.XmlLanguage.GetLanguage(My.MyLanguage);

                My.Entities.Suppliers.Load();
                MyStoresCollection = CollectionViewSource.GetDefaultView(My.Entities.Stores.Local);
                StoresComboBox.ItemsSource = MyStoresCollection;
                StoresComboBox.Text = "مخزن المنتجات";

                var suppliersView = CollectionViewSource.GetDefaultView(My.Entities.Suppliers.Local);
                // Suppliers flagged as deleted stay in the local set but are hidden from the
                // combo.
                suppliersView.Filter = o =>
                {
                    Supplier p = o as Supplier;
                    return p != null && !p.Deleted;
                };
                DebtorNames.ItemsSource = suppliersView;
                DebtorNames.DisplayMemberPath = "Name";

                // A null xbill starts a fresh bill.
                NewBill(xbill);
                Filtertxt.DataContext = this;

                DebtorNames.SelectedIndex = 0;
                SaveBillBtn.DataContext = My.Account;
                IsEnabled = true;
                // Brand buttons are built from the groups whose type equals the fixed
                // product-group label.
                MarkaViewers.ItemsSource = My.Entities.Groups.Where(x => x.Type_Group == "المنتجات").ToList();
            });
        }
        #region First tab

        /// <summary>
        /// The bill passed to the constructor. Each run of Load reopens it through NewBill.
        /// </summary>
        BillSuplier xbill = null;
        #endregion
        #region Second tab
        /// <summary>
        /// Reset to false by every NewBill call.
        /// </summary>
        bool isCurrentBillReturned = false;



        int? MaxIndex;

        #endregion
        #region Third tab

        List<BillItemSuplier> printedItems;
        #endregion
        #region Fourth Tab

        #endregion

        #region Return Bill

        List<WaitingBillItemSuplier> returneditems;
        WaitingBillSuplier ReturnedBill;
        #endregion
        /// <summary>
        /// Read by RefreshProducts in step with updatedProducts by index. SaveBill replaces both
        /// lists with empty ones after a successful save.
        /// </summary>
        List<SimpleProductChanges> UpdatedItems;


        /// <summary>
        /// Prints the A4 invoice for the given lines. It does nothing except show a message when no
        /// company profile exists. The discount is shown as a percent, or converted back to an
        /// amount in amount mode. The previous balance comes from OldCustomerWallet, captured when
        /// the supplier was selected.
        /// </summary>
        private void PrintBillA4(object _printeditems)
        {
            var profile = ProfileManagment.Load_My();
            if (profile == null)
            {
                System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Settings.SetupProfileFirst"), Loc.T("Msg.Common.Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }

            // Example: a bill total of 500 with a previous wallet of 200 gives 300.
            var totalremainAll = CurrentBill.TotalPrice - OldCustomerWallet.Wallet;

            var totalAmount2 = CurrentBill.BillItemSupliers.Sum(q => q.Total);
            #region Customer
            // Amount mode converts the stored percent back. For example, 10 percent of 200 shows
            // as 20, rounded to a whole number.
            string _dis = ByPound.IsChecked.Value == false ? CurrentBill.Discount.ToString() + " %" :
                Math.Round(CurrentBill.Discount / 100 * totalAmount2).ToString();
            #endregion

            #region REPORT
            // The report's slot names do not all match their values. Cmp_City holds the bill
            // total, TaxNum the bill ID, To_Address the username, To_Phone the discount text,
            // To_Email the supplier ID, and Installment the paid amount.
            ReportParameter[] __params =
            {
                new ReportParameter("Cmp_Name",profile.Name),
                new ReportParameter("ImagePath","file:///" +profile.ImagePath),
                new ReportParameter("Cmp_Address",profile.Address),
                new ReportParameter("Cmp_City",CurrentBill.TotalPrice.ToString("F1")),
                new ReportParameter("Cmp_Phone",profile.Phone),
                new ReportParameter("TaxNum",CurrentBill.ID.ToString()),
                new ReportParameter("Date",DateTime.Now.ToString()),
                new ReportParameter("BarCode"," "),
                new ReportParameter("To_Name",CurrentBill.Supplier.Name.ToString()),
                new ReportParameter("To_Address",My.Account.Username.ToString()),
                new ReportParameter("To_Phone",_dis),
                new ReportParameter("To_Email",CurrentBill.Supplier.ID.ToString()),
                new ReportParameter("Total",totalAmount2.ToString("F1")),
                new ReportParameter("TotalAfterDis",CurrentBill.TotalPrice.ToString("F1")),
                new ReportParameter("OldTotal",OldCustomerWallet.WalletRP),
                new ReportParameter("TotalAfterOld",totalremainAll.ToString("F1")),
                new ReportParameter("Installment",CurrentBill.PaidPrice.ToString("F1")),
                new ReportParameter("TotalRemaning",CurrentBill.Supplier.CurrentWalletRep),
                new ReportParameter("NameMandoub",CurrentBill.Supplier.Name.ToString())
        };

            // The report file name and the "Sales" dataset name must match the report definition.
            var _doc = new RDCLDirectPrint("PuNewVersionA4.rdlc", "Sales", _printeditems, __params);
            _doc.Print();
            #endregion
        }


        /// <summary>
        /// Prints the small-format purchase invoice. The title depends on whether postpay is
        /// checked. Paid and remaining amounts come from the bill, and the previous balance is
        /// shown as the negated wallet captured at supplier selection.
        /// </summary>
        private void PrintBill8C(object _printeditems)
        {
            var profile = ProfileManagment.Load_My();
            if (profile == null)
            {
                System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Settings.SetupProfileFirst"), Loc.T("Msg.Common.Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }

            // Computed the same way as in PrintBillA4.
            var totalremainAll = CurrentBill.TotalPrice - OldCustomerWallet.Wallet;
            decimal.TryParse(InitialPaymentHolder.Text, out decimal _initialPayment);
            var totalAmount2 = CurrentBill.BillItemSupliers.Sum(q => q.Total);

            #region Customer
            string _dis = ByPound.IsChecked.Value == false ? CurrentBill.Discount.ToString() + " %" :
                Math.Round(CurrentBill.Discount / 100 * totalAmount2).ToString();
            #endregion

            #region REPORT
            // Cmp_Phone carries the supplier's phone and To_Email the supplier code. RasedNow is
            // the supplier balance after this purchase, because SaveBill lowered the wallet before
            // printing.
            ReportParameter[] __params =
            {

                new ReportParameter("Title",postpayRadio.IsChecked == true ? Loc.P("Print.Title.PurchaseInvoiceCredit") : Loc.P("Print.Title.PurchaseInvoiceCash")),
                new ReportParameter("Cmp_Name",profile.Name),
                new ReportParameter("ImagePath","file:///" +profile.ImagePath),
                new ReportParameter("Cmp_Address",profile.Address),
                new ReportParameter("Cmp_City",CurrentBill.TotalPrice.ToString("F1")),
                new ReportParameter("Cmp_Phone",CurrentBill.Supplier.Numper_Phone.ToString()),
                new ReportParameter("TaxNum",CurrentBill.ID.ToString()),
                new ReportParameter("Date",DateTime.Now.ToString()),
                new ReportParameter("BarCode"," "),
                new ReportParameter("To_Name",CurrentBill.Supplier.Name.ToString()),
                new ReportParameter("To_Address",My.Account.Username.ToString()),
                new ReportParameter("To_Phone",_dis),
                new ReportParameter("To_Email",CurrentBill.Supplier.CodeSup.ToString()),
                new ReportParameter("Paid",CurrentBill.PaidPrice.ToString("F1")),
                new ReportParameter("Remain",(CurrentBill.TotalPrice - CurrentBill.PaidPrice).ToString("F1")),
                new ReportParameter("TotalAfterDis",CurrentBill.TotalPrice.ToString("F1")),
                new ReportParameter("Total",totalAmount2.ToString("F1")),
                new ReportParameter("Footer",""),
                new ReportParameter("OldTotal",(OldCustomerWallet.Wallet  * -1 ).ToString("F2")),
                new ReportParameter("RasedNow",CurrentBill.Supplier.CurrentWalletRep),
        };

            // The report file name and the "Sales" dataset name must match the report definition.
            var _doc = new RDCLDirectPrint("PuchasesBill.rdlc", "Sales", _printeditems, __params);
            _doc.Print();
            #endregion
        }


        /// <summary>
        /// The selected supplier's wallet at the time of selection, with a zero wallet before any
        /// selection. Because it is refreshed only on selection change, the print methods see the
        /// balance from before the current purchase.
        /// </summary>
        private CustomerWallet OldCustomerWallet = new CustomerWallet() { Wallet = 0, WalletRP = "" };
        /// <summary>
        /// Paired with UpdatedItems by index in RefreshProducts and cleared after each successful
        /// save.
        /// </summary>
        private List<Store_Product_Connector> updatedProducts = new List<Store_Product_Connector>();
        /// <summary>
        /// Opens the supplier dialog. When it does not return true, the combo jumps to the last
        /// supplier in the local set.
        /// </summary>
        private void AddNewDebtor(object sender, RoutedEventArgs e)
        {
            var supplierWindow = new A_Sup();
            if (supplierWindow.ShowDialog() != true)
            {
                DebtorNames.SelectedItem = My.Entities.Suppliers.Local.LastOrDefault();
            }

        }

        /// <summary>
        /// Asks before closing when the bill still has cart lines. Answering anything but Yes
        /// cancels the close.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (CurrentBill != null)
                if (CurrentBill.BillItemSupliers.Count > 0)
                    if (MessageBox.Show(Loc.T("Msg.Purchases.UnsavedItemsConfirmExit"), Loc.T("Common.Warning"), MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                        e.Cancel = true;
            base.OnClosing(e);
        }

        /// <summary>
        /// Loads the selected store's connectors from the database into Products_Data and wraps
        /// them in a new filtered view for the product grid. It reads the combo directly, so it can
        /// be called with null arguments.
        /// </summary>
        private void StoresComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var __s = StoresComboBox.SelectedItem;
            if (__s is Store store)
            {
                Store_ID = store.ID;
                // ToList also loads these connectors into the context's local set, which is what
                // the barcode lookups in Filtertxt_KeyDown search.
                Products_Data = My.Entities.Stores_Products.Where(x => x.Store.ID == store.ID).ToList();
                MyProductsCollection = new ListCollectionView(Products_Data)
                {
                    Filter = Products_Filter
                };
                Products.ItemsSource = MyProductsCollection;
            }
        }

        /// <summary>
        /// Enter in the filter box looks up a product by barcode among the loaded connectors of the
        /// selected store. The price-only checkboxes just show a price. Otherwise the product is
        /// added to the cart, with the scale weight in scale mode or a quantity of 1.
        /// </summary>
        private void Filtertxt_KeyDown(object sender, KeyEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb != null && e.Key == Key.Return)
            {
                if (MBarcode.IsChecked == true)
                {
                    WeightBarcodeInfo _scaleResult;
                    // Input that is too short or not numeric fails parsing, and the key press is
                    // ignored.
                    try { _scaleResult = new WeightBarcodeInfo(tb.Text); }
                    catch (FormatException) { return; }
                    catch (OverflowException) { return; }
                    // The product barcode is compared with the parsed integer as text, so stored
                    // barcodes must have no leading zeros. For example, "00123" in the scale code
                    // only matches a barcode stored as "123".
                    var _item = My.Entities.Stores_Products.Local.FirstOrDefault(x => x.Product?.Barcode == _scaleResult.Barcode.ToString() && x.Store.ID == (StoresComboBox.SelectedItem as Store)?.ID);
                    if (_item != null)
                    {
                        // The two price-only modes take priority over adding to the cart.
                        if (onlyShowPriceCash.IsChecked == true)
                        {
                            MessageBox.Show(Loc.F("Msg.PurchasesNew.WholesalePriceInfo", new object[] { _item.Product.Name, _item.Product.PriceCash }));
                        }
                        else if (OnlyShowPriceAgel.IsChecked == true)
                        {
                            MessageBox.Show(Loc.F("Msg.PurchasesNew.SalePriceInfo", new object[] { _item.Product.Name, _item.Product.Price }));
                        }
                        else
                            DoMoveToCart(_item, _item.ID, _scaleResult.Weight);
                        // The filter box is cleared only when a product was found. Unknown codes
                        // stay in the box.
                        Filtertxt.Clear();
                        return;

                    }
                }
                else
                {
                    // A plain barcode must equal the typed text exactly.
                    var _item = My.Entities.Stores_Products.Local.FirstOrDefault(x => x.Product?.Barcode == tb.Text && x.Store.ID == (StoresComboBox.SelectedItem as Store)?.ID);
                    if (_item != null)
                    {
                        if (onlyShowPriceCash.IsChecked == true)
                        {
                            MessageBox.Show(Loc.F("Msg.PurchasesNew.WholesalePriceInfo", new object[] { _item.Product.Name, _item.Product.PriceCash }));
                        }
                        else if (OnlyShowPriceAgel.IsChecked == true)
                        {
                            MessageBox.Show(Loc.F("Msg.PurchasesNew.SalePriceInfo", new object[] { _item.Product.Name, _item.Product.Price }));
                        }
                        else
                            DoMoveToCart(_item, _item.ID, 1);
                        Filtertxt.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Reloads groups before opening the group dialog owned by this window.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            My.Entities.Groups.Load();
            new AddGroups().ShowDialogOwned(this);
        }

        /// <summary>
        /// A brand button switches to name search and puts the button text into the filter box.
        /// Filtertxt_TextChanged then applies it.
        /// </summary>
        private void MarkaClicked(object sender, RoutedEventArgs e)
        {
            var x = sender as Button;
            if (x != null)
            {
                Byname.IsChecked = true;
                Filtertxt.Text = x.Content.ToString();
            }
        }

        /// <summary>
        /// Snapshots the newly selected supplier's wallet and its display text for the print
        /// methods. A null selection keeps the previous snapshot.
        /// </summary>
        private void DebtorNames_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Supplier _supp = DebtorNames.SelectedItem as Supplier;
            if (_supp == null)
                return;
            OldCustomerWallet = new CustomerWallet() { WalletRP = (DebtorNames.SelectedItem as Supplier).CurrentWalletRep, Wallet = (DebtorNames.SelectedItem as Supplier).CurrentWallet };
        }

        /// <summary>
        /// Reloads units before opening the unit dialog owned by this window.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            My.Entities.Units.Load();
            new AddUnits().ShowDialogOwned(this);
        }

        /// <summary>
        /// Validates a quantity typed into the quantity column. Unparsable text is reset to the old
        /// quantity. Zero or less asks to delete the line and restores the old value if refused.
        /// Any accepted value updates the line and the displayed total.
        /// </summary>
        private void CartProducts_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (e.Column.DisplayIndex == 6)
            {
                // The typed text is read from the grid row and column rather than from the line,
                // because the line still holds the old amount at this point.
                string cellValue = Methods.GetCellValue(CartProducts, e.Row.GetIndex(), e.Column.DisplayIndex);
                var item = (CartProducts.Items[e.Row.GetIndex()] as BillItemSuplier);
                decimal oldQty = item.Amount;

                if (!decimal.TryParse(cellValue, out decimal value))
                {
                    MessageBox.Show(Loc.T("Msg.Purchases.InvalidQuantity"));
                    if (e.EditingElement is TextBox tbErr)
                        tbErr.Text = QtyText(oldQty);
                    return;
                }


                // Example: typing 0 or -1 asks to delete. On Yes the line is removed and zeroed,
                // and on No the box shows the old amount again.
                if (value <= 0)
                {
                    if (MessageBox.Show(Loc.T("Msg.Purchases.ConfirmDeleteItem"), Loc.T("Msg.Common.Attention2"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        CurrentBill.BillItemSupliers.Remove(item);
                        item.Amount = 0;
                    }
                    else
                    {
                        if (e.EditingElement is TextBox tbRestore)
                            tbRestore.Text = QtyText(oldQty);
                        return;
                    }



                }
                else
                {
                    // Example: "2.5" sets the line amount to 2.5.
                    item.Amount = value;
                }

                decimal total = CurrentBill.BillItemSupliers.Sum(q => q.Total);

                Txt_Total.Text = total.ToString("F2");

            }
        }

        /// <summary>
        /// After confirmation, removes every cart line. The total then shows 0.00.
        /// </summary>
        private void BTN_EmptyCard_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(Loc.T("Msg.Common.ConfirmClearAllItems"), Loc.T("Msg.Common.ConfirmTitle"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                CurrentBill.BillItemSupliers.Clear();
                decimal total = CurrentBill.BillItemSupliers.Sum(q => q.Total);

                Txt_Total.Text = total.ToString("F2");
            }
        }

        /// <summary>
        /// Runs Load on a new thread, which marshals its work back to the UI thread through
        /// Dispatcher.Invoke.
        /// </summary>
        private void SalesWinElement_Loaded(object sender, RoutedEventArgs e)
        {

            Thread _th = new Thread(Load);
            _th.Start();

        }

        /// <summary>
        /// Removes CurrentBillProperty by reflection from the two non-public static tables where
        /// DependencyProperty keeps registered properties: the registered-property list and the
        /// name lookup hashtable. A missing list entry only writes a console message.
        /// </summary>
        private void SalesWinElement_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // NOT Removable
            object list =
            typeof(DependencyProperty).GetField("RegisteredPropertyList", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);

            var removeMethod = list.GetType().GetMethod("Remove");
            try
            {
                removeMethod.Invoke(list, new object[] { CurrentBillProperty });
            }
            catch (System.Reflection.TargetInvocationException)
            {
                Console.WriteLine("Does not exist in list");
            }

            System.Collections.Hashtable hashtable =
                (System.Collections.Hashtable)typeof(DependencyProperty).GetField("PropertyFromName",
                System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);

            object key = null;

            // Finds the hashtable key by comparing each entry's value to this property, then
            // removes that entry after the loop so the table is not changed while it is being
            // enumerated.
            foreach (System.Collections.DictionaryEntry column in hashtable)
            {
                if (column.Value == CurrentBillProperty)
                    key = column.Key;
            }

            if (key != null)
                hashtable.Remove(key);
        }

        /// <summary>
        /// Cash hides the paid-amount and item-count panels.
        /// </summary>
        private void cashRadio_Click(object sender, RoutedEventArgs e)
        {
            St_Paid.Visibility = Visibility.Collapsed;
            St_ItemsNo.Visibility = Visibility.Collapsed;

        }

        /// <summary>
        /// Postpay shows the paid-amount and item-count panels.
        /// </summary>
        private void postpayRadio_Click(object sender, RoutedEventArgs e)
        {
            St_Paid.Visibility = Visibility.Visible;
            St_ItemsNo.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shows the panels while cash is checked and hides them otherwise.
        /// </summary>
        private void postpayRadio_Checked(object sender, RoutedEventArgs e)
        {
            if (cashRadio.IsChecked == true)
            {
                St_Paid.Visibility = Visibility.Visible;
                St_ItemsNo.Visibility = Visibility.Visible;
            }
            else
            {
                St_Paid.Visibility = Visibility.Collapsed;
                St_ItemsNo.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Only name mode pushes each keystroke into ProductsFilterString. UpdateTarget then
        /// rewrites the box from that property.
        /// </summary>
        private void Filtertxt_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Byname.IsChecked == true)
            {
                ProductsFilterString = Filtertxt.Text.ToString();
                Filtertxt.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            }
        }

        private void ch_NotP_Checked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Toggles the reminder date picker and keeps the checkbox in step with its visibility.
        /// </summary>
        private void ch_NotP_Click(object sender, RoutedEventArgs e)
        {
            if (dt_DateP.Visibility == Visibility.Visible == true)
            {
                dt_DateP.Visibility = Visibility.Collapsed;
                ch_NotP.IsChecked = false;
            }
            else
            {
                dt_DateP.Visibility = Visibility.Visible;
                ch_NotP.IsChecked = true;

            }

        }

        /// <summary>
        /// Shows or hides the barcode column of the product grid and of the cart together.
        /// </summary>
        private void ch_BarcodeVis_Click(object sender, RoutedEventArgs e)
        {
            if (ch_BarcodeVis.IsChecked == true)
            {
                dg_BarcodeName.Visibility = Visibility.Visible;
                Dg_Ca_Barcode.Visibility = Visibility.Visible;
            }
            else
            {
                dg_BarcodeName.Visibility = Visibility.Collapsed;
                Dg_Ca_Barcode.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Switches between the product list and the new-product form. The auto-code checkbox is
        /// shown only with the form.
        /// </summary>
        private void AddNewProductClick(object sender, RoutedEventArgs e)
        {
            if (Products.Visibility == Visibility.Visible)
            {
                ch_AutoCode.Visibility = Visibility.Visible;
                Products.Visibility = Visibility.Collapsed;
                AddNew.Visibility = Visibility.Visible;
            }
            else
            {
                ch_AutoCode.Visibility = Visibility.Collapsed;
                Products.Visibility = Visibility.Visible;
                AddNew.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Creates a product from the form with its store connector and an opening-balance log,
        /// saves them, reloads the store's product list, and moves the newest row into the cart.
        /// Store and supplier must be selected, otherwise it returns silently.
        /// </summary>
        private void AddNewProduct_Click(object sender, RoutedEventArgs e)
        {
            var _store = StoresComboBox.SelectedItem as Store;
            var _supp = DebtorNames.SelectedItem as Supplier;
            if (_store == null || _supp == null) return;
            // Refuses to add when an entity with either of these fixed IDs is already in the local
            // sets.
            if (My.Entities.Products.Local.Any(x => x.ID == 10000))
            { MessageBox.Show(Loc.T("Msg.PurchasesNew.ContactSupport")); return; }
            if (My.Entities.BillItems.Local.Any(x => x.ID == 1000000))
            { MessageBox.Show(Loc.T("Msg.PurchasesNew.ContactSupport")); return; }
            if (!(com_we7da.SelectedItem is Unit)) { MessageBox.Show(Loc.T("Msg.Items.SelectUnit"), Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Hand); return; }
            if (txt_Limted_Qty.Text == "") { MessageBox.Show(Loc.T("Msg.Items.EnterReorderLevel"), Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Hand); return; }
            var _Marka = "المنتجات";
            // Amount, price, cost and reorder level become 0 when their text does not parse.
            decimal.TryParse(ProductAmount.Text, out decimal _amount);
            decimal.TryParse(ProductPrice.Text, out decimal _price);
            decimal.TryParse(ProductCost.Text, out decimal _cost);
            int.TryParse(txt_Limted_Qty.Text, out int _limitQty);

            // The entered cost becomes FullExport, which is the value DoMoveToCart uses as the
            // line price.
            Product _product = new Product
            {
                Barcode = ProductId.Text,
                Name = ProductName.Text,
                Price = _price,
                FullExport = _cost,
                HalfExport = 0,

                Discount = 0,
                qtyinqty = 0,
                PriceGomla = 0,
                PriceCash = 0,
                PriceGomlaAgel = 0,
                Marka = "المنتجات",
                Type_QTY = com_we7da.Text,
                DateAdd = DateTime.Now,
                DateEnd = DateTime.Now,
                Demandlimit = _limitQty
            };
            Store_Product_Connector __connector = new Store_Product_Connector
            {
                Amount = _amount,
                Store = _store,
                Product = _product,
                Supplier = _supp
            };

            // ProID is the database's connector count plus one.
            Product_Log pl = new Product_Log
            {
                Barcode = ProductId.Text,
                Name = ProductName.Text,
                ProID = My.Entities.Stores_Products.Count() + 1,
                Shift = My.CurrentShift,
                DateAdd = DateTime.Now,
                Product = __connector.Product,
                Marka = _Marka,
                Price = _cost,
                PriceCash = 0,
                QTY = _amount,
                SanedType = "رصيد إفتتاحي للصنف",
                Store = _store
            };





            // The duplicate-barcode check only covers products already loaded into the local set.
            if (My.Entities.Products.Local.Any(x => x.Barcode == _product.Barcode))
            {
                MessageBox.Show(Loc.T("Msg.Items.BarcodeExists"), Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            _store.Product_Connectors.Add(__connector);
            _product.StoreConnectors.Add(__connector);
            My.Entities.Products.Add(_product);
            My.Entities.Product_Log.Add(pl);
            // Uses plain SaveChanges, so a failure surfaces as an exception rather than through
            // the message-box helper used by SaveBill.
            My.Entities.SaveChanges();

            MessageBox.Show(Loc.T("Msg.Items.AddedSuccessfully"), Loc.T("WhatsApp.WhatsAppOrdersWindow.Col.Items"), MessageBoxButton.OK, MessageBoxImage.Asterisk);

            // Rebuilds the product view so the new connector appears, then selects the last row
            // and adds it to the cart through MoveToCart.
            StoresComboBox_SelectionChanged(null, null);
            Products.SelectedIndex = Products.Items.Count - 1;
            MoveToCart(null, null);
            Clearitems();
            if (ch_AutoCode.IsChecked == true)
            {
                // The next automatic code is the product count plus 1000. For example, 42 products
                // give "1042", and an empty table gives "1000".
                var x = My.Entities.Products.Count();

                if (x == 0)
                    ProductId.Text = "1000";
                else
                {
                    var y = x + 1000;
                    ProductId.Text = y.ToString();
                }
            }
            else if (ch_AutoCode.IsChecked == false)
            {
                ProductId.Text = "";
            }
        }

        /// <summary>
        /// Empties the new-product form fields except unit and reorder level.
        /// </summary>
        private void Clearitems()
        {
            ProductName.Text = "";
            ProductId.Text = "";
            ProductCost.Text = "";
            ProductPrice.Text = "";
            ProductAmount.Text = "";
        }

        /// <summary>
        /// Same automatic-code rule as after adding a product. Unchecking clears the code box.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (ch_AutoCode.IsChecked == true)
            {
                var x = My.Entities.Products.Count();

                if (x == 0)
                    ProductId.Text = "1000";
                else
                {
                    var y = x + 1000;
                    ProductId.Text = y.ToString();
                }
            }
            else if (ch_AutoCode.IsChecked == false)
            {
                ProductId.Text = "";
            }

        }

        /// <summary>
        /// Setting the source to null first makes the grid rebuild its rows even when the same
        /// collection instance is assigned again.
        /// </summary>
        private void RefreshCart()
        {
            CartProducts.ItemsSource = null;
            CartProducts.ItemsSource = CurrentBill.BillItemSupliers;
        }

        /// <summary>
        /// Restores each tracked connector's amount from the UpdatedItems entry at the same index,
        /// so UpdatedItems must be at least as long as updatedProducts.
        /// </summary>
        private void RefreshProducts()
        {
            var c = updatedProducts.Count();
            for (int i = 0; i < c; i++)
            {
                updatedProducts[i].Amount = UpdatedItems[i].OldAmount;
            }
        }
        #region Start Version 

        /// <summary>
        /// Preview of the total after the typed discount. Unparsable text counts as 0. Amount mode
        /// subtracts the amount directly, while percent mode subtracts the percentage rounded to a
        /// whole number. For example, 10 percent of 150 subtracts 15, giving 135.
        /// </summary>
        private void DiscountChanged(object sender, TextChangedEventArgs e)
        {
            decimal _disc = decimal.TryParse(DiscountValue.Text, out decimal __disc) ?
                __disc : 0;
            decimal total = CurrentBill.TotalPrice;
            if (ByPound.IsChecked == true)
                total -= _disc;
            else
                total -= Math.Round((total * _disc / 100), 0);

            TotalAfterDis.Text = total.ToString();
        }




        #endregion End Version
        /// <summary>
        /// Removes the selected cart line and zeroes its amount, then updates the total. Nothing
        /// happens without a selection.
        /// </summary>
        private void DeleteBillItemBtnCLick(object sender, RoutedEventArgs e)
        {
            BillItemSuplier _cSelectedItem = CartProducts.SelectedItem as BillItemSuplier;
            if (_cSelectedItem != null)
            {
                CurrentBill.BillItemSupliers.Remove(_cSelectedItem);
                _cSelectedItem.Amount = 0;
                decimal total = CurrentBill.BillItemSupliers.Sum(q => q.Total);
                Txt_Total.Text = total.ToString("F2");
            }
        }

        /// <summary>
        /// Splits a scale barcode into an item code and a weight. For example, "2100123015007"
        /// skips the first two characters, reads "00123" as code 123, and reads "01500" as 1500 /
        /// 1000 = 1.5. Input that is too short or not numeric makes the parse throw
        /// FormatException.
        /// </summary>
        public class WeightBarcodeInfo
        {
            public WeightBarcodeInfo(string inp)
            {
                var __barcode = string.Join(string.Empty, inp.Skip(2).Take(5).Select(x => x.ToString()));
                var __weight = string.Join(string.Empty, inp.Skip(7).Take(5).Select(x => x.ToString()));
                Barcode = int.Parse(__barcode);
                // The five weight digits are read as thousandths, so the weight is in whole units
                // with three decimals.
                Weight = decimal.Parse(__weight) / 1000;
            }
            public int Barcode { get; }
            public decimal Weight { get; }
        }
    }
}
