// Stand-in for the DotNetSeleniumExtras.WaitHelpers package (not served here): only the members the program uses.
// The program calls ExpectedConditions.ElementIsVisible(By) and passes the result to WebDriverWait.Until
// (WhatsAppSender and ConnectionWindow wait for WhatsApp Web's side panel).
using System;
using OpenQA.Selenium;

namespace SeleniumExtras.WaitHelpers
{
    public static class ExpectedConditions
    {
        /// <summary>
        /// A wait condition that finds the element matching <paramref name="locator"/> and returns it
        /// once it is displayed. While the element is missing, hidden, or replaced in the page between
        /// finding it and reading its state, the condition returns null, so WebDriverWait.Until polls
        /// again until its timeout.
        /// </summary>
        public static Func<IWebDriver, IWebElement> ElementIsVisible(By locator)
        {
            if (locator == null)
            {
                throw new ArgumentNullException(nameof(locator));
            }
            return driver =>
            {
                try
                {
                    IWebElement element = driver.FindElement(locator);
                    return element.Displayed ? element : null;
                }
                catch (NoSuchElementException)
                {
                    return null;
                }
                catch (StaleElementReferenceException)
                {
                    return null;
                }
            };
        }
    }
}
