/*
 * Sets up a supplier window whose buttons are enabled from the signed-in account's permissions and
 * whose frame shows the supplier list. Each tab handler gives the active button the AddItemButton
 * style and the others SecondaryButton.
 */
using QuateFen.Helper;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace QuateFen.Windows.Suppliers
{
    /// <summary>Main Sup_v2.xaml etkileşim mantığı</summary>
    public partial class MainSup_V2 : Window
    {
        public MainSup_V2()
        {
            InitializeComponent();
            // Entries with an empty FieldName are skipped. Other allowed entries enable the
            // element of that name if it is a Button. This loop only enables.
            foreach (var perm in My.Account.Permissions.Where(q => (q.IsAllowed) && (q.FieldName != "")))
            {

                var button = this.FindName(perm.FieldName) as Button;
                if (button != null)
                {
                    button.IsEnabled = true;

                }
            }
            var converter = new System.Windows.Media.BrushConverter();
            Perm_MSup.Style = (Style)FindResource("AddItemButton");
            // Without permission for Perm_MSup, the frame is hidden.
            if (!Perm_MSup.IsEnabled)
            {
                fr_Main.Visibility = Visibility.Collapsed;
            }
           
        }

        private void AddSupplier_Click(object sender, RoutedEventArgs e)
        {
            var converter = new System.Windows.Media.BrushConverter();
            Perm_AddSup.Style = (Style)FindResource("AddItemButton");

            Perm_KSup.Style = (Style)FindResource("SecondaryButton");
            Perm_MSup.Style = (Style)FindResource("SecondaryButton");

            // Add stays marked active while the dialog is open. Only a false result reloads the
            // list and restores the list button as active.
            var r = WindowHelpers.ShowDialogOwned(new AddSup_V2(), this);
            if (r == false)
            {
                this.Show();

                fr_Main.Source = new Uri("CollectPaymentSup.xaml", UriKind.Relative);
                Perm_MSup.Style = (Style)FindResource("AddItemButton");
                Perm_KSup.Style = (Style)FindResource("SecondaryButton"); 
                Perm_AddSup.Style = (Style)FindResource("SecondaryButton");
            }
        }

        private void PrintBtnClick(object sender, RoutedEventArgs e)
        {
        }

        private void Checked(object sender, RoutedEventArgs e)
        {
        }

        private void AllSuppliers_Click(object sender, RoutedEventArgs e)
        {
            fr_Main.Source = new Uri("CollectPaymentSup.xaml", UriKind.Relative);

            var converter = new System.Windows.Media.BrushConverter();
            Perm_MSup.Style = (Style)FindResource("AddItemButton");

            Perm_KSup.Style = (Style)FindResource("SecondaryButton");
            Perm_AddSup.Style = (Style)FindResource("SecondaryButton");
        }

        private void Perm_KSup_Click(object sender, RoutedEventArgs e)
        {
            // Shows a message only, and the frame and styles stay as they were.
            MessageBox.Show(
                Loc.T("Msg.Suppliers.StatementUnavailable"),
                Loc.T("Common.Unavailable"),
                MessageBoxButton.OK,
                MessageBoxImage.Asterisk);
        }
    }
}
