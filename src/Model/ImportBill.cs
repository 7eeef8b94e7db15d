/*
 * Models an import bill that owns a list of ImportBillItem rows and exposes a computed TotalPrice.
 * The constructor gives the bill a NotifyCollectionBase for its items. It then ties each item's
 * Total, and the bill's own Discount, to TotalPrice. As a result, item edits, list changes and
 * discount changes all surface as TotalPrice changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace QuateFen.Model
{
    [Table("ImportBills")]
    public class ImportBill : NotifyBase
    {
        #region Id
        private int m_ID;
        [Key]
        public int ID { get => m_ID; set => this.SetWithNotif(ref m_ID, value, nameof(ID)); }
        #endregion

        #region Total
        /// <summary>
        /// Sums every item's Total, then takes Discount off as a percentage, with null counting as
        /// 0: items totalling 100 and 50 with Discount 10 give 150 × 0.9 = 135.
        /// </summary>
        public decimal TotalPrice => ImportBillItems.Sum(x => x.Total) * (1 - (Discount ?? 0) / 100);
        #endregion

        #region Discount
        private decimal? m_Discount;
        public decimal? Discount { get => m_Discount; set => this.SetWithNotif(ref m_Discount, value, nameof(Discount)); }
        #endregion

        #region Time
        private DateTime m_Time;

        public DateTime Time { get => m_Time; set => this.SetWithNotif(ref m_Time, value, nameof(Time)); }
        #endregion

        #region Supplier

        private Supplier m_Supplier;
        public virtual Supplier Supplier { get => m_Supplier; set => this.SetWithNotif(ref m_Supplier, value, nameof(Supplier)); }
        #endregion

        #region Shift

        private Shift m_Shift;
        public virtual Shift Shift { get => m_Shift; set => this.SetWithNotif(ref m_Shift, value, nameof(Shift)); }
        #endregion

        #region ImportBillItems
        private ICollection<ImportBillItem> m_ImportBillItems;
        public virtual ICollection<ImportBillItem> ImportBillItems { get => m_ImportBillItems; set => this.SetWithNotif(ref m_ImportBillItems, value, nameof(ImportBillItems)); }
        #endregion ImportBillItems

        /// <summary>
        /// The relations live on the collection built here, so a different collection later
        /// assigned through the ImportBillItems setter carries none of them.
        /// </summary>
        public ImportBill()
        {
            var items = new NotifyCollectionBase<ImportBillItem>();
            items.RegisterItemRelation("Total", this, nameof(TotalPrice));
            ImportBillItems = items;
            RegisterRelation(nameof(Discount), this, nameof(TotalPrice));
        }
    }
}
