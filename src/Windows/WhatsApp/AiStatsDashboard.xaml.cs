/*
 * Shows statistics over recent AI reply logs. On load or refresh, LoadStats reads up to 500
 * records from AiDb into _allLogs. ApplyFiltersAndRender then turns the records that pass the
 * provider and status filters into display rows for the grid. The KPI counts, token total and cost
 * estimate come from today's records in _allLogs and ignore both filters. Changing a filter
 * re-renders from the cached list without reading the database again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using QuateFen.Helper;

namespace QuateFen.Windows.WhatsApp
{
    /// <summary>
    /// AI cavabları üçün statistika paneli. KPI kartları + sadə siyahı.
    ///
    /// Hər açılışda DB-dən son 500 cavab oxunur və in-memory filter/render edilir.
    /// </summary>
    public partial class AiStatsDashboard : Window
    {
        /// <summary>
        /// Grid-ready copy of one log record, with texts shortened and the chat id trimmed.
        /// CreatedAtUtc is filled with the value converted to local time.
        /// </summary>
        public class DisplayRow
        {
            public long     Id              { get; set; }
            public DateTime CreatedAtUtc    { get; set; }
            public string   Provider        { get; set; }
            public string   ChatId          { get; set; }
            public string   CustomerMessage { get; set; }
            public string   ReplyText       { get; set; }
            public int      TokensUsed      { get; set; }
            public long     LatencyMs       { get; set; }
            public string   WasSentDisplay  { get; set; }
        }

        /// <summary>
        /// Bound as the grid's ItemsSource in the constructor; each render clears it and adds the
        /// rows again, so the binding never has to be replaced.
        /// </summary>
        private readonly System.Collections.ObjectModel.ObservableCollection<DisplayRow> _rows = new System.Collections.ObjectModel.ObservableCollection<DisplayRow>();
        /// <summary>
        /// Cache of the last database read; filtering and the KPIs work only on this list.
        /// </summary>
        private List<AiReplyLog> _allLogs = new List<AiReplyLog>();

        // Xərc-tahmini: 1000 token başına USD, provayderə görə.
        private static readonly Dictionary<string, double> CostPer1000 = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase)
        {
            { "Gemini",  0.0002 },
            { "Claude",  0.0030 },
            { "OpenAI",  0.0005 },
        };

        public AiStatsDashboard()
        {
            InitializeComponent();
            // A failure here is swallowed so the window still opens.
            try { App.ApplyScreenOverride(this); } catch { }
            ReplyGrid.ItemsSource = _rows;
            // Stats load only once the window has loaded and its controls exist.
            Loaded += (s, e) => LoadStats();
        }

        private void LoadStats()
        {
            try
            {
                using (var db = new AiDb())
                {
                    // Replaces the whole cache; if the read throws, the previous list stays and
                    // the grid is not re-rendered.
                    _allLogs = db.ListRecent(500);
                    GenStatus.Text = Helper.Loc.F("Ui.AiStatsDashboard.Loaded", _allLogs.Count);
                }
                ApplyFiltersAndRender();
            }
            catch (Exception ex)
            {
                StatusText.Text = Helper.Loc.F("Ui.AiStatsDashboard.ReadError", ex.Message);
            }
        }

        private void Filter_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Skips rendering until the window has loaded, because LoadStats does the first render
            // itself.
            if (!IsLoaded) return;
            ApplyFiltersAndRender();
        }

        private void Refresh_Click(object sender, RoutedEventArgs e) => LoadStats();

        private void ApplyFiltersAndRender()
        {
            // The Tag of the selected item is the filter value; an empty string or no selection
            // means no provider filter.
            var providerFilter = (ProviderFilter.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
            var statusFilter   = (StatusFilter.SelectedItem   as ComboBoxItem)?.Tag?.ToString() ?? "";

            IEnumerable<AiReplyLog> q = _allLogs;
            if (!string.IsNullOrEmpty(providerFilter))
                q = q.Where(l => string.Equals(l.Provider, providerFilter, StringComparison.OrdinalIgnoreCase));
            // "sent" means sent, not a refusal and no error, the same rule KpiSent uses; any other
            // status tag leaves the list unfiltered.
            if (statusFilter == "sent")
                q = q.Where(l => l.WasSent && !l.IsRefusal && string.IsNullOrEmpty(l.Error));
            else if (statusFilter == "error")
                q = q.Where(l => !string.IsNullOrEmpty(l.Error));
            else if (statusFilter == "refusal")
                q = q.Where(l => l.IsRefusal);

            var filtered = q.ToList();
            _rows.Clear();
            foreach (var l in filtered)
            {
                _rows.Add(new DisplayRow
                {
                    Id              = l.Id,
                    CreatedAtUtc    = l.CreatedAtUtc.ToLocalTime(),
                    Provider        = l.Provider ?? "?",
                    ChatId          = TrimChatId(l.ChatId),
                    CustomerMessage = Shorten(l.CustomerMessage, 80),
                    ReplyText       = Shorten(l.ReplyText, 120),
                    TokensUsed      = l.TokensUsed,
                    LatencyMs       = l.LatencyMs,
                    WasSentDisplay  = l.WasSent ? "✓" : (l.IsRefusal ? "🤷" : "✗"),
                });
            }

            // KPI: bütün _allLogs üzərindən hesabla (filter yoxdur — global KPI).
            var todayStart = DateTime.UtcNow.Date;
            // "Today" starts at UTC midnight, and the stored UTC timestamps are compared against
            // it.
            var todays     = _allLogs.Where(l => l.CreatedAtUtc >= todayStart).ToList();
            KpiToday.Text    = todays.Count.ToString();
            KpiSent.Text     = todays.Count(l => l.WasSent && !l.IsRefusal && string.IsNullOrEmpty(l.Error)).ToString();
            KpiRefusals.Text = todays.Count(l => l.IsRefusal).ToString();
            KpiErrors.Text   = todays.Count(l => !string.IsNullOrEmpty(l.Error)).ToString();

            var tokenSum = todays.Sum(l => (long)l.TokensUsed);
            KpiTokens.Text = tokenSum.ToString("N0");
            double cost = 0;
            // Cost is summed per provider, e.g. 20,000 Claude tokens give 20 × 0.0030 = $0.06.
            // Records with no provider add nothing, and unknown names are charged 0.0005 per 1000.
            foreach (var grp in todays.GroupBy(l => l.Provider ?? ""))
            {
                if (string.IsNullOrEmpty(grp.Key)) continue;
                double per1000;
                if (!CostPer1000.TryGetValue(grp.Key, out per1000)) per1000 = 0.0005;
                var provTokens = grp.Sum(l => (long)l.TokensUsed);
                cost += (provTokens / 1000.0) * per1000;
            }
            KpiCost.Text = "$" + cost.ToString("F4");

            StatusText.Text = Helper.Loc.F("Ui.AiStatsDashboard.Summary", filtered.Count, todays.Count, _allLogs.Count);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        // ───── helpers ─────
        private static string Shorten(string s, int max)
        {
            // Null or empty input is returned as is.
            if (string.IsNullOrEmpty(s)) return s;
            // With max 80, a 100-character message becomes its first 80 characters plus an
            // ellipsis.
            return s.Length <= max ? s : s.Substring(0, max) + "…";
        }
        private static string TrimChatId(string chatId)
        {
            if (string.IsNullOrEmpty(chatId)) return chatId;
            int at = chatId.IndexOf('@');
            // Keeps the part before the first '@', so "12345@x" becomes "12345". A string starting
            // with '@' is returned whole.
            return at > 0 ? chatId.Substring(0, at) : chatId;
        }
    }
}
