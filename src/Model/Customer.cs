/*
 * Models a customer as an entity mapped to the Customers table, holding contact and code fields, a
 * wallet balance and the customer's bills. Every setter routes through SetWithNotif, so edits
 * raise change notifications. The constructor links the two wallet properties to the properties
 * derived from them, so that a change to one also announces the others. The wallet setters round
 * to two places, and the read-only properties turn CurrentWallet's sign into flags, a mirrored
 * store-side amount and a display string.
 */
using QuateFen.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    [Table("Customers")]
    public class Customer : NotifyBase
    {
        int m_ID;
        string m_Name;
        string m_CodeCust, m_StartT, m_StartNow, m_Numper_Phone, m_Company, m_Source_page, m_Namemandob;
        /// <summary>
        /// Both wallet fields only ever receive values already rounded to two decimal places,
        /// because their setters round before storing.
        /// </summary>
        decimal m_InitialWallet, currentWallet;
        bool deleted;
        decimal m_Point;

        ICollection<Bill> m_Bills;
        /// <summary>
        /// Runs for every instance, including those Entity Framework materializes. The relations
        /// therefore exist before any setter runs.
        /// </summary>
        public Customer()
        {
            // Wire InitialWallet → CurrentWallet notifications.
            RegisterRelation(nameof(InitialWallet), this, nameof(CurrentWallet));

            // Wire CurrentWallet → derived flags.
            RegisterRelation(nameof(CurrentWallet), this, 
                nameof(IsCustomerNeutral),
                nameof(DoesCustomerOweStore),
                nameof(DoesStoreOweCustomer),
                nameof(ToStore),
                nameof(CurrentWalletRep)
            );
        }

        [Key]
        public int ID
        {
            get => m_ID;
            set => SetWithNotif(ref m_ID, value, nameof(ID));
        }
        public string Name
        {
            get => m_Name;
            set => SetWithNotif(ref m_Name, value, nameof(Name));
        }
        public string CodeCust
        {
            get => m_CodeCust;
            set => SetWithNotif(ref m_CodeCust, value, nameof(CodeCust));
        }
        public string StartT
        {
            get => m_StartT;
            set => SetWithNotif(ref m_StartT, value, nameof(StartT));
        }
        public string StartNow
        {
            get => m_StartNow;
            set => SetWithNotif(ref m_StartNow, value, nameof(StartNow));
        }
        public string Numper_Phone
        {
            get => m_Numper_Phone;
            set => SetWithNotif(ref m_Numper_Phone, value, nameof(Numper_Phone));
        }
        public string Company
        {
            get => m_Company;
            set => SetWithNotif(ref m_Company, value, nameof(Company));
        }
        public string Source_page
        {
            get => m_Source_page;
            set => SetWithNotif(ref m_Source_page, value, nameof(Source_page));
        }
        public string Namemandob
        {
            get => m_Namemandob;
            set => SetWithNotif(ref m_Namemandob, value, nameof(Namemandob));
        }
        public decimal InitialWallet
        {
            get => m_InitialWallet;
            set
            {
                // Math.Round on a decimal uses banker's rounding by default. For example, 2.345 is
                // stored as 2.34 and 2.355 as 2.36.
                value = Math.Round(value, 2);
                SetWithNotif(ref m_InitialWallet, value, nameof(InitialWallet));
            }
        }
        /// <summary>
        /// Rounds again and picks the text by sign. The amount is shown as an absolute value with
        /// two decimals, followed by a suffix that marks the side. InitialWalletRep is not among
        /// the registered relations in the constructor.
        /// </summary>
        public string InitialWalletRep
        {
            get
            {
                decimal Value = Math.Round(InitialWallet, 2);
                decimal valueAbs = Math.Abs(Value);
                System.Text.StringBuilder repString = new System.Text.StringBuilder();

                // For example, -12.5 becomes "12.50" with the negative-case suffix, 12.5 becomes
                // "12.50" with the positive-case suffix, and 0 gives the fixed neutral label with
                // no number.
                if (Value == 0M)
                {
                    repString.Append("صافى");
                }
                else if (Value > 0M)
                {
                    repString.Append($"{valueAbs:F2}  له");
                }
                else
                {
                    repString.Append($"{valueAbs:F2}  عليه");
                }

                return repString.ToString();
            }

        }
        public decimal CurrentWallet
        {
            get { return currentWallet; }

            set
            {
                // Rounding before SetWithNotif keeps the stored balance and every value derived
                // from it at two places. For example, 10.005 is stored as 10.00.
                value = Math.Round(value, 2);
                SetWithNotif(ref currentWallet, value, nameof(CurrentWallet));
            }
        }

        public bool Deleted { get => deleted; set => SetWithNotif(ref deleted, value, nameof(Deleted)); }

        public decimal Point { get => m_Point; set => SetWithNotif(ref m_Point, value, nameof(Point)); }

        /// <summary>
        /// Follows the same sign mapping as InitialWalletRep, but puts one space between amount and
        /// suffix where InitialWalletRep uses two.
        /// </summary>
        public string CurrentWalletRep
        {
            get
            {
                decimal Value = Math.Round(CurrentWallet, 2);
                decimal valueAbs = Math.Abs(Value);
                System.Text.StringBuilder repString = new System.Text.StringBuilder();

                if (Value == 0M)
                {
                    repString.Append("صافى");
                }
                else if (Value > 0M)
                {
                    repString.Append($"{valueAbs:F2} له");
                }
                else
                {
                    repString.Append($"{valueAbs:F2} عليه");
                }

                return repString.ToString();
            }

        }

        // For display inside store
        public decimal ToStore => -CurrentWallet;


        /// <summary>
        /// A decimal has no NaN value, so exactly one of these three flags is true for any balance.
        /// For example, -3 sets only DoesCustomerOweStore.
        /// </summary>
        public bool IsCustomerNeutral => CurrentWallet == 0M;
        public bool DoesCustomerOweStore => CurrentWallet < 0M;
        public bool DoesStoreOweCustomer => CurrentWallet > 0M;

        /// <summary>
        /// The constructor does not set this collection, so it stays null until it is assigned or
        /// loaded.
        /// </summary>
        public virtual ICollection<Bill> Bills
        {
            get => m_Bills;
            set => SetWithNotif(ref m_Bills, value, nameof(Bills));
        }
    }
}
