/*
 * Runs the purchase-return window: the user looks up a supplier bill by number and lowers item
 * quantities in a grid. The gap between each new quantity and the quantity captured at lookup
 * becomes a return row. Saving checks and lowers store stock, writes product logs and day-ledger
 * rows, and adds either a supplier wallet credit or a negative payment, then commits through the
 * shared My.Entities context. Each entity added or changed along the way goes into a tracking
 * list, so RollbackUncommittedReturnEdits can detach or reload it when a save fails, another bill
 * is loaded, or the window closes unsaved. SearchBill_Click must run first, because the edit and
 * save handlers depend on the state it sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Markup;
using Microsoft.Reporting.WinForms;
using QuateFen.Helper;
using QuateFen.Model;
using QuateFen.Model.Helper;
using QuateFen.Reports;
using DataGrid = System.Windows.Controls.DataGrid;
using MessageBox = System.Windows.MessageBox;

namespace QuateFen.Windows.Purchases
{
    public partial class ReturnePurchases : Window
    {
        /// <summary>
        /// Registered with no metadata, so CurrentBill reads as null until SearchBill_Click assigns
        /// a bill.
        /// </summary>
        public static readonly DependencyProperty CurrentBillProperty = DependencyProperty.Register(nameof (CurrentBill), typeof (BillSuplier), typeof (ReturnePurchases));
        /// <summary>
        /// Return rows built by CartProducts_CellEditEnding, at most one per product ID. The save
        /// handlers and PrintBill read them, and PrintBill replaces the list with an empty one
        /// after printing.
        /// </summary>
        private List<BillItemSuplierReturnes> returned_items;
        /// <summary>
        /// Per-product quantities captured when the bill is loaded, before any grid edit. Every
        /// returned amount is computed as this original quantity minus the quantity the user leaves
        /// on the bill.
        /// </summary>
        private List<BillOriginalAmount> items_orginal;

        /// <summary>
        /// Captured at load so the bill items can be reloaded from the database
        /// if the user closes the window without saving.
        /// </summary>
        private List<BillItemSuplier> _originalItemRefs;

        /// <summary>
        /// Rows added to the context during a save attempt, so a rollback can
        /// detach exactly those entries.
        /// </summary>
        private readonly List<PaymentSuplier> _pendingPayments = new List<PaymentSuplier>();
        /// <summary>
        /// Day-ledger rows added by insertDaftarToDat and SaveWithoutDafter, detached on rollback.
        /// </summary>
        private readonly List<DaftarToDay> _pendingDaftarRows = new List<DaftarToDay>();
        /// <summary>
        /// Product_Log rows added by TryApplyStockDecrement, detached on rollback.
        /// </summary>
        private readonly List<Product_Log> _pendingLogs = new List<Product_Log>();
        /// <summary>
        /// Store connectors whose Amount was lowered. Rollback reloads them from the database when
        /// they are marked Modified.
        /// </summary>
        private readonly List<Store_Product_Connector> _touchedConnectors = new List<Store_Product_Connector>();

        /// <summary>
        /// True once the bill-return save pipeline commits successfully. The
        /// Closing handler uses it to decide whether to roll back the context
        /// (on cancel) or let the committed changes stick.
        /// </summary>
        private bool _saveCompleted;

        /// <summary>
        /// Sets the window language from My.MyLanguage, which drives culture-sensitive binding
        /// formatting. It then puts focus in the bill-number box so the user can type a number at
        /// once. The save button binds against My.Account rather than the bill.
        /// </summary>
        public ReturnePurchases()
        {
            InitializeComponent();
            Language = XmlLanguage.GetLanguage(My.MyLanguage);
            txt_IDBill.Focus();
            Filtertxt.DataContext = this;
            SaveBillBtn.DataContext = My.Account;
        }

        public BillSuplier CurrentBill
        {
            get => (BillSuplier) GetValue(CurrentBillProperty);
            set => SetValue(CurrentBillProperty, value);
        }

        /// <summary>
        /// Commits a return that credits the supplier's wallet. Stock is checked and lowered first,
        /// then the ledger row is added, then the wallet changes, and only then is SaveChanges
        /// called. With no return rows, nothing is written, yet the success message still shows and
        /// the window closes.
        /// </summary>
        private void SaveBill(object sender, RoutedEventArgs e)
        {
            if (returned_items == null || CurrentBill == null) return;
            if (returned_items.Count != 0)
            {
                // If a store no longer holds the quantity being returned, abort
                // the whole save rather than producing a negative stock.
                if (!TryApplyStockDecrement()) return;

                insertDaftarToDat();
                // Return value is the sum of row totals adjusted by the bill's extra and discount
                // percentages. For example, totals of 200 with ExtraInstallment 5 and Discount 15
                // give 200 × (1 + (5 − 15)/100) = 180.
                decimal d = returned_items.Sum(x => x.Total) * (1 + (CurrentBill.ExtraInstallment - CurrentBill.Discount) / 100m);
                var supplier = CurrentBill.Supplier;
                if (supplier != null) supplier.CurrentWallet += d;

                if (!My.Entities.TrySaveChangesWithMessageBox("حفظ مرتجع المشتريات"))
                {
                    // The supplier is not among the entities that the rollback reloads, so the
                    // wallet credit is undone by hand before the rest of the rollback.
                    if (supplier != null) supplier.CurrentWallet -= d;
                    RollbackUncommittedReturnEdits();
                    // Re-runs the bill lookup so the grid and the tracking state match the
                    // database again after the failed save.
                    ReloadAfterFailedSave();
                    return;
                }

                _saveCompleted = true;
                if (printbill.IsChecked.GetValueOrDefault())
                    PrintBill();
            }
            MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Returns.ReturnAdded"), QuateFen.Helper.Loc.T("Purch.Bills.PurchaseReturn"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            Close();
        }

        /// <summary>
        /// Uses reflection to remove the given dependency property from two non-public static
        /// tables in WPF's DependencyProperty class. It first calls Remove on
        /// RegisteredPropertyList and reports on the console if that call throws. It then finds the
        /// PropertyFromName hashtable entry whose value equals the property and removes that entry.
        /// If several entries match, only the last one found is removed.
        /// </summary>
        private void RemoveDependency(DependencyProperty prop)
        {
            var list = typeof(DependencyProperty).GetField("RegisteredPropertyList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            var method = list.GetType().GetMethod("Remove");
            try
            {
                method.Invoke(list, new object[] { prop });
            }
            catch (System.Reflection.TargetInvocationException)
            {
                System.Console.WriteLine("Does not exist in list");
            }
            var propFromName = (System.Collections.Hashtable)typeof(DependencyProperty).GetField("PropertyFromName", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            object key = null;

            foreach (System.Collections.DictionaryEntry entry in propFromName)
            {
                if (entry.Value.Equals(prop))
                {
                    key = entry.Key;
                }
            }
            if (key != null)
            {
                propFromName.Remove(key);
            }
        }

        /// <summary>
        /// Applies the reflection-based unregistering of CurrentBillProperty when the abort action
        /// is triggered.
        /// </summary>
        private void AbortBill(object sender, RoutedEventArgs e)
        {
            RemoveDependency((CurrentBillProperty));
        }

        /// <summary>
        /// Prints the return through the "Sales.rdlc" report, using returned_items as the data
        /// source and twelve named parameters drawn from the saved profile, the bill and the
        /// account. A barcode image is generated from the bill ID, passed to the report as a file
        /// URI, and deleted once printing is done. If no profile has been set up, an error is shown
        /// and nothing prints.
        /// </summary>
        private void PrintBill()
        {
            // The image name is later joined to the current working directory to build the BarCode
            // path, so the file is expected to sit in that directory.
            var imageName = My.GenrateAndSaveImage(CurrentBill.ID.ToString());
            Model.Helper.Profile my = QuateFen.Helper.ProfileManagment.Load_My();
            if (my == null)
            {
                System.Windows.Forms.MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Settings.SetupProfileFirst"), QuateFen.Helper.Loc.T("Msg.Common.Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            else
            {
                ReportParameter[] reportParameterArray = new ReportParameter[12]
                {
                    new ReportParameter("Cmp_Name", my.Name),
                    new ReportParameter("Cmp_Address", my.Address),
                    new ReportParameter("Cmp_City", CurrentBill.TotalPrice.ToString()),
                    new ReportParameter("Cmp_Phone", my.Phone),
                    new ReportParameter("TaxNum", CurrentBill.ID.ToString()),
                    new ReportParameter("Date", DateTime.Now.ToString()),
                    new ReportParameter("To_Name", CurrentBill.Supplier?.Name.ToString() ?? ""),
                    new ReportParameter("To_Address", My.Account.Username),
                    new ReportParameter("To_Phone", CurrentBill.Discount.ToString("F1")),
                    new ReportParameter("To_Email", CurrentBill.Supplier?.ID.ToString() ?? ""),
                    new ReportParameter("ImagePath", "file:///" + my.ImagePath),
                    new ReportParameter("BarCode", "file:///" + System.IO.Directory.GetCurrentDirectory() + "\\" + imageName)
                };
                new RDCLDirectPrint("Sales.rdlc", "Sales", returned_items, reportParameterArray).Print();
                System.IO.File.Delete(imageName);
                // Clears the printed rows by swapping in a fresh list. Later reads of
                // returned_items in this window see it as empty.
                returned_items = new List<BillItemSuplierReturnes>();
            }
        }

        private void AddNewDebtor(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Rolls back every in-memory change this window made for the return
        /// when the user closes it without a successful save, so a later
        /// SaveChanges elsewhere does not persist them.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Without a committed save, every tracked edit is undone so that a later SaveChanges
            // on the shared context elsewhere does not persist it. Exceptions are swallowed so
            // closing always proceeds.
            if (!_saveCompleted)
            {
                try { RollbackUncommittedReturnEdits(); } catch { }
            }
            base.OnClosing(e);
        }

        /// <summary>
        /// Adds one "مرتجع مشتريات" ledger row for the current return, with the same adjusted
        /// amount that SaveBill credits to the wallet. The row is only staged in the context and
        /// recorded in _pendingDaftarRows; saving is left to the caller.
        /// </summary>
        private void insertDaftarToDat()
        {
            {
                // When the current shift has no SoldBillSalesReturns value, the row's Bill_ID is
                // fixed at 1. Otherwise it is parsed from the bill-number box.
                if (My.CurrentShift.SoldBillSalesReturns == null)
                {
                    int Bill_ID = 1;
                    var now = DateTime.Now;
                    var DaftarRow = new DaftarToDay
                    {
                        Bill_ID = Bill_ID,
                        Type_Sand = "مرتجع مشتريات",
                        Amount = returned_items.Sum(x => x.Total) * (1 + (CurrentBill.ExtraInstallment - CurrentBill.Discount) / 100m),
                        Time = now,
                        Issuer = My.Account,
                        Shift = My.CurrentShift,
                        NameStore = My.CurrentShift.Name_Store,
                        ID_Store = My.Account.ID_Store
                    };
                    if (CurrentBill.Supplier != null)
                    {
                        DaftarRow.NameX = CurrentBill.Supplier.Name;
                        // Supplier name and code are copied only when the bill has a supplier, so
                        // the row's NameX and XCode stay unset otherwise.
                        DaftarRow.XCode = CurrentBill.Supplier.CodeSup;
                    }
                    My.Entities.DaftarToDays.Add(DaftarRow);
                    _pendingDaftarRows.Add(DaftarRow);
                    // Deferred: the caller commits on success or rolls back
                    // on save failure.
                    return;
                }
                else
                {
                    int Bill_ID;
                    // TryParse leaves Bill_ID at 0 when the box text is not an integer.
                    int.TryParse(this.txt_IDBill.Text, out Bill_ID);
                    var nowB = DateTime.Now;
                    var DaftarRow = new DaftarToDay
                    {
                        Bill_ID = Bill_ID,
                        Type_Sand = "مرتجع مشتريات",
                        Amount = returned_items.Sum(x => x.Total) * (1 + (CurrentBill.ExtraInstallment - CurrentBill.Discount) / 100m),
                        Time = nowB,
                        Issuer = My.Account,
                        Shift = My.CurrentShift,
                        NameStore = My.CurrentShift.Name_Store,
                        ID_Store = My.Account.ID_Store
                    };
                    if (CurrentBill.Supplier != null)
                    {
                        DaftarRow.NameX = CurrentBill.Supplier.Name;
                        DaftarRow.XCode = CurrentBill.Supplier.CodeSup;
                    }
                    My.Entities.DaftarToDays.Add(DaftarRow);
                    _pendingDaftarRows.Add(DaftarRow);
                    return;
                }
            }
        }

        /// <summary>
        /// Loads a bill by the number typed in the box and resets all per-bill state for a new
        /// return session. Both an empty box and non-numeric text show the same prompt. The lookup
        /// queries the context, so a number with no matching bill leaves the current state
        /// untouched.
        /// </summary>
        private void SearchBill_Click(object sender, RoutedEventArgs e)
        {
            if (txt_IDBill.Text == "")
            {
                MessageBox.Show(QuateFen.Helper.Loc.T("Msg.ReturnePurchases.EnterBillNo"));
                return;
            }

            int BillID = 0;

            try
            {
                BillID = int.Parse(txt_IDBill.Text);
            }
            catch (Exception)
            {
                MessageBox.Show(QuateFen.Helper.Loc.T("Msg.ReturnePurchases.EnterBillNo"));
                return;
            }

            var bill = My.Entities.BillSupliers.FirstOrDefault(q => q.ID == BillID);
            if (bill == null)
            {
                MessageBox.Show(QuateFen.Helper.Loc.T("Msg.ReturnePurchases.EnterValidBillNo"));
                return;
            }

            // If the user already touched a previous bill without saving, drop
            // those edits before loading the new one.
            if (CurrentBill != null && !_saveCompleted)
            {
                try { RollbackUncommittedReturnEdits(); } catch { }
            }

            CurrentBill = bill;
            DataContext = CurrentBill;
            TXT_TotalPrice.Text = CurrentBill.TotalPrice.ToString();
            TXT_TotalPrice.Text = CurrentBill.TotalPrice.ToString();
            // Swaps the search panels for the item grid and the save panel.
            ST_DG1.Visibility = Visibility.Visible;
            ST_DetilsBillRecall.Visibility = Visibility.Collapsed;
            ST_StartRecall.Visibility = Visibility.Collapsed;
            ST_SaveBill.Visibility = Visibility.Visible;
            items_orginal = new List<BillOriginalAmount>();

            // One snapshot entry per bill item, keyed by product ID. If two items share a product,
            // later lookups with FirstOrDefault always match the first entry.
            foreach (var supliers in CurrentBill.BillItemSupliers)
            {
                items_orginal.Add(new BillOriginalAmount()
                {
                    ProductID = supliers.SelectedConnector.Product.ID,
                    Amount = supliers.Amount
                });
            }

            if (CurrentBill.BillItemSuplierReturnes == null)
                CurrentBill.BillItemSuplierReturnes = new List<BillItemSuplierReturnes>();

            returned_items = new List<BillItemSuplierReturnes>();

            // Snapshot the original BillItemSuplier references so Closing can
            // reload each one if the user exits without saving.
            _originalItemRefs = CurrentBill.BillItemSupliers.ToList();
            _pendingPayments.Clear();
            _pendingDaftarRows.Clear();
            _touchedConnectors.Clear();
            _saveCompleted = false;
        }

        private void Filtertxt_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        /// <summary>
        /// Validates a quantity edit and keeps returned_items in step with it. Only the column at
        /// display index 6 is handled; any other column just refreshes the total. The value entered
        /// is the quantity kept on the bill, and the return row holds the original quantity minus
        /// it. For example, an original of 10 with 7 entered gives a return row of 3.
        /// </summary>
        private void CartProducts_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (e.Column.DisplayIndex != 6)
            {
                TXT_TotalPrice.Text = CurrentBill.TotalPrice.ToString();
                return;
            }

            decimal num;
            string s = (Methods.GetCellValue(CartProducts, e.Row.GetIndex(), e.Column.DisplayIndex) ?? "").Trim();
            // Invariant culture with AllowDecimalPoint accepts "2.5" but rejects "2,5", a sign and
            // surrounding spaces. That is why the cell text is trimmed first.
            if (!decimal.TryParse(s, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out num) || num < 0)
            {
                e.Cancel = true;
                System.Windows.Forms.MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Returns.EnterValidQuantity"), QuateFen.Helper.Loc.T("Common.Warning"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            }
            else
            {
                BillItemSuplier billItemSuplier = CartProducts.Items[e.Row.GetIndex()] as BillItemSuplier;
                // Zero means returning the whole item. After confirmation the item is removed from
                // the bill's collection, but billItemSuplier still refers to it, so the code below
                // records a return row for the full original quantity.
                if (num == 0.0M)
                {
                    if (System.Windows.Forms.MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Returns.ConfirmReturnFullItemQty"), QuateFen.Helper.Loc.T("Msg.Returns.ConfirmTitle"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                    {
                        CurrentBill.BillItemSupliers.Remove(CartProducts.Items[e.Row.GetIndex()] as BillItemSuplier);
                        TXT_TotalPrice.Text = CurrentBill.TotalPrice.ToString();
                    }
                    else
                    {
                        e.Cancel = true;
                        return;
                    }
                }

                using (var entities = new Model.MatrixEntities())
                {
                    decimal Amount = items_orginal.FirstOrDefault(q => q.ProductID == billItemSuplier.SelectedConnector.Product.ID).Amount;
                    // Entering the original quantity means nothing is returned for this product,
                    // so any existing return row is dropped from both returned_items and the
                    // bill's collection.
                    if (Amount == num)
                    {
                        BillItemSuplierReturnes returnesBill = returned_items.FirstOrDefault(q => q.SelectedConnector.Product.ID == billItemSuplier.SelectedConnector.Product.ID);
                        if (returnesBill != null)
                        {
                            returned_items.Remove(returnesBill);

                            CurrentBill.BillItemSuplierReturnes.Remove(CurrentBill.BillItemSuplierReturnes.FirstOrDefault((q => q.SelectedConnector.Product.ID == billItemSuplier.SelectedConnector.Product.ID)));
                        }
                        TXT_TotalPrice.Text = CurrentBill.TotalPrice.ToString();
                        return;
                    }
                    else if (Amount - num < 0.0M)
                    {
                        billItemSuplier.Amount = Amount;
                        BillItemSuplierReturnes returnesBill = returned_items.FirstOrDefault(q => q.SelectedConnector.Product.ID == billItemSuplier.SelectedConnector.Product.ID);
                        if (returnesBill != null)
                        {
                            returned_items.Remove(returnesBill);
                            CurrentBill.BillItemSuplierReturnes.Remove(CurrentBill.BillItemSuplierReturnes.FirstOrDefault((q => q.SelectedConnector.Product.ID == billItemSuplier.SelectedConnector.Product.ID)));
                        }
                        e.Cancel = true;
                        System.Windows.Forms.MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Returns.CannotIncreaseQuantity"));
                        return;
                    }
                    else
                    {
                        // Partial return: the item keeps the new quantity. The return row is
                        // either created by copying price, discount, store and connector from the
                        // item, or has its amount recalculated if it already exists.
                        billItemSuplier.Amount = num;
                        BillItemSuplierReturnes returnesBill = returned_items.FirstOrDefault(q => q.SelectedConnector.Product.ID == billItemSuplier.SelectedConnector.Product.ID);
                        if (returnesBill == null)
                        {
                            BillItemSuplierReturnes itemSuplierReturnes = new BillItemSuplierReturnes()
                            {
                                Amount = items_orginal.FirstOrDefault(q => q.ProductID == billItemSuplier.SelectedConnector.Product.ID).Amount - num,
                                Discount = billItemSuplier.Discount,
                                ID_Store = billItemSuplier.ID_Store,
                                NameStore = billItemSuplier.NameStore,
                                OwnerBill = billItemSuplier.OwnerBill,
                                Price = billItemSuplier.Price,
                                SelectedConnector = billItemSuplier.SelectedConnector,
                                Time = DateTime.Now,
                                xElmo3tr = billItemSuplier.xElmo3tr
                            };
                            returned_items.Add(itemSuplierReturnes);
                            CurrentBill.BillItemSuplierReturnes.Add(itemSuplierReturnes);
                        }
                        else
                        {
                            returnesBill.Amount = items_orginal.FirstOrDefault(q => q.ProductID == billItemSuplier.SelectedConnector.Product.ID).Amount - num;
                            // Updates the row found in the bill's collection as well, so
                            // returned_items and CurrentBill.BillItemSuplierReturnes carry the
                            // same amount.
                            CurrentBill.BillItemSuplierReturnes.FirstOrDefault((q => q.SelectedConnector.Product.ID == billItemSuplier.SelectedConnector.Product.ID)).Amount = returnesBill.Amount;
                        }
                    }
                }
                My.Entities.BillItemReturned.Local.ToList();

                TXT_TotalPrice.Text = CurrentBill.TotalPrice.ToString();
            }
        }

        private void CartProducts_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {

        }

        /// <summary>
        /// Closing handler that removes CurrentBillProperty from WPF's internal registration tables
        /// by reflection. It repeats the steps of RemoveDependency inline.
        /// </summary>
        private void SalesWinElement_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var list = typeof(DependencyProperty).GetField("RegisteredPropertyList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            var method = list.GetType().GetMethod("Remove");
            try
            {
                method.Invoke(list, new object[] { CurrentBillProperty });
            }
            catch (System.Reflection.TargetInvocationException)
            {
                System.Console.WriteLine("Does not exist in list");
            }
            var propFromName = (System.Collections.Hashtable)typeof(DependencyProperty).GetField("PropertyFromName", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            object key = null;

            foreach (System.Collections.DictionaryEntry entry in propFromName)
            {
                if (entry.Value.Equals(CurrentBillProperty))
                {
                    key = entry.Key;
                }
            }
            if (key != null)
            {
                propFromName.Remove(key);
            }
        }

        /// <summary>
        /// Commits a return that is settled by paying the supplier back instead of crediting the
        /// wallet. After a Yes confirmation and the stock check, it adds a negative "مرتجع" payment
        /// to the bill. It then adds a "صرف مرتجع مشتريات" ledger row for the payout, plus the
        /// regular return row from insertDaftarToDat, so two ledger rows with the same amount are
        /// staged. With no return rows, nothing happens and the window stays open.
        /// </summary>
        private void SaveWithoutDafter(object sender, RoutedEventArgs e)
        {
            if (returned_items == null || CurrentBill == null) return;
            if (returned_items.Count != 0)
            {
                if (System.Windows.Forms.MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Returns.ConfirmReturnAndSettle"), QuateFen.Helper.Loc.T("Msg.Returns.ConfirmTitle"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != System.Windows.Forms.DialogResult.Yes)
                    return;

                // Same stock guard as SaveBill.
                if (!TryApplyStockDecrement()) return;

                decimal amount = returned_items.Sum(x => x.Total) * (1 + (CurrentBill.ExtraInstallment - CurrentBill.Discount) / 100m);
                var payment = new PaymentSuplier
                {
                    Amount = -amount,
                    Shift = My.CurrentShift,
                    Time = DateTime.Now,
                    TypePayment = "مرتجع"
                };
                CurrentBill.PaymentSupliers.Add(payment);
                _pendingPayments.Add(payment);

                int Bill_ID;
                int.TryParse(this.txt_IDBill.Text, out Bill_ID);
                var now = DateTime.Now;
                var daftarRow = new DaftarToDay
                {
                    Bill_ID = Bill_ID,
                    Type_Sand = "صرف مرتجع مشتريات",
                    Amount = amount,
                    Time = now,
                    Issuer = My.Account,
                    Shift = My.CurrentShift,
                    NameStore = My.CurrentShift.Name_Store,
                    NameX = CurrentBill.Supplier?.Name,
                    XCode = CurrentBill.Supplier?.CodeSup,
                    ID_Store = My.Account.ID_Store
                };
                My.Entities.DaftarToDays.Add(daftarRow);
                _pendingDaftarRows.Add(daftarRow);

                insertDaftarToDat();
                // No wallet was changed here, so a failed save only needs the tracked rollback and
                // a reload.
                if (!My.Entities.TrySaveChangesWithMessageBox("حفظ مرتجع المشتريات"))
                {
                    RollbackUncommittedReturnEdits();
                    ReloadAfterFailedSave();
                    return;
                }

                _saveCompleted = true;
                if (printbill.IsChecked.GetValueOrDefault())
                    PrintBill();
                MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Returns.ReturnAdded"), QuateFen.Helper.Loc.T("Purch.Bills.PurchaseReturn"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Close();
            }
        }

        /// <summary>
        /// Checks stock for every row in returned_items, then lowers each store
        /// amount and adds the matching Product_Log rows. Returns false (and
        /// leaves the context untouched) if any row references a store product
        /// the context doesn't hold, or if the returned amount exceeds what is
        /// currently in that store. Touched connectors and pending logs are
        /// tracked for rollback.
        /// </summary>
        private bool TryApplyStockDecrement()
        {
            // First pass: validates every row before any stock changes, so a refused return leaves
            // no connector partly decremented. Only connectors already loaded in the context's
            // Local view are looked up, and no database query is made.
            var outOfStock = new List<string>();
            foreach (BillItemSuplierReturnes billItemSuplierReturnes in returned_items)
            {
                var connector = My.Entities.Stores_Products.Local.FirstOrDefault(q => q.ID == billItemSuplierReturnes.SelectedConnector.ID);
                if (connector == null)
                {
                    outOfStock.Add(QuateFen.Helper.Loc.F("Ui.ReturnePurchases.ItemNotInStore", billItemSuplierReturnes.xElmo3tr));
                    continue;
                }
                // Example: a store holding 4 units with a return row of 5 adds a message, and
                // after the loop the whole operation returns false.
                if (connector.Amount < billItemSuplierReturnes.Amount)
                {
                    outOfStock.Add(QuateFen.Helper.Loc.F("Ui.ReturnePurchases.CannotReduceQty", connector.Product.Name, connector.Amount, billItemSuplierReturnes.Amount));
                }
            }
            if (outOfStock.Count > 0)
            {
                System.Windows.Forms.MessageBox.Show(string.Join("\n", outOfStock), QuateFen.Helper.Loc.T("Msg.Returns.CannotProcessReturn"));
                return false;
            }

            // Second pass runs only when every row passed, so the connector lookup here cannot
            // return null.
            foreach (BillItemSuplierReturnes billItemSuplierReturnes in returned_items)
            {
                Store_Product_Connector storeProductConnector = My.Entities.Stores_Products.Local.FirstOrDefault(q => q.ID == billItemSuplierReturnes.SelectedConnector.ID);
                storeProductConnector.Amount -= billItemSuplierReturnes.Amount;
                _touchedConnectors.Add(storeProductConnector);

                Product product = storeProductConnector.Product;
                // A connector without a loaded Product still has its stock lowered, but no log row
                // is written for it.
                if (product != null)
                {
                    Product_Log productLog = new Product_Log()
                    {
                        Barcode = product.Barcode,
                        Name = product.Name,
                        ProID = product.ID,
                        DateAdd = DateTime.Now,
                        Marka = product.Marka,
                        Price = billItemSuplierReturnes.Price,
                        PriceCash = product.PriceCash,
                        QTY = billItemSuplierReturnes.Amount,
                        Description = "فاتورة مشتريات رقم " + CurrentBill.ID.ToString(),
                        Issuer_Username = My.Account != null ? My.Account.Username : null,
                        SanedType = "مرتجع مشتريات",
                        Shift = My.CurrentShift,
                        Store = storeProductConnector.Store,
                        Product = product
                    };
                    My.Entities.Product_Log.Add(productLog);
                    _pendingLogs.Add(productLog);
                }
            }

            return true;
        }

        /// <summary>
        /// Reverts every in-memory change this window made that hasn't been
        /// committed by a successful SaveChanges yet. Used on cancel-without-save,
        /// load-another-bill-without-save, and save-failed paths so the DbContext
        /// doesn't carry those edits into whatever other save flow runs next.
        /// </summary>
        private void RollbackUncommittedReturnEdits()
        {
            // With no bill loaded there is nothing to restore, and the bill is needed for the
            // collection reload at the end.
            if (CurrentBill == null) return;

            if (returned_items != null)
            {
                foreach (var returned in returned_items.ToList())
                    TryDetach(returned);
            }

            if (CurrentBill.BillItemSuplierReturnes != null)
            {
                foreach (var returnedRef in CurrentBill.BillItemSuplierReturnes.ToList())
                {
                    // Only return rows that were never saved (state Added) are detached. Rows
                    // already stored for this bill stay attached.
                    if (My.Entities.Entry(returnedRef).State == System.Data.Entity.EntityState.Added)
                        TryDetach(returnedRef);
                }
            }

            foreach (var payment in _pendingPayments.ToList()) TryDetach(payment);
            foreach (var row in _pendingDaftarRows.ToList()) TryDetach(row);
            foreach (var log in _pendingLogs.ToList()) TryDetach(log);
            // The lists are cleared after detaching so that running the rollback again, for
            // example from ReloadAfterFailedSave through SearchBill_Click, does not revisit the
            // same entries.
            _pendingPayments.Clear();
            _pendingDaftarRows.Clear();
            _pendingLogs.Clear();

            if (_originalItemRefs != null)
            {
                foreach (var item in _originalItemRefs)
                    TryReloadIfChanged(item);
            }

            foreach (var connector in _touchedConnectors.ToList())
                TryReloadIfChanged(connector);
            _touchedConnectors.Clear();

            // Reloading the bill restores its scalar values. The explicit collection load below
            // brings back items that the grid edit removed from BillItemSupliers.
            TryReloadIfChanged(CurrentBill);

            try { My.Entities.Entry(CurrentBill).Collection("BillItemSupliers").Load(); }
            catch { }
        }

        /// <summary>
        /// Setting an entity's state to Detached removes it from change tracking, so an Added row
        /// will not be inserted by a later SaveChanges. Entities already detached are left as they
        /// are, and any exception is ignored.
        /// </summary>
        private void TryDetach(object entity)
        {
            try
            {
                var entry = My.Entities.Entry(entity);
                if (entry.State != System.Data.Entity.EntityState.Detached)
                    entry.State = System.Data.Entity.EntityState.Detached;
            }
            catch { }
        }

        /// <summary>
        /// Reload overwrites current values with database values. It is applied only to Modified or
        /// Deleted entries, because Unchanged ones need nothing and Added ones have no database row
        /// to reload from. Failures are ignored.
        /// </summary>
        private void TryReloadIfChanged(object entity)
        {
            try
            {
                var entry = My.Entities.Entry(entity);
                if (entry.State == System.Data.Entity.EntityState.Modified
                    || entry.State == System.Data.Entity.EntityState.Deleted)
                {
                    entry.Reload();
                }
            }
            catch { }
        }

        /// <summary>
        /// Calls the lookup handler directly with null arguments, which it never reads, so the bill
        /// number still in the box is loaded again. Any exception is swallowed.
        /// </summary>
        private void ReloadAfterFailedSave()
        {
            try { SearchBill_Click(null, null); }
            catch { }
        }
    }
}
