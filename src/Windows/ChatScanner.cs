using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace QuateFen.Windows
{
    public class ChatScanner
    {
        private readonly ChromeDriver _driver;
        private readonly Action<string> _log;

        public ChatScanner(ChromeDriver driver, Action<string> log)
        {
            _driver = driver;
            _log = log;
        }

        /// <summary>
        /// Returns the names of unread chats, deduplicated, and switches the list back to the "all"
        /// tab afterwards. Any failure returns the names found so far.
        /// </summary>
        public async Task<List<string>> ScanUnreadChatsAsync()
        {
            List<string> unreadChats = new List<string>();
            try
            {
                var unreadTab = _driver.FindElements(By.XPath("//button[@role='tab'][contains(.,'غير مقروءة')]")).FirstOrDefault();
                if (unreadTab == null)
                {
                    _log("❌ لم يتم العثور على تبويب 'غير مقروءة'");
                    return unreadChats;
                }

                // Clicking an already pressed tab could toggle the filter off, so it is clicked
                // only when not pressed.
                if (unreadTab.GetAttribute("aria-pressed") != "true")
                {
                    unreadTab.Click();
                    await Task.Delay(2000);
                }

                // Every visible row is taken as an unread chat once the filter is on.
                var chatElements = _driver.FindElements(By.XPath("//div[@role='row']")).ToList();
                _log($"📋 عدد المحادثات غير المقروءة: {chatElements.Count}");
                foreach (var chatElement in chatElements)
                {
                    try
                    {
                        string rawName = ExtractChatName(chatElement);
                        // Names of 2 characters or less, and time stamps, are left out.
                        if (!string.IsNullOrEmpty(rawName) && rawName.Length > 2 && !IsFakeName(rawName))
                        {
                            unreadChats.Add(rawName);
                        }
                    }
                    catch (Exception) { }
                }

                var allTab = _driver.FindElements(By.XPath("//button[@role='tab'][contains(.,'الكل')]")).FirstOrDefault();
                if (allTab != null && allTab.GetAttribute("aria-pressed") != "true")
                {
                    allTab.Click();
                    await Task.Delay(1000);
                }

                // This count is taken before Distinct, so it can be higher than the list returned.
                _log($"📊 تم العثور على {unreadChats.Count} محادثة غير مقروءة");
                return unreadChats.Distinct().ToList();
            }
            catch (Exception ex)
            {
                _log($"❌ خطأ في فحص المحادثات: {ex.Message}");
                return unreadChats;
            }
        }

        /// <summary>
        /// Prefers the first auto-direction span and falls back to the row's aria-label; "" if both
        /// fail.
        /// </summary>
        private string ExtractChatName(IWebElement chatElement)
        {
            try
            {
                var nameSpan = chatElement.FindElement(By.XPath(".//span[@dir='auto']"));
                return nameSpan.Text.Trim();
            }
            catch
            {
                try
                {
                    string aria = chatElement.GetAttribute("aria-label");
                    return aria?.Trim() ?? "";
                }
                catch
                {
                    return "";
                }
            }
        }

        private bool IsFakeName(string name)
        {
            if (string.IsNullOrEmpty(name) || name.Length < 3) return true;
            // Filters out row text that is only a time, e.g. "9:45" or "12:05".
            if (Regex.IsMatch(name, @"^\d{1,2}:\d{2}$")) return true;
            return false;
        }
    }
}
