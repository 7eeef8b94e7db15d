/*
 * Models a sales-return bill linked to a Customer, with its money figures computed on read.
 * Line-item Total values give TotalPrice, payment Amount values give PaidPrice, and those two give
 * RemainingPrice, IsCompleteBill and the per-period installment amount. The constructor builds the
 * item, payment and Installments collections. Through RegisterRelation and RegisterItemRelation it
 * declares which computed property depends on which input, in line with what each getter reads.
 * StateDesc derives display text from OrderType and State through Loc.T, while the remaining
 * members are stored values written through SetWithNotif.
 */
using QuateFen.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Security.Policy;

namespace QuateFen.Model
{
    [Table("BillSalesReturnss")]
    public class BillSalesReturns : NotifyBase
    {
        private int m_ID;
        [Key]
        public int ID { get => m_ID; set => SetWithNotif(ref m_ID, value); }

        /// <summary>
        /// Setting BillType goes through SetWithNotif; the constructor names IsCashBill,
        /// IsInstallmentBill and IsPostpayBill as its dependents, since each of those getters
        /// compares against it.
        /// </summary>
        private BillTypesSalesReturns m_BillType;
        public BillTypesSalesReturns BillType { get => m_BillType; set => SetWithNotif(ref m_BillType, value); }

        /// <summary>
        /// True when cash bill
        /// </summary>
        public bool IsCashBill
        {
            get
            {
                return BillType == BillTypesSalesReturns.Cash;
            }
        }

        /// <summary>
        /// True when this installment bill
        /// </summary>
        public bool IsInstallmentBill
        {
            get
            {
                return BillType == BillTypesSalesReturns.Installment;
            }
        }

        /// <summary>
        /// True when when this postpay bill
        /// </summary>
        public bool IsPostpayBill
        {
            get
            {
                return BillType == BillTypesSalesReturns.Postpay;
            }
        }

        /// <summary>
        /// Defaults to 1, the divisor of InstallmentAmountPerPeriod; 0 would make that getter throw
        /// DivideByZeroException, and a negative count flips the sign of each period's amount.
        /// </summary>
        private int m_InstallmentPeriods = 1;
        public int InstallmentPeriods
        {
            get => m_InstallmentPeriods;
            set => SetWithNotif(ref m_InstallmentPeriods, value);
        }

        /// <summary>
        /// Defaults to 1 and is stored only; nothing in this class reads it.
        /// </summary>
        private int m_InstallmentPeriodLength = 1;
        public int InstallmentPeriodLength
        {
            get => m_InstallmentPeriodLength;
            set => SetWithNotif(ref m_InstallmentPeriodLength, value);
        }

        private DateTime? m_InstallmentInitialDate;
        public DateTime? InstallmentInitialDate
        {
            get => m_InstallmentInitialDate;
            set => SetWithNotif(ref m_InstallmentInitialDate, value);
        }

        /// <summary>
        /// Amount still to spread: TotalPrice less the first payment the collection enumerates, or
        /// less zero with no payments. Example: TotalPrice 500 and a first payment of 100 leave
        /// 400.
        /// </summary>
        public decimal InstallmentRaw => this.TotalPrice - (PaymentSalesReturnss.FirstOrDefault()?.Amount ?? decimal.Zero);
        /// <summary>
        /// Unrounded split: 400 over 4 periods gives 100 each; 400 over 3 gives 133.333… at decimal
        /// precision.
        /// </summary>
        public decimal InstallmentAmountPerPeriod => this.InstallmentRaw / this.InstallmentPeriods;
        /// <summary>
        /// Builds the item, payment and installment collections before assigning them, so a new
        /// bill never starts with null lists. RegisterRelation pairs an input with the computed
        /// properties that read it. RegisterItemRelation does the same from an item property to a
        /// bill property: item Total to TotalPrice, and payment Amount to PaidPrice.
        /// </summary>
        public BillSalesReturns()
        {
            var Items = new NotifyCollectionBase<BillItemSalesReturns>();
            RegisterRelation(nameof(ExtraInstallment), this, nameof(TotalPrice));
            RegisterRelation(nameof(Discount), this, nameof(TotalPrice));
            RegisterRelation(nameof(InstallmentRaw), this, nameof(InstallmentAmountPerPeriod));
            RegisterRelation(nameof(InstallmentPeriods), this, nameof(InstallmentAmountPerPeriod));
            Items.RegisterItemRelation(nameof(BillItemSalesReturns.Total), this, nameof(TotalPrice));
            this.BillItemSalesReturnss = Items;

            var Payments = new NotifyCollectionBase<PaymentSalesReturns>();
            Payments.RegisterItemRelation(nameof(PaymentSalesReturns.Amount), this, nameof(PaidPrice));
            Payments.RegisterItemRelation(null, this, nameof(this.PaymentSalesReturnss));
            this.PaymentSalesReturnss = Payments;

            // Starts empty with no relations, since none of this class's getters read
            // Installments.
            this.Installments = new NotifyCollectionBase<PeriodicInstallmentSalesReturns>();

            RegisterRelation(nameof(PaidPrice), this, nameof(RemainingPrice));
            // Both RemainingPrice and InstallmentRaw subtract from TotalPrice, so it lists two
            // dependents.
            RegisterRelation(nameof(TotalPrice), this, nameof(RemainingPrice), nameof(InstallmentRaw));
            RegisterRelation(nameof(RemainingPrice), this, nameof(IsCompleteBill));
            RegisterRelation(nameof(BillType), this, nameof(IsCashBill));
            RegisterRelation(nameof(BillType), this, nameof(IsInstallmentBill));
            RegisterRelation(nameof(BillType), this, nameof(IsPostpayBill));
            RegisterRelation(nameof(State), this, nameof(StateDesc));
            RegisterRelation(nameof(OrderType), this, nameof(StateDesc));
        }
        private decimal extraInstallment;
        public decimal ExtraInstallment
        {
            get
            {
                return extraInstallment;
            }
            set
            {
                SetWithNotif(ref extraInstallment, value);
            }
        }
        private ICollection<PeriodicInstallmentSalesReturns> m_Installments;
        /// <summary>
        /// InverseProperty pairs this collection with PeriodicInstallmentSalesReturns.OwnerBill, so
        /// Entity Framework maps the two ends as one relationship rather than two.
        /// </summary>
        [InverseProperty(nameof(PeriodicInstallmentSalesReturns.OwnerBill))]
        public virtual ICollection<PeriodicInstallmentSalesReturns> Installments
        {
            get => m_Installments;
            set => SetWithNotif(ref m_Installments, value);
        }
        /// <summary>
        /// Sum of item Totals times one plus (ExtraInstallment − Discount) / 100. Example: items
        /// 400, ExtraInstallment 0 and Discount 10 give 400 × 0.9 = 360; when Discount exceeds
        /// ExtraInstallment by more than 100 the total turns negative. DiscountM does not enter it.
        /// </summary>
        public decimal TotalPrice
        {
            get
            {
                return BillItemSalesReturnss.Sum(x => x.Total) * (1m + ((ExtraInstallment - this.Discount) / 100));
            }
        }

        public decimal PaidPrice => this.PaymentSalesReturnss.Sum(x => x.Amount);
        /// <summary>
        /// True only at exactly zero, so a bill paid past its total, with a negative
        /// RemainingPrice, is not complete.
        /// </summary>
        public bool IsCompleteBill => this.RemainingPrice == decimal.Zero;
        /// <summary>
        /// Example: TotalPrice 360 and payments of 200 and 160 give PaidPrice 360, RemainingPrice 0
        /// and IsCompleteBill true.
        /// </summary>
        public decimal RemainingPrice => this.TotalPrice - this.PaidPrice;
        private decimal m_Discount;
        public decimal Discount { get => m_Discount; set => SetWithNotif(ref m_Discount, value); }
        private int relativeIndex;
        public int RelativeIndex
        {
            get
            {
                return relativeIndex;
            }
            set
            {

                SetWithNotif(ref relativeIndex, value);
            }
        }
        private DateTime m_Time;
        public DateTime Time
        {
            get => m_Time;

            set => SetWithNotif(ref m_Time, value);
        }

        private OrderTypesSalesReturns m_OrderType;
        public OrderTypesSalesReturns OrderType
        {
            get => m_OrderType;
            set => SetWithNotif(ref m_OrderType, value);
        }

        private BillStateSalesReturns? m_State;
        public BillStateSalesReturns? State
        {
            get => m_State;
            set => SetWithNotif(ref m_State, value);
        }
        /// <summary>
        /// Text depends on OrderType first. Takeaway and InPlace give fixed Loc.T texts regardless
        /// of State. Delivery reads State and falls back to an empty string when it is null or not
        /// Preparing, Delivering or Finished. Any other OrderType yields "-".
        /// </summary>
        public string StateDesc
        {
            get
            {
                switch (this.OrderType)
                {
                    case OrderTypesSalesReturns.Takeaway:
                        return Loc.T("Ui.Bill.StateTakeaway");
                    case OrderTypesSalesReturns.Delivery:
                        if (this.State != null)
                        {
                            switch (this.State)
                            {
                                case BillStateSalesReturns.Preparing:
                                    return Loc.T("Ui.Bill.StatePreparing");
                                case BillStateSalesReturns.Delivering:
                                    return Loc.T("Ui.Bill.StateDelivering");
                                case BillStateSalesReturns.Finished:
                                    return Loc.T("Ui.Bill.StateDelivered");
                            }
                        }
                        return "";
                    case OrderTypesSalesReturns.InPlace:
                        return Loc.T("Ui.Bill.StateDineIn");
                    default:
                        return "-";
                }
            }
        }

        private string m_NameStore;
        public string NameStore { get => m_NameStore; set => SetWithNotif(ref m_NameStore, value); }
        private int m_ID_Store;
        public int ID_Store { get => m_ID_Store; set => SetWithNotif(ref m_ID_Store, value); }
        private decimal m_DiscountM;
        public decimal DiscountM { get => m_DiscountM; set => SetWithNotif(ref m_DiscountM, value); }

        private DateTime? m_EndOfPreparationTime;
        public DateTime? EndOfPreparationTime { get => m_EndOfPreparationTime; set => SetWithNotif(ref m_EndOfPreparationTime, value); }
        private DateTime? m_OrderReceiveTime;
        public DateTime? OrderReceiveTime { get => m_OrderReceiveTime; set => SetWithNotif(ref m_OrderReceiveTime, value); }
        /// <summary>
        /// Shift and Customer are virtual so an Entity Framework proxy can override them; none of
        /// the computed totals read them.
        /// </summary>
        private Shift m_Shift;
        public virtual Shift Shift { get => m_Shift; set => SetWithNotif(ref m_Shift, value); }

        private Customer m_Customer;
        public virtual Customer Customer { get => m_Customer; set => SetWithNotif(ref m_Customer, value); }
        private ICollection<BillItemSalesReturns> m_BillItemSalesReturnss;
        public virtual ICollection<BillItemSalesReturns> BillItemSalesReturnss { get => m_BillItemSalesReturnss; set => SetWithNotif(ref m_BillItemSalesReturnss, value); }

        private ICollection<PaymentSalesReturns> m_PaymentSalesReturnss;
        public virtual ICollection<PaymentSalesReturns> PaymentSalesReturnss { get => m_PaymentSalesReturnss; set => SetWithNotif(ref m_PaymentSalesReturnss, value); }
    }
}
