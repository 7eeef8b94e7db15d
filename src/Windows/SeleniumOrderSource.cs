using System;
using System.Threading;

namespace QuateFen.Windows
{
    /// <summary>
    /// Selenium-backed source. The OrdersBackgroundWorker is responsible for actual
    /// scanning; this class merely forwards any messages the worker pushes via Push().
    /// Keeps the orchestrator's API identical between VPS and Selenium modes.
    /// </summary>
    public sealed class SeleniumOrderSource : IOrderSource, IDisposable
    {
        // ───── Singleton ─────
        private static readonly Lazy<SeleniumOrderSource> _lazy =
            new Lazy<SeleniumOrderSource>(() => new SeleniumOrderSource(), LazyThreadSafetyMode.ExecutionAndPublication);
        public static SeleniumOrderSource Instance { get { return _lazy.Value; } }

        public event Action<ScannedMessage> MessageReceived;
        public bool IsRunning { get; private set; }

        public WhatsAppMode Mode { get { return WhatsAppMode.Humanlike; } }

        private SeleniumOrderSource() { }

        /// <summary>
        /// Start/Stop only gate Push; scanning itself runs elsewhere.
        /// </summary>
        public void Start() { IsRunning = true; }
        public void Stop() { IsRunning = false; }

        /// <summary>Called by the Selenium scanner / backload pump when it has a fresh message.</summary>
        public void Push(ScannedMessage msg)
        {
            // Messages pushed while stopped are dropped, not queued.
            if (!IsRunning) return;
            if (msg == null) return;
            // The mode is overwritten regardless of what the scanner set.
            msg.SourceMode = WhatsAppMode.Humanlike;
            // Listener exceptions are swallowed so the scanner loop keeps running.
            try { MessageReceived?.Invoke(msg); } catch { }
        }

        public void Dispose() { Stop(); }
    }
}
