using System;

namespace QuateFen.Windows
{
    /// <summary>
    /// Singleton middleman between message sources (VPS / Selenium) and the
    /// Orders UI. Pulls incoming messages, feeds them through the parser,
    /// persists the order to the local DB, and pushes events to subscribers.
    ///
    /// Intentionally does NOT touch WPF windows directly — UI lives in
    /// OrdersWindow and binds via the OrderAdded event.
    /// </summary>
    public sealed class OrdersOrchestrator : IDisposable
    {
        // ───── Singleton ─────
        private static readonly Lazy<OrdersOrchestrator> _lazy =
            new Lazy<OrdersOrchestrator>(() => new OrdersOrchestrator());
        public static OrdersOrchestrator Instance { get { return _lazy.Value; } }
        private readonly object _lock = new object();
        private IOrderSource _activeSource;
        private IOrderParser _parser;
        private bool _running;

        public event Action<WhatsAppOrder> OrderAdded;
        public event Action<string> OnLog;
        public event Action<ScannedMessage> OnAnyMessage;
        /// <summary>
        /// Reads take the same lock as Start/Stop so callers see a consistent state.
        /// </summary>
        public bool IsRunning { get { lock (_lock) return _running; } }
        public WhatsAppMode? ActiveMode
        {
            get
            {
                lock (_lock)
                    return _activeSource?.Mode;
            }
        }

        private OrdersOrchestrator() { }

        // ───────────────────────── Lifecycle ─────────────────────────

        /// <summary>
        /// Start listening to whichever source matches <see cref="WhatsAppModeSelector.Current"/>.
        /// Idempotent — calling Start twice is a no-op.
        /// </summary>
        public void Start(IOrderParser parser)
        {
            lock (_lock)
            {
                // A second Start keeps the parser it was first given; the new parser is ignored
                // until Stop.
                if (_running) return;
                _parser = parser ?? throw new ArgumentNullException(nameof(parser));

                // The source is picked from the persisted mode at start time, not switched on the
                // fly.
                _activeSource = ResolveSource(WhatsAppModeSelector.Current);
                // Subscribed before Start so messages the source raises at once are not lost.
                _activeSource.MessageReceived += OnMessageReceived;
                _activeSource.Start();
                _running = true;
                Log($"[OrdersOrchestrator] Started with {_activeSource.Mode} source");
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                if (!_running) return;
                if (_activeSource != null)
                {
                    // Unsubscribing first stops a late message from reaching the pipeline during
                    // shutdown.
                    _activeSource.MessageReceived -= OnMessageReceived;
                    _activeSource.Stop();
                }
                _running = false;
                Log("[OrdersOrchestrator] Stopped");
            }
        }

        /// <summary>Switch source without losing the parser/subscriptions.</summary>
        public void SwitchMode(WhatsAppMode mode, IOrderParser parser)
        {
            // The lock is re-entrant for the same thread, so the nested Stop/Start calls here do
            // not deadlock.
            lock (_lock)
            {
                bool wasRunning = _running;
                Stop();
                // The mode is persisted before Start so ResolveSource picks the new source.
                WhatsAppModeSelector.Set(mode);
                // A stopped orchestrator only records the new mode; it stays stopped.
                if (wasRunning) Start(parser);
            }
        }

        private IOrderSource ResolveSource(WhatsAppMode mode)
        {
            // Any mode other than Vps falls back to the Selenium source.
            return mode == WhatsAppMode.Vps
                ? (IOrderSource)VpsOrderSource.Instance
                : SeleniumOrderSource.Instance;
        }

        // ───────────────────────── Manual ingest (testing / human fallback) ─────────────────────────

        public void Ingest(ScannedMessage msg)
        {
            if (!IsRunning)
            {
                Log("[OrdersOrchestrator] Ingest called while stopped — message ignored");
                return;
            }
            OnMessageReceived(msg);
        }

        // ───────────────────────── Pipeline ─────────────────────────

        private void OnMessageReceived(ScannedMessage msg)
        {
            // Runs on the source's thread, outside _lock, so two sources or Ingest calls can run
            // the pipeline at once.
            if (msg == null || string.IsNullOrWhiteSpace(msg.Body)) return;

            // Surface every inbound message to UI listeners (e.g. WhatsApp Inbox window)
            // BEFORE we attempt to parse as an order. The OnAnyMessage event is the
            // hook the Inbox uses to render reservations / generic chats too.
            try { OnAnyMessage?.Invoke(msg); }
            catch (Exception ex) { Log("[OrdersOrchestrator] OnAnyMessage listener threw: " + ex.Message); }

            try
            {
                var parsed = _parser.TryParse(msg.Body, msg.ChatId, msg.ChatName);
                if (parsed == null)
                {
                    Log($"[OrdersOrchestrator] Skipped (not an order): chat={msg.ChatId}");
                    return;
                }

                parsed.Source = msg.SourceMode;
                // The parser stamps its own time; a message timestamp, when set, overrides it so
                // dedupe and ordering use arrival time.
                if (msg.ReceivedAtUtc != default(DateTime))
                    parsed.ReceivedAtUtc = msg.ReceivedAtUtc;

                // A fresh connection per message keeps the pipeline free of shared connection
                // state across threads.
                using (var db = new OrdersDb())
                {
                    // The check and the insert are not atomic, so concurrent identical messages
                    // can both pass. The parser's text (Arabic digits made ASCII) is what is stored,
                    // so that is what is compared.
                    if (db.ExistsForRecentMessage(msg.ChatId, parsed.RawMessage, TimeSpan.FromMinutes(15)))
                    {
                        Log($"[OrdersOrchestrator] Duplicate ignored: chat={msg.ChatId}");
                        return;
                    }
                    db.Insert(parsed);
                }

                // Logged and raised only after the row is stored, so subscribers always get an
                // order with its database id.
                Log($"[OrdersOrchestrator] ➕ New order from {msg.ChatName ?? msg.ChatId} | items={parsed.Items.Count} | confidence={parsed.ParserConfidence}");
                try { OrderAdded?.Invoke(parsed); }
                catch (Exception ex) { Log("[OrdersOrchestrator] OrderAdded listener threw: " + ex.Message); }
            }
            catch (Exception ex)
            {
                // Parser or database failures are logged and the message is dropped; no retry.
                Log("[OrdersOrchestrator] pipeline error: " + ex.Message);
            }
        }

        private void Log(string msg)
        {
            try { OnLog?.Invoke(msg); } catch { }
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
