/*
 * Customer hub window that enables the buttons the signed-in account is allowed to use and shows
 * customer pages in the fr_Main frame. It hides that frame when Perm_Mcust stays disabled. Each
 * navigation swaps button styles so that the active section uses AddItemButton and the others use
 * SecondaryButton. Adding a customer opens AddCust_V2 as an owned dialog, and the customer list is
 * loaded from CollectPayment.xaml.
 */
using QuateFen.Model;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace QuateFen.Windows.Cust
{
    /// <summary>
    /// Interaction logic for MainCust_V2.xaml
    /// </summary>
    public partial class MainCust_V2 : Window
    {
        public MainCust_V2()
        {
            InitializeComponent();
            QuateFen.Helper.StartupLoadWindowSelector.EnsureFullBillsLoaded();
            // Only allowed permissions with a non-empty FieldName are used, and a name that does
            // not resolve to a Button in this window is skipped; buttons without a matching
            // permission keep their XAML state.
            foreach (var field in My.Account.Permissions
            .Where(q => q.IsAllowed == true && q.FieldName != ""))
            {
                if (this.FindName(field.FieldName) is Button out_but)
                    out_but.IsEnabled = true;
            }
            // Perm_Mcust still being disabled here means no permission enabled it, so the content
            // frame is hidden.
            if (Perm_Mcust.IsEnabled == false)
            {
                fr_Main.Visibility = Visibility.Collapsed;
            }
            var converter = new System.Windows.Media.BrushConverter();
            Perm_Mcust.Style = (Style)this.FindResource("AddItemButton");
        }
        private void btn_AddCust(object sender, RoutedEventArgs e)
        {
            var converter = new BrushConverter();
            Perm_AddCust.Style = (Style)this.FindResource("AddItemButton");
            Perm_Kcust.Style = (Style)this.FindResource("SecondaryButton");
            Perm_Mcust.Style = (Style)this.FindResource("SecondaryButton");
            // Only a false dialog result reloads the list and restores the list highlight; any
            // other result leaves the add button highlighted.
            if (QuateFen.Helper.WindowHelpers.ShowDialogOwned(new AddCust_V2(), this) == false)
            {
                this.Show();
                fr_Main.Source = new Uri("CollectPayment.xaml", UriKind.Relative);
                Perm_Mcust.Style = (Style)this.FindResource("AddItemButton");
                Perm_Kcust.Style = (Style)this.FindResource("SecondaryButton");
                Perm_AddCust.Style = (Style)this.FindResource("SecondaryButton");
            }
        }
        private void PrintBtnClick(object sender, RoutedEventArgs e)
        {
        } 
      
      
        private void Checked(object sender, RoutedEventArgs e)
        {
        
        } 
        private void btn_AllCus(object sender, RoutedEventArgs e)
        {
            fr_Main.Source = new Uri("CollectPayment.xaml", UriKind.Relative);
            var converter = new BrushConverter();
            Perm_Mcust.Style = (Style)this.FindResource("AddItemButton");
            Perm_Kcust.Style = (Style)this.FindResource("SecondaryButton");
            Perm_AddCust.Style = (Style)this.FindResource("SecondaryButton");
        }

       
        /// <summary>
        /// The statement button only shows a localized notice that the feature is unavailable.
        /// </summary>
        private void Perm_Kcust_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show(QuateFen.Helper.Loc.T("Cust.Statement.Unavailable"), QuateFen.Helper.Loc.T("Common.Unavailable"), MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
