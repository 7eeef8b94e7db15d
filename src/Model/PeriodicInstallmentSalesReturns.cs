/*
 * Models one scheduled installment of a BillSalesReturns bill. Its amount and due date are
 * computed from the owning bill's installment settings and its own PeriodIndex. It counts as paid
 * once a PaymentSalesReturns is linked through PaymentId. It has no [Table] attribute, so Entity
 * Framework conventions choose its table name.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    public class PeriodicInstallmentSalesReturns : NotifyBase
    {
        public PeriodicInstallmentSalesReturns()
        {
            // Registers IsPaid, which is computed from PaymentId, against PaymentId through the
            // base class's RegisterRelation.
            RegisterRelation(nameof(PaymentId), this, new[] { nameof(IsPaid) });
        }

        private int m_ID;
        [Key] public int ID { get => m_ID; set=> SetWithNotif<int>(ref m_ID,value); }


        /// <summary>
        /// Every installment of one bill gets the same amount; reading it throws
        /// NullReferenceException when OwnerBill is not set or loaded.
        /// </summary>
        public decimal Amount => OwnerBill.InstallmentAmountPerPeriod;

        private int m_PeriodIndex;
        public int PeriodIndex { get => m_PeriodIndex;
            set=> SetWithNotif<int>(ref m_PeriodIndex,value); }

        /// <summary>
        /// Throws when the bill has no initial date. Otherwise it adds InstallmentPeriodLength ×
        /// PeriodIndex months: with a length of 3 and an index of 2 that is 6 months, and index 0
        /// is the initial date itself. AddMonths clamps to the month's last day when the start day
        /// does not exist in the target month.
        /// </summary>
        public DateTime ClaimDate => (OwnerBill.InstallmentInitialDate ??
                                      throw new ArgumentNullException(nameof(OwnerBill.InstallmentInitialDate)))
            .AddMonths(OwnerBill.InstallmentPeriodLength * PeriodIndex);

        private string m_Notes;

        public string Notes { get => m_Notes;
            set=> SetWithNotif<string>(ref m_Notes,value); }

        /// <summary>
        /// Paid means only that a payment row is linked; the payment's Amount is not compared with
        /// this installment's Amount.
        /// </summary>
        public bool IsPaid => PaymentId != null;


        private int m_BillId;
        /// <summary>
        /// BillId is a non-nullable int, so every installment requires an owning bill.
        /// </summary>
        [ForeignKey(nameof(OwnerBill))]
        public int BillId { get => m_BillId;set=> SetWithNotif<int>(ref m_BillId,value); }
        private BillSalesReturns m_OwnerBill;
        /// <summary>
        /// OwnerBill is not virtual, unlike PaymentCust, so a proxy cannot override it; Amount and
        /// ClaimDate need it loaded.
        /// </summary>
        public BillSalesReturns OwnerBill { get => m_OwnerBill;
            set=> SetWithNotif<BillSalesReturns>(ref m_OwnerBill,value); }

        private int? m_PaymentId;
        /// <summary>
        /// Nullable: null means unpaid, and a value is the key of the PaymentSalesReturns that
        /// settled this installment.
        /// </summary>
        [ForeignKey(nameof(PaymentCust))]
        public int? PaymentId { get => m_PaymentId;
            set => SetWithNotif<int?>(ref m_PaymentId,value); }
        
        private PaymentSalesReturns m_PaymentCust;
        public virtual PaymentSalesReturns PaymentCust { get => m_PaymentCust;
            set=> SetWithNotif<PaymentSalesReturns>(ref m_PaymentCust,value); }
    }
}
