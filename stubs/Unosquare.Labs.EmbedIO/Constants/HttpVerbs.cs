// Replacement for EmbedIO 2.2's HttpVerbs: the HTTP methods a Web API handler answers.
namespace Unosquare.Labs.EmbedIO.Constants
{
    /// <summary>The HTTP method a WebApiHandler answers.</summary>
    public enum HttpVerbs
    {
        Get,
    }
}
