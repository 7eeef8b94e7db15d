using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Data.SQLite;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using QuateFen.WhatsAppSender.Transport;                      // Transport/SendRequest (ambiguity fix)

namespace QuateFen.Windows
{
    /// <summary>
    /// Process-wide AI auto-reply engine. Sits on top of
    /// <see cref="OrdersOrchestrator"/> as a second consumer of
    /// scanned messages — the orchestrator handles the order
    /// pipeline, this engine handles the conversational auto-reply.
    ///
    /// Pipeline per incoming customer message:
    ///   1. Append the customer message to history and snapshot
    ///      the last N turns.
    ///   2. Build the request with system prompt + history + new message.
    ///   3. Pick the configured provider (Gemini / Claude / OpenAI).
    ///   4. Call the provider on a background task.
    ///   5. Send the reply back via <see cref="WhatsAppRouter"/>.
    ///      Skipped if the AI replied with
    ///      <see cref="AiReplyResult.IsRefusal"/> = true, or the
    ///      result is empty / errored.
    ///   6. On a successful send, append the AI reply to history.
    ///   7. Push a log row to AiDb for diagnostics.
    ///
    /// Concurrency: a max-3-in-flight semaphore so a flood of
    /// customer messages doesn't fan out into 30 parallel API
    /// calls. Anything over the cap is skipped.
    ///
    /// Idempotent Start / Stop matched to OrdersOrchestrator.
    /// </summary>
    public sealed class AiReplyEngine : IDisposable
    {
        // Lazy thread-safe singleton.
        private static readonly System.Lazy<AiReplyEngine> _lazy
            = new System.Lazy<AiReplyEngine>(
                () => new AiReplyEngine(),
                System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);
        /// <summary>
        /// Single shared engine; Start and Stop toggle one subscription to the orchestrator.
        /// </summary>
        public static AiReplyEngine Instance { get { return _lazy.Value; } }

        public event Action<AiReplyLog> OnAiReplyLogged;
        public event Action<string>     OnLog;

        private readonly object _lock = new object();
        /// <summary>
        /// Volatile because message handlers on other threads read it without taking _lock.
        /// </summary>
        private volatile bool   _running;

        // Per-chat conversation history. Trimmed to MaxHistoryPerChat
        // after every append; AiSettings.HistoryTurns slices the snapshot.
        // Stored as a List because Queue.GetRange isn't available on .NET 4.7.2.
        private const int MaxHistoryPerChat = 20;             // hard cap; settings.HistoryTurns slices this
        /// <summary>
        /// Guarded by _historyLock. Chats are never removed, so the map grows by one entry per
        /// distinct chat for the life of the process.
        /// </summary>
        private readonly Dictionary<string, List<HistoryTurn>> _history =
            new Dictionary<string, List<HistoryTurn>>();
        private readonly object _historyLock = new object();

        // Backpressure: max 3 AI calls in flight at any time.
        private readonly SemaphoreSlim _concurrencyGate = new SemaphoreSlim(3, 3);

        // Diagnostics counters
        private long _aiCallsCount;
        private long _aiSentCount;
        private long _aiErrorCount;

        public long AiCallsCount  { get { return Interlocked.Read(ref _aiCallsCount);  } }
        public long AiSentCount   { get { return Interlocked.Read(ref _aiSentCount);   } }
        public long AiErrorCount  { get { return Interlocked.Read(ref _aiErrorCount);  } }

        public bool IsRunning { get { return _running; } }

        private AiReplyEngine() { }

        public void Start()
        {
            // The lock with the _running check makes Start and Stop idempotent and stops the
            // handler being attached twice, which would answer each message twice.
            lock (_lock)
            {
                if (_running) return;
                _running = true;
                OrdersOrchestrator.Instance.OnAnyMessage += HandleAnyMessage;
                Log("[AiReplyEngine] Started — strategy=" + AiSettings.Load().Strategy.ToString());
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                if (!_running) return;
                _running = false;
                OrdersOrchestrator.Instance.OnAnyMessage -= HandleAnyMessage;
                Log("[AiReplyEngine] Stopped");
            }
        }

        /// <summary>
        /// Test-only. Lets the AI Settings UI fire a sample message
        /// without booting the whole flow. Returns the provider's
        /// raw result so the user can see latency / refusal status.
        /// </summary>
        public Task<AiReplyResult> TestGenerateAsync(string sampleMessage,
                                                     AiSettings overrideSettings = null,
                                                     CancellationToken ct = default)
        {
            // The test path skips the governor, history, the semaphore and logging; it only calls
            // the provider once.
            AiSettings s = overrideSettings ?? AiSettings.Load();
            IAiProvider provider = ResolveProvider(s.Provider);
            if (provider == null)
                return Task.FromResult(new AiReplyResult { Error = "Unknown or empty provider" });

            AiReplyRequest req = new AiReplyRequest
            {
                CustomerMessage = sampleMessage,
                SystemPrompt    = s.SystemPrompt,
                ApiKey          = s.ApiKey,
                Model           = s.Model,
                MaxTokens       = s.MaxTokens,
                Temperature     = s.Temperature,
                History         = new List<HistoryTurn>()
            };
            return provider.GenerateReplyAsync(req, ct);
        }

        // ── Pipeline ──────────────────────────────────────────────

        public void Dispose()
        {
            Stop();
        }

        public void HandleIncomingMessage(string chatId, string customerMessage)
        {
            // Settings are loaded once here and that snapshot is used for the whole attempt, even
            // if they are saved while the call runs.
            if (!_running) return;

            if (string.IsNullOrEmpty(chatId) || string.IsNullOrWhiteSpace(customerMessage)) return;

            AiSettings settings = AiSettings.Load();
            if (settings.Strategy == AiStrategy.Off) return;

            // Fire-and-forget — never block the event loop.
            Task.Run(() => ProcessAsync(chatId, customerMessage, settings));
        }

        private void HandleAnyMessage(ScannedMessage msg)
        {
            if (!_running) return;
            if (msg == null) return;

            HandleIncomingMessage(msg.ChatId, msg.Body);
        }

        private async Task ProcessAsync(string chatId, string customerMessage, AiSettings settings)
        {
            // Backpressure. Other customers can wait; we don't want
            // a 30-message flood to hammer the API concurrently.
            // Use WaitAsync(0) — non-blocking.
            if (!await _concurrencyGate.WaitAsync(0).ConfigureAwait(false))
            {
                Log("[AiReplyEngine] Concurrency full — skipping");
                return;
            }

            // Cost governor — per-chat hourly + per-instance daily + daily
            // tokens. Any cap exceeded → skip this call.
            string denyReason;
            // The gate is already held at this point, so the early return below must release it
            // itself; the finally block further down does not cover it.
            if (!AiCostGovernor.Instance.TryAcquire(chatId, out denyReason))
            {
                Log("[AiReplyEngine] Governor denied: " + denyReason);
                LogAttempt(chatId, customerMessage, settings, null,
                           new AiReplyResult { Error = "Governor: " + denyReason }, sent: false);
                _concurrencyGate.Release();
                return;
            }

            try
            {
                // The customer turn is kept even if the provider fails or the reply isn't sent, so
                // later requests still see what the customer said.
                AppendHistory(chatId, "user", customerMessage);
                List<HistoryTurn> history = GetHistorySnapshot(chatId, settings.HistoryTurns);
                // The last history turn IS the new message we just appended,
                // so we send the request with `History` = everything BEFORE
                // the new message and `CustomerMessage` carrying the new
                // text — otherwise the model sees the message twice.
                if (history.Count > 0 && history[history.Count - 1].Role == "user" &&
                    history[history.Count - 1].Text == customerMessage)
                {
                    history.RemoveAt(history.Count - 1);
                }

                AiReplyRequest request = new AiReplyRequest
                {
                    CustomerMessage = customerMessage,
                    SystemPrompt    = settings.SystemPrompt,
                    History         = history,
                    ApiKey          = settings.ApiKey,
                    Model           = settings.Model,
                    MaxTokens       = settings.MaxTokens,
                    Temperature     = settings.Temperature
                };

                IAiProvider provider = ResolveProvider(settings.Provider);
                if (provider == null)
                {
                    LogAttempt(chatId, customerMessage, settings, null,
                               new AiReplyResult { Error = "No provider configured" }, sent: false);
                    return;
                }

                // Counts attempts that reached a provider, including ones that later error or are
                // refused.
                Interlocked.Increment(ref _aiCallsCount);

                // Hard per-call deadline so a stuck provider can't hold a
                // concurrency slot indefinitely.
                using (CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(35)))
                {
                    AiReplyResult aiResult = await provider.GenerateReplyAsync(request, cts.Token).ConfigureAwait(false);
                    // Provider.Name overrides whatever the provider put into the result, so log
                    // rows name the provider that was actually used.
                    aiResult.ProviderName = provider.Name;

                    // Decide whether to actually send.
                    bool shouldSend = true;
                    if (!string.IsNullOrEmpty(aiResult.Error))
                    {
                        shouldSend = false;
                        Interlocked.Increment(ref _aiErrorCount);
                    }
                    if (aiResult.IsRefusal) shouldSend = false;
                    if (string.IsNullOrWhiteSpace(aiResult.Text)) shouldSend = false;

                    if (shouldSend)
                    {
                        // Derive the recipient phone from chatId (the part
                        // before the '@').
                        string recipientPhone = ExtractPhone(chatId);
                        try
                        {
                            // Route auto-replies through the unified transport.
                            SendRequest aiReq = new SendRequest
                            {
                                Phone  = recipientPhone,
                                Text   = aiResult.Text,
                                Source = "ai-reply:" + provider.Name
                            };
                            SendOutcome aiOutcome = await QuateFen.WhatsAppSender.Transport.WhatsAppRouter.Instance
                                .SendAsync(aiReq, default(System.Threading.CancellationToken)).ConfigureAwait(false);
                            bool sendOk = aiOutcome.IsSuccess;
                            if (!sendOk)
                                aiResult.Error = "إرسال فشل (" + aiOutcome.Status + "): " + aiOutcome.Error;

                            if (sendOk)
                            {
                                // Only replies that were delivered enter history, so a failed send
                                // is never presented to the model as something the customer saw.
                                AppendHistory(chatId, "assistant", aiResult.Text);
                                Interlocked.Increment(ref _aiSentCount);
                                // Charge the governor only on a successful
                                // send — failed/refused calls shouldn't
                                // burn the daily quota.
                                AiCostGovernor.Instance.RecordUsage(chatId, aiResult.TokensUsed);
                            }
                            else
                            {
                                shouldSend = false;
                            }
                        }
                        catch (Exception sendEx)
                        {
                            shouldSend = false;
                            aiResult.Error = "Outgoing send threw: " + sendEx.Message;
                            Interlocked.Increment(ref _aiErrorCount);
                        }
                    }

                    // Every attempt that reached a provider is logged once, sent or not; any crash
                    // before this line is logged only through OnLog.
                    LogAttempt(chatId, customerMessage, settings, provider, aiResult, shouldSend);
                }
            }
            catch (Exception ex)
            {
                Interlocked.Increment(ref _aiErrorCount);
                Log("[AiReplyEngine] ProcessAsync crash: " + ex.Message);
            }
            finally
            {
                // Reached by every path after the governor check, including the missing-provider
                // return, so each path releases exactly one slot.
                _concurrencyGate.Release();
            }
        }

        // ── Helpers ───────────────────────────────────────────────

        private static IAiProvider ResolveProvider(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return null;
            // Normalize FIRST so case / whitespace variants ("Gemini", " gemini ")
            // hit the same switch arm — defensive against a user setting typed
            // as "Claude" or " gemini ".
            switch ((name ?? "").Trim().ToLowerInvariant())
            {
                case "gemini": return new GeminiProvider();
                case "claude": return new ClaudeProvider();
                case "openai":
                case "chatgpt":
                case "gpt":    return new OpenAIProvider();
                default:       return null;
            }
        }

        private static string ExtractPhone(string chatId)
        {
            if (string.IsNullOrEmpty(chatId)) return "";
            // Strip the "@domain" suffix of a chat id.
            int at = chatId.IndexOf('@');
            // A leading '@' (at == 0) or no '@' at all returns the whole id unchanged.
            if (at > 0) return chatId.Substring(0, at);
            return chatId;
        }

        private void AppendHistory(string chatId, string role, string text)
        {
            if (string.IsNullOrEmpty(chatId) || string.IsNullOrEmpty(text)) return;
            lock (_historyLock)
            {
                List<HistoryTurn> q;
                if (!_history.TryGetValue(chatId, out q))
                {
                    q = new List<HistoryTurn>();
                    _history[chatId] = q;
                }
                q.Add(new HistoryTurn { Role = role, Text = text });
                while (q.Count > MaxHistoryPerChat) q.RemoveAt(0);
            }
        }

        private List<HistoryTurn> GetHistorySnapshot(string chatId, int turns)
        {
            if (turns <= 0) return new List<HistoryTurn>();
            lock (_historyLock)
            {
                List<HistoryTurn> q;
                if (!_history.TryGetValue(chatId, out q)) return new List<HistoryTurn>();
                // With 20 stored turns and turns = 5, keep = 15, so items 15 to 19 are copied. A
                // caller changing the copy does not touch stored history.
                int keep = Math.Max(0, q.Count - turns);
                int len = q.Count - keep;
                List<HistoryTurn> out2 = new List<HistoryTurn>(len);
                for (int i = 0; i < len; i++) out2.Add(q[keep + i]);
                return out2;
            }
        }

        private void LogAttempt(string chatId,
                                string customerMessage,
                                AiSettings settings,
                                IAiProvider provider,
                                AiReplyResult result,
                                bool sent)
        {
            AiReplyLog row = new AiReplyLog
            {
                ChatId          = chatId,
                CustomerMessage = customerMessage,
                Provider        = (provider != null ? provider.Name : null) ?? settings.Provider,
                Model           = settings.Model,
                ReplyText       = result != null ? result.Text : null,
                TokensUsed      = result != null ? result.TokensUsed : 0,
                LatencyMs       = result != null ? result.LatencyMs : 0,
                Strategy        = settings.Strategy.ToString(),
                IsRefusal       = result != null && result.IsRefusal,
                WasSent         = sent,
                Error           = result != null ? result.Error : null,
                CreatedAtUtc    = DateTime.UtcNow
            };
            try
            {
                // A new connection is opened per row; failures are only reported through OnLog and
                // never reach the pipeline.
                using (AiDb db = new AiDb())
                {
                    db.Insert(row);
                }
            }
            catch (Exception ex) { Log("[AiReplyEngine] DB insert failed: " + ex.Message); }

            Log($"[AiReplyEngine] {row.Provider}: {(sent ? "✅ sent" : "⚠️ skipped")} " +
                $"| latency={row.LatencyMs}ms | tokens={row.TokensUsed}" +
                (row.Error != null ? " | error=" + row.Error : ""));

            // Subscriber exceptions are swallowed so a broken UI handler cannot abort the
            // pipeline.
            try { OnAiReplyLogged?.Invoke(row); } catch (Exception) { }
        }

        private void Log(string msg)
        {
            try { OnLog?.Invoke(msg); } catch (Exception) { }
        }
    }
}
