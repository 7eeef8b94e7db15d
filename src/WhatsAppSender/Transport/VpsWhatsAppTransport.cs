/*
 * Sends one SendRequest to a remote endpoint through CloudApiClient and turns the reply or failure
 * into a SendOutcome the router can act on. SendAsync first checks that the client is enabled and
 * that any media file exists and fits the size cap. It then builds a JSON body, posts it and hands
 * the result to Classify. Exceptions are mapped by type: a timeout that the caller did not request
 * becomes Indeterminate, network and invalid-operation errors become TransientFailure, and
 * cancellation by the caller propagates. Three other methods read the same endpoint family and
 * return raw JSON strings: a health probe, message polling and status (optionally with a QR
 * image).
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using QuateFen.Helper;
using QuateFen.Windows;
using Newtonsoft.Json.Linq;

namespace QuateFen.WhatsAppSender.Transport
{
    /// <summary>
    /// الـVPS كوسيلة إرسال — نفس عقد SeleniumWhatsAppTransport بالظبط (مجرد وسيلة).
    /// بينادي CloudApiClient.PostJsonRawAsync اللي بيقرا الإعداد من cloud.cfg.
    ///
    /// الميديا بتتبعت base64 داخل نفس الطلب بسقف 8 MB؛ لو الملف عدّى السقف
    /// بيرجع TransientFailure ⇒ الراوتر يقع على Selenium.
    ///
    /// قواعد التصنيف:
    ///  * 401/403/413 ⇒ TransientFailure (الراوتر يجرّب الوسيلة اللي بعدها).
    ///  * 422/429 ⇒ PermanentFailure.
    ///  * أي كود تاني ⇒ Indeterminate.
    ///  * انتهاء المهلة ⇒ Indeterminate (الطلب ممكن يكون اتنفّذ).
    ///  * انقطاع الشبكة ⇒ TransientFailure.
    /// </summary>
    public sealed class VpsWhatsAppTransport : IWhatsAppTransport
    {
        public string Name => "vps";

        /// <summary>
        /// 8 × 1024 × 1024 = 8,388,608 bytes; it is both the advertised capability and the check
        /// applied before reading the file.
        /// </summary>
        private const long MaxMediaBytes = 8L * 1024 * 1024;

        public TransportCapabilities Capabilities { get; } = new TransportCapabilities
        {
            SupportsMedia = true,
            SupportsVoice = true,
            MaxMediaBytes = MaxMediaBytes,
        };

        public async Task<SendOutcome> SendAsync(SendRequest request, CancellationToken ct)
        {
            // A null request cannot be sent by any transport, so it is Permanent and the router
            // stops.
            if (request == null) return SendOutcome.PermanentFailure("طلب فارغ");

            // مفيش إعداد ⇒ Transient عشان الراوتر يقع على Selenium
            if (!CloudApiClient.Instance.IsEnabled)
                return SendOutcome.TransientFailure("الـVPS غير مُعد (بلا cloud.cfg) — يترجع لـSelenium");

            // Media is decided only by a non-empty MediaPath; a text-only request skips the file
            // checks.
            bool hasMedia = !string.IsNullOrEmpty(request.MediaPath);

            if (hasMedia)
            {
                FileInfo fi;
                // FileInfo throws on malformed paths; that and a missing file are Permanent, so
                // the router does not try another transport.
                try { fi = new FileInfo(request.MediaPath); }
                catch (Exception ex) { return SendOutcome.PermanentFailure("مسار ميديا غير صالح: " + ex.Message); }

                if (!fi.Exists) return SendOutcome.PermanentFailure("ملف الميديا غير موجود: " + request.MediaPath);
                // A 9 MB file gives TransientFailure, so the router moves on to the next
                // transport. The message shows MaxMediaBytes/1024/1024 = 8.
                if (fi.Length > MaxMediaBytes)
                    return SendOutcome.TransientFailure("الميديا أكبر من حد الـVPS ("+ (MaxMediaBytes/1024/1024) +" MB) — تترجع لـSelenium");
            }

            string requestJson;
            // BuildRequestJson reads the whole media file, so read errors surface here as
            // PermanentFailure before anything is posted.
            try { requestJson = BuildRequestJson(request, hasMedia); }
            catch (Exception ex) { return SendOutcome.PermanentFailure("فشل تجهيز الطلب: " + ex.Message); }

            try
            {
                var result = await CloudApiClient.Instance.PostJsonRawAsync("/api/msgwa/send", requestJson, ct)
                                                           .ConfigureAwait(false);
                // A completed HTTP exchange, successful or not, is judged only by Classify.
                return Classify(result);
            }
            catch (OperationCanceledException) when (!ct.IsCancellationRequested)
            {
                // The when filter lets cancellation from the caller's own token escape; any other
                // OperationCanceledException is read as a timeout, and the send may still have
                // happened.
                return SendOutcome.Indeterminate("VPS: انتهت المهلة (timeout)");
            }
            catch (System.Net.Http.HttpRequestException net)
            {
                // انقطعت الشبكة قبل الرد ⇒ Transient
                return SendOutcome.TransientFailure("VPS: تعذّر الاتصال — " + net.Message);
            }
            catch (InvalidOperationException ex)
            {
                // InvalidOperationException from the client is treated like a connection problem,
                // so the router falls back.
                return SendOutcome.TransientFailure("VPS: " + ex.Message);
            }
        }

        public async Task<bool> IsHealthyAsync(CancellationToken ct)
        {
            // Fetches at most one message since id 0; any non-null body counts as healthy, and any
            // exception counts as unhealthy.
            if (!CloudApiClient.Instance.IsEnabled) return false;
            try
            {
                string stats = await CloudApiClient.Instance.GetAsync("/api/msgwa/messages?since=0&limit=1", ct)
                                                              .ConfigureAwait(false);
                return stats != null; // قراءة ناجحة = الإعداد نفسه سليم
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// قراءة الرسائل الجديدة من الـVPS بعد sinceId.
        /// </summary>
        public async Task<string> GetMessagesAsync(int sinceId, CancellationToken ct)
        {
            // Unlike SendAsync, the polling and status calls throw when the client is disabled
            // instead of returning an outcome.
            if (!CloudApiClient.Instance.IsEnabled) throw new InvalidOperationException("CloudApiClient غير مُفعّل — راجع cloud.cfg");
            return await CloudApiClient.Instance.GetAsync($"/api/msgwa/messages?since={sinceId}", ct)
                                                .ConfigureAwait(false);
        }

        /// <summary>
        /// حالة الـsession على الـVPS، ومعها صورة الـQR لو includeQr.
        /// </summary>
        public async Task<string> GetStatusAsync(bool includeQr, CancellationToken ct)
        {
            if (!CloudApiClient.Instance.IsEnabled) throw new InvalidOperationException("CloudApiClient غير مُفعّل — راجع cloud.cfg");
            string path = includeQr ? "/api/msgwa/status?qr=1" : "/api/msgwa/status";
            return await CloudApiClient.Instance.GetAsync(path, ct).ConfigureAwait(false);
        }

        #region Request + response helpers

        private static string BuildRequestJson(SendRequest request, bool hasMedia)
        {
            // request.Id travels as client_op_id; Classify reads a "failed" status in a success
            // reply as an earlier attempt under this id.
            var body = new JObject
            {
                ["client_op_id"] = request.Id.ToString(),
                ["phone"] = request.Phone ?? "",
            };

            // Text goes in "body"; with media the text only becomes "caption", and only when it is
            // non-empty.
            if (!hasMedia)
            {
                body["type"] = "text";
                body["body"] = request.Text ?? "";
            }
            else
            {
                // Base64 grows data by about 4/3, so an 8,388,608-byte file becomes 11,184,812
                // characters in the body.
                byte[] bytes = File.ReadAllBytes(request.MediaPath);

                body["type"] = "media";
                body["media_base64"] = Convert.ToBase64String(bytes);
                body["mimetype"] = GuessMimeType(request.MediaPath);
                if (!string.IsNullOrEmpty(request.Text)) body["caption"] = request.Text;
            }

            // Serialized without indentation to keep the body small.
            return body.ToString(Newtonsoft.Json.Formatting.None);
        }

        private static string GuessMimeType(string path)
        {
            // The extension is lowercased first, so "Photo.JPG" maps to image/jpeg; a missing or
            // unlisted extension gives application/octet-stream.
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".jpg": case ".jpeg": return "image/jpeg";
                case ".png": return "image/png";
                case ".gif": return "image/gif";
                case ".webp": return "image/webp";
                case ".mp4": return "video/mp4";
                case ".3gp": return "video/3gpp";
                case ".mp3": return "audio/mpeg";
                case ".ogg": case ".opus": return "audio/ogg";
                case ".pdf": return "application/pdf";
                default: return "application/octet-stream";
            }
        }

        /// <summary>
        /// الرد الناجح ⇒ Ok مع wamid من البيانات (إلا لو status = failed ⇒ Permanent).
        /// غير كده حسب كود الحالة: 401/403/413 ⇒ Transient، 422/429 ⇒ Permanent،
        /// الباقي ⇒ Indeterminate.
        /// </summary>
        private static SendOutcome Classify(CloudApiResult result)
        {
            if (result.IsSuccess)
            {
                JObject data = null;
                // An unparsable body or a missing "data" object is ignored, which leaves data null
                // and the send reported Ok with no wamid.
                try { data = JObject.Parse(result.Body)["data"] as JObject; } catch (Exception) { }

                string status = data?["status"]?.ToString();
                string wamid = data?["wamid"]?.ToString();

                // Compared case-insensitively; the server's error text is included when present.
                if (string.Equals(status, "failed", StringComparison.OrdinalIgnoreCase))
                    return SendOutcome.PermanentFailure("VPS: محاولة سابقة بنفس client_op_id فشلت (" + ((data?["error"] != null) ? data["error"]?.ToString() : "بلا تفاصيل") + ")");

                return SendOutcome.Ok(wamid);
            }

            string msg = ExtractErrorMessage(result.Body);

            // For example, 429 is Permanent so the router stops, and 500 is Indeterminate and
            // keeps its code. Only the Transient and Indeterminate outcomes record HttpStatus.
            switch (result.StatusCode)
            {
                case 401:
                case 403:
                case 413:
                    return SendOutcome.TransientFailure(msg, result.StatusCode);
                case 422:
                case 429:
                    return SendOutcome.PermanentFailure(msg);
                default:
                    return SendOutcome.Indeterminate(msg, result.StatusCode);
            }
        }

        private static string ExtractErrorMessage(string body)
        {
            // Prefers error.message from a JSON body; otherwise the raw body is used, cut to 200
            // characters plus "…" (a 350-character HTML page keeps its first 200).
            if (string.IsNullOrEmpty(body)) return "(بلا جسم رد)";
            try
            {
                var msg = JObject.Parse(body)["error"]?["message"]?.ToString();
                if (!string.IsNullOrEmpty(msg)) return msg;
            }
            catch (Exception) { }
            return body.Length > 200 ? body.Substring(0, 200) + "…" : body;
        }

        #endregion
    }
}
