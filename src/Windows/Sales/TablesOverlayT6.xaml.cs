/*
 * Shows the tables that a parent sales window supplies in a resizable overlay, where they can be
 * filtered by status and searched by ID, with summary counts and a clock. Each refresh pulls a
 * full list from the parent into _allTables, and ApplyFilter and UpdateKpis rebuild the visible
 * list and the counters from it. A table's status comes only from its Color text: Green is Free,
 * Red is Busy and Yellow is Dirty. Clicking a table or a mode button closes the overlay first and
 * then hands control back to the parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QuateFen.Model;

namespace QuateFen.Windows.Sales
{
    public partial class TablesOverlayT6 : Window
    {
        /// <summary>
        /// Can be null; every handler that calls the parent checks it and just closes the overlay
        /// when it is missing.
        /// </summary>
        private readonly SalesCNewDesV3 _parent;
        private readonly System.Windows.Threading.DispatcherTimer _clockTimer;
        /// <summary>
        /// Unfiltered snapshot from the last refresh. The KPIs always count this whole list, not
        /// what the filters leave visible.
        /// </summary>
        private List<Tables> _allTables = new List<Tables>();

        /// <summary>
        /// Expected values are "All", "Free", "Busy" and "Dirty". Any other value filters nothing
        /// and highlights the All button.
        /// </summary>
        private string _currentStatusFilter = "All";
        private string _currentSearch = "";

        public TablesOverlayT6(SalesCNewDesV3 parent)
        {
            InitializeComponent();
            _parent = parent;

            // Respect screen work area so the window never overflows the screen edges.
            double maxW = SystemParameters.WorkArea.Width - 24;
            // With a work area 1366 wide, maxW is 1342. Because of Math.Max, a work area smaller
            // than MinWidth or MinHeight still leaves the window at that minimum.
            double maxH = SystemParameters.WorkArea.Height - 24;
            if (Width > maxW) Width = Math.Max(MinWidth, maxW);
            if (Height > maxH) Height = Math.Max(MinHeight, maxH);
            try { App.ApplyScreenOverride(this); } catch { /* screen override is optional */ }

            // Update clock every 30s
            _clockTimer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(30)
            };
            // Only minutes are displayed, so a 30-second tick keeps the shown time at most about
            // half a minute late.
            _clockTimer.Tick += (s, e) => UpdateClock();

            // Loading data and starting the timer wait for Loaded, and Closed stops the timer so
            // it does not keep ticking after the window is gone.
            Loaded += OnLoaded;
            Closed += OnClosedInternal;
            // Preview routing sees these keys before a focused child such as the search box does,
            // so Escape, F5 and F11 work from anywhere in the window.
            PreviewKeyDown += OnKeyDown;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            RefreshTablesFromParent();
            UpdateClock();
            _clockTimer.Start();
        }

        private void OnClosedInternal(object sender, EventArgs e)
        {
            _clockTimer?.Stop();
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    Close();
                    e.Handled = true;
                    break;
                case Key.F5:
                    RefreshTablesFromParent();
                    e.Handled = true;
                    break;
                case Key.F11:
                    ToggleFullScreen();
                    e.Handled = true;
                    break;
            }
        }

        private void RefreshTablesFromParent()
        {
            try
            {
                // A null parent, a null result or a thrown exception all end with an empty list,
                // so the steps below never see null.
                _allTables = _parent?.GetTablesSource() ?? new List<Tables>();
            }
            catch (Exception)
            {
                _allTables = new List<Tables>();
            }

            ApplyFilter();
            UpdateKpis();
        }

        private void ApplyFilter()
        {
            // The status and search conditions stack lazily. ToList below evaluates them once and
            // hands that list to the UI.
            IEnumerable<Tables> filtered = _allTables;

            // Status filter
            switch (_currentStatusFilter)
            {
                case "Free":
                    filtered = filtered.Where(t => IsColor(t, "Green"));
                    break;
                case "Busy":
                    filtered = filtered.Where(t => IsColor(t, "Red"));
                    break;
                case "Dirty":
                    filtered = filtered.Where(t => IsColor(t, "Yellow"));
                    break;
                // "All" - no filter
            }

            // Search filter
            if (!string.IsNullOrWhiteSpace(_currentSearch))
            {
                // A plain substring match on the ID's text, so "1" matches tables 1, 10 and 21.
                var q = _currentSearch.Trim();
                filtered = filtered.Where(t =>
                    t.ID.ToString().Contains(q));
            }

            var list = filtered.ToList();
            TablesHost.ItemsSource = list;
            // The empty-state panel appears whenever the filters match nothing, even when tables
            // exist.
            EmptyState.Visibility = (list.Count == 0) ? Visibility.Visible : Visibility.Collapsed;
        }

        private static bool IsColor(Tables t, string expected)
        {
            // A null table or a blank colour matches no status. Such a table counts toward the
            // total only and appears only under the All filter.
            if (t == null || string.IsNullOrWhiteSpace(t.Color)) return false;
            return string.Equals(t.Color.Trim(), expected, StringComparison.OrdinalIgnoreCase);
        }

        private void UpdateKpis()
        {
            int total = _allTables.Count;
            int free = _allTables.Count(t => IsColor(t, "Green"));
            int busy = _allTables.Count(t => IsColor(t, "Red"));
            int dirty = _allTables.Count(t => IsColor(t, "Yellow"));
            // Math.Round uses banker's rounding here, so 1 busy of 8 gives 12.5 and shows 12%,
            // while 3 of 8 gives 37.5 and shows 38%. Zero tables shows 0% and avoids dividing by
            // zero.
            int occupancy = total > 0 ? (int)Math.Round(busy * 100.0 / total) : 0;

            KpiTotal.Text = total.ToString();
            KpiFree.Text = free.ToString();
            KpiBusy.Text = busy.ToString();
            KpiDirty.Text = dirty.ToString();
            KpiOccupancy.Text = occupancy + "%";
        }

        private void UpdateClock()
        {
            TopClock.Text = DateTime.Now.ToString("HH:mm · yyyy/MM/dd");
        }

        // ---------- Event Handlers ----------

        private void Table_Click(object sender, RoutedEventArgs e)
        {
            if (_parent == null)
            {
                Close();
                return;
            }

            var btn = sender as Button;
            if (btn == null) return;

            // -1 marks "no ID found". Any negative result, whether parsed or from the model,
            // cancels the click.
            int tableId = -1;

            // Button content holds the ID text. Prefer that; fall back to the bound table model.
            if (btn.Content != null && int.TryParse(btn.Content.ToString(), out int parsed))
            {
                tableId = parsed;
            }
            else if (btn.DataContext is Tables tableModel)
            {
                tableId = tableModel.ID;
            }

            if (tableId < 0) return;

            // Close the overlay first, then ask the parent window to open the table.
            Close();
            try { _parent.OpenTableById(tableId); } catch (Exception) { /* ignore errors from parent */ }
        }

        private void Header_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // DragMove throws when the left button is not actually held down, so that
                // exception is ignored.
                try { DragMove(); } catch { /* ignore drag errors */ }
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e) => Close();

        private void Refresh_Click(object sender, RoutedEventArgs e) => RefreshTablesFromParent();

        private void FullScreen_Click(object sender, RoutedEventArgs e) => ToggleFullScreen();

        private void Minimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void ToggleFullScreen()
        {
            if (WindowState == WindowState.Maximized)
                WindowState = WindowState.Normal;
            else
                WindowState = WindowState.Maximized;
        }

        // Filter buttons
        private void FilterAll_Click(object sender, RoutedEventArgs e) => SetStatusFilter("All");
        private void FilterFree_Click(object sender, RoutedEventArgs e) => SetStatusFilter("Free");
        private void FilterBusy_Click(object sender, RoutedEventArgs e) => SetStatusFilter("Busy");
        private void FilterDirty_Click(object sender, RoutedEventArgs e) => SetStatusFilter("Dirty");

        private void SetStatusFilter(string filter)
        {
            // The field has to be set first, because both the button styling and ApplyFilter read
            // it.
            _currentStatusFilter = filter;
            UpdateFilterButtonsUi();
            ApplyFilter();
        }

        private void UpdateFilterButtonsUi()
        {
            // Reset all filter buttons to normal
            FilterAll.Style = (Style)FindResource("T6_FilterBtn");
            FilterFree.Style = (Style)FindResource("T6_FilterBtn");
            FilterBusy.Style = (Style)FindResource("T6_FilterBtn");
            FilterDirty.Style = (Style)FindResource("T6_FilterBtn");

            // Highlight active one
            Button active = null;
            switch (_currentStatusFilter)
            {
                case "Free": active = FilterFree; break;
                case "Busy": active = FilterBusy; break;
                case "Dirty": active = FilterDirty; break;
                default: active = FilterAll; break;
            }
            if (active != null)
            {
                active.Style = (Style)FindResource("T6_FilterBtn_Active");
            }
        }

        private void SearchBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Each keystroke filters again against the cached list and does not ask the parent for
            // new data.
            _currentSearch = SearchBox?.Text ?? "";
            ApplyFilter();
        }

        // Mode buttons - delegate to parent safely
        private void ModeDelivery_Click(object sender, RoutedEventArgs e)
        {
            // All four mode handlers follow the same pattern: close the overlay, then call the
            // matching parent method and ignore any exception it throws.
            if (_parent == null) { Close(); return; }
            Close();
            try { _parent.TriggerDeliveryMode(); } catch (Exception) { }
        }

        private void ModeTakeAway_Click(object sender, RoutedEventArgs e)
        {
            if (_parent == null) { Close(); return; }
            Close();
            try { _parent.TriggerTakeAwayMode(); } catch (Exception) { }
        }

        private void ModeTrackDelivery_Click(object sender, RoutedEventArgs e)
        {
            if (_parent == null) { Close(); return; }
            Close();
            try { _parent.TriggerTrackDeliveryMode(); } catch (Exception) { }
        }

        private void ModeWaiting_Click(object sender, RoutedEventArgs e)
        {
            if (_parent == null) { Close(); return; }
            Close();
            try { _parent.TriggerWaitingBillsMode(); } catch (Exception) { }
        }
    }
}
