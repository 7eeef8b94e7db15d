/*
 * Holds one row of the CashDraws table: an amount, a description, the time it was added and the
 * issuing Accountant, each written through NotifyBase.SetWithNotif.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    [Table("CashDraws")]
    public class CashDraw : NotifyBase
    {
        /// <summary>
        /// Leaves every field at its default: ID 0, Amount 0, Descripotin null, DateAdd
        /// DateTime.MinValue and Issuer null.
        /// </summary>
        public CashDraw()
        {
            
        }

        int m_ID;
       [Key]
        public int ID
        {
            get { return m_ID; }
            set
            {
                SetWithNotif(ref m_ID, value, () => ID);
            }
        }

        decimal m_Amount;
        /// <summary>
        /// Decimal keeps money exact, so 0.1 plus 0.2 stores as exactly 0.3.
        /// </summary>
        public decimal Amount
        {
            get { return m_Amount; }
            set
            {
                SetWithNotif(ref m_Amount, value, () => Amount);
            }
        }

        string m_Descripotin;
        public string Descripotin
        {
            get { return m_Descripotin; }
            set
            {
                SetWithNotif(ref m_Descripotin, value, () => Descripotin);
            }
        }
        DateTime m_DateAdd;
        public DateTime DateAdd
        {
            get { return m_DateAdd; }
            set
            {
                SetWithNotif(ref m_DateAdd, value, () => DateAdd);
            }
        }

        Accountant m_Issuer;
        public virtual Accountant Issuer
        {
            get { return m_Issuer; }
            set
            {
                SetWithNotif(ref m_Issuer, value, () => Issuer);
            }
        }


    }
}
