using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using QuateFen.Helper;

namespace QuateFen.Windows.Onboarding
{
    /// <summary>
    /// 5-step first-run wizard for new restaurant users: language, restaurant identity with
    /// tax/service rates, admin password change, an optional starter kit of WhatsApp auto-replies,
    /// and a summary. Identity and password edits go directly into My.Entities.
    /// </summary>
    public partial class WelcomeWizard : Window
    {
        // Set when the wizard was applied (false when skipped).
        public bool WizardCompleted { get; private set; } = false;

        private const int TotalSteps = 5;
        /// <summary>
        /// _hasSeededAdmin only means the seeded manager "مدير" exists. The plaintext flag below is what
        /// marks the untouched seed (password "1").
        /// </summary>
        private bool _hasSeededAdmin = false;  // seeded manager with plaintext password detected
        private bool _seededAdminIsPlaintext = false;
        /// <summary>
        /// _starterAdded stays at -1 when the starter pack is unchecked or fails before counting,
        /// and the result message relies on that to leave out the reply counts.
        /// </summary>
        private int _starterAdded = -1;       // -1 = not applied, 0+ = number actually added
        private int _starterSkipped = 0;      // count of seed replies skipped because keyword already existed

        public WelcomeWizard()
        {
            InitializeComponent();
            PrefillFromCurrentState();
            StepTabs.SelectedIndex = 0;
            UpdateStepIndicator();
        }

        // Pre-fill the wizard fields from existing app state (Settings config + admin account)
        // so the steps don't start as blank forms. Also detects whether the seeded manager/1
        // plaintext account is still in place.
        private void PrefillFromCurrentState()
        {
            try
            {
                // Language: match combo tag against current My.MyLanguage.
                string lang = My.MyLanguage;
                if (!string.IsNullOrEmpty(lang))
                {
                    for (int i = 0; i < LangCombo.Items.Count; i++)
                    {
                        if (LangCombo.Items[i] is ComboBoxItem cbi && cbi.Tag?.ToString() == lang)
                        { LangCombo.SelectedIndex = i; break; }
                    }
                }

                // Restaurant identity + tax/service: read from Config table (first row).
                var cfg = My.Entities?.Configs.Local.FirstOrDefault();
                if (cfg != null)
                {
                    if (!string.IsNullOrWhiteSpace(cfg.CompanyName)) RestNameTxt.Text = cfg.CompanyName;
                    if (!string.IsNullOrWhiteSpace(cfg.CompanyTelephone)) RestPhoneTxt.Text = cfg.CompanyTelephone;
                    if (!string.IsNullOrWhiteSpace(cfg.CompanyAddress)) RestAddrTxt.Text = cfg.CompanyAddress;
                    // Config.VAT/Service stored 0..1 (14% → 0.14); UI shows 0..100.
                    VatTxt.Text = (cfg.VAT * 100m).ToString("0.##");
                    ServiceTxt.Text = (cfg.Service * 100m).ToString("0.##");
                }

                // Detect the seeded manager (مدير, password 1, as Login seeds it): tells the wizard whether the password step is mandatory-with-teeth.
                var admin = My.Entities?.Accountants.Local.FirstOrDefault(a => a.Username == "مدير");
                _hasSeededAdmin = admin != null;
                _seededAdminIsPlaintext = admin != null && admin.Password == "1";

                // With no admin account the password fields are disabled. ValidatePassword then
                // passes, since both fields stay empty.
                if (!_hasSeededAdmin)
                {
                    NewPwd.IsEnabled = false;
                    NewPwd2.IsEnabled = false;
                    PwdStepIntro.Text = Loc.T("Msg.Settings.NoAdminAccount");
                    PwdKeepHint.Text = Loc.T("Msg.Settings.WizardStepSkipped");
                }
                else if (!_seededAdminIsPlaintext)
                {
                    PwdStepIntro.Text = Loc.T("Msg.Settings.AdminPasswordAlreadyChanged");
                    PwdKeepHint.Text = Loc.T("Msg.Settings.PasswordKeepIfEmpty");
                }
            }
            catch { /* first-run might not have anything: that's fine */ }
        }

        // Whether the first-run wizard should be shown: no config yet, or only the seeded manager account (مدير/1).
        public static bool ShouldShow()
        {
            try
            {
                // Any failure, or no context, means the wizard is not shown rather than blocking
                // startup.
                if (My.Entities == null) return false;
                bool noConfig = !My.Entities.Configs.Local.Any();
                // The wizard is shown only when there is exactly one account and it is the seeded manager "مدير" with
                // the plaintext password "1". A second account suppresses it.
                bool seededAdmin = My.Entities.Accountants.Local.Count() == 1
                                   && My.Entities.Accountants.Local.First().Username == "مدير"
                                   && My.Entities.Accountants.Local.First().Password == "1";
                return noConfig || seededAdmin;
            }
            catch { return false; }
        }

        // ─────────────────── Navigation ───────────────────

        private void NextBtn_Click(object sender, RoutedEventArgs e)
        {
            int step = StepTabs.SelectedIndex;

            // Step 3 (password) must validate before moving on.
            if (step == 2 && !ValidatePassword())
                return;

            // The last step is the summary, so Next on that step applies the settings instead of
            // moving on.
            if (step == TotalSteps - 1) // Summary → apply
            {
                if (!ValidatePassword()) { StepTabs.SelectedIndex = 2; return; }
                if (ApplyAll())
                { WizardCompleted = true; Close(); }
                return;
            }

            // BuildSummary runs here on Next, not on tab selection, so clicking the summary tab
            // directly shows stale or empty text.
            if (step < TotalSteps - 1) StepTabs.SelectedIndex = step + 1;
            // When landing on summary page, build preview text
            if (StepTabs.SelectedIndex == TotalSteps - 1)
                BuildSummary();
        }

        private void BackBtn_Click(object sender, RoutedEventArgs e)
        {
            if (StepTabs.SelectedIndex > 0) StepTabs.SelectedIndex--;
        }

        private void SkipBtn_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(_seededAdminIsPlaintext
                                ? Loc.T("Ui.WelcomeWizard.ConfirmSkipDefault")
                                : Loc.T("Ui.WelcomeWizard.ConfirmCloseNoChanges"),
                                Loc.T("Msg.Settings.SkipWizard"),
                                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            { WizardCompleted = false; Close(); }
        }

        private void StepTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from the language ComboBox, so only events that come
            // from the TabControl itself count.
            if (e.Source != StepTabs) return; // nested selectors (e.g. the language combo) bubble this too
            UpdateStepIndicator();
            BackBtn.IsEnabled = StepTabs.SelectedIndex > 0;
            NextBtn.Content = StepTabs.SelectedIndex == TotalSteps - 1 ? Loc.T("Ui.WelcomeWizard.StartButton") : Loc.T("Ui.WelcomeWizard.NextButton");
        }

        private void UpdateStepIndicator()
        {
            StepIndicator.Text = Loc.F("Ui.WelcomeWizard.StepOf", StepTabs.SelectedIndex + 1, TotalSteps);
        }

        private bool ValidatePassword()
        {
            // Both fields empty: keep the current password.
            if (string.IsNullOrEmpty(NewPwd.Password) && string.IsNullOrEmpty(NewPwd2.Password))
                return true;
            // The length check runs before the match check, so a short pair reports "too short"
            // even when the two fields differ.
            if (NewPwd.Password.Length < 8) { PwdMatchHint.Text = Loc.T("Msg.Settings.PasswordTooShort"); return false; }
            if (NewPwd.Password != NewPwd2.Password) { PwdMatchHint.Text = Loc.T("Msg.Settings.PasswordsDoNotMatch"); return false; }
            PwdMatchHint.Text = "";
            return true;
        }

        private void BuildSummary()
        {
            // With no language selected the summary shows Arabic, but ApplyAll leaves the language
            // as it is.
            string langName = (LangCombo.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "العربية";
            string pwdStatus = string.IsNullOrEmpty(NewPwd.Password) && _seededAdminIsPlaintext
                ? Loc.T("Ui.WelcomeWizard.PwdStaysDefault")
                : string.IsNullOrEmpty(NewPwd.Password) ? Loc.T("Ui.WelcomeWizard.PwdUnchanged") : Loc.T("Ui.WelcomeWizard.PwdStrong");
            SummaryText.Text = Loc.F("Ui.WelcomeWizard.Summary",
                langName,
                string.IsNullOrWhiteSpace(RestNameTxt.Text) ? Loc.T("Ui.WelcomeWizard.NotSet") : RestNameTxt.Text,
                string.IsNullOrWhiteSpace(RestPhoneTxt.Text) ? Loc.T("Ui.WelcomeWizard.NotSet") : RestPhoneTxt.Text,
                string.IsNullOrWhiteSpace(RestAddrTxt.Text) ? Loc.T("Ui.WelcomeWizard.NotSet") : RestAddrTxt.Text,
                string.IsNullOrWhiteSpace(VatTxt.Text) ? "14" : VatTxt.Text,
                string.IsNullOrWhiteSpace(ServiceTxt.Text) ? "12" : ServiceTxt.Text,
                pwdStatus,
                (ApplyStarterPack.IsChecked ?? false) ? Loc.T("Ui.WelcomeWizard.StarterWillAdd") : Loc.T("Ui.WelcomeWizard.StarterNotAdded"));
        }

        // Applies every step; partial failures are reported and the wizard still completes.
        private bool ApplyAll()
        {
            // ApplyAll always returns true, so any failures are counted and shown but never keep
            // the wizard open.
            int okCount = 0;
            int failCount = 0;

            // Language.
            try
            {
                string langTag = (LangCombo.SelectedItem as ComboBoxItem)?.Tag?.ToString();
                if (!string.IsNullOrEmpty(langTag))
                {
                    My.MyLanguage = langTag;
                    // Loc takes the language part of the culture tag; its file keeps the choice
                    // for the next start.
                    App.Instance?.SwitchLanguage(langTag);
                    okCount++;
                }
            }
            catch { failCount++; }

            // Identity: Config entity (company name/telephone/address) + tax/service.
            try
            {
                var cfg = My.Entities.Configs.Local.FirstOrDefault();
                // A new Config is added when none is loaded, so that settings typed on first run
                // have a row to go into.
                if (cfg == null) { cfg = new Model.Config(); My.Entities.Configs.Add(cfg); }
                // Blank fields do not clear values that are already stored. They are simply left
                // out.
                if (!string.IsNullOrWhiteSpace(RestNameTxt.Text))  cfg.CompanyName = RestNameTxt.Text.Trim();
                if (!string.IsNullOrWhiteSpace(RestPhoneTxt.Text)) cfg.CompanyTelephone = RestPhoneTxt.Text.Trim();
                if (!string.IsNullOrWhiteSpace(RestAddrTxt.Text))  cfg.CompanyAddress = RestAddrTxt.Text.Trim();
                // Tax/Service: validate in 0..100 range; on parse fail silently skip (Config defaults stay).
                if (decimal.TryParse(VatTxt.Text, out var vatPct) && vatPct >= 0 && vatPct <= 100)
                    cfg.VAT = vatPct / 100m;
                if (decimal.TryParse(ServiceTxt.Text, out var servPct) && servPct >= 0 && servPct <= 100)
                    cfg.Service = servPct / 100m;
                // TrySaveChangesWithMessageBox reports its own errors. The step is counted as OK
                // here unless it throws.
                My.Entities.TrySaveChangesWithMessageBox("حفظ إعدادات المطعم");
                okCount++;
            }
            catch { failCount++; }

            // Apply new admin password (stored hashed).
            try
            {
                // The equality check is repeated here because the fields can be edited after
                // validation when the user goes back.
                if (!string.IsNullOrEmpty(NewPwd.Password) && NewPwd.Password == NewPwd2.Password)
                {
                    var admin = My.Entities.Accountants.Local.FirstOrDefault(a => a.Username == "مدير");
                    if (admin != null)
                    {
                        admin.Password = PasswordHasher.Hash(NewPwd.Password);
                        My.Entities.TrySaveChangesWithMessageBox("تحديث كلمة السر");
                        okCount++;
                    }
                }
            }
            catch { failCount++; }

            // Starter pack of auto-replies; existing keywords are kept.
            if (ApplyStarterPack.IsChecked ?? false)
            {
                try
                {
                    var sqliteDb = new DatabaseHelper();
                    // Template with substitutions from wizard inputs (restaurant name/phone/address).
                    var starter = RestaurantStarterPack.Build(
                        RestNameTxt.Text?.Trim(), RestPhoneTxt.Text?.Trim(), RestAddrTxt.Text?.Trim());
                    var existing = sqliteDb.GetAllCustomReplies();
                    _starterAdded = 0;
                    _starterSkipped = 0;
                    foreach (var reply in starter)
                    {
                        // Keywords are matched exactly and case-sensitively against the replies
                        // that existed before this loop. Duplicates inside the starter pack itself
                        // are not caught.
                        if (existing.Any(r => r.Keyword == reply.Keyword)) { _starterSkipped++; continue; }
                        // A reply counts as added only when AddCustomReply returns a positive
                        // value.
                        if (sqliteDb.AddCustomReply(reply) > 0) _starterAdded++;
                    }
                    okCount++;
                }
                catch { failCount++; }
            }

            // The reply counts are added to the result message only when the starter loop actually
            // started.
            string msgExtra = _starterAdded >= 0
                ? "\n" + (_starterSkipped > 0
                    ? Loc.F("Msg.WelcomeWizard.StarterRepliesSkipped", _starterAdded, _starterSkipped)
                    : Loc.F("Msg.WelcomeWizard.StarterRepliesAdded", _starterAdded))
                : "";
            if (failCount > 0)
                MessageBox.Show(Loc.F("Msg.WelcomeWizard.PartiallyApplied", okCount, failCount) + msgExtra,
                                Loc.T("Msg.Settings.WizardPartiallyCompleted"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            else
                MessageBox.Show(Loc.F("Msg.WelcomeWizard.AllSaved", msgExtra),
                                Loc.T("Common.Done"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            return true;
        }
    }
}
