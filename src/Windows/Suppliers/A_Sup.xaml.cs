/*
 * A WPF window that registers a new supplier. btn_SaveSup first checks that every text field is
 * filled. It then signs the opening balance from ToOrFromStoreCombo and rejects a name or code
 * already present among the context's loaded suppliers. Last, it adds the Supplier together with
 * an opening-balance DaftarToDay ledger entry and saves through the shared My.Entities context.
 * CheckBox_Checked fills the supplier code from the current supplier count when ch_AutoCode is
 * checked, and it runs again after each save so the next code is ready. Button_Click swaps between
 * a media panel and the add-supplier panel.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QuateFen.Model;

namespace QuateFen.Windows.Suppliers
{
    /// <summary>
    /// Interaction logic for A_Sup.xaml
    /// </summary>
    public partial class A_Sup : Window
    {
        public A_Sup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets Handled whenever the typed text holds any non-digit, so that character is dropped:
        /// "7" passes, while "." or "-" is blocked.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        /// <summary>
        /// Empties the five input fields after a successful save; the combo and the auto-code check
        /// box keep their state.
        /// </summary>
        private void ClearItems()
        {
            txt_nameSup.Text = "";
            txt_CodeSup.Text = "";
            txt_phone.Text = "";
            txt_address.Text = "";
            InitialWallet.Text = "";
        }
        /// <summary>
        /// Each empty field stops the save with its own error message, checked in the order name,
        /// phone, code, address, balance; only an exact empty string counts, so whitespace passes.
        /// </summary>
        private void btn_SaveSup(object sender, RoutedEventArgs e)
        {
            // ====== الخطوة 1: التحقق من الحقول ======
            if (txt_nameSup.Text == "")
            {
                MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Suppliers.EnterName"), QuateFen.Helper.Loc.T("Msg.Suppliers.Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (txt_phone.Text == "")
            {
                MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Common.EnterPhone"), QuateFen.Helper.Loc.T("Msg.Suppliers.Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (txt_CodeSup.Text == "")
            {
                MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Suppliers.EnterCode"), QuateFen.Helper.Loc.T("Msg.Suppliers.Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (txt_address.Text == "")
            {
                MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Suppliers.EnterAddress"), QuateFen.Helper.Loc.T("Msg.Suppliers.Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (InitialWallet.Text == "")
            {
                MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Common.EnterOpeningBalance"), QuateFen.Helper.Loc.T("Msg.Suppliers.Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // ====== الخطوة 2: إعداد البيانات ======
            decimal.TryParse(InitialWallet.Text, out decimal initialWallet);
            // Combo index 1 makes the balance negative and any other index keeps it positive, e.g.
            // "250" with index 1 gives -250 on the supplier; text that does not parse leaves
            // initialWallet at 0.
            var toOrFromStore = ToOrFromStoreCombo.SelectedIndex == 1 ? -1 : 1;
            string description = toOrFromStore == 1 ? "عليه" : "له";

            // Both wallets start at the same signed balance.
            Supplier debtor = new Supplier()
            {
                Name = txt_nameSup.Text,
                CodeSup = txt_CodeSup.Text,
                Numper_Phone = txt_phone.Text,
                Company = txt_address.Text,
                InitialWallet = toOrFromStore * initialWallet,
                CurrentWallet = toOrFromStore * initialWallet,
            };
            // The ledger entry keeps the unsigned amount and records the direction only through
            // Description. Bill_ID is the current shift's sold-bill count plus one, so 12 sold
            // bills give 13. My.CurrentShift and My.Account must be set, since both are
            // dereferenced here.
            DaftarToDay c = new DaftarToDay()
            {
                Bill_ID = My.CurrentShift.SoldBills.Count + 1,
                Type_Sand = "رصيد أول المده",
                Amount = initialWallet,
                Paid = 0,
                NameX = txt_nameSup.Text,
                XCode = txt_CodeSup.Text,
                Description = description,
                Time = DateTime.Now,
                Issuer = My.Account,
                Shift = My.CurrentShift,
                NameStore = My.CurrentShift.Name_Store,
                ID_Store = My.Account.ID_Store
            };

            // ====== الخطوة 3: التحقق من التكرارات ======
            if (My.Entities.Suppliers.Local.Any(x => x.Name == debtor.Name))
            {
                MessageBox.Show(QuateFen.Helper.Loc.T("Msg.AddSuppliers.NameExists"));
                return;
            }
            // Both duplicate checks look only at suppliers already loaded into Suppliers.Local and
            // run before anything is added, so a rejected supplier leaves the context untouched.
            if (My.Entities.Suppliers.Local.Any(x => x.CodeSup == debtor.CodeSup))
            {
                MessageBox.Show(QuateFen.Helper.Loc.T("Msg.A_Sup.CodeExists"));
                return;
            }

            // ====== الخطوة 4: الحفظ ======
            My.Entities.DaftarToDays.Add(c);
            // The ledger entry and the supplier are queued together and written by the single
            // SaveChanges call that follows.
            My.Entities.Suppliers.Add(debtor);
            My.Entities.SaveChanges();

            // ====== الخطوة 5: رسالة النجاح ======
            MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Suppliers.NewSupplierAdded"), QuateFen.Helper.Loc.T("Msg.Suppliers.Title"), MessageBoxButton.OK, MessageBoxImage.Information);

            ClearItems();
            // Passing nulls works because the handler reads only ch_AutoCode; this recomputes the
            // code from the new supplier count.
            CheckBox_Checked(null, null);
        }

        /// <summary>
        /// Toggles which of st_Media and St_AddSup is visible; both media elements are told to play
        /// in either branch.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (st_Media.Visibility == Visibility.Visible)
            {
                st_Media.Visibility = Visibility.Hidden;
                St_AddSup.Visibility = Visibility.Visible;

                myMediaElement.Play();
                myMediaElement2.Play();
            }
            else
            {
                st_Media.Visibility = Visibility.Visible;
                St_AddSup.Visibility = Visibility.Hidden;

                myMediaElement.Play();
                myMediaElement2.Play();
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // An indeterminate (null) check state matches neither branch and leaves the code text
            // unchanged.
            if (ch_AutoCode.IsChecked == true)
            {
                // Count() asks the database for the supplier total and the code becomes total +
                // 1000: no suppliers give "1000", 5 give "1005".
                var c = My.Entities.Suppliers.Count();
                if (c == 0)
                {
                    txt_CodeSup.Text = "1000";
                }
                else
                {
                    var count = c + 1000;
                    txt_CodeSup.Text = count.ToString();
                }
            }
            else if (ch_AutoCode.IsChecked == false)
            {
                txt_CodeSup.Text = "";
            }
        }
    }
}
