// Replacement for EmbedIO 2.2's WebApiController: base of the program's Web API controllers, made anew for each request.
using System;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;

namespace Unosquare.Labs.EmbedIO.Modules
{
    /// <summary>
    /// Base of a Web API controller. WebServer.WithWebApiController makes one per request through the
    /// constructor taking an IHttpContext and calls its WebApiHandler method for the matched route.
    /// </summary>
    public abstract class WebApiController
    {
        private readonly ListenerHttpContext context;

        protected WebApiController(IHttpContext context)
        {
            this.context = context as ListenerHttpContext
                ?? throw new ArgumentException("The context must come from a WebServer.", nameof(context));
        }

        /// <summary>
        /// Answers with the bytes of <paramref name="buffer"/> from its current position as
        /// application/octet-stream; gzip-compressed when <paramref name="useGzip"/> is true and the
        /// client accepts gzip. Completes with true once the bytes are written.
        /// </summary>
        public async Task<bool> BinaryResponseAsync(Stream buffer, CancellationToken cancellationToken, bool useGzip)
        {
            var response = context.Response;
            response.ContentType = "application/octet-stream";
            using (buffer)
            {
                var body = new MemoryStream();
                string acceptEncoding = context.Request.Headers["Accept-Encoding"] ?? "";
                if (useGzip && acceptEncoding.IndexOf("gzip", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    using (var gzip = new GZipStream(body, CompressionMode.Compress, leaveOpen: true))
                        await buffer.CopyToAsync(gzip, 81920, cancellationToken).ConfigureAwait(false);
                    response.AddHeader("Content-Encoding", "gzip");
                }
                else
                {
                    await buffer.CopyToAsync(body, 81920, cancellationToken).ConfigureAwait(false);
                }
                response.ContentLength64 = body.Length;
                body.Position = 0;
                await body.CopyToAsync(response.OutputStream, 81920, cancellationToken).ConfigureAwait(false);
            }
            return true;
        }
    }
}
