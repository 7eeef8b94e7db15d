/*
 * Holds one customer contact record in the MangmetCusts table: name, phone, free-text order
 * details, address and notes, three dates and the issuing Accountant. Every property is set
 * through SetWithNotif so that changes raise notifications, and there is no derived state or
 * validation.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace QuateFen.Model
{
    [Table("MangmetCusts")]
    public class MangmetCust : NotifyBase
    {
        private int m_ID;
        private string m_NameCust;
        private string m_PhoneCust;
        /// <summary>
        /// Type_Order and Order are free strings; nothing here restricts their values.
        /// </summary>
        private string m_Type_Order; 
        private string m_Order;
        private string m_AddressCust;
        private string m_Elnshat;
        private string m_Description;
        /// <summary>
        /// The three dates are non-nullable, so a record never given one stores default(DateTime),
        /// which is DateTime.MinValue.
        /// </summary>
        private DateTime m_DateAdd;
        private DateTime m_DateFirstCall;
        private DateTime m_DateCall;
        /// <summary>
        /// UserNow and PageMessage are plain strings with no link to the Accountant in Issuer.
        /// </summary>
        private string m_UserNow;
        private string m_PageMessage;
        private Accountant m_Issuer;


        /// <summary>
        /// Primary key marked with [Key]; it stays 0 until a value is assigned.
        /// </summary>
        [Key]
        public int ID
        {
            get { return m_ID; }
            set { SetWithNotif(ref m_ID, value); }
        }

        public string NameCust
        {
            get { return m_NameCust; }
            set { SetWithNotif(ref m_NameCust, value); }
        }

        public string PhoneCust 
        {
            get { return m_PhoneCust; }
            set { SetWithNotif(ref m_PhoneCust, value); }
        }
        public string Type_Order
        {
            get { return m_Type_Order; }
            set { SetWithNotif(ref m_Type_Order, value); }
        }
        public string Order
        {
            get { return m_Order; }
            set { SetWithNotif(ref m_Order, value); }
        }
        public string AddressCust 
        {
            get { return m_AddressCust; }
            set { SetWithNotif(ref m_AddressCust, value); }
        }
        public string Elnshat 
        {
            get { return m_Elnshat; }
            set { SetWithNotif(ref m_Elnshat, value); }
        }
        public string Description 
        {
            get { return m_Description; }
            set { SetWithNotif(ref m_Description, value); }
        }

        /// <summary>
        /// Callers set this; the model has no constructor and does not stamp it on creation.
        /// </summary>
        public DateTime DateAdd 
        {
            get { return m_DateAdd; }
            set { SetWithNotif(ref m_DateAdd, value); }
        }
        public DateTime DateFirstCall
        {
            get { return m_DateFirstCall; }
            set { SetWithNotif(ref m_DateFirstCall, value); }
        }
        public DateTime DateCall
        {
            get { return m_DateCall; }
            set { SetWithNotif(ref m_DateCall, value); }
        }
        public string UserNow 
        {
            get { return m_UserNow; }
            set { SetWithNotif(ref m_UserNow, value); }
        }
        public string PageMessage 
        {
            get { return m_PageMessage; }
            set { SetWithNotif(ref m_PageMessage, value); }
        }
        /// <summary>
        /// Reference to the issuing Accountant; null until assigned.
        /// </summary>
        public virtual Accountant Issuer
        {
            get { return m_Issuer; }
            set { SetWithNotif(ref m_Issuer, value); }
        }
    }
}
