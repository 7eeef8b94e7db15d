using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace QuateFen.Windows
{
    /// <summary>
    /// Process-wide AI cost governor — a token-bucket-style cap on
    /// AI calls so the user can't accidentally burn 5000 EGP of
    /// Gemini/OpenAI credits if a loop goes wrong.
    ///
    /// Three independent caps:
    ///   1. Per-chat hourly cap — same customer can ask the AI
    ///      ~10 times per hour max. Defends against a customer
    ///      producing an infinite "yes?" / "ok?" / "yes?" loop
    ///      that ping-pongs through the AI.
    ///   2. Per-instance daily cap — overall AI replies per day
    ///      (default 500). Hard ceiling regardless of chat count.
    ///   3. Per-instance daily TOKEN cap — total tokens (input +
    ///      output) up to the cap (default 100,000). More precise
    ///      than reply count for spotting prompt-stuffing attacks
    ///      where one customer sends a 50K-char paste.
    ///
    /// All three are checked by <see cref="TryAcquire"/> BEFORE
    /// the AI call. If any cap is exceeded, the engine refuses to
    /// call (and the reason is returned through the out parameter
    /// so it can be logged). The caller should fall through to
    /// deterministic intent / pre-canned reply rather than error out.
    /// </summary>
    public sealed class AiCostGovernor
    {
        // Lazy thread-safe singleton.
        private static readonly System.Lazy<AiCostGovernor> _lazy
            = new System.Lazy<AiCostGovernor>(
                () => new AiCostGovernor(),
                System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);
        /// <summary>
        /// Single shared instance, so every engine call and the settings UI read and charge the
        /// same counters.
        /// </summary>
        public static AiCostGovernor Instance { get { return _lazy.Value; } }

        // Concurrent dict chatId → queue of recent request timestamps
        // (UTC). Entries older than one hour are dropped lazily in
        // TryAcquire before counting.
        private readonly ConcurrentDictionary<string, Queue<DateTime>>
            _chatTimestamps = new ConcurrentDictionary<string, Queue<DateTime>>();

        // Daily counters, reset at UTC midnight. Stored as longs so
        // Interlocked works; readers use Interlocked.Read.
        private long _todayReplies;
        private long _todayTokens;
        /// <summary>
        /// Starts at the current UTC date, so the first roll happens at the next UTC midnight after
        /// the process starts.
        /// </summary>
        private DateTime _todayDateUtc = DateTime.UtcNow.Date;
        private readonly object _dailyLock = new object();

        // Configurable caps — set via Configure.
        private int _maxRepliesPerChatPerHour = 10;
        private int _maxRepliesPerInstancePerDay = 500;
        private long _maxTokensPerInstancePerDay = 100000;

        // When false, the governor applies no caps and records no usage.
        private bool _enabled = true;

        /// <summary>
        /// Lifetime count of refused acquisitions; the daily roll never resets it.
        /// </summary>
        private long _totalDenied;

        public long TotalDenied { get { return Interlocked.Read(ref _totalDenied); } }

        private AiCostGovernor() { }

        /// <summary>
        /// Only the arguments that are supplied change; null leaves the current value. A cap of
        /// zero or less turns that cap off, because TryAcquire only checks caps above zero.
        /// </summary>
        public void Configure(int? maxRepliesPerChatPerHour = null,
                              int? maxRepliesPerInstancePerDay = null,
                              long? maxTokensPerInstancePerDay = null,
                              bool? enabled = null)
        {
            if (maxRepliesPerChatPerHour.HasValue) _maxRepliesPerChatPerHour = maxRepliesPerChatPerHour.Value;
            if (maxRepliesPerInstancePerDay.HasValue) _maxRepliesPerInstancePerDay = maxRepliesPerInstancePerDay.Value;
            if (maxTokensPerInstancePerDay.HasValue) _maxTokensPerInstancePerDay = maxTokensPerInstancePerDay.Value;
            if (enabled.HasValue) _enabled = enabled.Value;
        }

        /// <summary>
        /// Try to claim one AI-call slot for the given chat.
        /// Returns true if the call is allowed; false if any cap is
        /// exceeded (in which case <paramref name="denyReason"/> is
        /// populated). Caller should NOT call the AI when this
        /// returns false.
        ///
        /// Doesn't actually increment the counter — that happens
        /// in <see cref="RecordUsage"/> after the call succeeds, so
        /// failed/timed-out calls don't burn quota.
        /// </summary>
        public bool TryAcquire(string chatId, out string denyReason)
        {
            denyReason = null;
            // A disabled governor allows every call and, through RecordUsage, records nothing, so
            // switching it back on resumes from the old counts.
            if (!_enabled) return true; // governor disabled → no caps
            try
            {
                // The roll must happen before the daily counters are read, otherwise the first
                // call after UTC midnight is judged against yesterday's totals.
                RollDailyIfNeeded();

                // Cap 2: per-instance daily reply count.
                if (_maxRepliesPerInstancePerDay > 0 &&
                    Interlocked.Read(ref _todayReplies) >= _maxRepliesPerInstancePerDay)
                {
                    denyReason = $"Daily replies cap reached ({_maxRepliesPerInstancePerDay})";
                    Interlocked.Increment(ref _totalDenied);
                    return false;
                }

                // Cap 3: per-instance daily token count.
                if (_maxTokensPerInstancePerDay > 0 &&
                    Interlocked.Read(ref _todayTokens) >= _maxTokensPerInstancePerDay)
                {
                    denyReason = $"Daily tokens cap reached ({_maxTokensPerInstancePerDay})";
                    Interlocked.Increment(ref _totalDenied);
                    return false;
                }

                // Cap 1: per-chat hourly. Peek the head of the queue —
                // any timestamp older than 1 hour is dropped first,
                // then count remaining. If ≥ cap, deny.
                if (_maxRepliesPerChatPerHour > 0 && !string.IsNullOrEmpty(chatId))
                {
                    // The window is sliding. With a cap of 10, a chat whose oldest stamp is 10:05
                    // can call again at 11:05 and not at the top of the hour.
                    DateTime cutoff = DateTime.UtcNow.AddHours(-1);
                    Queue<DateTime> q = _chatTimestamps.GetOrAdd(chatId,
                        _ => new Queue<DateTime>());
                    // Each chat's queue is locked on its own, so busy chats don't block one
                    // another; RecordUsage enqueues under the same lock.
                    lock (q)
                    {
                        while (q.Count > 0 && q.Peek() < cutoff) q.Dequeue();
                        // Acquire only reads the counters. Concurrent callers can all pass before
                        // any RecordUsage runs, so the caps are soft by up to the number of calls
                        // in flight.
                        if (q.Count >= _maxRepliesPerChatPerHour)
                        {
                            denyReason = $"Per-chat hourly cap reached ({_maxRepliesPerChatPerHour}/hour for {chatId})";
                            Interlocked.Increment(ref _totalDenied);
                            return false;
                        }
                    }
                }
                // A null or empty chatId skips the per-chat cap completely and is limited only by
                // the daily caps.
                return true;
            }
            catch (Exception ex)
            {
                // Defensive: if the governor itself crashes, deny the call.
                denyReason = "Governor exception: " + ex.Message;
                // A failure inside the governor is treated as a denial, so an internal error never
                // leads to an unmetered AI call.
                Interlocked.Increment(ref _totalDenied);
                return false;
            }
        }

        /// <summary>
        /// Record that an AI call actually completed (and tokens were
        /// billed). Increments daily counters and appends to the
        /// per-chat queue.
        /// </summary>
        public void RecordUsage(string chatId, int tokensUsed)
        {
            if (!_enabled) return;
            try
            {
                RollDailyIfNeeded();
                Interlocked.Increment(ref _todayReplies);
                // Zero or negative token counts still count as one reply but add nothing to the
                // token total.
                if (tokensUsed > 0) Interlocked.Add(ref _todayTokens, tokensUsed);

                // An empty chatId is charged to the daily totals only, matching TryAcquire, which
                // does not check it per chat.
                if (!string.IsNullOrEmpty(chatId))
                {
                    Queue<DateTime> q = _chatTimestamps.GetOrAdd(chatId,
                        _ => new Queue<DateTime>());
                    lock (q) { q.Enqueue(DateTime.UtcNow); }
                }
            }
            catch (Exception) { /* never fail */ }
        }

        /// <summary>Diagnostic snapshot for the UI — current usage and caps.</summary>
        public GovernorStats GetStats()
        {
            // The roll runs first so the UI never shows yesterday's totals after midnight.
            RollDailyIfNeeded();
            return new GovernorStats
            {
                TodayReplies  = Interlocked.Read(ref _todayReplies),
                TodayTokens   = Interlocked.Read(ref _todayTokens),
                TotalDenied   = Interlocked.Read(ref _totalDenied),
                TrackedChats  = _chatTimestamps.Count,
                Enabled       = _enabled,
                MaxRepliesPerChatPerHour     = _maxRepliesPerChatPerHour,
                MaxRepliesPerInstancePerDay  = _maxRepliesPerInstancePerDay,
                MaxTokensPerInstancePerDay   = _maxTokensPerInstancePerDay,
            };
        }

        private void RollDailyIfNeeded()
        {
            DateTime today = DateTime.UtcNow.Date;
            // Fast path without the lock. The second check inside the lock stops two threads that
            // both saw a stale date from resetting counters twice and wiping usage that was just
            // recorded.
            if (_todayDateUtc == today) return;

            lock (_dailyLock)
            {
                if (_todayDateUtc == today) return;
                _todayDateUtc = today;
                // Recording that races with this reset can land on either day; the counters are
                // approximate at the boundary.
                Interlocked.Exchange(ref _todayReplies, 0);
                Interlocked.Exchange(ref _todayTokens, 0);
                // We DON'T clear _totalDenied (diagnostic, lifetime).
                // We DON'T clear per-chat queues — their cutoff is
                // hour-relative so they self-prune lazily on next
                // TryAcquire.
            }
        }

        public sealed class GovernorStats
        {
            public long TodayReplies { get; set; }
            public long TodayTokens { get; set; }
            public long TotalDenied { get; set; }
            public int  TrackedChats { get; set; }
            public bool Enabled { get; set; }
            public int  MaxRepliesPerChatPerHour { get; set; }
            public int  MaxRepliesPerInstancePerDay { get; set; }
            public long MaxTokensPerInstancePerDay { get; set; }
        }
    }
}
