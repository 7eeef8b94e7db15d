/*
 * An edit window for an existing Supplier passed to the constructor, which fills the form and
 * splits the stored signed opening balance into an absolute amount plus a direction in
 * ToOrFromStoreCombo. btn_SaveSup writes name, phone and company back onto that same object. Only
 * when the signed opening balance changes does it shift the current wallet by the difference and
 * replace the supplier's opening-balance ledger entry. The window closes only after
 * TrySaveChangesWithMessageBox reports success. The supplier code is not edited here and is used
 * to find the ledger entry.
 */
using QuateFen.Model;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace QuateFen.Windows.Suppliers
{
    /// <summary>
    /// Interaction logic for UpdateSup.xaml
    /// </summary>
    public partial class UpdateSup : Window
    {
        /// <summary>
        /// Edits are applied directly to this instance, the one the caller passed in, rather than
        /// to a copy.
        /// </summary>
        Supplier Sup;
        public UpdateSup(Supplier sup)
        {
            InitializeComponent();

            Sup = sup;
            DebtorName.Text = sup.Name;
            Number.Text = sup.Numper_Phone;
            Company.Text = sup.Company;
            var initialWallet = sup.InitialWallet;
            // A negative balance selects index 1 and the box shows its absolute value: -300
            // becomes index 1 and "300", the mapping btn_SaveSup reverses.
            ToOrFromStoreCombo.SelectedIndex = initialWallet < 0 == true ? 1 : 0;
            InitialWallet.Text = Math.Abs(initialWallet).ToString();
        }

        /// <summary>
        /// Validates name, phone, company and balance in that order; there is no code check because
        /// the code field is not edited in this window.
        /// </summary>
        private void btn_SaveSup(object sender, RoutedEventArgs e)
        {
            if (DebtorName.Text == "")
            {
                MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Suppliers.EnterName"), QuateFen.Helper.Loc.T("Msg.Customers.CaptionCustomers"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (Number.Text == "")
            {
                MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Common.EnterPhone"), QuateFen.Helper.Loc.T("Msg.Customers.CaptionCustomers"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (Company.Text == "")
            {
                MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Suppliers.EnterAddress"), QuateFen.Helper.Loc.T("Msg.Customers.CaptionCustomers"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (InitialWallet.Text == "")
            {
                MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Common.EnterOpeningBalance"), QuateFen.Helper.Loc.T("Msg.Customers.CaptionCustomers"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            decimal.TryParse(InitialWallet.Text, out decimal initialWallet);
            var toOrFromStore = ToOrFromStoreCombo.SelectedIndex == 1 ? -1 : 1;
            string description = toOrFromStore == 1 ? "عليه" : "له";

            // Rebuilds the signed balance the same way the constructor split it: "300" with index
            // 1 gives -300.
            decimal newInitialWallet = toOrFromStore * initialWallet;

            Sup.Name = DebtorName.Text;
            Sup.Numper_Phone = Number.Text;
            Sup.Company = Company.Text;

            DaftarToDay previousInitialWallet = null;
            DaftarToDay c = null;
            // The current wallet keeps the movements made since opening: old initial 100, current
            // 40 and new 250 give current 40 + 150 = 190 and initial 250. An unchanged balance
            // skips all ledger work.
            if (newInitialWallet != Sup.InitialWallet)
            {
                Sup.CurrentWallet += newInitialWallet - Sup.InitialWallet;
                Sup.InitialWallet = newInitialWallet;
                // FirstOrDefault queries the database for the first entry with this code and the
                // opening-balance type; only that one entry is removed.
                previousInitialWallet = My.Entities.DaftarToDays.FirstOrDefault(i => i.XCode == Sup.CodeSup && i.Type_Sand == "رصيد أول المده");
                if (previousInitialWallet != null)
                {
                    My.Entities.DaftarToDays.Remove(previousInitialWallet);
                }
                // Besides the fields the add windows set, this entry also sets OldRased and
                // NameMandoub; Amount stays unsigned, with the direction in Description.
                c = new DaftarToDay()
                {
                    Bill_ID = My.CurrentShift.SoldBills.Count + 1,
                    Type_Sand = "رصيد أول المده",
                    OldRased = initialWallet,
                    Amount = initialWallet,
                    Paid = 0,
                    NameX = Sup.Name,
                    XCode = Sup.CodeSup,
                    Description = description,
                    NameMandoub = "بدون مندوب",
                    Time = DateTime.Now,
                    Issuer = My.Account,
                    Shift = My.CurrentShift,
                    NameStore = My.CurrentShift.Name_Store,
                    ID_Store = My.Account.ID_Store
                };
                My.Entities.DaftarToDays.Add(c);
            }

            // ✅ الحفظ + التحقق من نجاحه قبل رسالة النجاح وإغلاق النافذة
            if (!QuateFen.Helper.SafeSaveExtensions.TrySaveChangesWithMessageBox(My.Entities, "تعديل بيانات المورد"))
            {
                // On a failed save the queued ledger changes are undone and the supplier is reloaded
                // so the window and context don't keep unsaved values; any reload error is swallowed
                // so the window stays open.
                if (c != null)
                {
                    // Removing an entity that is still in Added state detaches it from the
                    // context.
                    try { My.Entities.DaftarToDays.Remove(c); } catch { }
                }
                if (previousInitialWallet != null)
                {
                    try { My.Entities.Entry(previousInitialWallet).Reload(); } catch { }
                }
                try { My.Entities.Entry(Sup).Reload(); } catch { }
                return;
            }

            MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Suppliers.UpdatedSuccessfully"), QuateFen.Helper.Loc.T("Cust.Plural"), MessageBoxButton.OK, MessageBoxImage.Information);
            // Reached only after a successful save, so the caller's Supplier now matches the
            // database.
            this.Close();
        }

        /// <summary>
        /// Blocks any typed text containing a non-digit, so a value such as "12" is accepted and
        /// "-5" is not.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
    }
}
