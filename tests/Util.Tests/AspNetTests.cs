/*
 * xUnit tests of WebHelper run through System.Web hosting without a web server. Worker, a
 * SimpleWorkerRequest subclass, supplies fixed headers, cookies and path mapping and records
 * response headers. One test builds a small host executable and runs a real page in it under mono.
 * The cache test checks expiry and removal by key part. HttpContext.Current is static, so the
 * first test sets it and clears it again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using Util.Common;
using Xunit;

namespace Util.Tests
{
    public class AspNetTests
    {
        /// <summary>A request to /app/page.aspx from 127.0.0.1 with the given extra headers and cookies.</summary>
        private class Worker : SimpleWorkerRequest
        {
            /// <summary>
            /// Each inner array is a header name followed by its value, the shape
            /// GetUnknownRequestHeaders returns.
            /// </summary>
            private readonly string[][] _headers;

            public readonly List<string> SentHeaders = new List<string>();

            public Worker(TextWriter output, params string[][] headers) : base("/app", AppDomain.CurrentDomain.BaseDirectory, "page.aspx", "a=1", output)
            {
                _headers = headers;
            }

            public override string[][] GetUnknownRequestHeaders() { return _headers; }

            /// <summary>
            /// Every request carries cookie c=v and cookie d with subkeys k1=1 and k2=2, which
            /// GetCookie("d", "k2") reads back as "2".
            /// </summary>
            public override string GetKnownRequestHeader(int index) { return index == HeaderCookie ? "c=v; d=k1=1&k2=2" : null; }

            /// <summary>
            /// Drops the "/app" prefix (4 characters), so "/app/x.txt" maps to x.txt under the base
            /// directory.
            /// </summary>
            public override string MapPath(string path) { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.Substring(4).TrimStart('/')); }

            public override void SendUnknownResponseHeader(string name, string value) { SentHeaders.Add(name + ": " + value); }
        }

        [Fact]
        public void AddressesCookiesAndFileResponse()
        {
            HttpContext proxied = new HttpContext(new Worker(TextWriter.Null, new[] { "X-Forwarded-For", "10.1.2.3, 10.9.9.9" }, new[] { "Via", "1.1 gateway" }));
            Assert.Equal("10.1.2.3", WebHelper.GetRealIP(proxied));
            Assert.Equal("127.0.0.1", WebHelper.GetViaIP(proxied));
            StringWriter output = new StringWriter();
            Worker worker = new Worker(output);
            // The overloads called without a context are expected to read this.
            HttpContext.Current = new HttpContext(worker);
            Assert.Equal("127.0.0.1", WebHelper.GetRealIP());
            Assert.Null(WebHelper.GetViaIP());
            Assert.Equal("http://127.0.0.1/app/", WebHelper.GetAppPath());

            Assert.Equal("v", WebHelper.GetCookie("c"));
            Assert.Equal("2", WebHelper.GetCookie("d", "k2"));
            Assert.Null(WebHelper.GetCookie("none", (HttpContext)null));
            WebHelper.SetCookie("plain", "p", 2);
            WebHelper.SetCookie("keys", new Dictionary<string, string> { { "x", "1" }, { "y", "2" } }, 0);
            // Removing subkey k1 leaves d as "k2=2". Deleting c outright is checked as an expiry
            // in the past.
            WebHelper.DelCookie("d", "k1");
            WebHelper.DelCookie("c");
            HttpCookieCollection cookies = HttpContext.Current.Response.Cookies;
            Assert.Equal("p", cookies["plain"].Value);
            Assert.InRange(cookies["plain"].Expires, DateTime.Now.AddDays(2).AddMinutes(-1), DateTime.Now.AddDays(2));
            Assert.Equal("1", cookies["keys"].Values["x"]);
            Assert.Equal("k2=2", cookies["d"].Value);
            Assert.True(cookies["c"].Expires < DateTime.Now);

            string file = Path.GetTempFileName();
            File.WriteAllText(file, "report body");
            // The expected header carries the file name percent-encoded as UTF-8, and the file
            // body is expected on the output writer.
            WebHelper.ResponseFile(file, "月报 2024.txt", "text/plain");
            Assert.Equal("report body", output.ToString());
            Assert.Equal("text/plain", HttpContext.Current.Response.ContentType);
            Assert.Contains("Content-Disposition: attachment; filename=%E6%9C%88%E6%8A%A5%202024.txt", worker.SentHeaders);
            HttpContext.Current = null;
        }

        [Fact]
        public void FileResponseEndsThePage()
        {
            string site = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(site, "bin"));
            // CreateApplicationHost loads the host type inside the new site, so both
            // Util.Common.dll and PageHost.exe must be in the site's bin.
            File.Copy(typeof(WebHelper).Assembly.Location, Path.Combine(site, "bin", "Util.Common.dll"));
            File.WriteAllText(Path.Combine(site, "report.txt"), "report body");
            File.WriteAllText(Path.Combine(site, "page.aspx"), "<%@ Page Language=\"C#\" %><% Util.Common.WebHelper.ResponseFile(Server.MapPath(\"report.txt\"), \"月报 2024.txt\", \"text/plain\"); %><html>page markup</html>");
            string host = LocalServer.Compile(@"
using System.IO;
using System.Web;
using System.Web.Hosting;
public class PageHost : System.MarshalByRefObject
{
    static void Main(string[] args) { System.Console.Write(((PageHost)ApplicationHost.CreateApplicationHost(typeof(PageHost), ""/"", args[0])).Run()); }
    public string Run() { StringWriter output = new StringWriter(); HttpRuntime.ProcessRequest(new SimpleWorkerRequest(""page.aspx"", """", output)); return output.ToString(); }
}", Path.Combine(site, "bin", "PageHost.exe"), "System.Web.dll");
            Process process = Process.Start(new ProcessStartInfo("mono", "\"" + host + "\" \"" + site + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // Only the file body may appear, which shows that the page markup after the
            // ResponseFile call was never written.
            Assert.Equal("report body", process.StandardOutput.ReadToEnd());
            process.WaitForExit();
        }

        [Fact]
        public void CacheEntriesExpireAndAreRemovedByPart()
        {
            // A fresh prefix keeps these keys apart from other entries in the shared cache.
            string prefix = Guid.NewGuid().ToString("N");
            WebHelper.InsertCache(prefix + "short", 1, 1);
            WebHelper.InsertCache(prefix + "user-1", "a");
            WebHelper.InsertCache(prefix + "user-2", "b");
            WebHelper.InsertCache(prefix + "order-1", "c");
            Assert.Equal("a", WebHelper.GetCache(prefix + "user-1"));
            Assert.Equal(4, CountOwn(prefix));
            Thread.Sleep(1500);
            Assert.Null(WebHelper.GetCache(prefix + "short"));
            // This removes user-1 and user-2. With short already expired, only order-1 remains.
            WebHelper.RemoveLikeCache(prefix + "user");
            Assert.Equal(1, CountOwn(prefix));
            Assert.Equal("c", WebHelper.GetCache(prefix + "order-1"));
            WebHelper.RemoveCache(prefix + "order-1");
            Assert.Equal(0, CountOwn(prefix));
            WebHelper.InsertCache(prefix + "k", "v");
            Assert.True(WebHelper.GetCacheCount() > 0);
            // ClearCache empties the whole cache, not only this test's keys, so the count is
            // expected to be 0.
            WebHelper.ClearCache();
            Assert.Equal(0, WebHelper.GetCacheCount());
        }

        private static int CountOwn(string prefix)
        {
            int count = 0;
            WebHelper.ForEachCache((key, value) => { if (key.StartsWith(prefix)) count++; });
            return count;
        }
    }
}
