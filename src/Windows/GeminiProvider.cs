/*
 * Sends one chat turn to Google's generateContent endpoint, and holds the string helpers that the
 * Claude and OpenAI providers reuse. GenerateReplyAsync builds the JSON body by hand from the
 * history, the current customer message, an optional system instruction and the generation
 * settings. It posts the body with the key in the query string and extracts the first text string
 * and the total token count with regular expressions. JsonEscape and JsonUnescape pair up for
 * writing and reading JSON string contents, Truncate shortens error bodies, and LooksLikeRefusal
 * flags replies by phrase.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace QuateFen.Windows
{
    /// <summary>
    /// Google Gemini provider. Calls generateContent with systemInstruction +
    /// conversation history and returns the first text candidate.
    /// </summary>
    public sealed class GeminiProvider : IAiProvider
    {
        /// <summary>
        /// Shared by all calls from this class; each request may take at most 30 seconds.
        /// </summary>
        private static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        /// <summary>
        /// Read through AiSettings.Endpoint on every access; the model name and the generateContent
        /// action are appended to it.
        /// </summary>
        private static string BaseUrl => AiSettings.Endpoint("https://generativelanguage.googleapis.com/v1beta/models/");

        public string Name { get { return "Gemini"; } }

        public async Task<AiReplyResult> GenerateReplyAsync(AiReplyRequest req, CancellationToken ct)
        {
            var result = new AiReplyResult { ProviderName = Name };
            if (req == null || string.IsNullOrEmpty(req.ApiKey))
            {
                result.Error = "Missing API key";
                return result;
            }

            string model = string.IsNullOrEmpty(req.Model) ? "gemini-1.5-flash" : req.Model;
            // The key is URL-escaped because it travels in the query string, while the model name
            // is appended exactly as given.
            string url = BaseUrl + model + ":generateContent?key=" + Uri.EscapeDataString(req.ApiKey);

            var sb = new StringBuilder(2048);
            sb.Append("{\"contents\":[");
            bool first = true;
            if (req.History != null)
            {
                foreach (var turn in req.History)
                {
                    // Empty turns produce no entry; "assistant" maps to Gemini's "model" role and
                    // every other role maps to "user".
                    if (turn == null || string.IsNullOrEmpty(turn.Text)) continue;
                    if (!first) sb.Append(',');
                    sb.Append("{\"role\":\"");
                    sb.Append(turn.Role == "assistant" ? "model" : "user");
                    sb.Append("\",\"parts\":[{\"text\":\"");
                    sb.Append(JsonEscape(turn.Text));
                    sb.Append("\"}]}");
                    first = false;
                }
            }
            // The customer message always closes the contents array as a user turn, and is sent as
            // an empty string when null.
            if (!first) sb.Append(',');
            sb.Append("{\"role\":\"user\",\"parts\":[{\"text\":\"");
            sb.Append(JsonEscape(req.CustomerMessage ?? ""));
            sb.Append("\"}]}");
            sb.Append("]");

            // systemInstruction sits beside contents, after the array is closed, and is omitted
            // when the prompt is empty.
            if (!string.IsNullOrEmpty(req.SystemPrompt))
            {
                sb.Append(",\"systemInstruction\":{\"parts\":[{\"text\":\"");
                sb.Append(JsonEscape(req.SystemPrompt));
                sb.Append("\"}]}");
            }

            sb.Append(",\"generationConfig\":{\"maxOutputTokens\":");
            sb.Append(req.MaxTokens);
            sb.Append(",\"temperature\":");
            // InvariantCulture keeps the decimal dot, so the number stays valid JSON on any system
            // culture.
            sb.Append(req.Temperature.ToString(CultureInfo.InvariantCulture));
            sb.Append("}}");

            var sw = Stopwatch.StartNew();
            try
            {
                using (var content = new StringContent(sb.ToString(), Encoding.UTF8, "application/json"))
                using (var resp = await _http.PostAsync(url, content, ct).ConfigureAwait(false))
                {
                    string respText = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                    sw.Stop();
                    result.LatencyMs = sw.ElapsedMilliseconds;

                    if (!resp.IsSuccessStatusCode)
                    {
                        result.Error = "HTTP " + (int)resp.StatusCode + ": " + Truncate(respText, 300);
                        return result;
                    }

                    // Look for the first "text": "..." inside candidates[].content.parts[].
                    var m = Regex.Match(respText,
                        "\"text\"\\s*:\\s*\"(?<text>(?:\\\\.|[^\"])*)\"",
                        RegexOptions.IgnoreCase);
                    // Takes the first "text" string in the body; escaped pairs such as \" are
                    // consumed whole, so they do not end the match early.
                    if (!m.Success)
                    {
                        result.Error = "No text in response: " + Truncate(respText, 200);
                        return result;
                    }

                    result.Text = JsonUnescape(m.Groups["text"].Value);

                    // Token count if available
                    var tok = Regex.Match(respText, "\"totalTokenCount\"\\s*:\\s*(?<n>\\d+)", RegexOptions.IgnoreCase);
                    if (tok.Success)
                    {
                        // Without totalTokenCount, TokensUsed keeps its default of 0.
                        result.TokensUsed = int.Parse(tok.Groups["n"].Value);
                    }

                    // Heuristic: model refused / deflected
                    if (!string.IsNullOrEmpty(result.Text) && LooksLikeRefusal(result.Text))
                    {
                        result.IsRefusal = true;
                    }
                }
            }
            catch (OperationCanceledException) { result.Error = "Cancelled"; }
            catch (Exception ex) { result.Error = ex.Message; }

            // Every path returns a non-null result; failures are reported only through Error.
            return result;
        }

        /// <summary>
        /// Lower-cases the text with the invariant culture and checks for any of five fixed
        /// phrases, so "Our TEAM WILL REACH out" matches. A match only sets IsRefusal; the text is
        /// still returned.
        /// </summary>
        internal static bool LooksLikeRefusal(string text)
        {
            if (string.IsNullOrEmpty(text)) return false;
            string t = text.ToLowerInvariant();
            return t.Contains("هيتواصل معاك")
                || t.Contains("سيتواصل معك")
                || t.Contains("الفريق هيرد")
                || t.Contains("contact you")
                || t.Contains("team will reach");
        }

        /// <summary>
        /// Backslashes must be doubled first. For a"b the quote becomes \", and a backslash pass
        /// run afterwards would turn that into \\", ending the string early. Only backslash, quote,
        /// newline, carriage return and tab are escaped, and null or empty input gives an empty
        /// string.
        /// </summary>
        internal static string JsonEscape(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            return s.Replace("\\", "\\\\")
                    .Replace("\"", "\\\"")
                    .Replace("\n", "\\n")
                    .Replace("\r", "\\r")
                    .Replace("\t", "\\t");
        }

        /// <summary>
        /// Walks the captured string once, turning each recognised escape back into its character
        /// and skipping the characters it consumed, so the two-character sequence \n becomes one
        /// newline.
        /// </summary>
        internal static string JsonUnescape(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                // A backslash in the last position has nothing to pair with and is copied as it
                // is.
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char n = s[i + 1];
                    switch (n)
                    {
                        case 'n':  sb.Append('\n'); i++; break;
                        case 'r':  sb.Append('\r'); i++; break;
                        case 't':  sb.Append('\t'); i++; break;
                        case '"':  sb.Append('"');  i++; break;
                        case '\\': sb.Append('\\'); i++; break;
                        case '/':  sb.Append('/');  i++; break;
                        case 'u':
                            // \uXXXX
                            if (i + 5 < s.Length)
                            {
                                int code;
                                if (int.TryParse(s.Substring(i + 2, 4),
                                    System.Globalization.NumberStyles.HexNumber,
                                    null, out code))
                                {
                                    sb.Append((char)code);
                                    i += 5;
                                    break;
                                }
                            }
                            // If the four characters are missing or not hex, only the backslash is
                            // copied here, and the following characters are copied one by one on
                            // later passes.
                            sb.Append(s[i]);
                            break;
                        // An unknown escape such as \b keeps both characters: the backslash here
                        // and the letter on the next pass.
                        default:
                            sb.Append(s[i]);
                            break;
                    }
                }
                else sb.Append(s[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns at most max characters, so a 500-character body with max 300 keeps its first
        /// 300; null gives an empty string.
        /// </summary>
        internal static string Truncate(string s, int max)
        {
            if (string.IsNullOrEmpty(s)) return "";
            return s.Length <= max ? s : s.Substring(0, max);
        }
    }
}
