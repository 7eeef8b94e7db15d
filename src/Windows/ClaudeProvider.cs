/*
 * Sends one chat turn to the Anthropic Messages endpoint and turns the reply into an
 * AiReplyResult. GenerateReplyAsync builds the JSON body by hand using the escaping, truncation,
 * unescaping and refusal helpers on GeminiProvider. It posts the body through one shared
 * HttpClient, then pulls the reply text and token counts out of the raw response with regular
 * expressions. A missing key, an HTTP error, missing text, cancellation or an exception each end
 * up as a message in result.Error instead of being thrown.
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
    /// Anthropic Claude provider. Uses the Messages API (anthropic-version 2023-06-01).
    /// </summary>
    public sealed class ClaudeProvider : IAiProvider
    {
        /// <summary>
        /// Expression-bodied, so AiSettings.Endpoint is called with the default address on every
        /// access rather than once.
        /// </summary>
        private static string Url => AiSettings.Endpoint("https://api.anthropic.com/v1/messages");

        /// <summary>
        /// One client shared by every call from this class, with a 30-second limit per request.
        /// </summary>
        private static readonly HttpClient _http = BuildHttp();
        private static HttpClient BuildHttp()
        {
            var c = new HttpClient();
            c.Timeout = TimeSpan.FromSeconds(30);
            return c;
        }

        public string Name { get { return "Claude"; } }

        public async Task<AiReplyResult> GenerateReplyAsync(AiReplyRequest req, CancellationToken ct)
        {
            var result = new AiReplyResult { ProviderName = Name };
            // Nothing is sent without a key; the result still carries ProviderName so the caller
            // can tell which provider failed.
            if (req == null || string.IsNullOrEmpty(req.ApiKey))
            {
                result.Error = "Missing API key";
                return result;
            }

            string model = string.IsNullOrEmpty(req.Model) ? "claude-3-5-haiku-latest" : req.Model;

            // Claude takes the conversation as messages:[{role, content}, ...].
            var sb = new StringBuilder(2048);
            sb.Append("{\"model\":\"").Append(GeminiProvider.JsonEscape(model)).Append("\"");
            sb.Append(",\"max_tokens\":").Append(req.MaxTokens);
            // InvariantCulture keeps a dot as the decimal separator, so 0.4 is written as 0.4 and
            // never as 0,4, which would not be valid JSON.
            sb.Append(",\"temperature\":").Append(req.Temperature.ToString(CultureInfo.InvariantCulture));

            // Claude takes the system prompt as a top-level field, not as a message; the field is
            // left out entirely when the prompt is empty.
            if (!string.IsNullOrEmpty(req.SystemPrompt))
            {
                sb.Append(",\"system\":\"").Append(GeminiProvider.JsonEscape(req.SystemPrompt)).Append("\"");
            }

            sb.Append(",\"messages\":[");
            // first tracks whether the array has an entry yet, so commas are written only between
            // entries.
            bool first = true;
            if (req.History != null)
            {
                foreach (var turn in req.History)
                {
                    // Turns with null or empty text produce no entry; any role other than exactly
                    // "assistant" (case-sensitive) is sent as "user".
                    if (turn == null || string.IsNullOrEmpty(turn.Text)) continue;
                    if (!first) sb.Append(',');
                    string role = turn.Role == "assistant" ? "assistant" : "user";
                    sb.Append("{\"role\":\"").Append(role).Append("\",\"content\":\"");
                    sb.Append(GeminiProvider.JsonEscape(turn.Text)).Append("\"}");
                    first = false;
                }
            }
            // The current customer message is always the last user entry, and is sent as an empty
            // string when null.
            if (!first) sb.Append(',');
            sb.Append("{\"role\":\"user\",\"content\":\"");
            sb.Append(GeminiProvider.JsonEscape(req.CustomerMessage ?? "")).Append("\"}");
            sb.Append("]}");

            var sw = Stopwatch.StartNew();
            try
            {
                using (var content = new StringContent(sb.ToString(), Encoding.UTF8, "application/json"))
                using (var msg = new HttpRequestMessage(HttpMethod.Post, Url) { Content = content })
                {
                    // The key travels as a header here, not in the query string as in
                    // GeminiProvider.
                    msg.Headers.Add("x-api-key", req.ApiKey);
                    msg.Headers.Add("anthropic-version", "2023-06-01");

                    using (var resp = await _http.SendAsync(msg, ct).ConfigureAwait(false))
                    {
                        string respText = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                        sw.Stop();
                        // Latency covers the send and the body read; it stays 0 when an exception
                        // is thrown before this point.
                        result.LatencyMs = sw.ElapsedMilliseconds;

                        if (!resp.IsSuccessStatusCode)
                        {
                            result.Error = "HTTP " + (int)resp.StatusCode + ": " + GeminiProvider.Truncate(respText, 300);
                            return result;
                        }

                        // Response: content:[{type:"text",text:"..."}]
                        var m = Regex.Match(respText,
                            "\"text\"\\s*:\\s*\"(?<text>(?:\\\\.|[^\"])*)\"",
                            RegexOptions.IgnoreCase);
                        // The pattern takes the first "text" string anywhere in the body; the
                        // alternation consumes escaped pairs whole, so "say \"hi\"" is captured in
                        // full instead of stopping at the inner quote.
                        if (!m.Success)
                        {
                            result.Error = "No text in response: " + GeminiProvider.Truncate(respText, 200);
                            return result;
                        }
                        result.Text = GeminiProvider.JsonUnescape(m.Groups["text"].Value);

                        // usage.input_tokens + usage.output_tokens
                        var in_m  = Regex.Match(respText, "\"input_tokens\"\\s*:\\s*(?<n>\\d+)");
                        var out_m = Regex.Match(respText, "\"output_tokens\"\\s*:\\s*(?<n>\\d+)");
                        int in_t  = in_m.Success  ? int.Parse(in_m.Groups["n"].Value)  : 0;
                        int out_t = out_m.Success ? int.Parse(out_m.Groups["n"].Value) : 0;
                        // A missing counter counts as 0, so 120 input and 45 output tokens give
                        // 165, while a body with only output_tokens 45 gives 45.
                        result.TokensUsed = in_t + out_t;

                        if (!string.IsNullOrEmpty(result.Text) && GeminiProvider.LooksLikeRefusal(result.Text))
                        {
                            result.IsRefusal = true;
                        }
                    }
                }
            }
            catch (OperationCanceledException) { result.Error = "Cancelled"; }
            catch (Exception ex) { result.Error = ex.Message; }

            // An HttpClient timeout throws TaskCanceledException, a subclass of
            // OperationCanceledException, so the catch above also reports it as "Cancelled".
            return result;
        }
    }
}
