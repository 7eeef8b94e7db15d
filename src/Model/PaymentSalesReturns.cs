/*
 * Entity row for the PaymentSalesReturnss table recording one payment of Amount at Time against a
 * BillSalesReturns bill, with a store id, a Shift and a TypePayment label.
 * PeriodicInstallmentSalesReturns points at these rows through PaymentId, and a linked payment is
 * what makes an installment count as paid.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace QuateFen.Model
{
    [Table("PaymentSalesReturnss")]
    public class PaymentSalesReturns : NotifyBase
    {
        /// <summary>
        /// Parameterless constructor that Entity Framework can use to materialize rows.
        /// </summary>
        public PaymentSalesReturns() { }

        private int m_ID;
        [Key] public int ID
        {
            get => m_ID;
            set => SetWithNotif<int>(ref m_ID, value);
        }

        private decimal m_Amount;
        public decimal Amount
        {
            get => m_Amount;
            set => SetWithNotif<decimal>(ref m_Amount, value);
        }

        private DateTime m_Time;
        public DateTime Time
        {
            get => m_Time;
            set => SetWithNotif<DateTime>(ref m_Time, value);
        }

        /// <summary>
        /// PaidPill is a BillSalesReturns, the same type installments use as OwnerBill; no
        /// foreign-key property is declared for it.
        /// </summary>
        private BillSalesReturns m_PaidPill;
        public virtual BillSalesReturns PaidPill
        {
            get => m_PaidPill;
            set => SetWithNotif<BillSalesReturns>(ref m_PaidPill, value);
        }

        /// <summary>
        /// ID_Store is a bare integer with no Store navigation.
        /// </summary>
        private int m_ID_Store;
        public int ID_Store
        {
            get => m_ID_Store;
            set => SetWithNotif<int>(ref m_ID_Store, value);
        }

        private Shift m_Shift;
        public virtual Shift Shift
        {
            get => m_Shift;
            set => SetWithNotif<Shift>(ref m_Shift, value);
        }
        /// <summary>
        /// TypePayment is free text; no fixed set of values is enforced here.
        /// </summary>
        private string m_TypePayment;
        public string TypePayment
        {
            get => m_TypePayment;
            set => SetWithNotif<string>(ref m_TypePayment, value);
        }

    }
}
