/*
 * Controls popup windows of a CefSharp browser. A popup whose target URL contains "youtube.com" is
 * cancelled with a message box, and any other popup is allowed. An allowed popup then gets the
 * app's menu, keyboard, render-process and request handlers, and screen capture is blocked on its
 * window. The native handles of open popups are kept in listPopups from creation until
 * OnBeforeClose.
 */
using CefSharp;
using System.Web.UI;
using System.Windows;
using SHIELD;
using SHIELD.Helpers;
using System.Collections.Generic;
using System;

namespace PELRARA
{
    public class BrowserLifeSpanHandler : ILifeSpanHandler
    {
        /// <summary>
        /// Shared between OnAfterCreated, which adds a popup's window handle, and OnBeforeClose,
        /// which removes it, so it holds the popups open at that moment.
        /// </summary>
        public List<IntPtr> listPopups = new List<IntPtr>();
        public bool OnBeforePopup(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser)
        {
            // Returning true cancels the popup. The match is a case-sensitive substring test on
            // the whole URL, so a URL that only carries the text in its query also matches.
            if (targetUrl.Contains("youtube.com"))
            {
                MessageBox.Show("Popup detected.");
                newBrowser = null;
                return true;
            }
            else
            {
                newBrowser = null;
                return false;
            }
        }

        public void OnAfterCreated(IWebBrowser browserControl, IBrowser browser)
        {
            try
            {

                // Only popups are changed. Any exception is swallowed, so a failure part way
                // through leaves the handlers already assigned in place.
                if (browser.IsPopup)
                {
                    listPopups.Add(browser.GetHost().GetWindowHandle());
                    browserControl.MenuHandler = new CustomMenuHandler();
                    browserControl.KeyboardHandler = new CustomKeyboardHandler();
                    browserControl.RenderProcessMessageHandler = new CustomRenderProcessMessageHandler();
                    browserControl.RequestHandler = new ChromeBrowserRequestHandler();
                    Utils.PreventScreenCapture(browser.GetHost().GetWindowHandle(), true);
                }
            }
            catch (Exception)
            { }
        }

        public bool DoClose(IWebBrowser browserControl, IBrowser browser)
        {
            return false;
        }

        public void OnBeforeClose(IWebBrowser browserControl, IBrowser browser)
        {
            try
            {
                // List.Remove returns false for a handle that is not in the list, so closing a
                // browser that is not a popup has no effect here.
                listPopups.Remove(browser.GetHost().GetWindowHandle());
            }
            catch (Exception)
            { }
        }
    }
}
