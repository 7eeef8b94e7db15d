/*
 * Sends one chat turn to the OpenAI Chat Completions endpoint and maps the reply to an
 * AiReplyResult. GenerateReplyAsync writes the system prompt, the history and the current customer
 * message into one messages array using GeminiProvider's helpers. It sends the array with a Bearer
 * token through a shared HttpClient, and reads the first content string and total_tokens from the
 * raw body by regular expression. A missing key, an HTTP error, missing content, cancellation or
 * an exception is returned in result.Error instead of being thrown.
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
    /// OpenAI Chat Completions provider. Uses gpt-4o-mini by default.
    /// </summary>
    public sealed class OpenAIProvider : IAiProvider
    {
        /// <summary>
        /// Expression-bodied, so AiSettings.Endpoint is called with the default address on every
        /// access.
        /// </summary>
        private static string Url => AiSettings.Endpoint("https://api.openai.com/v1/chat/completions");
        private static readonly HttpClient _http =
            new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public string Name { get { return "OpenAI"; } }

        public async Task<AiReplyResult> GenerateReplyAsync(AiReplyRequest req, CancellationToken ct)
        {
            var result = new AiReplyResult { ProviderName = Name };
            if (req == null || string.IsNullOrEmpty(req.ApiKey))
            {
                result.Error = "Missing API key";
                return result;
            }

            // An empty or null model falls back to gpt-4o-mini, and the name is escaped like any
            // other JSON string.
            string model = string.IsNullOrEmpty(req.Model) ? "gpt-4o-mini" : req.Model;
            var sb = new StringBuilder(2048);
            sb.Append("{\"model\":\"").Append(GeminiProvider.JsonEscape(model)).Append("\"");
            sb.Append(",\"max_tokens\":").Append(req.MaxTokens);
            sb.Append(",\"temperature\":").Append(req.Temperature.ToString(CultureInfo.InvariantCulture));
            sb.Append(",\"messages\":[");
            bool first = true;

            // System prompt as the first message in the array.
            if (!string.IsNullOrEmpty(req.SystemPrompt))
            {
                // Here the system prompt is the first message, so first is cleared after it and
                // the first history entry gets a leading comma.
                sb.Append("{\"role\":\"system\",\"content\":\"");
                sb.Append(GeminiProvider.JsonEscape(req.SystemPrompt));
                sb.Append("\"}");
                first = false;
            }
            if (req.History != null)
            {
                foreach (var turn in req.History)
                {
                    // Empty turns produce no entry; any role other than exactly "assistant" is
                    // sent as "user".
                    if (turn == null || string.IsNullOrEmpty(turn.Text)) continue;
                    if (!first) sb.Append(',');
                    string role = turn.Role == "assistant" ? "assistant" : "user";
                    sb.Append("{\"role\":\"").Append(role).Append("\",\"content\":\"");
                    sb.Append(GeminiProvider.JsonEscape(turn.Text)).Append("\"}");
                    first = false;
                }
            }
            // The customer message is always the final user entry, and is sent as an empty string
            // when null.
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
                    // The key goes in a Bearer Authorization header rather than in the body or the
                    // URL.
                    msg.Headers.Authorization =
                        new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", req.ApiKey);

                    using (var resp = await _http.SendAsync(msg, ct).ConfigureAwait(false))
                    {
                        string respText = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                        sw.Stop();
                        // Latency includes the body read, and stays 0 when the send throws.
                        result.LatencyMs = sw.ElapsedMilliseconds;

                        if (!resp.IsSuccessStatusCode)
                        {
                            result.Error = "HTTP " + (int)resp.StatusCode + ": " + GeminiProvider.Truncate(respText, 300);
                            return result;
                        }

                        // OpenAI: choices[0].message.content
                        var m = Regex.Match(respText,
                            "\"content\"\\s*:\\s*\"(?<text>(?:\\\\.|[^\"])*)\"",
                            RegexOptions.IgnoreCase);
                        // Takes the first "content" string anywhere in the body; escaped pairs are
                        // consumed whole, so inner \" quotes do not end the match.
                        if (!m.Success)
                        {
                            result.Error = "No content in response: " + GeminiProvider.Truncate(respText, 200);
                            return result;
                        }
                        result.Text = GeminiProvider.JsonUnescape(m.Groups["text"].Value);

                        // Without total_tokens, TokensUsed stays 0.
                        var toks = Regex.Match(respText, "\"total_tokens\"\\s*:\\s*(?<n>\\d+)");
                        if (toks.Success) result.TokensUsed = int.Parse(toks.Groups["n"].Value);

                        // IsRefusal is set only for non-empty text that contains one of
                        // GeminiProvider's fixed phrases.
                        if (!string.IsNullOrEmpty(result.Text) && GeminiProvider.LooksLikeRefusal(result.Text))
                            result.IsRefusal = true;
                    }
                }
            }
            catch (OperationCanceledException) { result.Error = "Cancelled"; }
            catch (Exception ex) { result.Error = ex.Message; }

            // A 30-second timeout surfaces as TaskCanceledException, which the catch above reports
            // as "Cancelled".
            return result;
        }
    }
}
