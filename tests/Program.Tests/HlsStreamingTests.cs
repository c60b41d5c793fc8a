using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using PELRARA;
using SHIELD.hls;
using Unosquare.Labs.EmbedIO;
using Unosquare.Labs.EmbedIO.Modules;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Offline HLS streaming: the video-folder server and the player-page server that
    /// FoldersNFilesAdapter.fnPrepareForVideoStream starts (built here with the same calls and arguments, on free
    /// loopback ports, since that method names WPF types), with a package's token row stored as after an activation.
    /// </summary>
    public class HlsStreamingTests : ProgramTestBase
    {
        const string Code = "AB12-CD34-EF56-GH78";

        [Fact]
        public void OfflineStream_ServesTheVideoFolderWithoutCaching_ThePlayerPage_AndTheKeyOfAnActivationCode()
        {
            DB_Helper.getInstance().insertTokenDetails(DecrypterFiles.PkgToken, DecrypterFiles.SecKey, Code);
            string video = Directory.CreateDirectory(Path.Combine(DataHome, "Physics", "Lesson1")).FullName;
            File.WriteAllText(Path.Combine(video, "master.m3u8"), "#EXTM3U\n#EXT-X-STREAM-INF:BANDWIDTH=800000\n360p.m3u8\n");
            // the exe's hls\ folder (Application.StartupPath + @"\hls\" in the program): the test output holds a copy
            string hls = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "hls") + Path.DirectorySeparatorChar;
            string fileServeSiteUrl = "http://localhost:" + SyncJobTests.FreePort(), hlsPlayerSiteUrl = "http://localhost:" + SyncJobTests.FreePort();
            var headers = new Dictionary<string, string>
            {
                { "Cache-Control", "no-cache, no-store, must-revalidate, pre-check=0, post-check=0, max-age=0, s-maxage=0" },
                { "Pragma", "no-cache" },
                { "Expires", "0" }
            };
            var tokenSource = new CancellationTokenSource();
            using (var fileServer = new WebServer(fileServeSiteUrl, RoutingStrategy.Regex))
            using (var playerServer = new WebServer(hlsPlayerSiteUrl, RoutingStrategy.Regex))
            using (var web = new WebClient())
            {
                fileServer.EnableCors("*", "*", "*");
                fileServer.RegisterModule(new StaticFilesModule(video, headers: headers, customMimeTypes: null, useGzip: false));
                fileServer.RunAsync(tokenSource.Token);
                playerServer.EnableCors("*", "*", "*");
                playerServer.RegisterModule(new StaticFilesModule(hls, headers: headers, customMimeTypes: null, useGzip: false));
                playerServer.WithWebApiController<WebServicesController>();
                playerServer.RunAsync(tokenSource.Token);

                byte[] key = Enumerable.Range(0, 16).Select(i => Convert.ToByte(DecrypterFiles.SecKey.Substring(2 * i, 2), 16)).ToArray();
                Assert.Equal(key, web.DownloadData(hlsPlayerSiteUrl + "/getkey/" + Code));
                Assert.Empty(web.DownloadData(hlsPlayerSiteUrl + "/getkey/ZZ99-ZZ99-ZZ99-ZZ99"));

                Assert.Equal(File.ReadAllBytes(Path.Combine(video, "master.m3u8")), web.DownloadData(fileServeSiteUrl + "/master.m3u8"));
                foreach (var header in headers)
                    Assert.Equal(header.Value, web.ResponseHeaders[header.Key]);
                Assert.Equal("*", web.ResponseHeaders["Access-Control-Allow-Origin"]);

                Assert.Equal(File.ReadAllBytes(Path.Combine(hls, "index.html")), web.DownloadData(hlsPlayerSiteUrl + "/index.html"));
                tokenSource.Cancel();
            }
        }
    }
}
