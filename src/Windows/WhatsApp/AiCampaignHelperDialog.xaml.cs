/*
 * Builds WhatsApp marketing message drafts with an AI provider from a short brief the user types
 * or fills in from a template. GenerateBtn_Click checks the brief and the saved AiSettings, picks
 * a provider by name, and sends one request that asks for three variants marked VARIANT_1 to
 * VARIANT_3. ParseVariants splits the reply at those markers, and RenderVariants turns each
 * variant into an editable card. A card's copy button puts that card's current text on the
 * clipboard. StatusText is the single place where every step reports progress, warnings and
 * errors.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace QuateFen.Windows.WhatsApp
{
    public partial class AiCampaignHelperDialog : Window
    {
        public AiCampaignHelperDialog()
        {
            InitializeComponent();
            // Any exception from the screen override is ignored, so the dialog still opens.
            try { App.ApplyScreenOverride(this); } catch { }
        }

        private void TplDiscount_Click(object sender, RoutedEventArgs e)
        {
            // Each template button replaces the whole brief rather than appending to it, and each
            // template is long enough to pass the 10-character check in GenerateBtn_Click.
            BriefBox.Text = "خصم 25% على كل المنيو لمدة 3 أيام — لكل العملاء القدامى. الطلب عن طريق الواتساب أو الموقع.";
        }

        private void TplNewMenu_Click(object sender, RoutedEventArgs e)
        {
            BriefBox.Text = "إطلاق منيو جديد — أصناف صيفية + مشروبات منعشة. ادعوا العميل لتجربتها مع صورة جذابة.";
        }

        private void TplOccasion_Click(object sender, RoutedEventArgs e)
        {
            BriefBox.Text = "تهنئة بمناسبة عيد الفطر مع عرض خاص: حلويات مجانية مع أي طلب فوق 200 جنيه.";
        }

        private void TplAnnounce_Click(object sender, RoutedEventArgs e)
        {
            BriefBox.Text = "إعلان: المطعم سيكون متاحاً 24 ساعة طوال شهر رمضان. خدمة التوصيل سريعة لكل مناطق التغطية.";
        }

        /// <summary>
        /// Runs the whole generate flow: brief check, settings check, provider choice, one awaited
        /// request, then parsing and rendering. Each early exit leaves a coloured message in
        /// StatusText.
        /// </summary>
        private async void GenerateBtn_Click(object sender, RoutedEventArgs e)
        {
            string brief = (BriefBox.Text ?? "").Trim();
            // The length is measured after trimming, so surrounding whitespace doesn't count; a
            // 7-character brief such as "خصم 25%" is rejected.
            if (brief.Length < 10)
            {
                StatusText.Text = QuateFen.Helper.Loc.T("Msg.WhatsApp.OfferDescriptionTooShort");
                StatusText.Foreground = System.Windows.Media.Brushes.Orange;
                return;
            }

            // نحمل settings الحالية
            var settings = AiSettings.Load();
            // Both a provider name and an API key are required; the model may be empty and is
            // passed through as it is.
            if (string.IsNullOrEmpty(settings.Provider) || string.IsNullOrEmpty(settings.ApiKey))
            {
                StatusText.Text = QuateFen.Helper.Loc.T("Msg.WhatsApp.AiNotConfigured");
                StatusText.Foreground = System.Windows.Media.Brushes.Orange;
                return;
            }

            // Uses the visible text of the selected tone item, with a fixed Egyptian-friendly tone
            // when nothing is selected.
            string tone = (ToneCombo.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "مصرية ودودة";

            // بناء الـ prompt لـ AI
            string briefPrompt =
                "اكتب 3 variants لرسالة WhatsApp تسويقية بناءً على هذا البريف:\n" +
                "----\n" + brief + "\n" +
                "----\n\n" +
                "متطلبات:\n" +
                "- لهجة: " + tone + "\n" +
                "- كل variant مستقل، أقصى 350 حرف\n" +
                "- شخصي وودود، لا spam\n" +
                "- استخدم emojis مناسبة (1-3 لكل variant)\n" +
                "- اختم بـ call-to-action واضح\n\n" +
                "أرجع النتائج بالشكل التالي بالضبط:\n" +
                "VARIANT_1:\n<النص الكامل>\n\n" +
                "VARIANT_2:\n<النص الكامل>\n\n" +
                "VARIANT_3:\n<النص الكامل>";

            // نختار provider حسب الإعدادات
            IAiProvider provider = null;
            var providerName = (settings.Provider ?? "").Trim();
            // Only these three names are accepted, in any letter case; any other value, including
            // an empty one, leaves provider null.
            if (providerName.Equals("Gemini", StringComparison.OrdinalIgnoreCase))
                provider = new GeminiProvider();
            else if (providerName.Equals("Claude", StringComparison.OrdinalIgnoreCase))
                provider = new ClaudeProvider();
            else if (providerName.Equals("OpenAI", StringComparison.OrdinalIgnoreCase))
                provider = new OpenAIProvider();

            if (provider == null)
            {
                StatusText.Text = QuateFen.Helper.Loc.F("Ui.AiCampaignHelperDialog.UnsupportedProvider", settings.Provider);
                StatusText.Foreground = System.Windows.Media.Brushes.Red;
                return;
            }

            // The button is disabled before the await so a second click can't start a parallel
            // request, and the old cards are removed so they aren't mistaken for the new result.
            // The finally block re-enables the button on every path inside the try.
            GenerateBtn.IsEnabled = false;
            StatusText.Foreground = System.Windows.Media.Brushes.DodgerBlue;
            StatusText.Text = QuateFen.Helper.Loc.F("Ui.AiCampaignHelperDialog.Generating", settings.Provider);
            VariantsHost.Children.Clear();

            try
            {
                var request = new AiReplyRequest
                {
                    SystemPrompt = "أنت كاتب محترف لرسائل WhatsApp تسويقية. اكتب رسائل ودودة وقصيرة وفعّالة. تجنب الـ spam والكلام المبالغ. كل variant يجب أن يكون مستقلاً وفريداً.",
                    CustomerMessage = briefPrompt,
                    ApiKey = settings.ApiKey,
                    Model = settings.Model,
                    MaxTokens = 1500,
                    Temperature = 0.85,
                    History = new List<HistoryTurn>()
                };

                // The request is cancelled after 45 seconds. ConfigureAwait(true) resumes on the
                // UI thread, which the StatusText and VariantsHost updates below need.
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(45));
                var res = await provider.GenerateReplyAsync(request, cts.Token).ConfigureAwait(true);

                // A provider-reported error is shown as it is; because the return is inside the
                // try, the finally still re-enables the button.
                if (!string.IsNullOrEmpty(res.Error))
                {
                    StatusText.Foreground = System.Windows.Media.Brushes.Red;
                    StatusText.Text = QuateFen.Helper.Loc.F("Ui.AiCampaignHelperDialog.Error", res.Error);
                    return;
                }

                if (string.IsNullOrWhiteSpace(res.Text))
                {
                    StatusText.Foreground = System.Windows.Media.Brushes.Orange;
                    StatusText.Text = QuateFen.Helper.Loc.T("Msg.WhatsApp.AiEmptyReply");
                    return;
                }

                // Parse 3 variants from response
                var variants = ParseVariants(res.Text);

                // When the reply has no VARIANT markers, the whole trimmed reply becomes a single
                // card, so a non-empty answer is never thrown away.
                if (variants.Length == 0)
                {
                    // Fallback: إذا الـ AI لم يلتزم بالشكل، نعرض النص الكامل كـ variant واحد
                    variants = new[] { res.Text.Trim() };
                }

                RenderVariants(variants);

                StatusText.Foreground = System.Windows.Media.Brushes.LightGreen;
                // The completion message reports the card count together with the token count and
                // latency taken from the provider result.
                StatusText.Text = QuateFen.Helper.Loc.F("Ui.AiCampaignHelperDialog.Done", variants.Length, res.TokensUsed, res.LatencyMs);
            }
            catch (Exception ex)
            {
                // Exceptions thrown by the provider, including any raised when the 45-second token
                // fires, end up here as a red status line.
                StatusText.Foreground = System.Windows.Media.Brushes.Red;
                StatusText.Text = QuateFen.Helper.Loc.F("Ui.AiCampaignHelperDialog.Error", ex.Message);
            }
            finally
            {
                GenerateBtn.IsEnabled = true;
            }
        }

        /// <summary>
        /// Splits the reply into variant texts. Lines before the first marker line are dropped.
        /// Each marker line closes the text gathered so far and starts a new one, and the marker
        /// line itself is not kept. For example, "Sure!\nVARIANT_1:\nHi 👋\n\nVARIANT_2:\nBye" gives
        /// ["Hi 👋", "Bye"].
        /// </summary>
        private static string[] ParseVariants(string aiText)
        {
            if (string.IsNullOrEmpty(aiText)) return Array.Empty<string>();

            // قسّم حسب "VARIANT_N:" markers
            var lines = aiText.Split(new[] { '\r', '\n' });
            // current gathers the lines of the variant in progress, and foundMarker stays false
            // until the first marker is seen.
            var variants = new List<string>();
            var current = new System.Text.StringBuilder();
            bool foundMarker = false;

            foreach (var rawLine in lines)
            {
                var line = rawLine.Trim();
                // Three marker shapes are accepted, in any letter case: "VARIANT_…", "Variant …",
                // or "VARIANT" on a line that contains a colon. Any text after the marker on the
                // same line is discarded.
                if (line.StartsWith("VARIANT_", StringComparison.OrdinalIgnoreCase) ||
                    line.StartsWith("Variant ", StringComparison.OrdinalIgnoreCase) ||
                    (line.StartsWith("VARIANT", StringComparison.OrdinalIgnoreCase) && line.Contains(":")))
                {
                    // new variant starts
                    if (foundMarker && current.Length > 0)
                    {
                        // A marker that follows an empty block adds nothing, so two markers in a
                        // row never produce an empty variant.
                        variants.Add(current.ToString().Trim());
                        current.Clear();
                    }
                    foundMarker = true;
                }
                else if (foundMarker)
                {
                    if (current.Length > 0) current.Append('\n');
                    // The untrimmed line is appended so indentation and emoji spacing survive;
                    // only the finished variant is trimmed.
                    current.Append(rawLine); // keep original formatting including emojis/newlines
                }
            }
            // The last variant has no marker after it, so it is flushed here after the loop.
            if (foundMarker && current.Length > 0)
            {
                variants.Add(current.ToString().Trim());
            }

            return variants.ToArray();
        }

        private void RenderVariants(string[] variants)
        {
            // Clearing first makes rendering idempotent; cards are numbered from 1 in the order
            // they were parsed.
            VariantsHost.Children.Clear();
            for (int i = 0; i < variants.Length; i++)
            {
                var card = BuildVariantCard(i + 1, variants[i]);
                VariantsHost.Children.Add(card);
            }
        }

        /// <summary>
        /// Builds a bordered card holding a two-row Grid: a header Grid (title and copy button) in
        /// row 0 and an editable TextBox in row 1. CopyBtn_Click relies on this nesting and on the
        /// TextBox being the second child. FindResource throws if BorderCol, BgMain, AccentBlue or
        /// TextPri is missing from the resources.
        /// </summary>
        private Border BuildVariantCard(int number, string text)
        {
            var card = new Border
            {
                BorderBrush = (System.Windows.Media.Brush)FindResource("BorderCol"),
                BorderThickness = new Thickness(1),
                Margin = new Thickness(0, 0, 0, 10),
                Padding = new Thickness(12),
                CornerRadius = new CornerRadius(6),
                Background = (System.Windows.Media.Brush)FindResource("BgMain")
            };

            var stack = new Grid();
            stack.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            stack.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var header = new Grid();
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var titleBlock = new TextBlock
            {
                Text = "✨ Variant " + number,
                FontWeight = FontWeights.Bold,
                FontSize = 14,
                Foreground = (System.Windows.Media.Brush)FindResource("AccentBlue")
            };
            Grid.SetColumn(titleBlock, 0);

            // Tag keeps the generated text so the copy handler has a fallback when the TextBox
            // can't be found or is empty.
            var copyBtn = new Button
            {
                Content = QuateFen.Helper.Loc.T("Ui.AiCampaignHelperDialog.Copy"),
                Padding = new Thickness(12, 4, 12, 4),
                Tag = text
            };
            copyBtn.Click += CopyBtn_Click;
            Grid.SetColumn(copyBtn, 1);

            header.Children.Add(titleBlock);
            header.Children.Add(copyBtn);
            Grid.SetRow(header, 0);

            // The TextBox is editable so the user can adjust the wording before copying. MaxHeight
            // with automatic scrolling keeps a long variant from stretching the card past 160
            // units.
            var textBox = new TextBox
            {
                Text = text,
                TextWrapping = TextWrapping.Wrap,
                AcceptsReturn = true,
                IsReadOnly = false, // تخلي المستخدم يعدل لو حب
                Background = System.Windows.Media.Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Foreground = (System.Windows.Media.Brush)FindResource("TextPri"),
                FontSize = 13,
                FontFamily = new System.Windows.Media.FontFamily("Tahoma"),
                Margin = new Thickness(0, 6, 0, 0),
                MaxHeight = 160,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto
            };
            Grid.SetRow(textBox, 1);

            stack.Children.Add(header);
            stack.Children.Add(textBox);
            card.Child = stack;
            return card;
        }

        /// <summary>
        /// Walks up from the button to the header Grid and then to the card Grid, and copies the
        /// TextBox text so that manual edits are included.
        /// </summary>
        private void CopyBtn_Click(object sender, RoutedEventArgs e)
        {
            // الحصول على الـ text من الـ parent textbox
            var btn = sender as Button;
            // الـ Button يحتوي Tag = النص الأصلي (بدون التعديلات اليدوية)
            // لكن يفضّل الـ copy من textbox نفسه لو عدّل
            var grid = btn?.Parent as Grid;
            string textToCopy = null;
            // The TextBox is looked up by position, index 1, which matches the order in which
            // BuildVariantCard adds the header and then the text box.
            if (grid?.Parent is Grid cardGrid && cardGrid.Children.Count >= 2)
            {
                if (cardGrid.Children[1] is TextBox tb)
                    textToCopy = tb.Text;
            }
            // If the TextBox is missing or has been cleared, the text falls back to the original
            // generated text stored in the button's Tag.
            if (string.IsNullOrEmpty(textToCopy))
                textToCopy = btn?.Tag as string;

            if (!string.IsNullOrEmpty(textToCopy))
            {
                try
                {
                    // Clipboard access can fail when another process holds the clipboard, so the
                    // error is shown in the status line instead of being thrown.
                    Clipboard.SetText(textToCopy);
                    StatusText.Foreground = System.Windows.Media.Brushes.LightGreen;
                    StatusText.Text = QuateFen.Helper.Loc.T("Msg.WhatsApp.CopiedPasteInSender");
                }
                catch (Exception ex)
                {
                    StatusText.Foreground = System.Windows.Media.Brushes.Red;
                    StatusText.Text = QuateFen.Helper.Loc.F("Ui.AiCampaignHelperDialog.CopyFailed", ex.Message);
                }
            }
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult is only allowed on a window opened with ShowDialog, and it
            // reports the dialog as confirmed.
            DialogResult = true;
            Close();
        }
    }
}
