using System;
using System.IO;
using QuateFen.Helper;

namespace QuateFen.Windows
{
    /// <summary>
    /// Persists the user's chosen WhatsApp mode in a tiny file so it survives restarts
    /// without polluting LogInInformation. Defaults to Humanlike because that has no
    /// API dependency.
    /// </summary>
    public static class WhatsAppModeSelector
    {
        private static readonly object _lock = new object();
        private static WhatsAppMode? _cached;

        private static string FilePath
        {
            get
            {
                return Path.Combine(
                    AppDomain.CurrentDomain.BaseDirectory,
                    "whatsapp_mode.cfg");
            }
        }

        public static WhatsAppMode Current
        {
            get
            {
                lock (_lock)
                {
                    // The mode is resolved once per process; later changes to the file are not
                    // picked up except through Set.
                    if (_cached.HasValue) return _cached.Value;

                    try
                    {
                        if (File.Exists(FilePath))
                        {
                            var raw = File.ReadAllText(FilePath).Trim();
                            // "0" (int) or "Humanlike" (string) => Humanlike; "1"/"Vps" => Vps.
                            if (raw == "1" || raw.Equals("Vps", StringComparison.OrdinalIgnoreCase))
                                _cached = WhatsAppMode.Vps;
                            else
                                _cached = WhatsAppMode.Humanlike;
                            return _cached.Value;
                        }

                        // No cfg yet: infer initial mode from globals (Cloud-first default).
                        if (CloudApiClient.Instance.IsEnabled)
                        {
                            _cached = WhatsAppMode.Vps;
                            return _cached.Value;
                        }
                    }
                    catch { }

                    // Reached when inference says not enabled or any read error occurs.
                    _cached = WhatsAppMode.Humanlike;
                    return _cached.Value;
                }
            }
        }

        public static void Set(WhatsAppMode mode)
        {
            lock (_lock)
            {
                // The cache is updated even if the write fails, so the mode holds for this run and
                // only persists if the write succeeds.
                _cached = mode;
                try
                {
                    File.WriteAllText(FilePath, ((int)mode).ToString());
                }
                catch { }
            }
        }
    }
}
