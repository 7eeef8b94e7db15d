/*
 * A second supplier-creation window: it runs required-field checks, signs the opening balance from
 * ToOrFromStoreCombo and checks for duplicate names and codes among the locally loaded suppliers.
 * It then saves a Supplier plus an opening-balance DaftarToDay ledger entry through My.Entities.
 * Saving goes through SafeSaveExtensions.TrySaveChangesWithMessageBox, and when that reports
 * failure both new entities are detached so the shared context is not left holding them.
 * CheckBox_Checked derives the auto code from the supplier count and is run again after each
 * successful save.
 */
using QuateFen.Model;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace QuateFen.Windows.Suppliers
{
    /// <summary>
    /// Interaction logic for AddSup_V2.xaml
    /// </summary>
    public partial class AddSup_V2 : Window
    {
        public AddSup_V2()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Marks the input handled, and so drops it, when the typed text contains any non-digit;
        /// "42" passes, "4.2" is blocked.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Fields are checked in the order name, phone, code, company, balance, and the first empty
        /// one stops the save with its own message; whitespace-only text is accepted.
        /// </summary>
        private void btn_SaveSup(object sender, RoutedEventArgs e)
        {
            if (DebtorName.Text == "")
            {
                MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Suppliers.EnterName"), QuateFen.Helper.Loc.T("Msg.Suppliers.Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (Number.Text == "")
            {
                MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Common.EnterPhone"), QuateFen.Helper.Loc.T("Msg.Suppliers.Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (txt_Code_C.Text == "")
            {
                MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Suppliers.EnterCode"), QuateFen.Helper.Loc.T("Msg.Suppliers.Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (Company.Text == "")
            {
                MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Suppliers.EnterAddress"), QuateFen.Helper.Loc.T("Msg.Suppliers.Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (InitialWallet.Text == "")
            {
                MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Common.EnterOpeningBalance"), QuateFen.Helper.Loc.T("Msg.Suppliers.Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Text that fails to parse leaves the amount at 0. Index 1 negates it: "80" with index
            // 1 stores -80 on both wallets and picks the second description label.
            decimal.TryParse(InitialWallet.Text, out decimal initialWallet);
            var toOrFromStore = ToOrFromStoreCombo.SelectedIndex == 1 ? -1 : 1;
            string description = toOrFromStore == 1 ? "عليه" : "له";

            Supplier debtor = new Supplier()
            {
                Name = DebtorName.Text,

                Numper_Phone = Number.Text,
                Company = Company.Text,
                CodeSup = txt_Code_C.Text,
                InitialWallet = toOrFromStore * initialWallet,
                CurrentWallet = toOrFromStore * initialWallet

            };
            // Amount stays unsigned and the direction lives in Description; Bill_ID is the current
            // shift's sold-bill count plus one, which needs My.CurrentShift and My.Account to be
            // set.
            DaftarToDay c = new DaftarToDay()
            {
                Bill_ID = My.CurrentShift.SoldBills.Count + 1,
                Type_Sand = "رصيد أول المده",
                Amount = initialWallet,
                Paid = 0,
                NameX = DebtorName.Text,
                XCode = txt_Code_C.Text,
                Description = description,
                Time = System.DateTime.Now,
                Issuer = My.Account,
                Shift = My.CurrentShift,
                NameStore = My.CurrentShift.Name_Store,
                ID_Store = My.Account.ID_Store
            };

            if (My.Entities.Suppliers.Local.Any(x => x.Name == debtor.Name))
            {
                MessageBox.Show(QuateFen.Helper.Loc.T("Msg.AddSup_V2.NameExists"));
                return;
            }
            // Like the name check, this searches only Suppliers.Local, and both checks run before
            // anything is added to the context.
            if (My.Entities.Suppliers.Local.Any(x => x.CodeSup == debtor.CodeSup))
            {
                MessageBox.Show(QuateFen.Helper.Loc.T("Msg.AddSup_V2.CodeExists"));
                return;
            }

            My.Entities.DaftarToDays.Add(c);
            My.Entities.Suppliers.Add(debtor);
            // On failure both added entities are detached so a later SaveChanges on the shared
            // context does not insert them again. Each detach has its own try so one throwing does
            // not skip the other, and the form keeps its input for another attempt.
            if (!QuateFen.Helper.SafeSaveExtensions.TrySaveChangesWithMessageBox(My.Entities, "إضافة مورد"))
            { try { My.Entities.Entry(c).State = System.Data.Entity.EntityState.Detached; } catch { } try { My.Entities.Entry(debtor).State = System.Data.Entity.EntityState.Detached; } catch { } return; }
            MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Suppliers.AddedSuccessfully"), QuateFen.Helper.Loc.T("Cust.Plural"), MessageBoxButton.OK, MessageBoxImage.Information);
            // Fields are cleared only after a successful save; the combo selection and the check
            // box keep their state.
            txt_Code_C.Text = "";
            DebtorName.Text = "";
            Number.Text = "";
            Company.Text = "";
            InitialWallet.Text = "";
            // Null arguments are fine since only ch_AutoCode is read; this refreshes the auto code
            // for the next supplier.
            CheckBox_Checked(null, null);
        }
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (ch_AutoCode.IsChecked == true)
            {
                // The code is the database supplier count plus 1000: zero gives "1000", 7 gives
                // "1007"; a null check state leaves the code untouched.
                var c = My.Entities.Suppliers.Count();
                if (c == 0)
                {
                    txt_Code_C.Text = "1000";
                }
                else
                {
                    var count = c + 1000;
                    txt_Code_C.Text = count.ToString();
                }
            }
            else if (ch_AutoCode.IsChecked == false)
            {
                txt_Code_C.Text = "";
            }
        }
    }
}
