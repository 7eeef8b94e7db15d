/*
 * Edits an existing employee record in place. The constructor copies the given Workers entity into
 * the form, and the save handler checks the required fields, writes the form back onto that same
 * entity and commits through the shared My.Entities context before closing.
 * NumberValidationTextBox limits typed input to digits.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Text.RegularExpressions;
using QuateFen.Helper;
using QuateFen.Model;
using MessageBox = System.Windows.MessageBox;

namespace QuateFen.Windows.Stuff
{
    public partial class UpdateStuff : Window
    {
        /// <summary>
        /// The entity being edited; the save handler assigns to it directly rather than to a copy.
        /// </summary>
        private Workers Workers;
        public UpdateStuff(Workers worker)
        {
            InitializeComponent();
            Workers = worker;
            DebtorName.Text = worker.Name;
            com_TypeSalary.Text = worker.Type_Salary;
            CodeNa.Text = worker.Code;
            Number.Text = worker.Phone;
            Company.Text = worker.Address;
            Jop.Text = worker.Occupation;
            decimal price = worker.Salary;
            // The salary is shown as its absolute value, so a negative stored salary is saved back
            // as positive unless edited.
            Salary.Text = Math.Abs(price).ToString();
            Company.Text = worker.Address;
            joinDate.Text = worker.DateAdd.ToLongDateString();
            salaryDate.Text = worker.DateSallary.ToLongDateString();

        }

        private void btn_SaveCust(object sender, RoutedEventArgs e)
        {
            if (DebtorName.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Customers.EnterName"), Loc.T("Msg.Staff.EmployeesTitle"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (Number.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Common.EnterPhone"), Loc.T("Msg.Staff.EmployeesTitle"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (Company.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Customers.EnterAddress"), Loc.T("Msg.Staff.EmployeesTitle"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (com_TypeSalary.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Staff.EnterSalaryType"), Loc.T("Msg.Staff.EmployeesTitle"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }


            // An unparsable salary is saved as 0.
            decimal.TryParse(Salary.Text, out decimal _Salary);
            // SelectedDate is nullable, so .Value throws InvalidOperationException if a date
            // picker has no selection; that happens before any field is assigned.
            Workers.DateAdd = joinDate.SelectedDate.Value;
            Workers.DateSallary = salaryDate.SelectedDate.Value;
            Workers.Type_Salary = com_TypeSalary.Text;
            Workers.Name = DebtorName.Text;
            Workers.Phone = Number.Text;
            Workers.Address = Company.Text;
            Workers.Code = CodeNa.Text;
            Workers.Occupation = Jop.Text;
            Workers.Salary = _Salary;
            My.Entities.SaveChanges();
            MessageBox.Show(Loc.T("Msg.Customers.UpdatedSuccessfully"), Loc.T("Cust.Plural"), MessageBoxButton.OK, MessageBoxImage.Information);
            Close();
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Rejects typed text containing any non-digit: "7" passes while "7a", "-" or "." is
            // blocked.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
    }
}
