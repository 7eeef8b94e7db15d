/*
 * Dialog that applies a discount to a given total, as a percentage or a fixed amount, and shows
 * the change due against a paid amount typed on an on-screen keypad. Edits to the discount box or
 * a change of mode call refresh, which writes the discounted total and then calls RefreshChange to
 * compute paid minus that total. Save parses the discount into Amount and closes the window.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace QuateFen
{
    /// <summary>
    /// Interaction logic for Discount2.xaml
    /// </summary>
    public partial class Discount2 : Window
    {
        private readonly decimal totalAmount;
        public decimal Amount, PaidAmount,DiscountMoey;
       public  bool Saved;
        

        public Discount2(decimal totalAmount, decimal amount = 0)
        {
            InitializeComponent();
            AmountTxt.Text = amount.ToString();
            this.totalAmount = totalAmount;
            Txt_TotalBefore.Text = totalAmount.ToString("F2");
            // AmountTxt.Text is set before totalAmount is assigned, so any refresh triggered by
            // that TextChanged worked on a total of zero. This call recomputes with the real
            // total.
            refresh();
            TxtPerview_Paid.Focus();

            Methods.SetPermissions(this);

            // Once Methods.SetPermissions has run, the enabled state of Perm_Disc decides whether
            // the discount amount can be edited.
            if (!Perm_Disc.IsEnabled)
            {
                AmountTxt.IsEnabled = false;
            }
        }

        private void Save(object sender, RoutedEventArgs e)
        {

            // DialogResult is true only if the discount text parses. Saved is set either way, and
            // a failed parse leaves Amount at 0.
            DialogResult = decimal.TryParse(AmountTxt.Text, out Amount);
            Saved = true;
            Close();
        }

        private void refresh()
        {

            decimal discountAmount = 0;
            decimal totalAfterDiscount = 0;
            
            // Parsed with the current culture; unparsable text gives a discount of 0. For example,
            // a total of 200 with 10 gives 180 in percent mode and 190 in fixed mode.
            decimal.TryParse(AmountTxt.Text, out discountAmount);
            if (PDiscount100.IsChecked.Value)
            {

                totalAfterDiscount = totalAmount - (totalAmount * discountAmount / 100);
            }
            else
            {
                totalAfterDiscount = totalAmount - discountAmount;
            }
            Amount = discountAmount;
            // Written with the invariant culture because RefreshChange parses this text back with
            // the invariant culture.
            Txt_TotalAfterDiscount.Text = totalAfterDiscount.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
            RefreshChange();
        }

        private void txt_1_Click(object sender, RoutedEventArgs e)
        {
            TxtPerview_Paid.Text += "1";
        }

        private void txt_X_Click(object sender, RoutedEventArgs e)
        {
            // Keypad backspace: drops the last character and does nothing when the text is empty.
            if (TxtPerview_Paid.Text != "")
                TxtPerview_Paid.Text = TxtPerview_Paid.Text.Remove(TxtPerview_Paid.Text.Length - 1);
        }

        private void txt_2_Click(object sender, RoutedEventArgs e)
        {
            TxtPerview_Paid.Text += "2";
        }

        private void txt_3_Click(object sender, RoutedEventArgs e)
        {
            TxtPerview_Paid.Text += "3";
        }

        private void txt_4_Click(object sender, RoutedEventArgs e)
        {
            TxtPerview_Paid.Text += "4";
        }

        private void txt_5_Click(object sender, RoutedEventArgs e)
        {
            TxtPerview_Paid.Text += "5";
        }

        private void txt_6_Click(object sender, RoutedEventArgs e)
        {
            TxtPerview_Paid.Text += "6";
        }

        private void txt_7_Click(object sender, RoutedEventArgs e)
        {
            TxtPerview_Paid.Text += "7";
        }

        private void txt_8_Click(object sender, RoutedEventArgs e)
        {
            TxtPerview_Paid.Text += "8";
        }

        private void txt_9_Click(object sender, RoutedEventArgs e)
        {
            TxtPerview_Paid.Text += "9";
        }

        private void txt_0_Click(object sender, RoutedEventArgs e)
        {
            TxtPerview_Paid.Text += "0";
        }

        private void txt_Point_Click(object sender, RoutedEventArgs e)
        {
            TxtPerview_Paid.Text += ".";
        }

        private void AmountTxt_TextChanged(object sender, TextChangedEventArgs e)
        {
            refresh();
        }

        private void DiscountMode_Changed(object sender, RoutedEventArgs e)
        {
            // Mode change events can fire while InitializeComponent is still building the window,
            // before the controls that refresh reads exist.
            if (!IsInitialized) return;
            refresh();
        }

        private void RefreshChange()
        {
            // Returns early if called during window construction, when these controls may not
            // exist yet.
            if (txt_B2ai == null || TxtPerview_Paid == null || Txt_TotalAfterDiscount == null)
                return;

            decimal total;
            decimal paid;

            if (!decimal.TryParse(
                    Txt_TotalAfterDiscount.Text,
                    System.Globalization.NumberStyles.Any,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out total))
                return;

            // If either text fails to parse, such as an empty keypad entry or one with two points,
            // the method returns and txt_B2ai keeps its previous value.
            if (!decimal.TryParse(
                    TxtPerview_Paid.Text,
                    System.Globalization.NumberStyles.Any,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out paid))
                return;

            // A positive result is change to give back: paying 200 against 180 shows 20.
            // Underpayment shows a negative number.
            decimal remaining = paid - total;

            txt_B2ai.Text = remaining.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
        }
        private void TxtPerview_Paid_TextChanged(object sender, TextChangedEventArgs e)
        {
            RefreshChange();
        }

    }
}
