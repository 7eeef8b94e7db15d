/*
 * Edits the AI reply settings: provider, model, strategy, API key, system prompt, token limit,
 * temperature and history length. The constructor loads the saved AiSettings into _working, moves
 * retired Gemini models to the default in memory only, and fills the controls. CollectFromUi
 * builds a new AiSettings from the controls, and both Test and Save use it, so an unsaved edit can
 * be tested first. ApiBaseUrl has no control and is copied over from _working unchanged. Save
 * persists the collected settings and closes the window; Cancel closes it without saving.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace QuateFen.Windows.WhatsApp
{
    public partial class AiSettingsWindow : Window
    {
        /// <summary>الإعدادات المحمّلة التي تُعرض في الـ UI.</summary>
        private AiSettings _working;

        /// <summary>
        /// The two fields work as a pair: while _keyVisible is true, _keyVisibleBox has taken
        /// ApiKeyBox's place in the layout and holds the key being edited.
        /// </summary>
        private bool _keyVisible = false;
        private System.Windows.Controls.TextBox _keyVisibleBox;

        /// <summary>
        /// The first entry in each list is the default that UpdateModelComboFromProvider and
        /// ProviderCombo_SelectionChanged fall back to.
        /// </summary>
        static readonly string[] GeminiModels = { "gemini-2.0-flash", "gemini-2.0-flash-lite", "gemini-1.5-flash", "gemini-1.5-flash-8b" };
        static readonly string[] ClaudeModels = { "claude-3-5-haiku-latest", "claude-3-5-sonnet-latest", "claude-haiku-4-5-20251001", "claude-sonnet-4-5-20250929" };
        static readonly string[] OpenAIModels = { "gpt-4o-mini", "gpt-4o", "gpt-4.1-mini", "gpt-4.1" };

        public AiSettingsWindow()
        {
            InitializeComponent();
            try { App.ApplyScreenOverride(this); } catch { }
            _working = AiSettings.Load();

            // Migration: الـ Gemini القديم كان يحفظ نماذج تقاعدت على السيرفر أو لم تعد متاحة لمفاتيح الخطة المجانية.
            // الموديلات الحالية لـ Gemini المعتمدة تقع ضمن GeminiModels أدناه: gemini-2.0-flash (الافتراضي) و 2.0-flash-lite و 1.5-flash و 1.5-flash-8b.
            // النماذج القديمة (gemini-1.5-pro, gemini-pro, gemini-2.0-flash-exp) نرفعها للافتراضي في الـ UI فقط —
            // لا نحفظ تلقائياً؛ المستخدم يضغط Save عند الرضا عن الموديل الجديد.
            if (string.Equals(_working.Provider, "Gemini", StringComparison.OrdinalIgnoreCase)
                && new[] { "gemini-1.5-pro", "gemini-pro", "gemini-2.0-flash-exp" }
                    .Any(d => string.Equals(_working.Model, d, StringComparison.OrdinalIgnoreCase)))
            {
                // Only _working is changed here; the stored settings keep the old model until the
                // user presses Save.
                _working.Model = "gemini-2.0-flash";
            }

            LoadIntoUi();
            UpdateStatus(QuateFen.Helper.Loc.T("Ui.AiSettingsWindow.Loaded"));
        }

        /// <summary>
        /// The model list is filled before the saved model text is applied, so a saved model that
        /// is not in the list still appears as the combo text.
        /// </summary>
        private void LoadIntoUi()
        {
            // Provider
            SelectComboByTag(ProviderCombo, _working.Provider ?? "");
            // This runs from the constructor, before IsLoaded is true, so
            // ProviderCombo_SelectionChanged skips it and doesn't replace the saved model with the
            // first list entry.
            UpdateModelComboFromProvider(_working.Provider);

            // Strategy
            SelectComboByTag(StrategyCombo, ((int)_working.Strategy).ToString());

            // Model
            if (!string.IsNullOrEmpty(_working.Model))
                ModelCombo.Text = _working.Model;

            // API Key
            ApiKeyBox.Password = _working.ApiKey ?? "";

            // System Prompt
            SystemPromptBox.Text = _working.SystemPrompt ?? "";

            // Tokens
            MaxTokensSlider.Value = _working.MaxTokens;
            MaxTokensLabel.Text = _working.MaxTokens.ToString();

            // Temperature
            TemperatureSlider.Value = _working.Temperature;
            TemperatureLabel.Text = _working.Temperature.ToString("0.0");

            // History
            HistorySlider.Value = _working.HistoryTurns;
            HistoryLabel.Text = _working.HistoryTurns.ToString();
        }

        /// <summary>
        /// Selects the first item whose Tag matches, ignoring case. When nothing matches, for
        /// example an empty provider, the first item is selected so the combo is never left blank.
        /// </summary>
        private static void SelectComboByTag(ComboBox cb, string tag)
        {
            for (int i = 0; i < cb.Items.Count; i++)
            {
                if (cb.Items[i] is ComboBoxItem it &&
                    string.Equals(it.Tag?.ToString() ?? "", tag, StringComparison.OrdinalIgnoreCase))
                {
                    cb.SelectedIndex = i;
                    return;
                }
            }
            if (cb.Items.Count > 0) cb.SelectedIndex = 0;
        }

        /// <summary>
        /// Rebuilds the model list for a provider. "openai", "chatgpt" and "gpt" share one list; an
        /// unknown provider leaves the list empty and the fallback as "". The typed model text is
        /// replaced only when it is empty.
        /// </summary>
        private void UpdateModelComboFromProvider(string provider)
        {
            ModelCombo.Items.Clear();
            string[] modelList = null;
            string fallback = "";

            switch ((provider ?? "").Trim().ToLowerInvariant())
            {
                case "gemini":
                    modelList = GeminiModels;
                    fallback = GeminiModels[0];
                    break;
                case "claude":
                    modelList = ClaudeModels;
                    fallback = ClaudeModels[0];
                    break;
                case "openai": case "chatgpt": case "gpt":
                    modelList = OpenAIModels;
                    fallback = OpenAIModels[0];
                    break;
            }

            if (modelList != null)
            {
                foreach (var m in modelList)
                    ModelCombo.Items.Add(m);
            }

            // لو نص الموديل فاضي، ضع الافتراضي
            if (string.IsNullOrEmpty(ModelCombo.Text))
                ModelCombo.Text = fallback;
        }

        /// <summary>
        /// Only changes the user makes after the window has loaded reset the model to the new
        /// provider's first entry.
        /// </summary>
        private void ProviderCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsLoaded) return;
            var cb = ProviderCombo.SelectedItem as System.Windows.Controls.ComboBoxItem;
            var provider = cb?.Tag?.ToString() ?? "";
            UpdateModelComboFromProvider(provider);
            if (ModelCombo.Items.Count > 0)
                ModelCombo.Text = ModelCombo.Items[0].ToString();
        }

        // === Sliders ===
        private void MaxTokensSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The null check is needed because slider value changes can fire while
            // InitializeComponent is still building the window, before the label field is
            // assigned.
            if (MaxTokensLabel != null)
                MaxTokensLabel.Text = ((int)e.NewValue).ToString();
        }

        private void TemperatureSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (TemperatureLabel != null)
                TemperatureLabel.Text = e.NewValue.ToString("0.0");
        }

        private void HistorySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (HistoryLabel != null)
                HistoryLabel.Text = ((int)e.NewValue).ToString();
        }

        /// <summary>
        /// Toggles the key's visibility by swapping ApiKeyBox for a plain TextBox at the same child
        /// index and grid column. The key text is carried across in both directions, so edits made
        /// in either box are kept.
        /// </summary>
        private void ShowKeyBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!_keyVisible)
            {
                // convert password box → visible text box
                var parent = ApiKeyBox.Parent as System.Windows.Controls.Grid;
                // If the PasswordBox isn't directly inside a Grid, the toggle does nothing and
                // _keyVisible stays unchanged.
                if (parent == null) return;
                _keyVisibleBox = new System.Windows.Controls.TextBox
                {
                    Text = ApiKeyBox.Password,
                    Padding = ApiKeyBox.Padding,
                    Background = ApiKeyBox.Background,
                    Foreground = ApiKeyBox.Foreground
                };
                System.Windows.Controls.Grid.SetColumn(_keyVisibleBox, System.Windows.Controls.Grid.GetColumn(ApiKeyBox));
                var idx = parent.Children.IndexOf(ApiKeyBox);
                parent.Children.RemoveAt(idx);
                parent.Children.Insert(idx, _keyVisibleBox);
                _keyVisible = true;
            }
            else
            {
                var parent = _keyVisibleBox.Parent as System.Windows.Controls.Grid;
                if (parent == null) return;
                // The visible text is copied back before the swap, so a key edited while it was
                // shown isn't lost.
                ApiKeyBox.Password = _keyVisibleBox.Text;
                var idx = parent.Children.IndexOf(_keyVisibleBox);
                parent.Children.RemoveAt(idx);
                parent.Children.Insert(idx, ApiKeyBox);
                _keyVisibleBox = null;
                _keyVisible = false;
            }
        }

        private string GetCurrentApiKey()
        {
            // Reads whichever box is currently shown; ApiKeyBox.Password may be stale while the
            // visible box is active.
            if (_keyVisible && _keyVisibleBox != null) return _keyVisibleBox.Text;
            return ApiKeyBox.Password;
        }

        /// <summary>يقرأ الحقول من الـ UI ويرجعها كإعدادات جديدة.</summary>
        private AiSettings CollectFromUi()
        {
            // A new object is built rather than _working being changed, so testing doesn't touch
            // the loaded settings.
            var s = new AiSettings();
            var provItem = ProviderCombo.SelectedItem as ComboBoxItem;
            s.Provider = provItem?.Tag?.ToString() ?? "";

            var stratItem = StrategyCombo.SelectedItem as ComboBoxItem;
            int stratInt = 0;
            // A missing or non-numeric Tag leaves stratInt at 0, so the strategy falls back to the
            // enum value 0.
            int.TryParse(stratItem?.Tag?.ToString() ?? "0", out stratInt);
            s.Strategy = (AiStrategy)stratInt;

            s.Model = ModelCombo.Text?.Trim() ?? "";
            s.ApiKey = GetCurrentApiKey() ?? "";
            s.SystemPrompt = SystemPromptBox.Text ?? "";
            s.MaxTokens = (int)MaxTokensSlider.Value;
            // Rounding removes slider noise, for example 0.8499999 becomes 0.85; MaxTokens and
            // HistoryTurns are truncated to whole numbers.
            s.Temperature = Math.Round(TemperatureSlider.Value, 2);
            s.HistoryTurns = (int)HistorySlider.Value;
            // Not on screen: the address override set in the cfg file is kept.
            s.ApiBaseUrl = _working.ApiBaseUrl;

            return s;
        }

        /// <summary>
        /// Tests the unsaved settings from the controls with a 30-second timeout, after the same
        /// provider and key checks as Save.
        /// </summary>
        private async void TestBtn_Click(object sender, RoutedEventArgs e)
        {
            var s = CollectFromUi();
            if (string.IsNullOrEmpty(s.Provider))
            {
                UpdateStatus(QuateFen.Helper.Loc.T("Ui.AiSettingsWindow.ChooseProvider"), warn: true);
                return;
            }
            if (string.IsNullOrEmpty(s.ApiKey))
            {
                UpdateStatus(QuateFen.Helper.Loc.T("Ui.AiSettingsWindow.EnterApiKey"), warn: true);
                return;
            }

            UpdateStatus(QuateFen.Helper.Loc.T("Msg.Cloud.Testing"));
            try
            {
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
                var testMsg = "السلام عليكم. أنا بختبر الاتصال بـ " + s.Provider + ". رد بكلمة قصيرة.";
                var result = await AiReplyEngine.Instance.TestGenerateAsync(testMsg, s, cts.Token);

                if (!string.IsNullOrEmpty(result.Error))
                {
                    UpdateStatus(QuateFen.Helper.Loc.F("Ui.AiSettingsWindow.TestFailed", result.Error), warn: true);
                    return;
                }

                // The reply text is cut to 200 characters for the status line, together with
                // latency and token usage.
                UpdateStatus(QuateFen.Helper.Loc.F("Ui.AiSettingsWindow.TestOk", Truncate(result.Text, 200), result.LatencyMs, result.TokensUsed), success: true);
            }
            catch (Exception ex)
            {
                UpdateStatus(QuateFen.Helper.Loc.F("Ui.AiSettingsWindow.Error", ex.Message), warn: true);
            }
        }

        private void SaveBtn_Click(object sender, RoutedEventArgs e)
        {
            // Save runs before InvalidateCache and before closing; if Save throws, the window
            // stays open and shows the error.
            var s = CollectFromUi();
            try
            {
                s.Save();
                AiSettings.InvalidateCache();
                UpdateStatus(QuateFen.Helper.Loc.T("Ui.AiSettingsWindow.Saved"), success: true);
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                UpdateStatus(QuateFen.Helper.Loc.F("Ui.AiSettingsWindow.SaveError", ex.Message), warn: true);
            }
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// warn takes priority over success; when neither is set, the text is gray.
        /// </summary>
        private void UpdateStatus(string text, bool warn = false, bool success = false)
        {
            StatusText.Text = text;
            if (warn) StatusText.Foreground = System.Windows.Media.Brushes.Orange;
            else if (success) StatusText.Foreground = System.Windows.Media.Brushes.LightGreen;
            else StatusText.Foreground = System.Windows.Media.Brushes.Gray;
        }

        private static string Truncate(string s, int max)
        {
            // A 250-character string with max 200 becomes its first 200 characters plus "...", 203
            // in total.
            if (string.IsNullOrEmpty(s)) return "";
            return s.Length > max ? s.Substring(0, max) + "..." : s;
        }
    }
}
