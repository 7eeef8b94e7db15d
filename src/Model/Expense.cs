/*
 * Models an expense as an entity mapped to the Expenses table. It records an amount, a time, text
 * fields, a store id and name, and optional links to a shift and to the issuing accountant. Every
 * setter goes through SetWithNotif.
 */
using QuateFen.Helper;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel;

namespace QuateFen.Model
{
    [Table("Expenses")]
    public class Expense : NotifyBase
    {
        int m_ID;
        string m_Description, m_Type_Masrof, m_NameStore;
        int m_ID_Store;
        /// <summary>
        /// Unlike the customer wallets, Amount is stored exactly as given, with no rounding.
        /// </summary>
        decimal m_Amount;
        /// <summary>
        /// If this is never set, it stays at DateTime's default of MinValue.
        /// </summary>
        DateTime m_Time;

        Shift m_Shift;
        #region Some Properties For User
        Accountant m_Issuer;
        #endregion

        [Key]
        public int ID
        {
            get => m_ID;
            set => SetWithNotif(ref m_ID, value, nameof(ID));
        }
        public string Description { get => m_Description; set => SetWithNotif(ref m_Description, value, nameof(Description)); }
        public string Type_Masrof { get => m_Type_Masrof; set => SetWithNotif(ref m_Type_Masrof, value, nameof(Type_Masrof)); }
        public string NameStore { get => m_NameStore; set => SetWithNotif(ref m_NameStore, value, nameof(NameStore)); }
        public int ID_Store { get => m_ID_Store; set => SetWithNotif(ref m_ID_Store, value, nameof(ID_Store)); }

        public decimal Amount { get => m_Amount; set => SetWithNotif(ref m_Amount, value, nameof(Amount)); }
        public DateTime Time { get => m_Time; set => SetWithNotif(ref m_Time, value, nameof(Time)); }

        /// <summary>
        /// Both navigation properties are virtual, which lets Entity Framework substitute
        /// lazy-loading proxies.
        /// </summary>
        public virtual Shift Shift { get => m_Shift; set => SetWithNotif(ref m_Shift, value, nameof(Shift)); }

        public virtual Accountant Issuer { get => m_Issuer; set => SetWithNotif(ref m_Issuer, value, nameof(Issuer)); }
    }
}
