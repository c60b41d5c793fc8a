/*
 * Injects a script when a JavaScript context is created for a frame whose URL contains
 * "youtube.com/embed"; the other render-process callbacks do nothing.
 */
using System;
using CefSharp;

namespace PELRARA
{
    public class CustomRenderProcessMessageHandler : IRenderProcessMessageHandler
    {
        public void OnContextCreated(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame)
        {
            try
            {
                if (null != frame && frame.Url.Contains("youtube.com/embed"))
                {

                    // The script's body runs on each readystatechange event of the document. It
                    // replaces the right-click handler with an alert that cancels the menu, and
                    // removes every element with class ytp-chrome-top-buttons; a later pass finds
                    // nothing left to remove. Script errors are shown with alert.
                    var script = "document.addEventListener('readystatechange', (event) => {" +
                        "try {document.oncontextmenu = function() {alert('right click disabled!');return false;};" +
                        "var btns = document.querySelectorAll('.ytp-chrome-top-buttons');" +
                        "for (var j = 0; j < btns.length; j++) {" +
                        "btns[j].parentNode.removeChild(btns[j]);" +
                        "}" +
                        "} catch (err) {" +
                        "alert(err.message);" +
                        "} });";
                    // The returned task is not awaited, so a script failure never reaches the
                    // surrounding catch.
                    frame.EvaluateScriptAsync(script, "about:blank");
                }
            }
            catch (Exception)
            { }
        }

        public void OnContextReleased(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame)
        {
        }

        public void OnFocusedNodeChanged(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IDomNode node)
        {
        }

        public void OnUncaughtException(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, JavascriptException exception)
        {
        }
    }
}
