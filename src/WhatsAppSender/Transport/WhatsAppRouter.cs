using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace QuateFen.WhatsAppSender.Transport
{
    /// <summary>
    /// الراوتر المشترك (singleton): بيجرّب وسائل الإرسال المتسجلة بالترتيب
    /// وينتقل للي بعدها لما الفشل يكون مؤقت.
    /// </summary>
    public sealed class WhatsAppRouter
    {
        private static readonly Lazy<WhatsAppRouter> _lazy =
            new Lazy<WhatsAppRouter>(() => new WhatsAppRouter());

        public static WhatsAppRouter Instance => _lazy.Value;

        /// <summary>
        /// Guarded by _lock; readers take a copy through Snapshot.
        /// </summary>
        private readonly List<IWhatsAppTransport> _transports = new List<IWhatsAppTransport>();
        private readonly object _lock = new object();

        /// <summary>اسم الـtransport اللي جرّبه آخر إرسال — للواجهة/اللوج.</summary>
        public string ActiveTransportName { get; private set; }

        /// <summary>مين اللي واقف فعلاً دلوقتي (الشاشة تسمع الـevent وتحدّث العلامة).</summary>
        public event Action<string> TransportChanged;

        public bool HasAnyTransport
        {
            get { lock (_lock) return _transports.Count > 0; }
        }

        /// <summary>
        /// Selenium is always registered first; the VPS transport, if any, is added later by the
        /// bootstrap.
        /// </summary>
        private WhatsAppRouter()
        {
            // Transport الافتراضي — Selenium. الـVPS بيتسجل بعده عن طريق WhatsAppBootstrap.
            RegisterTransport(new SeleniumWhatsAppTransport());
        }

        /// <summary>
        /// للاختبار: يستبدل الـtransports المتسجلة ببدائل مزيفة بتقدر تفشل/تنجح
        /// بالترتيب اللي يحدده الـcaller.
        /// </summary>
        internal void RegisterForTest(params IWhatsAppTransport[] transports)
        {
            lock (_lock)
            {
                _transports.Clear();
                if (transports != null) _transports.AddRange(transports);
            }
        }

        public void RegisterTransport(IWhatsAppTransport transport)
        {
            if (transport == null) return;
            lock (_lock) _transports.Add(transport);
        }

        // snapshot للـlist تحت الـlock — عشان الـawait ميحصلش والقفل ماسك
        private List<IWhatsAppTransport> Snapshot()
        {
            lock (_lock) return _transports.ToList();
        }

        /// <summary>
        /// بيرجع SendOutcome زي ما هو — TransientFailure بس (مش Indeterminate ولا
        /// PermanentFailure) هي اللي بتفعّل الـfallback للـtransport اللي بعده.
        ///
        /// الترتيب: الـVPS أولاً لو متسجل (CloudApiClient.IsEnabled)، بعده باقي الـtransports.
        /// </summary>
        public async Task<SendOutcome> SendAsync(QuateFen.Windows.SendRequest request,
                                                 CancellationToken ct = default(CancellationToken))
        {
            // Registers the VPS transport lazily on the first send; later calls return at once.
            WhatsAppBootstrap.EnsureVpsTransportRegistered();

            var transports = Snapshot();
            if (transports.Count == 0)
                return SendOutcome.PermanentFailure("مفيش أي وسيلة إرسال متاحة");

            // الترتيب: الـVPS أولاً لو متاح، بعده باقي الـtransports بترتيب التسجيل
            var ordered = transports.OrderByDescending(t => t.Name == "vps" ? 1 : 0).ToList();

            SendOutcome last = null;
            foreach (var transport in ordered)
            {
                SetActive(transport.Name);
                var outcome = await transport.SendAsync(request, ct).ConfigureAwait(false);
                // Ok, PermanentFailure and Indeterminate are all returned at once; only
                // TransientFailure continues.
                if (outcome.Status != SendStatus.TransientFailure) return outcome;
                last = outcome;
            }
            // Reached only when every transport was transient, so this is the last transient
            // outcome.
            return last;
        }

        private void SetActive(string name)
        {
            // The event fires only when the name changes, not on every send.
            if (ActiveTransportName == name) return;
            ActiveTransportName = name;
            // A failing subscriber must not break sending.
            try { TransportChanged?.Invoke(name); } catch (Exception) { }
        }
    }
}
