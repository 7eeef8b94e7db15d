/*
 * A record in the Recallsaless table that holds an item name, a quantity, a bill id, a total, a
 * timestamp and the issuing Accountant. Every value is stored through SetWithNotif, and nothing is
 * computed.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    [Table("Recallsaless")]
    public class Recallsales : NotifyBase
    {

        public Recallsales()
        {
        }

        private int m_ID;
        /// <summary>
        /// Table's key field
        /// </summary>
        [Key]
        public int ID
        {
            get { return m_ID; }
            set
            {
                this.SetWithNotif(ref m_ID, value);
            }
        }
        private string m_Name_Item;


        public string Name_Item
        {
            get { return m_Name_Item; }
            set
            {
                this.SetWithNotif(ref m_Name_Item, value);
            }
        }
        private decimal m_Qty;


        public decimal Qty
        {
            get { return m_Qty; }
            set
            {
                this.SetWithNotif(ref m_Qty, value);
            }
        }
        /// <summary>
        /// Bill_ID is a plain integer with no Bill navigation, so this class does not check that
        /// the bill exists.
        /// </summary>
        private int m_Bill_ID;


        public int Bill_ID
        {
            get { return m_Bill_ID; }
            set
            {
                this.SetWithNotif(ref m_Bill_ID, value);
            }
        }
        /// <summary>
        /// Total is stored as set rather than derived from Qty, and nothing here recomputes it when
        /// Qty changes, so callers must keep the two consistent.
        /// </summary>
        private decimal m_Total;


        public decimal Total
        {
            get { return m_Total; }
            set
            {
                this.SetWithNotif(ref m_Total, value);
            }
        }
        /// <summary>
        /// Time is a non-nullable DateTime, so an unset value reads as DateTime.MinValue.
        /// </summary>
        private DateTime m_Time;


        public DateTime Time
        {
            get { return m_Time; }
            set
            {
                this.SetWithNotif(ref m_Time, value);
            }
        }
        private Accountant m_Issuer;


        public virtual Accountant Issuer
        {
            get { return m_Issuer; }
            set
            {
                this.SetWithNotif(ref m_Issuer, value);
            }
        }
    }
}
