// Replacement for EmbedIO 2.2's StaticFilesModule: serves the files under one folder, with given headers and content types by extension.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading.Tasks;

namespace Unosquare.Labs.EmbedIO.Modules
{
    /// <summary>
    /// Answers GET and HEAD requests with the files under a folder: "/a/b.ts" is the file a\b.ts there, a
    /// folder's own path is its index.html. Each answer carries the given headers and a Content-Type taken
    /// from the file's extension (customMimeTypes first, keys like ".m3u8"). A path that names no file is
    /// left to the next module; nothing outside the folder is served.
    /// </summary>
    public class StaticFilesModule
    {
        private const string DefaultDocument = "index.html";

        private static readonly Dictionary<string, string> MimeTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".html", "text/html" },
            { ".htm", "text/html" },
            { ".js", "application/javascript" },
            { ".mjs", "application/javascript" },
            { ".css", "text/css" },
            { ".json", "application/json" },
            { ".map", "application/json" },
            { ".xml", "application/xml" },
            { ".txt", "text/plain" },
            { ".vtt", "text/vtt" },
            { ".m3u8", "application/vnd.apple.mpegurl" },
            { ".ts", "video/mp2t" },
            { ".m4s", "video/iso.segment" },
            { ".mp4", "video/mp4" },
            { ".m4a", "audio/mp4" },
            { ".aac", "audio/aac" },
            { ".mp3", "audio/mpeg" },
            { ".png", "image/png" },
            { ".jpg", "image/jpeg" },
            { ".jpeg", "image/jpeg" },
            { ".gif", "image/gif" },
            { ".svg", "image/svg+xml" },
            { ".ico", "image/x-icon" },
            { ".woff", "font/woff" },
            { ".woff2", "font/woff2" },
            { ".ttf", "font/ttf" },
        };

        private readonly string rootPath;
        private readonly IDictionary<string, string> headers;
        private readonly IDictionary<string, string> customMimeTypes;
        private readonly bool useGzip;

        public StaticFilesModule(string fileSystemPath, IDictionary<string, string> headers = null,
            IDictionary<string, string> customMimeTypes = null, bool useGzip = false)
        {
            if (string.IsNullOrEmpty(fileSystemPath))
                throw new ArgumentNullException(nameof(fileSystemPath));
            rootPath = Path.GetFullPath(fileSystemPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            this.headers = headers;
            this.customMimeTypes = customMimeTypes;
            this.useGzip = useGzip;
        }

        /// <summary>Serves the request when it names a file under the folder; false otherwise.</summary>
        internal async Task<bool> HandleAsync(HttpListenerContext context)
        {
            var request = context.Request;
            bool isHead = request.HttpMethod == "HEAD";
            if (request.HttpMethod != "GET" && !isHead)
                return false;

            string file = MapPath(request.Url.AbsolutePath);
            if (file == null)
                return false;

            var response = context.Response;
            if (headers != null)
                foreach (var header in headers)
                    response.AddHeader(header.Key, header.Value);
            response.ContentType = ContentTypeOf(file);

            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                string acceptEncoding = request.Headers["Accept-Encoding"] ?? "";
                if (useGzip && acceptEncoding.IndexOf("gzip", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    var body = new MemoryStream();
                    using (var gzip = new GZipStream(body, CompressionMode.Compress, leaveOpen: true))
                        await stream.CopyToAsync(gzip).ConfigureAwait(false);
                    response.AddHeader("Content-Encoding", "gzip");
                    response.ContentLength64 = body.Length;
                    if (!isHead)
                    {
                        body.Position = 0;
                        await body.CopyToAsync(response.OutputStream).ConfigureAwait(false);
                    }
                }
                else
                {
                    response.ContentLength64 = stream.Length;
                    if (!isHead)
                        await stream.CopyToAsync(response.OutputStream).ConfigureAwait(false);
                }
            }
            return true;
        }

        /// <summary>The file under the folder that a URL path names, or null.</summary>
        private string MapPath(string urlPath)
        {
            string relative = Uri.UnescapeDataString(urlPath ?? "/").TrimStart('/');
            relative = relative.Replace('/', Path.DirectorySeparatorChar);
            string full;
            try
            {
                full = Path.GetFullPath(Path.Combine(rootPath, relative));
            }
            catch (Exception)
            {
                return null;
            }
            var comparison = Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            if (!full.Equals(rootPath, comparison)
                && !full.StartsWith(rootPath + Path.DirectorySeparatorChar, comparison))
                return null;
            if (Directory.Exists(full))
                full = Path.Combine(full, DefaultDocument);
            return File.Exists(full) ? full : null;
        }

        private string ContentTypeOf(string file)
        {
            string extension = Path.GetExtension(file);
            if (customMimeTypes != null)
                foreach (var pair in customMimeTypes)
                    if (string.Equals(pair.Key.StartsWith(".") ? pair.Key : "." + pair.Key, extension, StringComparison.OrdinalIgnoreCase))
                        return pair.Value;
            return MimeTypes.TryGetValue(extension, out string type) ? type : "application/octet-stream";
        }
    }
}
