using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace QuateFen.Windows.Sales
{
    /// <summary>
    /// Interaction logic for EditPrice.xaml
    /// </summary>
    public partial class EditPrice : Window
    {
        public decimal Amount = 0;

        public EditPrice(decimal amount = 1)
        {
            InitializeComponent();
            AmountTxt.Text = amount.ToString(CultureInfo.CurrentCulture);
            AmountTxt.Focus();
            AmountTxt.SelectAll();
        }

        private void Save(object sender, RoutedEventArgs e)
        {
            // DialogResult is false on unparsable input; parsing uses the current culture, as
            // does the initial text.
            DialogResult = decimal.TryParse(AmountTxt.Text, out Amount);
            Close();
        }
    }
}
