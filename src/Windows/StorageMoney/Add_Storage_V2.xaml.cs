/*
 * Records money movements for the safe and shows the safe balance as the sum of every stored
 * RasedE amount. Btn_SaveUnits picks the work from Type_Sand's selected index. Index 2 moves money
 * to a chosen accountant's cash drawer: a negative RasedE, an AddRasedToCashDrawe entry, a journal
 * entry and a pending AccRequestSMoney. Indices 0 and 1 add a positive RasedE plus a journal
 * entry. Every helper works on the shared My.Entities context, account and shift, and each calls
 * SaveChanges itself, so one click can make several separate saves.
 */
using QuateFen.Helper;
using QuateFen.Model;
using System;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QuateFen.Windows.StorageMoney
{
    public partial class Add_Storage_V2 : Window
    {
        public Add_Storage_V2()
        {
            InitializeComponent();

            // Load pulls all stored RasedE rows into Local, so the sum covers the whole table and
            // not just rows tracked this session; "F1" shows one decimal place.
            My.Entities.RasedEs.Load();
            var sum = My.Entities.RasedEs.Local.Sum(x => x.Amount);
            txt_TotalR.Text = sum.ToString("F1");

            // Accountants.Local holds only accountants already tracked by the shared context,
            // since no Load is called for them here.
            txt_Convert_To_User.ItemsSource = My.Entities.Accountants.Local;
            txt_Convert_To_User.DisplayMemberPath = "Username";
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled drops the typed text, so only digits, '-' and '.' get through:
            // "12.5" is accepted, while "12,5" or "a" is blocked.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9-.]+"); //regex that matches disallowed text
            e.Handled = regex.IsMatch(e.Text);
        }

        private void Type_Sand_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only index 2, the transfer type, needs the recipient panel.
            if (Type_Sand.SelectedIndex == 2)
            {
                St_Us.Visibility = Visibility.Visible;
            }
            else
            {
                St_Us.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Stores the withdrawn amount as a negative RasedE, so the balance sum falls by that
        /// value: 50 is saved as -50. The object is built before the type check, but nothing is
        /// added when no type is selected.
        /// </summary>
        void Tr7elRasedE()
        {
            var numberVal = ParseAmount(txt_Amount.Text);
            var RasedEObj = new RasedE()
            {
                Amount = -numberVal,
                Descriptoin = txt_Descreption.Text,
                Type_Sand = Type_Sand.Text,
                Time = DateTime.Now,
                Issuer = My.Account,
                NameStore = My.CurrentShift.Name_Store,
                ID_Store = My.Account.ID_Store,
                Shift = My.CurrentShift,
            };
            if (Type_Sand.SelectedItem == null)
            {
                MessageBox.Show(Loc.T("Msg.Add_Storage_V2.SelectVoucherType"));
                return;
            }
            My.Entities.RasedEs.Add(RasedEObj);
            My.Entities.SaveChanges();
            MessageBox.Show(Loc.T("Msg.Add_Storage_V2.BalanceAdded"));

        }

        private static decimal ParseAmount(string text)
        {
            // Tries the current culture first and then the invariant one; if both fail, TryParse
            // leaves value at 0 and 0 is returned.
            if (!decimal.TryParse(text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out var value))
                decimal.TryParse(text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out value);
            return value;
        }

        /// <summary>
        /// Resets the three inputs. Btn_SaveUnits repeats the same resets inline.
        /// </summary>
        void clearitems()
        {
            txt_Amount.Text = "";
            txt_Convert_To_User.Text = "";
            txt_Descreption.Text = "";
        }

        /// <summary>
        /// Stores the positive side of a transfer. Its type label is fixed and does not depend on
        /// the selected voucher type.
        /// </summary>
        void AddToCashDrawe()
        {
            if (Type_Sand.SelectedItem == null)
            {
                MessageBox.Show(Loc.T("Msg.Add_Storage_V2.SelectVoucherType"));
                return;
            }
            var numberVal = ParseAmount(txt_Amount.Text);
            var AddRasedToCashDreObj = new AddRasedToCashDrawe()
            {
                Amount = numberVal,
                Description = txt_Descreption.Text,
                Type_Sand = "رصيد مستلم من الخزنة",
                Time = DateTime.Now,
                Issuer = My.Account,
                NameStore = My.CurrentShift.Name_Store,
                Shift = My.CurrentShift,
                ID_Store = My.Account.ID_Store,
            };
            if (Type_Sand.SelectedItem == null)
            {
                MessageBox.Show(Loc.T("Msg.Add_Storage_V2.SelectVoucherType"));
                return;
            }
            My.Entities.AddRasedToCashDrawes.Add(AddRasedToCashDreObj);
            My.Entities.SaveChanges();
            MessageBox.Show(Loc.T("Msg.Add_Storage_V2.BalanceAdded"));
        }

        /// <summary>
        /// Needs a recipient. Builds a journal entry with Bill_ID 1 and a request whose Issuer is
        /// the recipient and TheSender is the current user. Both records share one timestamp and
        /// are saved by a single SaveChanges.
        /// </summary>
        void insertDaftarToDat()
        {
            Accountant accountant = txt_Convert_To_User.SelectedItem as Accountant;
            if (accountant == null)
            {
                MessageBox.Show(Loc.T("Msg.Add_Storage_V2.SelectRecipientEmployee"));
                return;
            }
            var numberVal = ParseAmount(txt_Amount.Text);
            var timeval = DateTime.Now;
            var DaftarToDayObj = new DaftarToDay()
            {
                Bill_ID = 1,
                Type_Sand = "رصيد مستلم من الخزنة",
                Amount = numberVal,
                Time = timeval,
                Description = "رصيد مرحل من الخزنة الي درج النقدية",
                Issuer = My.Account,
                Shift = My.CurrentShift,
                NameStore = My.CurrentShift.Name_Store,
                NameMandoub = "0",
                ID_Store = My.Account.ID_Store,
            };
            var AccRequestSMoneyObj = new AccRequestSMoney()
            {
                Type = "وارد من الخزينة الي درج النقدية",
                Amount = numberVal, Time = timeval,
                Description = txt_Descreption.Text,
                Issuer = accountant,
                TheSender = My.Account.Username,
                consignee = txt_Convert_To_User.Text,
                OrderStatus = "لم يتم الإستلام",
            };
            My.Entities.DaftarToDays.Add(DaftarToDayObj);
            My.Entities.AccRequestSMoneys.Add(AccRequestSMoneyObj);
            My.Entities.SaveChanges();

            MessageBox.Show(Loc.T("Msg.Add_Storage_V2.JournalVoucherAdded"));
        }

        void insertDaftarToDatStartRased()
        {
            // Parses with the current culture only; unparsable text gives 0.
            decimal.TryParse(txt_Amount.Text, out var numberVal);
            var timeval = DateTime.Now;
            // Journal entry for an opening balance of the safe, with Bill_ID fixed at 1.
            var DaftarToDayObj = new DaftarToDay()
            {
                Bill_ID = 1,
                Type_Sand = "رصيد إفتتاحي للخزنة",
                Description = "رصيد إفتتاحي للخزنة",
                Amount = numberVal,
                Time = timeval,
                Issuer = My.Account,
                Shift = My.CurrentShift,
                NameStore = My.CurrentShift.Name_Store,
                NameMandoub = "0",
                ID_Store = My.Account.ID_Store,
            };
            My.Entities.DaftarToDays.Add(DaftarToDayObj);
            My.Entities.SaveChanges();

        }

        void AddRasedAw()
        {
            if (Type_Sand.SelectedItem == null)
            {
                MessageBox.Show(Loc.T("Msg.Add_Storage_V2.SelectVoucherType"));
                return;
            }
            // Unlike ParseAmount, this parse has no invariant-culture fallback.
            decimal.TryParse(txt_Amount.Text, out var numberVal);
            var RasedEObj = new RasedE()
            {
                Amount = numberVal,
                Descriptoin = txt_Descreption.Text,
                Type_Sand = Type_Sand.Text,
                Time = DateTime.Now,
                Issuer = My.Account,
                NameStore = My.CurrentShift.Name_Store,
                ID_Store = My.Account.ID_Store,
                Shift = My.CurrentShift,
            };
            if (Type_Sand.SelectedItem == null)
            {
                MessageBox.Show(Loc.T("Msg.Add_Storage_V2.SelectVoucherType"));
                return;
            }
            // Checks whether any tracked RasedE already carries the new object's ID before adding
            // it.
            if (My.Entities.RasedEs.Local.Any(x => x.ID == RasedEObj.ID))
            {
                MessageBox.Show(Loc.T("Msg.Add_Storage_V2.BalanceAlreadyEntered"));
                return;
            }
            My.Entities.RasedEs.Add(RasedEObj);
            My.Entities.SaveChanges();
            MessageBox.Show(Loc.T("Msg.Add_Storage_V2.BalanceAdded"));

        }

        void insertDaftarToDatAddRasedE()
        {
            decimal.TryParse(txt_Amount.Text, out var numberVal);
            var timeval = DateTime.Now;
            var DaftarToDayObj = new DaftarToDay()
            {
                Bill_ID = My.CurrentShift.SoldSandRasedE.Count + 1,
                Type_Sand = "رصيد مضاف للخزنة",
                Description = "رصيد مضاف للخزنة",
                Amount = numberVal,
                Time = timeval,
                Issuer = My.Account,
                Shift = My.CurrentShift,
                NameStore = My.CurrentShift.Name_Store,
                NameMandoub = "0",
                ID_Store = My.Account.ID_Store,
            };
            My.Entities.DaftarToDays.Add(DaftarToDayObj);
            My.Entities.SaveChanges();
        }

        private void Btn_SaveUnits(object sender, RoutedEventArgs e)
        {
            // Transfer path. It checks the recipient and then parses with the current culture,
            // falling back to the invariant one. The amount must be positive and at most the
            // balance: with a balance of 100, 120 is rejected. The three helpers then run in
            // order, and each saves on its own.
            if (Type_Sand.SelectedIndex == 2)
            {
                if (txt_Convert_To_User.SelectedItem == null)
                {
                    MessageBox.Show(Loc.T("Msg.Add_Storage_V2.SelectRecipientEmployee2"));
                    return;
                }
                // Local is current because the constructor and every save cycle call Load.
                var sum = My.Entities.RasedEs.Local.Sum(x => x.Amount);
                if (!decimal.TryParse(txt_Amount.Text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out decimal transferAmount))
                {
                    if (!decimal.TryParse(txt_Amount.Text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out transferAmount))
                    {
                        MessageBox.Show(Loc.T("Msg.Safe.InvalidAmount"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                }
                if (transferAmount <= 0)
                {
                    MessageBox.Show(Loc.T("Msg.Safe.AmountMustBePositive"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (transferAmount > sum)
                {
                    MessageBox.Show(Loc.T("Msg.Add_Storage_V2.NoBalanceInSafe"));
                    return;
                }
                Tr7elRasedE();
                AddToCashDrawe();
                insertDaftarToDat();
            }
            // The transfer path does not meet this check, because the condition is limited to
            // indices 0 and 1. For those, a non-positive or unparsable amount stops before any
            // write.
            if ((Type_Sand.SelectedIndex == 0 || Type_Sand.SelectedIndex == 1) && (!decimal.TryParse(txt_Amount.Text, out var balanceAmount) || balanceAmount <= 0))
            {
                MessageBox.Show(Loc.T("Msg.Safe.AmountMustBePositive"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Each type writes the RasedE first and then its own kind of journal entry.
            if (Type_Sand.SelectedIndex == 1)
            {
                AddRasedAw();
                insertDaftarToDatAddRasedE();
            }
            if (Type_Sand.SelectedIndex == 0)
            {
                AddRasedAw();
                insertDaftarToDatStartRased();
            }
            txt_Amount.Text = "";
            txt_Convert_To_User.Text = "";
            txt_Descreption.Text = "";

            // Reloads the table so the displayed total includes rows saved by the helpers above.
            My.Entities.RasedEs.Load();
            var sum2 = My.Entities.RasedEs.Local.Sum(x => x.Amount);
            txt_TotalR.Text = sum2.ToString("F1");

            txt_Convert_To_User.ItemsSource = My.Entities.Accountants.Local;
            txt_Convert_To_User.DisplayMemberPath = "Username";
        }

    }
}
