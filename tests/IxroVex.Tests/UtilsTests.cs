/*
 * Tests small utilities with local HTTP helpers built here: Serve answers fixed routes on loopback
 * and records request paths, FreePort picks an unused port, and Redirect sends WebRequest calls
 * for a registered prefix to such a server. The geo location lookup, the signed usage-report URL
 * and the file-share server are checked through these helpers. ProfileHome and its USERPROFILE
 * setting are shared with other test classes as the user profile root.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using IxroVex.Utils;
using EngineStandIn;
using Xunit;

namespace IxroVex.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void IsWin64ReportsA64BitProcessAs64Bit()
        {
            // Only a 64-bit process is checked; a 32-bit run asserts nothing.
            if (System.Environment.Is64BitProcess)
                Assert.True(ProcessUtils.IsWin64(Process.GetCurrentProcess()));
        }

        /// <summary>The user profile folder of the test run, set before the image cache is first used (it keeps its folder).</summary>
        internal static readonly string ProfileHome = CreateProfileHome();

        private static string CreateProfileHome()
        {
            // USERPROFILE is set to subfolder u of a fresh temp folder, so code that reads it
            // later in this process sees this folder; the static initialiser runs this once.
            string home = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("USERPROFILE", Path.Combine(home, "u"));
            return home;
        }

        internal static int FreePort()
        {
            // Port 0 lets the OS choose a free port, and the listener is stopped at once so the
            // caller can bind that port.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Answers each path with (status, body) on 127.0.0.1 and records the requested paths.
        /// </summary>
        internal static HttpListener Serve(Dictionary<string, Tuple<int, string>> routes, List<string> requested, out string baseUrl)
        {
            // The base URL ends with a slash, as HttpListener prefixes require, and callers append
            // paths to it without a leading slash.
            baseUrl = "http://127.0.0.1:" + FreePort() + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            // A single background thread answers requests one at a time until stopping or
            // disposing the listener makes GetContext throw, which ends the loop.
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = listener.GetContext(); } catch { return; }
                    // The list is filled under a lock because the test thread reads it; the full
                    // path and query are recorded, but routing uses only the path, so a query
                    // string does not change the reply.
                    lock (requested) requested.Add(ctx.Request.Url.PathAndQuery);
                    Tuple<int, string> reply;
                    // Unknown paths get status 404 with a small HTML body.
                    if (!routes.TryGetValue(ctx.Request.Url.AbsolutePath, out reply))
                        reply = Tuple.Create(404, "<html>not found</html>");
                    byte[] body = Encoding.UTF8.GetBytes(reply.Item2);
                    ctx.Response.StatusCode = reply.Item1;
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private class Redirect : IWebRequestCreate
        {
            public string Target;
            public WebRequest Create(Uri uri)
            {
                // Keeps the request's path and query and appends them to Target without the
                // leading slash, e.g. path /?lang=de becomes Target followed by ?lang=de.
                return WebRequest.CreateHttp(Target + uri.PathAndQuery.TrimStart('/'));
            }
        }

        /// <summary>
        /// The geo-IP service's bracketed reply fills the location; the language goes lowercased into
        /// the request.
        /// </summary>
        [Fact]
        public void GeoLocationParsesTheBracketedServiceReply()
        {
            var requested = new List<string>();
            string baseUrl;
            var routes = new Dictionary<string, Tuple<int, string>> { { "/", Tuple.Create(200, "[{\"country_name\":\"Germany\",\"country_code\":\"DE\",\"latitude\":\"52.5\",\"longitude\":\"13.4\"}]") } };
            using (var server = Serve(routes, requested, out baseUrl))
            {
                // Registering the prefix makes WebRequest calls for the geo service host go to the
                // local server.
                WebRequest.RegisterPrefix("http://geoip.example/", new Redirect { Target = baseUrl });
                var location = new GeoLocation();
                location.Initialize("DE");

                Assert.Equal(new[] { "Germany", "DE", "52.5", "13.4" }, new[] { location.CountryName, location.CountryCode, location.Latitude, location.Longitude });
                // Initialize got DE, and the single recorded request must end in lang=de.
                Assert.EndsWith("lang=de", Assert.Single(requested));
            }
        }

        /// <summary>
        /// The usage-report address carries its parameters in order and an MD5 checksum over them and
        /// the key parts, which are not sent.
        /// </summary>
        [Fact]
        public void UsageReportUrlIsSignedOverItsParameters()
        {
            var request = new ActivateFeatureRequest(3, "1.2 beta", "u&1");
            request.SetParam("feature", 7);

            string url = request.getUri().AbsoluteUri;

            // The part before checksum= is what gets signed: the three constructor values as view,
            // version and uid, then the SetParam values, each URL-encoded (space as +, & as %26)
            // and followed by &.
            string signed = url.Substring(0, url.IndexOf("checksum="));
            Assert.Equal("http://ds2.example/codec_usage.php?view=3&version=1.2+beta&uid=u%261&feature=7&", signed);
            // The expected checksum is MD5 over the signed part followed by the two key strings,
            // written as lowercase hex without dashes; the key strings themselves do not appear in
            // the URL.
            byte[] hash = MD5.Create().ComputeHash(Encoding.Default.GetBytes(signed + "YOUR_URL_HASH_KEY" + "YOUR_URL_HASH_SUFFIX"));
            Assert.Equal(BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant(), HttpUtility.ParseQueryString(new Uri(url).Query)["checksum"]);
        }

        /// <summary>
        /// The file-share server, on the engine's shares as the start joins them, sends a confirmed
        /// transfer's file once; an unconfirmed transfer gets an empty reply.
        /// </summary>
        [Fact]
        public void FileShareServerSendsOnlyConfirmedTransfers()
        {
            var shares = new StandInShares();
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "shared content");
            // Share returns the id the request names as fileid, and the connection id ok is
            // confirmed before the server starts.
            int fileId = shares.Share(file);
            shares.ConfirmTransfer("ok");
            string port = FreePort().ToString();
            var server = new AnywhereHTTPServer(new List<string> { port }, shares);
            // The address from GetLocalHTTPServer already ends with the configured port before
            // Start is called.
            Assert.EndsWith(":" + port + "/", server.GetLocalHTTPServer());
            Assert.True(server.Start());
            try
            {
                using (var web = new WebClient())
                {
                    string url = "http://127.0.0.1:" + port + "/?fileid=" + fileId + "&shareid=s1&connectionid=";
                    Assert.Equal("shared content", web.DownloadString(url + "ok"));
                    // a confirmation serves one transfer
                    Assert.Equal("", web.DownloadString(url + "ok"));
                    // A connection id that was never confirmed also gets an empty body.
                    Assert.Equal("", web.DownloadString(url + "other"));
                }
            }
            finally
            {
                // Stop runs in finally so the port is released even when a download assertion
                // fails.
                server.Stop();
            }
        }
    }
}
