using CefSharp;

namespace PELRARA
{
    /// <summary>
    /// Blocks Ctrl+C in the browser by consuming it before the page receives it; all other keys
    /// pass through.
    /// </summary>
    public class CustomKeyboardHandler : IKeyboardHandler
    {
        public bool OnKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey)
        {
            return false;
        }

        public bool OnPreKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut)
        {
            // 67 is the Windows virtual-key code for C. The mask test matches whenever Control is
            // held, so Ctrl+Shift+C is blocked too, and returning true marks the event as handled.
            if (windowsKeyCode == 67 && (modifiers & CefEventFlags.ControlDown) == CefEventFlags.ControlDown) //disable ctrl-c
                return true;
            else
                return false;
        }
    }
}
