// Replacement for EmbedIO 2.2's WebApiHandler attribute: marks a Web API controller method as the answer to one verb and route.
using System;
using Unosquare.Labs.EmbedIO.Constants;

namespace Unosquare.Labs.EmbedIO.Modules
{
    /// <summary>
    /// Marks a public method of a WebApiController as the handler of a verb and a route such as
    /// "/getkey/{ac}"; each "{name}" placeholder is handed to the method's parameter of that name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class WebApiHandlerAttribute : Attribute
    {
        public WebApiHandlerAttribute(HttpVerbs verb, string path)
        {
            Verb = verb;
            Path = path;
        }

        internal HttpVerbs Verb { get; }

        internal string Path { get; }
    }
}
