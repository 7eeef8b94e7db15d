/*
 * Polls the gateway in the background and turns each new incoming message into a ScannedMessage.
 * Start runs PollLoopAsync on a thread-pool task, which calls PollOnceAsync and then waits
 * PollInterval until Stop cancels its token, so MessageReceived and OnLog fire on that pool
 * thread. PollOnceAsync shares _sinceId with the cursor file: it loads the cursor on the first
 * poll, advances it to the highest id returned and writes it back.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using QuateFen.WhatsAppSender.Transport;

namespace QuateFen.Windows
{
    /// <summary>
    /// VPS-backed source: polls the gateway's GET /api/msgwa/messages?since={id} (through
    /// VpsWhatsAppTransport, i.e. CloudApiClient and cloud.cfg) and raises every new incoming
    /// message. The last id seen is kept in whatsapp_vps_cursor.cfg so a restart does not replay
    /// old chats. Reply shape read: {"data":{"messages":[{"id","chat_id","phone","name","body",
    /// "from_me","received_at"}],"last_id"}}; messages the shop sent itself (from_me) are skipped.
    /// </summary>
    public sealed class VpsOrderSource : IOrderSource, IDisposable
    {
        /// <summary>
        /// ExecutionAndPublication builds at most one instance, even when threads first touch
        /// Instance together.
        /// </summary>
        private static readonly Lazy<VpsOrderSource> _lazy =
            new Lazy<VpsOrderSource>(() => new VpsOrderSource(), LazyThreadSafetyMode.ExecutionAndPublication);
        public static VpsOrderSource Instance { get { return _lazy.Value; } }

        public event Action<ScannedMessage> MessageReceived;
        public event Action<string> OnLog;

        public WhatsAppMode Mode { get { return WhatsAppMode.Vps; } }
        public bool IsRunning { get { return _cts != null; } }
        public TimeSpan PollInterval { get; set; } = TimeSpan.FromSeconds(5);

        private readonly VpsWhatsAppTransport _transport = new VpsWhatsAppTransport();
        private readonly object _lock = new object();
        private CancellationTokenSource _cts;
        /// <summary>
        /// -1 means the cursor file has not been read yet; 0 means read every message from the
        /// start.
        /// </summary>
        private int _sinceId = -1;

        private static string CursorPath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "whatsapp_vps_cursor.cfg"); }
        }

        private VpsOrderSource() { }

        public void Start()
        {
            lock (_lock)
            {
                // A second Start while running does nothing, so only one loop polls at a time.
                if (_cts != null) return;
                _cts = new CancellationTokenSource();
                // The loop keeps its own token, since Stop clears _cts.
                var token = _cts.Token;
                Task.Run(() => PollLoopAsync(token));
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                if (_cts == null) return;
                // Cancelling wakes the loop out of its delay so it returns.
                _cts.Cancel();
                _cts.Dispose();
                _cts = null;
            }
        }

        private async Task PollLoopAsync(CancellationToken ct)
        {
            while (!ct.IsCancellationRequested)
            {
                // Only a cancellation of this loop's token ends it; any other
                // OperationCanceledException is logged and polling goes on.
                try { await PollOnceAsync(ct).ConfigureAwait(false); }
                catch (OperationCanceledException) when (ct.IsCancellationRequested) { return; }
                catch (Exception ex) { Log("[VpsOrderSource] poll failed: " + ex.Message); }
                // The wait follows failed polls too, so a failing gateway is retried once per
                // PollInterval.
                try { await Task.Delay(PollInterval, ct).ConfigureAwait(false); }
                catch (OperationCanceledException) { return; }
            }
        }

        /// <summary>One poll: raises each new incoming message and returns how many were raised.</summary>
        public async Task<int> PollOnceAsync(CancellationToken ct)
        {
            if (_sinceId < 0) _sinceId = ReadCursor();
            string json = await _transport.GetMessagesAsync(_sinceId, ct).ConfigureAwait(false);

            var data = JObject.Parse(json)["data"];
            // A gateway whose ids are all below the cursor has started over: read it from the start.
            int? lastId = (data as JObject)?.Value<int?>("last_id");
            // Example: cursor 120 and a reply with last_id 15 reset the cursor to 0 and fetch
            // again from the start.
            if (lastId.HasValue && lastId.Value < _sinceId)
            {
                _sinceId = 0;
                WriteCursor(0);
                json = await _transport.GetMessagesAsync(0, ct).ConfigureAwait(false);
                data = JObject.Parse(json)["data"];
            }
            // Accepts the messages either under data.messages or as data itself.
            var messages = (data as JObject)?["messages"] as JArray ?? data as JArray;
            if (messages == null) return 0;

            int raised = 0;
            // maxId also counts skipped messages, so the cursor moves past them: from cursor 40,
            // id 41 sent by the shop and id 42 with a body raise one message and leave the cursor
            // at 42.
            int maxId = _sinceId;
            foreach (var m in messages)
            {
                // A message without an id reads as 0, which never passes the check below.
                int id = m.Value<int?>("id") ?? 0;
                if (id > maxId) maxId = id;
                if (id <= _sinceId) continue;
                if (m.Value<bool?>("from_me") == true) continue;
                string body = m.Value<string>("body");
                if (string.IsNullOrWhiteSpace(body)) continue;

                string phone = m.Value<string>("phone");
                var msg = new ScannedMessage
                {
                    ChatId = m.Value<string>("chat_id") ?? (string.IsNullOrEmpty(phone) ? null : phone + "@c.us"),
                    ChatName = m.Value<string>("name") ?? phone,
                    Body = body,
                    SourceMode = WhatsAppMode.Vps,
                    SourceMessageId = id.ToString(),
                };
                // JObject.Parse reads an ISO time as a date token already; other text is parsed as UTC.
                var when = m["received_at"];
                DateTime at;
                if (when != null && when.Type == JTokenType.Date)
                    msg.ReceivedAtUtc = when.Value<DateTime>().ToUniversalTime();
                else if (DateTime.TryParse((string)when, System.Globalization.CultureInfo.InvariantCulture,
                        System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out at))
                    msg.ReceivedAtUtc = at;

                // Counted before the call, so a listener that throws still counts as raised.
                raised++;
                try { MessageReceived?.Invoke(msg); }
                catch (Exception ex) { Log("[VpsOrderSource] listener threw: " + ex.Message); }
            }

            // The file is written only when the cursor has moved.
            if (maxId != _sinceId)
            {
                _sinceId = maxId;
                WriteCursor(maxId);
            }
            return raised;
        }

        private static int ReadCursor()
        {
            try
            {
                int n;
                // A missing, unreadable or non-positive value starts from 0.
                if (File.Exists(CursorPath) && int.TryParse(File.ReadAllText(CursorPath).Trim(), out n) && n > 0)
                    return n;
            }
            catch (Exception) { }
            return 0;
        }

        private static void WriteCursor(int id)
        {
            // A failed write is ignored: this run keeps the cursor in memory, but a restart may
            // raise the same messages again.
            try { File.WriteAllText(CursorPath, id.ToString()); } catch (Exception) { }
        }

        private void Log(string msg)
        {
            // Exceptions from log listeners are dropped so logging cannot stop a poll.
            try { OnLog?.Invoke(msg); } catch (Exception) { }
        }

        /// <summary>
        /// Only stops polling; a later Start on the same instance runs again.
        /// </summary>
        public void Dispose() { Stop(); }
    }
}
