/*
 * A dialog that lets the user pick one part of a group and a count, leaving the results in public
 * fields; Confirmed becomes true only after a button click with a whole count of at least one.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using QuateFen.Helper;
using QuateFen.Model;

namespace QuateFen.Windows.Sales
{
    public partial class ShowGroups : Window
    {
        public string SelectedGroup = "";
        public int Num = 1;
        public bool Confirmed = false;

        public ShowGroups(Group group)
        {
            InitializeComponent();
            GroupViewers.ItemsSource = group.PartGroups.ToList();
        }

        private void GroupBtnClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn)
            {
                SelectedGroup = btn.Content.ToString();
                // SelectedGroup is already set before parsing, and a failed TryParse writes 0 into
                // Num.
                if (!int.TryParse(Amount.Text, out Num))
                {
                    MessageBox.Show(Loc.T("Msg.Sales.EnterValidCount"));
                    return;
                }

                if (Num < 1)
                {
                    MessageBox.Show(Loc.T("Msg.Cashier.QtyAtLeastOne"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    // Num goes back to 1, but the window stays open and Confirmed stays false.
                    Num = 1;
                    return;
                }

                Confirmed = true;
                Close();
            }
        }
    }
}
