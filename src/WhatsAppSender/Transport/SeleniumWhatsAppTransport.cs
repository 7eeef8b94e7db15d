using System;
using System.Threading;
using System.Threading.Tasks;
using QuateFen.Windows;
using OpenQA.Selenium.Chrome;

namespace QuateFen.WhatsAppSender.Transport
{
    /// <summary>
    /// Transport مُغلّف فوق اللي موجود حالياً، مفيهوش أي منطق إرسال جديد:
    /// بيعيد استخدام الـsingleton WhatsAppSessionManager + الـMessageSender الموجودين أصلاً.
    /// </summary>
    public sealed class SeleniumWhatsAppTransport : IWhatsAppTransport
    {
        private readonly Action<string> _log;

        public SeleniumWhatsAppTransport(Action<string> log = null)
        {
            _log = log ?? (_ => { });
        }

        public string Name => "selenium";

        // Selenium مفيهوش سقف رسمي مسجل لحجم الميديا
        public TransportCapabilities Capabilities { get; } = new TransportCapabilities
        {
            SupportsMedia = true,
            SupportsVoice = true,
            MaxMediaBytes = null,
        };

        public async Task<SendOutcome> SendAsync(SendRequest request, CancellationToken ct)
        {
            // A null request fails permanently, since retrying on another transport cannot help.
            if (request == null) return SendOutcome.PermanentFailure("طلب فارغ");

            var driver = WhatsAppSessionManager.Driver;
            // Transient so the router may still try a later transport.
            if (driver == null || !WhatsAppSessionManager.IsConnected)
                return SendOutcome.TransientFailure("Selenium غير متصل — لازم يفتح Chrome ويتمسح QR أولاً");

            try
            {
                var sender = new MessageSender(driver, msg => _log("[Selenium] " + msg));

                // Text is passed as an empty string when null; wantText below decides whether text
                // was actually expected.
                var (textSent, mediaSent) = await sender.SendAsync(
                    request.Phone,
                    request.Text ?? "",
                    request.MediaPath,
                    maxAttempts: 3
                ).ConfigureAwait(false);

                bool wantText = !string.IsNullOrEmpty(request.Text);
                bool wantMedia = !string.IsNullOrEmpty(request.MediaPath);

                // A part that was requested but not sent is permanent; a part that was not
                // requested is ignored whatever its flag.
                if ((wantText && !textSent) || (wantMedia && !mediaSent))
                    return SendOutcome.PermanentFailure(
                        "Selenium send: text=" + textSent + " media=" + mediaSent);

                // المحرك الحالي ما بيرجعش wamid (DOM only) — ProviderMessageId يفضل فاضي
                return SendOutcome.Ok();
            }
            catch (Exception ex)
            {
                // أي استثناء هنا مش معروف معاه إذا الرسالة اتبعتت ولا لأ ⇒ Indeterminate
                return SendOutcome.Indeterminate("Selenium threw: " + ex.Message);
            }
        }

        public Task<bool> IsHealthyAsync(CancellationToken ct)
        {
            // فحص read-only لحالة الجلسة الحالية
            bool healthy = WhatsAppSessionManager.IsConnected && WhatsAppSessionManager.Driver != null;
            return Task.FromResult(healthy);
        }
    }
}
