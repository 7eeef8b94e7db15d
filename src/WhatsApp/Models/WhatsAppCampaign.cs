using System;

namespace QuateFen.WhatsApp.Models
{
    /// <summary>A bulk-message campaign (WhatsAppBot.db WhatsAppCampaigns).</summary>
    public class WhatsAppCampaign
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Message { get; set; }
        public string ImagePath { get; set; }
        public bool IsActive { get; set; }
        public DateTime CreatedAt { get; set; }
        public int TotalNumbers { get; set; }
        public int SentCount { get; set; }
        public int FailedCount { get; set; }
        public int DelayBetweenMessages { get; set; }
        public bool IsHeadless { get; set; }
        public string SendAsPageName { get; set; }
        /// <summary>"Ready", "Running" or "Paused".</summary>
        public string Status { get; set; }
        public int Progress { get; set; }
        public bool IsCompleted { get; set; }
    }

    /// <summary>One number of a campaign waiting to be sent (WhatsAppBot.db WhatsAppCampaignQueue).</summary>
    public class WhatsAppCampaignQueueItem
    {
        public int Id { get; set; }
        public int CampaignId { get; set; }
        public string CampaignName { get; set; }
        public string PhoneNumber { get; set; }
        public string Status { get; set; }
        public DateTime AddedAt { get; set; }
        public DateTime? SentAt { get; set; }
        public bool CampaignIsActive { get; set; }
        public string Message { get; set; }
        public string ImagePath { get; set; }
    }
}
