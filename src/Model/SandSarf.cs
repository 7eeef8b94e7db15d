using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace QuateFen.Model
{
    /// <summary>
    /// صندوق خرج
    /// </summary>
    [Table("SandSarfs")]
    public class SandSarf : NotifyBase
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
        #region Description
        /// <summary>
        /// توضیحات
        /// </summary>
        public string Description { get => m_Description; set => this.SetWithNotif(ref m_Description, value, nameof(Description)); }

        /// <summary>
        /// توضیحات
        /// </summary>
        private string m_Description;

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
    }
}
