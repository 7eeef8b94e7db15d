using System;
using System.Threading;
using QuateFen.Helper;

namespace QuateFen.WhatsAppSender.Transport
{
    /// <summary>
    /// بيسجل الـVPS transport في الراوتر مرة واحدة لو CloudApiClient.IsEnabled
    /// (يعني cloud.cfg فيه إعداد). الراوتر بيناديه قبل أي إرسال.
    /// </summary>
    public static class WhatsAppBootstrap
    {
        private static int _done; // 0 = لسه، 1 = اتسجل (Interlocked عشان الـthreads المتزامنة)

        /// <summary>
        /// لو الـVPS متاح يسجل نفسه في الراوتر.
        /// </summary>
        public static void EnsureVpsTransportRegistered()
        {
            // Runs at most once across threads. The flag is set before the check, so if cloud.cfg
            // is missing or reading it throws, the VPS transport is never registered for the life
            // of the process.
            if (Interlocked.Exchange(ref _done, 1) != 0) return;
            try
            {
                if (CloudApiClient.Instance.IsEnabled) // غير كده مفيش cloud.cfg ⇒ Selenium وحده
                    WhatsAppRouter.Instance.RegisterTransport(new VpsWhatsAppTransport());
            }
            catch (Exception)
            {
                // الفشل في قراءة الإعداد مش مأساة — يفضل Selenium بس
            }
        }
    }
}
