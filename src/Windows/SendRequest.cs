/*
 * Describes one queued outgoing send: the target phone, text, optional media, priority and source,
 * plus retry bookkeeping.
 */
using System;

namespace QuateFen.Windows
{
    public class SendRequest
    {
        /// <summary>
        /// Each instance gets a fresh Guid unless the caller assigns one.
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();

        public string Phone { get; set; }

        public string Text { get; set; }

        public string MediaPath { get; set; }

        public int Priority { get; set; }

        public string Source { get; set; }

        // Time the request was added to the queue (UTC)
        public DateTime EnqueuedAtUtc { get; set; } = DateTime.UtcNow;

        public int RetryCount { get; set; }

        public string LastError { get; set; }

        public long ExternalId { get; set; }
    }

}
