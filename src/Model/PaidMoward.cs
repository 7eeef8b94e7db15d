using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    /// <summary>
    /// مصروفات جانبیه
    /// </summary>
    [Table("PaidMowards")]
    public class PaidMoward : NotifyBase
    {
        /// <summary>
        /// شناسه
        /// </summary>
        [Key]
        public int ID { get => m_ID; set => this.SetWithNotif(ref m_ID, value, nameof(ID)); }
        #region Id
        /// <summary>
        /// شناسه
        /// </summary>
        private int m_ID;

        #endregion
        #region Name_M
        /// <summary>
        /// نام قسط دهنده
        /// </summary>
        public string Name_M { get => m_Name_M; set => this.SetWithNotif(ref m_Name_M, value, nameof(Name_M)); }

        /// <summary>
        /// نام قسط دهنده
        /// </summary>
        private string m_Name_M;

        #endregion
        #region Amount
        /// <summary>
        /// مبلغ پرداختی
        /// </summary>
        public decimal Amount { get => m_Amount; set => this.SetWithNotif(ref m_Amount, value, nameof(Amount)); }

        /// <summary>
        /// مبلغ پرداختی
        /// </summary>
        private decimal m_Amount;

        #endregion
        #region Time
        /// <summary>
        /// زمان پرداخت
        /// </summary>
        public DateTime Time { get => m_Time; set => this.SetWithNotif(ref m_Time, value, nameof(Time)); }

        /// <summary>
        /// زمان پرداخت
        /// </summary>
        private DateTime m_Time;

        #endregion
        #region Issuer
        /// <summary>
        /// پرداخت کننده
        /// </summary>
        public virtual Accountant Issuer { get => m_Issuer; set => this.SetWithNotif(ref m_Issuer, value, nameof(Issuer)); }

        /// <summary>
        /// پرداخت کننده
        /// </summary>
        private Accountant m_Issuer;

        #endregion
        #region Total
        /// <summary>
        /// مجموع کل
        /// </summary>
        public decimal Total { get => m_Total; set => this.SetWithNotif(ref m_Total, value, nameof(Total)); }

        /// <summary>
        /// مجموع کل
        /// </summary>
        private decimal m_Total;

        #endregion
        #region Type_b
        /// <summary>
        /// نوع خرید
        /// </summary>
        public string Type_b { get => m_Type_b; set => this.SetWithNotif(ref m_Type_b, value, nameof(Type_b)); }

        /// <summary>
        /// نوع خرید
        /// </summary>
        private string m_Type_b;

        #endregion
        #region Paid
        /// <summary>
        /// پرداخت شده
        /// </summary>
        public decimal Paid { get => m_Paid; set => this.SetWithNotif(ref m_Paid, value, nameof(Paid)); }

        /// <summary>
        /// پرداخت شده
        /// </summary>
        private decimal m_Paid;

        #endregion
    }
}
