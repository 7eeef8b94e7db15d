/*
 * Checks that two settings survive a restart. The stock-guard mode lives in a text file under
 * LocalApplicationData, and the cloud gateway address and key are saved to cloud.cfg next to the
 * binaries. A restart is simulated by clearing the selector's private static field named _cache
 * through reflection, so the next read must go back to the file; if that field is renamed,
 * GetField returns null and the helper throws. A third test serves one request from an
 * HttpListener on a free loopback port. It checks what CloudApiClient.PostJsonRawAsync sends and
 * what it returns for an error status.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using QuateFen.Helper;
using Xunit;

namespace QuateFen.Tests
{
    /// <summary>
    /// What Settings keeps: the stock-guard mode under LocalApplicationData (a temporary directory
    /// set by the shared fixture) and the cloud gateway in cloud.cfg beside the program.
    /// </summary>
    [Collection("QuateFen.db")]
    public class SettingsTests
    {
        /// <summary>
        /// This file sits beside the binaries, not in the fixture's temporary directory, so the
        /// test that writes it deletes it in a finally and leaves no gateway configured afterwards.
        /// </summary>
        private static string CloudCfg => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cloud.cfg");

        /// <summary>A new run starts with an empty cache, so the next read comes from the file.</summary>
        private static void ForgetCache(Type selector)
            => selector.GetField("_cache", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

        [Fact]
        public void StockGuardMode_KeepsItsChoiceBetweenRuns_AndFallsBackToWarnOnlyOnABadFile()
        {
            // Set writes the file, and clearing the cache right after forces Current to read Block
            // back from disk; StockGuard.Mode is expected to report the same choice.
            StockGuardModeSelector.Set(StockGuard.GuardMode.Block);
            ForgetCache(typeof(StockGuardModeSelector));
            Assert.Equal(StockGuard.GuardMode.Block, StockGuardModeSelector.Current);
            Assert.Equal(StockGuard.GuardMode.Block, StockGuard.Mode);

            // The file Set writes; under the fixture, LocalApplicationData resolves inside the
            // temporary directory, so overwriting it stays within that directory.
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "QuateFen", "stock_guard_mode.txt");
            // Neither an out-of-range number nor the mode name in lower case is accepted, and each
            // falls back to WarnOnly instead of failing.
            foreach (string bad in new[] { "7", "block" })
            {
                File.WriteAllText(file, bad);
                ForgetCache(typeof(StockGuardModeSelector));
                Assert.Equal(StockGuard.GuardMode.WarnOnly, StockGuardModeSelector.Current);
            }
        }

        [Fact]
        public void CloudApiClient_ReadsBackWhatWasSaved_AndIsOffWithoutBothSettings()
        {
            try
            {
                File.Delete(CloudCfg);
                // With no cfg file, Load still returns a client, just a disabled one.
                Assert.False(CloudApiClient.Load().IsEnabled);

                Assert.True(new CloudApiClient { BaseUrl = "https://gateway.example", ApiKey = "key-1" }.Save());
                CloudApiClient back = CloudApiClient.Load();
                Assert.Equal("https://gateway.example", back.BaseUrl);
                Assert.Equal("key-1", back.ApiKey);
                Assert.True(back.IsEnabled);

                // Saving without an ApiKey succeeds, but the reloaded client stays disabled,
                // because both BaseUrl and ApiKey are needed.
                Assert.True(new CloudApiClient { BaseUrl = "https://gateway.example" }.Save());
                Assert.False(CloudApiClient.Load().IsEnabled);
            }
            finally
            {
                File.Delete(CloudCfg);
            }
        }

        [Fact]
        public async Task CloudApiClient_PostsTheJsonWithItsKey_AndHandsBackAFailedStatus()
        {
            // A client with neither setting refuses to send by throwing instead of returning a
            // failed result.
            await Assert.ThrowsAsync<InvalidOperationException>(
                () => new CloudApiClient().PostJsonRawAsync("/api/msgwa/send", "{}", CancellationToken.None));

            // Binding port 0 lets the OS pick a free port, which is released and then claimed by
            // the HttpListener.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                string auth = null, path = null, sent = null;
                // Serves exactly one request, recording its Authorization header, path and body,
                // then replies 429 with a JSON error body.
                var serving = Task.Run(async () =>
                {
                    var ctx = await listener.GetContextAsync();
                    auth = ctx.Request.Headers["Authorization"];
                    path = ctx.Request.Url.AbsolutePath;
                    using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) sent = reader.ReadToEnd();
                    byte[] body = Encoding.UTF8.GetBytes("{\"error\":{\"message\":\"rate\"}}");
                    ctx.Response.StatusCode = 429;
                    ctx.Response.ContentLength64 = body.Length;
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                });

                var client = new CloudApiClient { BaseUrl = "http://127.0.0.1:" + port + "/", ApiKey = "key-1" };
                CloudApiResult r = await client.PostJsonRawAsync("/api/msgwa/send", "{\"phone\":\"201000000000\"}", CancellationToken.None);

                // Waits at most five seconds for the server task, so a request that never arrives
                // fails the test instead of hanging it.
                Assert.True(await Task.WhenAny(serving, Task.Delay(5000)) == serving, "the gateway was not called");
                Assert.Equal("Bearer key-1", auth);
                Assert.Equal("/api/msgwa/send", path);
                Assert.Equal("{\"phone\":\"201000000000\"}", sent);
                // An HTTP error comes back as a result carrying the status code and raw body, not
                // as an exception.
                Assert.False(r.IsSuccess);
                Assert.Equal(429, r.StatusCode);
                Assert.Equal("{\"error\":{\"message\":\"rate\"}}", r.Body);
            }
        }
    }
}
