/*
 * A single permission entry for an Accountant: a PermissionFields value and an IsAllowed flag,
 * linked back to the user through the Permissions member. Desp, Category and FieldName are
 * read-only and are computed from Field on every read. Desp turns each field into display text by
 * passing a resource key to Loc.T, Category sorts the same fields into nine named groups, and
 * FieldName returns the enum member's name. Both switches cover the same 33 fields, so a new
 * PermissionFields member needs a case in each; without them it shows an empty Desp and the
 * catch-all category.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace QuateFen.Model
{
    public class PermissionEntity : NotifyBase
    {
        
        /// <summary>
        /// The key is spelled Id here, while the other model classes use ID.
        /// </summary>
        private int m_Id;
        /// <summary>
        /// Table's key field
        /// </summary>
        [Key]
        public int Id
        {
            get { return m_Id; }
            set
            {
                this.SetWithNotif(ref m_Id, value);
            }
        }
         
        /// <summary>
        /// Desp is recomputed on each read and never cached, so it always follows the current Field
        /// and whatever Loc.T returns at that moment.
        /// </summary>
        public string Desp
        {
            get {
                switch (Field)
                {
                    // Each case passes exactly one key to Loc.T. Some keys sit under the
                    // Ui.PermissionEntity prefix, and others come from prefixes such as Cust.Main,
                    // Staff.Main or Shift.Now.
                    case PermissionFields.Perm_Setting:
                        return QuateFen.Helper.Loc.T("Ui.PermissionEntity.Setting");
                        case PermissionFields.Perm_MGroup:
                        return QuateFen.Helper.Loc.T("Ui.PermissionEntity.GroupsScreen");
                    case PermissionFields.Perm_AddCust:
                        return QuateFen.Helper.Loc.T("Ui.PermissionEntity.AddCustomer");
                    case PermissionFields.Perm_Kcust:
                        return QuateFen.Helper.Loc.T("Cust.Main.Statement");
                    case PermissionFields.Perm_Mcust:
                        return QuateFen.Helper.Loc.T("Cust.Main.Manage");
                    case PermissionFields.Perm_AddSup:
                        return QuateFen.Helper.Loc.T("Store.ItemForm.AddSupplier");
                    case PermissionFields.Perm_KSup:
                        return QuateFen.Helper.Loc.T("Rpt.SupplierStatement");
                    case PermissionFields.Perm_MSup:
                        return QuateFen.Helper.Loc.T("Sup.Main.Manage");
                    case PermissionFields.Perm_AddM:
                        return QuateFen.Helper.Loc.T("Ui.PermissionEntity.AddEmployee");
                    case PermissionFields.Perm_SarfRateb:
                        return QuateFen.Helper.Loc.T("Staff.Main.PaySalary");
                    case PermissionFields.Perm_MStuff:
                        return QuateFen.Helper.Loc.T("Staff.Main.Manage");
                    case PermissionFields.Perm_TracM:
                        return QuateFen.Helper.Loc.T("Staff.Main.TrackEmployee");
                    case PermissionFields.Perm_BillSales:
                        return QuateFen.Helper.Loc.T("Ui.PermissionEntity.CustomerInvoices");
                    case PermissionFields.Perm_BillPu:
                        return QuateFen.Helper.Loc.T("Ui.PermissionEntity.SupplierInvoices");
                    case PermissionFields.Perm_ReportShift:
                        return QuateFen.Helper.Loc.T("Ui.PermissionEntity.ShiftReports");
                    case PermissionFields.Perm_ReportCashDra:
                        return QuateFen.Helper.Loc.T("Ui.PermissionEntity.CashDrawerReports");
                    case PermissionFields.Perm_D_A_Sales:
                        return QuateFen.Helper.Loc.T("Dafter.Analyzer.WindowTitle");
                    case PermissionFields.Perm_ReportRRased:
                        return QuateFen.Helper.Loc.T("Ui.PermissionEntity.SafeBalances");
                    case PermissionFields.Perm_Pu:
                        return QuateFen.Helper.Loc.T("Ui.PermissionEntity.RecordPurchaseInvoice");
                    case PermissionFields.Perm_AddUser:
                        return QuateFen.Helper.Loc.T("Ui.PermissionEntity.AddUser");
                    case PermissionFields.Perm_Expenses:
                        return QuateFen.Helper.Loc.T("Ui.PermissionEntity.RecordExpenses");
                    case PermissionFields.Perm_Sales:
                        return QuateFen.Helper.Loc.T("Ui.PermissionEntity.TablesHall");
                    case PermissionFields.Perm_DafterofToday:
                        return QuateFen.Helper.Loc.T("Ledger.Main.WindowTitle");
                    case PermissionFields.Perm_Stati:
                        return QuateFen.Helper.Loc.T("Ui.PermissionEntity.Inquiries");
                    case PermissionFields.Perm_EditUser:
                        return QuateFen.Helper.Loc.T("Users.Edit.Title");

                    case PermissionFields.Perm_recipy:
                        return QuateFen.Helper.Loc.T("Ui.PermissionEntity.RecipeSystem");
                    case PermissionFields.Perm_TheMenu:
                        return QuateFen.Helper.Loc.T("Ui.PermissionEntity.EditMenu");
                    case PermissionFields.Perm_Disc:
                        return QuateFen.Helper.Loc.T("Ui.PermissionEntity.CustomerDiscount");
                    case PermissionFields.Perm_Prod:
                        return QuateFen.Helper.Loc.T("Ui.PermissionEntity.ProductsStore");

                    case PermissionFields.Perm_Charts:
                        return QuateFen.Helper.Loc.T("Charts.Main.WindowTitle");
                    case PermissionFields.Perm_ReturnSales:
                        return QuateFen.Helper.Loc.T("Shift.Now.SalesReturns");
                    case PermissionFields.Perm_ReturnPu:
                        return QuateFen.Helper.Loc.T("Shift.Now.PurchaseReturns");
                    case PermissionFields.Perm_Backup:
                        return QuateFen.Helper.Loc.T("Ui.PermissionEntity.BackupRestore");
                    // A field without a case returns an empty string without calling Loc.T, which
                    // differs from the default branch in Category.
                    default:
                        return "";
                }


            }
            
        }

        /// <summary>
        /// FieldName uses the enum's ToString. A defined member yields its identifier, so
        /// Perm_Setting gives "Perm_Setting"; an undefined numeric value yields its digits.
        /// </summary>
        public string FieldName { get { return Field.ToString(); } }

        /// <summary>
        /// Category groups fields by stacking case labels that share one return. For example,
        /// Perm_Kcust and Perm_Disc both land in the Cust.Plural group.
        /// </summary>
        public string Category
        {
            get
            {
                switch (Field)
                {
                    case PermissionFields.Perm_Setting:
                    case PermissionFields.Perm_AddUser:
                    case PermissionFields.Perm_EditUser:
                    case PermissionFields.Perm_Backup:
                        return QuateFen.Helper.Loc.T("Ui.PermissionEntity.CatSystemUsers");

                    case PermissionFields.Perm_AddCust:
                    case PermissionFields.Perm_Kcust:
                    case PermissionFields.Perm_Mcust:
                    case PermissionFields.Perm_Disc:
                        return QuateFen.Helper.Loc.T("Cust.Plural");

                    case PermissionFields.Perm_AddSup:
                    case PermissionFields.Perm_KSup:
                    case PermissionFields.Perm_MSup:
                        return QuateFen.Helper.Loc.T("Msg.Suppliers.Title");

                    case PermissionFields.Perm_AddM:
                    case PermissionFields.Perm_SarfRateb:
                    case PermissionFields.Perm_MStuff:
                    case PermissionFields.Perm_TracM:
                        return QuateFen.Helper.Loc.T("Msg.Staff.EmployeesTitle");

                    // Perm_Sales and Perm_D_A_Sales are grouped with the sales invoice fields
                    // rather than under the reports key.
                    case PermissionFields.Perm_BillSales:
                    case PermissionFields.Perm_D_A_Sales:
                    case PermissionFields.Perm_Sales:
                    case PermissionFields.Perm_ReturnSales:
                        return QuateFen.Helper.Loc.T("Ui.PermissionEntity.CatSalesInvoices");

                    case PermissionFields.Perm_BillPu:
                    case PermissionFields.Perm_Pu:
                    case PermissionFields.Perm_ReturnPu:
                        return QuateFen.Helper.Loc.T("Ledger.Group.Purchases");

                    case PermissionFields.Perm_MGroup:
                    case PermissionFields.Perm_recipy:
                    case PermissionFields.Perm_TheMenu:
                    case PermissionFields.Perm_Prod:
                        return QuateFen.Helper.Loc.T("Ui.PermissionEntity.CatInventory");

                    // Perm_Expenses and Perm_DafterofToday share the finance key with
                    // Perm_ReportCashDra and Perm_ReportRRased. Perm_ReportShift instead goes
                    // under the reports key.
                    case PermissionFields.Perm_ReportCashDra:
                    case PermissionFields.Perm_ReportRRased:
                    case PermissionFields.Perm_Expenses:
                    case PermissionFields.Perm_DafterofToday:
                        return QuateFen.Helper.Loc.T("Ui.PermissionEntity.CatFinance");

                    case PermissionFields.Perm_ReportShift:
                    case PermissionFields.Perm_Stati:
                    case PermissionFields.Perm_Charts:
                        return QuateFen.Helper.Loc.T("Ui.PermissionEntity.CatReports");

                    // Unlike Desp, this fallback still calls Loc.T, so an unmapped field shows the
                    // text for the catch-all category key.
                    default:
                        return QuateFen.Helper.Loc.T("Ui.PermissionEntity.CatOther");
                }
            }
        }

        /// <summary>
        /// Field drives Desp, Category and FieldName, and this class registers no relation from
        /// Field to any of them.
        /// </summary>
        private PermissionFields m_Field;


        public PermissionFields Field
        {
            get { return m_Field; }
            set
            {
                this.SetWithNotif(ref m_Field, value);
            }
        }
        /// <summary>
        /// IsAllowed starts as false on a new instance, because a bool field defaults to false.
        /// </summary>
        private bool m_IsAllowed;


        public bool IsAllowed
        {
            get { return m_IsAllowed; }
            set
            {
                this.SetWithNotif(ref m_IsAllowed, value);
            }
        }
        private Accountant m_User;


        /// <summary>
        /// InverseProperty pairs this reference with the Permissions member on Accountant, so the
        /// mapping treats the two as the two ends of one relationship instead of creating a second
        /// one.
        /// </summary>
        [InverseProperty("Permissions")]
        public virtual Accountant User
        {
            get { return m_User; }
            set
            {
                this.SetWithNotif(ref m_User, value);
            }
        }
    }
}
