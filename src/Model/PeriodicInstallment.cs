/*
 * Represents one period of a Bill's installment schedule. It stores only its index, notes and key
 * links, and computes its amount and due date on read from the owning bill. Whether it is paid
 * comes solely from PaymentId, and the constructor ties PaymentId to IsPaid.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    public class PeriodicInstallment : NotifyBase
    {

        private int m_ID;
        private int m_PeriodIndex;
        private string m_Notes;
        private int m_BillId;
        private Bill m_OwnerBill;
        private int? m_PaymentId;
        private Payment m_Payment;


        public PeriodicInstallment()
        {
            RegisterRelation("PaymentId", this, "IsPaid");
        }

        [Key]
        public int ID
        {
            get { return m_ID; }
            set { SetWithNotif(ref m_ID, value); }
        }

        /// <summary>
        /// Every period of the bill reads the same value, taken live from OwnerBill, so it follows
        /// later changes to the bill's total or period count. It throws NullReferenceException when
        /// OwnerBill is not set.
        /// </summary>
        public decimal Amount { get => OwnerBill.InstallmentAmountPerPeriod;  }

        public int PeriodIndex
        {
            get { return m_PeriodIndex; }
            set { SetWithNotif(ref m_PeriodIndex, value); }
        }

        /// <summary>
        /// The initial date plus InstallmentPeriodLength times PeriodIndex months; for example,
        /// length 3 and index 2 give AddMonths(6), and index 0 is the initial date itself.
        /// AddMonths clamps the day to the last day of a shorter month.
        /// </summary>
        public DateTime ClaimDate { get => (OwnerBill.InstallmentInitialDate ?? throw new ArgumentNullException(nameof(OwnerBill.InstallmentInitialDate))).AddMonths(OwnerBill.InstallmentPeriodLength * PeriodIndex); }

        public string Notes
        {
            get { return m_Notes; }
            set { SetWithNotif(ref m_Notes, value); }
        }

        /// <summary>
        /// Driven by the key alone, not by the Payment navigation.
        /// </summary>
        public bool IsPaid { get => PaymentId.HasValue;  }

        [ForeignKey("OwnerBill")]
        public int BillId
        {
            get
            {
                return m_BillId;
            }
            set
            {
                SetWithNotif(ref m_BillId, value);
            }
        }
        public Bill OwnerBill
        {
            get
            {
                return m_OwnerBill;
            }
            set
            {
                SetWithNotif(ref m_OwnerBill, value);
            }
        }

        [ForeignKey("Payment")]
        public int? PaymentId
        {
            get
            {
                return m_PaymentId;
            }
            set
            {
                SetWithNotif(ref m_PaymentId, value);
            }
        }
        public virtual Payment Payment
        {
            get
            {
                return m_Payment;
            }
            set
            {
                SetWithNotif(ref m_Payment, value);
            }
        }
    }
}
