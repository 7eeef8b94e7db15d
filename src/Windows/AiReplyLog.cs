/*
 * A plain data row whose properties match the AiReplyLog table's columns. It is filled by the
 * reply engine, inserted by AiDb and read back by ListRecent.
 */
using System;

namespace QuateFen.Windows
{
    /// <summary>
    /// One AI auto-reply exchange — recorded to SQLite for
    /// diagnostics.
    /// </summary>
    public class AiReplyLog
    {
        public long Id { get; set; }
        public string ChatId { get; set; }
        public string CustomerMessage { get; set; }
        public string Provider { get; set; }
        public string Model { get; set; }
        public string ReplyText { get; set; }
        public int TokensUsed { get; set; }
        public long LatencyMs { get; set; }
        public string Strategy { get; set; }
        public bool IsRefusal { get; set; }
        public bool WasSent { get; set; }
        public string Error { get; set; }
        /// <summary>
        /// Defaults to the moment of construction in UTC.
        /// </summary>
        public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    }
}
