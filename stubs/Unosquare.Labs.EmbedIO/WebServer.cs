// Replacement for EmbedIO 2.2's WebServer: an HTTP server on System.Net.HttpListener with CORS, static-file modules and Web API controllers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Unosquare.Labs.EmbedIO.Constants;
using Unosquare.Labs.EmbedIO.Modules;

namespace Unosquare.Labs.EmbedIO
{
    /// <summary>
    /// An HTTP server on one URL prefix (such as "http://localhost:9696"). RunAsync serves until its token
    /// is cancelled; each request goes, in the order they were added, to the registered modules: static
    /// file folders and Web API controllers. A request nothing answers gets 404. EnableCors adds the CORS
    /// headers to every answer and answers OPTIONS preflight requests. Disposing stops the server.
    /// </summary>
    public class WebServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly List<Func<HttpListenerContext, Task<bool>>> modules = new List<Func<HttpListenerContext, Task<bool>>>();
        private readonly object stateLock = new object();
        private string corsOrigins, corsHeaders, corsMethods;
        private bool disposed;

        public WebServer(string urlPrefix, RoutingStrategy routingStrategy)
        {
            if (string.IsNullOrEmpty(urlPrefix))
                throw new ArgumentNullException(nameof(urlPrefix));
            if (routingStrategy != RoutingStrategy.Regex)
                throw new ArgumentOutOfRangeException(nameof(routingStrategy));
            listener.Prefixes.Add(urlPrefix.EndsWith("/") ? urlPrefix : urlPrefix + "/");
        }

        /// <summary>Sends Access-Control-Allow-Origin / -Headers / -Methods with these values on every answer.</summary>
        public WebServer EnableCors(string origins, string headers, string methods)
        {
            corsOrigins = origins;
            corsHeaders = headers;
            corsMethods = methods;
            return this;
        }

        public WebServer RegisterModule(StaticFilesModule module)
        {
            if (module == null)
                throw new ArgumentNullException(nameof(module));
            modules.Add(module.HandleAsync);
            return this;
        }

        /// <summary>
        /// Answers the routes of T's [WebApiHandler] methods; for each request a new T is made with the
        /// constructor taking an IHttpContext.
        /// </summary>
        public WebServer WithWebApiController<T>() where T : WebApiController
        {
            var constructor = typeof(T).GetConstructor(new[] { typeof(IHttpContext) })
                ?? throw new ArgumentException(typeof(T).FullName + " has no constructor taking an IHttpContext.");
            var routes = new List<ApiRoute>();
            foreach (var method in typeof(T).GetMethods(BindingFlags.Public | BindingFlags.Instance))
                foreach (WebApiHandlerAttribute handler in method.GetCustomAttributes(typeof(WebApiHandlerAttribute), true))
                    routes.Add(new ApiRoute(handler.Verb, handler.Path, method));
            modules.Add(context => HandleApiAsync(context, constructor, routes));
            return this;
        }

        /// <summary>
        /// Starts listening and serves until <paramref name="cancellationToken"/> is cancelled; the task then
        /// completes (it does not fail for the cancellation). The server listens once this method returns.
        /// </summary>
        public Task RunAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                lock (stateLock)
                {
                    if (disposed)
                        throw new ObjectDisposedException(nameof(WebServer));
                    if (!listener.IsListening)
                        listener.Start();
                }
            }
            catch (Exception e)
            {
                return Task.FromException(e);
            }
            return ServeAsync(cancellationToken);
        }

        private async Task ServeAsync(CancellationToken cancellationToken)
        {
            using (cancellationToken.Register(Stop))
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await listener.GetContextAsync().ConfigureAwait(false);
                    }
                    catch (Exception) when (cancellationToken.IsCancellationRequested || disposed)
                    {
                        break;
                    }
                    var _ = Task.Run(() => AnswerAsync(context));
                }
            }
        }

        private async Task AnswerAsync(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                if (corsOrigins != null)
                {
                    response.AddHeader("Access-Control-Allow-Origin", corsOrigins);
                    response.AddHeader("Access-Control-Allow-Headers", corsHeaders);
                    response.AddHeader("Access-Control-Allow-Methods", corsMethods);
                    if (context.Request.HttpMethod == "OPTIONS")
                    {
                        response.StatusCode = 200;
                        return;
                    }
                }
                foreach (var module in modules)
                    if (await module(context).ConfigureAwait(false))
                        return;
                response.StatusCode = 404;
            }
            catch (Exception)
            {
                try
                {
                    response.StatusCode = 500;
                }
                catch (Exception)
                {
                    // The answer had already started.
                }
            }
            finally
            {
                try
                {
                    response.Close();
                }
                catch (Exception)
                {
                    // The client went away.
                }
            }
        }

        private static async Task<bool> HandleApiAsync(HttpListenerContext context, ConstructorInfo constructor, List<ApiRoute> routes)
        {
            string path = context.Request.Url.AbsolutePath;
            foreach (var route in routes)
            {
                if (!string.Equals(route.Verb.ToString(), context.Request.HttpMethod, StringComparison.OrdinalIgnoreCase))
                    continue;
                Match match = route.Pattern.Match(path);
                if (!match.Success)
                    continue;

                var controller = constructor.Invoke(new object[] { new ListenerHttpContext(context) });
                var parameters = route.Method.GetParameters();
                var arguments = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                {
                    Group group = match.Groups[parameters[i].Name];
                    if (group.Success)
                    {
                        string value = Uri.UnescapeDataString(group.Value);
                        arguments[i] = parameters[i].ParameterType == typeof(string)
                            ? value
                            : Convert.ChangeType(value, parameters[i].ParameterType, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        arguments[i] = parameters[i].HasDefaultValue ? parameters[i].DefaultValue
                            : parameters[i].ParameterType.IsValueType ? Activator.CreateInstance(parameters[i].ParameterType) : null;
                    }
                }
                object result;
                try
                {
                    result = route.Method.Invoke(controller, arguments);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    throw;
                }
                if (result is Task task)
                    await task.ConfigureAwait(false);
                return true;
            }
            return false;
        }

        private void Stop()
        {
            lock (stateLock)
            {
                if (!disposed && listener.IsListening)
                    listener.Stop();
            }
        }

        public void Dispose()
        {
            lock (stateLock)
            {
                if (disposed)
                    return;
                disposed = true;
                try
                {
                    listener.Close();
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        /// <summary>A Web API route: "/getkey/{ac}" becomes ^/getkey/(?&lt;ac&gt;[^/]+)/?$.</summary>
        private sealed class ApiRoute
        {
            internal ApiRoute(HttpVerbs verb, string path, MethodInfo method)
            {
                Verb = verb;
                Method = method;
                var pattern = new StringBuilder("^");
                foreach (string part in Regex.Split(path.TrimEnd('/'), @"(\{[A-Za-z_][A-Za-z0-9_]*\})"))
                {
                    if (part.StartsWith("{") && part.EndsWith("}"))
                        pattern.Append("(?<").Append(part, 1, part.Length - 2).Append(">[^/]+)");
                    else
                        pattern.Append(Regex.Escape(part));
                }
                pattern.Append("/?$");
                Pattern = new Regex(pattern.ToString(), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            }

            internal HttpVerbs Verb { get; }

            internal MethodInfo Method { get; }

            internal Regex Pattern { get; }
        }
    }
}
