using System.Data.Entity;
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
        public static void OpenCashier()
        {
            if (!PermissionGate.Require(PermissionGate.Fields.Perm_Sales)) return;
            // NewBill reads the open shift.
            if (My.CurrentShift == null) { MessageBox.Show(Loc.T("Msg.Shift.OpenShiftFirst")); return; }
            // An open cashier is brought forward, so a bill in progress is kept.
            var open = Application.Current.Windows.OfType<Sales.SalesCNewDesV3>().FirstOrDefault();
            if (open == null) { new Sales.SalesCNewDesV3().Show(); return; }
            if (open.WindowState == WindowState.Minimized) open.WindowState = WindowState.Maximized;
            open.Activate();
        }
        public static void OpenTheMenu() { if (PermissionGate.Require(PermissionGate.Fields.Perm_TheMenu)) { My.Entities.Groups.Load(); new Stores1.Menu_V2().Show(); } }
        public static void OpenPurchases()
        {
            if (!PermissionGate.Require(PermissionGate.Fields.Perm_Pu)) return;
            // PurchasesNew writes to the open shift's journal.
            if (My.CurrentShift == null) { MessageBox.Show(Loc.T("Msg.Shift.OpenShiftFirst")); return; }
            new Purchases.PurchasesNew().Show();
        }
        public static void OpenProducts() { if (PermissionGate.Require(PermissionGate.Fields.Perm_Prod)) new Stores1.ItemStorage().Show(); }
        public static void OpenRawStores() { if (PermissionGate.Require(PermissionGate.Fields.Perm_Prod)) { My.Entities.Stores.Load(); My.Entities.Suppliers.Load(); My.Entities.Units.Load(); My.Entities.Groups.Load(); new Items.AddItem().Show(); } }
        public static void OpenRawMovement() { if (PermissionGate.Require(PermissionGate.Fields.Perm_Prod)) new Items.TRItems(null, true).Show(); }
        public static void OpenRecipe() { if (PermissionGate.Require(PermissionGate.Fields.Perm_recipy)) new Stores1.ItemRecipy().Show(); }
        public static void OpenStores() { if (PermissionGate.Require(PermissionGate.Fields.Perm_Prod)) { My.Entities.Groups.Load(); new Stores1.A_Store().Show(); } }
        public static void OpenGroups() { if (PermissionGate.Require(PermissionGate.Fields.Perm_MGroup)) { My.Entities.Groups.Load(); new Groups.AddGroups().Show(); } }
        public static void OpenSuppliers() { My.Entities.Suppliers.Load(); new Suppliers.MainSup_V2().Show(); }
        public static void OpenSupplierBills() { if (PermissionGate.Require(PermissionGate.Fields.Perm_BillPu)) new Purchases.BillPurchases().Show(); }
        public static void OpenCustomers() => new Cust.MainCust_V2().Show();
        public static void OpenCustomerBills() { if (PermissionGate.Require(PermissionGate.Fields.Perm_BillSales)) new Bills.BillSales_V2().Show(); }
        public static void OpenDailyJournal() { if (PermissionGate.Require(PermissionGate.Fields.Perm_DafterofToday)) new Dafter.Dafters_V3().ShowDialog(); }
        public static void OpenExpenses() { if (PermissionGate.Require(PermissionGate.Fields.Perm_Expenses)) new Expenses.Add_Ext_V2().ShowDialog(); }
        public static void OpenUsers() => new Laborers.AddWorker_V3().Show();
        public static void OpenEmployees() => new Stuff.Stuff().Show();
        public static void OpenAttendance() => new Stuff.StaffAttendance().Show();
        public static void OpenSafe() { if (PermissionGate.Require(PermissionGate.Fields.Perm_ReportRRased)) new StorageMoney.T_Storage().ShowDialog(); }
        public static void OpenShiftsReport() { if (PermissionGate.Require(PermissionGate.Fields.Perm_ReportShift)) new Shifts.ReportTrackingShifts().ShowDialog(); }
        public static void OpenCharts() { if (PermissionGate.Require(PermissionGate.Fields.Perm_Charts)) new Charts.ChartsDashboard().ShowDialog(); }
        public static void OpenWhatsApp() => new WhatsApp.WhatsAppOrdersWindow().Show();
        public static void OpenBackup() => new Backup.Backup_UserControl().ShowDialog();
        public static void OpenSettings()
        {
            if (PermissionGate.Require(PermissionGate.Fields.Perm_Setting)) new Settings().Show();
        }
        public static void EndShift()
        {
            // End_Shift reads the open shift in its constructor.
            if (My.CurrentShift == null) { MessageBox.Show(Loc.T("Msg.Shift.NoOpenShift")); return; }
            new Shifts.End_Shift().ShowDialog();
        }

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
