using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    /// <summary>
    /// سجل تفصيلي لكل رسالة يتم إرسالها (حملة نجاح العميل)
    /// </summary>
    public class WhatsAppCampaignLog
    {
        /// <summary>
        /// One row per message attempt, successful or not.
        /// </summary>
        [Key]
        public int Id { get; set; }

        public int CustomerId { get; set; }

        /// <summary>
        /// Ties the log row to its customer through CustomerId.
        /// </summary>
        [ForeignKey(nameof(CustomerId))]
        public virtual Customer Customer { get; set; }

        /// <summary>
        /// تاريخ ووقت الإرسال
        /// </summary>
        public DateTime SentDate { get; set; }

        /// <summary>
        /// هل تم الإرسال بنجاح؟
        /// </summary>
        public bool WasSuccessful { get; set; }

        /// <summary>
        /// سبب الفشل إذا لم يتم الإرسال بنجاح
        /// </summary>
        public string FailureReason { get; set; }

        /// <summary>
        /// نص الرسالة التي تم إرسالها
        /// </summary>
        public string MessageSent { get; set; }

        /// <summary>
        /// رقم الهاتف الذي تم الإرسال إليه
        /// </summary>
        public string Phone { get; set; }
    }
}
