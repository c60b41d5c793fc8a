// Stand-in for CefSharp (the browser is not rebuilt): the types named in the handler signatures, with only the members the program uses.
using System;
using System.Collections.Specialized;
using System.Threading.Tasks;

namespace CefSharp
{
    public interface IWebBrowser
    {
        IContextMenuHandler MenuHandler { get; set; }
        IKeyboardHandler KeyboardHandler { get; set; }
        IRenderProcessMessageHandler RenderProcessMessageHandler { get; set; }
        IRequestHandler RequestHandler { get; set; }
    }

    public interface IBrowser
    {
        bool IsPopup { get; }
        IBrowserHost GetHost();
    }

    public interface IBrowserHost
    {
        IntPtr GetWindowHandle();
    }

    public interface IFrame
    {
        string Url { get; }
        Task EvaluateScriptAsync(string script, string scriptUrl);
    }

    public interface IRequest
    {
        NameValueCollection Headers { get; set; }
    }

    public interface IMenuModel
    {
        bool Clear();
    }

    public interface IAuthCallback : IDisposable
    {
    }

    public interface IRequestCallback : IDisposable
    {
        bool IsDisposed { get; }
    }

    public interface IPopupFeatures { }
    public interface IWindowInfo { }
    public interface IBrowserSettings { }
    public interface IContextMenuParams { }
    public interface IRunContextMenuCallback { }
    public interface IDomNode { }
    public interface ISslInfo { }
    public interface ISelectClientCertificateCallback { }

    public class JavascriptException
    {
    }

    public enum WindowOpenDisposition { }
    public enum CefMenuCommand { }
    public enum KeyType { }
    public enum CefErrorCode { }
    public enum CefTerminationStatus { }

    [Flags]
    public enum CefEventFlags
    {
        ControlDown = 1 << 2,
    }

    public enum CefReturnValue
    {
        Continue = 1,
    }
}
