using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace QuateFen.Windows
{
    /// <summary>
    /// In-memory FIFO of bot messages, backed by the database when a helper is given; list access
    /// is guarded by _lock.
    /// </summary>
    public class QueueManager
    {
        private BotMessage _currentProcessingMessage;

        private readonly DatabaseHelper _dbHelper;

        public event Action<TaskExtensions.WhatsAppBotProcessor.QueueStats> OnStatsChanged;
        public event Action<BotMessage> OnMessageEnqueued;
        public event Action<BotMessage> OnMessageDequeued;
        public event Action<BotMessage> OnMessageUpdated;
        public event Action<BotMessage> OnCurrentMessageChanged;

        public QueueManager(DatabaseHelper dbHelper = null)
        {
            _dbHelper = dbHelper;
        }
        private readonly List<BotMessage> _queue = new List<BotMessage>();
        private readonly object _lock = new object();


        public int PendingCount
        {
            get
            {
                lock (_lock)
                {
                    return _queue.Count;
                }
            }
        }

        public BotMessage CurrentProcessingMessage
        {
            get => _currentProcessingMessage;
            private set
            {
                // Assigned outside the lock; the change and stats events fire on the caller's
                // thread.
                _currentProcessingMessage = value;
                OnCurrentMessageChanged?.Invoke(value);
                OnStatsChanged?.Invoke(GetStats());
            }
        }
        public void Enqueue(BotMessage message)
        {
            if (message == null) return;
            lock (_lock)
            {
                // Only new messages (Id 0) are saved, and the returned Id is the key used by
                // Contains, Remove and UpdateMessage.
                if (_dbHelper != null && message.Id == 0)
                {
                    message.Id = _dbHelper.SaveQueueMessage(message);
                }
                _queue.Add(message);
                // Events fire while the lock is held, so a handler that blocks delays every other
                // queue call.
                OnMessageEnqueued?.Invoke(message);
                OnStatsChanged?.Invoke(GetStats());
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

        public BotMessage Peek()
        {
            lock (_lock)
            {
                return _queue.FirstOrDefault();
            }
        }

        public void SetCurrentProcessing(BotMessage message)
        {
            CurrentProcessingMessage = message;
        }

        public void ClearCurrentProcessing()
        {
            CurrentProcessingMessage = null;
        }

        public List<BotMessage> GetAllPending()
        {
            lock (_lock)
            {
                return _queue.ToList();
            }
        }
        public List<BotMessage> GetPendingMessages()
        {
            return GetAllPending();
        }

        public bool Contains(BotMessage message)
        {
            lock (_lock)
            {
                return _queue.Any(m => m.Id == message.Id);
            }
        }

        public void Remove(BotMessage message)
        {
            if (message == null) return;
            lock (_lock)
            {
                // Removes by Id, so every queued copy with the same Id goes at once.
                _queue.RemoveAll(m => m.Id == message.Id);
                OnStatsChanged?.Invoke(GetStats());
            }
        }

        public void UpdateMessage(BotMessage updatedMessage)
        {
            if (updatedMessage == null) return;
            lock (_lock)
            {
                var msg = _queue.FirstOrDefault(m => m.Id == updatedMessage.Id);
                if (msg != null)
                {
                    // Copies only the status fields onto the queued instance, keeping its place in
                    // the queue; unknown Ids are ignored.
                    msg.RetryCount = updatedMessage.RetryCount;
                    msg.Status = updatedMessage.Status;
                    msg.TextSent = updatedMessage.TextSent;
                    msg.MediaSent = updatedMessage.MediaSent;
                    msg.ErrorMessage = updatedMessage.ErrorMessage;
                    msg.HasReplied = updatedMessage.HasReplied;
                    msg.ReplyTime = updatedMessage.ReplyTime;
                    OnMessageUpdated?.Invoke(msg);
                }
            }
            OnStatsChanged?.Invoke(GetStats());
        }
        public void Clear()
        {
            lock (_lock)
            {
                _queue.Clear();
            }
            ClearCurrentProcessing();
            OnStatsChanged?.Invoke(GetStats());
        }

        public TaskExtensions.WhatsAppBotProcessor.QueueStats GetStats()
        {
            // Completed and failed counts come from the database on every call; without a helper
            // both stay 0.
            lock (_lock)
            {
                int completedCount = 0;
                int failedCount = 0;
                if (_dbHelper != null)
                {
                    completedCount = _dbHelper.GetCompletedCount();
                    failedCount = _dbHelper.GetFailedCount();
                }
                return new TaskExtensions.WhatsAppBotProcessor.QueueStats
                {
                    PendingCount = _queue.Count,
                    CurrentProcessing = CurrentProcessingMessage,
                    CompletedCount = completedCount,
                    FailedCount = failedCount,
                    RetryCount = _queue.Count(m => m.Status == "retry" || m.RetryCount > 0)
                };
            }
        }

        public void LoadFromDatabase()
        {
            if (_dbHelper == null) return;
            // Loaded outside the lock, then it replaces the whole in-memory queue.
            var messages = _dbHelper.LoadQueueMessages();
            lock (_lock)
            {
                _queue.Clear();
                _queue.AddRange(messages);
            }
            OnStatsChanged?.Invoke(GetStats());
        }
        public int GetPendingCount()
        {
            return PendingCount;
        }
        public IEnumerable<BotMessage> GetQueueSnapshot()
        {
            lock (_lock)
            {
                // Only the first five messages, copied so callers can enumerate without holding
                // the lock.
                return _queue.Take(5).ToList();
            }
        }
    }
}
