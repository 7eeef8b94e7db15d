using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using QuateFen.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace QuateFen.Helper
{
    /// <summary>
    /// عميل الخادم المركزي لتفعيل الترخيص — بروتوكول ربط السيريال.
    /// بيستخدم System.Net.HttpWebRequest.
    /// فشل النقل بيرجع نتيجة Transport=false (مش بيرمي استثناء) — وده اللي بيميّز الفشل عن "السيريال مش موجود".
    /// </summary>
    public static class CentralLicenseClient
    {
        /// <summary>العنوان الافتراضي ثابت في الكود — مفيش store ولا registry.</summary>
        public const string DefaultBaseUrl = "https://api.torvirel.example";

        /// <summary>
        /// Set only by a test's own call (QuateFen.Tests sees internals), to reach the
        /// always-refusing licence-server stand-in on this machine; no setting changes the address.
        /// </summary>
        internal static string TestBaseUrl;

        // حقول التواريخ اللي ممكن ترجع فاضية من الخادم → نشيل المفتاح عشان ما يكسّرش التحويل.
        private static readonly string[] DateFields = { "UsedDate", "StartDate", "EndDate", "LastUpdate" };

        /// <summary>
        /// Ten seconds, applied to both the connect/response timeout and the read/write timeout of
        /// every request.
        /// </summary>
        private const int TimeoutMs = 10000;

        /// <summary>نتيجة lookup: نجحت (ولو فاضية) ولا تعذر النقل.</summary>
        public sealed class SerialLookup
        {
            /// <summary>true = لمسنا الخادم وقرأنا رد مفهوم (found=true/false). false = تعذر النقل أو الرد غير مفهوم.</summary>
            public bool Transport { get; set; }
            public bool Found { get; set; }
            public string Key { get; set; }
            public Serial Serial { get; set; }
        }

        /// <summary>نتيجة bind: حتى التاج المانع بيرجع 200 — ok=false + rejected[]. النجاح فقط لما الخادم يقول ok=true ومن غير رفض.</summary>
        public sealed class BindResult
        {
            public bool Transport { get; set; }
            public bool Ok { get; set; }
            public string[] Rejected { get; set; }
        }

        /// <summary>بيجيب السطر بتاع السيريال من الخادم.</summary>
        public static SerialLookup Lookup(string serialCode, string deviceId, string platform = "desktop")
        {
            // Defaults leave Transport false, so a blank serial reads as a transport failure,
            // never as "not found".
            var result = new SerialLookup();
            if (string.IsNullOrWhiteSpace(serialCode))
                return result;

            var raw = Post("license/serial", new
            {
                code = serialCode.Trim(),
                deviceIdHash = deviceId ?? string.Empty,
                platform,
                appVersion = AppVersionSafe(),
            });

            // null = تعذر النقل (شبكة/مهلة/5xx/رد مش JSON) — المستدعي بيكمّل من المخزون المحلي المجمّد بدل ما يفشل قفل.
            if (raw == null)
                return result;

            try
            {
                var obj = JObject.Parse(raw);
                var foundTok = obj["found"];
                // حارس على شكل الرد: رد ناقص/مكسور لازم يُعتبر "فشل نقل" مش "ما فيش السيريال".
                // لو مفيش found من جهة خادم فعلاً = رد مش مفهوم.
                var timeTok = obj["serverTimeUtc"];
                // A reply counts as coming from the licence server only when serverTimeUtc is
                // present as a date or a non-blank string; without it even a well-formed found
                // flag is ignored.
                var hasHallmark = timeTok != null
                    && (timeTok.Type == JTokenType.Date
                        || (timeTok.Type == JTokenType.String && !string.IsNullOrWhiteSpace((string)timeTok)));
                // The found flag must be a real JSON boolean; a string "true" or a number fails
                // this check and is treated as a transport failure.
                if (!(foundTok is JValue fv && fv.Type == JTokenType.Boolean && hasHallmark))
                {
                    LocalAudit("Lookup", "رد غير مفهوم من خادم الترخيص — اعتُبر فشل نقل (مهلة سماح)");
                    return result; // transport stays false
                }

                result.Transport = true;
                result.Found = (bool)foundTok;
                if (!result.Found)
                    return result; // السيريال مش موجود على الخادم

                // Key falls back to an empty string when absent; only the record decides whether
                // the lookup counts.
                result.Key = (string)obj["key"] ?? string.Empty;
                var recObj = obj["record"] as JObject;
                if (recObj == null)
                {
                    // found=true without a record object cannot be acted on, so Transport is
                    // cleared to keep the caller on its local data.
                    result.Transport = false;
                    return result;
                }

                // Empty date strings are removed first because converting "" or null into the
                // DateTime fields of Serial throws.
                NormalizeEmptyDates(recObj);
                result.Serial = recObj.ToObject<Serial>();
                if (result.Serial == null)
                {
                    result.Transport = false;
                    return result;
                }

                // حارس على سلامة السجل: سجل ناقص الكود/التواريخ مايحكمش "مش موجود" ولا يجمد —
                // اعتبره فشل نقل فيكمّل من المخزون المحلي بدل ما يجمّد على سجل مكسور.
                if (string.IsNullOrWhiteSpace(result.Serial.Code_2026) || result.Serial.EndDate == default(DateTime))
                {
                    // A missing EndDate deserialises to default(DateTime), which is why that value
                    // is checked alongside the code.
                    LocalAudit("Lookup", "سجل السيريال ناقص حقول أساسية — اعتُبر فشل نقل (مهلة سماح)");
                    result.Transport = false;
                    // Serial is cleared so a caller that checks Serial instead of Transport never
                    // sees the broken record.
                    result.Serial = null;
                    return result;
                }
                return result;
            }
            catch (Exception ex)
            {
                LocalAudit("Lookup", "تعذّر تفسير رد الخادم: " + ex.Message);
                // A fresh result is returned so no partial Found or Key state set before the
                // exception leaks out.
                return new SerialLookup(); // رد مش JSON = فشل نقل
            }
        }

        /// <summary>بيكتب الحقول المطلوبة على السيريال في الخادم.</summary>
        public static BindResult Bind(string serialCode, IDictionary<string, object> fields)
        {
            // Rejected starts as an empty array so callers can read Length without a null check on
            // every path.
            var result = new BindResult { Rejected = new string[0] };
            if (string.IsNullOrWhiteSpace(serialCode) || fields == null || fields.Count == 0)
                return result; // فشل نقل

            var raw = Post("license/bind", new { code = serialCode.Trim(), fields });
            if (raw == null)
                return result; // transport false → فشل نقل، مش رفض ملزم

            try
            {
                var obj = JObject.Parse(raw);
                // حارس شكل: لمسنا endpoint غلط/HTML/رد فاضي = فشل نقل، مش "الخادم اختار يرمي".
                var looksLikeServerReply = obj["serverTimeUtc"] != null || obj["ok"] != null || obj["rejected"] != null;
                if (!looksLikeServerReply)
                {
                    LocalAudit("Bind", "رد غير مفهوم — اعتُبر فشل نقل");
                    return result; // transport false = فشل نقل
                }
                result.Transport = true;

                var rejTok = obj["rejected"] as JArray;
                if (rejTok != null)
                {
                    var rej = new List<string>();
                    foreach (var r in rejTok)
                        rej.Add((string)r);
                    result.Rejected = rej.ToArray();
                    if (rej.Count > 0)
                        LocalAudit("Bind", "الخادم رفض كتابة الحقول: " + string.Join(", ", result.Rejected));
                }

                // حارس strict: مش بس غياب الـ rejected يعني النجاح — لازم يكون فيه أثر كتابة حقيقي.
                var okTok = obj["ok"];
                bool hasRejections = result.Rejected.Length > 0;
                if (okTok != null)
                    result.Ok = (okTok.Type == JTokenType.Boolean && (bool)okTok) && !hasRejections;
                else if (rejTok != null)
                    result.Ok = !hasRejections; // array rejected فاضية = اتكتبت
                else
                {
                    // Neither ok nor rejected (only serverTimeUtc) means Transport is true but Ok
                    // is false, so the caller sees a refusal, not a network problem.
                    result.Ok = false;
                    LocalAudit("Bind", "رد ما فيهوش ok ولا rejected — اعتُبر فشل كتابة (اتجاه آمن)");
                }
                return result;
            }
            catch (Exception ex)
            {
                LocalAudit("Bind", "تعذّر تفسير رد الربط: " + ex.Message);
                return new BindResult { Rejected = new string[0] };
            }
        }

        // ---------------------------------------------------------------
        // HTTP + تسجيل
        // ---------------------------------------------------------------
        private static string Post(string path, object payload)
        {
            // The base URL is a constant, so the https check below can only fail if the constant
            // is changed.
            var baseUrl = DefaultBaseUrl;
            // حارس: رابط مش https = نرفضه من عندنا.
            if (!baseUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                LocalAudit("Post", "رابط غير مسموح (لازم https): " + baseUrl);
                return null;
            }
            if (TestBaseUrl != null) baseUrl = TestBaseUrl;

            try
            {
                // Older .NET Framework defaults may not offer TLS 1.2; the OR keeps protocols
                // already enabled. Failure here is ignored and the request proceeds with whatever
                // is set.
                try { System.Net.ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12; }
                catch (Exception) { }

                var url = baseUrl + "/v1/" + path;
                var req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "POST";
                req.ContentType = "application/json";
                req.Accept = "application/json";
                req.Timeout = TimeoutMs;
                req.ReadWriteTimeout = TimeoutMs;
                // No keep-alive: each call opens and closes its own connection.
                req.KeepAlive = false;
                req.UserAgent = "QuateFen-Desktop/" + AppVersionSafe();

                // ContentLength must be set before GetRequestStream, so the body is serialised to
                // bytes first.
                var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(payload));
                req.ContentLength = bytes.Length;
                using (var stream = req.GetRequestStream())
                    stream.Write(bytes, 0, bytes.Length);

                using (var resp = (HttpWebResponse)req.GetResponse())
                using (var reader = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                {
                    var text = reader.ReadToEnd();
                    var status = (int)resp.StatusCode;
                    // Only 2xx bodies are handed back; HttpWebResponse normally throws for
                    // 4xx/5xx, so this branch mostly catches odd status codes.
                    if (status >= 200 && status < 300)
                        return text;
                    LocalAudit("Post", path + " رجع " + status);
                    return null; // 4xx/5xx = فشل نقل من وجهة نظر المستدعي
                }
            }
            catch (WebException wex)
            {
                // 401/403/5xx/مهلة/DNS — كلها = فشل نقل. نسجل بس عشان تنعرف المشكلة لما تحصل.
                int http = 0;
                // Timeouts and DNS failures carry no response, leaving http at 0 so no HTTP code
                // is logged.
                try { http = wex.Response is HttpWebResponse ? (int)((HttpWebResponse)wex.Response).StatusCode : 0; } catch { /* ignore */ }
                LocalAudit("Post", path + " فشل: " + wex.Status + (http > 0 ? " / HTTP " + http : ""));
                return null;
            }
            catch (Exception ex)
            {
                LocalAudit("Post", path + " استثناء: " + ex.Message);
                return null;
            }
        }

        /// <summary>بيشيل قيم التواريخ الفاضية (null أو نص فاضي) عشان التحويل مايكسّرش.</summary>
        private static void NormalizeEmptyDates(JObject rec)
        {
            if (rec == null) return;
            foreach (var name in DateFields)
            {
                var tok = rec[name];
                // Only blank strings and JSON nulls are removed; a malformed non-empty date is
                // left and will make ToObject throw.
                if (tok != null && (tok.Type == JTokenType.Null || (tok.Type == JTokenType.String && string.IsNullOrWhiteSpace((string)tok))))
                    rec.Remove(name);
            }
        }

        /// <summary>
        /// An empty version string is sent if reflection fails, so the request never fails on
        /// version lookup.
        /// </summary>
        private static string AppVersionSafe() { try { return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(); } catch { return ""; } }

        private static void LocalAudit(string source, string message)
        {
            try
            {
                var dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs");
                Directory.CreateDirectory(dir);
                // Local time, not UTC, is used for log lines; all audit writes from this class
                // append to the same license.log.
                var line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  [" + source + "] " + message + Environment.NewLine;
                File.AppendAllText(Path.Combine(dir, "license.log"), line, Encoding.UTF8);
            }
            catch (Exception) { /* best-effort */ }
        }
    }
}
