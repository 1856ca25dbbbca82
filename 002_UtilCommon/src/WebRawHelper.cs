/*
 * Fetches a URL with HttpWebRequest and returns the body as text or as an image, keeping cookies
 * between calls on the same instance. GetImage and GetHtml call GoRequest, which clears the
 * previous error and raw data, sends cookies and extra headers, and follows 302 redirects itself.
 * It then records response cookies and a trimmed header set and copies the body into a
 * MemoryStream and ResponseRawData. Failures are not thrown; they are stored as error text and the
 * method returns null, so HasError or Error must be checked after each call. Every request
 * overwrites the same fields, so one instance serves one request at a time.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Text;
using System.Web;

namespace Util.Common
{
    /// <summary>
    /// 文件下载
    /// </summary>
    public class WebRawHelper
    {
        /// <summary>
        /// 设置或返回超时间，毫秒，0表示永不超时。默认为30秒
        /// </summary>
        public int TimeOut { get; set; }
        /// <summary>
        /// 附加Cookie列表
        /// </summary>
        public List<string> Cookies { get; set; }
        /// <summary>
        /// 附加请求头列表
        /// </summary>
        public List<string> RequestHeaders { get; set; }
        /// <summary>
        /// 设置或返回响应头
        /// </summary>
        public ResponseHeader ResponseHeaders { get; set; }
        /// <summary>
        /// 设置或返回所请求页面的编码方式，留空表示自动识别。
        /// </summary>
        public string ReqestEncoding { get; set; }
        /// <summary>
        /// 设置或返回是否允许跳转
        /// </summary>
        public bool IsJumpLocation { get; set; } = true;
        /// <summary>
        /// 返回原始数据
        /// </summary>
        public List<Byte> ResponseRawData { get; set; }
        /// <summary>
        /// Cleared at the start of each request and before each recorded failure, so it holds only
        /// the latest error.
        /// </summary>
        private StringBuilder errorText;
        /// <summary>
        /// 是否发生了错误
        /// </summary>
        public bool HasError
        {
            get
            {
                if (Error == null || Error == "") return false;
                else return true;
            }
        }
        /// <summary>
        /// 错误文本
        /// </summary>
        public string Error
        {
            // An empty buffer reads as null, so HasError is false exactly when the last call
            // recorded nothing.
            get { return errorText.Length == 0 ? null : errorText.ToString(); }
        }
        /// <summary>
        /// 构造
        /// </summary>
        public WebRawHelper()
        {
            // A default of 30000 ms; 0 later means no request timeout and no time limit on the
            // body copy.
            TimeOut = 30000;
            Cookies = new List<string>();
            RequestHeaders = new List<string>();
            ResponseRawData = new List<byte>();
            ReqestEncoding = null;
            ResponseHeaders = null;
            errorText = new StringBuilder();
        }
        /// <summary>
        /// 添加一个请求头。注意，不是Cookie等
        /// </summary>
        /// <param name="header"></param>
        public void AddRequestHeader(string header)
        {
            RequestHeaders.Add(header);
        }
        /// <summary>
        /// 获取Cookie头字符串
        /// </summary>
        public string GetCookieHeaders()
        {
            // Needs a previous response. The cookies parsed from it are joined as name=value pairs
            // separated by ";" without a space, unlike the "; " used when sending.
            if (ResponseHeaders == null) { errorText.Clear().Append("没有发送过请求，或者未收到任何响应"); return null; }
            Dictionary<string, string> cookies = ResponseHeaders.ParseCookie();
            return cookies == null ? null : string.Join(";", cookies.Select(f => f.Key + "=" + f.Value).ToArray());
        }
        /// <summary>
        /// 获得一个Image对象
        /// </summary>
        /// <param name="url">目标Url</param>
        /// <param name="postData">如果不为NULL，则以Post方式发送</param>
        public Image GetImage(string url, string postData = null)
        {
            MemoryStream ms = GoRequest(url, postData);
            if (ms == null) return null;
            // The copy leaves the stream at its end, so it is rewound before decoding.
            ms.Position = 0;
            try
            {
                Image img = Image.FromStream(ms);
                return img;
            }
            catch { errorText.Clear().Append("转换为图片失败。"); return null; }
        }
        /// <summary>
        /// 获得网页源码
        /// </summary>
        /// <param name="url">目标Url</param>
        /// <param name="postData">如果不为NULL，则以Post方式发送</param>
        public string GetHtml(string url, string postData = null)
        {
            MemoryStream ms = GoRequest(url, postData);
            if (ms == null) return null;
            ms.Position = 0;
            // The body is first read as UTF-8, and an explicit ReqestEncoding takes priority over
            // the response charset. For any other charset the raw bytes are decoded again, so a
            // gb2312 page is re-read with that encoding, while an unknown charset name keeps the
            // UTF-8 text.
            string htmlstring = new StreamReader(ms, Encoding.UTF8).ReadToEnd();
            string charset = ReqestEncoding;
            if (charset == null || charset == "") charset = ResponseHeaders.GetBodyCharset();
            if (charset == null || charset == "" || charset.ToLower() == "utf-8") return htmlstring;//结果已经是UTF-8就不转换
            try { htmlstring = Encoding.GetEncoding(charset).GetString(ms.ToArray()); }
            catch { }
            return htmlstring;
        }
        /// <summary>
        /// 发送一个请求，并返回二进制数据流
        /// </summary>
        private MemoryStream GoRequest(string url, string postData = null)
        {
            try
            {
                // Only a malformed URL, or an exception that GoRequest(Uri) does not catch itself,
                // reaches these handlers, which record the message and return null.
                Uri uri = new Uri(url);
                return GoRequest(uri, postData);
            }
            catch (UriFormatException) { errorText.Clear().Append("生成URL对象时失败，可能该URL非法"); return null; }
            catch (Exception ex) { errorText.Clear().Append(ex.Message); return null; }
        }
        /// <summary>
        /// 发送一个请求，并返回二进制数据流
        /// </summary>
        private MemoryStream GoRequest(Uri url, string postData = null)
        {
            // Per-request state is reset first, so Error and ResponseRawData describe only this
            // call.
            errorText.Clear(); ResponseRawData.Clear();
            if (ResponseHeaders != null)
            {
                // Set-Cookie values from the previous response are carried into Cookies, as
                // name=value only, when no stored cookie has that name; the old headers are then
                // dropped.
                string[] cookies = ResponseHeaders.GetHeaderArray("Set-Cookie"); ResponseHeaders = null;
                if (cookies != null) foreach (string t in cookies) if (!Cookies.Exists(c => c.Split('=')[0] == t.Split('=')[0])) Cookies.Add(t.Split(';')[0]);
            }
            HttpWebRequest hwr = (HttpWebRequest)HttpWebRequest.Create(url);
            if (ConfigurationManager.AppSettings["WebReqProxy"] != null)
                hwr.UseDefaultCredentials = true;
            // The callback is set on ServicePointManager, so it applies to every HTTPS request in
            // the process, and it accepts a certificate only when no policy errors were reported.
            if (url.Scheme.ToLower().Equals("https"))
                ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
            // TimeOut 0 maps to an infinite request timeout.
            hwr.Timeout = TimeOut == 0 ? System.Threading.Timeout.Infinite : TimeOut;
            // Automatic redirects are off so that cookies from each redirect response can be
            // collected below.
            hwr.AllowAutoRedirect = false;
            hwr.KeepAlive = false;
            // Only stored entries containing '=' are sent, joined with "; ".
            string cookieHeader = string.Join("; ", Cookies.Where(t => t.Contains("=")).ToArray());
            if (cookieHeader != "") hwr.Headers.Set(HttpRequestHeader.Cookie, cookieHeader);
            // Each extra header is "Name: value", split at the first colon; entries without a
            // colon, or headers the collection refuses to set, are skipped without an error.
            for (int i = 0; i < RequestHeaders.Count; i++)
                try { hwr.Headers.Set(RequestHeaders[i].Split(new char[] { ':' }, 2)[0], RequestHeaders[i].Split(new char[] { ':' }, 2)[1].Trim()); }
                catch { }
            if (postData != null)
            {
                // Pack percent-encodes everything except '&' and '=', so the result is pure ASCII
                // and its character count equals the byte count given in ContentLength.
                postData = Pack(postData, "UTF-8");
                hwr.ContentType = "application/x-www-form-urlencoded";
                hwr.Method = "POST";
                hwr.ContentLength = postData.Length;
                StreamWriter sw = new StreamWriter(hwr.GetRequestStream());
                sw.Write(postData); sw.Close();
            }
            else
            {
                // Only GET asks the framework to decompress; any compressed body is otherwise
                // handled by PackStream from the Content-Encoding header.
                hwr.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                hwr.Method = "GET";
            }
            HttpWebResponse hws;
            // Only a 302 with a Location header is followed, and only when IsJumpLocation is set.
            // Cookies from the 302 are merged first, and the follow-up is always a GET without the
            // post data. Statuses that HttpWebRequest reports as WebException, such as 404 or 500,
            // record the message and return null.
            try { hws = (HttpWebResponse)hwr.GetResponse(); if (hws.StatusCode == HttpStatusCode.Found && IsJumpLocation && hws.GetResponseHeader("location") != null) { Cookies = AnalyseCookies(hws.Headers, cookies: Cookies); hws.Close(); return GoRequest(new Uri(hws.GetResponseHeader("location"))); } }
            catch (WebException ex) { errorText.Clear().Append(ex.Message); return null; }
            Cookies = AnalyseCookies(hws.Headers, cookies: Cookies);
            // Headers are rebuilt before PackStream because it reads Content-Encoding from them.
            ResponseHeaders = ReconstructResponseHeader(hws);
            using (hws) return PackStream(hws.GetResponseStream());
        }
        /// <summary>
        /// 打包结果字节流
        /// </summary>
        /// <param name="original"></param>
        private MemoryStream PackStream(Stream original)
        {
            MemoryStream stream = new MemoryStream(10240);
            // A gzip or deflate Content-Encoding selects the matching decompressor; any other
            // value copies the bytes as sent.
            switch (ResponseHeaders.GetContentEncoding().Trim().ToLower())
            {
                case "gzip": CopyBodyBufferData(new GZipStream(original, CompressionMode.Decompress), ref stream); break;
                case "deflate": CopyBodyBufferData(new DeflateStream(original, CompressionMode.Decompress), ref stream); break;
                default: CopyBodyBufferData(original, ref stream); break;
            }
            return stream;
        }
        /// <summary>
        /// 从一个Stream复制所有数据到另一个地方
        /// </summary>
        /// <param name="sourceStream"></param>
        /// <param name="destStream"></param>
        private void CopyBodyBufferData<t>(t sourceStream, ref MemoryStream destStream) where t : Stream
        {
            // Copies in 10240-byte reads into destStream and appends each chunk to ResponseRawData
            // as well. With a nonzero TimeOut the loop stops once the stopwatch passes it and
            // keeps what was read so far, so a slow, large body can come back partial with no
            // error recorded.
            byte[] buffer = new byte[10240];
            int readLength = 0;
            try
            {
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();
                readLength = sourceStream.Read(buffer, 0, buffer.Length);
                if (TimeOut == 0) while (readLength != 0)
                    {
                        destStream.Write(buffer, 0, readLength);
                        ResponseRawData.AddRange(buffer.Take(readLength));
                        readLength = sourceStream.Read(buffer, 0, buffer.Length);
                    }
                else while (readLength != 0 && stopWatch.ElapsedMilliseconds < TimeOut)
                    {
                        destStream.Write(buffer, 0, readLength);
                        ResponseRawData.AddRange(buffer.Take(readLength));
                        readLength = sourceStream.Read(buffer, 0, buffer.Length);
                    }
            }
            catch (Exception e) { throw e; }
        }

        /// <summary>
        /// 从一个Stream读取指定长度的内容，并附加到目标Stream后面
        /// </summary>
        private void ReadLenthBodyBufferData<t>(t ss, ref byte[] buffer, int sl, int rl, ref MemoryStream ds) where t : Stream
        {
            int tar = (sl - rl) <= 10240 ? (sl - rl) : 10240;
            int tarl = rl;
            int readl = 0;
            while ((readl += ss.Read(buffer, readl, tar - readl)) < tar);
            ds.Write(buffer, 0, readl);
            while (tarl + 10240 < sl)
            {
                readl = 0;
                while (readl != 10240)
                    readl += ss.Read(buffer, readl, buffer.Length - readl);
                ds.Write(buffer, 0, readl);
                tarl += 10240;
            }
            int last = sl - tarl;
            if (last != 0)
            {
                readl = 0;
                while (readl != last)
                    readl += ss.Read(buffer, readl, last - readl);
                ds.Write(buffer, 0, readl);
            }
        }
        /// <summary>
        /// 已读取固定长度形式的正文
        /// </summary>
        private void FetchLenthBodyBufferData<t>(t ss, ref byte[] buffer, int sl, int rl, ref MemoryStream ds, int limit) where t : Stream
        {
            if (sl == 0)
            {
                throw new Exception();
            }
            else
            {
                int tar = (sl - rl) <= 10240 ? (sl - rl) : 10240;
                int tarl = rl;
                Collect(ss.Read(buffer, 0, tar), ref buffer, ref ds);
                while (tarl + 10240 < sl)
                {
                    Collect(ss.Read(buffer, 0, buffer.Length), ref buffer, ref ds);
                    tarl += 10240;
                }
                int last = sl - tarl;
                if (last != 0) Collect(ss.Read(buffer, 0, last), ref buffer, ref ds);
            }
        }

        private int ReadChunkLength<t>(t ss, ref byte[] buffer, ref int buffered_length,ref int limit) where t : Stream
        {
            string read = "";
            for (; ; )
            {
                for (; buffered_length < 128; ++buffered_length)
                    buffer[buffered_length] = 0x00;
                int l = ss.Read(buffer, 0, buffer.Length);
                limit -= l;
                for (int i = 0; i < l; i++)
                {
                    if (buffer[i] == 0x0A)
                    {
                        for (int j = i + 1; j < buffer.Length; ++j)
                            buffer[j - i - 1] = buffer[j];
                        buffered_length = 128 - (i + 1);
                        return Convert.ToInt32(read, 16);
                    }
                    else read += (char)buffer[i];
                }
                buffered_length = 0;
            }
        }
        private void Collect<t>(int l, ref byte[] cur, ref t ds) where t : Stream
        {
            if (l == 0) return;
            try { byte[] temp = new byte[l]; Buffer.BlockCopy(cur, 0, temp, 0, l); ds.Write(temp, 0, temp.Length); } catch (Exception e) { throw e; }
        }
        #region HTTP相关
        #region 重建相关
        /// <summary>
        /// 重建响应头
        /// </summary>
        /// <param name="hws"></param>
        private ResponseHeader ReconstructResponseHeader(HttpWebResponse hws)
        {
            // Drops the caching, connection and date headers and rejoins the rest as "Key:Value"
            // lines ending in a blank line for ResponseHeader to parse.
            List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
            foreach (KeyValuePair<string, string> t in HeaderParser.HeaderDivide(hws.Headers.ToString())) switch (t.Key.ToLower())
                {
                    case "cache-control": case "connection": case "date": case "expires": case "host": case "keep-alive": case "range": case "upgrade": break;
                    default: headers.Add(t); break;
                }
            return new ResponseHeader(string.Join("\r\n", headers.Select(f => f.Key + ":" + f.Value)) + "\r\n\r\n");
        }

        /// <summary>
        /// 分析Cookies
        /// </summary>
        private List<string> AnalyseCookies(WebHeaderCollection sh, List<string> cookies)
        {
            // Works on a copy, so the caller's list is replaced rather than changed. Each
            // Set-Cookie keeps only its name=value part and replaces any stored cookie of the same
            // name, so the newest value wins.
            List<string> result = cookies == null ? new List<string>() : new List<string>(cookies);
            string[] pairs = sh.GetValues("Set-Cookie");
            if (pairs != null) foreach (string tCookie in pairs) { string[] temp = tCookie.Split(';'); if (temp.Length > 0) { result.RemoveAll(f => f.Split('=')[0] == temp[0].Split('=')[0]); result.Add(temp[0]); } }
            return result;
        }
        #endregion
        #region 
        /// <summary>
        /// 打包字符串中的Request
        /// </summary>
        private string Pack(string s, string EncodingName)
        {
            StringBuilder b = new StringBuilder(s.Length * 3);
            Encoding e = Encoding.GetEncoding(EncodingName);
            if (e == null) throw new ArgumentNullException(null, "未能成功加载编码方式");
            // Every byte except '&' and '=' becomes %XX, letters included, so "a=1&b=x y" becomes
            // "%61=%31&%62=%78%20%79". The input must already be joined as name=value pairs,
            // because those two separators pass through unescaped.
            foreach (byte t in e.GetBytes(s)) b.Append(t == '&' || t == '=' ? ((char)t).ToString() : "%" + t.ToString("X").PadLeft(2, '0'));
            return b.ToString();
        }

        #endregion
    }
    #endregion
}
