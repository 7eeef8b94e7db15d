/*
 * Mirrors the other installment classes for a BillSuplier. Amount and claim date are derived from
 * the owning BillSuplier on read, and only the index, notes and keys are stored. IsPaid reflects
 * whether PaymentId holds a PaymentSuplier key, a link the constructor registers.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    public class PeriodicInstallmentSuplier : NotifyBase
    {

        private int m_ID;
        private int m_PeriodIndex;
        private string m_Notes;
        private int m_BillId;
        private BillSuplier m_OwnerBill;
        private int? m_PaymentId;
        private PaymentSuplier m_PaymentSuplier;


        public PeriodicInstallmentSuplier()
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
        /// Reads BillSuplier.InstallmentAmountPerPeriod each time, so every period of one bill
        /// shows the same amount; OwnerBill must be set.
        /// </summary>
        public decimal Amount { get => OwnerBill.InstallmentAmountPerPeriod;  }

        public int PeriodIndex
        {
            get { return m_PeriodIndex; }
            set { SetWithNotif(ref m_PeriodIndex, value); }
        }

        /// <summary>
        /// The due date is the initial date moved InstallmentPeriodLength * PeriodIndex months
        /// forward; for example, length 2 and index 3 give AddMonths(6). A null initial date throws
        /// ArgumentNullException.
        /// </summary>
        public DateTime ClaimDate { get => (OwnerBill.InstallmentInitialDate ?? throw new ArgumentNullException(nameof(OwnerBill.InstallmentInitialDate))).AddMonths(OwnerBill.InstallmentPeriodLength * PeriodIndex); }

        public string Notes
        {
            get { return m_Notes; }
            set { SetWithNotif(ref m_Notes, value); }
        }

        /// <summary>
        /// True for any non-null key, including one whose PaymentSuplier is not loaded.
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
        public BillSuplier OwnerBill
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

        /// <summary>
        /// Nullable key for the PaymentSuplier navigation named in the attribute; the constructor's
        /// relation ties it to IsPaid.
        /// </summary>
        [ForeignKey("PaymentSuplier")]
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
        public virtual PaymentSuplier PaymentSuplier
        {
            get
            {
                return m_PaymentSuplier;
            }
            set
            {
                SetWithNotif(ref m_PaymentSuplier, value);
            }
        }
    }
}
