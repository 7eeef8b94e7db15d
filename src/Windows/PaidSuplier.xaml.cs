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

            // Parsing in Save uses the current culture, so this invariant text may not parse back
            // where the decimal separator differs.
            AmountTxt.Text = amount.ToString(CultureInfo.InvariantCulture);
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
