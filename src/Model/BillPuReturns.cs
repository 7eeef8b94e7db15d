/*
 * Models a purchase-return bill whose money figures are computed on each read rather than stored.
 * Item Total values feed TotalPrice, payment Amount values feed PaidPrice, and these two feed
 * RemainingPrice, IsCompleteBill and the installment split. The constructor creates the item and
 * payment collections and uses RegisterRelation and RegisterItemRelation to declare which computed
 * property reads which input, matching what each getter actually reads. StateDesc turns OrderType
 * and State into display text through Loc.T, and the remaining members are stored values written
 * through SetWithNotif.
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
    [Table("BillPuReturnss")]
    public class BillPuReturns : NotifyBase
    {
        private int m_ID;
        [Key]
        public int ID { get => m_ID; set => SetWithNotif(ref m_ID, value); }
        /// <summary>
        /// Set through SetWithNotif, so the relations keyed on BillType fire with it.
        /// </summary>
        private BillTypesPuReturns m_BillType;
        public BillTypesPuReturns BillType { get => m_BillType; set => SetWithNotif(ref m_BillType, value); }
        /// <summary>
        /// Derived only from BillType, never stored; the constructor lists it, IsInstallmentBill
        /// and IsPostpayBill as dependents of BillType.
        /// </summary>
        public bool IsCashBill
        {
            get
            {
                return BillType == BillTypesPuReturns.Cash;
            }
        }
        public bool IsInstallmentBill
        {
            get
            {
                return BillType == BillTypesPuReturns.Installment;
            }
        }
        public bool IsPostpayBill
        {
            get
            {
                return BillType == BillTypesPuReturns.Postpay;
            }
        }
        /// <summary>
        /// Starts at 1 so InstallmentAmountPerPeriod can divide by it on a new bill; a value of 0
        /// makes that getter throw DivideByZeroException.
        /// </summary>
        private int m_InstallmentPeriods = 1;
        public int InstallmentPeriods
        {
            get => m_InstallmentPeriods;
            set => SetWithNotif(ref m_InstallmentPeriods, value);
        }
        /// <summary>
        /// Defaults to 1; no getter in this class reads it, so no relation is registered for it.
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
        /// TotalPrice minus the Amount of the first payment in the collection's enumeration order,
        /// or minus zero when there are no payments. Example: TotalPrice 210 with a first payment
        /// of 60 gives 150.
        /// </summary>
        public decimal InstallmentRaw => this.TotalPrice - (PaymentPuReturnss.FirstOrDefault()?.Amount ?? decimal.Zero);
        /// <summary>
        /// Plain decimal division with no rounding: 150 over 3 periods gives 50, while 100 over 3
        /// gives 33.333… to decimal precision.
        /// </summary>
        public decimal InstallmentAmountPerPeriod => this.InstallmentRaw / this.InstallmentPeriods;
        /// <summary>
        /// Each RegisterRelation call pairs an input property with the computed properties named
        /// after this, whose getters read that input; each RegisterItemRelation pairs a property on
        /// the collection's items with the bill property computed from it. The collections are
        /// built and wired before assignment, so a new bill starts with empty item and payment
        /// lists rather than null ones.
        /// </summary>
        public BillPuReturns()
        {
            var Items = new NotifyCollectionBase<BillItemPuReturns>();
            RegisterRelation(nameof(ExtraInstallment), this, nameof(TotalPrice));
            RegisterRelation(nameof(Discount), this, nameof(TotalPrice));
            RegisterRelation(nameof(InstallmentRaw), this, nameof(InstallmentAmountPerPeriod));
            RegisterRelation(nameof(InstallmentPeriods), this, nameof(InstallmentAmountPerPeriod));
            Items.RegisterItemRelation(nameof(BillItemPuReturns.Total), this, nameof(TotalPrice));
            this.BillItemPuReturnss = Items;

            var Payments = new NotifyCollectionBase<PaymentPuReturns>();
            Payments.RegisterItemRelation(nameof(PaymentPuReturns.Amount), this, nameof(PaidPrice));
            Payments.RegisterItemRelation(null, this, nameof(this.PaymentPuReturnss));
            this.PaymentPuReturnss = Payments;

            RegisterRelation(nameof(PaidPrice), this, nameof(RemainingPrice));
            // TotalPrice has two dependents because both RemainingPrice and InstallmentRaw
            // subtract from it.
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
        /// <summary>
        /// Sums every item's Total and scales it by ExtraInstallment minus Discount, both read as
        /// percentage points. Example: items totalling 200 with ExtraInstallment 10 and Discount 5
        /// give 200 × 1.05 = 210; no items give 0 whatever the percentages. DiscountM is not part
        /// of this calculation.
        /// </summary>
        public decimal TotalPrice
        {
            get
            {
                return BillItemPuReturnss.Sum(x => x.Total) * (1m + ((ExtraInstallment - this.Discount) / 100));
            }
        }

        public decimal PaidPrice => this.PaymentPuReturnss.Sum(x => x.Amount);
        /// <summary>
        /// Exact decimal comparison: 0.00 counts as complete, but any leftover amount, or an
        /// overpayment that makes RemainingPrice negative, leaves it false.
        /// </summary>
        public bool IsCompleteBill => this.RemainingPrice == decimal.Zero;
        /// <summary>
        /// Example: TotalPrice 210 with payments of 60 and 100 gives PaidPrice 160 and
        /// RemainingPrice 50.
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

        private OrderTypesPuReturns m_OrderType;
        public OrderTypesPuReturns OrderType
        {
            get => m_OrderType;
            set => SetWithNotif(ref m_OrderType, value);
        }

        private BillStatePuReturns? m_State;
        public BillStatePuReturns? State
        {
            get => m_State;
            set => SetWithNotif(ref m_State, value);
        }
        /// <summary>
        /// Takeaway and InPlace ignore State; Delivery maps Preparing, Delivering and Finished to
        /// their Loc.T texts and returns an empty string when State is null or any other value;
        /// every other OrderType gives "-".
        /// </summary>
        public string StateDesc
        {
            get
            {
                switch (this.OrderType)
                {
                    case OrderTypesPuReturns.Takeaway:
                        return Loc.T("Ui.Bill.StateTakeaway");
                    case OrderTypesPuReturns.Delivery:
                        if (this.State != null)
                        {
                            switch (this.State)
                            {
                                case BillStatePuReturns.Preparing:
                                    return Loc.T("Ui.Bill.StatePreparing");
                                case BillStatePuReturns.Delivering:
                                    return Loc.T("Ui.Bill.StateDelivering");
                                case BillStatePuReturns.Finished:
                                    return Loc.T("Ui.Bill.StateDelivered");
                            }
                        }
                        return "";
                    case OrderTypesPuReturns.InPlace:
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
        private Shift m_Shift;
        /// <summary>
        /// Virtual navigation properties, so an Entity Framework proxy type can override them; the
        /// bill's computed totals do not read Shift or Supplier.
        /// </summary>
        public virtual Shift Shift { get => m_Shift; set => SetWithNotif(ref m_Shift, value); }

        private Supplier m_Supplier;
        public virtual Supplier Supplier { get => m_Supplier; set => SetWithNotif(ref m_Supplier, value); }
        private ICollection<BillItemPuReturns> m_BillItemPuReturnss;
        public virtual ICollection<BillItemPuReturns> BillItemPuReturnss { get => m_BillItemPuReturnss; set => SetWithNotif(ref m_BillItemPuReturnss, value); }

        private ICollection<PaymentPuReturns> m_PaymentPuReturnss;
        public virtual ICollection<PaymentPuReturns> PaymentPuReturnss { get => m_PaymentPuReturnss; set => SetWithNotif(ref m_PaymentPuReturnss, value); }
    }
}
