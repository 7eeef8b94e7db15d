/*
 * Dialog that shows a customer's or supplier's name, code and current wallet text and collects an
 * amount. After the window closes, callers read Amount, saved and printing; saved becomes true
 * only when the typed text parses as a decimal.
 */
using QuateFen.Helper;
using QuateFen.Model;
using System.Windows;
using System.Windows.Markup;

namespace QuateFen.Windows
{
    public partial class AmountEntryWindow : Window, IComponentConnector
    {
        public decimal Amount;
        /// <summary>
        /// Stays false unless Save succeeds, so callers can tell a confirmed amount from a closed
        /// window.
        /// </summary>
        public bool saved;
        public bool printing = true;
        /// <summary>
        /// A non-null customer is used ahead of the supplier. The amount box is focused and
        /// selected so typing replaces its content.
        /// </summary>
        public AmountEntryWindow(Customer cust = null, Supplier sup = null)
        {
            InitializeComponent();
            if (cust != null)
            {
                Name.Text = cust.Name;
                Code.Text = cust.CodeCust;
                OldRased.Text = cust.CurrentWalletRep;
            }
            else
            {
                Name.Text = sup.Name;
                Code.Text = sup.CodeSup;
                OldRased.Text = sup.CurrentWalletRep;
            }
            AmountTxt.Focus();
            AmountTxt.SelectAll();
        }

        private void Save(object sender, RoutedEventArgs e)
        {
            // On a failed parse, Amount is zero and the window stays open.
            if (!decimal.TryParse(AmountTxt.Text, out Amount))
            {
                MessageBox.Show(Loc.T("Msg.Common.EnterValidAmount"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            saved = true;
            // The checkbox state is read only at save time.
            printing = printbill.IsChecked.Value;
            Close();
        }

        private void PrintingValueChanged(object sender, RoutedEventArgs e)
        {
            // Shows the print-type choice only while printing is ticked.
            printingType.Visibility = printbill.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
