using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace QuateFen.Windows
{
    /// <summary>One LLM service (Gemini, Claude, OpenAI) behind the AI auto-reply engine.</summary>
    public interface IAiProvider
    {
        string Name { get; }
        Task<AiReplyResult> GenerateReplyAsync(AiReplyRequest request, CancellationToken ct);
    }

    /// <summary>
    /// Uniform request for all LLM providers. System prompt + conversation
    /// history + current user message.
    /// </summary>
    public class AiReplyRequest
    {
        public string SystemPrompt { get; set; }
        /// <summary>
        /// History starts as an empty list, but the providers also accept null.
        /// </summary>
        public List<HistoryTurn> History { get; set; } = new List<HistoryTurn>();
        public string CustomerMessage { get; set; }
        /// <summary>
        /// MaxTokens is sent as the output limit for every provider. Temperature is written with
        /// invariant culture.
        /// </summary>
        public int MaxTokens { get; set; } = 600;
        public double Temperature { get; set; } = 0.4;

        // Provider-specific
        public string ApiKey { get; set; }
        /// <summary>
        /// When Model is null or empty, each provider uses its own default model.
        /// </summary>
        public string Model { get; set; }
    }

    public class HistoryTurn
    {
        /// <summary>"assistant"; any other role is sent as the user.</summary>
        public string Role { get; set; }
        public string Text { get; set; }
    }

    public class AiReplyResult
    {
        /// <summary>
        /// Text is only set on success. Error is non-null whenever the call did not produce a
        /// reply.
        /// </summary>
        public string Text { get; set; }
        public int TokensUsed { get; set; }
        public long LatencyMs { get; set; }
        public string Error { get; set; }
        /// <summary>
        /// IsRefusal is set from the reply text alone and does not set Error.
        /// </summary>
        public bool IsRefusal { get; set; }
        /// <summary>Identifies which provider answered.</summary>
        public string ProviderName { get; set; }
    }
}
