/*
 * Parses a raw HTTP response header block into a list of name/value pairs and derives the commonly
 * needed facts from it: status code, redirect target, content type and charset, gzip, length and
 * chunking. The constructor fills every property once from that list, and the lookup helpers scan
 * the same list case-insensitively, keeping repeated headers in arrival order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;

namespace Util.Common
{
    /// <summary>
    /// 响应头类
    /// </summary>
    public class ResponseHeader
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string statusCode;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string location;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isGzip;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string contentType;

        private string strEncoding;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long contentLength;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isChunk;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<KeyValuePair<string, string>> headers;

        /// <summary>
        /// 由响应头文本创建
        /// </summary>
        /// <param name="header">响应头文本（可含状态行）</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ResponseHeader(string header)
        {
            // Must come first, because every lookup below reads this list.
            headers = HeaderParser.HeaderDivide(header);
            // The status code comes from the first line only when that line is a status line:
            // "HTTP/1.1 302 Found" gives "302"; otherwise StrStatusCode stays null.
            string firstLine = header.Split('\n')[0].Trim();
            if (firstLine.StartsWith("HTTP/", StringComparison.OrdinalIgnoreCase) && firstLine.Split(' ').Length > 1)
                StrStatusCode = firstLine.Split(' ')[1];
            Location = GetHeader("Location");
            ContentType = GetHeader("Content-Type");
            StrEncoding = GetBodyCharset();
            // Exact match after trimming and lower-casing, so "GZIP" counts but "gzip, br" does
            // not.
            IsGzip = GetContentEncoding().Trim().ToLower() == "gzip";
            long length;
            // A missing or non-numeric length leaves ContentLength at 0, the same as a real empty
            // body.
            if (long.TryParse(GetHeader("Content-Length"), out length))
                ContentLength = length;
            // Uses Contains rather than equality, so "gzip, chunked" also sets IsChunk.
            IsChunk = (GetHeader("Transfer-Encoding") ?? "").ToLower().Contains("chunked");
        }

        /// <summary>
        /// 获取指定响应头的第一个值，没有时返回 null
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetHeader(string name)
        {
            string[] values = GetHeaderArray(name);
            return values == null ? null : values[0];
        }

        /// <summary>
        /// 获取指定响应头的所有值，没有时返回 null
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string[] GetHeaderArray(string name)
        {
            List<string> values = new List<string>();
            // Scans in original order, so the first value of a repeated header is the earliest
            // one.
            foreach (KeyValuePair<string, string> item in headers)
                if (string.Equals(item.Key, name, StringComparison.OrdinalIgnoreCase))
                    values.Add(item.Value);
            // Returns null, not an empty array, when nothing matches; GetHeader relies on this.
            return values.Count == 0 ? null : values.ToArray();
        }

        /// <summary>
        /// 解析 Set-Cookie 的名称和值，没有时返回 null
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Dictionary<string, string> ParseCookie()
        {
            string[] cookies = GetHeaderArray("Set-Cookie");
            if (cookies == null)
                return null;
            // Example: "a=1; Expires=<weekday>, <day month ...>, b=2" splits only before " b=2",
            // because the text after the comma inside Expires has no name= directly after it.
            Dictionary<string, string> result = new Dictionary<string, string>();
            // 多个 Set-Cookie 可能合在一行，以逗号分隔（Expires 日期中的逗号后不是 名称=）
            foreach (string cookie in cookies.SelectMany(c => Regex.Split(c, @",(?=\s*[^;,=\s]+=)")))
            {
                // Only the part before the first semicolon holds the name and value; attributes
                // such as Path or Expires are dropped.
                string pair = cookie.Split(';')[0];
                int equals = pair.IndexOf('=');
                // equals > 0 skips pieces with no = or an empty name; the value keeps any further
                // =, so "t=a=b" maps t to "a=b", and a repeated name keeps its last value.
                if (equals > 0)
                    result[pair.Substring(0, equals).Trim()] = pair.Substring(equals + 1).Trim();
            }
            return result;
        }

        /// <summary>
        /// 获取 Content-Type 中的字符集，没有时返回 null
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetBodyCharset()
        {
            // Matches charset with optional spaces and quotes: 'text/html; charset="utf-8"' gives
            // utf-8; the value stops at a semicolon, a quote or whitespace.
            Match match = Regex.Match(GetHeader("Content-Type") ?? "", @"charset\s*=\s*""?([^;""\s]+)", RegexOptions.IgnoreCase);
            return match.Success ? match.Groups[1].Value : null;
        }

        /// <summary>
        /// 获取 Content-Encoding，没有时返回空字符串
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetContentEncoding()
        {
            return GetHeader("Content-Encoding") ?? string.Empty;
        }

        /// <summary>
        /// Setters are internal, so outside the assembly these values are read-only and come from
        /// the constructor.
        /// </summary>
        public string StrStatusCode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return statusCode;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set
            {
                statusCode = value;
            }
        }

        public string Location
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return location;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set
            {
                location = value;
            }
        }

        public bool IsGzip
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return isGzip;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set
            {
                isGzip = value;
            }
        }

        public string ContentType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return contentType;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set
            {
                contentType = value;
            }
        }

        public string StrEncoding
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return strEncoding;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set
            {
                strEncoding = value;
            }
        }

        public long ContentLength
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return contentLength;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set
            {
                contentLength = value;
            }
        }

        public bool IsChunk
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return isChunk;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set
            {
                isChunk = value;
            }
        }
    }
}
