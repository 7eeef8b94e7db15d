/*
 * A WaitingBillSuplier header that holds a date, a Shift and its WaitingBillItemSuplier lines,
 * with Amount computed on read as the sum of the lines' Total. The constructor creates a
 * NotifyCollectionBase for BillItems and registers item Total against Amount on it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace QuateFen.Model
{
    public class WaitingBillSuplier : NotifyBase
    {
        public WaitingBillSuplier()
        {
            var items = new NotifyCollectionBase<WaitingBillItemSuplier>();
            this.BillItems = items;
            // Only the collection created in this constructor carries this registration, not one
            // assigned later through the BillItems setter.
            items.RegisterItemRelation(nameof(WaitingBillItemSuplier.Total), this, nameof(WaitingBillSuplier.Amount));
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
        private ICollection<WaitingBillItemSuplier> m_BillItems;


        public virtual ICollection<WaitingBillItemSuplier> BillItems
        {
            get { return m_BillItems; }
            set
            {
                this.SetWithNotif(ref m_BillItems, value);
            }
        }

        /// <summary>
        /// Amount is recomputed on every read, with no stored copy. For example, lines totalling 45
        /// and 5 give 50, and no lines give 0. If BillItems is null, Sum throws
        /// ArgumentNullException.
        /// </summary>
        public decimal Amount => BillItems.Sum(x => x.Total);
    }
}
