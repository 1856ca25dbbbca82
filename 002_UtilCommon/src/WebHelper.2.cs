/*
 * Wraps HttpWebRequest for GET, form, file and binary POSTs and for downloads, adds a raw TCP
 * POST, ASP.NET helpers for client addresses, cookies and the runtime cache, and a WinINet call
 * that switches the system proxy. The request methods share one path: CreateRequest builds the
 * request and writes the body, GetResponse turns error responses that carry a body into
 * WebHelperException, and GetResponseStream adds cookies to the argument's container and undoes
 * gzip or deflate before the text is decoded with the argument's response encoding. A
 * WebRequestArgument that is passed in gains a CookieContainer on first use, so reusing it carries
 * cookies across calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using System.Web.Caching;
using System.Runtime.CompilerServices;
using System.IO.Compression;
using System.Net.Sockets;

namespace Util.Common
{
    ///<summary>
    /// 常用的Web相关的实用方法类
    ///</summary>
    public sealed class WebHelper
    {
        [DllImport("wininet.dll", EntryPoint = "InternetSetOption", SetLastError = true)]
        private static extern bool InternetSetOption(IntPtr hInternet, int option, IntPtr buffer, int bufferLength);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetContent(WebHelperException ex)
        {
            return ex.Message;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ReadResponseText(WebResponse response, Encoding encoding, CookieContainer cookies = null)
        {
            // Disposing the reader also closes the decompression stream and the response stream
            // beneath it; this StreamReader constructor still lets a byte order mark override the
            // given encoding.
            using (StreamReader reader = new StreamReader(GetResponseStream(response, cookies), encoding))
            {
                return reader.ReadToEnd();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Stream GetResponseStream(WebResponse response, CookieContainer cookies = null)
        {
            HttpWebResponse httpResponse = response as HttpWebResponse;
            // Cookies are captured here, before the body is read, whenever both a container and an
            // HTTP response exist; error responses pass through the same path.
            if (cookies != null && httpResponse != null)
                cookies.Add(httpResponse.Cookies);
            Stream stream = response.GetResponseStream();
            // Decompression follows the Content-Encoding header in any letter case and with spaces
            // trimmed; a missing header or any other value returns the raw stream.
            switch ((response.Headers[HttpResponseHeader.ContentEncoding] ?? "").Trim().ToLower())
            {
                case "gzip":
                    return new GZipStream(stream, CompressionMode.Decompress);
                case "deflate":
                    return new DeflateStream(stream, CompressionMode.Decompress);
                default:
                    return stream;
            }
        }

        /// <summary>
        /// 创建请求：经 ApplyRequestSettings 设置，有请求体时以 POST 发送
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static HttpWebRequest CreateRequest(string url, byte[] body, WebRequestArgument argument, string contentType = null)
        {
            // Changes the caller's argument object, so later requests that use the same argument
            // send the cookies collected now.
            if (argument.CookieContainer == null)
                argument.CookieContainer = new CookieContainer();
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = body == null ? "GET" : "POST";
            // Runs after Method is chosen and before the body is written, because HttpWebRequest
            // headers can no longer change once the request stream is opened.
            argument.ApplyRequestSettings(ref request);
            // An explicit content type, such as the one HttpPostFile passes, overrides whatever
            // the argument set.
            if (contentType != null)
                request.ContentType = contentType;
            // A body that is not null but empty still makes a POST, with nothing written.
            if (body != null)
                using (Stream stream = request.GetRequestStream())
                    stream.Write(body, 0, body.Length);
            return request;
        }

        /// <summary>
        /// 获取响应，错误状态时抛出带响应内容的 WebHelperException
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static WebResponse GetResponse(HttpWebRequest request, WebRequestArgument argument)
        {
            try
            {
                return request.GetResponse();
            }
            catch (WebException ex)
            {
                // With no response at all, as after a timeout or a failed name lookup, the
                // original WebException is rethrown unchanged.
                if (ex.Response == null)
                    throw;
                Encoding encoding = Encoding.GetEncoding(argument.ResponseEncoding);
                // The error response is disposed after its body is read into the new exception,
                // which also carries the encoding and the original exception.
                using (ex.Response)
                    throw new WebHelperException(ReadResponseText(ex.Response, encoding, argument.CookieContainer), encoding, ex);
            }
        }

        /// <summary>
        /// 发送请求并以响应编码读取响应文本
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetResponseText(string url, byte[] body, WebRequestArgument argument, string contentType = null)
        {
            HttpWebRequest request = CreateRequest(url, body, argument, contentType);
            using (WebResponse response = GetResponse(request, argument))
                return ReadResponseText(response, Encoding.GetEncoding(argument.ResponseEncoding), argument.CookieContainer);
        }

        /// <summary>
        /// 获取请求编码，未设置时为 UTF-8
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Encoding GetRequestEncoding(WebRequestArgument argument)
        {
            return Encoding.GetEncoding(argument.RequestEncoding ?? Encoding.UTF8.WebName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string HttpGet(string url, WebRequestArgument argument = null)
        {
            return GetResponseText(url, null, argument ?? new WebRequestArgument());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string HttpPost(string url, string param, WebRequestArgument argument = null)
        {
            argument = argument ?? new WebRequestArgument();
            // A null param is sent as an empty body, which is still a POST.
            return GetResponseText(url, GetRequestEncoding(argument).GetBytes(param ?? ""), argument);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string HttpPost(string url, Dictionary<string, string> param, WebRequestArgument argument = null)
        {
            argument = argument ?? new WebRequestArgument();
            Encoding encoding = GetRequestEncoding(argument);
            List<string> pairs = new List<string>();
            // Each key and value is URL-encoded in the request encoding: {a: "1 2", b: "x&y"}
            // becomes a=1+2&b=x%26y.
            foreach (KeyValuePair<string, string> item in param)
                pairs.Add(HttpUtility.UrlEncode(item.Key, encoding) + "=" + HttpUtility.UrlEncode(item.Value, encoding));
            return HttpPost(url, string.Join("&", pairs), argument);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string HttpPostFile(string url, string filepath, WebRequestArgument argument = null)
        {
            argument = argument ?? new WebRequestArgument();
            // The boundary is the current tick count in hex; it only needs to be unlikely to occur
            // inside the file.
            string boundary = "----" + DateTime.Now.Ticks.ToString("x");
            Encoding encoding = GetRequestEncoding(argument);
            using (MemoryStream body = new MemoryStream())
            {
                // A single part named file; the file name is written as it is, in the request
                // encoding.
                byte[] head = encoding.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + Path.GetFileName(filepath) + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                byte[] file = File.ReadAllBytes(filepath);
                // The closing delimiter adds two dashes after the boundary, which ends the
                // multipart body.
                byte[] tail = encoding.GetBytes("\r\n--" + boundary + "--\r\n");
                body.Write(head, 0, head.Length);
                body.Write(file, 0, file.Length);
                body.Write(tail, 0, tail.Length);
                return GetResponseText(url, body.ToArray(), argument, "multipart/form-data; boundary=" + boundary);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string HttpPostBinary(string url, byte[] binData, WebRequestArgument argument = null)
        {
            // A null binData makes CreateRequest send a GET instead of a POST.
            return GetResponseText(url, binData, argument ?? new WebRequestArgument());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string HttpPostByTcpClient(string url, string val)
        {
            // Bypasses HttpWebRequest: the request is written by hand over a plain TCP connection
            // to the URL's host and port.
            Uri uri = new Uri(url);
            byte[] body = Encoding.UTF8.GetBytes(val ?? "");
            using (TcpClient client = new TcpClient(uri.Host, uri.Port))
            using (NetworkStream stream = client.GetStream())
            {
                // HTTP/1.0：服务器不分块，发送完响应后关闭连接
                byte[] head = Encoding.ASCII.GetBytes("POST " + uri.PathAndQuery + " HTTP/1.0\r\nHost: " + uri.Authority + "\r\nContent-Type: application/x-www-form-urlencoded; charset=utf-8\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(body, 0, body.Length);
                MemoryStream response = new MemoryStream();
                // CopyTo returns only when the server closes the socket; the whole reply, headers
                // included, is buffered first.
                stream.CopyTo(response);
                string text = Encoding.UTF8.GetString(response.ToArray());
                int split = text.IndexOf("\r\n\r\n");
                // Returns everything after the first blank line, whatever the status code; with no
                // blank line the whole text comes back.
                return split < 0 ? text : text.Substring(split + 4);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MemoryStream HttpStream(string url, string param = null, WebRequestArgument argument = null)
        {
            argument = argument ?? new WebRequestArgument();
            // A null param means GET; any string, even an empty one, means POST.
            HttpWebRequest request = CreateRequest(url, param == null ? null : GetRequestEncoding(argument).GetBytes(param), argument);
            using (WebResponse response = GetResponse(request, argument))
            {
                MemoryStream stream = new MemoryStream();
                GetResponseStream(response, argument.CookieContainer).CopyTo(stream);
                // Rewound so the caller can read from the start; the caller owns the returned
                // stream and must dispose it.
                stream.Position = 0;
                return stream;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DownloadFile(string url, string savePath, WebRequestArgument argument = null)
        {
            argument = argument ?? new WebRequestArgument();
            HttpWebRequest request = CreateRequest(url, null, argument);
            // The file is opened only after GetResponse succeeds, so an error status leaves an
            // existing file at savePath untouched; otherwise FileMode.Create truncates it.
            using (WebResponse response = GetResponse(request, argument))
            using (FileStream file = new FileStream(savePath, FileMode.Create, FileAccess.Write))
                GetResponseStream(response, argument.CookieContainer).CopyTo(file);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] DownloadFile(string url, WebRequestArgument argument = null)
        {
            // Goes through HttpStream with no body, so it is always a GET.
            using (MemoryStream stream = HttpStream(url, null, argument))
                return stream.ToArray();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ResponseFile(string filepath, string filename, string filetype, HttpContext context = null)
        {
            context = context ?? HttpContext.Current;
            context.Response.Clear();
            context.Response.ContentType = filetype;
            // Percent-escapes the name, so spaces become %20 and non-ASCII letters become their
            // UTF-8 escapes.
            context.Response.AddHeader("Content-Disposition", "attachment; filename=" + Uri.EscapeDataString(filename));
            context.Response.BinaryWrite(File.ReadAllBytes(filepath));
            context.Response.Flush();
            // Response.End stops the request here, so nothing after this call runs in the caller.
            context.Response.End();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool RemoteCertificateValidate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors error)
        {

            // Accepts a certificate only when there are no policy errors; the signature fits
            // RemoteCertificateValidationCallback.
            return error == SslPolicyErrors.None;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<Cookie> GetAllCookies(CookieContainer cc)
        {
            return new WebRequestArgument { CookieContainer = cc }.GetAllCookieList();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SetWebBrowserProxy(string strProxy = null)
        {
            // INTERNET_OPTION_PROXY 38，INTERNET_OPTION_SETTINGS_CHANGED 39，INTERNET_OPTION_REFRESH 37；
            // INTERNET_OPEN_TYPE_DIRECT 1，INTERNET_OPEN_TYPE_PROXY 3
            if (strProxy == "")
                strProxy = null;
            // An empty or null address selects a direct connection; anything else becomes the
            // proxy, with local addresses bypassing it.
            ProxyInfo info = new ProxyInfo();
            info.accessType = strProxy == null ? 1 : 3;
            info.proxyServer = Marshal.StringToHGlobalAnsi(strProxy ?? "");
            info.proxyBypass = Marshal.StringToHGlobalAnsi("<local>");
            int size = Marshal.SizeOf(info);
            IntPtr buffer = Marshal.AllocCoTaskMem(size);
            try
            {
                // ProxyInfo's field order must match the native structure, because it is copied
                // byte for byte into the buffer.
                Marshal.StructureToPtr(info, buffer, false);
                // && stops at the first call that fails, so the later notifications are skipped
                // and false is returned.
                return InternetSetOption(IntPtr.Zero, 38, buffer, size)
                    && InternetSetOption(IntPtr.Zero, 39, IntPtr.Zero, 0)
                    && InternetSetOption(IntPtr.Zero, 37, IntPtr.Zero, 0);
            }
            finally
            {
                // Runs on success and on failure alike, freeing the buffer and both ANSI strings
                // from StringToHGlobalAnsi.
                Marshal.FreeCoTaskMem(buffer);
                Marshal.FreeHGlobal(info.proxyServer);
                Marshal.FreeHGlobal(info.proxyBypass);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetRealIP(HttpContext context = null)
        {
            HttpRequest request = (context ?? HttpContext.Current).Request;
            string forwarded = request.Headers["X-Forwarded-For"];
            // Takes the first entry of the comma-separated X-Forwarded-For list, so "a, b" gives
            // "a"; without that header it uses the connection's own address.
            if (!string.IsNullOrEmpty(forwarded))
                return forwarded.Split(',')[0].Trim();
            return request.UserHostAddress;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetViaIP(HttpContext context = null)
        {
            HttpRequest request = (context ?? HttpContext.Current).Request;
            string via = request.Headers["Via"];
            // Null when there is no Via header; otherwise the connection's address, not any
            // address named in Via.
            return string.IsNullOrEmpty(via) ? null : request.UserHostAddress;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetAppPath(HttpContext context = null)
        {
            HttpRequest request = (context ?? HttpContext.Current).Request;
            // Scheme, host and port plus the application path with exactly one trailing slash; a
            // root path "/" trims to empty and leaves only the authority and "/".
            return request.Url.GetLeftPart(UriPartial.Authority) + (request.ApplicationPath ?? "/").TrimEnd('/') + "/";
        }

        #region Cookie相关
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetCookie(string strName, Dictionary<string, string> dicKeyValues, int expires, HttpContext context = null)
        {
            // One cookie holding several subkeys, stored as key=value pairs in its value.
            HttpCookie cookie = new HttpCookie(strName);
            foreach (KeyValuePair<string, string> item in dicKeyValues)
                cookie.Values[item.Key] = item.Value;
            WriteCookie(cookie, expires, context);
        }

        /// <summary>
        /// 将Cookie写入响应，expires 大于 0 时在该天数后过期
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WriteCookie(HttpCookie cookie, int expires, HttpContext context)
        {
            // expires counts days from now; zero or less leaves Expires unset, which makes a
            // session cookie.
            if (expires > 0)
                cookie.Expires = DateTime.Now.AddDays(expires);
            (context ?? HttpContext.Current).Response.Cookies.Set(cookie);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetCookie(string strName, string strKey, string strValue, int expires, HttpContext context = null)
        {
            SetCookie(strName, new Dictionary<string, string> { { strKey, strValue } }, expires, context);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetCookie(string strName, string strValue)
        {
            SetCookie(strName, strValue, 0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetCookie(string strName, string strValue, int expires)
        {
            // Plain value with no subkey, unlike the overload that takes three strings.
            WriteCookie(new HttpCookie(strName, strValue), expires, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetCookie(string strName, string strKey, string strValue)
        {
            SetCookie(strName, strKey, strValue, 0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DelCookie(string strName, Dictionary<string, string> dicKeyValues, HttpContext context = null)
        {
            context = context ?? HttpContext.Current;
            // Nothing happens when the browser sent no such cookie.
            HttpCookie cookie = context.Request.Cookies[strName];
            if (cookie == null)
                return;
            HttpCookie updated = new HttpCookie(strName);
            // Copies every subkey from the request cookie, removes only the listed keys and
            // ignores their values, then sends the rest back without Expires, so it becomes a
            // session cookie.
            updated.Values.Add(cookie.Values);
            foreach (string key in dicKeyValues.Keys)
                updated.Values.Remove(key);
            context.Response.Cookies.Set(updated);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DelCookie(string strName, string strKey, HttpContext context = null)
        {
            // Only the key matters; the null value is never read.
            DelCookie(strName, new Dictionary<string, string> { { strKey, null } }, context);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DelCookie(string strName)
        {
            HttpCookie cookie = new HttpCookie(strName);
            // A date in the past tells the browser to drop the cookie; this overload always uses
            // HttpContext.Current.
            cookie.Expires = DateTime.Now.AddDays(-1);
            HttpContext.Current.Response.Cookies.Set(cookie);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCookie(string strName, HttpContext context = null)
        {
            HttpCookie cookie = (context ?? HttpContext.Current).Request.Cookies[strName];
            // Null when the cookie is absent; for a cookie with subkeys this is the whole encoded
            // key=value string.
            return cookie == null ? null : cookie.Value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCookie(string strName, string strKey, HttpContext context = null)
        {
            HttpCookie cookie = (context ?? HttpContext.Current).Request.Cookies[strName];
            // Null when either the cookie or the subkey is missing.
            return cookie == null ? null : cookie.Values[strKey];
        }
        #endregion

        #region 缓存操作
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetCacheCount(Cache objCache = null)
        {
            // A null cache means the application-wide HttpRuntime.Cache; the HttpContext overloads
            // use the given context's cache, or the current context's.
            return (objCache ?? HttpRuntime.Cache).Count;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetCacheCount(HttpContext context)
        {
            return GetCacheCount((context ?? HttpContext.Current).Cache);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object GetCache(string key, Cache objCache = null)
        {
            return (objCache ?? HttpRuntime.Cache)[key];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object GetCache(string key, HttpContext context)
        {
            return GetCache(key, (context ?? HttpContext.Current).Cache);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InsertCache(string key, object obj, Cache objCache = null)
        {
            (objCache ?? HttpRuntime.Cache).Insert(key, obj);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InsertCache(string key, object obj, HttpContext context)
        {
            InsertCache(key, obj, (context ?? HttpContext.Current).Cache);
        }

        /// <summary>
        /// Expires at an absolute time, seconds from now, with no sliding renewal on access.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InsertCache(string key, object obj, int seconds, Cache objCache = null)
        {
            (objCache ?? HttpRuntime.Cache).Insert(key, obj, null, DateTime.Now.AddSeconds(seconds), Cache.NoSlidingExpiration);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InsertCache(string key, object obj, int seconds, HttpContext context)
        {
            InsertCache(key, obj, seconds, (context ?? HttpContext.Current).Cache);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ClearCache(Cache objCache = null)
        {
            // Every key contains the empty string, so this removes every entry.
            RemoveLikeCache("", objCache);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ClearCache(HttpContext context)
        {
            ClearCache((context ?? HttpContext.Current).Cache);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveCache(string key, Cache objCache = null)
        {
            (objCache ?? HttpRuntime.Cache).Remove(key);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveCache(string key, HttpContext context)
        {
            RemoveCache(key, (context ?? HttpContext.Current).Cache);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveLikeCache(string likeKey, Cache objCache = null)
        {
            objCache = objCache ?? HttpRuntime.Cache;
            List<string> keys = new List<string>();
            // Keys are collected first and removed afterwards, so the cache is not changed while
            // it is being enumerated; the match is a case-sensitive substring test, so "user" also
            // matches "olduser1".
            ForEachCache((key, value) => { if (key.Contains(likeKey)) keys.Add(key); }, objCache);
            foreach (string key in keys)
                objCache.Remove(key);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveLikeCache(string likeKey, HttpContext context)
        {
            RemoveLikeCache(likeKey, (context ?? HttpContext.Current).Cache);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ForEachCache(Action<string, object> each, Cache objCache = null)
        {
            // Cache keys are strings, so the cast holds; each entry is passed along with its
            // stored value.
            System.Collections.IDictionaryEnumerator entries = (objCache ?? HttpRuntime.Cache).GetEnumerator();
            while (entries.MoveNext())
                each((string)entries.Key, entries.Value);
        }
        
        #endregion

        /// <summary>
        /// Mirrors the native proxy-info layout passed to InternetSetOption: the access type, then
        /// pointers to the ANSI proxy address and the bypass list.
        /// </summary>
        internal struct ProxyInfo
        {
            public int accessType;

            public IntPtr proxyServer;

            public IntPtr proxyBypass;
        }
    }
}
