using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Windows;
using QuateFen.Model;

namespace QuateFen.Helper
{
    public class SerialHandler
    {
        public SerialHandler()
        {
        }
        
        [Obsolete("إضافة السيريالات بقت من لوحة الإدارة على السيرفر — مفيش مسار كتابة إداري في نسخة العميل.", error: true)]
        public static void AddNewSerial(Serial serial)
        {
            throw new NotSupportedException("AddNewSerial: استخدم لوحة تراخيص هوستنجر.");
        }

        /// <summary>
        /// بيجيب بيانات الترخيص من لوحة الترخيص على السيرفر؛ لو مفيش ترخيص أو حصل عطل بيرجع null.
        /// </summary>
        public static Serial GetSerial(string code, string deviceId = null)
        {
            try
            {
                // An empty device id is sent when none is given. Serial.path is updated only on a
                // successful lookup.
                var res = CentralLicenseClient.Lookup(code, deviceId ?? string.Empty, "desktop");
                if (res.Transport && res.Found && res.Serial != null)
                {
                    Serial.path = res.Key ?? string.Empty;
                    return res.Serial;
                }
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// توافق رجعي — true يعني Valid فقط. استخدم CheckSerialState الجديد عشان تفرّق ما بين ترخيص مرفوض وعطل شبكة/سيرفر.
        /// </summary>
        [Obsolete("استخدم CheckSerialState — دي بتحوّل Unknown لرفض وبتقفل الكاشير على أي عطل شبكة.", error: true)]
        public static bool CheckSerial(string deviceId, string code)
        {
            return CheckSerialState(deviceId, code) == SerialCheckState.Valid;
        }

        /// <summary>
        /// نتيجة التحقق من الترخيص مع التفرقة بين:
        ///  - Valid   : الترخيص متحقق والوقت صحيح وليس محظور.
        ///  - Invalid : تم الاستجابة والترخيص مرفوض (مش متجود، وقت خطأ، منتهي، أو محظور).
        ///  - Unknown : عطل مؤقت (الإنترنت مقطوع، السيرفر مش مستجيب، استجابة غير صالحة). ده لا يعتبر رفض.
        /// ده بيخلينا نقدر نقفل الترخيص على Invalid بس، ونسمح بالاستمرار لما يكون Unknown (إنترنت ضعيف مااقفلش البيزنس).
        /// </summary>
        public static SerialCheckState CheckSerialState(string deviceId, string code)
        {
            DateTime _dummy;
            return CheckSerialState(deviceId, code, out _dummy);
        }

        /// <summary>
        /// نسخة تسلّم نهاية الترخيص مع النتيجة (لما Valid). استخدمها لما عايز تعرض "متبقي X يوم".
        /// </summary>
        public static SerialCheckState CheckSerialState(string deviceId, string code, out DateTime licenceEnd)
        {
            licenceEnd = default(DateTime);

            // Missing input is reported as Unknown, not Invalid, so callers that lock only on
            // Invalid will not lock the till for it.
            if (string.IsNullOrWhiteSpace(deviceId) || string.IsNullOrWhiteSpace(code))
                return SerialCheckState.Unknown;

            try
            {
                var res = CentralLicenseClient.Lookup(code, deviceId, "desktop");
                // A transport failure means the service could not be reached and is reported as
                // Unknown; a reply with no record is a definite Invalid.
                if (!res.Transport) return SerialCheckState.Unknown;
                if (!res.Found || res.Serial == null) return SerialCheckState.Invalid;
                return EvaluateRecord(res.Serial, deviceId, code, out licenceEnd);
            }
            catch (Exception) { return SerialCheckState.Unknown; }
        }

        /// <summary>التحقق من سجل السيريال: الجهاز والكود وتاريخ الانتهاء والحظر.</summary>
        private static SerialCheckState EvaluateRecord(Serial rec, string deviceId, string code, out DateTime licenceEnd)
        {
            licenceEnd = default(DateTime);
            try
            {
                if (rec == null)
                    return SerialCheckState.Unknown;

                // Device id and code must both match exactly, and the end date must be later than
                // the local clock; otherwise the result is Invalid.
                if (deviceId == rec.DeviceId && code == rec.Code_2026 && rec.EndDate > DateTime.Now)
                {
                    var t = rec.Type;
                    // Both banned-type spellings are rejected even when the licence is otherwise
                    // current.
                    if (t == "حظر (Banned)" || t == "حظر")
                        return SerialCheckState.Invalid;
                    // licenceEnd is set only on Valid; in every other case it stays
                    // default(DateTime).
                    licenceEnd = rec.EndDate;
                    return SerialCheckState.Valid;
                }

                return SerialCheckState.Invalid;
            }
            catch (Exception) { return SerialCheckState.Unknown; }
        }

        /// <summary>تسجيل الربط أو تحديث البصمة/السيريال عبر لوحة الترخيص على هوستنجر.</summary>
        public static Serial UpdateSerial(string path, Serial serial)
        {
            try
            {
                // A code is required because the bind request is keyed on it. Null text fields are
                // sent as empty strings.
                if (serial == null || string.IsNullOrWhiteSpace(serial.Code_2026))
                    return null;

                var fields = new Dictionary<string, object>
                {
                    { "DeviceId", serial.DeviceId ?? string.Empty },
                    { "DeviceId_New", serial.DeviceId_New ?? string.Empty },
                    { "Serial1", serial.Serial1 ?? string.Empty },
                    { "Serial2", serial.Serial2 ?? string.Empty },
                    { "Serial3", serial.Serial3 ?? string.Empty },
                    { "UsedDate", serial.UsedDate },
                    { "versionString", serial.versionString ?? string.Empty }
                };

                var res = CentralLicenseClient.Bind(serial.Code_2026, fields);
                if (!res.Transport) return null;
                // Returns the same object that was passed in when the service confirms the bind;
                // any failure or refusal returns null.
                return res.Ok ? serial : null;
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// ثلاث حالات بدل ثنائية Valid/Invalid — ده تحسين مهم لحماية الـ UX من عمليات شبكة فاشلة مؤقتاً.
        /// </summary>
        public enum SerialCheckState
        {
            Valid = 0,
            Invalid = 1,
            Unknown = 2
        }
    }
}
