/*
 * Matches incoming message text against a table of active keyword rules, returns the first rule
 * that fits, and counts processed and matched messages. LoadKeywords filters and orders the rules
 * and publishes them as a new Snapshot through a volatile field, so readers never see a half-built
 * list. ProcessMessage normalizes the text and walks that snapshot in order. For each rule it asks
 * GetMatchType for the mode implied by the keyword's prefix, then asks TryMatch for the
 * comparison. There is one lazily created shared instance, and the counters change through
 * Interlocked, so calls may come from several threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace QuateFen.Windows
{
    /// <summary>
    /// Keyword-driven auto-reply engine.
    /// Holds a snapshot of active CustomReply rules and matches incoming
    /// customer messages against their keywords using normalized matching.
    /// </summary>
    public sealed class KeywordReplyService
    {
        /// <summary>
        /// ExecutionAndPublication runs the private constructor at most once, even if several
        /// threads read Instance at the same time.
        /// </summary>
        private static readonly Lazy<KeywordReplyService> _lazy =
            new Lazy<KeywordReplyService>(() => new KeywordReplyService(), LazyThreadSafetyMode.ExecutionAndPublication);

        public static KeywordReplyService Instance => _lazy.Value;

        /// <summary>
        /// The table starts empty, so ProcessMessage returns no match until LoadKeywords is called.
        /// Writers replace the whole object rather than its list, and volatile makes the new
        /// reference visible to other threads.
        /// </summary>
        private volatile Snapshot _snapshot = new Snapshot(new List<CustomReply>());

        /// <summary>
        /// These 64-bit counters are read through Interlocked.Read, so a 32-bit process cannot see
        /// a torn value.
        /// </summary>
        private long _processedCount;
        private long _matchedCount;

        public long ProcessedCount => Interlocked.Read(ref _processedCount);
        public long MatchedCount => Interlocked.Read(ref _matchedCount);
        public double HitRate
        {
            get
            {
                var p = Interlocked.Read(ref _processedCount);
                // Zero processed returns 0 instead of dividing by zero. For example, 200 processed
                // and 50 matched gives 0.25.
                return p <= 0 ? 0 : (double)Interlocked.Read(ref _matchedCount) / p;
            }
        }

        private KeywordReplyService() { }

        /// <summary>
        /// Replace the in-memory keyword table with a fresh snapshot of the given rules.
        /// </summary>
        public void LoadKeywords(IEnumerable<CustomReply> replies)
        {
            // Null input becomes an empty table, and null rules, inactive rules and blank keywords
            // are dropped. Order decides the winner, because ProcessMessage returns the first
            // match: higher Priority comes first, then higher Id. A Priority 9 rule is therefore
            // tried before every Priority 5 rule.
            var sorted = (replies ?? new List<CustomReply>())
                .Where(r => r != null && r.IsActive && !string.IsNullOrWhiteSpace(r.Keyword))
                .OrderByDescending(r => r.Priority)  // higher priority wins on overlapping keywords
                .ThenByDescending(r => r.Id)          // most recent rule wins ties
                .ToList();

            // This is a single reference assignment. Calls already inside ProcessMessage keep the
            // snapshot they read.
            _snapshot = new Snapshot(sorted);
        }

        /// <summary>Returns the decision for the message; Matched is false if nothing matched.</summary>
        public ReplyDecision ProcessMessage(string chatId, string messageBody)
        {
            // The count is taken before any early return, so blank messages still raise
            // ProcessedCount and lower HitRate.
            Interlocked.Increment(ref _processedCount);

            // For blank input, NoMatch carries an empty normalized string.
            if (string.IsNullOrWhiteSpace(messageBody))
                return ReplyDecision.NoMatch("");

            var normalized = Normalize(messageBody);
            if (string.IsNullOrEmpty(normalized))
                return ReplyDecision.NoMatch("");

            // The field is read once, so the loop uses one consistent rule list even if
            // LoadKeywords swaps it in the meantime.
            var snap = _snapshot;
            if (snap.Replies.Count == 0)
                return ReplyDecision.NoMatch(normalized);

            // The first rule that matches wins; later rules are not tried, even if they would also
            // match.
            foreach (var reply in snap.Replies)
            {
                var matchType = GetMatchType(reply);
                var hit = TryMatch(normalized, reply.Keyword, matchType);
                if (hit)
                {
                    Interlocked.Increment(ref _matchedCount);
                    return ReplyDecision.Match(reply, normalized);
                }
            }

            return ReplyDecision.NoMatch(normalized);
        }

        public ServiceStats GetStats()
        {
            return new ServiceStats
            {
                ProcessedCount = ProcessedCount,
                MatchedCount = MatchedCount,
                HitRate = HitRate,
                KeywordCount = _snapshot.Replies.Count
            };
        }

        // === Matching ===

        /// <summary>
        /// Normalization pipeline:
        /// 1. Lowercase letters,
        /// 2. Convert Arabic-Indic digits to Latin,
        /// 3. Collapse runs of whitespace into a single space,
        /// 4. Trim whitespace at the start/end.
        /// </summary>
        internal static string Normalize(string input)
        {
            // Null and empty input both return an empty string.
            if (string.IsNullOrEmpty(input)) return "";

            var sb = new StringBuilder(input.Length);
            bool lastWasSpace = false;

            // The input is trimmed first, so leading and trailing whitespace never produce a
            // space. Example: "  Hello \n ٣ " becomes "hello 3".
            foreach (var ch in input.Trim())
            {
                char c = ch;

                // Arabic-Indic digits -> Latin
                if (c >= '٠' && c <= '٩') c = (char)('0' + (c - '٠'));
                // Both digit sets map to 0–9 by their offset from that set's zero, so digits typed
                // in either form match Latin-digit keywords.
                if (c >= '۰' && c <= '۹') c = (char)('0' + (c - '۰'));

                // Any whitespace, including tabs and line breaks, collapses to one space per run,
                // so a multi-line message is compared as a single line.
                if (char.IsWhiteSpace(c))
                {
                    if (!lastWasSpace)
                    {
                        sb.Append(' ');
                        lastWasSpace = true;
                    }
                    continue;
                }

                // ToLowerInvariant gives culture-independent results. Arabic letters have no case
                // and pass through unchanged.
                sb.Append(char.ToLowerInvariant(c));
                lastWasSpace = false;
            }

            return sb.ToString().Trim();
        }

        private static bool TryMatch(string normalizedInput, string pattern, MatchType type)
        {
            if (string.IsNullOrEmpty(pattern)) return false;

            // The keyword goes through the same Normalize as the message, so differences in case,
            // digit form and spacing do not block a match. Regex mode still uses the raw keyword.
            var normalizedPattern = Normalize(pattern);

            switch (type)
            {
                case MatchType.Exact:
                    // Substring(1) drops the prefix character found by GetMatchType, and TrimStart
                    // removes spaces after it. Example: "= منيو" becomes "منيو" and matches only a
                    // message that normalizes to exactly that.
                    return normalizedInput == normalizedPattern.Substring(1).TrimStart();

                case MatchType.StartsWith:
                    // Uses the same prefix removal as Exact, so "@hi" matches "hi there" but not
                    // "oh hi".
                    return normalizedInput.StartsWith(normalizedPattern.Substring(1).TrimStart(), StringComparison.Ordinal);

                case MatchType.Contains:
                    // Plain keywords keep their full text and are found anywhere in the lowercased
                    // message, so "Price" matches "what is the price?".
                    return normalizedInput.IndexOf(normalizedPattern, StringComparison.Ordinal) >= 0;

                case MatchType.Regex:
                    try
                    {
                        // Uses the raw keyword, so its "^" prefix stays in the expression, where
                        // it acts as a start anchor. Matching ignores case with a 100 ms limit. A
                        // timeout or an invalid expression makes this rule not match, and the loop
                        // moves on to the next rule.
                        return Regex.IsMatch(normalizedInput, pattern,
                            RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(100));
                    }
                    catch (RegexMatchTimeoutException) { return false; }
                    catch (Exception) { return false; }

                // Any other enum value falls back to a Contains search.
                default:
                    return normalizedInput.IndexOf(normalizedPattern, StringComparison.Ordinal) >= 0;
            }
        }

        /// <summary>
        /// CustomReply.Keyword can carry a leading "=" / "@" / "^" prefix to denote
        /// the match mode. Otherwise defaults to Contains.
        /// </summary>
        private static MatchType GetMatchType(CustomReply reply)
        {
            if (reply == null || string.IsNullOrEmpty(reply.Keyword)) return MatchType.Contains;
            var k = reply.Keyword.Trim();
            // Keywords shorter than two characters after trimming, such as a lone "=", are
            // searched for as plain text.
            if (k.Length < 2) return MatchType.Contains;
            switch (k[0])
            {
                case '=': return MatchType.Exact;
                case '@': return MatchType.StartsWith;
                case '^': return MatchType.Regex;
                default: return MatchType.Contains;
            }
        }

        // === Nested types ===

        public enum MatchType
        {
            Contains = 0,
            Exact = 1,
            StartsWith = 2,
            Regex = 3
        }

        /// <summary>
        /// Matched and Reply always go together: Match sets a rule and NoMatch sets null.
        /// NormalizedInput is empty for blank input.
        /// </summary>
        public sealed class ReplyDecision
        {
            public bool Matched { get; private set; }
            public CustomReply Reply { get; private set; }
            public string NormalizedInput { get; private set; }

            public static ReplyDecision Match(CustomReply reply, string normalized)
                => new ReplyDecision { Matched = true, Reply = reply, NormalizedInput = normalized };

            public static ReplyDecision NoMatch(string normalized)
                => new ReplyDecision { Matched = false, Reply = null, NormalizedInput = normalized };
        }

        public sealed class ServiceStats
        {
            public long ProcessedCount { get; set; }
            public long MatchedCount { get; set; }
            public double HitRate { get; set; }
            public int KeywordCount { get; set; }
        }

        /// <summary>Immutable snapshot — swap atomically via volatile field.</summary>
        private sealed class Snapshot
        {
            public List<CustomReply> Replies { get; }
            /// <summary>
            /// A null list becomes empty, so Replies is never null.
            /// </summary>
            public Snapshot(List<CustomReply> replies) { Replies = replies ?? new List<CustomReply>(); }
        }
    }
}
