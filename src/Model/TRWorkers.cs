/*
 * A row in the TRWorkerss table tied to a Workers entity. It holds a Day number, name and phone
 * text, a TypeSand label, a description, an amount and three timestamps for the add, attendance
 * and checkout dates. Every property is a plain value stored through SetWithNotif. The class
 * computes nothing and does not relate the dates to one another or to Day.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    [Table("TRWorkerss")]
    public class TRWorkers : NotifyBase
    {
        private int m_ID;
        [Key]
        public int ID
        {
            get { return m_ID; }
            set
            {
                this.SetWithNotif(ref m_ID, value);
            }
        }

        /// <summary>
        /// Day is a plain int with no range check, and nothing ties it to AttendanceDate.
        /// </summary>
        private int m_day;


        public int Day
        {
            get { return m_day; }
            set
            {
                this.SetWithNotif(ref m_day, value);
            }
        }

        /// <summary>
        /// Name and Phone are held on this row separately from the Worker reference, so this class
        /// does not carry changes from one to the other.
        /// </summary>
        private string m_Name;


        public string Name
        {
            get { return m_Name; }
            set
            {
                this.SetWithNotif(ref m_Name, value);
            }
        }

        private string m_Phone;

        public string Phone
        {
            get { return m_Phone; }
            set
            {
                this.SetWithNotif(ref m_Phone, value);
            }
        }

        private string m_TypeSand;

        public string TypeSand
        {
            get { return m_TypeSand; }
            set
            {
                this.SetWithNotif(ref m_TypeSand, value);
            }
        }

        private string m_Description;

        public string Description
        {
            get { return m_Description; }
            set
            {
                this.SetWithNotif(ref m_Description, value);
            }
        }

        /// <summary>
        /// Amount is a decimal and may be negative, since no check is applied when it is set.
        /// </summary>
        private decimal m_Amount;

        public decimal Amount
        {
            get { return m_Amount; }
            set
            {
                this.SetWithNotif(ref m_Amount, value);
            }
        }

        /// <summary>
        /// All three DateTime fields are non-nullable, so one left unset reads as
        /// DateTime.MinValue. Nothing here checks that CheckoutDate falls after AttendanceDate.
        /// </summary>
        private DateTime m_DateAdd;

        public DateTime DateAdd
        {
            get { return m_DateAdd; }
            set
            {
                this.SetWithNotif(ref m_DateAdd, value);
            }
        }

        private DateTime m_AttendanceDate;

        public DateTime AttendanceDate
        {
            get { return m_AttendanceDate; }
            set
            {
                this.SetWithNotif(ref m_AttendanceDate, value);
            }
        }

        private DateTime m_CheckoutDate;

        public DateTime CheckoutDate
        {
            get { return m_CheckoutDate; }
            set
            {
                this.SetWithNotif(ref m_CheckoutDate, value);
            }
        }

        private Workers m_Worker;


        /// <summary>
        /// Worker is declared virtual so a derived proxy type can override it.
        /// </summary>
        public virtual Workers Worker
        {
            get { return m_Worker; }
            set
            {
                this.SetWithNotif(ref m_Worker, value);
            }
        }


    }
}
