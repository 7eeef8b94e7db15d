/*
 * Models a bill, stored in the BillKs table, whose TotalPrice is the sum of its BillItemKas3ar
 * line totals adjusted by two percentages. The constructor creates the line collection and
 * registers notifications. ExtraInstallment, Discount and each line's Total raise TotalPrice.
 * BillType raises IsCashBill and IsPostpayBill. State and OrderType raise StateDesc. Every derived
 * member is computed on read, and the relations only tell listeners when to read again.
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
    [Table("BillKs")]
    public class BillK : NotifyBase
    {


        public BillK()
        {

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

            // The collection is created here so that TotalPrice can sum it on a new bill. Its item
            // relation turns each line's Total change into a TotalPrice change on this bill. A
            // collection assigned later through BillItemKas3ars does not carry this registration.
            var billTagItems = new NotifyCollectionBase<BillItemKas3ar>();
            billTagItems.RegisterItemRelation(nameof(BillItemKas3ar.Total), this, nameof(TotalPrice));

            this.BillItemKas3ars = billTagItems;


            new NotifyCollectionBase<Payment>();
           
            #region Bill Types
            // Each flag is derived from BillType, so each needs its own registration to be raised.
            RegisterRelation(
                nameof(BillType),
                this,
                nameof(IsCashBill)
            );

     
            RegisterRelation(
                nameof(BillType),
                this,
                nameof(IsPostpayBill)
            );
            #endregion

            // StateDesc depends on both OrderType and State, so both must be registered.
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
        /// Setting it raises a notification, so IsCashBill and IsPostpayBill refresh with it.
        /// </summary>
        private BillTypes m_BillType;
        public BillTypes BillType { get => m_BillType; set => SetWithNotif(ref m_BillType, value); }

        public bool IsCashBill => BillType == BillTypes.Cash;

        public bool IsPostpayBill => BillType == BillTypes.Postpay;


        private decimal extraInstallment;
        public decimal ExtraInstallment
        {
            get { return extraInstallment; }
            set { SetWithNotif(ref extraInstallment, value); }
        }

        /// <summary>
        /// ExtraInstallment and Discount are percentages applied together to the sum of line
        /// totals. For example, lines totalling 200 with ExtraInstallment 5 and Discount 15 give
        /// 200 × (1 + (5 − 15)/100) = 180. An empty line collection gives 0.
        /// </summary>
        public decimal TotalPrice => BillItemKas3ars.Sum(x => x.Total) * (decimal.One + (ExtraInstallment - Discount) / 100);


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

        private OrderTypes m_OrderType;
        public OrderTypes OrderType
        {
            get { return m_OrderType; }
            set { SetWithNotif(ref m_OrderType, value); }
        }

        private BillState? m_State;
        public BillState? State
        {
            get { return m_State; }
            set { SetWithNotif(ref m_State, value); }
        }

        /// <summary>
        /// Only Delivery orders show a stage from State. A Delivery bill with a null or unlisted
        /// State yields an empty string, and an OrderType outside the three listed yields "-".
        /// </summary>
        public string StateDesc => OrderType switch
        {
            OrderTypes.Takeaway => Loc.T("Ui.Bill.StateTakeaway"),
            OrderTypes.Delivery => State switch
            {
                BillState.Preparing => Loc.T("Ui.Bill.StatePreparing"),
                BillState.Delivering => Loc.T("Ui.Bill.StateDelivering"),
                BillState.Finished => Loc.T("Ui.Bill.StateDelivered"),
                _ => ""
            },
            OrderTypes.InPlace => Loc.T("Ui.Bill.StateDineIn"),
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


        private Customer m_Customer;
        public virtual Customer Customer
        {
            get { return m_Customer; }
            set { SetWithNotif(ref m_Customer, value); }
        }

        /// <summary>
        /// TotalPrice enumerates this collection, so it must not be null when TotalPrice is read.
        /// </summary>
        private ICollection<BillItemKas3ar> m_BillItemKas3ars;
        public virtual ICollection<BillItemKas3ar> BillItemKas3ars
        {
            get { return m_BillItemKas3ars; }
            set { SetWithNotif(ref m_BillItemKas3ars, value); }
        }






    }
}
