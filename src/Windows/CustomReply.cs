using System;

namespace QuateFen.Windows
{
    /// <summary>
    /// A keyword auto-reply of the WhatsApp bot (WhatsAppBot.db CustomReplies): text, voice, image
    /// or mixed.
    /// </summary>
    public class CustomReply
    {
        public int Id { get; set; }
        public string Keyword { get; set; }
        public string ReplyType { get; set; }
        public string TextContent { get; set; }
        public string MediaPath { get; set; }
        public string MediaType { get; set; }
        public string VoicePath { get; set; }
        public int Priority { get; set; }
        public bool IsActive { get; set; }
        public int UseCount { get; set; }
        public DateTime? LastUsed { get; set; }
        public DateTime CreatedAt { get; set; }
        public string Notes { get; set; }
    }
}
