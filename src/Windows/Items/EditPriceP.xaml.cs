using System.Windows;
using System.Windows.Controls;
using System.Globalization;

namespace QuateFen.Windows.Items
{
    /// <summary>
    /// Interaction logic for EditPriceP.xaml
    /// </summary>
    public partial class EditPriceP : Window
    {
        public EditPriceP(decimal amount = 1)
        {
            InitializeComponent();
            // Current culture writes the decimal separator, matching TryParse on save, which reads with
            // the current culture.
            AmountTxt.Text = amount.ToString(CultureInfo.CurrentCulture);
            AmountTxt.Focus();
            AmountTxt.SelectAll();
        }
        public decimal Amount;
        private void Save(object sender, RoutedEventArgs e)
        {
            // DialogResult is true only when the text parses; on failure Amount is left at zero,
            // so callers must check the result first.
            DialogResult = decimal.TryParse(AmountTxt.Text, out Amount);
            Close();
        }
    }
}
