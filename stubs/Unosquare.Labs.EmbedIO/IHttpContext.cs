// Replacement for EmbedIO 2.2's IHttpContext: the request being answered, handed to a Web API controller.
using System.Net;

namespace Unosquare.Labs.EmbedIO
{
    /// <summary>One HTTP request and its response, as a WebServer hands it to a Web API controller.</summary>
    public interface IHttpContext
    {
    }

    /// <summary>The IHttpContext of a request taken by System.Net.HttpListener.</summary>
    internal sealed class ListenerHttpContext : IHttpContext
    {
        internal ListenerHttpContext(HttpListenerContext context)
        {
            Context = context;
        }

        internal HttpListenerContext Context { get; }

        internal HttpListenerRequest Request => Context.Request;

        internal HttpListenerResponse Response => Context.Response;
    }
}
