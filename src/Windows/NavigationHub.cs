using System.Linq;
using System.Windows;
using QuateFen.Helper;

namespace QuateFen.Windows
{
    /// <summary>
    /// Where the main layouts' buttons lead. A method whose area window is not in the build yet
    /// has an empty body; the issue that brings that window in joins it here.
    /// </summary>
    public static class NavigationHub
    {
        public static void OpenCashier() { }
        public static void OpenTheMenu() { }
        public static void OpenPurchases() { }
        public static void OpenProducts() { }
        public static void OpenRawStores() { }
        public static void OpenRawMovement() { }
        public static void OpenRecipe() { }
        public static void OpenStores() { }
        public static void OpenGroups() { }
        public static void OpenSuppliers() { }
        public static void OpenSupplierBills() { }
        public static void OpenCustomers() { }
        public static void OpenCustomerBills() { }
        public static void OpenDailyJournal() { }
        public static void OpenExpenses() { }
        public static void OpenUsers() { }
        public static void OpenEmployees() { }
        public static void OpenAttendance() { }
        public static void OpenSafe() { }
        public static void OpenShiftsReport() { }
        public static void OpenCharts() { }
        public static void OpenWhatsApp() { }
        public static void OpenBackup() => new Backup.Backup_UserControl().ShowDialog();
        public static void OpenSettings()
        {
            if (PermissionGate.Require(PermissionGate.Fields.Perm_Setting)) new Settings().Show();
        }
        public static void EndShift() { }

        /// <summary>
        /// Back to Login: every window closes and the session is cleared; a new sign-in opens the
        /// main layout again, and closing Login ends the program.
        /// </summary>
        public static void Logout()
        {
            Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            foreach (Window w in Application.Current.Windows.Cast<Window>().ToList()) w.Close();
            My.Account = null;
            My.CurrentShift = null;
            My.UserName = null;
            App.SignIn();
        }
    }
}
