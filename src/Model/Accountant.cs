/*
 * Entity mapped to the Accountants table and keyed by its user name string. It holds a user's
 * login data, role type, store, salary, permissions and session times, together with the bills,
 * import bills, expenses, payments and shifts that user issued. The constructor fills every
 * collection with an empty NotifyCollectionBase, so a newly created accountant can have items
 * added at once without null checks. All setters route through SetWithNotif with the property name
 * as a literal string.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Design;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
namespace QuateFen.Model
{
    [Table("Accountants")]
    public class Accountant : NotifyBase
    {
        #region DB_Field
        private string m_Username;
        private string m_Password;
        private string type;
        private string m_Description;
        private string m_DayWork;
        private string m_Name_Store;
        private int m_ID_Store;
        private decimal m_Salary;
        private DateTime m_SalaryDate;
        private ICollection<PermissionEntity> m_Permissions;
        private DateTime m_LastLogin;
        private DateTime? m_SessionExpiry;
        private ICollection<Bill> m_IssuedBills;
        private ICollection<Shift> m_Shifts;
        private ICollection<ImportBill> m_IssuedImportBills;
        private ICollection<Expense> m_IssuedExpenses;
        private ICollection<Payment> m_IssuedPayments;

        #endregion

        /// <summary>
        /// Creates the six related collections up front; an instance that later has one replaced
        /// through its setter holds whatever was assigned, including null.
        /// </summary>
        public Accountant()
        {
            this.IssuedBills = new NotifyCollectionBase<Bill>();
            this.IssuedImportBills = new NotifyCollectionBase<ImportBill>();
            this.IssuedExpenses = new NotifyCollectionBase<Expense>();
            this.IssuedPayments = new NotifyCollectionBase<Payment>();
            this.Shifts = new NotifyCollectionBase<Shift>();
            this.Permissions = new NotifyCollectionBase<PermissionEntity>();
        }

        /// <summary>
        /// The primary key is the user name itself, so two accountants cannot share a name, and
        /// changing it changes the row's identity.
        /// </summary>
        [Key]
        public string Username
        {
            get { return m_Username; }
            set { this.SetWithNotif(ref this.m_Username, value, "Username"); }
        }
        public string Password
        {
            get { return m_Password; }
            set { this.SetWithNotif(ref this.m_Password, value, "Password"); }
        }
        /// <summary>
        /// Exposed as TypeU while the backing field is named type; the literal passed to
        /// SetWithNotif uses the property name TypeU.
        /// </summary>
        public string TypeU
        {
            get { return type; }
            set { this.SetWithNotif(ref this.type, value, "TypeU"); }
        }
        public string Description
        {
            get { return m_Description; }
            set { this.SetWithNotif(ref this.m_Description, value, "Description"); }
        }
        public string DayWork
        {
            get { return m_DayWork; }
            set { this.SetWithNotif(ref this.m_DayWork, value, "DayWork"); }
        }
        public string Name_Store
        {
            get { return m_Name_Store; }
            set { this.SetWithNotif(ref this.m_Name_Store, value, "Name_Store"); }
        }
        /// <summary>
        /// Store number and store name are two separate values; nothing here keeps them consistent
        /// with each other.
        /// </summary>
        public int ID_Store
        {
            get { return m_ID_Store; }
            set { this.SetWithNotif(ref this.m_ID_Store, value, "ID_Store"); }
        }
        public decimal Salary
        {
            get { return m_Salary; }
            set { this.SetWithNotif(ref this.m_Salary, value, "Salary"); }
        }
        public DateTime SalaryDate
        {
            get { return m_SalaryDate; }
            set { this.SetWithNotif(ref this.m_SalaryDate, value, "SalaryDate"); }
        }
        /// <summary>
        /// Virtual collections let a derived proxy class override how the related rows are reached;
        /// the same holds for the issued-item collections below.
        /// </summary>
        public virtual ICollection<PermissionEntity> Permissions
        {
            get { return m_Permissions; }
            set { this.SetWithNotif(ref this.m_Permissions, value, "Permissions"); }
        }
        public DateTime LastLogin
        {
            get { return m_LastLogin; }
            set { this.SetWithNotif(ref this.m_LastLogin, value, "LastLogin"); }
        }
        /// <summary>
        /// Nullable, unlike LastLogin: null means no expiry has been set, while LastLogin always
        /// has a value and defaults to DateTime.MinValue.
        /// </summary>
        public DateTime? SessionExpiry
        {
            get { return m_SessionExpiry; }
            set { this.SetWithNotif(ref this.m_SessionExpiry, value, "SessionExpiry"); }
        }
        public virtual ICollection<Bill> IssuedBills
        {
            get { return m_IssuedBills; }
            set { this.SetWithNotif(ref this.m_IssuedBills, value, "IssuedBills"); }
        }
        public virtual ICollection<Shift> Shifts
        {
            get { return m_Shifts; }
            set { this.SetWithNotif(ref this.m_Shifts, value, "Shifts"); }
        }
        public virtual ICollection<ImportBill> IssuedImportBills
        {
            get { return m_IssuedImportBills; }
            set { this.SetWithNotif(ref this.m_IssuedImportBills, value, "IssuedImportBills"); }
        }
        public virtual ICollection<Expense> IssuedExpenses
        {
            get { return m_IssuedExpenses; }
            set { this.SetWithNotif(ref this.m_IssuedExpenses, value, "IssuedExpenses"); }
        }
        public virtual ICollection<Payment> IssuedPayments
        {
            get { return m_IssuedPayments; }
            set { this.SetWithNotif(ref this.m_IssuedPayments, value, "IssuedPayments"); }
        }
    }
}
