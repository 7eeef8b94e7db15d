/*
 * Stores one amount tied to a worker, with a description and the date it was added, under an
 * integer key in the Discounts table; every setter routes through SetWithNotif. This entity is
 * separate from the Discount percentage on the bill models, which is a plain decimal property.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    /// <summary>
    /// حسم عامل
    /// </summary>
    [Table("Discounts")]
    public class Discount : NotifyBase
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
        /// شرح الحسم
        /// </summary>
        public string Description
        {
            get { return m_Description; }
            set { SetWithNotif(ref m_Description, value); }
        }

        private decimal m_Amount;


        /// <summary>
        /// مبلغ الحسم
        /// </summary>
        public decimal Amount
        {
            get { return m_Amount; }
            set { SetWithNotif(ref m_Amount, value); }

        }

        /// <summary>
        /// Non-nullable, so a never-set date reads as DateTime.MinValue.
        /// </summary>
        private DateTime m_DateAdd;


        /// <summary>
        /// تاريخ الحسم
        /// </summary>
        public DateTime DateAdd
        {
            get { return m_DateAdd; }
            set { SetWithNotif(ref m_DateAdd, value); }
        }

        private Workers m_Worker;

        /// <summary>
        /// Virtual link to the worker; null until assigned or loaded.
        /// </summary>
        public virtual Workers Worker
        {
            get { return m_Worker; }
            set { SetWithNotif(ref m_Worker, value); }
        }

    }
}
