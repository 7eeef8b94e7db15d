/*
 * Models a supplier as an entity mapped to the Suppliers table, holding contact fields, a wallet
 * balance, bills and supplied products. Every setter goes through SetWithNotif. The constructor
 * links InitialWallet to CurrentWallet and CurrentWallet to its derived properties, so edits
 * refresh them. The display strings use the opposite sign convention to Customer: a negative
 * balance gets the suffix Customer uses for a positive one.
 */
using QuateFen.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Windows;

namespace QuateFen.Model
{
    [Table("Suppliers")]
    public class Supplier : NotifyBase
    {
        int m_ID;
        string m_Name, m_CodeSup, m_Numper_Phone, m_Company, m_Address;
        decimal m_InitialWallet, currentWallet;
        bool deleted;

        ICollection<BillSuplier> m_Bills;
        ICollection<Product> m_SuppliedProducts;

        /// <summary>
        /// Runs for every instance, including ones Entity Framework materializes. It registers the
        /// same kind of relations as Customer, but over the supplier-named flags.
        /// </summary>
        public Supplier()
        {
            // Wire InitialWallet -> CurrentWallet notifications.
            RegisterRelation(nameof(InitialWallet), this, nameof(CurrentWallet));

            // Wire CurrentWallet -> derived flags so they refresh on edit too.
            RegisterRelation(nameof(CurrentWallet), this,
                nameof(IsSuplierNeutral),
                nameof(DoesSuplierOweStore),
                nameof(DoesStoreOweSuplier),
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
        public string CodeSup
        {
            get => m_CodeSup;
            set => SetWithNotif(ref m_CodeSup, value, nameof(CodeSup));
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
        public string Address
        {
            get => m_Address;
            set => SetWithNotif(ref m_Address, value, nameof(Address));
        }
        /// <summary>
        /// Unlike CurrentWallet, this setter stores the value unrounded. InitialWalletRep rounds it
        /// only for display, so 5.678 is kept as given and shown as "5.68".
        /// </summary>
        public decimal InitialWallet
        {
            get => m_InitialWallet;
            set => SetWithNotif(ref m_InitialWallet, value, nameof(InitialWallet));
        }
        /// <summary>
        /// Renders the absolute amount with two decimals and a sign-dependent suffix, or a fixed
        /// neutral label when the value is zero.
        /// </summary>
        public string InitialWalletRep
        {
            get
            {
                decimal Value = Math.Round(InitialWallet, 2);
                decimal valueAbs = Math.Abs(Value);
                System.Text.StringBuilder repString = new System.Text.StringBuilder();

                // The branches are mirrored from Customer. For example, -7 gives "7.00" with the
                // suffix Customer gives to +7, and +7 gives the one Customer gives to -7.
                if (Value == 0M)
                {
                    repString.Append("صافى");
                }
                else if (Value < 0M)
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
        /// <summary>
        /// Rounds to two places with banker's rounding before storing. For example, 1.125 is stored
        /// as 1.12.
        /// </summary>
        public decimal CurrentWallet
        {
            get { return currentWallet; }

            set
            {
                value = Math.Round(value, 2);
                SetWithNotif(ref currentWallet, value, nameof(CurrentWallet));
            }
        }

        public bool Deleted { get => deleted; set => SetWithNotif(ref deleted, value, nameof(Deleted)); }

        /// <summary>
        /// Uses the same reversed sign mapping and two-space separator as InitialWalletRep.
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
                else if (Value < 0M)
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

        // For display inside store
        public decimal ToStore => -CurrentWallet;

        /// <summary>
        /// Only one flag can be true for a given balance. The naming follows the same comparisons
        /// as Customer: a negative balance sets DoesSuplierOweStore.
        /// </summary>
        public bool IsSuplierNeutral => CurrentWallet == 0M;
        public bool DoesSuplierOweStore => CurrentWallet < 0M;
        public bool DoesStoreOweSuplier => CurrentWallet > 0M;

        public virtual ICollection<BillSuplier> Bills
        {
            get => m_Bills;
            set => SetWithNotif(ref m_Bills, value, nameof(Bills));
        }

        /// <summary>
        /// Neither this collection nor Bills is created in the constructor, so both stay null until
        /// they are assigned or loaded.
        /// </summary>
        public virtual ICollection<Product> SuppliedProducts
        {
            get => m_SuppliedProducts;

            set
            {
                SetWithNotif(ref m_SuppliedProducts, value, nameof(SuppliedProducts));
            }
        }
    }
}
