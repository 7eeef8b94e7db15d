using System;
using System.Threading;
using System.Threading.Tasks;

namespace QuateFen.Windows
{
    /// <summary>
    /// Centralized thread-safety guard for Selenium WebDriver operations.
    /// Selenium drivers are NOT thread-safe -- concurrent access from multiple
    /// threads can corrupt driver state, cause "no such session" errors, or hang
    /// the WebDriverWait forever.
    ///
    /// USE: wrap ANY driver operation:
    ///   using (await SeleniumDriverGuard.AcquireAsync())
    ///   {
    ///       driver.FindElement(...).Click();
    ///   }
    ///
    /// OR synchronously:
    ///   using (SeleniumDriverGuard.AcquireSync())
    ///   {
    ///       driver.Navigate().GoToUrl(...);
    ///   }
    ///
    /// The lock is a static semaphore that admits one holder at a time and is not reentrant.
    /// Timeout: 30 seconds by default -- if the lock cannot be acquired within that time
    /// a TimeoutException is thrown so the caller can recover or abort.
    /// </summary>
    public sealed class SeleniumDriverGuard : IDisposable
    {
        /// <summary>
        /// Capacity 1 with initial count 1 admits exactly one holder; a thread that re-acquires
        /// while holding it waits until its own timeout.
        /// </summary>
        private static readonly SemaphoreSlim _gate = new SemaphoreSlim(1, 1);
        private static readonly TimeSpan _defaultTimeout = TimeSpan.FromSeconds(30);
        private bool _released;

        private SeleniumDriverGuard() { }

        /// <summary>
        /// Acquire exclusive access to the driver. Throws TimeoutException if not
        /// acquired within timeout. Callers MUST dispose (use `using` statement).
        /// </summary>
        public static async Task<SeleniumDriverGuard> AcquireAsync(
            TimeSpan? timeout = null, CancellationToken ct = default)
        {
            var t = timeout ?? _defaultTimeout;
            // ConfigureAwait(false) avoids resuming on the WPF dispatcher, which would deadlock if
            // the UI thread were blocked waiting on this call.
            if (!await _gate.WaitAsync(t, ct).ConfigureAwait(false))
            {
                throw new TimeoutException(
                    $"SeleniumDriverGuard: could not acquire driver lock within {t.TotalSeconds} seconds " +
                    $"(likely deadlock — another thread holds the lock).");
            }
            // A new guard is returned per acquisition, so each holder releases its own permit
            // exactly once.
            return new SeleniumDriverGuard();
        }

        /// <summary>Synchronous variant for code paths that cannot be async.</summary>
        public static SeleniumDriverGuard AcquireSync(TimeSpan? timeout = null)
        {
            var t = timeout ?? _defaultTimeout;
            if (!_gate.Wait(t))
            {
                throw new TimeoutException(
                    $"SeleniumDriverGuard: could not acquire driver lock within {t.TotalSeconds} seconds.");
            }
            return new SeleniumDriverGuard();
        }

        public void Dispose()
        {
            // The _released flag makes a double Dispose release the semaphore only once; otherwise
            // a second Release would let two threads in.
            if (_released) return;
            _released = true;
            // A Release beyond the max count throws SemaphoreFullException; it is swallowed so
            // Dispose never throws from a using block.
            try { _gate.Release(); } catch { }
        }
    }
}
