/*
 * Models a bill, stored in the BillPriceDs table, that totals its BillItemPriceD lines and tracks
 * payments and an installment split. The constructor creates the line, payment and installment
 * collections and registers a chain of notifications. A line's Total raises TotalPrice, and a
 * payment's Amount raises PaidPrice. TotalPrice and PaidPrice raise RemainingPrice, which raises
 * IsCompleteBill, and TotalPrice also raises InstallmentRaw. InstallmentRaw and InstallmentPeriods
 * raise InstallmentAmountPerPeriod. BillType, State and OrderType raise the type flags and
 * StateDesc. Each derived value is recomputed on every read.
 */
using QuateFen.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace QuateFen.Model
{

    [Table("BillPriceDs")]
    public class BillPriceD : NotifyBase
    {



        public BillPriceD()
        {

            // Both percentages feed TotalPrice directly, so either change must raise it.
            RegisterRelation(
                nameof(ExtraInstallment),
                this,
                nameof(TotalPrice)
            );

            RegisterRelation(
                nameof(Discount),
                this,
                nameof(TotalPrice)
            );

            // InstallmentAmountPerPeriod divides InstallmentRaw by InstallmentPeriods, so a change
            // to either one raises it.
            RegisterRelation(
                nameof(InstallmentRaw),
                this,
                nameof(InstallmentAmountPerPeriod)
            );

            RegisterRelation(
                nameof(InstallmentPeriods),
                this,
                nameof(InstallmentAmountPerPeriod)
            );


            // The collection is created in the constructor so that the sums work on a new bill.
            // Each line's Total change is forwarded as this bill's TotalPrice change.
            var billTagItems = new NotifyCollectionBase<BillItemPriceD>();
            billTagItems.RegisterItemRelation(nameof(BillItemPriceD.Total), this, nameof(TotalPrice));
            this.BillItemPriceDs = billTagItems;

            var paymentTags = new NotifyCollectionBase<PaymentPriceD>();
            // nameof(BillItemPriceD.Amount) yields just "Amount", which is also the payment
            // property that PaidPrice sums.
            paymentTags.RegisterItemRelation(nameof(BillItemPriceD.Amount), this, nameof(PaidPrice));
            paymentTags.RegisterItemRelation(null, this, nameof(PaymentPriceDs));

            // Starts as an empty collection with no relations; no computed member here reads it.
            Installments = new NotifyCollectionBase<PeriodicInstallmentPriceD>();

            this.PaymentPriceDs = paymentTags;


            // With the registrations below, a payment change raises PaidPrice, then
            // RemainingPrice, then IsCompleteBill. A TotalPrice change raises both RemainingPrice
            // and InstallmentRaw.
            RegisterRelation(
                nameof(PaidPrice),
                this,
                nameof(RemainingPrice)
            );

            RegisterRelation(
                nameof(TotalPrice),
                this,
                nameof(RemainingPrice), nameof(this.InstallmentRaw)
            );

            RegisterRelation(
                nameof(RemainingPrice),
                this,
                nameof(IsCompleteBill)
            );

            #region Bill Types
            // The three flags compare BillType to one value each, so each is registered on
            // BillType.
            RegisterRelation(
                nameof(BillType),
                this,
                nameof(IsCashBill)
            );

            RegisterRelation(
                nameof(BillType),
                this,
                nameof(IsInstallmentBill)
            );

            RegisterRelation(
                nameof(BillType),
                this,
                nameof(IsPostpayBill)
            );
            #endregion

            RegisterRelation(
                nameof(State),
                this,
                nameof(StateDesc)
            );
            RegisterRelation(
                nameof(OrderType),
                this,
                nameof(StateDesc)
            );
        }

        private int m_ID;
        [Key]
        public int ID
        {
            get { return m_ID; }
            set { SetWithNotif(ref m_ID, value); }
        }

        /// <summary>
        /// Assigning it raises a notification, so the IsCashBill, IsInstallmentBill and
        /// IsPostpayBill relations registered above fire from it.
        /// </summary>
        private BillTypesPrice m_BillType;
        public BillTypesPrice BillType { get => m_BillType; set => SetWithNotif(ref m_BillType, value); }

        public bool IsCashBill => BillType == BillTypesPrice.Cash;
        public bool IsInstallmentBill => BillType == BillTypesPrice.Installment;

        public bool IsPostpayBill => BillType == BillTypesPrice.Postpay;

        #region Installment Info

        /// <summary>
        /// Defaults to 1 so that InstallmentAmountPerPeriod can divide on a new bill. A value of 0
        /// makes that decimal division throw DivideByZeroException.
        /// </summary>
        private int m_InstallmentPeriods = 1;
        public int InstallmentPeriods
        {
            get => m_InstallmentPeriods;
            set => SetWithNotif(ref m_InstallmentPeriods, value);
        }

        /// <summary>
        /// Defaults to 1. It is only stored; no computed member here reads it.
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
        /// Subtracts only the first payment, in the collection's enumeration order, from
        /// TotalPrice. With no payments nothing is subtracted. For example, TotalPrice 180 with a
        /// first payment of 30 gives 150.
        /// </summary>
        public decimal InstallmentRaw => TotalPrice - (PaymentPriceDs.FirstOrDefault()?.Amount ?? decimal.Zero);

        /// <summary>
        /// For example, InstallmentRaw 150 over 3 periods gives 50. Decimal division keeps the
        /// fraction, so 100 over 3 gives 33.33… per period.
        /// </summary>
        public decimal InstallmentAmountPerPeriod => InstallmentRaw / InstallmentPeriods;

        #endregion


        private decimal extraInstallment;
        public decimal ExtraInstallment
        {
            get { return extraInstallment; }
            set { SetWithNotif(ref extraInstallment, value); }
        }

        private ICollection<PeriodicInstallmentPriceD> m_Installments;
        /// <summary>
        /// Maps this collection as the inverse of PeriodicInstallmentPriceD.OwnerBill, so EF treats
        /// both as one relationship.
        /// </summary>
        [InverseProperty(nameof(PeriodicInstallmentPriceD.OwnerBill))]
        public virtual ICollection<PeriodicInstallmentPriceD> Installments
        {
            get { return m_Installments; }
            set { SetWithNotif(ref m_Installments, value); }
        }

        /// <summary>
        /// Percentages are applied to the sum of line totals. For example, 200 with
        /// ExtraInstallment 5 and Discount 15 gives 200 × 0.9 = 180.
        /// </summary>
        public decimal TotalPrice => BillItemPriceDs.Sum(x => x.Total) * (decimal.One + (ExtraInstallment - Discount) / 100);

        public decimal PaidPrice => PaymentPriceDs.Sum(x => x.Amount);

        /// <summary>
        /// Tests for exact zero, so an overpayment leaves RemainingPrice negative and the bill not
        /// complete.
        /// </summary>
        public bool IsCompleteBill => RemainingPrice == decimal.Zero;

        /// <summary>
        /// For example, TotalPrice 180 with payments of 30 and 50 gives 100.
        /// </summary>
        public decimal RemainingPrice => TotalPrice - PaidPrice;

        private decimal m_Discount;
        public decimal Discount
        {
            get { return m_Discount; }
            set { SetWithNotif(ref m_Discount, value); }
        }

        private int relativeIndex;
        public int RelativeIndex
        {
            get { return relativeIndex; }
            set { SetWithNotif(ref relativeIndex, value); }
        }

        private DateTime m_Time;
        public DateTime Time
        {
            get { return m_Time; }
            set { SetWithNotif(ref m_Time, value); }
        }

        private OrderTypesPrice m_OrderType;
        public OrderTypesPrice OrderType
        {
            get { return m_OrderType; }
            set { SetWithNotif(ref m_OrderType, value); }
        }

        private BillStatePrice? m_State;
        public BillStatePrice? State
        {
            get { return m_State; }
            set { SetWithNotif(ref m_State, value); }
        }

        /// <summary>
        /// Only Delivery orders map State to a stage. A null or unlisted State there gives an empty
        /// string, and an unlisted OrderType gives "-".
        /// </summary>
        public string StateDesc => OrderType switch
        {
            OrderTypesPrice.Takeaway => Loc.T("Ui.Bill.StateTakeaway"),
            OrderTypesPrice.Delivery => State switch
            {
                BillStatePrice.Preparing => Loc.T("Ui.Bill.StatePreparing"),
                BillStatePrice.Delivering => Loc.T("Ui.Bill.StateDelivering"),
                BillStatePrice.Finished => Loc.T("Ui.Bill.StateDelivered"),
                _ => ""
            },
            OrderTypesPrice.InPlace => Loc.T("Ui.Bill.StateDineIn"),
            _ => "-"
        };

        private DateTime? m_EndOfPreparationTime;
        public DateTime? EndOfPreparationTime
        {
            get { return m_EndOfPreparationTime; }
            set { SetWithNotif(ref m_EndOfPreparationTime, value); }
        }

        private DateTime? m_OrderReceiveTime;
        public DateTime? OrderReceiveTime
        {
            get { return m_OrderReceiveTime; }
            set { SetWithNotif(ref m_OrderReceiveTime, value); }
        }

        private Shift m_Shift;
        public virtual Shift Shift
        {
            get { return m_Shift; }
            set { SetWithNotif(ref m_Shift, value); }
        }

        private Customer m_Customer;
        public virtual Customer Customer
        {
            get { return m_Customer; }
            set { SetWithNotif(ref m_Customer, value); }
        }

        /// <summary>
        /// TotalPrice, PaidPrice and InstallmentRaw enumerate these collections, so they must not
        /// be null when read. Replacing one through its setter drops the item relations the
        /// constructor registered on the original.
        /// </summary>
        private ICollection<BillItemPriceD> m_BillItemPriceDs;
        public virtual ICollection<BillItemPriceD> BillItemPriceDs
        {
            get { return m_BillItemPriceDs; }
            set { SetWithNotif(ref m_BillItemPriceDs, value); }
        }

        private ICollection<PaymentPriceD> m_PaymentPriceDs;
        public virtual ICollection<PaymentPriceD> PaymentPriceDs
        {
            get { return m_PaymentPriceDs; }
            set { SetWithNotif(ref m_PaymentPriceDs, value); }
        }



    }
}
