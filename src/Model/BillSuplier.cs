/*
 * Models a supplier bill, stored in the BillSupliers table, that totals its BillItemSuplier lines,
 * sums PaymentSuplier payments and splits the remainder into installments. The constructor builds
 * the line, payment and installment collections and registers a notification chain. A line's Total
 * raises TotalPrice, and a payment's Amount raises PaidPrice. Both raise RemainingPrice, which
 * raises IsCompleteBill, while TotalPrice also raises InstallmentRaw and then
 * InstallmentAmountPerPeriod. BillType, State and OrderType raise the type flags and StateDesc.
 * Every derived value is computed on read.
 */
using QuateFen.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SQLite;
using System.Linq;

namespace QuateFen.Model
{

    [Table("BillSupliers")]
    public class BillSuplier : NotifyBase
    {


        public BillSuplier()
        {

            // TotalPrice reads ExtraInstallment and Discount directly, so a change to either must
            // raise it.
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

            // InstallmentAmountPerPeriod is InstallmentRaw divided by InstallmentPeriods, so both
            // are registered as its inputs.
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

            // Creating the collection here lets TotalPrice sum an empty list to 0 on a new bill.
            // The item relation forwards each line's Total change to TotalPrice.
            var billTagItems = new NotifyCollectionBase<BillItemSuplier>();
            billTagItems.RegisterItemRelation(nameof(BillItemSuplier.Total), this, nameof(TotalPrice));

            this.BillItemSupliers = billTagItems;

            var paymentTags = new NotifyCollectionBase<PaymentSuplier>();
            // nameof(BillItemSuplier.Amount) evaluates to the plain name "Amount", which is the
            // PaymentSuplier property that PaidPrice sums.
            paymentTags.RegisterItemRelation(nameof(BillItemSuplier.Amount), this, nameof(PaidPrice));
            paymentTags.RegisterItemRelation(null, this, nameof(PaymentSupliers));

            // An empty collection with no registered relations; no computed member on this class
            // reads it.
            Installments = new NotifyCollectionBase<PeriodicInstallmentSuplier>();

            this.PaymentSupliers = paymentTags;


            // With the next two registrations, a payment change raises PaidPrice, then
            // RemainingPrice, then IsCompleteBill. A TotalPrice change raises RemainingPrice and
            // InstallmentRaw.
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
            // Each of the three flags compares BillType with one value, so BillType is registered
            // for every flag.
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
        /// Raises change notification, so the bill-type flags refresh on their own when it is
        /// set.
        /// </summary>
        private BillTypesSup m_BillType;
        public BillTypesSup BillType
        {
            get { return m_BillType; }
            set { SetWithNotif(ref m_BillType, value); }
        }

        public bool IsCashBill => BillType == BillTypesSup.Cash;
        public bool IsInstallmentBill => BillType == BillTypesSup.Installment;

        public bool IsPostpayBill => BillType == BillTypesSup.Postpay;

        #region Installment Info

        /// <summary>
        /// Starts at 1 so that the per-period division works on a new bill. Setting 0 makes
        /// InstallmentAmountPerPeriod throw DivideByZeroException when read.
        /// </summary>
        private int m_InstallmentPeriods = 1;
        public int InstallmentPeriods
        {
            get => m_InstallmentPeriods;
            set => SetWithNotif(ref m_InstallmentPeriods, value);
        }

        /// <summary>
        /// Defaults to 1. It is stored only; no member here computes with it.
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
        /// Subtracts only the first payment in enumeration order from TotalPrice, or nothing if
        /// there are no payments. For example, TotalPrice 500 with a first payment of 100 gives
        /// 400.
        /// </summary>
        public decimal InstallmentRaw => TotalPrice - (PaymentSupliers.FirstOrDefault()?.Amount ?? decimal.Zero);

        /// <summary>
        /// For example, InstallmentRaw 400 over 4 periods gives 100 per period. Decimal division
        /// keeps fractions, so 400 over 3 gives 133.33…
        /// </summary>
        public decimal InstallmentAmountPerPeriod => InstallmentRaw / InstallmentPeriods;

        #endregion

        private decimal extraInstallment;
        public decimal ExtraInstallment
        {
            get { return extraInstallment; }
            set { SetWithNotif(ref extraInstallment, value); }
        }

        private ICollection<PeriodicInstallmentSuplier> m_Installments;
        /// <summary>
        /// Maps this collection as the inverse of PeriodicInstallmentSuplier.OwnerBill, so EF
        /// treats the two navigations as one relationship.
        /// </summary>
        [InverseProperty(nameof(PeriodicInstallmentSuplier.OwnerBill))]
        public virtual ICollection<PeriodicInstallmentSuplier> Installments
        {
            get { return m_Installments; }
            set { SetWithNotif(ref m_Installments, value); }
        }

        /// <summary>
        /// Discount here is a percentage. For example, lines totalling 500 with ExtraInstallment 0
        /// and Discount 10 give 500 × 0.9 = 450.
        /// </summary>
        public decimal TotalPrice => BillItemSupliers.Sum(x => x.Total) * (decimal.One + (ExtraInstallment - Discount) / 100);

        public decimal PaidPrice => PaymentSupliers.Sum(x => x.Amount);

        /// <summary>
        /// An exact-zero test: an overpayment makes RemainingPrice negative, so the bill is not
        /// complete.
        /// </summary>
        public bool IsCompleteBill => RemainingPrice == decimal.Zero;

        /// <summary>
        /// For example, TotalPrice 450 with payments of 100 and 200 gives 150.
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

        private OrderTypesSup m_OrderType;
        public OrderTypesSup OrderType
        {
            get { return m_OrderType; }
            set { SetWithNotif(ref m_OrderType, value); }
        }

        private BillStateSup? m_State;
        public BillStateSup? State
        {
            get { return m_State; }
            set { SetWithNotif(ref m_State, value); }
        }

        /// <summary>
        /// Only Delivery orders map State to a stage. A null or unlisted State gives an empty
        /// string, and an unlisted OrderType gives "-".
        /// </summary>
        public string StateDesc => OrderType switch
        {
            OrderTypesSup.Takeaway => Loc.T("Ui.Bill.StateTakeaway"),
            OrderTypesSup.Delivery => State switch
            {
                BillStateSup.Preparing => Loc.T("Ui.Bill.StatePreparing"),
                BillStateSup.Delivering => Loc.T("Ui.Bill.StateDelivering"),
                BillStateSup.Finished => Loc.T("Ui.Bill.StateDelivered"),
                _ => ""
            },
            OrderTypesSup.InPlace => Loc.T("Ui.Bill.StateDineIn"),
            _ => "-"
        };

        private string m_NameStore;
        public string NameStore
        {
            get => m_NameStore;
            set => SetWithNotif(ref m_NameStore, value);
        }
        private int m_ID_Store;
        public int ID_Store
        {
            get => m_ID_Store;
            set => SetWithNotif(ref m_ID_Store, value);
        }
        private decimal m_DiscountM;
        /// <summary>
        /// Stored separately from Discount; TotalPrice does not use it.
        /// </summary>
        public decimal DiscountM
        {
            get { return m_DiscountM; }
            set { SetWithNotif(ref m_DiscountM, value); }
        }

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

        private Supplier m_Suplier;
        public virtual Supplier Supplier
        {
            get { return m_Suplier; }
            set { SetWithNotif(ref m_Suplier, value); }
        }


        private ICollection<BillItemSuplier> m_BillItemSupliers;

        /// <summary>
        /// TotalPrice enumerates this collection, so it must not be null when read. A collection
        /// assigned here does not carry the constructor's Total relation.
        /// </summary>
        public virtual ICollection<BillItemSuplier> BillItemSupliers
        {
            get { return m_BillItemSupliers; }
            set { SetWithNotif(ref m_BillItemSupliers, value); }
        }
        /// <summary>
        /// Unlike the other collections, this one is not created by the constructor, so it stays
        /// null until assigned. No computed member here reads it.
        /// </summary>
        private ICollection<BillItemSuplierReturnes> m_BillItemSuplierReturnes;
        public virtual ICollection<BillItemSuplierReturnes> BillItemSuplierReturnes
        {
            get { return m_BillItemSuplierReturnes; }
            set { SetWithNotif(ref m_BillItemSuplierReturnes, value); }
        }
        private ICollection<PaymentSuplier> m_PaymentSupliers;

        /// <summary>
        /// PaidPrice and InstallmentRaw enumerate this collection. Replacing it through the setter
        /// drops the Amount relation registered on the original.
        /// </summary>
        public virtual ICollection<PaymentSuplier> PaymentSupliers
        {
            get { return m_PaymentSupliers; }
            set { SetWithNotif(ref m_PaymentSupliers, value); }
        }





    }
}
