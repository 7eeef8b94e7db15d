// Stand-in for the VPS WhatsApp gateway ("Zowof") that the program reaches through
// CloudApiClient (cloud.cfg: baseurl + apikey). The real gateway is not reachable from here; this
// one listens on 127.0.0.1 only (HttpListener) and links no WhatsApp account: it keeps what it is
// asked to send so it can be read back, and hands out incoming messages that are put into it.
//
// The calls served are the ones VpsWhatsAppTransport, VpsOrderSource and ZowofConnectWindow make,
// every one with "Authorization: Bearer <apikey>" (any other key: 401):
//   POST /api/msgwa/send      {client_op_id, phone, type:"text", body}
//                             {client_op_id, phone, type:"media", media_base64, mimetype, caption?}
//       200 {"ok":true,"data":{"status":"sent","wamid":"wamid.standin.N"}}; the same client_op_id
//       again answers the first result and sends nothing. A phone without digits, an empty text,
//       unreadable base64 or another type: 422 {"ok":false,"error":{"message":...}}.
//   GET  /api/msgwa/messages?since=ID[&limit=N]
//       200 {"ok":true,"data":{"messages":[{id, chat_id, phone, name, body, type, from_me,
//       received_at}], "last_id":N}}: incoming and sent messages with id > since, oldest first.
//   GET  /api/msgwa/status[?qr=1]
//       200 {"ok":true,"data":{"connected":bool, "qr_base64":...}}; the QR (a placeholder PNG, not
//       a scannable code) only with qr=1 while not linked.
// Anything else: 404. Connected (linked or not) and Receive (an incoming message) are set from
// code; run as a program it prints the cloud.cfg lines and links after the first status call
// with the QR, so the connect window shows the QR once and then the linked state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WhatsAppGatewayStandIn
{
    public sealed class Gateway : IDisposable
    {
        /// <summary>A 1x1 PNG, standing for the QR image the real gateway renders.</summary>
        public const string PlaceholderQrPng =
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==";

        public sealed class Message
        {
            public int Id { get; set; }
            public string ChatId { get; set; }
            public string Phone { get; set; }
            public string Name { get; set; }
            public string Body { get; set; }
            public string Type { get; set; }
            public bool FromMe { get; set; }
            public DateTime ReceivedAtUtc { get; set; }
            // For sent messages only.
            public string ClientOpId { get; set; }
            public string Wamid { get; set; }
            public string MimeType { get; set; }
            public int MediaBytes { get; set; }
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly Thread _thread;
        private readonly object _lock = new object();
        private readonly List<Message> _messages = new List<Message>();
        private int _nextId;

        /// <summary>Base address for cloud.cfg's baseurl, without a trailing slash.</summary>
        public string BaseUrl { get; }
        public string ApiKey { get; }

        /// <summary>Whether the WhatsApp account counts as linked (the status call reports it).</summary>
        public bool Connected { get; set; }

        /// <summary>Set by the program form: link once the QR has been handed out.</summary>
        public bool LinkAfterQr { get; set; }

        public Gateway(int port, string apiKey)
        {
            ApiKey = apiKey ?? "";
            BaseUrl = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true, Name = "WhatsAppGatewayStandIn" };
            _thread.Start();
        }

        /// <summary>Every message sent through the gateway, oldest first.</summary>
        public List<Message> Sent
        {
            get { lock (_lock) return _messages.Where(m => m.FromMe).ToList(); }
        }

        /// <summary>An incoming customer message, as WhatsApp would deliver it; returns its id.</summary>
        public int Receive(string phone, string name, string body)
        {
            lock (_lock)
            {
                var m = new Message
                {
                    Id = ++_nextId,
                    Phone = phone,
                    ChatId = phone + "@c.us",
                    Name = name,
                    Body = body,
                    Type = "text",
                    FromMe = false,
                    ReceivedAtUtc = DateTime.UtcNow,
                };
                _messages.Add(m);
                return m.Id;
            }
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); }
                catch (Exception) { return; }
                try { Answer(ctx); }
                catch (Exception ex) { try { Write(ctx, 500, Error(ex.Message)); } catch (Exception) { } }
                finally { try { ctx.Response.Close(); } catch (Exception) { } }
            }
        }

        private void Answer(HttpListenerContext ctx)
        {
            string body;
            using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();

            if (ctx.Request.Headers["Authorization"] != "Bearer " + ApiKey)
            {
                Write(ctx, 401, Error("unauthorized"));
                return;
            }

            string path = ctx.Request.Url.AbsolutePath.TrimEnd('/');
            string method = ctx.Request.HttpMethod;
            if (method == "POST" && path == "/api/msgwa/send") Send(ctx, body);
            else if (method == "GET" && path == "/api/msgwa/messages") Messages(ctx);
            else if (method == "GET" && path == "/api/msgwa/status") Status(ctx);
            else Write(ctx, 404, Error("not found"));
        }

        private void Send(HttpListenerContext ctx, string body)
        {
            JObject req;
            try { req = JObject.Parse(body); }
            catch (Exception) { Write(ctx, 422, Error("body is not JSON")); return; }

            string opId = (string)req["client_op_id"] ?? "";
            string phone = new string(((string)req["phone"] ?? "").Where(char.IsDigit).ToArray());
            string type = (string)req["type"];
            if (phone.Length == 0) { Write(ctx, 422, Error("phone has no digits")); return; }

            lock (_lock)
            {
                var earlier = opId.Length == 0 ? null : _messages.FirstOrDefault(m => m.FromMe && m.ClientOpId == opId);
                if (earlier != null) { Write(ctx, 200, Sent200(earlier.Wamid)); return; }
            }

            var msg = new Message { Phone = phone, ChatId = phone + "@c.us", FromMe = true, ClientOpId = opId, Type = type };
            if (type == "text")
            {
                msg.Body = (string)req["body"];
                if (string.IsNullOrEmpty(msg.Body)) { Write(ctx, 422, Error("empty text")); return; }
            }
            else if (type == "media")
            {
                try { msg.MediaBytes = Convert.FromBase64String((string)req["media_base64"] ?? "").Length; }
                catch (FormatException) { Write(ctx, 422, Error("media_base64 is not base64")); return; }
                if (msg.MediaBytes == 0) { Write(ctx, 422, Error("empty media")); return; }
                msg.MimeType = (string)req["mimetype"];
                msg.Body = (string)req["caption"];
            }
            else { Write(ctx, 422, Error("unknown type")); return; }

            lock (_lock)
            {
                msg.Id = ++_nextId;
                msg.Wamid = "wamid.standin." + msg.Id;
                msg.ReceivedAtUtc = DateTime.UtcNow;
                _messages.Add(msg);
            }
            Write(ctx, 200, Sent200(msg.Wamid));
        }

        private void Messages(HttpListenerContext ctx)
        {
            int since, limit;
            if (!int.TryParse(ctx.Request.QueryString["since"], out since)) since = 0;
            if (!int.TryParse(ctx.Request.QueryString["limit"], out limit) || limit <= 0) limit = 100;
            var list = new JArray();
            int lastId;
            lock (_lock)
            {
                lastId = _nextId;
                foreach (var m in _messages.Where(x => x.Id > since).Take(limit))
                    list.Add(new JObject
                    {
                        ["id"] = m.Id,
                        ["chat_id"] = m.ChatId,
                        ["phone"] = m.Phone,
                        ["name"] = m.Name,
                        ["body"] = m.Body,
                        ["type"] = m.Type,
                        ["from_me"] = m.FromMe,
                        ["received_at"] = m.ReceivedAtUtc.ToString("yyyy-MM-ddTHH:mm:ssZ"),
                    });
            }
            Write(ctx, 200, Ok(new JObject { ["messages"] = list, ["last_id"] = lastId }));
        }

        private void Status(HttpListenerContext ctx)
        {
            bool qr = ctx.Request.QueryString["qr"] == "1";
            var data = new JObject { ["connected"] = Connected };
            if (qr && !Connected)
            {
                data["qr_base64"] = "data:image/png;base64," + PlaceholderQrPng;
                if (LinkAfterQr) Connected = true;
            }
            Write(ctx, 200, Ok(data));
        }

        private static string Sent200(string wamid) =>
            Ok(new JObject { ["status"] = "sent", ["wamid"] = wamid });

        private static string Ok(JObject data) =>
            new JObject { ["ok"] = true, ["data"] = data }.ToString(Formatting.None);

        private static string Error(string message) =>
            new JObject { ["ok"] = false, ["error"] = new JObject { ["message"] = message } }.ToString(Formatting.None);

        private static void Write(HttpListenerContext ctx, int status, string json)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(json);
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
        /// <summary>WhatsAppGatewayStandIn [port] [apikey]: serves until Enter is pressed.</summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5070;
            string key = args.Length > 1 ? args[1] : "standin-key";
            using (var g = new Gateway(port, key) { LinkAfterQr = true })
            {
                Console.WriteLine("WhatsApp gateway stand-in on " + g.BaseUrl + ". cloud.cfg beside the program:");
                Console.WriteLine("baseurl=" + g.BaseUrl);
                Console.WriteLine("apikey=" + key);
                Console.WriteLine("Type 'phone|name|text' to deliver an incoming message; an empty line stops.");
                string line;
                while (!string.IsNullOrEmpty(line = Console.ReadLine()))
                {
                    var p = line.Split('|');
                    if (p.Length == 3) Console.WriteLine("incoming #" + g.Receive(p[0], p[1], p[2]));
                    foreach (var m in g.Sent) Console.WriteLine("sent #" + m.Id + " to " + m.Phone + ": " + (m.Body ?? "[" + m.MimeType + "]"));
                }
            }
        }
    }
}
