/*
 * Collects a new customer's name, phone, code, company, marka and opening balance, and saves them
 * through the shared My.Entities context. Saving runs in a fixed order: required-field checks,
 * building a Customer and an opening-balance DaftarToDay entry, duplicate name and code checks
 * against already loaded customers, then one SaveChanges. After a save the fields are cleared and
 * CheckBox_Checked is called again so a fresh automatic code is filled in when that option is on.
 */
using System;
using System.Linq;
using QuateFen.Model;
using System.Windows;
using System.Windows.Input;
using System.Text.RegularExpressions;
using QuateFen.Helper;

namespace QuateFen.Windows.Cust
{ 
    public partial class AddCust_V2:Window
    {
       
        
        public AddCust_V2()
        {
            InitializeComponent();
             
        }

      
        /// <summary>
        /// Setting Handled to true drops the typed text, so any input holding a non-digit is
        /// refused: "7" goes in, while "-" or "." is blocked.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+"); 
            e.Handled = regex.IsMatch(e.Text); 
        }
        private void btn_SaveCust(object sender, RoutedEventArgs e)
        {
            // Each check shows one error and returns, so only the first empty field is reported;
            // only an exact empty string fails, and whitespace passes.
            if(DebtorName.Text=="")
            {
                MessageBox.Show(QuateFen.Helper.Loc.T("Cust.Add.NameRequired"), QuateFen.Helper.Loc.T("Cust.Plural"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (Number.Text == "")
            { 
                MessageBox.Show(QuateFen.Helper.Loc.T("Cust.Add.PhoneRequired"), QuateFen.Helper.Loc.T("Cust.Plural"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (txt_Code_C.Text == "")
            {
                MessageBox.Show(QuateFen.Helper.Loc.T("Cust.Add.CodeRequired"), QuateFen.Helper.Loc.T("Cust.Plural"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (Company.Text == "")
            {
                MessageBox.Show(QuateFen.Helper.Loc.T("Cust.Add.AddressRequired"), QuateFen.Helper.Loc.T("Cust.Plural"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (InitialWallet.Text == "" )
            {
                MessageBox.Show(QuateFen.Helper.Loc.T("Cust.Add.BalanceRequired"), QuateFen.Helper.Loc.T("Cust.Plural"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            decimal d;
            // The TryParse result is ignored, so unparsable text leaves d at 0 and the save goes
            // on with a zero balance.
            decimal.TryParse(InitialWallet.Text, out d);
            // Combo index 0 makes the stored wallets negative and any other index positive; for
            // example, index 0 and 250 store -250, while the day entry keeps 250 and the direction
            // is carried only in its Description.
            var sign = (ToOrFromStoreCombo.SelectedIndex == 0 ? -1 : 1);
            var des = sign == -1 ? "عليه" : "له";
            var debtor = new Customer
            {
                Name = DebtorName.Text,
                Numper_Phone = Number.Text,
                Company = Company.Text,
                CodeCust = txt_Code_C.Text,
                Namemandob = Marka.Text,
                InitialWallet = sign * d,
                CurrentWallet = sign * d,
            };

            // Bill_ID is the current shift's sold-bill count plus one, so 7 sold bills give 8; the
            // entry is built here but added only if the duplicate checks pass.
            var d_day = new DaftarToDay
            {
                Bill_ID = My.CurrentShift.SoldBills.Count + 1,
                Type_Sand = "رصيد أول المده",
                Amount = d,
                Paid = 0,
                NameX = DebtorName.Text,
                XCode = txt_Code_C.Text,
                Description =des,
                Time = DateTime.Now,
                Issuer = My.Account,
                Shift = My.CurrentShift,
                NameStore = My.CurrentShift.Name_Store,
                ID_Store = My.Account.ID_Store,
            };


            // These checks search only Customers.Local, the customers already tracked by the
            // context, and do not query the database; names must match exactly, while codes are
            // compared trimmed and blank stored codes are skipped.
            if (My.Entities.Customers.Local.Any(x => x.Name == debtor.Name))
            {
                MessageBox.Show(QuateFen.Helper.Loc.T("Cust.Add.NameExists"), QuateFen.Helper.Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (My.Entities.Customers.Local.Any(x => !string.IsNullOrWhiteSpace(x.CodeCust) && x.CodeCust.Trim() == debtor.CodeCust.Trim()))
            {
                MessageBox.Show(QuateFen.Helper.Loc.T("Cust.Add.CodeExists"), QuateFen.Helper.Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Both entities are added before a single SaveChanges, so they are written in the same
            // call.
            My.Entities.DaftarToDays.Add(d_day);
            My.Entities.Customers.Add(debtor); 
            My.Entities.SaveChanges();
            MessageBox.Show(QuateFen.Helper.Loc.T("Cust.Add.Saved"),QuateFen.Helper.Loc.T("Cust.Plural"), MessageBoxButton.OK, MessageBoxImage.Information);
            txt_Code_C.Text = "";
            DebtorName.Text = "";
            Number.Text = "";
            Company.Text= "";
            InitialWallet.Text="";
            // The null arguments are harmless because the handler reads neither; it refills the
            // code when auto-code is checked.
            CheckBox_Checked(null,null);
        }
        
    
         
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (ch_AutoCode.IsChecked.GetValueOrDefault())
            {
                // Codes start at 1000 plus the customer count from the database, e.g. 5 customers
                // give "1005" and none gives "1000", moved past the highest numeric code in use.
                var c = My.Entities.Customers.Count();
                if (c == 0)
                    txt_Code_C.Text = "1000";
                else
                {
                    // q only grows, so it ends above every numeric code at or above its start:
                    // with 3 customers and codes "1003" and "1010", q goes 1003 to 1004 to 1011.
                    // Non-numeric codes are ignored.
                    int q = c + 1000;
                    foreach (var code in My.Entities.Customers.Select(x => x.CodeCust).ToList())
                    {
                        int n;
                        if (int.TryParse(code, out n) && n >= q)
                            q = n + 1;
                    }
                    txt_Code_C.Text = q.ToString();
                }
            }
            else if (ch_AutoCode.IsChecked == false)
            {
                txt_Code_C.Text = "";
            }

        }
    }
}
