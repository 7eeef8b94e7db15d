/*
 * Edits an existing Customer in a window. The constructor fills the text boxes from the customer
 * and splits the signed InitialWallet into a direction combo and an unsigned amount. The save
 * handler checks the fields, rebuilds the signed balance and copies the edits onto the tracked
 * customer. If the balance changed, it moves CurrentWallet by the difference and replaces the
 * customer's opening-balance row in DaftarToDays. Everything is saved through the shared
 * My.Entities context, and if the save fails the pending changes are undone.
 */
using QuateFen.Helper;
using QuateFen.Model;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace QuateFen.Windows.Cust
{
    /// <summary>
    /// Interaction logic for UpdateCust.xaml
    /// </summary>
    public partial class UpdateCust : Window
    {
        QuateFen.Model.Customer customer;
        public UpdateCust(QuateFen.Model.Customer customer)
        {
            InitializeComponent();
            this.customer = customer;
            DebtorName.Text = customer.Name;
            Number.Text = customer.Numper_Phone;
            Company.Text = customer.Company;
            decimal baseWallet = customer.InitialWallet;
            // A positive balance selects index 1; zero or negative selects index 0. For example,
            // -250 gives index 0 and the text "250".
            ToOrFromStoreCombo.SelectedIndex = baseWallet > 0 ? 1 : 0;
            InitialWallet.Text = (Math.Abs(baseWallet)).ToString();
        }

        private void btn_SaveCust(object sender, RoutedEventArgs e)
        {
            // These checks compare only to the empty string, so text made only of spaces passes.
            if (DebtorName.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Customers.EnterName"), Loc.T("Msg.Customers.CaptionCustomers"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if (Number.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Common.EnterPhone"), Loc.T("Msg.Customers.CaptionCustomers"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if (Company.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Customers.EnterAddress"), Loc.T("Msg.Customers.CaptionCustomers"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if (InitialWallet.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Common.EnterOpeningBalance"), Loc.T("Msg.Customers.CaptionCustomers"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // The result of TryParse is ignored, so text that does not parse leaves the amount at
            // 0.
            decimal.TryParse(InitialWallet.Text, out decimal InitialWalletN);
            // Index 0 maps to -1 and any other index maps to +1, matching the split done in the
            // constructor.
            int Type = ToOrFromStoreCombo.SelectedIndex == 0 ? -1 : 1;
            var desc = Type == -1 ? "عليه" : "له";
            var DebtorBalance = Type * InitialWalletN;
            DaftarToDay initial = null;
            DaftarToDay daftarToDay = null;
            {
                customer.Name = DebtorName.Text;
                customer.Numper_Phone = Number.Text;
                customer.Company = Company.Text;
                // CurrentWallet is moved by the difference, so movements made after the opening
                // balance are kept. For example, old initial -100 and current -300 with a new
                // balance of 200 give current -300 + 300 = 0 and initial 200.
                if (DebtorBalance != customer.InitialWallet)
                {
                    customer.CurrentWallet += DebtorBalance - customer.InitialWallet;
                    customer.InitialWallet = DebtorBalance;
                    // The existing opening entry for this customer code is found and removed, so a
                    // single opening row remains after the new one is added.
                    initial = My.Entities.DaftarToDays.FirstOrDefault(i => i.XCode == customer.CodeCust && i.Type_Sand == "رصيد أول المده");
                    if (initial != null)
                    {
                        My.Entities.DaftarToDays.Remove(initial);
                    }

                    // Amount holds the unsigned value and the direction is carried in Description.
                    // Bill_ID is the current shift's SoldBills count plus one.
                    daftarToDay = new DaftarToDay
                    {
                        Bill_ID = My.CurrentShift.SoldBills.Count + 1,
                        Type_Sand = "رصيد أول المده",
                        Amount = InitialWalletN,
                        Paid = 0,
                        NameX = DebtorName.Text,
                        XCode = customer.CodeCust,
                        Description = desc,
                        Time = DateTime.Now,
                        Issuer = My.Account,
                        Shift = My.CurrentShift,
                        NameStore = My.CurrentShift.Name_Store,
                        ID_Store = My.Account.ID_Store
                    };
                    My.Entities.DaftarToDays.Add(daftarToDay);
                }
                // Save failed: drop the pending ledger entries and reload the customer from the
                // store so the edits are not left on the tracked entities.
                if (!My.Entities.TrySaveChangesWithMessageBox("تعديل بيانات العميل"))
                {
                    try
                    {
                        if (daftarToDay != null)
                        {
                            // The unsaved new row is dropped so a later save on the shared context
                            // does not insert it.
                            My.Entities.DaftarToDays.Remove(daftarToDay);
                        }
                        if (initial != null)
                        {
                            // Reloading the removed opening entry from the store puts it back to
                            // its stored state instead of leaving it marked for deletion.
                            My.Entities.Entry(initial).Reload();
                        }
                    }
                    catch { }
                    try
                    {
                        // This discards the name, phone and wallet edits made above. Any reload
                        // failure is swallowed and the window stays open.
                        My.Entities.Entry(customer).Reload();
                    }
                    catch { }
                    return;
                }
                MessageBox.Show(Loc.T("Msg.Customers.UpdatedSuccessfully"), Loc.T("Cust.Plural"), MessageBoxButton.OK, MessageBoxImage.Information);
                Close();
            }
        }

        /// <summary>
        /// The input is rejected when the typed text contains any non-digit. For example, "5"
        /// passes, while "." or "-" is blocked.
        /// </summary>
        private void NumberValidationTextBox(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            var regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
    }
}
