/*
 * Records one payment entry in the PaidAllCusts table with an amount, a time and the Accountant
 * who issued it; each property notifies through SetWithNotif.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    /// <summary>
    /// Payment either by admin or by system user ( -> Customer)
    /// </summary>
    [Table("PaidAllCusts")]
    public class PaidAllCust : NotifyBase
    {
        private int m_ID;
        private decimal m_Amount;
        private DateTime m_Time;
        private Accountant m_Issuer;

        /// <summary>
        /// Empty constructor: no relations are registered, since none of the properties are
        /// computed.
        /// </summary>
        public PaidAllCust()
        {
        }

        [Key]
        public int ID
        {
            get { return m_ID; }
            set { SetWithNotif(ref m_ID, value); }
        }

        public decimal Amount
        {
            get { return m_Amount; }
            set { SetWithNotif(ref m_Amount, value); }
        }

        /// <summary>
        /// Non-nullable; left unset, it holds DateTime.MinValue.
        /// </summary>
        public DateTime Time
        {
            get { return m_Time; }
            set { SetWithNotif(ref m_Time, value); }
        }
        public virtual Accountant Issuer
        {
            get { return m_Issuer; }
            set { SetWithNotif(ref m_Issuer, value); }
        }
    }
}
