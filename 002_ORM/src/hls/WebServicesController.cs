/*
 * Serves GET /getkey/{ac} through EmbedIO. It looks up the hex key stored for the given activation
 * code, converts the hex to raw bytes and writes them as a binary response body. Any failure, such
 * as an unknown code, an empty key or bad hex, writes an empty body instead of an error status.
 */
using PELRARA;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using Unosquare.Labs.EmbedIO;
using Unosquare.Labs.EmbedIO.Constants;
using Unosquare.Labs.EmbedIO.Modules;

namespace SHIELD.hls
{
    public class WebServicesController : WebApiController
    {
        public WebServicesController(IHttpContext context)
          : base(context)
        {
        }
        [WebApiHandler(HttpVerbs.Get, "/getkey/{ac}")]
        [System.Reflection.Obfuscation(Exclude = true)]
        public Task<bool> GetKey(string ac)
        {
            Task<bool> task;
            try
            {
                string securityKeyByLicese = DB_Helper.getInstance().getSecurityKeyByLicese(ac);
                if (string.IsNullOrWhiteSpace(securityKeyByLicese)) {
                    throw new Exception("Request failed");
                }
                string keyAsHex = securityKeyByLicese;
                // Each pair of hex digits becomes one byte, so "0A1B" gives {0x0A, 0x1B}. An odd
                // trailing digit is dropped because Length / 2 rounds down.
                byte[] keyBytes = Enumerable.Range(0, keyAsHex.Length / 2)
                    .Select(x => Convert.ToByte(keyAsHex.Substring(x * 2, 2), 16))
                    .ToArray();
                task = this.BinaryResponseAsync(new MemoryStream(keyBytes), CancellationToken.None, true);
            }
            catch (Exception)
            {
                task = this.BinaryResponseAsync(new MemoryStream(), CancellationToken.None, true);
            }
            return task;
        }
    }
}
