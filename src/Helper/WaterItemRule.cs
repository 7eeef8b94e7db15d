/*
 * Decides whether an item name counts as water. The name is normalized, then split into words on
 * spaces and punctuation. It matches if any word is in the fixed list, is in the list once a
 * leading Arabic definite article is removed, or is "water" followed by a digit.
 */
using System;
using System.Linq;

namespace QuateFen.Helper
{
    /// <summary>
    /// واصف موحّد لبند المياه: هل هذا الاسم "مياه"؟
    /// </summary>
    public static class WaterItemRule
    {
        /// <summary>
        /// Entries must already be in normalized form, because they are compared only against
        /// normalized words.
        /// </summary>
        private static readonly string[] WaterWords = { "مياه", "ميه", "ماء", "مايه", "water" };

        public static bool IsWater(string itemName)
        {
            // Null, empty or all-whitespace names are never water.
            if (string.IsNullOrWhiteSpace(itemName)) return false;

            var words = Normalize(itemName).Split(
                new[] { ' ', '\t', '-', '_', '/', '\\', '(', ')', '[', ']', '.', ',', '،', '+', '*', ':' },
                StringSplitOptions.RemoveEmptyEntries);

            foreach (var w in words)
            {
                if (WaterWords.Contains(w)) return true;
                // تعريف "الـ": المياه | الميه إلخ
                if (w.Length > 3 && w.StartsWith("ال") && WaterWords.Contains(w.Substring(2))) return true;
                // "Water2" lowercases to "water2" and w[5] is '2', so it matches. "watermelon"
                // fails because w[5] is 'm'.
                if (w.StartsWith("water") && w.Length > 5 && char.IsDigit(w[5])) return true; // water1 / water2 ...
            }
            return false;
        }

        private static string Normalize(string s)
        {
            var sb = new System.Text.StringBuilder(s.Length);
            // Lowercasing lets "Water" match the list and leaves Arabic letters as they are.
            var t = s.Trim().ToLowerInvariant();
            foreach (char c in t)
            {
                if (c >= '\u064B' && c <= '\u0652') continue; // تشكيل
                if (c == '\u0640') continue;                  // تطويل
                switch (c)
                {
                    // Letter folding lets spelling variants match. A final taa marbuta becomes
                    // haa, so "مياة" normalizes to "مياه".
                    case 'ة': sb.Append('ه'); break;
                    case 'آ': case 'أ': case 'إ': sb.Append('ا'); break;
                    case 'ى': sb.Append('ي'); break;
                    case 'ؤ': sb.Append('و'); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }
    }
}
