/*
 * Models a sales bill whose money figures are computed on read from its items, payments and
 * adjustment fields rather than stored. The constructor wraps BillItems and Payments in
 * NotifyCollectionBase and registers name relations that tie item totals, payment amounts and
 * fields such as Discount or BillType to the computed properties that read them. TotalPrice feeds
 * RemainingPrice and InstallmentRaw, which in turn feed IsCompleteBill and
 * InstallmentAmountPerPeriod. PeriodicInstallment reads the installment fields to derive each
 * period's amount and claim date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using QuateFen.Helper;

/**
 * Class: Bill
 * Description: Represents a single bill containing a list of items sold to a customers.
 * A bill is technically a list of BillItems with other non-changing info such as time and Id.
 * In order to calculate total price, this object relies on its items registering their total with their parent bill,
 * which updates the total price upon each change.
 * */
namespace QuateFen.Model
{
    [Table("Bills")]
	public class Bill : NotifyBase
	{
		private int m_ID;
		private int m_Table_ID;
        /// <summary>
        /// Start of the installment schedule; it stays null until set, and
        /// PeriodicInstallment.ClaimDate throws ArgumentNullException while it is null.
        /// </summary>
        public DateTime? InstallmentInitialDate
        {
            get
            {
                return m_InstallmentInitialDate;
            }

            set
            {
                this.SetWithNotif(ref m_InstallmentInitialDate, value);
            }
        }

        /// <summary>
        /// Starts at 1 so InstallmentAmountPerPeriod can divide on a fresh bill; a value of 0 makes
        /// that decimal division throw DivideByZeroException.
        /// </summary>
        private int m_InstallmentPeriods = 1;
		/// <summary>
		/// Months between claims: PeriodicInstallment.ClaimDate multiplies it by the period index
		/// and passes the product to AddMonths.
		/// </summary>
		private int m_InstallmentPeriodLength = 1;
        private DateTime? m_InstallmentInitialDate;
        private decimal extraInstallment;
        private ICollection<PeriodicInstallment> m_Installments;
		private decimal m_Discount;
		private int relativeIndex;
		private DateTime m_Time;
        private OrderTypes m_OrderType;
        private BillState? m_State;
        private decimal delivery;
        private string deliveryMan;
        private DateTime? m_EndOfPreparationTime;
        private DateTime? m_OrderReceiveTime;
		private Shift m_Shift;
        private Customer m_Customer;
        private ICollection<BillItem> m_BillItems;
        private ICollection<Payment> m_Payments;
        /// <summary>
        /// Created with the field as a plain List so the change totals at the end work on a new
        /// bill.
        /// </summary>
        private ICollection<BillChanges> billChanges = new List<BillChanges>();
        public Bill()
        {
            var billItems = new NotifyCollectionBase<BillItem>();
			// Ties each item's Total to TotalPrice, which sums those totals.
			billItems.RegisterItemRelation("Total", this, "TotalPrice");
			BillItems = billItems;

            var payments = new NotifyCollectionBase<Payment>();
            // Ties each payment's Amount to PaidPrice, which sums them.
            payments.RegisterItemRelation("Amount", this, "PaidPrice");
            payments.RegisterItemRelation(null, this, "Payments");
            Payments = payments;
			Installments = new NotifyCollectionBase<PeriodicInstallment>();


            // Each call pairs a source property with a computed one on this bill that reads it.
            // This gives the chain Discount, Delivery or ExtraInstallment to TotalPrice, then
            // RemainingPrice and InstallmentRaw, then IsCompleteBill and
            // InstallmentAmountPerPeriod.
            RegisterRelation("PaidPrice", this, "RemainingPrice");
            RegisterRelation("TotalPrice", this, "RemainingPrice");
            RegisterRelation("RemainingPrice", this, "IsCompleteBill");
            RegisterRelation("BillType", this, "IsCashBill");
            RegisterRelation("BillType", this, "IsInstallmentBill");
            RegisterRelation("BillType", this, "IsPostpayBill");
            RegisterRelation("ExtraInstallment", this, "TotalPrice");
            RegisterRelation("InstallmentRaw", this, "InstallmentAmountPerPeriod");
            RegisterRelation("InstallmentPeriods", this, "InstallmentAmountPerPeriod");
            RegisterRelation("TotalPrice", this, "InstallmentRaw");
            RegisterRelation("Discount", this, "TotalPrice");
            RegisterRelation("Delivery", this, "TotalPrice");
            RegisterRelation("State", this, "StateDesc");
            RegisterRelation("OrderType", this, "StateDesc");

        }
        
		[Key]
		public int ID
		{
			get { return m_ID; }
			set { SetWithNotif(ref m_ID, value); }
		}
		public int Table_ID
		{
			get { return m_Table_ID; }
			set { SetWithNotif(ref m_Table_ID, value); }
		}
        
		/// <summary>
		/// Setting it raises a notification that drives the IsCashBill,
		/// IsInstallmentBill and IsPostpayBill relations.
		/// </summary>
		private BillTypes m_BillType;
		public BillTypes BillType { get => m_BillType; set => SetWithNotif(ref m_BillType, value); }
		public bool IsCashBill { get => BillType == BillTypes.Cash;  }
        public bool IsInstallmentBill { get => BillType == BillTypes.Installment;  }
        public bool IsPostpayBill { get => BillType == BillTypes.Postpay;  }

        public int InstallmentPeriods
        {
            get { return m_InstallmentPeriods; }
            set { SetWithNotif(ref m_InstallmentPeriods, value); }
        }
        /// <summary>
        /// Service and VAT are fractions multiplied directly by the item sum in TotalPrice (0.1
        /// means ten percent). As plain auto-properties they do not go through SetWithNotif.
        /// </summary>
        public decimal Service { get; set; }
        public decimal VAT { get; set; }
        public int InstallmentPeriodLength
        {
            get { return m_InstallmentPeriodLength; }
            set { SetWithNotif(ref m_InstallmentPeriodLength, value); }
        }

        /// <summary>
        /// Amount left to spread over the periods: TotalPrice minus the first payment in the
        /// collection's enumeration order, or minus 0 when there are none. For example, a 1200
        /// total with a first payment of 200 gives 1000.
        /// </summary>
        public decimal InstallmentRaw { get => TotalPrice - (Payments.FirstOrDefault()?.Amount ?? 0); }
        /// <summary>
        /// Even split per period, for example 1000 over 4 periods gives 250.
        /// </summary>
        public decimal InstallmentAmountPerPeriod { get => InstallmentRaw / InstallmentPeriods;  }
        
        public decimal ExtraInstallment
        {
            get { return extraInstallment; }
            set { SetWithNotif(ref extraInstallment, value); }
        }

        [InverseProperty("OwnerBill")]
        public virtual ICollection<PeriodicInstallment> Installments
        {
            get { return m_Installments; }
            set { SetWithNotif(ref m_Installments, value); }
        }


        /// <summary>
        /// The item sum S is taken three times: S plus S*Service plus the delivery fee plus S*VAT,
        /// then scaled by 1 + (ExtraInstallment - Discount)/100. Example: S=100, Service=0.1,
        /// VAT=0.14, Delivery=20, ExtraInstallment=5 and Discount=10 give (100+10+20+14)*0.95 =
        /// 136.8. Delivery is not charged Service or VAT, but it is scaled by the final factor.
        /// </summary>
        public decimal TotalPrice => (BillItems.Sum((x) => x.Total) + (BillItems.Sum((x) => x.Total) * Service) + delivery + (BillItems.Sum((x) => x.Total) * VAT)) * (1 + (ExtraInstallment - Discount) / 100);

        public decimal PaidPrice => Payments.Sum((x) => x.Amount);

        /// <summary>
        /// Exact decimal comparison, so an overpaid bill with a negative RemainingPrice does not
        /// count as complete.
        /// </summary>
        public bool IsCompleteBill => RemainingPrice == 0;

        public decimal RemainingPrice => TotalPrice - PaidPrice;

		/// <summary>
		/// A percentage, not a fraction: TotalPrice subtracts it from ExtraInstallment and divides
		/// the result by 100.
		/// </summary>
		public decimal Discount
		{
			get { return m_Discount; }
			set { SetWithNotif(ref m_Discount, value); }
		}
		public int RelativeIndex
		{
			get { return relativeIndex; }
			set { SetWithNotif(ref relativeIndex, value); }
		}
		public DateTime Time
		{
			get { return m_Time; }
			set { SetWithNotif(ref m_Time, value); }
		}
        public OrderTypes OrderType
        {
			get { return m_OrderType; }
			set { SetWithNotif(ref m_OrderType, value); }
		}
        public BillState? State
        {
            get { return m_State; }
            set { SetWithNotif(ref m_State, value); }
        }
        /// <summary>
        /// Localized status label chosen by OrderType first; only delivery orders consult State,
        /// and every label comes from a Loc.T key.
        /// </summary>
        public string StateDesc
        {
			get
			{
				switch (OrderType)
				{
                    case OrderTypes.Takeaway:
                        return Loc.T("Ui.Bill.StateTakeaway");
						
					case OrderTypes.Delivery:
                        switch (State)
                        {
							case BillState.Preparing:
								return Loc.T("Ui.Bill.StatePreparing");
							case BillState.Delivering:
                                return Loc.T("Ui.Bill.StateDelivering");
                            case BillState.Finished:
                                return Loc.T("Ui.Bill.StateDelivered");
						}
						// A delivery order whose State is null or any other value yields an empty
						// string rather than the dash fallback.
						return "";
					case OrderTypes.InPlace:
                        return Loc.T("Ui.Bill.StateDineIn");
                }
				// OrderType values not listed above fall through to a dash.
				return "-";
			}
		}

        public decimal Delivery
        {
            get { return delivery; }
            set { SetWithNotif(ref delivery, value); }
        }

        public string DeliveryMan
        {
            get { return deliveryMan; }
            set { SetWithNotif(ref deliveryMan, value); }
        }

        public DateTime? EndOfPreparationTime
        {
            get { return m_EndOfPreparationTime; }
            set { SetWithNotif(ref m_EndOfPreparationTime, value); }
        }

        public DateTime? OrderReceiveTime
        {
            get { return m_OrderReceiveTime; }
            set { SetWithNotif(ref m_OrderReceiveTime, value); }
        }

        public virtual Shift Shift
		{
			get { return m_Shift; }
			set { SetWithNotif(ref m_Shift, value); }
		}
		
		public virtual Customer Customer
		{
			get { return m_Customer; }
			set { SetWithNotif(ref m_Customer, value); }
		}

		public virtual ICollection<BillItem> BillItems
		{
			get { return m_BillItems; }
			set { SetWithNotif(ref m_BillItems, value); }
		}

		public virtual ICollection<Payment> Payments
		{
			get { return m_Payments; }
			set { SetWithNotif(ref m_Payments, value); }
		}
		public virtual ICollection<BillChanges> BillChanges
		{
			get { return billChanges; }
			set { SetWithNotif(ref billChanges, value); }
        }
        /// <summary>
        /// Sums Amount over the BillChanges whose Description equals one of two fixed text values.
        /// Matching is exact, so any other spelling is excluded.
        /// </summary>
        public decimal totalAmountChangedAdded
        {
            get
            {
                return this.BillChanges.Where(i => i.Description == "اضافة كمية" || i.Description == "أضافة جديدة").Sum(i => i.Amount); 

            }

        }
        /// <summary>
        /// Same filter as totalAmountChangedAdded, summing each change's Total instead of its
        /// Amount.
        /// </summary>
        public decimal totalPriceChangedAdded
        {
            get
            {
                return this.BillChanges.Where(i => i.Description == "اضافة كمية" ||i.Description=="أضافة جديدة").Sum(i => i.Total);

            }

        }
        /// <summary>
        /// Sums Amount over the BillChanges that match a second pair of fixed Description values,
        /// the counterpart of the Added totals.
        /// </summary>
        public decimal totalAmountChangedRemoved
        {
            get
            {
                return this.BillChanges.Where(i => i.Description == "تقليل الكمية" || i.Description == "حذف").Sum(i => i.Amount);

            }

        }
        public decimal totalPricetChangedRemoved
        {
            get
            {
                return this.BillChanges.Where(i => i.Description == "تقليل الكمية" || i.Description == "حذف").Sum(i => i.Total);

            }

        }

    }
}
