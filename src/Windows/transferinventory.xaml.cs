/*
 * A dialog that moves stock of the listed products from FromStore to a store chosen in _Stores.
 * The grid rows are editable. On save, every row is validated first, and stock is changed only if
 * no row fails. For each row, the target Stores_Products entry is created or increased and the
 * source entry is decreased. A single SaveChanges then commits everything. Stores are taken from
 * the context's Local collection, so only stores already tracked by My.Entities appear in the
 * list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using QuateFen.Helper;
using QuateFen.Helper.Models;
using QuateFen.Model;
using Syncfusion.Linq;

namespace QuateFen.Windows
{
    /// <summary>
    /// Interaction logic for TransferInventory.xaml
    /// </summary>
    public partial class TransferInventory : Window
    {
        /// <summary>
        /// When this is null, the same-store check below is skipped.
        /// </summary>
        private Store FromStore = null;

        public TransferInventory(List<TransfareBettwenStores> data, Store _FromStore)
        {
            InitializeComponent();
            FromStore = _FromStore;
            _BillSaleLog.ItemsSource = data;
            // Rows stay editable so the user can adjust amounts before saving.
            _BillSaleLog.IsReadOnly = false;
            _Stores.ItemsSource = My.Entities.Stores.Local;
            _Stores.DisplayMemberPath = "Name";
            _Stores.SelectedValuePath = "ID";
            // The first store is preselected, so SelectedItem is null only when the list is empty.
            _Stores.SelectedIndex = 0;
        }

        #region Function

        private void Btn_SaveTran(object sender, RoutedEventArgs e)
        {
            var dataGridSource = _BillSaleLog.ItemsSource;
            // Gives a typed snapshot of the rows that both the validation loop and the apply loop
            // use.
            var dg = dataGridSource.ToList<TransfareBettwenStores>();

            var toStore = _Stores.SelectedItem as QuateFen.Model.Store;
            if (toStore == null)
            {
                MessageBox.Show(Loc.T("Msg.Stores.SelectTargetStore"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // ✅ منع نقل لنفس المخزن
            if (FromStore != null && toStore.ID == FromStore.ID)
            {
                MessageBox.Show(Loc.T("Msg.Stores.SameStoreTransfer"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // ✅ منع نقل كمية أكبر من الموجود في المخزن المصدر
            var overTransfers = new System.Text.StringBuilder();
            // Each row is checked in this order: a non-positive amount, a product missing from the
            // source store, then the total of all rows for that product against the source amount.
            // Example: two rows of 3 and 4 for a product with 6 in stock sum to 7, which is more
            // than 6. Both rows are then reported, each showing its own amount.
            foreach (var t in dg)
            {
                if (t == null || t.Product == null) continue;
                var source = My.Entities.Stores_Products.Local
                    .FirstOrDefault(sl => sl.Product == t.Product && sl.Store == FromStore);
                string n = t.Product.Name;
                if (t.Amount <= 0)
                    overTransfers.AppendLine(Loc.F("Msg.TransferInventory.QtyMustBePositive", n));
                else if (source == null)
                    overTransfers.AppendLine(Loc.F("Msg.TransferInventory.NotInSourceStore", n));
                else if (dg.Where(r => r != null && r.Product == t.Product).Sum(r => r.Amount) > source.Amount)
                    overTransfers.AppendLine(Loc.F("Msg.TransferInventory.RequestedOverAvailable", n, t.Amount.ToString("0.##"), source.Amount.ToString("0.##")));
            }
            // Any listed problem aborts the whole transfer before any stock amount is touched.
            if (overTransfers.Length > 0)
            {
                MessageBox.Show(Loc.F("Msg.TransferInventory.NotTransferredCheckQty", overTransfers.ToString()),
                    Loc.T("Msg.Stores.QuantityUnavailable"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // A null row stops this loop with a message, while rows without a product are skipped
            // just as in validation.
            foreach (var item in dg)
            {
                if (item == null)
                {
                    MessageBox.Show(Loc.T("Msg.TransferInventory.SelectItem"));
                    return;
                }
                if (item.Product == null) continue;

                var columnStore = My.Entities.Stores_Products.Local
                    .FirstOrDefault(sl => sl.Product == item.Product && sl.Store == FromStore);
                var insertColumn = My.Entities.Stores_Products.Local
                    .FirstOrDefault(x => x.Product == item.Product && x.Store == toStore);

                // The target store has no entry for this product yet, so a new connector is added
                // through toStore's collection.
                if (insertColumn == null)
                {
                    toStore.Product_Connectors.Add(new Store_Product_Connector()
                    {
                        Product = item.Product,
                        Amount = item.Amount,
                        Store = toStore
                    });
                    // 🔻 خصم الكمية من المخزن المصدر
                    columnStore.Amount = columnStore.Amount - item.Amount;
                }
                else
                {
                    // The target store already holds this product, so only its amount grows.
                    insertColumn.Amount += item.Amount;
                    // 🔻 خصم الكمية من المخزن المصدر
                    columnStore.Amount = columnStore.Amount - item.Amount;
                }
            }
            // One save commits all row changes together.
            My.Entities.SaveChanges();
            MessageBox.Show(Loc.T("Msg.Stores.TransferSuccess"));
            // A true result tells the caller that the transfer was stored.
            this.DialogResult = true;
            this.Close();
        }

        #endregion
    }
}
