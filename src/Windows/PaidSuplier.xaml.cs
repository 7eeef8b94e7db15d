using System.Globalization;
using System.Windows;

namespace QuateFen.Windows
{
    /// <summary>
    /// Interaction logic for PaidSuplier.xaml
    /// </summary>
    public partial class PaidSuplier : Window
    {
        public decimal Amount;

        /// <summary>
        /// Default amount is 1; an empty description keeps the text set in XAML.
        /// </summary>
        public PaidSuplier(decimal amount = 1, string desc = "")
        {
            InitializeComponent();
            if (desc != "")
                DescriptionTextBlock.Text = desc;

            // Written in the current culture, which Save parses with, so the amount reads back
            // unchanged.
            AmountTxt.Text = amount.ToString(CultureInfo.CurrentCulture);
            AmountTxt.Focus();
            AmountTxt.SelectAll();
        }

        private void Close(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void Save(object sender, RoutedEventArgs e)
        {
            // Amount holds the parsed value only when parsing succeeds; a false dialog result
            // tells the caller to ignore it.
            this.DialogResult = decimal.TryParse(AmountTxt.Text, out Amount);
            this.Close();
        }
    }
}
