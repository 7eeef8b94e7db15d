/*
 * Records one payment against a BillPriceD, with its amount, its time and the Shift it was taken
 * in. PeriodicInstallmentPriceD points at it through its PaymentId foreign key, and a non-null key
 * there marks that installment as paid.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

/**
 * Payment either by admin or by system user ( -> Customer)
 * */
namespace QuateFen.Model
{
    [Table("PaymentPriceDs")]
    public class PaymentPriceD : NotifyBase
    {
        private int m_ID;
        private decimal m_Amount;
        private DateTime m_Time;
        private BillPriceD m_PaidPill;
        private Shift m_Shift;

        /// <summary>
        /// Registers no relations; every property is a plain stored value.
        /// </summary>
        public PaymentPriceD()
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

        public DateTime Time
        {
            get { return m_Time; }
            set { SetWithNotif(ref m_Time, value); }
        }
        /// <summary>
        /// Navigation to the bill this payment settles; null until assigned.
        /// </summary>
        public virtual BillPriceD PaidPill
        {
            get { return m_PaidPill; }
            set { SetWithNotif(ref m_PaidPill, value); }
        }

        public virtual Shift Shift
        {
            get { return m_Shift; }
            set { SetWithNotif(ref m_Shift, value); }
        }
    }
}
