/*
 * Holds a bill together with its WaitingBillItem lines, customer and delivery details, the issuing
 * Accountant, its Shift and a list of WaitingBillChanges. Amount has no field of its own: it sums
 * the Total of the current lines on every read. The constructor gives BillItems a
 * NotifyCollectionBase and registers each line's Total with this bill's Amount through
 * RegisterItemRelation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    public class WaitingBill : NotifyBase
    {
        public WaitingBill()
        {
            // The registration belongs to this collection only. A collection later assigned
            // through the BillItems setter gets no such registration from this class.
            var items = new NotifyCollectionBase<WaitingBillItem>();
            BillItems = items;
            // nameof keeps both property names in step if WaitingBillItem.Total or Amount is
            // renamed.
            items.RegisterItemRelation(nameof(WaitingBillItem.Total), this, nameof(Amount));
        }

        int m_ID;
        public int ID
        {
            get { return m_ID; }
            set
            {
                SetWithNotif(ref m_ID, value, () => ID);
            }
        }

        DateTime m_Date;
        public DateTime Date
        {
            get { return m_Date; }
            set
            {
                SetWithNotif(ref m_Date, value, () => Date);
            }
        }


        string m_NameMandob;
        public string NameMandob
        {
            get { return m_NameMandob; }
            set
            {
                SetWithNotif(ref m_NameMandob, value, () => NameMandob);
            }
        }
        
        string m_NameCust;
        public string NameCust
        {
            get { return m_NameCust; }
            set
            {
                SetWithNotif(ref m_NameCust, value, () => NameCust);
            }
        }

        int m_CodeCust;
        public int CodeCust
        {
            get { return m_CodeCust; }
            set
            {
                SetWithNotif(ref m_CodeCust, value, () => CodeCust);
            }
        }

        string m_PhoneCust;
        public string PhoneCust
        {
            get { return m_PhoneCust; }
            set
            {
                SetWithNotif(ref m_PhoneCust, value, () => PhoneCust);
            }
        }

        int m_TableID;
        public int TableID
        {
            get { return m_TableID; }
            set
            {
                SetWithNotif(ref m_TableID, value, () => TableID);
            }
        }

        decimal delivery;
        /// <summary>
        /// Delivery is not part of Amount: with lines totalling 20.5 and Delivery 10, Amount still
        /// reads 20.5.
        /// </summary>
        public decimal Delivery
        {
            get { return delivery; }
            set
            {
                SetWithNotif(ref delivery, value, () => Delivery);
            }
        }

        string deliveryMan;
        public string DeliveryMan
        {
            get { return deliveryMan; }
            set
            {
                SetWithNotif(ref deliveryMan, value, () => DeliveryMan);
            }
        }

        Accountant m_Issuer;
        public virtual Accountant Issuer
        {
            get { return m_Issuer; }
            set
            {
                SetWithNotif(ref m_Issuer, value, () => Issuer);
            }
        }

        Shift m_Shift;
        public virtual Shift Shift
        {
            get { return m_Shift; }
            set
            {
                SetWithNotif(ref m_Shift, value, () => Shift);
            }
        }

        public decimal Amount
        {
            get
            {
                // Sums each line's Total, so lines of 15 and 5.5 give 20.5 and an empty list gives
                // 0. A null BillItems makes Sum throw ArgumentNullException.
                return BillItems.Sum( x=>x.Total);
            }
        }

        ICollection<WaitingBillItem> m_BillItems;
        public virtual ICollection<WaitingBillItem> BillItems
        {
            get { return m_BillItems; }
            set
            {
                SetWithNotif(ref m_BillItems, value, () => BillItems);
            }
        }

        /// <summary>
        /// Starts as an empty List, so BillChanges is not null on a new instance and entries can be
        /// added right away.
        /// </summary>
        ICollection<WaitingBillChanges> billChanges=new List<WaitingBillChanges>();
        public virtual ICollection<WaitingBillChanges> BillChanges
        {
            get { return billChanges; }
            set
            {
                SetWithNotif(ref billChanges, value, () => BillChanges);
            }
        }
    }
}
