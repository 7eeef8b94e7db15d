/*
 * Records one payment against a BillSuplier with an amount, a time, a store id, a shift and
 * payment-type text. PeriodicInstallmentSuplier links to it through a nullable PaymentId, whose
 * presence marks that installment as paid.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

/**
 * Payment either by admin or by system user ( -> Customer)
 * */
namespace QuateFen.Model
{
    [Table("PaymentSupliers")]
    public class PaymentSuplier : NotifyBase
    {
        private int m_ID;
        private decimal m_Amount;
        private DateTime m_Time;
        private BillSuplier m_PaidPill;
        private int m_ID_Store;
        private Shift m_Shift;
        private string m_TypePayment;

        /// <summary>
        /// No relations are registered, because nothing here is computed.
        /// </summary>
        public PaymentSuplier()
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
        /// Bill this payment settles; null until assigned.
        /// </summary>
        public virtual BillSuplier PaidPill
        {
            get { return m_PaidPill; }
            set { SetWithNotif(ref m_PaidPill, value); }
        }
        /// <summary>
        /// Store reference kept as a bare integer with no navigation property, so nothing here
        /// checks that it matches a store.
        /// </summary>
        public int ID_Store
        {
            get { return m_ID_Store; }
            set { SetWithNotif(ref m_ID_Store, value); }
        }
        public virtual Shift Shift
        {
            get { return m_Shift; }
            set { SetWithNotif(ref m_Shift, value); }
        }
        /// <summary>
        /// Free text; the model accepts any value.
        /// </summary>
        public string TypePayment
        {
            get { return m_TypePayment; }
            set { SetWithNotif(ref m_TypePayment, value); }
        }
    }
}
