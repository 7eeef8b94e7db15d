/*
 * Checks the shell's helpers: the update checker against a local manifest server, password hashing
 * with its plaintext fallback, and three stores that keep a choice in files under
 * LocalApplicationData between runs. CheckAgainst serves one manifest on a free loopback port and
 * points both update endpoint variables at it for the length of a single check. The persistence
 * tests write through Set, then clear the class's private static _cache by reflection to stand for
 * a restart. After that they read the stored choice back from the file.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using QuateFen.Helper;
using QuateFen.Helper.Updates;
using Xunit;

namespace QuateFen.Tests
{
    /// <summary>
    /// The shell's helpers. They keep their files under LocalApplicationData, which the shared
    /// fixture points at a temporary directory (XDG_DATA_HOME under Mono).
    /// </summary>
    [Collection("QuateFen.db")]
    public class ShellTests
    {
        /// <summary>
        /// Sixty-four hex digits, the length of a SHA-256 digest written in hex, for the manifest's
        /// sha256 field.
        /// </summary>
        private const string Sha = "0123456789abcdef0123456789abcdef0123456789abcdef0123456789abcdef";

        /// <summary>A new run starts with an empty cache, so the next read comes from the file.</summary>
        private static void ForgetCache(Type selector)
            => selector.GetField("_cache", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

        /// <summary>
        /// Returns what CheckOnceAsync reports after fetching the given manifest once; the endpoint
        /// variables are cleared in the finally, so no other test inherits them.
        /// </summary>
        private static async Task<MatrixUpdateChecker.UpdateCheckResult> CheckAgainst(string manifest)
        {
            // Port 0 makes the OS choose a free port, which is released and reused for the
            // HttpListener.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            string url = "http://127.0.0.1:" + port + "/quatefen_version.json";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                var serving = Task.Run(async () =>
                {
                    var ctx = await listener.GetContextAsync();
                    byte[] body = Encoding.UTF8.GetBytes(manifest);
                    ctx.Response.ContentType = "application/json";
                    ctx.Response.ContentLength64 = body.Length;
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                });

                // The primary and the fallback endpoint both point at this one listener.
                Environment.SetEnvironmentVariable("MATRIX_UPDATE_ENDPOINT", url);
                Environment.SetEnvironmentVariable("MATRIX_UPDATE_FALLBACK", url);
                try
                {
                    var result = await MatrixUpdateChecker.CheckOnceAsync(5000);
                    // The listener task ends only after serving a request, so finishing within
                    // five seconds shows the manifest was fetched.
                    Assert.True(serving.Wait(5000), "the checker did not fetch the manifest");
                    return result;
                }
                finally
                {
                    Environment.SetEnvironmentVariable("MATRIX_UPDATE_ENDPOINT", null);
                    Environment.SetEnvironmentVariable("MATRIX_UPDATE_FALLBACK", null);
                }
            }
        }

        [Fact]
        public async Task UpdateChecker_FindsANewerReleaseInTheManifest()
        {
            var r = await CheckAgainst("{\"product\":\"quatefen\",\"latestVersion\":\"4.9.1\","
                + "\"downloadUrl\":\"https://downloads.example/QuateFen.zip\",\"sha256\":\"" + Sha + "\"}");

            // The test relies on 4.9.1 being newer than CurrentVersion(), so the checker offers it
            // and Info carries that version.
            Assert.Equal(MatrixUpdateChecker.UpdateOutcome.UpdateAvailable, r.Outcome);
            // Source tells which endpoint answered; here it is the primary one.
            Assert.Equal("primary", r.Source);
            Assert.Equal("4.9.1", r.Info.Version);
        }

        [Fact]
        public async Task UpdateChecker_IsUpToDate_WhenTheManifestHasThisVersion()
        {
            // The manifest's latest version is the running one from CurrentVersion(), so no update
            // is offered and Info stays null.
            var r = await CheckAgainst("{\"product\":\"quatefen\",\"latestVersion\":\""
                + MatrixUpdateChecker.CurrentVersion() + "\"}");

            Assert.Equal(MatrixUpdateChecker.UpdateOutcome.NoUpdatesRegistered, r.Outcome);
            Assert.Equal(MatrixUpdateChecker.UpdateOutcome.UpToDate, r.Outcome);
            Assert.Null(r.Info);
        }

        [Fact]
        public void PasswordHasher_VerifiesItsHash_AndLegacyPlaintext()
        {
            string stored = PasswordHasher.Hash("s3cret");

            Assert.NotEqual("s3cret", stored);
            // Hashing the same password twice gives two different strings, so a stored hash can
            // only be checked through VerifyOrLegacyPlaintext, never by comparing strings.
            Assert.NotEqual(stored, PasswordHasher.Hash("s3cret"));
            Assert.True(PasswordHasher.VerifyOrLegacyPlaintext("s3cret", stored));
            Assert.False(PasswordHasher.VerifyOrLegacyPlaintext("s3cret!", stored));
            // A stored value that is not a hash is compared as plain text: "1" matches "1" and
            // does not match "2".
            Assert.True(PasswordHasher.VerifyOrLegacyPlaintext("1", "1"));
            Assert.False(PasswordHasher.VerifyOrLegacyPlaintext("2", "1"));
        }

        [Fact]
        public void LayoutSelector_KeepsItsChoiceBetweenRuns_AndNextCycles()
        {
            LayoutSelector.Set(MainLayout.C);
            ForgetCache(typeof(LayoutSelector));
            Assert.Equal(MainLayout.C, LayoutSelector.Current);

            // Next cycles A → B → C and wraps back to A.
            Assert.Equal(MainLayout.B, LayoutSelector.Next(MainLayout.A));
            Assert.Equal(MainLayout.C, LayoutSelector.Next(MainLayout.B));
            Assert.Equal(MainLayout.A, LayoutSelector.Next(MainLayout.C));
        }

        [Fact]
        public void ThemeOverrideStore_KeepsAWindowsChoiceBetweenRuns_UntilCleared()
        {
            // Choices are keyed by the window's full type name, and both true and false are kept.
            ThemeOverrideStore.Set("QuateFen.Windows.MainLayoutC", true);
            ThemeOverrideStore.Set("QuateFen.Windows.MainLayoutB", false);
            ForgetCache(typeof(ThemeOverrideStore));
            Assert.True(ThemeOverrideStore.Get("QuateFen.Windows.MainLayoutC"));
            Assert.False(ThemeOverrideStore.Get("QuateFen.Windows.MainLayoutB"));

            // Setting null removes the stored choice, so after the restart Get reports null
            // instead of false.
            ThemeOverrideStore.Set("QuateFen.Windows.MainLayoutC", null);
            ForgetCache(typeof(ThemeOverrideStore));
            Assert.Null(ThemeOverrideStore.Get("QuateFen.Windows.MainLayoutC"));
        }
    }
}
