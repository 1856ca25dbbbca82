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

namespace Util.Common
{
    ///<summary>
    /// 常用的Web相关的实用方法类
    ///</summary>
    public sealed class WebHelper
    {
        /// <summary>
        /// SetLastError is on, so after a false return Marshal.GetLastWin32Error gives the WinINet
        /// error code.
        /// </summary>
        [DllImport("wininet.dll", EntryPoint = "InternetSetOption", SetLastError = true)]
        private static extern bool InternetSetOption(IntPtr hInternet, int option, IntPtr buffer, int bufferLength);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetContent(WebHelperException ex)
        {

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ReadResponseText(WebResponse response, Encoding encoding, CookieContainer cookies = null)
        {

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Stream GetResponseStream(WebResponse response, CookieContainer cookies = null)
        {

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string HttpGet(string url, WebRequestArgument argument = null)
        {

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string HttpPost(string url, string param, WebRequestArgument argument = null)
        {

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string HttpPost(string url, Dictionary<string, string> param, WebRequestArgument argument = null)
        {

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string HttpPostFile(string url, string filepath, WebRequestArgument argument = null)
        {

            return null;
        }

        /// <summary>
        /// Takes the whole body as one byte array, so the full payload is held in memory at once.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string HttpPostBinary(string url, byte[] binData, WebRequestArgument argument = null)
        {

            return null;
        }

        /// <summary>
        /// Has no WebRequestArgument parameter, so per-request options cannot be passed to this
        /// path.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string HttpPostByTcpClient(string url, string val)
        {

            return null;
        }

        /// <summary>
        /// Returns a MemoryStream, so the whole body sits in memory and the caller owns and
        /// disposes the stream.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MemoryStream HttpStream(string url, string param = null, WebRequestArgument argument = null)
        {

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DownloadFile(string url, string savePath, WebRequestArgument argument = null)
        {
        }

        /// <summary>
        /// Returns the whole download as one array; for large files, the overload that takes
        /// savePath avoids holding it all in memory.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] DownloadFile(string url, WebRequestArgument argument = null)
        {

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ResponseFile(string filepath, string filename, string filetype, HttpContext context = null)
        {
        }

        /// <summary>
        /// Has the RemoteCertificateValidationCallback shape. A certificate passes only when the
        /// flags value is exactly None, so any name mismatch, chain error or missing certificate
        /// rejects it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool RemoteCertificateValidate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors error)
        {

            return error == SslPolicyErrors.None;
        }

        /// <summary>
        /// CookieContainer only lists cookies for a given Uri through GetCookies, so there is no
        /// public call that returns every stored cookie.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<Cookie> GetAllCookies(CookieContainer cc)
        {

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SetWebBrowserProxy(string strProxy = null)
        {

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetRealIP(HttpContext context = null)
        {

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetViaIP(HttpContext context = null)
        {

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetAppPath(HttpContext context = null)
        {

            return null;
        }

        #region Cookie相关
        /// <summary>
        /// SetCookie("a", "k", "v") binds to the (name, key, value) overload, while SetCookie("a",
        /// "v", 30) binds to the one with expires. Keep argument types distinct when calling.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetCookie(string strName, Dictionary<string, string> dicKeyValues, int expires, HttpContext context = null)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetCookie(string strName, string strKey, string strValue, int expires, HttpContext context = null)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetCookie(string strName, string strValue)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetCookie(string strName, string strValue, int expires)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetCookie(string strName, string strKey, string strValue)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DelCookie(string strName, Dictionary<string, string> dicKeyValues, HttpContext context = null)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DelCookie(string strName, string strKey, HttpContext context = null)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DelCookie(string strName)
        {
        }

        /// <summary>
        /// GetCookie("a", null) does not compile: null fits both the HttpContext and the strKey
        /// overload. Cast the null to the intended type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCookie(string strName, HttpContext context = null)
        {

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCookie(string strName, string strKey, HttpContext context = null)
        {

            return null;
        }
        #endregion

        #region 缓存操作
        /// <summary>
        /// The Cache and HttpContext overloads differ only in that parameter type. A bare null
        /// there, as in GetCache("k", null), is ambiguous. Omitting the argument picks the Cache
        /// overload, since the HttpContext ones require it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetCacheCount(Cache objCache = null)
        {

            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetCacheCount(HttpContext context)
        {

            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object GetCache(string key, Cache objCache = null)
        {

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object GetCache(string key, HttpContext context)
        {

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InsertCache(string key, object obj, Cache objCache = null)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InsertCache(string key, object obj, HttpContext context)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InsertCache(string key, object obj, int seconds, Cache objCache = null)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InsertCache(string key, object obj, int seconds, HttpContext context)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ClearCache(Cache objCache = null)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ClearCache(HttpContext context)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveCache(string key, Cache objCache = null)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveCache(string key, HttpContext context)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveLikeCache(string likeKey, Cache objCache = null)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveLikeCache(string likeKey, HttpContext context)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ForEachCache(Action<string, object> each, Cache objCache = null)
        {
        }
        
        #endregion

        /// <summary>
        /// Field order sets the marshalled layout, so reordering changes what native code reads.
        /// The pointer fields are plain IntPtr, so the marshaller never allocates or frees the
        /// strings behind them; whoever allocates them must free them.
        /// </summary>
        internal struct ProxyInfo
        {
            public int accessType;

            public IntPtr proxyServer;

            public IntPtr proxyBypass;
        }
    }
}
