using System.Threading;
using System.Threading.Tasks;

namespace QuateFen.WhatsAppSender.Transport
{
    /// <summary>
    /// نتيجة محاولة إرسال واحدة عبر أي Transport. الفصل بين النتائج (مش bool بس)
    /// هو اللي بيخلينا نميز "الـtransport مش متاح" من "الرسالة نفسها فاشلة"
    /// عشان الراوتر يقرر فوراً إذا ينتقل للتاني ولا لأ.
    /// </summary>
    public sealed class SendOutcome
    {
        /// <summary>
        /// Only TransientFailure lets the router move on to the next transport; Indeterminate stops
        /// it because the message may already have gone out.
        /// </summary>
        public SendStatus Status { get; private set; }

        public string ProviderMessageId { get; private set; }   // wamid أو مرجع المزوّد
        public string Error { get; private set; }

        // كود HTTP الخام للتشخيص/الواجهة — مش قرار routing. لـSelenium بيفضل null.
        public int? HttpStatus { get; private set; }

        public bool IsSuccess => Status == SendStatus.Ok;

        public static SendOutcome Ok(string providerMessageId = null)
        {
            return new SendOutcome { Status = SendStatus.Ok, ProviderMessageId = providerMessageId };
        }

        public static SendOutcome PermanentFailure(string error)
        {
            return new SendOutcome { Status = SendStatus.PermanentFailure, Error = error };
        }

        public static SendOutcome TransientFailure(string error, int? httpStatus = null)
        {
            return new SendOutcome { Status = SendStatus.TransientFailure, Error = error, HttpStatus = httpStatus };
        }

        public static SendOutcome Indeterminate(string error, int? httpStatus = null)
        {
            return new SendOutcome { Status = SendStatus.Indeterminate, Error = error, HttpStatus = httpStatus };
        }
    }

    /// <summary>
    /// قدرات الوسيلة دي: دعم الميديا، دعم الصوت، وأقصى حجم للميديا.
    /// </summary>
    public sealed class TransportCapabilities
    {
        public bool SupportsMedia { get; set; } = true;
        public bool SupportsVoice { get; set; } = true;

        // الحد الأعلى للميديا اللي الـtransport يقدر يتعامل معاه — null = لا يوجد حد مسجل للوسيلة
        public long? MaxMediaBytes { get; set; }
    }

    /// <summary>
    /// Transport = وسيلة إرسال فقط: عارف يعمل SendAsync وIsHealthyAsync
    /// وName، ومش أكتر من كده — مفيهاش شاشة ولا خطة إرسال.
    /// ده الفصل اللي يخلي Selenium والـVPS مجرد وسائل متاحة لنفس الراوتر.
    /// </summary>
    public interface IWhatsAppTransport
    {
        string Name { get; }   // مثلاً "selenium", "vps" — للظهور في الواجهة/اللوج
        TransportCapabilities Capabilities { get; }

        // request بيحمل بيانات الإرسال (رقم + نص + ميديا)
        Task<SendOutcome> SendAsync(QuateFen.Windows.SendRequest request, CancellationToken ct);

        // هل الوسيلة متاحة فعلاً دلوقتي
        Task<bool> IsHealthyAsync(CancellationToken ct);
    }
}
