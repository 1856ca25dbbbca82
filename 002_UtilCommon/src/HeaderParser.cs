/*
 * Splits raw header text into trimmed name/value pairs in their original order, keeping repeated
 * names such as several Set-Cookie lines; a null header throws.
 */
using System;
using System.Collections.Generic;

namespace Util.Common
{
    /// <summary>
    /// 响应头解析
    /// </summary>
    internal static class HeaderParser
    {
        /// <summary>
        /// 将响应头文本拆分为名称/值对（在第一个 ':' 处拆分，没有 ':' 的行如状态行被跳过）
        /// </summary>
        public static List<KeyValuePair<string, string>> HeaderDivide(string header)
        {
            List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
            foreach (string line in header.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = line.IndexOf(':');
                // colon > 0 also skips lines that start with ':'. A value may itself contain
                // colons, as in "Host: a:80".
                if (colon > 0)
                    headers.Add(new KeyValuePair<string, string>(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim()));
            }
            return headers;
        }
    }
}
