using CefSharp.Handler;
using SHIELD.Helpers;
using System;
using CefSharp;

namespace PELRARA
{
    /// <summary>
    /// Overrides the User-Agent header of each request it handles with the lowercased
    /// OnlinePlayerUserAgent value from App2.config, read again on every request, then lets the
    /// request continue.
    /// </summary>
    public class CustomResourceRequestHandler : ResourceRequestHandler
    {

        protected override CefReturnValue OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback)
        {
            var headers = request.Headers;
            headers["User-Agent"] = AppSettings.GetValueForKey("App2.config", "OnlinePlayerUserAgent").ToLower();
            request.Headers = headers;
            return CefReturnValue.Continue;
        }
    }
}
