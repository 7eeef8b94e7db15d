/*
 * Keeps a lock-guarded first-in-first-out list of BotMessage items that rejects duplicates,
 * re-queues failed attempts and raises change events. Enqueue appends to the tail.
 * ProcessQueueAsync repeatedly peeks at the head, marks it as current, and awaits a
 * caller-supplied processor. It then removes the head and appends it again when the processor
 * returns false and retries remain. Each method that changes the queue or the current message
 * raises OnStatsChanged with a fresh QueueStats snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace QuateFen.Windows
{
    public class SmartMessageQueue
    {
        private readonly List<BotMessage> _queue = new List<BotMessage>();
        private readonly object _lock = new object();
        /// <summary>
        /// Written by SetCurrentProcessing and Clear and read by GetStats; unlike the list, it is
        /// not accessed under _lock.
        /// </summary>
        private BotMessage _currentProcessingMessage;

        public event Action<BotMessage> OnMessageEnqueued;
        public event Action<BotMessage> OnMessageDequeued;
        public event Action<BotMessage> OnCurrentMessageChanged;
        public event Action<BotMessage> OnMessageUpdated;
        public event Action<QueueStats> OnStatsChanged;

        public int GetPendingCount()
        {
            lock (_lock)
            {
                return _queue.Count;
            }
        }

        /// <summary>
        /// Priority is only counted here; it does not change order, since Dequeue and
        /// ProcessQueueAsync always take index 0.
        /// </summary>
        public int GetPriorityCount()
        {
            lock (_lock)
            {
                return _queue.Count(m => m.Priority > 0);
            }
        }

        /// <summary>
        /// Returns a copy, so callers can enumerate it after the lock is released.
        /// </summary>
        public List<BotMessage> GetAllPending()
        {
            lock (_lock)
            {
                return _queue.ToList();
            }
        }

        public BotMessage GetCurrentProcessing()
        {
            return _currentProcessingMessage;
        }

        public QueueStats GetStats()
        {
            lock (_lock)
            {
                // GetStats is also called from inside locked sections; Monitor locks are reentrant
                // on the same thread, so this nested lock does not block.
                return new QueueStats
                {
                    PendingCount = _queue.Count,
                    PriorityCount = _queue.Count(m => m.Priority > 0),
                    CurrentProcessing = _currentProcessingMessage
                };
            }
        }

        public bool Enqueue(BotMessage message)
        {
            if (message == null) return false;

            lock (_lock)
            {
                // Same phone and text with Status "pending" is rejected. If the earlier copy is
                // "completed", a new one is accepted. "invalid_number" and "error_permanent" are
                // not in this list, so such entries still block a duplicate until
                // CleanupDoneMessages removes them.
                if (_queue.Any(m => m.PhoneNumber == message.PhoneNumber &&
                                     m.Message == message.Message &&
                                     m.Status != "completed" &&
                                     m.Status != "failed_permanent" &&
                                     m.Status != "no_keyword"))
                {
                    return false;
                }

                _queue.Add(message);
                // Handlers run while _lock is held.
                OnMessageEnqueued?.Invoke(message);
                OnStatsChanged?.Invoke(GetStats());
                return true;
            }
        }

        public BotMessage Dequeue()
        {
            lock (_lock)
            {
                if (_queue.Count == 0) return null;
                var message = _queue[0];
                _queue.RemoveAt(0);
                OnMessageDequeued?.Invoke(message);
                OnStatsChanged?.Invoke(GetStats());
                return message;
            }
        }

        public void SetCurrentProcessing(BotMessage message)
        {
            _currentProcessingMessage = message;
            OnCurrentMessageChanged?.Invoke(message);
            OnStatsChanged?.Invoke(GetStats());
        }

        public void UpdateMessage(BotMessage updatedMessage)
        {
            if (updatedMessage == null) return;

            lock (_lock)
            {
                // Matches by Id and copies only the six fields below. When no match exists,
                // nothing changes, but stats are still raised.
                var existing = _queue.FirstOrDefault(m => m.Id == updatedMessage.Id);
                if (existing != null)
                {
                    existing.Status = updatedMessage.Status;
                    existing.RetryCount = updatedMessage.RetryCount;
                    existing.TextSent = updatedMessage.TextSent;
                    existing.VoiceSent = updatedMessage.VoiceSent;
                    existing.ImageSent = updatedMessage.ImageSent;
                    existing.ErrorMessage = updatedMessage.ErrorMessage;
                    OnMessageUpdated?.Invoke(existing);
                }
            }
            OnStatsChanged?.Invoke(GetStats());
        }

        /// <summary>
        /// A processor result of true drops the message for good; false asks for a retry.
        /// </summary>
        public async Task ProcessQueueAsync(Func<BotMessage, Task<bool>> processor, int? maxMessages = null)
        {
            int processedCount = 0;

            while (true)
            {
                BotMessage message;

                lock (_lock)
                {
                    if (_queue.Count == 0) break;
                    // Counts attempts, including retries. With maxMessages 2 and one message that
                    // fails, the first attempt re-queues it, the second attempt runs, and the loop
                    // stops.
                    if (maxMessages.HasValue && processedCount >= maxMessages.Value) break;
                    // Peeks rather than removes, so the message stays in snapshots while the
                    // processor runs.
                    message = _queue[0];
                }

                SetCurrentProcessing(message);

                bool shouldRemove = false;
                try
                {
                    shouldRemove = await processor(message);
                }
                catch (Exception ex)
                {
                    // An exception counts as final, so the message is not retried.
                    shouldRemove = true;
                    message.Status = "error_unexpected";
                    message.ErrorMessage = ex.Message;
                }

                lock (_lock)
                {
                    // Removes the head only if it is still this message, because other callers may
                    // have dequeued or removed it while the processor was awaited.
                    if (_queue.Count > 0 && _queue[0].Id == message.Id)
                    {
                        _queue.RemoveAt(0);
                    }
                }

                // The retry limit gives attempts at RetryCount 0, 1, 2 and 3. A false result at 3
                // drops the message, so a message enqueued at 0 that always fails runs four times.
                if (!shouldRemove && message.RetryCount < 3)
                {
                    lock (_lock)
                    {
                        message.RetryCount++;
                        _queue.Add(message);
                    }
                }

                processedCount++;
                // Clears the current marker before the next head is peeked.
                SetCurrentProcessing(null);
                OnStatsChanged?.Invoke(GetStats());
            }
        }

        public void RemoveMessage(BotMessage message)
        {
            if (message == null) return;

            lock (_lock)
            {
                _queue.RemoveAll(m => m.Id == message.Id);
            }
            OnStatsChanged?.Invoke(GetStats());
        }

        /// <summary>
        /// Removes every message whose Status is one of these five values.
        /// </summary>
        public void CleanupDoneMessages()
        {
            lock (_lock)
            {
                _queue.RemoveAll(m =>
                    m.Status == "completed" ||
                    m.Status == "failed_permanent" ||
                    m.Status == "no_keyword" ||
                    m.Status == "invalid_number" ||
                    m.Status == "error_permanent");
            }
            OnStatsChanged?.Invoke(GetStats());
        }

        public void Clear()
        {
            lock (_lock)
            {
                _queue.Clear();
            }
            // Cleared outside the lock, after the list is emptied.
            _currentProcessingMessage = null;
            OnStatsChanged?.Invoke(GetStats());
        }

        public bool Contains(BotMessage message)
        {
            lock (_lock)
            {
                return _queue.Any(m => m.Id == message.Id);
            }
        }

        /// <summary>
        /// Copies at most the first five entries in queue order.
        /// </summary>
        public IEnumerable<BotMessage> GetQueueSnapshot()
        {
            lock (_lock)
            {
                return _queue.Take(5).ToList();
            }
        }
    }

    /// <summary>
    /// Point-in-time counts plus the current message, built by GetStats.
    /// </summary>
    public class QueueStats
    {
        public int PendingCount { get; set; }
        public int PriorityCount { get; set; }
        public BotMessage CurrentProcessing { get; set; }

        public override string ToString()
        {
            // Shows the current phone number, or a fixed label when nothing is being processed.
            var processing = CurrentProcessing != null ? $"⚡ الحالي: {CurrentProcessing.PhoneNumber}" : $"⚡ لا توجد رسالة قيد المعالجة";
            return $"{processing} | ⏳ في الانتظار: {PendingCount} | 🔄 أولوية: {PriorityCount}";
        }
    }
}
