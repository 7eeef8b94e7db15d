using System;
using System.IO;
using Newtonsoft.Json;

namespace QuateFen.Helper
{
    /// <summary>
    /// Keeps UsageState as JSON beside the other licence files, in
    /// %APPDATA%\QuateFenData\usage_state.dat, protected through DpapiStore like MatrixLicense.dat
    /// and last_run.dat.
    /// </summary>
    public static class UsageStateStore
    {
        /// <summary>Layout version written into UsageState.Schema.</summary>
        public const int CurrentSchema = 1;

        private static string StatePath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "QuateFenData", "usage_state.dat");

        /// <summary>
        /// A missing or unreadable file gives a fresh state (no strikes, counter 0), as DpapiStore
        /// cannot tell the two apart.
        /// </summary>
        public static UsageState Load()
        {
            try
            {
                string json = DpapiStore.LoadString(StatePath);
                if (!string.IsNullOrEmpty(json))
                {
                    var state = JsonConvert.DeserializeObject<UsageState>(json);
                    if (state != null) return state;
                }
            }
            catch (Exception) { }
            return new UsageState { Schema = CurrentSchema };
        }

        public static void Save(UsageState state)
        {
            if (state == null) return;
            state.Schema = CurrentSchema;
            DpapiStore.SaveString(StatePath, JsonConvert.SerializeObject(state));
        }
    }
}
