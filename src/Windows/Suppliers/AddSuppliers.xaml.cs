/*
 * Manages suppliers. It lists the suppliers loaded in the shared context through a filterable
 * view, adds new suppliers with a signed opening balance, allows in-place grid edits, and records
 * payments to a supplier. A payment is spread over the supplier's open bills, oldest first. The
 * supplier's wallet and a day-ledger entry are then updated. All of this runs in one database
 * transaction, which is rolled back together with the in-memory changes if the final save fails.
 * Setting the filter text or switching the name/phone radio buttons refreshes the view, which
 * re-runs Debtors_Filter on each supplier. On close, modified entries in the shared context are
 * reset to their original values.
 */
using QuateFen.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using MaterialDesignThemes.Wpf;
using QuateFen.Helper;
using System.Text.RegularExpressions;

namespace QuateFen.Windows.Suppliers
{
    public partial class AddSuppliers : Window
    {

        private string _DebtorsFilterString;



        public ICollectionView MyDebtorsCollection { get; set; }
        /// <summary>
        /// Each assignment refreshes the view, so the filter is re-run over every supplier as soon
        /// as the text changes.
        /// </summary>
        public string DebtorsFilterString
        {
            get { return _DebtorsFilterString; }
            set { _DebtorsFilterString = value; FilterCollection(MyDebtorsCollection); }
        }

        /// <summary>
        /// Decides whether a supplier is shown. Non-suppliers are hidden, and an empty filter shows
        /// everything. With the phone button checked, the phone text must contain the filter;
        /// otherwise the name must contain it, and nameless suppliers stay visible. Matching is a
        /// case-sensitive substring test, so "Al" matches "Ali" but not "ali".
        /// </summary>
        public bool Debtors_Filter(object obj)
        {
            if (!(obj is Supplier p))
            {
                return false;
            }

            if (string.IsNullOrEmpty(DebtorsFilterString))
            {
                return true;
            }
            // IsChecked is nullable; an undetermined state counts as unchecked and falls through
            // to name matching.
            if (Byid.IsChecked ?? false)
            {
                return p.Numper_Phone.ToString().Contains(DebtorsFilterString);
            }
            if (p.Name != null)
            {
                return p.Name.Contains(DebtorsFilterString);
            }

            return true;
        }

        public AddSuppliers()
        {
            InitializeComponent();


            // The default view over the Local collection follows additions to it, so a supplier
            // saved by btn_SaveSup appears without rebinding.
            MyDebtorsCollection = CollectionViewSource.GetDefaultView(My.Entities.Suppliers.Local);
            MyDebtorsCollection.Filter = Debtors_Filter;
            _Debtors.ItemsSource = MyDebtorsCollection;
            btn_Perview_ST_AddStores.Style = FindResource("AddItemButton") as Style;
        }

        private void FilterCollection(ICollectionView collection)
        {
            if (collection != null)
            {
                collection.Refresh();
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // ToList snapshots the entries before their states change inside the loop. Only
            // Modified entries are reverted; Added or Deleted entries keep their state.
            foreach (var entity in My.Entities.ChangeTracker.Entries().Where(x => x.State != EntityState.Unchanged).ToList())
            {
                if (entity.State == EntityState.Modified)
                {
                    entity.CurrentValues.SetValues(entity.OriginalValues);
                    entity.State = EntityState.Unchanged;
                }
            }

            base.OnClosed(e);
        }

        private void Btn_Perview_ST_AddStores_Click(object sender, RoutedEventArgs e)
        {
            // Shows the add panel and hides the list and report; the other tab handler does the
            // mirror image with the same four panels and two button styles.
            ST_AllItems.Visibility = Visibility.Hidden;
            ST_Report.Visibility = Visibility.Hidden;
            St_AddItems.Visibility = Visibility.Visible;
            ST_BG.Visibility = Visibility.Visible;
            btn_Perview_ST_AddStores.Style = FindResource("AddItemButton") as Style;
            btn_Perv_All_Store.Style = FindResource("SecondaryButton") as Style;

        }

        private void btn_Perv_All_Store_Click(object sender, RoutedEventArgs e)
        {
            ST_AllItems.Visibility = Visibility.Visible;
            ST_Report.Visibility = Visibility.Visible;
            St_AddItems.Visibility = Visibility.Hidden;
            ST_BG.Visibility = Visibility.Hidden;
            btn_Perview_ST_AddStores.Style = FindResource("SecondaryButton") as Style;
            btn_Perv_All_Store.Style = FindResource("AddItemButton") as Style;
        }


        /// <summary>
        /// Creates one PaymentSuplier per bill that still has RemainingPrice above zero, oldest
        /// Time first, for the smaller of what is left and what that bill owes. Example: 150 over
        /// open bills of 100 (older) and 80 gives payments of 100 and 50, and the loop returns once
        /// rest reaches 0. A zero amount, or a supplier without open bills, adds nothing.
        /// </summary>
        private void MakePayment(decimal amount, Supplier c)
        {
            if (amount == 0)
                return;
            if (c.Bills != null && c.Bills.Where(q => q.RemainingPrice > 0).Count() > 0)
            {
                var rest = amount;
                foreach (var item in c.Bills.Where(q => q.RemainingPrice > 0).OrderBy(x => x.Time))
                {
                    if (rest != 0)
                    {
                        var payment = new PaymentSuplier()
                        {
                            Amount = Math.Min(rest, item.RemainingPrice),
                            Shift = My.CurrentShift,
                            PaidPill = item,
                            Time = DateTime.Now
                        };

                        rest -= Math.Min(rest, item.RemainingPrice);



                        My.Entities.PaymentSupliers.Add(payment);

                    }

                    // The context is saved after each bill inside the caller's transaction. A failure
                    // partway through is rolled back by the caller.
                    if (rest != 0)
                    {

                        My.Entities.SaveChanges();
                        MyDebtorsCollection.Refresh();
                        continue;
                    }
                    else
                    {
                        My.Entities.SaveChanges();
                        MyDebtorsCollection.Refresh();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Checks permission, asks for an amount, and rejects non-positive amounts and amounts
        /// above ToStore. It then records bill payments, the wallet change and a ledger entry under
        /// one transaction.
        /// </summary>
        private void MakePaySupplierPaymentButton_Click(object sender, RoutedEventArgs e)
        {
            if (!Helper.PayoutGuard.RequirePermission(QuateFen.Helper.PermissionGate.Fields.Perm_MSup, this)) return;
            if (_Debtors.SelectedItem is Supplier c)
            {
                var dialog = new PaidSuplier(0M, Loc.T("Ui.AddSuppliers.PayPrompt"));
                if (dialog.ShowDialog() == true)
                {
                    var amount = dialog.Amount;
                    if (!Helper.PayoutGuard.RequirePositiveAmount(amount, this)) return;
                    if (amount > c.ToStore)
                    {
                        MessageBox.Show(Loc.T("Msg.Suppliers.AmountExceedsDebt"), Loc.T("Msg.Suppliers.Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    // Snapshot of the payment entities already tracked, so that on failure Except
                    // finds and detaches only those this call added.
                    var paymentsBefore = My.Entities.PaymentSupliers.Local.ToList();
                    // Opened before MakePayment so its per-bill SaveChanges calls run inside it;
                    // an exception there rolls back and rethrows.
                    var tx = My.Entities.Database.BeginTransaction();
                    try { MakePayment(amount, c); }
                    catch { tx.Rollback(); tx.Dispose(); throw; }


                    // The previous wallet is kept so the in-memory increase can be undone if the
                    // final save fails.
                    var wBefor = c.CurrentWallet;
                    c.CurrentWallet += amount;

               // Ledger entry recording the dialog amount as both amount and paid, with the
               // supplier's name and code and the current account, shift and store.
               var MyDb = new DaftarToDay()
                    {
                        Type_Sand = "تسديد دفعة للمورد",
                        Amount = dialog.Amount,
                        Paid = dialog.Amount,
                        NameX = c.Name,
                        XCode = c.CodeSup,
                        Description = "دفعات",
                        Time = DateTime.Now,
                        Issuer = My.Account,
                        Shift = My.CurrentShift,
                        NameStore = My.CurrentShift.Name_Store,
                        ID_Store = My.Account.ID_Store
                    };


                    My.Entities.DaftarToDays.Add(MyDb);
                    // On failure the in-memory wallet and ledger entry are rolled back, and the
                    // bill payments saved inside MakePayment are rolled back with the transaction.
                    if (!SafeSaveExtensions.TrySaveChangesWithMessageBox(My.Entities, "تسديد دفعة للمورد"))
                    {
                        tx.Rollback();
                        tx.Dispose();
                        foreach (var p in My.Entities.PaymentSupliers.Local.Except(paymentsBefore).ToList())
                            My.Entities.Entry(p).State = System.Data.Entity.EntityState.Detached;
                        c.CurrentWallet = wBefor;
                        try { My.Entities.Entry(MyDb).State = System.Data.Entity.EntityState.Detached; } catch (Exception) { }
                        My.Entities.DaftarToDays.Local.Remove(MyDb);
                        MyDebtorsCollection.Refresh();
                        return;
                    }
                    // Commit happens only after the final save succeeds; suppliers are then loaded
                    // again and the view refreshed.
                    tx.Commit();
                    tx.Dispose();
                    My.Entities.Suppliers.Load();
                    MyDebtorsCollection.Refresh();


                    MessageBox.Show(Loc.T("Msg.Suppliers.PaymentSettled"), Loc.T("Msg.Suppliers.Title"), MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        /// <summary>
        /// Cancels typed input containing any non-digit, so a decimal point or minus sign is
        /// rejected too.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Checks the five fields in order and stops with a message at the first empty one.
        /// </summary>
        private void btn_SaveSup(object sender, RoutedEventArgs e)
        {
            if (txt_nameSup.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Suppliers.EnterName"), Loc.T("Msg.Suppliers.Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (txt_phone.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Common.EnterPhone"), Loc.T("Msg.Suppliers.Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (txt_CodeSup.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Suppliers.EnterCode"), Loc.T("Msg.Suppliers.Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (txt_address.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Suppliers.EnterAddress"), Loc.T("Msg.Suppliers.Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (InitialWallet.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Common.EnterOpeningBalance"), Loc.T("Msg.Suppliers.Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Text that does not parse leaves id at 0, giving a zero opening balance.
            decimal.TryParse(InitialWallet.Text, out decimal id);
            // The first option keeps the balance positive and any other negates it; for example,
            // 500 with the second option stores -500 as both initial and current wallet.
            var state = ToOrFromStoreCombo.SelectedIndex == 0 ? 1 : -1;
            Supplier debtor = new Supplier()
            {
                Name = txt_nameSup.Text,
                CodeSup = txt_CodeSup.Text,
                Numper_Phone = txt_phone.Text,
                Company = txt_address.Text,
                InitialWallet = state * id,
                CurrentWallet = state * id,
            };

            // An exact, case-sensitive name match against suppliers already in the Local
            // collection.
            if (My.Entities.Suppliers.Local.Any(x => x.Name == debtor.Name))
            {
                MessageBox.Show(Loc.T("Msg.AddSuppliers.NameExists"));
                return;
            }
            My.Entities.Suppliers.Add(debtor);
            My.Entities.SaveChanges();



            MessageBox.Show(Loc.T("Msg.Suppliers.NewSupplierAdded"), Loc.T("Msg.Suppliers.Title"), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Keeps the two search buttons exclusive by clearing the other one; the null checks cover
        /// a button whose field is not yet assigned. Refreshing is skipped for an empty filter
        /// because every supplier is shown either way.
        /// </summary>
        private void Checked(object sender, RoutedEventArgs e)
        {
            var rbut = (System.Windows.Controls.RadioButton)sender;
            if (rbut != null)
            {
                if (rbut.Name == "Byname")
                {
                    if (Byid != null)
                    {
                        Byid.IsChecked = false;
                    }
                }
                else
                {
                    if (Byname != null)
                    {
                        Byname.IsChecked = false;
                    }
                }
                if (!string.IsNullOrEmpty(DebtorsFilterString))
                {
                    FilterCollection(MyDebtorsCollection);
                }
            }
        }
        private void Sample1_DialogHost_OnDialogClosing(object sender, DialogClosingEventArgs eventArgs)
        {

        }

        /// <summary>
        /// Toggles the grid between read-only and editable. Leaving edit mode asks for
        /// confirmation, and on Yes every row is marked Modified and saved. Items follows the
        /// filtered view, so only rows passing the current filter are marked. On No the grid is
        /// locked again, but its edits stay in the context until OnClosed reverts them.
        /// </summary>
        private void EditAndSave(object sender, RoutedEventArgs e)
        {
            if (_Debtors.IsReadOnly == true)
            {
                BTN_Editandsave.Content = "حفظ البيانات";
                _Debtors.IsReadOnly = false;
            }
            else
            {
                BTN_Editandsave.Content = Loc.T("Sup.AddSuppliers.EnableEdit");

                if (System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Common.ConfirmSaveIrreversible"), Loc.T("Msg.Common.Warning"),
         System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                {
                    for (int i = 0; i < _Debtors.Items.Count; i++)
                    {
                        My.Entities.Entry(_Debtors.Items[i]).State = EntityState.Modified;
                    }
                    My.Entities.SaveChanges();
                    My.Entities.Stores.Load();
                }

                _Debtors.IsReadOnly = true;
            }
        }
    }


}
