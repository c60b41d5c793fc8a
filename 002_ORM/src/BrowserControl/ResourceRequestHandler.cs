/*
 * Request handler that OnAfterCreated assigns to popups. Every resource request gets a
 * CustomResourceRequestHandler. Authentication, certificate-error and quota requests are
 * cancelled, and navigation, tab opening and client-certificate selection keep their default
 * handling.
 */
using CefSharp;
using SHIELD.Helpers;

namespace PELRARA
{
    internal class ChromeBrowserRequestHandler : IRequestHandler
    {
        public bool GetAuthCredentials(IWebBrowser chromiumWebBrowser, IBrowser browser, string originUrl, bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback)
        {
            // The callback is released without being continued, and returning false cancels the
            // authentication request.
            callback.Dispose();
            return false;
        }

        public bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect)
        {
            // False lets the navigation go ahead unchanged.
            return false;
        }

        public void OnPluginCrashed(IWebBrowser chromiumWebBrowser, IBrowser browser, string pluginPath)
        {
        }

        public IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling)
        {
            // A new handler object is created for each request; it holds no state of its own.
            return new CustomResourceRequestHandler();
        }

        public bool OnCertificateError(IWebBrowser chromiumWebBrowser, IBrowser browser, CefErrorCode errorCode, string requestUrl, ISslInfo sslInfo, IRequestCallback callback)
        {
            // The callback wraps an unmanaged resource, so it is disposed explicitly.
            if (!callback.IsDisposed)
            {
                using (callback)
                {
                }
            }
            // Returning false cancels the request that hit the certificate error.
            return false;
        }

        // Called on the CEF UI thread to determine if a popup should open in a new tab; returns True or False.
        public bool OnOpenUrlFromTab(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, WindowOpenDisposition targetDisposition, bool userGesture)
        {
            // False lets CEF handle the open normally.
            return false;
        }

        public bool OnQuotaRequest(IWebBrowser chromiumWebBrowser, IBrowser browser, string originUrl, long newSize, IRequestCallback callback)
        {
            // Same release pattern as OnCertificateError; returning false cancels the quota
            // request.
            if (!callback.IsDisposed)
            {
                using (callback)
                {
                }
            }
            return false;
        }

        public void OnRenderProcessTerminated(IWebBrowser chromiumWebBrowser, IBrowser browser, CefTerminationStatus status)
        {
        }

        public void OnRenderViewReady(IWebBrowser chromiumWebBrowser, IBrowser browser)
        {
        }

        public bool OnSelectClientCertificate(IWebBrowser chromiumWebBrowser, IBrowser browser, bool isProxy, string host, int port, System.Security.Cryptography.X509Certificates.X509Certificate2Collection certificates, ISelectClientCertificateCallback callback)
        {
            // False keeps CEF's default client-certificate handling.
            return false;
        }

        public void OnDocumentAvailableInMainFrame(IWebBrowser chromiumWebBrowser, IBrowser browser)
        {
        }
    }
}
