/*
 * Lists held (waiting) bills and lets the user restore one into the caller, delete an empty one,
 * or move one to another table. The constructor loads WaitingBills and binds the grid to the
 * context's Local collection inside an EfPerf.NoAutoDetect scope. RestoreBill_Click places the
 * chosen bill in ReturnedBill and ends the dialog with a true DialogResult. When the bill has a
 * customer, that customer's order type is also changed in memory; it is not saved here.
 */
using QuateFen.Helper;
using QuateFen.Model;
using QuateFen.Windows.Sales;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data.Entity;

namespace QuateFen.Windows
{
    /// <summary>
    /// Interaction logic for WaitingBillsWindow.xaml
    /// </summary>
    public partial class WaitingBillsWindow : Window
    {
        public WaitingBillsWindow()
        {
            // The load and the binding both run inside the NoAutoDetect scope, which is disposed
            // when the block ends.
            using (new EfPerf.NoAutoDetect())
            {
                InitializeComponent();
                My.Entities.WaitingBills.Load();
                WaitingBillsDG.ItemsSource = My.Entities.WaitingBills.Local;
            }
        }

        /// <summary>
        /// Set only by RestoreBill_Click; callers read it after ShowDialog returns true.
        /// </summary>
        public WaitingBill ReturnedBill { get; private set; }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog also closes it.
            this.DialogResult = false;
        }

        private void RestoreBill_Click(object sender, RoutedEventArgs e)
        {

            var selected = WaitingBillsDG.SelectedItem;
            // A selection that is not a WaitingBill, including no selection, leaves the dialog
            // open.
            if (selected is WaitingBill bill)
            {
                ReturnedBill = bill;

                // A CodeCust of 0 skips the customer lookup entirely.
                if (bill.CodeCust == 0)
                {
                    this.DialogResult = true;
                    return;
                }

                // Only customers already loaded into the context are searched.
                var cust = My.Entities.MangmetCusts.Local.FirstOrDefault(x => x.ID == bill.CodeCust);
                if (cust != null)
                {
                    // ✅ عندما يتم استرجاع فاتورة من الانتظار اعتبارها "تم تسليم الأوردر"
                    // حتى لا تظهر كفاتورة دلفري في واجهة اضافة عميل.
                    cust.Type_Order = "تم تسليم الأوردر";
                }

                this.DialogResult = true;
            }
        }


        private void WaitingBillsDG_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (WaitingBillsDG.SelectedItem == null) return;

            // The bill counts as empty when the items grid shows no rows; deletion is offered only
            // in that case.
            if (WaitingBillItemsDG.Items.Count == 0)
            {
                var selected = (WaitingBill)WaitingBillsDG.SelectedItem;
                if (MessageBox.Show(Loc.T("Msg.Cashier.ConfirmDeleteEmptyInvoice"),
                    Loc.T("Common.ConfirmDelete"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    DeleteWaitingBillById(selected.ID);
                    LoadWaitingBills();
                }
            }

            // Whatever the answer, the double-click then goes on to restore the current selection.
            RestoreBill_Click(null, null);
        }

        private void DeleteWaitingBillById(int billId)
        {
            // This queries the database set rather than Local.
            var sellBill = My.Entities.WaitingBills.FirstOrDefault(b => b.ID == billId);
            if (sellBill != null)
            {
                // MarkDeleted returns what it removed, so Undo can put it back if the save fails
                // and the context stays in step with the database.
                var removed = QuateFen.Helper.WaitingBillCleanup.MarkDeleted(sellBill);
                if (!My.Entities.TrySaveChangesWithMessageBox("حذف الطلب المعلّق"))
                    QuateFen.Helper.WaitingBillCleanup.Undo(removed);
            }
        }

        private void LoadWaitingBills()
        {
            // Reloads and rebinds so the grid reflects the deletion.
            My.Entities.WaitingBills.Load();
            WaitingBillsDG.ItemsSource = My.Entities.WaitingBills.Local;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // لا حاجة لعمل شيء بعد الإغلاق
        }

        private void MoveTableBtnCLick(object sender, RoutedEventArgs e)
        {
            if (!(WaitingBillsDG.SelectedItem is WaitingBill selectedHistoryOrder))
                return;

            var move = new QuateFen.Windows.Sales.MoveTable(selectedHistoryOrder);
            move.ShowDialog();
            // The dialog closes without setting DialogResult, so ShowDialog returns false to the
            // caller.
            if (move.isSaved)
                Close();
        }
    }
}
