// Stand-in for the licence server that CentralLicenseClient talks to (the real one is not
// reachable from here): an HttpListener on 127.0.0.1 that ALWAYS refuses. It activates nothing.
// POST /v1/license/serial answers {"found":false, "serverTimeUtc":...}: the client reads this as
// "serial not found". POST /v1/license/bind answers {"ok":false, "rejected":["code"],
// "serverTimeUtc":...}: the client reads this as a refused bind. Anything else gets 404.
// Only a test's own call points the program at it (CentralLicenseClient.TestBaseUrl, internal
// to the program and its tests); no setting does.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace LicenseServerStandIn
{
    public sealed class RefusingLicenseServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Thread _thread;

        /// <summary>Base address for CentralLicenseClient.TestBaseUrl, without a trailing slash.</summary>
        public string BaseUrl { get; }

        /// <summary>Number of requests answered so far.</summary>
        public int Requests;

        public RefusingLicenseServer(int port)
        {
            BaseUrl = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true, Name = "LicenseServerStandIn" };
            _thread.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); }
                catch (Exception) { return; }
                try { Answer(ctx); }
                catch (Exception) { }
                finally { try { ctx.Response.Close(); } catch (Exception) { } }
            }
        }

        private void Answer(HttpListenerContext ctx)
        {
            using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                reader.ReadToEnd();
            Interlocked.Increment(ref Requests);

            string time = "\"serverTimeUtc\":\"" + DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ") + "\"";
            string path = ctx.Request.Url.AbsolutePath.TrimEnd('/');
            string body = null;
            if (ctx.Request.HttpMethod == "POST" && path.EndsWith("/v1/license/serial", StringComparison.Ordinal))
                body = "{\"found\":false," + time + "}";
            else if (ctx.Request.HttpMethod == "POST" && path.EndsWith("/v1/license/bind", StringComparison.Ordinal))
                body = "{\"ok\":false,\"rejected\":[\"code\"]," + time + "}";

            if (body == null)
            {
                ctx.Response.StatusCode = 404;
                return;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            ctx.Response.StatusCode = 200;
            ctx.Response.ContentType = "application/json";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            try { _listener.Stop(); _listener.Close(); } catch (Exception) { }
        }
    }
}
