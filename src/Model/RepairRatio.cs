/*
 * Stores one worker-linked entry of a description, a decimal amount and the date added, keyed by
 * ID in the RepairRatios table, with every setter going through SetWithNotif.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    /// <summary>
    /// نسبة تصنيع
    /// </summary>
    [Table("RepairRatios")]
    public class RepairRatio : NotifyBase
    {
        private int m_ID;

        [Key]
        public int ID
        {
            get { return m_ID; }
            set { SetWithNotif(ref m_ID, value); }
        }

        private string m_Description;

        /// <summary>
        /// شرح نسبة التصنيع
        /// </summary>
        public string Description
        {
            get { return m_Description; }
            set { SetWithNotif(ref m_Description, value); }
        }

        /// <summary>
        /// Amount is kept as a stored decimal; nothing in this class applies it as a ratio or
        /// checks its range.
        /// </summary>
        private decimal m_Amount;


        /// <summary>
        /// مبلغ نسبة تصنيع
        /// </summary>
        public decimal Amount
        {
            get { return m_Amount; }
            set { SetWithNotif(ref m_Amount, value); }

        }

        private DateTime m_DateAdd;


        /// <summary>
        /// تاريخ نسبة التصنيع
        /// </summary>
        public DateTime DateAdd
        {
            get { return m_DateAdd; }
            set { SetWithNotif(ref m_DateAdd, value); }
        }

        /// <summary>
        /// Virtual navigation to Workers; until set or loaded it is null, and DateAdd likewise
        /// defaults to DateTime.MinValue.
        /// </summary>
        private Workers m_Worker;

        public virtual Workers Worker
        {
            get { return m_Worker; }
            set { SetWithNotif(ref m_Worker, value); }
        }
    }
}
