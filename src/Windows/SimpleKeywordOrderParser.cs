using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace QuateFen.Windows
{
    /// <summary>
    /// Arabic-friendly heuristic parser. No external NLP — deterministic, offline,
    /// and quick enough for the websocket pump path.
    ///
    /// Confidence scoring lets the UI flag low-confidence orders for human review
    /// instead of silently dropping them.
    /// </summary>
    public class SimpleKeywordOrderParser : IOrderParser
    {
        // Keywords that strongly indicate a customer is placing an order.
        private static readonly string[] OrderKeywords =
            { "طلب", "اطلب", "عاوز", "عايز", "اوردر", "order", "want", "ordering", "delivery" };

        // Address label followed by the rest of the line.
        private static readonly Regex AddressLine =
            new Regex(@"(?:العنوان|عنوان|address)\s*[:：]?\s*(.+)",
                      RegexOptions.Compiled | RegexOptions.IgnoreCase);

        // First contiguous run of 10-13 digits.
        private static readonly Regex PhoneRun =
            new Regex(@"\d{10,13}", RegexOptions.Compiled);

        // Quantity prefix: "2x pizza", "1 صابلاك", or postfix "pizza x2".
        // [^\d×xX] forces the leading char to be a letter/space/punct, and (?![.\-]\d) keeps
        // the rest of a number ("4.0", "010-1234") from becoming the name, so digit-only
        // lines can never be captured as a parsed item.
        private static readonly Regex ItemLine =
            new Regex(@"^\s*(?:(?<qty1>\d+(?:\.\d+)?)\s*(?:[xX×]\s*)?(?<name1>(?![.\-]\d)[^\d×xX].*?)\s*$|(?<name2>.+?)\s*[xX×]\s*(?<qty2>\d+(?:\.\d+)?)\s*$)",
                      RegexOptions.Compiled);

        private readonly IEnumerable<QuateFen.Model.TheMenu> _menus;

        public SimpleKeywordOrderParser(IEnumerable<QuateFen.Model.TheMenu> menus = null)
        {
            _menus = menus;
        }

        public WhatsAppOrder TryParse(string rawMessage, string chatId, string chatName)
        {
            if (string.IsNullOrWhiteSpace(rawMessage)) return null;
            // Digits are normalized before any matching so the phone, quantity and item regexes
            // all see ASCII digits.
            rawMessage = NormalizeArabicDigits(rawMessage);
            var lower = rawMessage.ToLowerInvariant();

            // Must carry at least one order keyword.
            bool hasKeyword = false;
            // Matching is by substring, so "want" also hits inside longer words; any single
            // keyword passes the gate.
            for (int i = 0; i < OrderKeywords.Length; i++)
                if (lower.IndexOf(OrderKeywords[i], StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    hasKeyword = true;
                    break;
                }
            if (!hasKeyword) return null;

            var order = new WhatsAppOrder
            {
                ChatId = chatId,
                CustomerName = chatName ?? "",
                RawMessage = rawMessage,
                ReceivedAtUtc = DateTime.UtcNow,
                Source = WhatsAppModeSelector.Current,
                Status = WhatsAppOrderStatus.Pending,
                Items = new System.Collections.Generic.List<WhatsAppOrderItem>(),
            };

            // Score components (out of 100)
            int score = 0;

            // ------- Address -------
            var addrM = AddressLine.Match(rawMessage);
            if (addrM.Success)
            {
                order.Address = addrM.Groups[1].Value.Trim();
                score += 20;
            }

            // ------- Phone (match first contiguous digit-run, validate length) -------
            var phoneM = PhoneRun.Match(rawMessage);
            // A phone number found in the body scores points; one taken only from the chat id does
            // not.
            if (phoneM.Success) { order.PhoneNumber = NormalizePhone(phoneM.Value); score += 10; }
            else if (!string.IsNullOrEmpty(chatId))
            {
                var chatPhone = PhoneRun.Match(chatId);
                if (chatPhone.Success) order.PhoneNumber = NormalizePhone(chatPhone.Value);
            }

            // ------- Items -------
            var lines = rawMessage.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var raw in lines)
            {
                var ln = raw.Trim();
                // Overlong lines are skipped so a pasted paragraph is not read as one item.
                if (ln.Length == 0 || ln.Length > 200) continue;
                // Address lines are excluded so they are not parsed as items.
                if (ln.StartsWith("العنوان", StringComparison.OrdinalIgnoreCase)) continue;
                if (ln.StartsWith("address", StringComparison.OrdinalIgnoreCase)) continue;
                if (LineLooksLikeGreeting(ln)) continue;

                var m = ItemLine.Match(ln);
                if (!m.Success) continue;

                decimal qty = 1;
                string name = "";
                if (m.Groups["qty1"].Success)
                {
                    // A failed parse leaves qty at 0, which the qty <= 0 check below rejects.
                    decimal.TryParse(m.Groups["qty1"].Value, out qty);
                    name = m.Groups["name1"].Value.Trim();
                }
                else if (m.Groups["qty2"].Success)
                {
                    decimal.TryParse(m.Groups["qty2"].Value, out qty);
                    name = m.Groups["name2"].Value.Trim();
                }

                if (qty <= 0) continue;
                // Single-character names are treated as noise.
                if (name.Length < 2) continue;

                var it = new WhatsAppOrderItem
                {
                    RawText = name,
                    DisplayName = name,
                    Quantity = qty,
                };

                if (_menus != null)
                {
                    var matched = MatchMenu(name);
                    if (matched != null)
                    {
                        it.MenuId = matched.ID;
                        it.DisplayName = matched.Name;
                        it.UnitPrice = matched.Price;
                        // Example: address 20 + phone 10 + items 30 + four menu matches at 5 gives
                        // 80; more matches are capped at 100 below.
                        score += 5;
                    }
                }

                order.Items.Add(it);
            }

            if (order.Items.Count > 0) score += 30;
            if (score > 100) score = 100;
            order.ParserConfidence = score;

            // Drop obviously empty messages (customized bad hit).
            if (order.Items.Count == 0 && string.IsNullOrWhiteSpace(order.Address))
                return null;

            return order;
        }

        private QuateFen.Model.TheMenu MatchMenu(string text)
        {
            if (_menus == null || string.IsNullOrEmpty(text)) return null;

            // Pass 1: EXACT match first. This is critical for PC items with sizes —
            // substring matching would confuse "زي بودل دبل" (32 EGP) with
            // "زي بودل دبل تريبل" (54 EGP). Both contain the other's text.
            string trimmed = text.Trim();
            foreach (var m in _menus)
            {
                if (m == null || string.IsNullOrEmpty(m.Name)) continue;
                if (string.Equals(m.Name.Trim(), trimmed, StringComparison.OrdinalIgnoreCase))
                    return m;
            }

            // Pass 2: substring fallback — first menu item whose name contains the
            // customer's text, or whose name is contained in it.
            if (trimmed.Length < 3) return null;

            // The first hit in menu order wins, so the order of the menu list decides ambiguous
            // matches.
            foreach (var m in _menus)
            {
                if (m == null || string.IsNullOrEmpty(m.Name)) continue;
                var menuName = m.Name.Trim();
                if (menuName.Length < 3) continue;

                if (menuName.IndexOf(trimmed, StringComparison.OrdinalIgnoreCase) >= 0)
                    return m;
                if (trimmed.IndexOf(menuName, StringComparison.OrdinalIgnoreCase) >= 0)
                    return m;
            }

            return null;
        }

        private static bool LineLooksLikeGreeting(string line)
        {
            // Greetings only — do NOT match phone/address labels here; those must flow
            // through AddressLine/PhoneRun regex handlers.
            var lower = line.ToLowerInvariant();
            return lower.Contains("السلام") || lower.Contains("صباح") || lower.Contains("مساء")
                || lower.Contains("hello") || lower.Contains("hi ") || lower == "hi"
                || lower.Contains("شكر") || lower.Contains("thank");
        }

        private static string NormalizePhone(string phone)
        {
            if (string.IsNullOrEmpty(phone)) return phone;
            // Example: "01012345678" becomes "201012345678"; a 10-digit number not starting with
            // 20 is also prefixed with 20.
            var digits = Regex.Replace(phone, @"[^\d]", "");
            // strip local leading zero then add Egypt country code 20
            if (digits.StartsWith("0") && digits.Length == 11) digits = "20" + digits.Substring(1);
            // Any input of 10 or more digits that already starts with 20 is returned as is.
            if (!digits.StartsWith("20") && digits.Length >= 10) digits = "20" + digits;
            return digits;
        }

        // ───── Arabic-Indic & Extended Arabic digits → ASCII 0-9 ─────
        // Customers sometimes type phone numbers / prices / quantities using
        // Arabic-Indic (٠١٢٣٤٥٦٧٨٩) or Extended Arabic-Indic (۰۱۲۳۴۵۶۷۸۹) digits.
        // PhoneRun's \d pattern would otherwise fail to match, dropping the
        // whole order. Normalising once at the head of TryParse keeps every
        // downstream regex consistent.
        public static string NormalizeArabicDigits(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            var sb = new System.Text.StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                // Each block holds its ten digits in order, so subtracting the block start gives
                // the digit value.
                if (c >= '\u0660' && c <= '\u0669') { sb.Append((char)('0' + (c - '\u0660'))); continue; } // ٠-٩
                if (c >= '\u06F0' && c <= '\u06F9') { sb.Append((char)('0' + (c - '\u06F0'))); continue; } // ۰-۹
                sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
