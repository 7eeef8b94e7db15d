/*
 * Records one payment row for the Payments table: an amount, its time, a free-text payment type,
 * and virtual links to the Bill it pays and the Shift it falls in. Each property keeps a private
 * backing field and assigns through SetWithNotif with its own name; nothing is computed.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    [Table("Payments")]
    public class Payment : NotifyBase
    {
        #region Key
        private int m_ID;

        [Key]
        public int ID { get => m_ID; set => this.SetWithNotif(ref m_ID, value, nameof(ID)); }
        #endregion

        #region Amount
        private decimal m_Amount;

        public decimal Amount { get => m_Amount; set => this.SetWithNotif(ref m_Amount, value, nameof(Amount)); }

        #endregion

        #region Time
        private DateTime m_Time;

        public DateTime Time { get => m_Time; set => this.SetWithNotif(ref m_Time, value, nameof(Time)); }
        #endregion

        #region PaidBill
        private Bill m_PaidPill;

        public virtual Bill PaidPill { get => m_PaidPill; set => this.SetWithNotif(ref m_PaidPill, value, nameof(PaidPill)); }
        #endregion

        #region Shift
        private Shift m_Shift;

        public virtual Shift Shift { get => m_Shift; set => this.SetWithNotif(ref m_Shift, value, nameof(Shift)); }
        #endregion

        #region TypePayment
        /// <summary>
        /// TypePayment is a plain string; nothing in this class limits which values it takes.
        /// </summary>
        private string m_TypePayment;

        public string TypePayment { get => m_TypePayment; set => this.SetWithNotif(ref m_TypePayment, value, nameof(TypePayment)); }
        #endregion
    }
}
