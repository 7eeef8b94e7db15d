/*
 * Collects a new worker's details from a form, checks them, and adds and saves the worker through
 * the shared My.Entities context. The pay-type combo box and the join date picker keep the pay
 * date one month, seven days or zero days after the join date. The save handler stores the pay
 * date exactly as the picker then shows it. After a successful save only the text fields are
 * cleared.
 */
using QuateFen.Helper;
using QuateFen.Model;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace QuateFen.Windows.Stuff
{
    /// <summary>
    /// Interaction logic for AddStuff.xaml
    /// </summary>
    public partial class AddStuff_V2 : Window
    {
        /// <summary>
        /// Grows by one for each worker saved from this window instance and is kept only in memory.
        /// </summary>
        List<Workers> workerList = new List<Workers>();
        public AddStuff_V2()
        {
            InitializeComponent();
            // Both pickers start at the current date and time, so the required-date check passes
            // unless the user clears one.
            joinDate.SelectedDate = System.DateTime.Now;
            End_Date.SelectedDate = System.DateTime.Now;
        }
        /// <summary>
        /// Clears only the text boxes, while the pay type, the ByDay box and both dates stay for
        /// the next entry.
        /// </summary>
        private void RemoveData()
        {
            #region Remove old data
            StuffName.Text = "";
            StuffId.Text = "";
            Salary.Text = "";
            Jop.Text = "";
            Salary.Text = "";
            Phone.Text = "";
            Address.Text = "";
            #endregion
        }
     
        private void btn_SaveData_Click(object sender, RoutedEventArgs e)
        {
            // An empty required field or date stops the save before anything is parsed or stored.
            // A field with only spaces counts as filled.
            if (StuffName.Text == "" || StuffId.Text == "" || Salary.Text == "" || Jop.Text == "" || com_TypeSalary.Text == ""
                || joinDate.SelectedDate == null || End_Date.SelectedDate == null)
            {
                MessageBox.Show(
                    Loc.T("Msg.AddStuff_V2.FillAllFields"),
                    Loc.T("Msg.Staff.ManagementTitle"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
                return;
            }
            // A salary that fails to parse, such as text with letters, is stored as zero instead
            // of stopping the save.
            decimal.TryParse(Salary.Text, out decimal salary);
            if (com_TypeSalary.SelectedIndex == 0)
            {
                End_Date.SelectedDate.Value.AddMonths(1);
            }
            if (com_TypeSalary.SelectedIndex == 1)
            {
                End_Date.SelectedDate.Value.AddDays(7);
            }
            if (com_TypeSalary.SelectedIndex == 2)
            {
                End_Date.SelectedDate.Value.AddDays(0);
            }

            Workers worker = new Workers
            {
                Name = StuffName.Text,
                Code = StuffId.Text,
                DateAdd = joinDate.SelectedDate.Value,
                DateSallary = End_Date.SelectedDate.Value,
                Type_Salary = com_TypeSalary.Text,
                Phone = Phone.Text,
                Address = Address.Text,
                Occupation = Jop.Text,
                Salary = salary
            };
            // A checked ByDay box sets workdays to 1 and an unchecked one to 30.
            if (ByDay.IsChecked.Value)
            {
                worker.workdays = 1;
            }
            else
            {
                worker.workdays = 30;
            }

            // Only workers already tracked in the context's Local view are checked, with exact
            // case-sensitive equality, so a name that differs only in case passes.
            if (My.Entities.Workerss.Local.Any(x => x.Name == worker.Name))
            {
                MessageBox.Show(
                    Loc.T("Msg.AddStuff_V2.NameExists"));
                return;
            }
            My.Entities.Workerss.Add(worker);
            // The form is cleared only after a successful save, so a failed save keeps the user's
            // input. The unsaved worker is detached, so a retry or a later save does not insert it.
            try { My.Entities.SaveChanges(); }
            catch { My.Entities.Entry(worker).State = System.Data.Entity.EntityState.Detached; throw; }

            MessageBox.Show(
                Loc.T("Msg.AddStuff_V2.EmployeeAdded"));
            // Reached only after SaveChanges returned without throwing.
            workerList.Add(worker);
            RemoveData();

        }

        /// <summary>
        /// Index 0 puts the pay date one month after the join date, index 1 seven days after, and
        /// index 2 on the join date. Other indexes leave it unchanged. AddMonths clamps to the
        /// month's last day, so a join on the 31st before a 30-day month gives the 30th.
        /// </summary>
        private void com_TypeSalary_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With the join date cleared there is nothing to count from.
            if (joinDate.SelectedDate == null) return;
            if(com_TypeSalary.SelectedIndex==0)
            {
                // Setting Text makes the picker parse the string into SelectedDate, which the save
                // handler reads.
                End_Date.Text = joinDate.SelectedDate.Value.AddMonths(1).ToShortDateString();
            }
            if (com_TypeSalary.SelectedIndex == 1)
            {
                End_Date.Text = joinDate.SelectedDate.Value.AddDays(7).ToShortDateString();
            }
            if (com_TypeSalary.SelectedIndex == 2)
            {
                End_Date.Text = joinDate.SelectedDate.Value.AddDays(0).ToShortDateString();
            }
        }

        /// <summary>
        /// Applies the pay-type offsets again, so a new join date moves the pay date with it.
        /// </summary>
        private void joinDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the picker leaves SelectedDate null; the pay date is then left as it is.
            if (joinDate.SelectedDate == null) return;
            if (com_TypeSalary.SelectedIndex == 0)
            {
                End_Date.Text = joinDate.SelectedDate.Value.AddMonths(1).ToShortDateString();
            }
            if (com_TypeSalary.SelectedIndex == 1)
            {
                End_Date.Text = joinDate.SelectedDate.Value.AddDays(7).ToShortDateString();
            }
            if (com_TypeSalary.SelectedIndex == 2)
            {
                End_Date.Text = joinDate.SelectedDate.Value.AddDays(0).ToShortDateString();
            }
        }

        private void End_Date_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
