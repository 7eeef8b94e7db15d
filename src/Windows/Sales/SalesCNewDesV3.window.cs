/*
 * Handles session ending, the theme and window chrome, and bill rollback for the sales window.
 * EndSession finds the device's running session through GetSessionByDeviceName. It finalises that
 * copy and then writes the end time, duration, cost and finished status to a matching row in a
 * fresh MatrixEntities context. UpdateSessionStatus marks running rows whose EndTime has passed as
 * finished. Theme changes write hex brushes into window and DataGrid resources, and
 * RollbackFailedBillSave detaches unsaved bill state from the shared My.Entities context.
 */
using QuateFen.Helper;
using QuateFen.Model;
using System;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Data.Entity.Infrastructure;
using System.Transactions;
using MaterialDesignThemes.Wpf;
using ZXing;

namespace QuateFen.Windows.Sales
{
    public partial class SalesCNewDesV3 : Elysium.Controls.Window
    {
        private void EndSession(string deviceName)
        {
            // Fetch session details
            PlayStationSession updatedSession = GetSessionByDeviceName(deviceName);
            // A null result means no row has the running status with an EndTime still in the
            // future, so nothing is changed and no summary is shown.
            if (updatedSession == null)
            {
                MessageBox.Show(Loc.F("Msg.SalesCNewDesV3.SessionNotFound", deviceName), Loc.T("Common.Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // The duration is taken once here and reused for the database row and the summary.
            // Whole minutes are truncated, so 95.8 minutes is stored as 95.
            TimeSpan sessionDuration = DateTime.Now - updatedSession.StartTime;
            updatedSession.EndTime = DateTime.Now;
            updatedSession.SessionDuration = (int)sessionDuration.TotalMinutes;
            updatedSession.CalculateTotalCost();
            updatedSession.Type = "تم الإنتهاء";

            // Immediate UI update
            UpdateRemainingTimeDisplay(updatedSession);

            // Update the session in the database
            using (var context = new MatrixEntities())
            {
                // The session from GetSessionByDeviceName came from a context that has already
                // been disposed, so its edits are not tracked. The row is therefore looked up
                // again here and updated in this context.
                var sessionInDb = context.PlayStationSessions
                    .FirstOrDefault(s => s.DeviceName == deviceName && s.Type == "جاري" && s.EndTime > DateTime.Now);
                if (sessionInDb != null)
                {
                    sessionInDb.EndTime = DateTime.Now;
                    sessionInDb.SessionDuration = (int)sessionDuration.TotalMinutes;
                    sessionInDb.TotalCost = updatedSession.TotalCost;
                    sessionInDb.Type = "تم الإنتهاء";
                    context.SaveChanges();
                }
                else
                {
                    // The summary below is still shown after this error, using the values computed
                    // in memory.
                    MessageBox.Show(Loc.F("Msg.SalesCNewDesV3.NoActiveSession", deviceName), Loc.T("Common.Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            // Show the summary message
            MessageBox.Show(
                Loc.F("Msg.SalesCNewDesV3.SessionEndedSummary",
                      deviceName, sessionDuration.TotalMinutes,
                      updatedSession.TotalCost, "\n",
                      Loc.CurrencyName(false)),
                Loc.T("Common.Warning"),
                MessageBoxButton.OK,
                MessageBoxImage.Information);

            // Refresh UI
            countdownTimer.Stop();
            TriggerSessionEndNotification(currentSession);
            RefreshDeviceDisplay(deviceName);
        }


        /// <summary>
        /// Only rows with the running status and an EndTime later than now count as active. When
        /// several match, the one with the latest StartTime wins. The entity is returned after its
        /// context is disposed, so changes to it are not saved by themselves.
        /// </summary>
        private PlayStationSession GetSessionByDeviceName(string deviceName)
        {
            using (var context = new MatrixEntities())
            {
                return context.PlayStationSessions
                              .Where(s => s.DeviceName == deviceName && s.Type == "جاري" && s.EndTime > DateTime.Now)
                              .OrderByDescending(s => s.StartTime)
                              .FirstOrDefault(); // Get the latest session
            }
        }


        private void UpdateSessionStatus()
        {
            using (var context = new MatrixEntities())
            {
                // The status filter runs in SQL. The EndTime comparison runs in memory after the
                // first ToList, against the clock at that moment.
                var activeSessions = context.PlayStationSessions
                    .Where(s => s.Type == "جاري")
                    .ToList()
                    .Where(s => s.EndTime < DateTime.Now)
                    .ToList();

                foreach (var session in activeSessions)
                {
                    session.Type = "تم الإنتهاء";
                }

                // One SaveChanges covers every expired row. With no matches it saves nothing.
                context.SaveChanges();
            }
        }


        private void ToggleSearchMode_Checked(object sender, RoutedEventArgs e)
        {
            // Switch to Search Mode
            sc_Img.Visibility = Visibility.Collapsed; // Hide Picture Menu
            st_Pro.Visibility = Visibility.Visible; // Show Search Panel

            MessageBox.Show(Loc.T("Msg.Cashier.SwitchedToSearchMode"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void ToggleSearchMode_Unchecked(object sender, RoutedEventArgs e)
        {
            // Switch to Picture Menu Mode
            sc_Img.Visibility = Visibility.Visible; // Show Picture Menu
            st_Pro.Visibility =  Visibility.Collapsed; // Hide Search Panel

            MessageBox.Show(Loc.T("Msg.Cashier.SwitchedToPictureMenu"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so the state is checked first.
            if (e.ButtonState == System.Windows.Input.MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void MinimizeBtnClick(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void MaximizeBtnClick(object sender, RoutedEventArgs e)
        {
            // The same button switches between maximized and normal.
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        private void ThemeToggleBtn_Click(object sender, RoutedEventArgs e)
        {
            // The new state is stored under the window type's full name before it is applied, so
            // the choice is kept per window type.
            _isDark = !_isDark;
            ThemeOverrideStore.Set(typeof(SalesCNewDesV3).FullName, _isDark);
            QuateFen.App.ApplyThemeToWindow(this, _isDark);
            UpdateDataGridTheme(CartProducts, _isDark);
            UpdateDataGridTheme(Products, _isDark);
            if (ThemeToggleIcon != null)
            {
                // When dark, the icon shows the sun, which marks the switch back to light.
                ThemeToggleIcon.Kind = _isDark
                    ? PackIconKind.WeatherSunny
                    : PackIconKind.WeatherNight;
            }
        }

        private void TablesLayoutBtn_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new TablesLayoutChooser { Owner = this };
            // ShowDialog returns a nullable bool, so "== true" treats a closed or cancelled dialog
            // as no choice.
            if (dlg.ShowDialog() == true && dlg.SelectedLayout.HasValue)
            {
                TablesLayoutSelector.Set(dlg.SelectedLayout.Value);
                // The layout is stored before reloading. Any exception from LoadTable is
                // discarded, so the stored choice stays even if the reload fails.
                try { LoadTable(); } catch { }
            }
        }

        /// <summary>
        /// Overwrites named brushes in the window's own resources. Elements that use these keys as
        /// DynamicResource pick up the new brush, while StaticResource users keep the old one.
        /// </summary>
        private void ApplySalesTheme(bool dark)
        {
            // Update DynamicResources used by Sales window
            var r = this.Resources;
            if (dark)
            {
                r["BgMain"] = Brush("#0F1117");
                r["BgSurface"] = Brush("#1A1D27");
                r["BgCard"] = Brush("#1E2235");
                r["BgNav"] = Brush("#13151F");
                r["BorderCol"] = Brush("#2A2D45");
                r["TextPri"] = Brush("#E8EAFF");
                r["TextSec"] = Brush("#6B7299");
                r["NavSelected"] = Brush("#252B50");
                r["ThemeBgMain"] = Brush("#0F1117");
                r["ThemeBgCard"] = Brush("#1E2235");
                r["ThemeBgInput"] = Brush("#252B50");
                r["ThemeAccentBlue"] = Brush("#4F6EF7");
                r["ThemeAccentRed"] = Brush("#EF4444");
            }
            else
            {
                r["BgMain"] = Brush("#F8FAFC");
                r["BgSurface"] = Brush("#FFFFFF");
                r["BgCard"] = Brush("#F1F5F9");
                r["BgNav"] = Brush("#1E293B");
                r["BorderCol"] = Brush("#CBD5E1");
                r["TextPri"] = Brush("#0F172A");
                r["TextSec"] = Brush("#475569");
                r["NavSelected"] = Brush("#E2E8F0");
                r["ThemeBgMain"] = Brush("#F8FAFC");
                r["ThemeBgCard"] = Brush("#F1F5F9");
                r["ThemeBgInput"] = Brush("#FFFFFF");
                r["ThemeAccentBlue"] = Brush("#2563EB");
                r["ThemeAccentRed"] = Brush("#DC2626");
            }

            // Update DataGrid controls
            UpdateDataGridTheme(CartProducts, dark);
            UpdateDataGridTheme(Products, dark);
        }

        /// <summary>
        /// Puts MaterialDesign brush keys into the grid's own resources. Lookups inside the grid
        /// find these before the app-level MaterialDesign palette.
        /// </summary>
        private void UpdateDataGridTheme(DataGrid grid, bool dark)
        {
            // A null grid is skipped so callers need no check.
            if (grid == null) return;

            // A new header style is built on each call. Both branches install it, so column header
            // text is black in dark and light mode alike.
            var blackHeaderStyle = new System.Windows.Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader))
            {
                Setters = { new Setter(System.Windows.Controls.Control.ForegroundProperty, System.Windows.Media.Brushes.Black) }
            };

            if (dark)
            {
                grid.Resources["MaterialDesignPaper"] = Brush("#1E2235"); // BgCard
                grid.Resources["MaterialDesignBody"] = Brush("#E8EAFF"); // TextPri

                grid.Resources["MaterialDesignColumnHeader"] = Brush("#252B50"); // NavSelected
                grid.Resources["MaterialDesignSelection"] = Brush("#252B50"); // Selection
                grid.Resources["MaterialDesignDivider"] = Brush("#2A2D45"); // BorderCol
                grid.Resources["MaterialDesignDataGridRowHoverBackground"] = Brush("#252B50"); // Hover
                
                grid.Resources[typeof(System.Windows.Controls.Primitives.DataGridColumnHeader)] = blackHeaderStyle;
            }
            else
            {
                grid.Resources["MaterialDesignPaper"] = Brush("#FFFFFF");
                grid.Resources["MaterialDesignBody"] = Brush("#0F172A");

                grid.Resources["MaterialDesignColumnHeader"] = Brush("#E2E8F0"); // NavSelected
                grid.Resources["MaterialDesignSelection"] = Brush("#CBD5E1"); // Selection
                grid.Resources["MaterialDesignDivider"] = Brush("#E2E8F0");
                grid.Resources["MaterialDesignDataGridRowHoverBackground"] = Brush("#F1F5F9"); // Hover
                
                grid.Resources[typeof(System.Windows.Controls.Primitives.DataGridColumnHeader)] = blackHeaderStyle;
            }
        }

        /// <summary>
        /// ColorConverter parses strings such as "#1E2235" into an opaque colour and throws
        /// FormatException on text it cannot parse. Each call returns a new brush.
        /// </summary>
        private static System.Windows.Media.SolidColorBrush Brush(string hex)
        {
            return new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));
        }

        /// <summary>
        /// Keeps a discount within 0 to 100: 120 becomes 100 and -5 becomes 0.
        /// </summary>
        private static decimal ClampDiscountPercent(decimal pct)
        {
            if (pct < 0m) return 0m;
            if (pct > 100m) return 100m;
            return pct;
        }

        /// <summary>
        /// Negative payments become 0. The upper cap applies only when billTotal is positive: 150
        /// against a total of 100 gives 100, but against a total of 0 it stays 150.
        /// </summary>
        internal static decimal ClampInitialPayment(decimal amount, decimal billTotal)
        {
            if (amount < 0m) return 0m;
            if (billTotal > 0m && amount > billTotal) return billTotal;
            return amount;
        }

        private void RollbackFailedBillSave()
        {
            // Detaches the local Bill/BillItem/Payment state and reloads the
            // customer from the database after a failed bill save.
            var context = My.Entities;
            // The customer is captured before the bill is detached, so it can still be reloaded
            // below.
            var cust = CurrentBill?.Customer;

            if (CurrentBill != null)
            {
                // Each collection is copied with ToList before its entities are detached. The loop
                // then runs over a snapshot rather than the live navigation collection.
                if (CurrentBill.Payments != null)
                    foreach (var p in CurrentBill.Payments.ToList())
                        context.Entry(p).State = EntityState.Detached;
                if (CurrentBill.BillItems != null)
                    foreach (var bi in CurrentBill.BillItems.ToList())
                        context.Entry(bi).State = EntityState.Detached;
                // The bill itself is detached last, after its payments and items.
                context.Entry(CurrentBill).State = EntityState.Detached;
            }

            // Any DAL rows added in memory get detached too.
            foreach (var daftarEntry in context.ChangeTracker
                                                .Entries<DaftarToDay>()
                                                .Where(x => x.State == EntityState.Added)
                                                .ToList())
            {
                // The tracker's entries were copied with ToList above, because changing an entry's
                // state while enumerating the tracker itself would change the set being
                // enumerated.
                daftarEntry.State = EntityState.Detached;
            }

            if (cust != null)
            {
                var custEntry = context.Entry(cust);
                // Reload reads the row from the database, so it needs an entity that is tracked
                // and already stored. A detached or newly added customer has nothing to reload
                // from.
                if (custEntry.State != EntityState.Detached &&
                    custEntry.State != EntityState.Added)
                {
                    // This overwrites the customer's in-memory values with the database values and
                    // discards any changes made during the failed save.
                    custEntry.Reload();
                }
            }
        }
    }
}
