/*
 * Holds the process-wide current edition and its display name, which start as Trial until
 * LicenseManager overwrites both.
 */
using System.Windows;
using System.Windows.Controls;
using QuateFen.Model;

namespace QuateFen.Helper
{
    public static class AppPermissions
    {
        public const int TrialDays = 7;

        public static MatrixVersion CurrentVersion { get; set; } = MatrixVersion.Trial;
        public static string LicenseName { get; set; } = "نسخة تجريبية";
    }
}
