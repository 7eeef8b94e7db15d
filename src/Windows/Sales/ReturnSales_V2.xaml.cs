/*
 * Records a partial cash refund against one sold cash bill and saves it in a single change set.
 * The constructor checks the bill and shift, works out a per-unit refund for each bill item, and
 * subtracts what earlier returns of the same bill already took back. It then builds one editable
 * ReturnRow per item and keeps the total in step as quantities change. On save, the code builds a
 * return header with its lines and a payment, adds stock back through each menu item's recipe
 * connectors with a product log per ingredient, and adds two daily-ledger rows. On a failed save,
 * the rollback removes all of these from the shared My.Entities context again.
 */
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System;
using System.Data.Entity;
using System.Collections.Generic;
using QuateFen.Helper;

using QuateFen.Model;
using QuateFen.Windows.Sales;

namespace QuateFen.Windows.Sales
{
    // ══════════════════════════════════════════════
    // شاشة مرتجع المبيعات.
    //
    // المرتجع جزئي (اليوزر يدخل الكمية اللي راجعة بس)، والمنطق:
    //   - العميل بياخد الفلوس في النقدية (TypePayment = مرتجع)
    //   - الصنف يرجع للمخزن
    //   - يعمل DaftarToDay للمرتجع + صرف من درج النقدية
    //   - BillSalesReturns يحفظ تاريخ المرتجعات
    // ══════════════════════════════════════════════

    public partial class ReturnSales_V2 : Window
    {
        /// <summary>
        /// The sold bill being returned against; the constructor and the save handler both read
        /// from it.
        /// </summary>
        private readonly Bill _bill;
        /// <summary>
        /// Ratio of the bill's final total to the undiscounted sum of its item lines, so that any
        /// bill-level difference is spread evenly over every item.
        /// </summary>
        private readonly decimal _multiplier;
        public ObservableCollection<ReturnRow> Rows { get; } = new ObservableCollection<ReturnRow>();

        public ReturnSales_V2(Bill bill)
        {
            InitializeComponent();
            _bill = bill;

            // Each guard returns before any rows are built and closes the window through Loaded
            // instead of closing it from inside the constructor.
            if (_bill == null || My.CurrentShift == null)
            {
                MessageBox.Show(Loc.T("Msg.Returns.CannotOpenReturn"), Loc.T("Data.مرتجع مبيعات"), MessageBoxButton.OK, MessageBoxImage.Warning);
                Loaded += (s, e) => Close();
                return;
            }

            // الفواتير الآجل مش مدعومة في الشاشة دي
            if (_bill.BillType != BillTypes.Cash)
            {
                MessageBox.Show(Loc.T("Msg.Returns.CreditInvoiceNotSupported"), Loc.T("Data.مرتجع مبيعات"), MessageBoxButton.OK, MessageBoxImage.Information);
                Loaded += (s, e) => Close();
                return;
            }

            // حساب الـ multiplier (نسبة السعر النهائي من إجمالي الأصناف)
            decimal itemsTotal = _bill.BillItems.Sum(i => i.Price * i.Amount);
            // This guard also keeps the division on the multiplier line from dividing by zero.
            if (itemsTotal <= 0)
            {
                MessageBox.Show(Loc.T("Msg.Returns.NoReturnableItems"), Loc.T("Data.مرتجع مبيعات"), MessageBoxButton.OK, MessageBoxImage.Information);
                Loaded += (s, e) => Close();
                return;
            }
            // Example: item lines that sum to 100 on a bill totalling 90 give 0.9, so an item sold
            // at 20 refunds 18.00 per unit.
            _multiplier = _bill.TotalPrice / itemsTotal;

            // احسب اللي اترجع قبل كده من الفاتورة دي (من BillSalesReturns)
            var previousReturns = My.Entities.BillSalesReturnss
                .Where(r => r.RelativeIndex == _bill.ID)
                .SelectMany(r => r.BillItemSalesReturnss)
                .GroupBy(i => i.xElmo3tr)
                .ToDictionary(g => g.Key ?? "", g => g.Sum(i => i.Amount));

            // The stock goes back through each menu item's recipe (TheMenu.RelatedItemss), which
            // is filled only once RelatedItems is loaded; after a restart nothing else may have.
            My.Entities.RelatedItems.Load();

            // بناء rows من الـ bill items
            foreach (var bi in _bill.BillItems)
            {
                // Earlier returns are matched to items by name only, with a null name treated as
                // "". Two bill items that share a name therefore each see the combined returned
                // amount.
                previousReturns.TryGetValue(bi.Name ?? "", out var returned);
                // UnitRefund is rounded to two places once here, and LineRefund rounds again after
                // multiplying by the quantity.
                Rows.Add(new ReturnRow
                {
                    Name = bi.Name,
                    SoldQty = bi.Amount,
                    PrevReturned = returned,
                    UnitRefund = Math.Round(bi.Price * _multiplier, 2),
                    SourceItem = bi
                });
            }

            txt_BillInfo.Text = Loc.F("Ui.ReturnSales_V2.BillInfo", _bill.ID, _bill.Customer != null ? _bill.Customer.Name : "", _bill.TotalPrice.ToString("F2"));
            ReturnItemsDg.ItemsSource = Rows;

            // refresh total
            foreach (var row in Rows)
            {
                // The ReturnQty setter raises PropertyChanged for both ReturnQty and LineRefund,
                // so each edit recomputes the total twice.
                row.PropertyChanged += (s, e) => RefreshTotal();
            }
            RefreshTotal();
        }

        /// <summary>
        /// This sums already-rounded line refunds, so the total can differ by cents from the
        /// multiplier applied to the raw prices.
        /// </summary>
        private decimal RefundTotal => Rows.Sum(r => r.LineRefund);

        private void RefreshTotal()
        {
            txt_RefundTotal.Text = RefundTotal.ToString("F2");
        }

        /// <summary>
        /// CellEditEnding fires before the edited value reaches the row. Queuing RefreshTotal on
        /// the dispatcher lets it run after the binding has written the new quantity.
        /// </summary>
        private void ReturnItemsDg_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // لما المستخدم يخلّص editing، نعيد حساب الإجمالي
            Dispatcher.BeginInvoke(new Action(RefreshTotal));
        }

        // -----------------------------------------------------------
        // تأكيد المرتجع
        // -----------------------------------------------------------
        private void btn_CloseReturn_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult throws when the window was opened with Show rather than
            // ShowDialog. The catch lets Close still run in that case.
            try { DialogResult = false; } catch { }
            Close();
        }

        private void btn_SaveReturn_Click(object sender, RoutedEventArgs e)
        {
            // Commits a quantity that is still being typed, so it takes part in validation and in
            // the total.
            try { ReturnItemsDg.CommitEdit(DataGridEditingUnit.Row, true); } catch { }
            // Only rows with a zero quantity are dropped; negative quantities stay in the list so
            // the check below rejects them.
            var items = Rows.Where(r => r.ReturnQty != 0).ToList();
            if (items.Count == 0)
            {
                MessageBox.Show(Loc.T("Msg.Returns.EnterReturnQty"), Loc.T("Data.مرتجع مبيعات"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // تحقق من الكميات
            foreach (var r in items)
            {
                // Example: with 5 sold and 2 returned earlier, at most 3 may be returned. Entering
                // 4 stops the whole save, not just that row.
                if (r.ReturnQty < 0 || r.ReturnQty > r.MaxReturnable)
                {
                    MessageBox.Show(Loc.F("Msg.ReturnSales_V2.QtyOverAvailable", r.Name, r.MaxReturnable), Loc.T("Data.مرتجع مبيعات"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }

            // The total is taken once and reused for the payment, both ledger rows and the final
            // message, so they all carry the same figure.
            decimal refundTotal = RefundTotal;
            var confirm = MessageBox.Show(
                Loc.F("Msg.ReturnSales_V2.ConfirmRefund", refundTotal.ToString("F2")),
                Loc.T("Msg.Returns.ConfirmReturnTitle"), MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (confirm != MessageBoxResult.Yes) return;

            // One timestamp is shared by every record this save creates.
            var now = DateTime.Now;

            // BillSalesReturns header
            var header = new BillSalesReturns
            {
                RelativeIndex = _bill.ID,
                Time = now,
                Shift = My.CurrentShift,
                Customer = _bill.Customer,
                NameStore = My.CurrentShift.Name_Store,
                ID_Store = My.Account.ID_Store,
                BillType = BillTypesSalesReturns.Cash,
                OrderType = (OrderTypesSalesReturns)_bill.OrderType,
                State = BillStateSalesReturns.Finished
            };

            // BillItemSalesReturns lines
            foreach (var r in items)
            {
                // Price holds the per-unit refund, which already includes the bill-level
                // adjustment, so Discount is left at zero.
                header.BillItemSalesReturnss.Add(new BillItemSalesReturns
                {
                    xElmo3tr = r.Name,
                    Amount = r.ReturnQty,
                    Price = r.UnitRefund,
                    Discount = 0,
                    NameStore = My.CurrentShift.Name_Store,
                    ID_Store = My.Account.ID_Store,
                    OwnerBill = header,
                    SelectedConnector = r.SourceItem?.SelectedConnector
                });
            }

            // Payment row — TypePayment = "مرتجع"
            header.PaymentSalesReturnss.Add(new PaymentSalesReturns
            {
                Amount = refundTotal,
                Time = now,
                Shift = My.CurrentShift,
                PaidPill = header,
                ID_Store = My.Account.ID_Store,
                TypePayment = "مرتجع"
            });

            // ── إرجاع الكميات للمخزن ──
            // لكل item: نجيب Connector لكل صنف مرتبط ونرجع الكمية
            // نعمل Product_Log record عشان الحركة تفضل في الحفظ
            var touchedConnectors = new HashSet<Store_Product_Connector>();
            // The logs and connectors are collected so that a failed save can detach the logs and
            // reload the connectors.
            var returnedLogs = new List<Product_Log>();
            foreach (var r in items)
            {
                // An item without a menu or recipe is still refunded, but no stock is added back
                // for it.
                var menu = r.SourceItem?.TheMenu;
                if (menu == null || menu.RelatedItemss == null) continue;

                foreach (var rel in menu.RelatedItemss)
                {
                    var conn = rel.Connector;
                    if (conn == null) continue;

                    // Example: a recipe entry using 0.2 per unit, with 3 units returned, adds 0.6
                    // to that connector's stock.
                    decimal returnQty = rel.Amount * r.ReturnQty;
                    conn.Amount += returnQty;

                    My.Entities.Entry(conn).State = EntityState.Modified;
                    touchedConnectors.Add(conn);

                    // The stock increase above stays in place even when no product is linked; only
                    // the log row is skipped.
                    var product = conn.Product;
                    if (product != null) {
                        var pl = new Product_Log
                        {
                            Barcode = product.Barcode,
                            Name = product.Name,
                            ProID = product.ID,
                            DateAdd = now,
                            Marka = product.Marka,
                            Price = product.FullExport,
                            PriceCash = product.PriceCash,
                            QTY = returnQty,
                            Description = r.Name + " — فاتورة رقم " + _bill.ID.ToString(),
                            Issuer_Username = My.Account != null ? My.Account.Username : null,
                            SanedType = "مرتجع مبيعات",
                            Shift = My.CurrentShift,
                            Store = conn.Store,
                            Product = product
                        };
                        // Logs are added straight to the context rather than through the header
                        // graph, which is why the failure path detaches them separately.
                        My.Entities.Product_Log.Add(pl);
                        returnedLogs.Add(pl);
                    }
                }
            }


            // DaftarToDay: تسجيل المرتجع + صرف من درج النقدية
            string custName = _bill.Customer != null ? _bill.Customer.Name : "";
            // "0" stands in for the customer code when the bill has no customer.
            string xCode = _bill.Customer != null ? _bill.Customer.CodeCust : "0";

            var daftarStat = new DaftarToDay
            {
                Bill_ID = _bill.ID,
                Type_Sand = "مرتجع مبيعات",
                Amount = refundTotal,
                Paid = refundTotal,
                Description = "مرتجع مبيعات من فاتورة رقم " + _bill.ID.ToString(),
                NameX = custName,
                XCode = xCode,
                NameMandoub = "0",
                Time = now,
                Issuer = My.Account,
                Shift = My.CurrentShift,
                NameStore = My.CurrentShift.Name_Store,
                ID_Store = My.Account.ID_Store,
            };
            // There are two ledger rows for the same amount: this one records the return, and the
            // next records the payout from the cash drawer.
            My.Entities.DaftarToDays.Add(daftarStat);

            // row for payout from cash drawer
            var daftarCash = new DaftarToDay
            {
                Bill_ID = _bill.ID,
                Type_Sand = "صرف مرتجع مبيعات",
                Amount = refundTotal,
                Paid = refundTotal,
                Description = "صرف قيمة مرتجع مبيعات من درج النقدية",
                NameX = custName,
                XCode = xCode,
                NameMandoub = "0",
                Time = now,
                Issuer = My.Account,
                Shift = My.CurrentShift,
                NameStore = My.CurrentShift.Name_Store,
                ID_Store = My.Account.ID_Store,
            };
            My.Entities.DaftarToDays.Add(daftarCash);

            // Adding the header also brings its lines and payment into the context through their
            // navigation collections.
            My.Entities.BillSalesReturnss.Add(header);

            // Everything is written in this one save. On failure, the window stays open with the
            // entered quantities so the user can try again.
            if (!My.Entities.TrySaveChangesWithMessageBox("حفظ المرتجع"))
            {
                // Detach the log rows manually since they were added directly via EF
                foreach (var dup in returnedLogs) {
                    try { My.Entities.Entry(dup).State = EntityState.Detached; } catch (Exception) { }
                }
                try  {
                    // Errors from the rollback are swallowed so the window never fails while
                    // recovering.
                    RollbackFailedReturnSave(header, daftarStat, daftarCash, touchedConnectors);
                } catch (Exception) { }
                return;
            }

            MessageBox.Show(Loc.F("Msg.ReturnSales_V2.RefundDone", refundTotal.ToString("F2")), Loc.T("Data.مرتجع مبيعات"), MessageBoxButton.OK, MessageBoxImage.Information);

            try { DialogResult = true; } catch { }
            Close();
        }


        /// <summary>
        /// Undoes the entity graph of a failed return so the user isn't left with a ghost refund:
        /// no returned bill, no refund/payout drawer rows, and no phantom stock increase.
        /// </summary>
        private void RollbackFailedReturnSave(BillSalesReturns header, DaftarToDay daftarStat, DaftarToDay daftarCash,
            IEnumerable<Store_Product_Connector> touchedConnectors)
        {
            if (header != null)
            {
                // Each collection is copied with ToList so the loop does not walk a collection
                // that detaching may change; the children are detached before the header.
                foreach (var p in header.PaymentSalesReturnss.ToList())
                {
                    My.Entities.Entry(p).State = EntityState.Detached;
                }
                foreach (var i in header.BillItemSalesReturnss.ToList())
                {
                    My.Entities.Entry(i).State = EntityState.Detached;
                }
                My.Entities.Entry(header).State = EntityState.Detached;
            }

            if (daftarStat != null)
            {
                My.Entities.Entry(daftarStat).State = EntityState.Detached;
            }
            if (daftarCash != null)
            {
                My.Entities.Entry(daftarCash).State = EntityState.Detached;
            }

            // Revert the in-memory stock increase; discard (not save) since save is what failed.
            foreach (var c in touchedConnectors)
            {
                // Reload re-reads the stored values, discarding the in-memory stock increase and
                // the Modified state set during save. A failure on one connector does not stop the
                // others.
                try { My.Entities.Entry(c).Reload(); } catch (Exception) { }
            }
        }
    }

    /// <summary>
    /// View-model row in the return DataGrid.
    /// </summary>
    public class ReturnRow : System.ComponentModel.INotifyPropertyChanged
    {
        public string Name { get; set; }
        public decimal SoldQty { get; set; }
        public decimal PrevReturned { get; set; }
        public decimal UnitRefund { get; set; }
        public BillItem SourceItem { get; set; }

        private decimal _returnQty = 0;
        /// <summary>
        /// The setter does no range checking; validation only happens on save.
        /// </summary>
        public decimal ReturnQty
        {
            get => _returnQty;
            set { _returnQty = value; PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(ReturnQty))); PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(LineRefund))); }
        }

        /// <summary>
        /// Example: 5 sold and 2 returned earlier leave 3.
        /// </summary>
        public decimal MaxReturnable => SoldQty - PrevReturned;
        /// <summary>
        /// Example: a unit refund of 18.00 with 3 returned gives 54.00.
        /// </summary>
        public decimal LineRefund => Math.Round(UnitRefund * ReturnQty, 2);

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
