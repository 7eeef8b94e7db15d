/*
 * Moves a waiting bill to another table by number, swaps the Color and Status of the old and new
 * table rows, then saves the entity context. Callers read TableNum and isSaved after the dialog
 * closes.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using QuateFen.Model;

namespace QuateFen.Windows.Sales
{
    /// <summary>
    /// Interaction logic for MoveTable.xaml
    /// </summary>
    public partial class MoveTable : Window
    {
        WaitingBill Bill;

        public MoveTable(WaitingBill bill)
        {
            InitializeComponent();
            Bill = bill;
        }

        public int TableNum = 0;
        public bool isSaved;

        private void MoveTableClick(object sender, RoutedEventArgs e)
        {
            if (!int.TryParse(Number.Text, out TableNum) || TableNum < 1)
            {
                MessageBox.Show(Helper.Loc.T("Msg.Tables.EnterValidTableNumber"), Helper.Loc.T("Common.Warning"), MessageBoxButton.OK,
                          MessageBoxImage.Hand);
                return;
            }


            var table = My.Entities.Tabless.FirstOrDefault(i => i.ID == Bill.TableID);
            // The typed number is matched against table IDs, so an unknown ID is reported the same
            // way as invalid input.
            var destTable = My.Entities.Tabless.FirstOrDefault(i => i.ID == TableNum);
            if (destTable == null)
            {
                MessageBox.Show(Helper.Loc.T("Msg.Tables.EnterValidTableNumber"), Helper.Loc.T("Common.Warning"), MessageBoxButton.OK,
                          MessageBoxImage.Hand);
                return;
            }
            // Red or Yellow marks the target as taken; any other color allows the move.
            if (destTable.Color == "Red" || destTable.Color == "Yellow")
            {
                MessageBox.Show(Helper.Loc.T("Msg.Tables.TargetTableOccupied"), Helper.Loc.T("Common.Warning"), MessageBoxButton.OK,
                          MessageBoxImage.Hand);
                return;
            }

            Bill.TableID = TableNum;

            // Holds the source values so the swap does not lose them when the source is
            // overwritten.
            var temp = new QuateFen.Model.Tables
            {
                Color = table.Color,
                Status = table.Status,
            };


            table.Color = destTable.Color;
            table.Status = destTable.Status;


            destTable.Color = temp.Color;
            destTable.Status = temp.Status;

            // One SaveChanges writes the bill's new TableID and both table rows together.
            My.Entities.SaveChanges();
            isSaved = true;
            Close();
        }
    }
}
