/*
 * A table-mapped record that stores an amount with a description, a Type_Sand text, a timestamp, a
 * store name and id, and references to a Shift and an issuing Accountant. Every property writes to
 * its private backing field through NotifyBase.SetWithNotif, and the class computes nothing.
 */
using QuateFen.Model;
using System;
using System.Windows;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    /// <summary>
    /// The Table attribute fixes the table name as written here, so renaming the class leaves the
    /// mapped table name unchanged.
    /// </summary>
    [Table("AddRasedToCashDrawes")]
    public class AddRasedToCashDrawe : NotifyBase
    { 
        public AddRasedToCashDrawe()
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
          
        private decimal m_Amount;


        public decimal Amount
        {
            get { return m_Amount; }
            set
            {
                this.SetWithNotif(ref m_Amount, value);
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

        private string m_Type_Sand;


        public string Type_Sand
        {
            get { return m_Type_Sand; }
            set
            {
                this.SetWithNotif(ref m_Type_Sand, value);
            }
        }

        /// <summary>
        /// Time is a non-nullable DateTime, so a record built without setting it holds
        /// DateTime.MinValue.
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

        private Shift m_Shift;


        /// <summary>
        /// Shift and Issuer are object references rather than id fields, and they are declared
        /// virtual so a derived proxy type can override them.
        /// </summary>
        public virtual Shift Shift
        {
            get { return m_Shift; }
            set
            {
                this.SetWithNotif(ref m_Shift, value);
            }
        }
        private string m_NameStore;


        public string NameStore
        {
            get { return m_NameStore; }
            set
            {
                this.SetWithNotif(ref m_NameStore, value);
            }
        }
        /// <summary>
        /// The store is held twice, as NameStore text and as the plain integer ID_Store, with no
        /// navigation object. Nothing in this class keeps the two consistent, so callers must set
        /// them together.
        /// </summary>
        private int m_ID_Store;


        public int ID_Store
        {
            get { return m_ID_Store; }
            set
            {
                this.SetWithNotif(ref m_ID_Store, value);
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
