/*
 * Entity mapped to the AccRequestSMoneys table for one money request. It holds a description,
 * type, sender, consignee, order status, decimal amount and time, and links to its shift and to
 * the accountant who issued it. Every property stores into its backing field through SetWithNotif,
 * passing the property name as a literal string, so that string has to follow any rename.
 */
using System;
using System.Data.Entity.Design;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
namespace QuateFen.Model
{
    [Table("AccRequestSMoneys")]
    public class AccRequestSMoney : NotifyBase
    {
        private int m_ID;

        #region DB_Field
        private string m_Description;
        private string m_Type;
        private string m_TheSender;
        private string m_consignee;
        private string m_OrderStatus;
        private decimal m_Amount;
        private DateTime m_Time;
        private Shift m_Shift;
        private Accountant m_Issuer;
        #endregion DB_Field

        [Key]
        public int ID
        {
            get { return m_ID; }
            set { this.SetWithNotif(ref this.m_ID, value, "ID"); }
        }
        public string Description
        {
            get { return m_Description; }
            set { this.SetWithNotif(ref this.m_Description, value, "Description"); }
        }
        public string Type
        {
            get { return m_Type; }
            set { this.SetWithNotif(ref this.m_Type, value, "Type"); }
        }
        public string TheSender
        {
            get { return m_TheSender; }
            set { this.SetWithNotif(ref this.m_TheSender, value, "TheSender"); }
        }
        /// <summary>
        /// Named in lower case, unlike its neighbours; code or bindings that refer to it by name
        /// must use this exact spelling, including the literal passed to SetWithNotif.
        /// </summary>
        public string consignee
        {
            get { return m_consignee; }
            set { this.SetWithNotif(ref this.m_consignee, value, "consignee"); }
        }
        public string OrderStatus
        {
            get { return m_OrderStatus; }
            set { this.SetWithNotif(ref this.m_OrderStatus, value, "OrderStatus"); }
        }
        /// <summary>
        /// Held as decimal, so sums of amounts stay exact with no floating-point rounding.
        /// </summary>
        public decimal Amount
        {
            get { return m_Amount; }
            set { this.SetWithNotif(ref this.m_Amount, value, "Amount"); }
        }
        public DateTime Time
        {
            get { return m_Time; }
            set { this.SetWithNotif(ref this.m_Time, value, "Time"); }
        }
        public virtual Shift Shift
        {
            get { return m_Shift; }
            set { this.SetWithNotif(ref this.m_Shift, value, "Shift"); }
        }
        public virtual Accountant Issuer
        {
            get { return m_Issuer; }
            set { this.SetWithNotif(ref this.m_Issuer, value, "Issuer"); }
        }
    }
}
