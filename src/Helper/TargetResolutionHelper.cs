/*
 * Reads the window size preset stored in Configs.TargetResolution and applies it to WPF windows.
 * "Auto", a blank value or any key outside Presets leaves a window's own sizing untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using QuateFen.Model;

namespace QuateFen.Helper
{
    
    public static class TargetResolutionHelper
    {
        public const string Auto = "Auto";

        
        /// <summary>
        /// Keys must match the stored setting exactly, since the dictionary uses the default
        /// case-sensitive comparer. Sizes are in WPF device-independent units.
        /// </summary>
        public static readonly Dictionary<string, Size> Presets = new Dictionary<string, Size>
        {
            { "1024x768",  new Size(1024, 768)  },
            { "1366x768",  new Size(1366, 768)  },
            { "1280x1024", new Size(1280, 1024) }
        };

        
        public static string CurrentKey()
        {
            try
            {
                // Checks already-loaded Configs first to avoid a query, then falls back to
                // querying the database. Any failure yields Auto.
                string s = My.Entities?.Configs?.Local?.FirstOrDefault()?.TargetResolution
                        ?? My.Entities?.Configs?.FirstOrDefault()?.TargetResolution;
                return string.IsNullOrWhiteSpace(s) ? Auto : s;
            }
            catch { return Auto; }
        }

        
        public static void Apply(Window w)
        {
            try
            {
                string key = CurrentKey();
                Size sz;
                if (key == Auto || !Presets.TryGetValue(key, out sz)) return;

                // A maximized window ignores Width and Height, so it is set to Normal first.
                w.WindowState = WindowState.Normal;
                // The window minimum wins over the preset, e.g. MinWidth 1100 with the 1024x768
                // preset gives width 1100.
                w.Width  = Math.Max(w.MinWidth,  sz.Width);
                w.Height = Math.Max(w.MinHeight, sz.Height);
                w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                w.ResizeMode = ResizeMode.CanResize;
            }
            catch { }
        }
    }
}
