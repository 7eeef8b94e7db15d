/*
 * Harvests phone numbers from the chat list of a web messaging page driven through a Selenium
 * ChromeDriver, and stores them through DatabaseHelper. SmartExtractAllPhonesAsync is the single
 * entry point. It seeds a set of already-handled keys from the database, then repeatedly reads the
 * visible chat rows, skips groups and known chats, and scrolls the list panel until no new rows
 * appear. For each new chat it first tries to read a number straight from the row's link or label.
 * Only when that fails does it open the chat, read the header title and then the profile panel,
 * and afterwards return to the list and restore the scroll offset. Every DOM lookup shares the
 * single driver, so the steps must run one after another, and each one assumes the list view is
 * showing when it starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Support.UI;

namespace QuateFen.Windows
{
    /// <summary>
    /// Stateless between runs apart from the injected dependencies; every run builds its own
    /// processed-key set and result, so one instance can be reused for several extraction passes
    /// but not for two at once on the same driver.
    /// </summary>
    public class SmartExtractor
    {
        /// <summary>
        /// The one browser session every lookup, click, script and navigation in this class goes
        /// through.
        /// </summary>
        private readonly ChromeDriver _driver;
        private readonly DatabaseHelper _dbHelper;
        /// <summary>
        /// Optional sink for log lines; Log skips it when null.
        /// </summary>
        private readonly Action<string> _logDebug;
        /// <summary>
        /// Supplies QuickWaitMilliseconds for short pauses and PageLoadDelaySeconds, which is
        /// multiplied by 1000 after every full page reload.
        /// </summary>
        private readonly BotSettings _settings;

        /// <summary>
        /// dbHelper and logDebug may be null, because every use goes through a null-conditional
        /// call; driver and settings are used directly and must be set.
        /// </summary>
        public SmartExtractor(ChromeDriver driver, DatabaseHelper dbHelper,
                             Action<string> logDebug, BotSettings settings)
        {
            _driver = driver;
            _dbHelper = dbHelper;
            _logDebug = logDebug;
            _settings = settings;
        }

        // ══════════════════════════════════════════════════════
        //  الاستخراج الرئيسي
        // ══════════════════════════════════════════════════════
        public async Task<ExtractionResult> SmartExtractAllPhonesAsync(
            IProgress<ExtractionProgress> progress = null,
            CancellationToken cancellationToken = default)
        {
            // Total counts each new non-group chat once, and each of them then adds to exactly one
            // of Extracted or Failed, unless cancellation throws out of the loop first.
            var result = new ExtractionResult();
            var processed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // The saved contacts' dictionary keys go into the skip set. A chat is skipped only
            // when its own normalized key (href, aria-label or text prefix) equals one of these
            // keys.
            var savedContacts = _dbHelper?.GetAllSavedContacts() ?? new Dictionary<string, string>();
            foreach (var contact in savedContacts)
                processed.Add(NormalizeKey(contact.Key));
            result.AlreadyKnown = savedContacts.Count;

            Report(progress, $"📦 {result.AlreadyKnown} محفوظ مسبقاً – سيتم تخطيه",
                   result);

            // Ensure we're on main chat list
            await EnsureMainListAsync(cancellationToken);
            // Switches the list to its "All" filter so that filtered-out chats are not missed; any
            // failure here is ignored.
            await ClickAllTabSafe(cancellationToken);
            await Task.Delay(400, cancellationToken);

            // ChromeDriver implements IJavaScriptExecutor, so scroll offsets are read and written
            // through the same session.
            IJavaScriptExecutor js = _driver;
            IWebElement scrollPanel = GetScrollPanel();
            // Counts consecutive passes that found no unprocessed chat; six such passes in a row
            // end the loop.
            int noNewCount = 0;

            while (!cancellationToken.IsCancellationRequested && noNewCount < 6)
            {
                var visibleChats = GetVisibleChats();
                bool foundNew = false;

                foreach (var chat in visibleChats)
                {
                    if (cancellationToken.IsCancellationRequested) break;

                    string key = GetChatKey(chat);
                    // Keys are normalized before lookup so case and whitespace differences do not
                    // make one chat count twice.
                    if (string.IsNullOrEmpty(key) || processed.Contains(NormalizeKey(key)))
                        continue;

                    foundNew = true;
                    // Marked as processed before any work, so a chat that fails or turns out to be
                    // a group is not retried on later passes.
                    processed.Add(NormalizeKey(key));

                    if (IsGroupChat(chat))
                    {
                        result.Skipped++;
                        string grpName = GetChatName(chat);
                        Log($"  👥 تخطي مجموعة: {grpName}");
                        Report(progress, $"👥 تخطي مجموعة: {grpName}", result);
                        continue;
                    }

                    result.Total++;

                    string name = GetChatName(chat);
                    // Fast path: reads a number from the row itself without opening the chat or
                    // changing the view.
                    string phone = TryPhoneFromLink(chat);

                    if (!string.IsNullOrEmpty(phone))
                    {
                        result.Extracted++;
                        _dbHelper?.SavePhoneNumber(name, phone);
                        Report(progress, $"⚡ {name}: {phone}", result);
                        continue;
                    }

                    Report(progress, $"👆 فتح: {name}...", result, contactName: name);
                    
                    // The offset is saved because opening a chat and going back can re-render the
                    // list and reset its scroll position.
                    long scrollPos = GetScrollTop(js, scrollPanel);
                    phone = await OpenAndExtractPhone(chat, cancellationToken);

                    await ReturnToList(cancellationToken);

                    // The panel is looked up again because the old element reference may be stale
                    // after navigation.
                    scrollPanel = GetScrollPanel();
                    SetScrollTop(js, scrollPanel, scrollPos);
                    await Task.Delay(200, cancellationToken);

                    if (!string.IsNullOrEmpty(phone))
                    {
                        result.Extracted++;
                        _dbHelper?.SavePhoneNumber(name, phone);
                        Report(progress, $"✅ {name}: {phone}",
                               result, contactName: name, phoneNumber: phone);
                    }
                    else
                    {
                        result.Failed++;
                        // Failures are recorded with a null number and false, which keeps an
                        // attempt record even though nothing was extracted.
                        _dbHelper?.RecordChatAttempt(name, null, false);
                        Report(progress, $"❌ {name}: لم يُعثر على رقم",
                               result, contactName: name);
                    }

                    await Task.Delay(150, cancellationToken);
                }

                // Any new chat in this pass resets the idle counter. Otherwise it grows, for
                // example 0, 1, 2 across three empty passes.
                noNewCount = foundNew ? 0 : noNewCount + 1;

                long before = GetScrollTop(js, scrollPanel);
                // Scrolls 900 pixels, then waits 700 ms so that lazily rendered rows can appear
                // before the next pass reads them.
                js.ExecuteScript("arguments[0].scrollTop += 900;", scrollPanel);
                await Task.Delay(700, cancellationToken);
                long after = GetScrollTop(js, scrollPanel);

                // An unchanged offset means the end of the list was reached. Once two empty passes
                // have also happened, the loop stops early instead of waiting for six.
                if (after == before && noNewCount >= 2) break;
            }

            // Reached only when the loop ends normally; a cancellation during any Task.Delay
            // throws out of the method, so no final report is sent.
            result.IsDone = true;
            Report(progress,
                   $"🎉 انتهى! ✅{result.Extracted} جديد | " +
                   $"⏭️{result.AlreadyKnown} موجود | " +
                   $"👥{result.Skipped} مجموعة | " +
                   $"❌{result.Failed} فشل",
                   result, isDone: true);

            return result;
        }

        // ══════════════════════════════════════════════════════
        //  فتح المحادثة واستخراج الرقم
        // ══════════════════════════════════════════════════════
        private async Task<string> OpenAndExtractPhone(IWebElement chat,
                                                       CancellationToken ct)
        {
            // Two attempts at most; a stale row reference ends the attempts at once, while a slow
            // load or any other error gets one retry after a short pause.
            for (int attempt = 1; attempt <= 2; attempt++)
            {
                try
                {
                    // Centers the row first so the click lands on it and not on something
                    // overlapping it.
                    ScrollIntoView(chat);
                    await Task.Delay(150, ct);
                    await CloseAnyPopup();
                    SafeClick(chat);

                    // Waits up to 8 seconds for any sign that the conversation has opened (see
                    // WaitForChatLoad).
                    bool loaded = await WaitForChatLoad(8);
                    if (!loaded)
                    {
                        if (attempt < 2)
                        {
                            await Task.Delay(800, ct);
                            continue;
                        }
                        return null;
                    }

                    await Task.Delay(150, ct);

                    string chatTitle = ReadChatTitle();
                    Log($"  📌 عنوان المحادثة: {chatTitle}");

                    // The header title is tried first because a contact without a saved name shows
                    // its number as the title, and that needs no profile panel.
                    string phone = ExtractEgyptianPhone(chatTitle);
                    if (!string.IsNullOrEmpty(phone)) return phone;

                    phone = await GetPhoneFromProfile(chatTitle, ct);
                    if (!string.IsNullOrEmpty(phone)) return phone;

                    if (attempt < 2) await Task.Delay(500, ct);
                }
                catch (StaleElementReferenceException)
                {
                    // The row element belongs to the earlier list render; retrying with it would
                    // fail the same way, so the chat counts as failed.
                    return null;
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is rethrown so the outer loop stops rather than treating it as
                    // one failed chat.
                    throw;
                }
                catch (Exception ex)
                {
                    Log("  ❌ محاولة " + attempt + ": " + ex.Message);
                    if (attempt < 2) await Task.Delay(500, ct);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the conversation header text, or an empty string when no title can be read.
        /// </summary>
        private string ReadChatTitle()
        {
            try
            {
                // Picks the outermost auto-direction spans in the header, so a span nested inside
                // another such span is not read on its own.
                var spans = _driver.FindElements(
                    By.XPath("//header//span[@dir='auto' and not(ancestor::span[@dir='auto'])]"));
                if (spans.Count > 0)
                {
                    string t = spans[0].Text?.Trim();
                    if (!string.IsNullOrEmpty(t)) return t;
                }

                // Secondary lookup by a test id; an empty result here still returns an empty
                // string.
                var headers = _driver.FindElements(
                    By.XPath("//header//div[@data-testid='conversation-info-header']//span"));
                if (headers.Count > 0)
                    return headers[0].Text?.Trim() ?? "";
            }
            catch (Exception) { }
            return "";
        }

        /// <summary>
        /// Opens the contact's profile panel and scans it for a number. The panel is closed again
        /// in finally whenever it was opened. expectedTitle is only used to log a mismatch, not to
        /// reject a result.
        /// </summary>
        private async Task<string> GetPhoneFromProfile(string expectedTitle,
                                                       CancellationToken ct)
        {
            bool opened = false;
            try
            {
                var headerBtns = _driver.FindElements(
                    By.XPath("//header//div[@role='button']"));
                // The second header button is taken as the one that opens the profile, so fewer
                // than two buttons means there is nothing to click.
                if (headerBtns.Count < 2) return null;

                SafeClick(headerBtns[1]);
                // Waits at most 600 ms for profile text and carries on even if none appeared.
                await WaitForProfileLoad(600);
                // Set only after the click and wait succeed; if the click throws, finally does not
                // send Escape.
                opened = true;

                string profileTitle = "";
                try
                {
                    var titleEl = _driver.FindElements(
                        By.XPath("//span[@data-testid='selectable-text']" +
                                 "//span[contains(@style,'24px')]"))
                        .FirstOrDefault();
                    profileTitle = titleEl?.Text?.Trim() ?? "";
                }
                catch (Exception) { }

                // The check counts as a match when either title contains the other, for example
                // "Ali" and "Ali Hassan". A mismatch is only logged and the scan still runs.
                if (!string.IsNullOrEmpty(expectedTitle) &&
                    !string.IsNullOrEmpty(profileTitle) &&
                    !profileTitle.Contains(expectedTitle) &&
                    !expectedTitle.Contains(profileTitle))
                {
                    Log("  ⚠️ البروفايل (" + profileTitle + ") ≠ المحادثة (" + expectedTitle + ")");
                }

                // Sources are ranked: an explicit data-phone attribute is 100, selectable profile
                // text is 10, and any page text outside the chat list is 1.
                var candidates = new List<(string phone, int priority)>();

                foreach (var el in _driver.FindElements(
                    By.XPath("//*[@data-phone]")))
                {
                    try
                    {
                        // CleanPhone keeps the last 11 digits, so an attribute like "201012345678"
                        // becomes "01012345678" before it is validated.
                        string raw = CleanPhone(el.GetAttribute("data-phone") ?? "");
                        if (IsValidEgyptianNumber(raw))
                            candidates.Add((raw, priority: 100));
                    }
                    catch (Exception) { }
                }

                foreach (var el in _driver.FindElements(
                    By.XPath("//span[@data-testid='selectable-text']//span")))
                {
                    try
                    {
                        string found = ExtractEgyptianPhone(el.Text ?? "");
                        if (!string.IsNullOrEmpty(found))
                            candidates.Add((found, priority: 10));
                    }
                    catch (Exception) { }
                }

                // The broad page-wide scan runs only when neither targeted source found anything,
                // and it excludes the chat-list side panel so numbers of other chats in the list
                // are not picked up.
                if (candidates.Count == 0)
                {
                    foreach (var el in _driver.FindElements(
                        By.XPath("//*[text()][not(ancestor-or-self::div[@id='side' or @id='pane-side'] or .//div[@id='side' or @id='pane-side'])]")))
                    {
                        try
                        {
                            string t = el.Text ?? "";
                            string found = ExtractEgyptianPhone(t);
                            if (!string.IsNullOrEmpty(found))
                            {
                                candidates.Add((found, priority: 1));
                                // Stops at the first match, because document order is the only
                                // ranking inside this lowest tier.
                                break;
                            }
                        }
                        catch (Exception) { }
                    }
                }

                if (candidates.Count == 0) return null;

                // Highest priority wins; within one priority the longer string wins, and ties keep
                // document order. Every candidate is already 11 digits, so in practice the first
                // candidate of the top tier is returned.
                return candidates
                    .OrderByDescending(c => c.priority)
                    .ThenByDescending(c => c.phone.Length)
                    .Select(c => c.phone)
                    .FirstOrDefault();
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log("  ⚠️ GetPhoneFromProfile: " + ex.Message);
                return null;
            }
            finally
            {
                if (opened)
                {
                    try
                    {
                        // Escape on the page body closes the profile panel so the following
                        // ReturnToList starts from the conversation view.
                        _driver.FindElement(By.TagName("body"))
                               .SendKeys(Keys.Escape);
                        await Task.Delay(150, ct);
                    }
                    catch (Exception) { }
                }
            }
        }

        // ══════════════════════════════════════════════════════
        //  التنقل
        // ══════════════════════════════════════════════════════
        private async Task EnsureMainListAsync(CancellationToken ct)
        {
            // More than one header button is taken as a sign that a conversation is open, so the
            // method steps back once before waiting for the side panel.
            try
            {
                Log("🔄 التأكد من القائمة الرئيسية...");
                var profileBtns = _driver.FindElements(By.XPath("//header//div[@role='button']"));
                if (profileBtns.Count > 1)
                {
                    _driver.Navigate().Back();
                    await Task.Delay(_settings.QuickWaitMilliseconds, ct);
                }
                // Waits up to 10 seconds. On timeout WebDriverWait throws, and the catch below
                // reloads the start page.
                var wait = new WebDriverWait(_driver, TimeSpan.FromSeconds(10));
                wait.Until(d => d.FindElements(By.XPath("//div[@id='side']")).Count > 0);
                Log("✅ في القائمة الرئيسية");
            }
            catch (Exception ex)
            {
                Log("⚠️ EnsureMainList: " + ex.Message + " – إعادة تحميل...");
                // Reloading is the last resort, followed by a fixed wait of PageLoadDelaySeconds.
                _driver.Navigate().GoToUrl("https://web.whatsapp.com/");
                await Task.Delay(_settings.PageLoadDelaySeconds * 1000, ct);
            }
        }

        /// <summary>
        /// Escalates through three steps until list rows are visible: browser Back, then Escape,
        /// then a full reload. Each step runs only if the previous one left no rows.
        /// </summary>
        private async Task ReturnToList(CancellationToken ct)
        {
            try
            {
                var profileBtns = _driver.FindElements(By.XPath("//header//div[@role='button']"));
                if (profileBtns.Count > 1)
                {
                    _driver.Navigate().Back();
                    // A short 400 ms poll, because Back normally restores the list quickly.
                    await WaitForListVisible(400, ct);
                }
                bool listVisible = _driver.FindElements(By.XPath("//div[@role='row']")).Count > 0;
                if (!listVisible)
                {
                    _driver.FindElement(By.TagName("body")).SendKeys(Keys.Escape);
                    await WaitForListVisible(300, ct);
                }
                listVisible = _driver.FindElements(By.XPath("//div[@role='row']")).Count > 0;
                if (!listVisible)
                {
                    _driver.Navigate().GoToUrl("https://web.whatsapp.com/");
                    await Task.Delay(_settings.PageLoadDelaySeconds * 1000, ct);
                }
            }
            catch (OperationCanceledException) { throw; }
            catch
            {
                try
                {
                    _driver.Navigate().GoToUrl("https://web.whatsapp.com/");
                    await Task.Delay(_settings.PageLoadDelaySeconds * 1000, ct);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Polls every 80 ms until a list row exists or maxMs has passed. It returns quietly on
        /// timeout, so callers check for rows themselves.
        /// </summary>
        private async Task WaitForListVisible(int maxMs, CancellationToken ct)
        {
            var deadline = DateTime.Now.AddMilliseconds(maxMs);
            while (DateTime.Now < deadline && !ct.IsCancellationRequested)
            {
                try
                {
                    int count = _driver.FindElements(By.XPath("//div[@role='row']")).Count;
                    if (count > 0) break;
                }
                catch (Exception) { }
                await Task.Delay(80, ct);
            }
        }

        /// <summary>
        /// Same polling scheme as WaitForListVisible but for profile text; it returns on timeout
        /// without signalling whether text appeared.
        /// </summary>
        private async Task WaitForProfileLoad(int maxMs)
        {
            var deadline = DateTime.Now.AddMilliseconds(maxMs);
            while (DateTime.Now < deadline)
            {
                try
                {
                    int count = _driver.FindElements(
                        By.XPath("//span[@data-testid='selectable-text']")).Count;
                    if (count > 0) break;
                }
                catch (Exception) { }
                await Task.Delay(80);
            }
        }

        /// <summary>
        /// Any one of three markers counts as loaded: an editable footer box, a header image, or an
        /// auto-direction header span. With the default of 8 seconds it polls at most about 100
        /// times at 80 ms each.
        /// </summary>
        private async Task<bool> WaitForChatLoad(int timeoutSec = 8)
        {
            var deadline = DateTime.Now.AddSeconds(timeoutSec);
            while (DateTime.Now < deadline)
            {
                try
                {
                    if (_driver.FindElements(By.XPath(
                        "//footer//div[@contenteditable='true']")).Count > 0)
                        return true;
                    if (_driver.FindElements(By.XPath(
                        "//header//img")).Count > 0)
                        return true;
                    if (_driver.FindElements(By.XPath(
                        "//header//span[@dir='auto']")).Count > 0)
                        return true;
                }
                catch (Exception) { }
                await Task.Delay(80);
            }
            return false;
        }

        /// <summary>
        /// Clicks only the first matching close button, in either interface language, and ignores
        /// every failure so a missing popup never stops extraction.
        /// </summary>
        private async Task CloseAnyPopup()
        {
            try
            {
                var closeButtons = _driver.FindElements(
                    By.XPath("//div[@role='button'][@aria-label='إغلاق' or @aria-label='Close']"));
                if (closeButtons.Count > 0)
                {
                    closeButtons.First().Click();
                    await Task.Delay(_settings.QuickWaitMilliseconds);
                }
            }
            catch (Exception) { }
        }

        // Safe "All" tab click
        private async Task ClickAllTabSafe(CancellationToken ct)
        {
            // Text matching may also hit unrelated elements containing the same word; only the
            // first displayed match is clicked.
            try
            {
                var candidates = _driver.FindElements(
                    By.XPath("//*[contains(text(),'الكل') or contains(text(),'All')]"));

                var allBtn = candidates.FirstOrDefault(e => e.Displayed);
                if (allBtn != null)
                {
                    SafeClick(allBtn);
                    await Task.Delay(400, ct);
                }
            }
            catch (Exception) { }
        }

        // ══════════════════════════════════════════════════════
        //  مساعدات DOM
        // ══════════════════════════════════════════════════════
        private List<IWebElement> GetVisibleChats()
        {
            // Up to three reads with a blocking 400 ms sleep between them; after three failures it
            // returns an empty list, which the main loop treats as a pass with no new chats.
            for (int retry = 0; retry < 3; retry++)
            {
                try
                {
                    return _driver.FindElements(By.XPath("//div[@role='row']"))
                        .Where(e =>
                        {
                            // Rows that are hidden, have no text, or go stale during the filter
                            // are dropped instead of aborting the whole read.
                            try { return e.Displayed && !string.IsNullOrEmpty(e.Text); }
                            catch { return false; }
                        }).ToList();
                }
                catch { Thread.Sleep(400); }
            }
            return new List<IWebElement>();
        }

        private IWebElement GetScrollPanel()
        {
            // Tried in order, and the first displayed and enabled match is used as the element
            // whose scrollTop is read and changed.
            var selectors = new[]
            {
                "//div[@role='grid']",
                "//div[@id='pane-side']",
                "//div[contains(@class,'scrollable')]"
            };

            foreach (var sel in selectors)
            {
                try
                {
                    var el = _driver.FindElements(By.XPath(sel))
                        .FirstOrDefault(e => e.Displayed && e.Enabled);
                    if (el != null) return el;
                }
                catch (Exception) { }
            }

            try { return _driver.FindElement(By.Id("pane-side")); }
            catch (Exception) { }

            // Final fallback: scrolling the body keeps the loop running even when no list panel is
            // found; this call itself can throw if the page has no body.
            return _driver.FindElement(By.TagName("body"));
        }

        private void ScrollIntoView(IWebElement el)
        {
            try
            {
                _driver.ExecuteScript(
                    "arguments[0].scrollIntoView({behavior:'instant',block:'center'});", el);
            }
            catch (Exception) { }
        }

        private void SafeClick(IWebElement el)
        {
            // Falls back to a script click only when another element intercepts the click; any
            // other exception goes to the caller.
            try { el.Click(); }
            catch (ElementClickInterceptedException) { _driver.ExecuteScript("arguments[0].click();", el); }
        }

        /// <summary>
        /// A null script result or any error becomes 0, which the main loop compares as an ordinary
        /// offset.
        /// </summary>
        private long GetScrollTop(IJavaScriptExecutor js, IWebElement el)
        { try { return Convert.ToInt64(js.ExecuteScript("return arguments[0].scrollTop;", el) ?? 0L); } catch { return 0L; } }

        private void SetScrollTop(IJavaScriptExecutor js, IWebElement el, long pos)
        { try { js.ExecuteScript($"arguments[0].scrollTop = {pos};", el); } catch (Exception) { } }

        /// <summary>
        /// Builds a per-chat identity key in this order: the first non-empty link href, then the
        /// aria-label, then the first 60 characters of the row text. It returns null on error or
        /// when the row has no text, and the caller then skips the row.
        /// </summary>
        private string GetChatKey(IWebElement chat)
        {
            try
            {
                foreach (var link in chat.FindElements(By.TagName("a")))
                {
                    string href = link.GetAttribute("href") ?? "";
                    if (!string.IsNullOrEmpty(href)) return href;
                }
                string ariaLabel = chat.GetAttribute("aria-label") ?? "";
                if (!string.IsNullOrEmpty(ariaLabel)) return ariaLabel;
                string text = chat.Text;
                return text?.Length > 0 ? text.Substring(0, Math.Min(60, text.Length)) : null;
            }
            catch { return null; }
        }

        private string GetChatName(IWebElement chat)
        {
            try
            {
                string name = chat.FindElements(By.XPath(".//span[@dir='auto']"))
                                  .FirstOrDefault()?.Text?.Trim();
                // A leading span that holds only a time such as "12:45" is the last-message
                // timestamp, not a name, so the aria-label is tried instead.
                if (!string.IsNullOrEmpty(name) && !IsTimeOnly(name)) return name;
                string aria = chat.GetAttribute("aria-label")?.Trim();
                if (!string.IsNullOrEmpty(aria) && !IsTimeOnly(aria)) return aria;
            }
            catch (Exception) { }
            // Fixed fallback name used for logging and saving when neither source gives a usable
            // name.
            return "غير معروف";
        }

        /// <summary>
        /// Applies four heuristics in order and returns true on the first hit: a group icon, a link
        /// that contains "g.us" or "-" and has no phone= digits, a group class or aria-label, or a
        /// name with two or more commas. Errors count as not a group.
        /// </summary>
        private bool IsGroupChat(IWebElement chat)
        {
            try
            {
                if (chat.FindElements(By.XPath(
                    ".//*[@data-icon='default-group' or @data-icon='default-group-light' or @data-icon='group']")).Count > 0)
                    return true;

                foreach (var link in chat.FindElements(By.TagName("a")))
                {
                    string href = link.GetAttribute("href") ?? "";
                    if ((href.Contains("g.us") || href.Contains("-")) &&
                        !Regex.IsMatch(href, @"phone=\d+"))
                        return true;
                }

                if (chat.FindElements(By.XPath(
                    ".//*[contains(@class,'default-group') or " +
                    "contains(@aria-label,'مجموعة') or contains(@aria-label,'Group')]")).Count > 0)
                    return true;

                string name = GetChatName(chat);
                // Counts both Arabic and Latin commas, so a title like "A, B, C" with two commas
                // is treated as a member-list group name.
                if (!string.IsNullOrEmpty(name) &&
                    name.Count(c => c == '،' || c == ',') >= 2)
                    return true;

                return false;
            }
            catch { return false; }
        }

        private string TryPhoneFromLink(IWebElement chat)
        {
            try
            {
                foreach (var link in chat.FindElements(By.TagName("a")))
                {
                    string href = link.GetAttribute("href") ?? "";
                    // Takes the digits from a phone= query parameter, for example
                    // "phone=201012345678", which CleanPhone turns into "01012345678".
                    var m = Regex.Match(href, @"phone=(\d+)");
                    if (m.Success)
                    {
                        string raw = CleanPhone(m.Groups[1].Value);
                        if (IsValidEgyptianNumber(raw)) return raw;
                    }
                }
                // Strips bidi isolate marks, whitespace, dashes, parentheses and plus signs, so
                // "+20 10 1234 5678" becomes "201012345678" and passes the 10 to 13 digit check.
                string aria = Regex.Replace(chat.GetAttribute("aria-label") ?? "", @"[\u2066\u2069\s\-\(\)\+]", "");
                if (Regex.IsMatch(aria, @"^\d{10,13}$"))
                {
                    string raw = CleanPhone(aria);
                    if (IsValidEgyptianNumber(raw)) return raw;
                }
            }
            catch (Exception) { }
            return null;
        }

        // ══════════════════════════════════════════════════════
        //  تحليل أرقام الهاتف
        // ══════════════════════════════════════════════════════
        private string ExtractEgyptianPhone(string text)
        {
            if (string.IsNullOrEmpty(text)) return null;
            // Removes bidi and direction marks, whitespace, dashes and parentheses first, so a
            // formatted number is matched as one run of characters.
            string clean = Regex.Replace(text, @"[\u2066\u2069\u200e\u200f\s\-\(\)]", "");
            // Accepts an optional country prefix and an optional leading zero before 1 and nine
            // digits. "+20 10 1234 5678" cleans to "+201012345678", and the whole string matches.
            var m = Regex.Match(clean, @"(0020|00?20|\+20)?0?1[0-9]{9}");
            if (!m.Success) return null;
            // CleanPhone drops the "+" and keeps the last 11 digits, so the match above becomes
            // "01012345678".
            string result = CleanPhone(m.Value);
            if (!IsValidEgyptianNumber(result)) return null;
            return result;
        }

        private string CleanPhone(string raw)
        {
            if (string.IsNullOrEmpty(raw)) return "";
            string digits = Regex.Replace(raw, @"[^\d]", "");
            // Keeping only the last 11 digits drops any country prefix: "00201012345678" (14
            // digits) becomes "01012345678".
            if (digits.Length > 11) digits = digits.Substring(digits.Length - 11);
            return digits;
        }

        /// <summary>
        /// Accepts exactly 11 characters starting with "01". Callers pass CleanPhone output, which
        /// holds digits only.
        /// </summary>
        private bool IsValidEgyptianNumber(string number)
        {
            return !string.IsNullOrEmpty(number) &&
                   number.Length == 11 &&
                   number.StartsWith("01");
        }

        private bool IsTimeOnly(string text)
        {
            if (string.IsNullOrEmpty(text)) return false;
            // Matches values like "9:05" or "12:45" with an optional trailing Arabic AM/PM letter;
            // the whole trimmed text must match.
            return Regex.IsMatch(text.Trim(), @"^\d{1,2}:\d{2}\s*(ص|م)?$");
        }

        private string NormalizeKey(string key)
        {
            // Trims, lower-cases with invariant culture and collapses whitespace runs, so "  Foo
            // Bar " becomes "foo bar"; null becomes an empty string.
            return Regex.Replace((key ?? "").Trim().ToLowerInvariant(), @"\s+", " ");
        }

        // ══════════════════════════════════════════════════════
        //  التقارير
        // ══════════════════════════════════════════════════════
        private void Report(IProgress<ExtractionProgress> progress,
                            string msg, ExtractionResult r,
                            bool isDone = false,
                            string contactName = null, string phoneNumber = null)
        {
            // Every progress message is also logged, so the log and the progress stream stay in
            // step.
            Log(msg);
            progress?.Report(new ExtractionProgress
            {
                Message = msg,
                ContactName = contactName,
                PhoneNumber = phoneNumber,
                Extracted = r.Extracted,
                Skipped = r.AlreadyKnown,
                Failed = r.Failed,
                Total = r.Total,
                IsDone = isDone
            });
        }

        private void Log(string message) => _logDebug?.Invoke(message);

        // ResultClasses
        public class ExtractionProgress
        {
            public string Message { get; set; }
            public string ContactName { get; set; }
            public string PhoneNumber { get; set; }
            public int Extracted { get; set; }
            public int Skipped { get; set; }
            public int Failed { get; set; }
            public int Total { get; set; }
            public bool IsDone { get; set; }
            /// <summary>
            /// One-line status with the extracted, skipped, failed and total counts, in that order.
            /// </summary>
            public override string ToString() =>
                "✅" + Extracted + " | ⏭️" + Skipped + " | ❌" + Failed + " | 📊" + Total;
        }

        /// <summary>
        /// Running totals for one extraction pass. Skipped counts groups, AlreadyKnown counts
        /// contacts already in the database, and IsDone is set only when the loop ends without
        /// throwing.
        /// </summary>
        public class ExtractionResult
        {
            public int Extracted { get; set; }
            public int AlreadyKnown { get; set; }
            public int Failed { get; set; }
            public int Total { get; set; }
            public int Skipped { get; set; }
            public bool IsDone { get; set; }
        }
    }
}
