/*
 * Holds the per-chat state kept between scans: the contact, the last message seen and replied to,
 * and flags for opening and processing. It is a plain data holder with no logic and raises no
 * change events.
 */
using System;

namespace QuateFen.Windows
{
    public class ChatSnapshot
    {
        public bool ProfileOpenedOnce { get; set; }

        public string PhoneNumber { get; set; }
        public string ContactName { get; set; }

        public string LastMessage { get; set; }
        public string LastSender { get; set; }
        public DateTime LastMessageTime { get; set; }
        public DateTime LastScanTime { get; set; }
        /// <summary>
        /// MessageCount is nullable, so it can stay unset (null), which is distinct from a count of
        /// zero.
        /// </summary>
        public int? MessageCount { get; set; }

        public bool HasUnread { get; set; }

        public string LastMessageId { get; set; }

        public bool AutoReplied { get; set; }

        public string LastReply { get; set; }
        public DateTime LastReplyTime { get; set; }
        public string LastReplyStatus { get; set; }
        public string LastReplyType { get; set; }

        public bool IsOpened { get; set; }

        /// <summary>
        /// Both open times start at DateTime.MinValue, so the time elapsed since them for a chat
        /// never opened is very large.
        /// </summary>
        public DateTime LastOpenTime { get; set; } = DateTime.MinValue;
        public DateTime LastProfileOpenTime { get; set; } = DateTime.MinValue;

        public int OpenCount { get; set; }

        public bool IsProcessing { get; set; }
        public DateTime ProcessingStartTime { get; set; }

        public string MessageStatus { get; set; }
        public DateTime LastProcessedMessageTime { get; set; }
    }
}
