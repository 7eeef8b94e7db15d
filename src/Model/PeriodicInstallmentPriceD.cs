/*
 * Mirrors PeriodicInstallment for a BillPriceD. Each period keeps its index, notes and keys, and
 * reads its amount and claim date from the owning bill. It counts as paid once PaymentId holds a
 * PaymentPriceD key, a link the constructor ties to IsPaid.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    public class PeriodicInstallmentPriceD : NotifyBase
    {

        private int m_ID;
        private int m_PeriodIndex;
        private string m_Notes;
        private int m_BillId;
        private BillPriceD m_OwnerBill;
        private int? m_PaymentId;
        private PaymentPriceD m_PaymentPriceD;


        public PeriodicInstallmentPriceD()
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
        /// Delegates to BillPriceD.InstallmentAmountPerPeriod on each read; OwnerBill must be set,
        /// or this throws NullReferenceException.
        /// </summary>
        public decimal Amount { get => OwnerBill.InstallmentAmountPerPeriod;  }

        public int PeriodIndex
        {
            get { return m_PeriodIndex; }
            set { SetWithNotif(ref m_PeriodIndex, value); }
        }

        /// <summary>
        /// Shifts the bill's InstallmentInitialDate forward by InstallmentPeriodLength *
        /// PeriodIndex months; for example, length 1 and index 5 give five months later. A null
        /// initial date throws ArgumentNullException.
        /// </summary>
        public DateTime ClaimDate { get => (OwnerBill.InstallmentInitialDate ?? throw new ArgumentNullException(nameof(OwnerBill.InstallmentInitialDate))).AddMonths(OwnerBill.InstallmentPeriodLength * PeriodIndex); }

        public string Notes
        {
            get { return m_Notes; }
            set { SetWithNotif(ref m_Notes, value); }
        }

        public bool IsPaid { get => PaymentId.HasValue;  }

        /// <summary>
        /// Pairs this column with the OwnerBill navigation as its foreign key.
        /// </summary>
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
        public BillPriceD OwnerBill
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
        /// The attribute names the PaymentPriceD navigation below, so this nullable column is its
        /// key; null means unpaid.
        /// </summary>
        [ForeignKey("PaymentPriceD")]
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
        public virtual PaymentPriceD PaymentPriceD
        {
            get
            {
                return m_PaymentPriceD;
            }
            set
            {
                SetWithNotif(ref m_PaymentPriceD, value);
            }
        }
    }
}
