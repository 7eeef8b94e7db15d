using System;

namespace QuateFen.Windows
{
    /// <summary>
    /// Normalized inbound message — same shape regardless of whether the source
    /// was the VPS API or Selenium DOM scraping.
    /// </summary>
    public class ScannedMessage
    {
        public string ChatId { get; set; }
        public string ChatName { get; set; }
        public string Body { get; set; }
        /// <summary>
        /// Defaults to creation time, so a source that does not set it records when the message was
        /// scanned.
        /// </summary>
        public DateTime ReceivedAtUtc { get; set; } = DateTime.UtcNow;
        public WhatsAppMode SourceMode { get; set; }
        public string SourceMessageId { get; set; }
    }
}
