// Stand-in for the three AI services the WhatsApp AI replies call (OpenAIProvider,
// ClaudeProvider, GeminiProvider); the real services are not reachable from here. It listens on
// 127.0.0.1 only (HttpListener); the program is pointed at it with apibaseurl=<BaseUrl> in
// whatsapp_ai_settings.cfg (AiSettings.ApiBaseUrl), which keeps each provider's path. No model
// runs: the reply is built from the request, "رد تجريبي (<model>، <n> رسائل سابقة): <last
// customer message>", in each service's own answer format with a token count:
//   POST /v1/chat/completions                    (OpenAI: "Authorization: Bearer <key>")
//        -> {choices:[{message:{role,content}}], usage:{prompt_tokens, completion_tokens, total_tokens}}
//   POST /v1/messages                            (Claude: "x-api-key" and "anthropic-version")
//        -> {content:[{type:"text", text}], usage:{input_tokens, output_tokens}}
//   POST /v1beta/models/<model>:generateContent?key=<key>   (Gemini)
//        -> {candidates:[{content:{role:"model", parts:[{text}]}}], usageMetadata:{..., totalTokenCount}}
// A missing key gets 401 (400 for a missing anthropic-version), a body that is not JSON 400,
// anything else 404. Every request is kept (Requests) so a test can read what was sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AiProviderStandIn
{
    public sealed class AiServer : IDisposable
    {
        public sealed class Request
        {
            public string Provider { get; set; }
            public string Path { get; set; }
            public string Key { get; set; }
            public string Model { get; set; }
            public JObject Body { get; set; }
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly Thread _thread;
        private readonly object _lock = new object();
        private readonly List<Request> _requests = new List<Request>();

        /// <summary>Base address for apibaseurl, without a trailing slash.</summary>
        public string BaseUrl { get; }

        public AiServer(int port)
        {
            BaseUrl = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true, Name = "AiProviderStandIn" };
            _thread.Start();
        }

        public List<Request> Requests
        {
            get { lock (_lock) return _requests.ToList(); }
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); }
                catch (Exception) { return; }
                try { Answer(ctx); }
                catch (Exception ex) { try { Write(ctx, 500, Err(ex.Message)); } catch (Exception) { } }
                finally { try { ctx.Response.Close(); } catch (Exception) { } }
            }
        }

        private void Answer(HttpListenerContext ctx)
        {
            string text;
            using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                text = reader.ReadToEnd();
            string path = ctx.Request.Url.AbsolutePath;
            if (ctx.Request.HttpMethod != "POST") { Write(ctx, 404, Err("not found")); return; }

            JObject body;
            try { body = JObject.Parse(text); }
            catch (Exception) { Write(ctx, 400, Err("body is not JSON")); return; }

            var gemini = Regex.Match(path, @"^/v1beta/models/(?<model>[^/:]+):generateContent$");
            if (path == "/v1/chat/completions") OpenAi(ctx, body);
            else if (path == "/v1/messages") Claude(ctx, body);
            else if (gemini.Success) Gemini(ctx, body, Uri.UnescapeDataString(gemini.Groups["model"].Value));
            else Write(ctx, 404, Err("not found"));
        }

        private void OpenAi(HttpListenerContext ctx, JObject body)
        {
            string auth = ctx.Request.Headers["Authorization"] ?? "";
            string key = auth.StartsWith("Bearer ", StringComparison.Ordinal) ? auth.Substring(7).Trim() : "";
            // Any non-empty bearer token passes this check, whereas the real OpenAI API answers
            // 401 to a key it does not recognise.
            if (key.Length == 0) { Write(ctx, 401, Err("missing API key")); return; }

            var turns = (body["messages"] as JArray ?? new JArray()).Where(t => (string)t["role"] != "system").ToList();
            // The model name is echoed back unchecked, even when absent, whereas the real services
            // reject a model they do not serve.
            string model = (string)body["model"];
            string reply = Reply(model, turns.Count - 1, turns.Count > 0 ? (string)turns.Last()["content"] : "");
            Keep("openai", ctx, key, model, body);

            int input = Tokens(body.ToString()), output = Tokens(reply);
            Write(ctx, 200, new JObject
            {
                ["id"] = "chatcmpl-standin",
                ["object"] = "chat.completion",
                ["model"] = model,
                ["choices"] = new JArray(new JObject
                {
                    ["index"] = 0,
                    ["message"] = new JObject { ["role"] = "assistant", ["content"] = reply },
                    ["finish_reason"] = "stop",
                }),
                ["usage"] = new JObject { ["prompt_tokens"] = input, ["completion_tokens"] = output, ["total_tokens"] = input + output },
            });
        }

        private void Claude(HttpListenerContext ctx, JObject body)
        {
            string key = ctx.Request.Headers["x-api-key"] ?? "";
            if (key.Length == 0) { Write(ctx, 401, Err("missing x-api-key")); return; }
            // This stub never checks max_tokens, which the real Claude Messages API requires, so a
            // request lacking it still gets 200 here.
            if (string.IsNullOrEmpty(ctx.Request.Headers["anthropic-version"])) { Write(ctx, 400, Err("missing anthropic-version")); return; }

            var turns = (body["messages"] as JArray ?? new JArray()).ToList();
            string model = (string)body["model"];
            string reply = Reply(model, turns.Count - 1, turns.Count > 0 ? (string)turns.Last()["content"] : "");
            Keep("claude", ctx, key, model, body);

            Write(ctx, 200, new JObject
            {
                ["id"] = "msg_standin",
                ["type"] = "message",
                ["role"] = "assistant",
                ["model"] = model,
                ["content"] = new JArray(new JObject { ["type"] = "text", ["text"] = reply }),
                ["stop_reason"] = "end_turn",
                ["usage"] = new JObject { ["input_tokens"] = Tokens(body.ToString()), ["output_tokens"] = Tokens(reply) },
            });
        }

        private void Gemini(HttpListenerContext ctx, JObject body, string model)
        {
            // Only the key query parameter is read here, whereas the real Gemini API also takes
            // the key in an x-goog-api-key header.
            string key = ctx.Request.QueryString["key"] ?? "";
            if (key.Length == 0) { Write(ctx, 401, Err("missing key")); return; }

            var turns = (body["contents"] as JArray ?? new JArray()).ToList();
            string last = turns.Count > 0 ? (string)turns.Last()["parts"]?[0]?["text"] : "";
            string reply = Reply(model, turns.Count - 1, last);
            Keep("gemini", ctx, key, model, body);

            int input = Tokens(body.ToString()), output = Tokens(reply);
            Write(ctx, 200, new JObject
            {
                ["candidates"] = new JArray(new JObject
                {
                    ["content"] = new JObject
                    {
                        ["role"] = "model",
                        ["parts"] = new JArray(new JObject { ["text"] = reply }),
                    },
                    ["finishReason"] = "STOP",
                }),
                ["usageMetadata"] = new JObject { ["promptTokenCount"] = input, ["candidatesTokenCount"] = output, ["totalTokenCount"] = input + output },
            });
        }

        private static string Reply(string model, int earlierTurns, string lastMessage) =>
            "رد تجريبي (" + model + "، " + Math.Max(0, earlierTurns) + " رسائل سابقة): " + (lastMessage ?? "");

        /// <summary>A rough count, about four characters a token, never 0.</summary>
        private static int Tokens(string s) => Math.Max(1, (s ?? "").Length / 4);

        private void Keep(string provider, HttpListenerContext ctx, string key, string model, JObject body)
        {
            lock (_lock)
                _requests.Add(new Request { Provider = provider, Path = ctx.Request.Url.AbsolutePath, Key = key, Model = model, Body = body });
        }

        /// <summary>
        /// Every error body carries only a message, whereas real Claude errors also carry a
        /// top-level type of error and an error type.
        /// </summary>
        private static JObject Err(string message) =>
            new JObject { ["error"] = new JObject { ["message"] = message } };

        private static void Write(HttpListenerContext ctx, int status, JObject json)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(json.ToString(Formatting.None));
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            try { _listener.Stop(); _listener.Close(); } catch (Exception) { }
        }
    }

    public static class Program
    {
        /// <summary>AiProviderStandIn [port]: serves until Enter is pressed.</summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            using (var s = new AiServer(port))
            {
                Console.WriteLine("AI provider stand-in on " + s.BaseUrl + ". In whatsapp_ai_settings.cfg beside the program:");
                Console.WriteLine("apibaseurl=" + s.BaseUrl);
                Console.WriteLine("(any non-empty apikey is accepted). Enter stops.");
                Console.ReadLine();
            }
        }
    }
}
