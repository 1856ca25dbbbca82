/*
 * WebRequestArgument collects optional settings for an HttpWebRequest and applies them in
 * ApplyRequestSettings. There, SetHeaders first writes defaults into every unset property of this
 * object, and then each value is copied onto the request. Because the defaults are stored on the
 * object itself, a reused instance keeps them in later calls. The same object holds the
 * CookieContainer, which SetCookies fills from a cookie string and GetAllCookieList reads through
 * reflection over the container's private fields. WebHelperException carries response text as its
 * message, together with the Encoding used to read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Threading;

namespace Util.Common
{
    /// <summary>
    /// WebRequest参数对象
    /// </summary>
    public sealed class WebRequestArgument
    {
        /// <summary>
        /// 创建参数对象
        /// </summary>
        /// <param name="isRawHeaders">是否Raw请求头（仅限http://请求）</param>
        public WebRequestArgument(bool isRawHeaders = false)
        {
            // This is fixed at construction. True makes SetHeaders add each entry of Headers as
            // one raw "name:value" line; false splits each entry at its first colon.
            this._isRawHeaders = isRawHeaders;
        }

        /// <summary>
        /// Cookie容器
        /// </summary>
        public CookieContainer CookieContainer { get; set; }

        #region WebProxy
        /// <summary>
        /// 代理IP
        /// </summary>
        public string ProxyIP { get; set; }
        #endregion

        /// <summary>
        /// 请求标头值（WebHeaderCollection）
        /// </summary>
        public List<string> Headers { get; set; }

        /// <summary>
        /// Accept请求标头的值。
        /// 默认：image/gif, image/x-xbitmap, image/jpeg, image/pjpeg, application/x-shockwave-flash, application/vnd.ms-powerpoint, application/vnd.ms-excel, application/msword, */*
        /// </summary>
        public string Accept { get; set; }

        /// <summary>
        /// User-agent 标头的值。
        /// 默认：Mozilla/4.0 (compatible; MSIE 5.01; Windows NT 5.0; .NET4.0E)
        /// </summary>
        public string UserAgent { get; set; }

        /// <summary>
        /// Http Header 中的 Content-Type 值
        /// </summary>
        public string ContentType { get; set; }

        /// <summary>
        /// Http Header 中的 Referer 值
        /// </summary>
        public string Referer { get; set; }

        /// <summary>
        /// 请求Body编码（Encoding.GetEncoding(""")）
        /// </summary>
        public string RequestEncoding { get; set; }

        /// <summary>
        /// 响应编码（Encoding.GetEncoding(""")）
        /// </summary>
        public string ResponseEncoding { get; set; }

        /// <summary>
        /// 获取虽HTTP请求一起发送的Keep-Alive 标头值（非持久连接）
        /// </summary>
        public bool? KeepAlive { get; set; }

        /// <summary>
        /// 获取或设置一个值，该值指示请求是否应遵循重定向响应
        /// </summary>
        public bool? AllowAutoRedirect { get; set; }

        /// <summary>
        /// 等待响应的时间（以毫秒计）
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// 获取或设置 Content-length HTTP 标头的值。
        /// </summary>
        public int ContentLength { get; set; }

        /// <summary>
        /// 是否Raw请求头（仅限http://请求）
        /// </summary>
        private bool _isRawHeaders = false;
        
        /// <summary>
        /// Set Expect 100-Continue
        /// </summary>
        public static void SetExpect100Continue(bool isExpect100Continue = false)
        {
            // ServicePointManager.Expect100Continue is process-wide, so this affects every later
            // request, not only requests built with this object. With no argument it turns the
            // expectation off.
            ServicePointManager.Expect100Continue = isExpect100Continue;
        }

        /// <summary>
        /// 配置请求头值
        /// </summary>
        /// <param name="Headers">请求头值</param>
        private void SetHeaders(WebHeaderCollection Headers)
        {
            // Each unset property gets a default that stays on this object. A Timeout of 0 becomes
            // 600000 ms, which is ten minutes.
            if (this.ResponseEncoding == null)
                this.ResponseEncoding = Encoding.UTF8.WebName;
            if (this.RequestEncoding == null)
                this.RequestEncoding = Encoding.UTF8.WebName;
            if (this.Timeout == 0)
                this.Timeout = 600000;
            if (this.Accept == null)
                this.Accept = "image/gif, image/x-xbitmap, image/jpeg, image/pjpeg, application/x-shockwave-flash, application/vnd.ms-powerpoint, application/vnd.ms-excel, application/msword, */*";
            if (this.UserAgent == null)
                this.UserAgent = "Mozilla/4.0 (compatible; MSIE 5.01; Windows NT 5.0; .NET4.0E)";
            if (this.ContentType == null)
                this.ContentType = "application/x-www-form-urlencoded";
            if (this.KeepAlive == null)
                this.KeepAlive = false;
            if (this.AllowAutoRedirect == null)
                this.AllowAutoRedirect = true;
            // Inside this method the name Headers means the WebHeaderCollection argument, which is
            // the request's own header collection, while this.Headers is the list of lines to add.
            if (this.Headers != null)
            {
                if (this._isRawHeaders)
                {
                    // The list is copied to an array, and each line is handed to
                    // WebHeaderCollection.Add(string), which takes the "name:value" form.
                    string[] rawHeader = new string[this.Headers.Count];
                    this.Headers.CopyTo(rawHeader, 0);
                    foreach (var header in rawHeader)
                        Headers.Add(header);
                }
                else
                {
                    foreach (var header in this.Headers)
                    {
                        // The entry is split at the first colon only, so "X-A: b:c" splits into
                        // "X-A" and " b:c". An entry without a colon has no second element, and
                        // the indexing throws.
                        var arrHeader = header.Split(new string[] { ":" }, 2, StringSplitOptions.None);
                        Headers.Add(arrHeader[0], arrHeader[1]);
                    }
                }
            }
        }

        /// <summary>
        /// 赋值请求对象
        /// </summary>
        /// <param name="request">请求对象引用</param>
        internal void ApplyRequestSettings(ref HttpWebRequest request)
        {
            // Runs first, so the defaults it writes onto this object are copied onto the request
            // below, and adds the extra header lines to the request's collection.
            SetHeaders(request.Headers);
            if (CookieContainer != null)
                request.CookieContainer = this.CookieContainer;
            // ProxyIP must be an absolute URI with a scheme, because the Uri constructor throws on
            // a relative string.
            if (string.IsNullOrEmpty(this.ProxyIP) == false)
            {
                var proxy = new WebProxy();
                proxy.Address = new System.Uri(this.ProxyIP);
                request.Proxy = proxy;
            }
            // After SetHeaders, Accept, UserAgent and ContentType are blank only if the caller set
            // them to an empty or whitespace string, and then the request keeps its own value.
            // Referer has no default.
            if (string.IsNullOrWhiteSpace(this.Accept) == false)
                request.Accept = this.Accept;
            if (string.IsNullOrWhiteSpace(this.UserAgent) == false)
                request.UserAgent = this.UserAgent;
            if (string.IsNullOrWhiteSpace(this.ContentType) == false)
                request.ContentType = this.ContentType;
            if (string.IsNullOrWhiteSpace(this.Referer) == false)
                request.Referer = this.Referer;
            // SetHeaders has already turned a zero Timeout into 600000. A negative Timeout, or a
            // zero or negative ContentLength, leaves the request's own value untouched.
            if (this.Timeout > 0)
                request.Timeout = this.Timeout;
            if (this.ContentLength > 0)
                request.ContentLength = this.ContentLength;
            // SetHeaders has filled both nullable flags, so these two assignments always run:
            // keep-alive is off and redirects are followed unless the caller chose otherwise.
            if (this.KeepAlive.HasValue)
                request.KeepAlive = this.KeepAlive.Value;
            if (this.AllowAutoRedirect.HasValue)
                request.AllowAutoRedirect = this.AllowAutoRedirect.Value;
        }
        
        /// <summary>
        /// 获取交互后的所有Cookie（含HttpOnly）
        /// </summary>
        public List<Cookie> GetAllCookieList()
        {
            // Null is returned when there is no container. Otherwise the container's private
            // "m_domainTable" and each entry's "m_list" are read through reflection to collect
            // every stored cookie for any domain.
            if (this.CookieContainer != null)
            {
                var cookieList = new List<Cookie>();
                Type ot = CookieContainer.GetType();
                // GetField returns null when the runtime's CookieContainer has no field of that
                // name, and the GetValue call on it then throws.
                var cs = (System.Collections.Hashtable)ot.GetField("m_domainTable", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.GetField).GetValue(CookieContainer);
                foreach (var Keys in cs.Keys)
                {
                    var ser = cs[Keys].GetType().GetField("m_list", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.GetField);
                    var scs = ser.GetValue(cs[Keys]) as System.Collections.IDictionary;
                    // An entry whose list field is not an IDictionary is skipped.
                    if (scs != null)
                        foreach (CookieCollection Valus in scs.Values)
                            foreach (Cookie ss in Valus)
                                cookieList.Add(ss);
                }
                return cookieList;
            }
            return null;
        }

        /// <summary>
        /// 获取交互后的所有Cookie（含HttpOnly）
        /// </summary>
        public string GetAllCookieString()
        {
            if (this.CookieContainer != null)
            {
                var list = GetAllCookieList();
                // Cookies are joined as name=value with a trailing semicolon each, as in
                // "a=1;b=2;". A container with no cookies gives "".
                return list.Aggregate("", (current, cookie) => current + (cookie.Name + "=" + cookie.Value + ";"));
            }
            return null;
        }

        /// <summary>
        /// 设置Cookie
        /// </summary>
        /// <param name="cookies">cookie值</param>
        /// <param name="path">cookie的路径</param>
        /// <param name="domain">cookie的域</param>
        public void SetCookies(string cookies, string path = "/", string domain = "localhost")
        {
            // Null or empty input leaves everything untouched. Otherwise a container is created if
            // needed, and an empty domain becomes "localhost".
            if (string.IsNullOrEmpty(cookies))
                return;
            if (this.CookieContainer == null)
                this.CookieContainer = new CookieContainer();
            if (string.IsNullOrEmpty(domain))
                domain = "localhost";

            // The text is split on ";" and each piece is cut at its first "=", so "a=1; b=x=y"
            // stores a→"1" and b→"x=y". Names are trimmed, values are not, and pieces without "="
            // are skipped.
            string[] cookArry = cookies.Split(';');
            foreach (var cook in cookArry)
            {
                if (string.IsNullOrEmpty(cook) || cook.Contains("=") == false)
                    continue;
                int firstEquals = cook.IndexOf('=');
                string name = cook.Substring(0, firstEquals).Trim();
                string value = cook.Substring(firstEquals + 1);
                // Every cookie from one call gets the same path and domain.
                Cookie c = new Cookie(name, value, path, domain);
                this.CookieContainer.Add(c);
            }
        }
    }

    /// <summary>
    /// Web请求异常
    /// </summary>
    public class WebHelperException : Exception
    {
        /// <summary>
        /// 源文本编码
        /// </summary>
        public Encoding SourceEncoding { get; set; }

        /// <summary>
        /// 创建Web请求异常
        /// </summary>
        /// <param name="content">响应内容</param>
        /// <param name="sourceEncoding">读取响应内容所用的编码</param>
        /// <param name="innerException">原始异常</param>
        public WebHelperException(string content, Encoding sourceEncoding, Exception innerException) : base(content, innerException)
        {
            // The base constructor makes the response text the exception's Message, and this line
            // keeps the Encoding that text was read with.
            SourceEncoding = sourceEncoding;
        }
    }
}
