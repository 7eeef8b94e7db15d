/*
 * Entity mapped to the MCoupons table describing one coupon. It holds a coupon code, seller,
 * phone, social account, coupon type, amount, spent and paid values, controller, type, time and
 * issuing accountant. Each setter stores through SetWithNotif, passing the property name as a
 * literal string that must follow any rename.
 */
using System;
using System.Data.Entity.Design;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
namespace QuateFen.Model
{
    [Table("MCoupons")]
    public class MCoupon : NotifyBase
    {
        /// <summary>
        /// Numeric database key, separate from the text CouponID below.
        /// </summary>
        private int m_ID;

        #region DB_Field
        /// <summary>
        /// The coupon code is free text and has no uniqueness rule here; only ID is marked as the
        /// key.
        /// </summary>
        private string m_CouponID;
        private string m_Theseller;
        private string m_Phone;
        private string m_UserFaceBook;
        private string m_TypeCoupon;
        /// <summary>
        /// Amount, Spent and Paid are all strings, so any totals or remaining balances need the
        /// caller to parse them first; this class does no arithmetic or format checks on them.
        /// </summary>
        private string m_Amount;
        private string m_Spent;
        private string m_Controller;
        private string m_Type;
        private string m_Paid;
        private DateTime m_Time;
        private Accountant m_Issuer;
        #endregion DB_Field

        [Key]
        public int ID
        {
            get { return m_ID; }
            set { this.SetWithNotif(ref this.m_ID, value, "ID"); }
        }
        public string CouponID
        {
            get { return m_CouponID; }
            set { this.SetWithNotif(ref this.m_CouponID, value, "CouponID"); }
        }
        public string Theseller
        {
            get { return m_Theseller; }
            set { this.SetWithNotif(ref this.m_Theseller, value, "Theseller"); }
        }
        public string Phone
        {
            get { return m_Phone; }
            set { this.SetWithNotif(ref this.m_Phone, value, "Phone"); }
        }
        public string UserFaceBook
        {
            get { return m_UserFaceBook; }
            set { this.SetWithNotif(ref this.m_UserFaceBook, value, "UserFaceBook"); }
        }
        public string TypeCoupon
        {
            get { return m_TypeCoupon; }
            set { this.SetWithNotif(ref this.m_TypeCoupon, value, "TypeCoupon"); }
        }
        public string Amount
        {
            get { return m_Amount; }
            set { this.SetWithNotif(ref this.m_Amount, value, "Amount"); }
        }
        public string Spent
        {
            get { return m_Spent; }
            set { this.SetWithNotif(ref this.m_Spent, value, "Spent"); }
        }
        public string Controller
        {
            get { return m_Controller; }
            set { this.SetWithNotif(ref this.m_Controller, value, "Controller"); }
        }
        /// <summary>
        /// Type and TypeCoupon are two independent string fields; setting one leaves the other
        /// untouched.
        /// </summary>
        public string Type
        {
            get { return m_Type; }
            set { this.SetWithNotif(ref this.m_Type, value, "Type"); }
        }
        public string Paid
        {
            get { return m_Paid; }
            set { this.SetWithNotif(ref this.m_Paid, value, "Paid"); }
        }
        /// <summary>
        /// Holds a full DateTime; before assignment it is DateTime.MinValue.
        /// </summary>
        public DateTime Time
        {
            get { return m_Time; }
            set { this.SetWithNotif(ref this.m_Time, value, "Time"); }
        }
        public virtual Accountant Issuer
        {
            get { return m_Issuer; }
            set { this.SetWithNotif(ref this.m_Issuer, value, "Issuer"); }
        }
    }
}
