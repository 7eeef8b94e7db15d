/*
 * A WaitingBillPriceD header that holds a date, a Shift and its WaitingBillItemPriceD lines, and
 * derives Amount as the sum of the lines' Total. The constructor installs a NotifyCollectionBase
 * as BillItems and registers each item's Total against the bill's Amount.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace QuateFen.Model
{
    public class WaitingBillPriceD : NotifyBase
    {
        public WaitingBillPriceD()
        {
            var items = new NotifyCollectionBase<WaitingBillItemPriceD>();
            BillItems = items;
            // The relation is registered on the collection created here. A collection assigned
            // later through the BillItems setter does not receive it from this constructor.
            items.RegisterItemRelation(nameof(WaitingBillItemPriceD.Total), this, nameof(WaitingBillPriceD.Amount));
            
        }
        private int m_ID;
        /// <summary>
        /// Table's key field
        /// </summary>
        public int ID
        {
            get { return m_ID; }
            set
            {
                this.SetWithNotif(ref m_ID, value);
            }
        }


        private DateTime m_Date;


        public DateTime Date
        {
            get { return m_Date; }
            set
            {
                this.SetWithNotif(ref m_Date, value);
            }
        }

        private Shift m_Shift;


        public virtual Shift Shift
        {
            get { return m_Shift; }
            set
            {
                this.SetWithNotif(ref m_Shift, value);
            }
        }
        private ICollection<WaitingBillItemPriceD> m_BillItems;


        public virtual ICollection<WaitingBillItemPriceD> BillItems
        {
            get { return m_BillItems; }
            set
            {
                this.SetWithNotif(ref m_BillItems, value);
            }
        }

        /// <summary>
        /// Amount sums Total over BillItems, so an empty collection gives 0 and lines totalling 24
        /// and 6 give 30. If BillItems is null, Sum throws ArgumentNullException.
        /// </summary>
        public decimal Amount => BillItems.Sum(x => x.Total);
    }
}
