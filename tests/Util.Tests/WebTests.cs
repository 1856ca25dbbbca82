/*
 * Integration tests for WebRawHelper and WebHelper against an in-process LocalServer, with Handle
 * routing requests by path. /echo reflects the method, query, content type, cookies and body, and
 * /base64 returns the body as base64. Other routes serve GBK text, gzip data, cookies, a redirect,
 * a PNG and a 500 error. xUnit builds a new WebTests, and so a new server, for each test and
 * disposes it afterwards, so no server state carries over. The echo joins its five fields with
 * pipes, which is why the expected strings contain empty segments.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Text;
using System.Web;
using Util.Common;
using Xunit;

namespace Util.Tests
{
    public class WebTests : IDisposable
    {
        /// <summary>
        /// GBK is looked up once and used by both the handler and the assertions, so bytes are
        /// written and read with the same code page.
        /// </summary>
        private static readonly Encoding Gbk = Encoding.GetEncoding("GBK");

        /// <summary>
        /// The server calls Handle for each request; its Url ends with a slash, which the
        /// concatenations below rely on.
        /// </summary>
        private readonly LocalServer _server = new LocalServer(Handle);

        private static void Handle(HttpListenerContext c)
        {
            HttpListenerRequest request = c.Request;
            switch (request.Url.AbsolutePath)
            {
                case "/echo":
                    // Fields in order: method, raw query including '?', Content-Type, Cookie
                    // header, and body decoded as UTF-8; a missing value leaves an empty segment.
                    LocalServer.Write(c, request.HttpMethod + "|" + request.Url.Query + "|" + request.ContentType + "|" + request.Headers["Cookie"] + "|" + Encoding.UTF8.GetString(LocalServer.ReadBody(c)));
                    break;
                case "/base64":
                    byte[] body = LocalServer.ReadBody(c);
                    // The boundary is whatever follows the last '=' in the Content-Type value.
                    string boundary = (request.ContentType ?? "").Split('=').Last();
                    if (request.ContentType.StartsWith("multipart/form-data"))
                    {
                        // Latin-1 (code page 28591) maps each byte to one char, so string indexes
                        // equal byte offsets and binary data survives the search.
                        string latin = Encoding.GetEncoding(28591).GetString(body);
                        // Part content starts after the first blank line, which ends the part
                        // headers, and stops before the closing boundary.
                        int start = latin.IndexOf("\r\n\r\n") + 4;
                        body = body.Skip(start).Take(latin.IndexOf("\r\n--" + boundary + "--") - start).ToArray();
                    }
                    LocalServer.Write(c, Convert.ToBase64String(body));
                    break;
                case "/gbk":
                    LocalServer.Write(c, "<p>中文页面</p>", "text/html; charset=GBK", Gbk);
                    break;
                case "/gzip":
                    // The GZipStream is disposed before ToArray so the compressed data is
                    // complete; MemoryStream.ToArray still works after the stream is closed.
                    MemoryStream packed = new MemoryStream();
                    using (GZipStream gzip = new GZipStream(packed, CompressionMode.Compress))
                        gzip.Write(Encoding.UTF8.GetBytes("压缩的内容"), 0, Encoding.UTF8.GetBytes("压缩的内容").Length);
                    c.Response.AddHeader("Content-Encoding", "gzip");
                    LocalServer.Write(c, packed.ToArray(), "text/plain; charset=utf-8");
                    break;
                case "/setcookie":
                    // Two separate Set-Cookie headers, so a client must collect both.
                    c.Response.Headers.Add("Set-Cookie", "sid=abc; path=/");
                    c.Response.Headers.Add("Set-Cookie", "lang=zh; path=/");
                    LocalServer.Write(c, "set");
                    break;
                case "/jump":
                    c.Response.Headers.Add("Set-Cookie", "via=jump; path=/");
                    // The cookie rides on the 302 itself, so a client following the jump must
                    // store it before making the next request.
                    c.Response.Redirect(request.Url.GetLeftPart(UriPartial.Authority) + "/echo?jumped=1");
                    LocalServer.Write(c, "", status: 302);
                    break;
                case "/png":
                    MemoryStream png = new MemoryStream();
                    using (Bitmap bitmap = new Bitmap(7, 5))
                        bitmap.Save(png, ImageFormat.Png);
                    LocalServer.Write(c, png.ToArray(), "image/png");
                    break;
                default:
                    // Unknown paths answer 500 with UTF-8 text, which the error test decodes under
                    // a different encoding.
                    LocalServer.Write(c, "服务器错误 " + request.Url.AbsolutePath, status: 500);
                    break;
            }
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        [Fact]
        public void RawRequestsReadPagesFollowJumpsAndKeepCookies()
        {
            WebRawHelper raw = new WebRawHelper();
            // A fresh WebRawHelper sends no content type and no cookies on GET.
            Assert.Equal("GET|?q=1|||", raw.GetHtml(_server.Url + "echo?q=1"));
            Assert.Equal("<p>中文页面</p>", raw.GetHtml(_server.Url + "gbk"));
            Assert.Equal("GBK", raw.ResponseHeaders.StrEncoding);
            Assert.Equal("压缩的内容", raw.GetHtml(_server.Url + "gzip"));
            Assert.Equal("set", raw.GetHtml(_server.Url + "setcookie"));
            // Both cookies are kept and listed with ';' and no space, while the Cookie header sent
            // next uses '; '.
            Assert.Equal("sid=abc;lang=zh", raw.GetCookieHeaders());
            Assert.Equal("GET|||sid=abc; lang=zh|", raw.GetHtml(_server.Url + "echo"));
            // A value containing '=' is kept whole.
            raw.Cookies.Add("tok=x=y");
            // Following the jump carries the cookie set by the redirect as well as the target's
            // query.
            Assert.Equal("GET|?jumped=1||sid=abc; lang=zh; tok=x=y; via=jump|", raw.GetHtml(_server.Url + "jump"));
            // Posting switches to POST with the form content type, and every name and value byte
            // is percent-encoded, ASCII included, with 张 as three UTF-8 bytes.
            Assert.Equal("POST||application/x-www-form-urlencoded|sid=abc; lang=zh; tok=x=y; via=jump|%61=%31&%62=%E5%BC%A0", raw.GetHtml(_server.Url + "echo", "a=1&b=张"));
            raw.IsJumpLocation = false;
            // With IsJumpLocation off, the empty 302 body is returned and the target is exposed
            // through Location instead.
            Assert.Equal("", raw.GetHtml(_server.Url + "jump"));
            Assert.Equal(_server.Url + "echo?jumped=1", raw.ResponseHeaders.Location);
            Image image = raw.GetImage(_server.Url + "png");
            Assert.Equal(new Size(7, 5), image.Size);
            Assert.False(raw.HasError);
            // A malformed URL gives null and sets HasError and Error instead of throwing.
            Assert.Null(raw.GetHtml("not a url"));
            Assert.True(raw.HasError);
            Assert.Contains("URL", raw.Error);
            // Even a TimeOut of 0 succeeds against the local server, and the next good request
            // clears HasError.
            raw.TimeOut = 0;
            string last = raw.GetHtml(_server.Url + "echo?t=0");
            Assert.Equal("GET|?t=0||sid=abc; lang=zh; tok=x=y; via=jump|", last);
            Assert.False(raw.HasError);
            Assert.Equal(last, Encoding.UTF8.GetString(raw.ResponseRawData.ToArray()));
        }

        [Fact]
        public void ClientCallsSendAndReadInTheirEncodings()
        {
            // Unlike WebRawHelper, WebHelper sends the form content type even on GET.
            Assert.Equal("GET|?x=1&y=2|application/x-www-form-urlencoded||", WebHelper.HttpGet(_server.Url + "echo?x=1&y=2"));
            Assert.Equal("POST||application/x-www-form-urlencoded||a=1", WebHelper.HttpPost(_server.Url + "echo", "a=1"));
            // Dictionary pairs are sent in insertion order, URL-encoded with lowercase hex and '+'
            // for spaces.
            Assert.Equal("POST||application/x-www-form-urlencoded||name=%e5%bc%a0+%e4%b8%89&n=1", WebHelper.HttpPost(_server.Url + "echo", new Dictionary<string, string> { { "name", "张 三" }, { "n", "1" } }));
            // RequestEncoding GBK makes the body GBK bytes; base64 lets the test compare the exact
            // bytes.
            Assert.Equal(Convert.ToBase64String(Gbk.GetBytes("名字")), WebHelper.HttpPost(_server.Url + "base64", "名字", new WebRequestArgument { RequestEncoding = "GBK" }));
            // 3000 values of i × 7 wrapped to a byte cover many byte values, so any text
            // re-encoding of the body would show.
            byte[] data = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray();
            Assert.Equal(Convert.ToBase64String(data), WebHelper.HttpPostBinary(_server.Url + "base64", data));
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, data);
            // The file goes out as multipart; the handler slices out the part content, so a match
            // means the file bytes arrived unchanged.
            Assert.Equal(Convert.ToBase64String(data), WebHelper.HttpPostFile(_server.Url + "base64", file));
            Assert.Equal("压缩的内容", WebHelper.HttpGet(_server.Url + "gzip"));
            Assert.Equal("<p>中文页面</p>", WebHelper.HttpGet(_server.Url + "gbk", new WebRequestArgument { ResponseEncoding = "GBK" }));
            // A blank ContentType leaves the echoed content-type field empty.
            Assert.Equal("POST||||v=1", new StreamReader(WebHelper.HttpStream(_server.Url + "echo", "v=1", new WebRequestArgument { ContentType = " " })).ReadToEnd());
            // Only the method and the empty query are compared.
            Assert.Equal("GET||", new StreamReader(WebHelper.HttpStream(_server.Url + "echo")).ReadToEnd().Substring(0, 5));
            Assert.Equal(Encoding.UTF8.GetBytes("压缩的内容"), WebHelper.DownloadFile(_server.Url + "gzip"));
            // The file overload writes the response bytes unchanged, so reading them as GBK
            // recovers the text.
            WebHelper.DownloadFile(_server.Url + "gbk", file);
            Assert.Equal("<p>中文页面</p>", File.ReadAllText(file, Gbk));
            // The TCP client path adds a charset to the content type and sends the UTF-8 body
            // without URL-encoding it.
            Assert.Equal("POST||application/x-www-form-urlencoded; charset=utf-8||k=值", WebHelper.HttpPostByTcpClient(_server.Url + "echo", "k=值"));
        }

        [Fact]
        public void CookiesAreKeptSentAndListedAndErrorsCarryTheBody()
        {
            // One argument object is reused, so its CookieContainer carries the cookies from
            // setcookie into the next call.
            WebRequestArgument argument = new WebRequestArgument();
            WebHelper.HttpGet(_server.Url + "setcookie", argument);
            Assert.Equal("GET||application/x-www-form-urlencoded|sid=abc; lang=zh|", WebHelper.HttpGet(_server.Url + "echo", argument));
            // The names are sorted so that the check does not depend on the container's
            // enumeration order.
            Assert.Equal(new[] { "lang=zh", "sid=abc" }, WebHelper.GetAllCookies(argument.CookieContainer).Select(k => k.Name + "=" + k.Value).OrderBy(k => k));
            WebRequestArgument preset = new WebRequestArgument();
            preset.SetCookies("a=1; b=x=y", "/", "127.0.0.1");
            // Cookies come back as name=value; pairs with a trailing semicolon, and the value
            // containing '=' is kept whole.
            Assert.Equal("a=1;b=x=y;", preset.GetAllCookieString());
            Assert.EndsWith("|a=1; b=x=y|", WebHelper.HttpGet(_server.Url + "echo", preset));

            // A 500 response throws WebHelperException instead of returning text.
            WebHelperException error = Assert.Throws<WebHelperException>(() => WebHelper.HttpGet(_server.Url + "missing", new WebRequestArgument { ResponseEncoding = "GBK" }));
            Assert.Equal(Gbk, error.SourceEncoding);
            // The body is decoded with the requested GBK even though the server wrote UTF-8, so
            // the expected text is the UTF-8 bytes read as GBK.
            Assert.Equal(Gbk.GetString(Encoding.UTF8.GetBytes("服务器错误 /missing")), WebHelper.GetContent(error));
        }

        [Fact]
        public void CertificatePassesOnlyWithoutPolicyErrors()
        {
            // Only SslPolicyErrors.None passes; the null sender, certificate and chain do not stop
            // that decision.
            Assert.True(WebHelper.RemoteCertificateValidate(null, null, null, SslPolicyErrors.None));
            Assert.False(WebHelper.RemoteCertificateValidate(null, null, null, SslPolicyErrors.RemoteCertificateNameMismatch));
            Assert.False(WebHelper.RemoteCertificateValidate(null, null, null, SslPolicyErrors.RemoteCertificateChainErrors));
        }
    }
}
