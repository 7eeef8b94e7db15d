/*
 * Lists the customers not flagged as deleted, using the same search filter as the customer picker,
 * and acts on the selected one: collecting money from it, paying money out to it, printing
 * receipts and balance lists, editing, and soft or hard deletion. A collection or payout changes
 * CurrentWallet, adds a DaftarToDay ledger row and saves; if the save fails, both are undone in
 * memory. All edits go through the shared My.Entities context, so any save here also commits
 * whatever else that context is tracking. Window_Loaded enables the buttons named in the account's
 * allowed permissions and makes sure a Config row exists.
 */
using Microsoft.Reporting.WinForms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Forms;
using System.Windows.Input;
using QuateFen.Model;
using QuateFen.Reports;
using QuateFen.Windows;
using QuateFen.Helper;

namespace QuateFen.Windows.Cust
{
    /// <summary>
    /// Interaction logic for CollectPayment.xaml
    /// </summary>
    public partial class CollectPayment : System.Windows.Controls.Page
    {
        public CollectPayment()
        {
            InitializeComponent();
            this.DataContext = this;
            // The view below queries the Local cache, so customers have to be loaded first or the
            // grid would start empty.
            My.Entities.Customers.Load();
            MyDebtorsCollection = CollectionViewSource.GetDefaultView(My.Entities.Customers.Local.Where(i => i.Deleted == false));
            MyDebtorsCollection.Filter = Debtors_Filter;
            _Debtors.ItemsSource = MyDebtorsCollection;
        }

        void FilterCollection(ICollectionView collection)
        {
            if (collection != null)
                collection.Refresh();
        }
        public ICollectionView MyDebtorsCollection { get; set; }

        string _DebtorsFilterString;
        public string DebtorsFilterString
        {
            get { return _DebtorsFilterString; }
            set
            {
                _DebtorsFilterString = value;
                FilterCollection(MyDebtorsCollection);
            }
        }

        /// <summary>
        /// Uses the same matching rules as the picker window: empty text keeps all, id mode matches
        /// inside CodeCust, and name mode matches a lowercased join of name, phone, company, code
        /// and ID.
        /// </summary>
        public bool Debtors_Filter(object obj)
        {
            var customer = obj as Customer;
            if (customer != null)
            {
                if (!String.IsNullOrEmpty(DebtorsFilterString))
                {
                    if (Byid.IsChecked.GetValueOrDefault()) return customer.CodeCust.ToString().Contains(DebtorsFilterString);
                    else if (customer.Name != null) return String.Format("{0} {1} {2} {3} {4}", customer.Name, customer.Numper_Phone, customer.Company, customer.CodeCust, customer.ID).ToLower().Contains(DebtorsFilterString.Trim().ToLower());
                }
                return true;
            }
            else return false;
        }
        /// <summary>
        /// The null checks cover events raised while InitializeComponent is still creating the
        /// other radio button.
        /// </summary>
        private void Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Controls.RadioButton rb = (System.Windows.Controls.RadioButton)sender;
            if (rb != null)
            {
                if (rb.Name == "Byname")
                {
                    if (Byid != null) Byid.IsChecked = false;
                }
                else
                {
                    if (Byname != null) Byname.IsChecked = false;
                }
                if (!String.IsNullOrEmpty(DebtorsFilterString)) FilterCollection(MyDebtorsCollection);
            }
        }

        /// <summary>
        /// Hard delete with no confirmation: each bill item of each of the customer's bills is
        /// removed, then the bills, then the customer. No save is made here, so these removals
        /// reach the database only on the next SaveChanges on the shared context.
        /// </summary>
        void DeleteDebtors_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Customer debtor = _Debtors.SelectedItem as Customer;
            if (debtor == null)
            {
                System.Windows.MessageBox.Show(QuateFen.Helper.Loc.T("Msg.CollectPayment.SelectCustomer"));
                return;
            }
            // Both lists are copied with ToList before removing, because removing entities from a
            // set while enumerating a live query or navigation collection throws.
            var bills = My.Entities.Bills.Where(g => g.Customer.ID == debtor.ID).ToList();
            foreach (Bill item in bills)
            {
                foreach (var billItem in item.BillItems.ToList())
                {
                    My.Entities.BillItems.Remove(billItem);
                }
                My.Entities.Bills.Remove(item);
            }
            My.Entities.Customers.Remove(debtor);
            MyDebtorsCollection.Refresh();
        }

        void MakePayCustomerPaymentButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The order matters: permission first, then the dialog, then the amount check, and
            // only then is the balance touched, so a refusal leaves nothing to undo.
            if (!QuateFen.Helper.PayoutGuard.RequirePermission(QuateFen.Helper.PermissionGate.Fields.Perm_Mcust, this)) return;
            Customer cust = _Debtors.SelectedItem as Customer;
            if (cust != null)
            {
                // Read before the change so the receipt can show the balance before collection
                // next to the new balance.
                String balanceBefore = cust.CurrentWalletRep;
                AmountEntryWindow dialog = new AmountEntryWindow(cust);
                dialog.ShowDialog();
                if (!dialog.saved) return;
                var store = cust.ToStore;
                var tmpin = dialog.Amount;
                if (!QuateFen.Helper.PayoutGuard.RequirePositiveAmount(tmpin, this)) return;
                // Kept for rollback. For example, a wallet of 100 with a collection of 40 becomes
                // 140, and a failed save puts it back to 100.
                var prevWallet = cust.CurrentWallet;
                cust.CurrentWallet += tmpin;
                var Dt = new DaftarToDay()
                {
                    Bill_ID = 0,
                    Type_Sand = "تحصيل دفعة من عميل",
                    Amount = dialog.Amount,
                    Paid = dialog.Amount,
                    NameX = cust.Name,
                    XCode = cust.CodeCust,
                    Description = "دفعات",
                    Time = DateTime.Now,
                    Issuer = My.Account,
                    Shift = My.CurrentShift,
                    NameStore = My.CurrentShift.Name_Store,
                    ID_Store = My.Account.ID_Store
                };
                My.Entities.DaftarToDays.Add(Dt);
                // On failure the wallet is restored and the ledger row is detached and taken out
                // of Local, so a later save on the shared context cannot insert an orphan payment
                // row.
                if (!My.Entities.TrySaveChangesWithMessageBox("تحصيل دفعة من عميل")) { cust.CurrentWallet = prevWallet; My.Entities.Entry(Dt).State = EntityState.Detached; My.Entities.DaftarToDays.Local.Remove(Dt); MyDebtorsCollection.Refresh(); return; }
                // Reloading and then refreshing makes the grid show the saved state, including the
                // changed balance.
                My.Entities.Customers.Load();
                MyDebtorsCollection.Refresh();
                if (dialog.printing)
                {
                    Print(balanceBefore, cust, tmpin, dialog.A4.IsChecked.Value);
                }
            }
        }


        /// <summary>
        /// Records money paid out to the selected customer. It mirrors the collect path, except it
        /// subtracts from the balance and first checks the amount against the current balance.
        /// </summary>
        void GiveCustomerMoneyEvent(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!QuateFen.Helper.PayoutGuard.RequirePermission(QuateFen.Helper.PermissionGate.Fields.Perm_Mcust, this)) return;
            Customer receiver = _Debtors.SelectedItem as Customer;
            if (receiver != null)
            {
                AmountEntryWindow dialog = new AmountEntryWindow(receiver);
                dialog.ShowDialog();
                if (!dialog.saved) return;
                // Unlike the collect path, the before-balance is read after the dialog closes,
                // still before any change.
                String balanceBefore = receiver.CurrentWalletRep;
                var damount = dialog.Amount;
                var store = receiver.ToStore;
                if (!QuateFen.Helper.PayoutGuard.RequirePositiveAmount(damount, this)) return;
                // Checked against the wallet before it is reduced, so the amount can never be
                // weighed against a partly updated balance.
                if (!QuateFen.Helper.PayoutGuard.RequireWithinBalance(damount, receiver.CurrentWallet, receiver.Name, this)) return;
                var prevWallet = receiver.CurrentWallet;
                // For example, a balance of 100 with a payout of 30 leaves 70; a failed save below
                // restores 100.
                receiver.CurrentWallet -= damount;
                var Dt = new DaftarToDay()
                {
                    Bill_ID = 0,
                    Type_Sand = "تسديد دفعة لعميل",
                    Amount = dialog.Amount,
                    Paid = dialog.Amount,
                    NameX = receiver.Name,
                    XCode = receiver.CodeCust,
                    Description = "دفعات",
                    Time = DateTime.Now,
                    Issuer = My.Account,
                    Shift = My.CurrentShift,
                    NameStore = My.CurrentShift.Name_Store,
                    ID_Store = My.Account.ID_Store
                };
                My.Entities.DaftarToDays.Add(Dt);
                if (!My.Entities.TrySaveChangesWithMessageBox("تسديد دفعة لعميل")) { receiver.CurrentWallet = prevWallet; My.Entities.Entry(Dt).State = EntityState.Detached; My.Entities.DaftarToDays.Local.Remove(Dt); MyDebtorsCollection.Refresh(); return; }

                System.Windows.Forms.MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Customers.PaymentPaidOut"));
                My.Entities.Customers.Load();
                MyDebtorsCollection.Refresh();
                if (dialog.printing)
                {
                    Print(balanceBefore, receiver, damount, dialog.A4.IsChecked.Value);
                }
            }
        }


        /// <summary>
        /// Prints a payment receipt with report parameters reused for other data: TaxNum carries
        /// the customer ID, To_Address the current username, Code the balance before, and Cmp_City
        /// the balance after, read from CurrentWalletRep after the wallet has already changed. An
        /// empty Bill list is passed because the receipt has no detail rows, and A4 picks the
        /// larger layout.
        /// </summary>
        void Print(string preWallet, Customer cust, decimal paid, bool A4)
        {
            QuateFen.Model.Helper.Profile Tmp = ProfileManagment.Load_My();

            // Without a saved profile there is no logo path, so printing stops with an error
            // message.
            if (Tmp == null)
            {
                System.Windows.Forms.MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Settings.SetupProfileFirst"), QuateFen.Helper.Loc.T("Msg.Common.Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            var cmpImg = "file:///" + Tmp.ImagePath;
            List<ReportParameter> RDparams = new List<ReportParameter>
            {
                new ReportParameter("ImagePath", cmpImg),
                new ReportParameter("TaxNum", cust.ID.ToString()),
                new ReportParameter("Date", DateTime.Now.ToString()),
                new ReportParameter("To_Name", cust.Name),
                new ReportParameter("To_Address", My.Account.Username),
                new ReportParameter("To_Phone", cust.Numper_Phone),
                new ReportParameter("Code", preWallet.ToString()),
                new ReportParameter("Paid", paid.ToString()) ,
                new ReportParameter("Cmp_City",cust.CurrentWalletRep),
            };
            var printpage = A4 == true ? "PaymentA4.rdlc" : "Payment.rdlc";
            new RDCLDirectPrint(printpage, "Sales", new List<Bill>(), RDparams.ToArray()).Print();
        }
        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }


        /// <summary>
        /// Reverts in memory only: each entry in the Modified state gets its original values back
        /// and is marked Unchanged. Added and Deleted entries are left untouched.
        /// </summary>
        void Button_Click_3(object sender, System.Windows.RoutedEventArgs e)
        {
            //Revert table
            foreach (var entry in
           My.Entities.ChangeTracker.Entries().Where(x => x.State != EntityState.Unchanged).ToList())
            {
                if (entry.State == EntityState.Modified)
                {
                    entry.CurrentValues.SetValues(entry.OriginalValues);
                    entry.State = EntityState.Unchanged;
                }

            }
        }

        /// <summary>
        /// After confirmation, every row currently shown in the grid (the filtered view only) is
        /// marked Modified, so all of its columns are written whether they changed or not, then
        /// saved and reloaded.
        /// </summary>
        void SaveGrid(object sender, System.Windows.RoutedEventArgs e)
        {
            if (System.Windows.Forms.MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Common.ConfirmSaveIrreversible"), QuateFen.Helper.Loc.T("Msg.Common.Warning"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
            {
                for (int i = 0; i < _Debtors.Items.Count; i++)
                {
                    My.Entities.Entry(_Debtors.Items[i]).State = EntityState.Modified;
                }
                My.Entities.SaveChanges();
                My.Entities.Customers.Load();
            }
        }

        void Btn_Perview_ST_AddStores_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ST_AllItems.Visibility = System.Windows.Visibility.Collapsed;
        }

        void btn_Perv_All_Store_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ST_AllItems.Visibility = System.Windows.Visibility.Visible;
        }

        void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Rejects any typed input that contains a non-digit, so only 0-9 can be entered
            // through typing.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void Button_Click_8(object sender, System.Windows.RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Works as a toggle: the first click unlocks the grid for editing. The next click asks for
        /// confirmation, saves every visible row on Yes, reloads Stores and locks the grid again
        /// whether or not the user agreed.
        /// </summary>
        void Edit_Active(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_Debtors.IsReadOnly == true)
            {
                _Debtors.IsReadOnly = false;
            }
            else
            {
                if (System.Windows.Forms.MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Common.ConfirmSaveIrreversible"), QuateFen.Helper.Loc.T("Msg.Common.Warning"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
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

        void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Only enables buttons, never disables them, and only those whose x:Name equals an
            // allowed permission's FieldName; any other element with that name is skipped by the
            // cast.
            foreach (QuateFen.Model.PermissionEntity item in My.Account.Permissions.Where(q => q.IsAllowed == true && q.FieldName != ""))
            {
                var But = this.FindName(item.FieldName) as System.Windows.Controls.Button;
                if (But != null)
                {
                    But.IsEnabled = true;
                }

            }
            // Seeds one placeholder company Config when the table is empty, so the code that reads
            // My.Config has a row to use.
            if (!My.Entities.Configs.Any())
            {
                My.Entities.Configs.Add(new QuateFen.Model.Config() { CompanyAddress = "عنوان نموذجي", CompanyName = "شركة نموذجية", CompanyOwners = "مالك نموذجي", CompanyTelephone = "+200000000000" });
                My.Entities.SaveChanges();
            }
            // Local holds only the Config rows this context already tracks, so the result depends
            // on a Config having been loaded or added here.
            My.Config = My.Entities.Configs.Local.FirstOrDefault();
        }

        void media_MediaEnded(object sender, System.Windows.RoutedEventArgs e)
        {

        }

        private void EditCustBtnClick(object sender, RoutedEventArgs e)
        {
            var customer = _Debtors.SelectedItem as Customer;
            if (customer == null)
            {
                return;
            }
            // Reloading and refreshing after the edit dialog shows the edited values, and it hides
            // the customer if its filter result changed.
            QuateFen.Helper.WindowHelpers.ShowDialogOwned(new UpdateCust(customer), this);
            My.Entities.Customers.Load();
            MyDebtorsCollection.Refresh();
        }

        private void PrintBtnClick(object sender, RoutedEventArgs e)
        {
            // A lazy query over the grid's current, filtered items; Count, Sum and each report
            // enumerate it again.
            var customers = _Debtors.Items.OfType<Customer>();
            if (customers.Count() == 0) return;
            if (printbillA4.IsChecked.GetValueOrDefault() != true && printbill.IsChecked.GetValueOrDefault() != true)
            {
                System.Windows.MessageBox.Show(QuateFen.Helper.Loc.T("Common.ChoosePrintSize"), QuateFen.Helper.Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            QuateFen.Model.Helper.Profile Tmp = ProfileManagment.Load_My();

            if (Tmp == null)
            {
                System.Windows.Forms.MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Settings.SetupProfileFirst"), QuateFen.Helper.Loc.T("Msg.Common.Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // The label is built from the summed balance: a negative sum gets the suffix "لنا", a
            // positive sum "لهم", and zero becomes just "صافي". For example, -250.5 gives
            // "-250.5لنا".
            var sum = customers.Sum(i => i.CurrentWallet);
            string status = sum < 0 ? "لنا" : "لهم";
            if (sum == 0) status = "صافي";
            else
            {
                status = sum.ToString("F1") + status;
            }
            var cmpImg = "file:///" + Tmp.ImagePath;
            List<ReportParameter> RDparams = new List<ReportParameter>
            {
                new ReportParameter("Title", QuateFen.Helper.Loc.P("Print.Title.Customers")),
                new ReportParameter("Cmp_Name", Tmp.Name),
                new ReportParameter("ImagePath",cmpImg),
                new ReportParameter("Cmp_Address", Tmp.Address),
                new ReportParameter("Cmp_City", ""),
                new ReportParameter("Cmp_Phone", Tmp.Phone),
                new ReportParameter("Date", DateTime.Now.ToShortDateString()),
                new ReportParameter("BarCode", " "),
                new ReportParameter("To_Address",My.Account.Username.ToString()),
                new ReportParameter("Total",status),
                new ReportParameter("Footer",Tmp.Footer)
            };
            // Both sizes can be ticked, and then both reports print.
            if (printbillA4.IsChecked.Value)
            {
                new RDCLDirectPrint("RasedA4.rdlc", "DataSet1", customers, RDparams.ToArray()).Print();
            }
            if (printbill.IsChecked.Value)
            {
                new RDCLDirectPrint("Rased8Cm.rdlc", "DataSet1", customers, RDparams.ToArray()).Print();
            }
        }

        private void DeleteCustBtnClick(object sender, RoutedEventArgs e)
        {
            var customer = _Debtors.SelectedItem as Customer;
            if (customer == null)
            {
                return;
            }
            if (System.Windows.MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Customers.ConfirmDelete"), QuateFen.Helper.Loc.T("Common.Warning"), MessageBoxButton.YesNo, MessageBoxImage.Asterisk) != MessageBoxResult.Yes)
            {
                return;
            }
            // Only a customer with a zero balance can be removed, and only by setting the Deleted
            // flag; its bills and ledger rows stay in place.
            if (customer.CurrentWallet != 0)
            {
                System.Windows.MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Customers.CannotDeleteWithTransactions"), QuateFen.Helper.Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            else
            {
                customer.Deleted = true;
                My.Entities.SaveChanges();
                // The view is refreshed so its query re-runs and the flagged customer disappears,
                // while the search filter still applies to this grid.
                MyDebtorsCollection.Refresh();
            }
        }









    }
}
