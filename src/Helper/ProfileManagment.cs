using System;
using System.IO;
using Newtonsoft.Json;
using QuateFen.Model.Helper;

namespace QuateFen.Helper
{
    /// <summary>
    /// Keeps the shop profile (name, address, printers, footer, currency) in MyProf.txt beside the
    /// program, so an update keeps it.
    /// </summary>
    public static class ProfileManagment
    {
        public static string ProfilePath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MyProf.txt");

        /// <summary>
        /// The saved profile, or null while none was saved or the file cannot be read.
        /// </summary>
        public static Profile Load_My()
        {
            try
            {
                if (!File.Exists(ProfilePath)) return null;
                return JsonConvert.DeserializeObject<Profile>(File.ReadAllText(ProfilePath));
            }
            catch (Exception ex)
            {
                ErrorLog.Write(ex, "ProfileManagment.Load_My");
                return null;
            }
        }

        public static void SaveProfile(Profile profile)
        {
            File.WriteAllText(ProfilePath, JsonConvert.SerializeObject(profile, Formatting.Indented));
        }
    }
}
