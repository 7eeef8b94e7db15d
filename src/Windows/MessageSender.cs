using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Support.UI;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace QuateFen.Windows
{
    public class MessageSender
    {
        private readonly ChromeDriver _driver;
        private readonly Action<string> _log;

        public MessageSender(ChromeDriver driver, Action<string> log)
        {
            _driver = driver;
            _log = log;
        }

        /// <summary>
        /// Sends text and/or a file to one number, retrying up to maxAttempts; parts already sent
        /// are never resent on later attempts. An invalid number ends the call at once with (false,
        /// false).
        /// </summary>
        public async Task<(bool textSuccess, bool mediaSuccess)> SendAsync(string phoneNumber, string text, string mediaPath, int maxAttempts = 3)
        {
            // Strips everything but digits and '+', drops a leading '+' and leading zeros, e.g.
            // "+20 010-123" becomes "20010123".
            string cleanNumber = CleanPhoneNumber(phoneNumber);
            if (string.IsNullOrEmpty(cleanNumber) || !Regex.IsMatch(cleanNumber, @"^\d+$"))
            {
                _log($"❌ رقم الهاتف غير صالح: {phoneNumber}");
                return (false, false);
            }

            bool hasText = !string.IsNullOrEmpty(text);
            // A missing file is treated as no media, so a text-only send still goes ahead instead
            // of failing.
            bool hasMedia = !string.IsNullOrEmpty(mediaPath) && File.Exists(mediaPath);

            if (!hasText && !hasMedia)
            {
                _log("⚠️ لا يوجد نص ولا ملف للإرسال");
                return (false, false);
            }

            bool textSuccess = false;
            bool mediaSuccess = false;
            int attempt = 1;

            while (attempt <= maxAttempts)
            {
                try
                {
                    string url = $"send?phone={cleanNumber}";
                    // Reloading the chat URL when it is already open would drop the half-typed
                    // state, so navigation happens only on a different chat.
                    if (!(_driver.Url.EndsWith(url) || _driver.Url.Contains(url + "&")))
                    {
                        _driver.Navigate().GoToUrl($"https://web.whatsapp.com/send?phone={cleanNumber}");
                        await Task.Delay(2000);
                    }

                    await HandleUseHereScreen();
                    var wait = new WebDriverWait(_driver, TimeSpan.FromSeconds(20));
                    IWebElement chatBox = null;
                    bool invalidNumber = false;

                    try
                    {
                        // Returning null keeps Until polling; the invalid-number flag is set as a
                        // side effect so the timeout handler can tell "bad number" from "page
                        // slow".
                        chatBox = wait.Until(d =>
                        {
                            var box = d.FindElements(By.XPath("//footer//div[@contenteditable='true']")).FirstOrDefault();
                            if (box != null && box.Displayed) return box;
                            var invalid = d.FindElements(By.XPath("//div[contains(text(),'رقم الهاتف') or contains(text(),'invalid')]")).FirstOrDefault();
                            if (invalid != null && invalid.Displayed) invalidNumber = true;
                            return null;
                        });
                    }
                    catch (WebDriverTimeoutException)
                    {
                        // Checked again after the timeout because the notice may appear only at
                        // the very end of the wait.
                        invalidNumber = _driver.FindElements(By.XPath("//div[contains(text(),'رقم الهاتف') or contains(text(),'invalid')]")).Any(e => e.Displayed);
                        if (!invalidNumber)
                        {
                            _log($"⏰ انتهت مهلة انتظار صندوق الكتابة (محاولة {attempt})");
                            if (attempt == maxAttempts) return (textSuccess, mediaSuccess);
                            // Back-off grows with the attempt: 2 s, 4 s, 6 s for attempts 1 to 3.
                            await Task.Delay(2000 * attempt);
                            attempt++;
                            continue;
                        }
                    }

                    if (invalidNumber)
                    {
                        _log($"❌ الرقم {cleanNumber} غير صالح (محاولة {attempt})");
                        FindElement(By.XPath("//div[@role='button'][@aria-label='إغلاق']"))?.Click();
                        return (false, false);
                    }

                    if (chatBox == null)
                    {
                        _log($"❌ لم يتم العثور على صندوق الكتابة (محاولة {attempt})");
                        if (attempt == maxAttempts) return (textSuccess, mediaSuccess);
                        await Task.Delay(2000 * attempt);
                        attempt++;
                        continue;
                    }

                    if (hasText && !textSuccess)
                    {
                        textSuccess = await SendTextAsync(chatBox, text, wait);
                    }

                    if (hasMedia && !mediaSuccess)
                    {
                        mediaSuccess = await SendMediaAsync(chatBox, mediaPath);
                    }

                    // Done when every part that was requested has succeeded; a part that was not
                    // requested counts as done.
                    if ((!hasText || textSuccess) && (!hasMedia || mediaSuccess))
                    {
                        _log($"✅✅ اكتمل الإرسال إلى {cleanNumber}");
                        return (textSuccess, mediaSuccess);
                    }

                    if (attempt < maxAttempts)
                    {
                        _log($"⚠️ إرسال جزئي: نص={textSuccess}, وسائط={mediaSuccess}، إعادة المحاولة ({attempt + 1}/{maxAttempts})");
                        // Partial sends wait longer, 3 s, 6 s, ..., before the next attempt.
                        await Task.Delay(3000 * attempt);
                    }
                }
                catch (Exception ex)
                {
                    _log($"❌ خطأ في الإرسال (محاولة {attempt}): {ex.Message}");
                    if (attempt == maxAttempts) return (textSuccess, mediaSuccess);
                    await Task.Delay(2000 * attempt);
                }

                attempt++;
            }

            return (textSuccess, mediaSuccess);
        }

        private async Task<bool> SendTextAsync(IWebElement chatBox, string text, WebDriverWait wait)
        {
            try
            {
                chatBox.Click();
                // A plain newline would press Enter and send early; Shift+Enter keeps a line break
                // inside one message.
                chatBox.SendKeys(text.Replace("\n", Keys.Shift + Keys.Enter));
                await Task.Delay(500);
                chatBox.SendKeys(Keys.Enter);
                try
                {
                    // A timeout here is swallowed, so the text counts as sent even if the bubble
                    // is never seen.
                    wait.Until(d => d.FindElements(By.XPath("//div[contains(@data-testid,'msg-container')]//span[contains(text(),'" + text + "')]")).Count > 0);
                }
                catch (Exception) { }
                _log("✅ تم إرسال النص");
                return true;
            }
            catch (Exception ex)
            {
                _log($"❌ فشل إرسال النص: {ex.Message}");
                return false;
            }
        }

        private async Task<bool> SendMediaAsync(IWebElement chatBox, string mediaPath)
        {
            try
            {
                await DismissAllPopupsAsync();

                // نسخ الملف إلى الحافظة (STA)
                var tcs = new TaskCompletionSource<bool>();
                // Clipboard calls need an STA thread, so the copy runs on its own thread and the
                // task completion source hands the result back.
                var thread = new Thread(() =>
                {
                    try
                    {
                        var collection = new StringCollection();
                        collection.Add(mediaPath);
                        Clipboard.SetFileDropList(collection);
                        tcs.SetResult(true);
                    }
                    catch (Exception ex) { tcs.SetException(ex); }
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                await tcs.Task;

                await Task.Delay(500);
                // نقر على صندوق الدردشة ثم Ctrl+V
                chatBox.Click();
                chatBox.SendKeys(Keys.Control + "v");
                // The file preview has to be open before Enter, or Enter goes to the empty chat
                // box.
                await Task.Delay(4000); // انتظار ظهور معاينة الملف
                // اضغط Enter للإرسال
                chatBox.SendKeys(Keys.Enter);
                await Task.Delay(2000);
                await DismissAllPopupsAsync();
                _log("✅ تم إرسال الملف (عبر Clipboard)");
                return true;
            }
            catch (Exception ex)
            {
                _log($"❌ فشل إرسال الملف عبر Clipboard: {ex.Message}");
                return false;
            }
        }

        private IWebElement FindElement(By by)
        {
            // Returns null instead of throwing when nothing matches.
            try { return _driver.FindElement(by); } catch { return null; }
        }

        private async Task DismissAllPopupsAsync()
        {
            try
            {
                var closeButtons = _driver.FindElements(By.XPath("//div[@role='button'][@aria-label='إغلاق' or @aria-label='Close']"));
                foreach (var btn in closeButtons)
                {
                    try { btn.Click(); await Task.Delay(300); } catch { }
                }
                // Escape closes any overlay that has no close button; every failure in here is
                // ignored.
                _driver.FindElement(By.TagName("body")).SendKeys(Keys.Escape);
                await Task.Delay(300);
            }
            catch { }
        }

        private async Task HandleUseHereScreen()
        {
            try
            {
                // Fixed 3 s wait lets the page settle before looking for popups or the "Use here"
                // prompt.
                await Task.Delay(3000);
                await DismissAllPopupsAsync();

                var useHereButton = _driver.FindElements(By.XPath(
                    "//div[contains(text(),'الاستخدام هنا')]/ancestor::button | " +
                    "//button[contains(.,'الاستخدام هنا')] | " +
                    "//div[contains(text(),'Use here')]/ancestor::button | " +
                    "//button[contains(.,'Use here')]"
                )).FirstOrDefault(e => e.Displayed);

                if (useHereButton != null)
                {
                    _log("   🔘 تم العثور على شاشة 'الاستخدام هنا'، جاري النقر...");
                    useHereButton.Click();
                    // After taking over the session the chat reloads; wait for the compose box,
                    // but a timeout is not an error.
                    await Task.Delay(5000);
                    var wait = new WebDriverWait(_driver, TimeSpan.FromSeconds(10));
                    try
                    {
                        wait.Until(d => d.FindElements(By.XPath("//footer//div[@contenteditable='true']")).Count > 0);
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception ex)
            {
                _log($"   ⚠️ خطأ أثناء معالجة شاشة 'الاستخدام هنا': {ex.Message}");
            }
        }

        private string CleanPhoneNumber(string raw)
        {
            // Empty input gives "", which the caller rejects as an invalid number.
            if (string.IsNullOrEmpty(raw)) return "";
            string digits = Regex.Replace(raw, @"[^\d+]", "");
            if (digits.StartsWith("+")) digits = digits.Substring(1);
            return digits.TrimStart('0');
        }
    }
}
