/*
 * A modal dialog for editing one decimal quantity. The constructor shows the starting value, and
 * an optional caption, with the value selected in AmountTxt. Save parses AmountTxt into the public
 * Amount field and sets DialogResult to whether the parse succeeded. Two checkboxes switch between
 * typing the amount directly in AmountTxt and typing a sheet count in AmountTxtS.
 * AmountTxtS_TextChanged converts that sheet count into AmountTxt using Q1 and txt_qty_Shret.
 * Callers should read Amount only after a true DialogResult.
 */
using QuateFen.Model;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuateFen.Windows
{
    /// <summary>
    /// Interaction logic for Quantity.xaml
    /// </summary>
    public partial class Quantity : Window
    {
        public decimal Amount;
        public decimal Discount;

        public Quantity(decimal amount = 1, string desc = "")
        {
            InitializeComponent();
            // An empty desc keeps the caption that the XAML defines.
            if (desc != "")
                EditQuantityTextBlock.Text = desc;
            // Current culture matches the parse in Save, so the number reads back the same.
            AmountTxt.Text = amount.ToString(System.Globalization.CultureInfo.CurrentCulture);
            // Focusing and selecting the text lets the user overwrite the default just by typing.
            AmountTxt.Focus();
            AmountTxt.SelectAll();
        }

        void Close(object sender, RoutedEventArgs e)
        {
            // Tells the caller the edit was cancelled; the parameterless Close below resolves to
            // Window.Close.
            DialogResult = false;
            Close();
        }

        void Save(object sender, RoutedEventArgs e)
        {
            // If the text does not parse, TryParse leaves Amount at 0 and DialogResult becomes
            // false, so the caller sees a cancel rather than a zero quantity.
            DialogResult = decimal.TryParse(AmountTxt.Text, out Amount);
            Close();
        }

        private void Chek1_Checked(object sender, RoutedEventArgs e)
        {
            if (chek1.IsChecked.GetValueOrDefault())
            {
                chek2.IsChecked = false;
                AmountTxt.Visibility = Visibility.Hidden;
                AmountTxtS.Visibility = Visibility.Visible;
            }
        }

        private void AmountTxtS_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Example: with Q1 = 12, txt_qty_Shret = 4 and 3 typed in AmountTxtS, AmountTxt
            // becomes 12 / 4 * 3 = 9. A zero or unparsable field leaves AmountTxt unchanged.
            if (!string.IsNullOrEmpty(AmountTxtS.Text) && !string.IsNullOrEmpty(txt_qty_Shret.Text)
                && decimal.TryParse(Q1.Text, out var perPack)
                && decimal.TryParse(txt_qty_Shret.Text, out var perSheet) && perSheet != 0
                && decimal.TryParse(AmountTxtS.Text, out var sheets))
                AmountTxt.Text = ((perPack / perSheet) * sheets).ToString();
        }

        private void Chek1_Click(object sender, RoutedEventArgs e)
        {
            // Unchecking chek1 by a click returns to direct entry in AmountTxt.
            if (chek1.IsChecked == false)
            {
                chek2.IsChecked = false;
                AmountTxt.Visibility = Visibility.Visible;
                AmountTxtS.Visibility = Visibility.Hidden;
            }
        }

        private void Chek2_Checked(object sender, RoutedEventArgs e)
        {
            if (chek2.IsChecked.GetValueOrDefault())
            {
                chek1.IsChecked = false;
                AmountTxt.Visibility = Visibility.Visible;
                AmountTxtS.Visibility = Visibility.Hidden;
            }
        }

        private void Chek2_Click(object sender, RoutedEventArgs e)
        {
            // Unchecking chek2 by a click switches to sheet entry in AmountTxtS.
            if (chek2.IsChecked == false)
            {
                chek1.IsChecked = false;
                AmountTxt.Visibility = Visibility.Hidden;
                AmountTxtS.Visibility = Visibility.Visible;
            }
        }
    }
}
