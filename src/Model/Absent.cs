/*
 * Entity mapped to the Absents table that records one absence for a worker: a day count, a
 * description and the date it was added. Each setter passes its value and the property name as a
 * literal string to SetWithNotif from NotifyBase, so renaming a property also means updating that
 * string.
 */
using System;
using System.Data.Entity.Design;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
namespace QuateFen.Model
{
    [Table("Absents")]
    public class Absent : NotifyBase
    {
        private int m_ID;

        #region DB_Field
        private int m_day;
        private string description;
        private DateTime m_DateAdd;
        private Workers m_Worker;

        #endregion

        [Key]
        public int ID
        {
            get { return m_ID; }
            set { this.SetWithNotif(ref this.m_ID, value, "ID"); }
        }
        public int Day
        {
            get { return m_day; }
            set { this.SetWithNotif(ref this.m_day, value, "Day"); }
        }
        public string Description
        {
            get { return description; }
            set { this.SetWithNotif(ref this.description, value, "Description"); }
        }
        public DateTime DateAdd
        {
            get { return m_DateAdd; }
            set { this.SetWithNotif(ref this.m_DateAdd, value, "DateAdd"); }
        }
        /// <summary>
        /// Virtual so a derived proxy class can override the navigation to the related worker.
        /// </summary>
        public virtual Workers Worker
        {
            get { return m_Worker; }
            set { this.SetWithNotif(ref this.m_Worker, value, "Worker"); }
        }
    }
}
