/*
 * Static string helpers: pinyin for Han characters, URL file-name and query-string parsing,
 * regex-based HTML stripping, text extraction and compression, null-tolerant conversion of objects
 * and strings to numbers, booleans and dates, and format checks for numbers, e-mail, URLs, IPs and
 * phone or ID numbers. Most methods stand alone. The shared pieces are IsNumeric, which every
 * numeric Str-to converter consults before parsing, and the Obj-to converters, which handle null
 * and then pass ToString() to the matching Str-to method. RemoveHtml ends the RemoveUnsafeHtml
 * chain. No static field exists, so nothing is kept between calls and the methods can be called in
 * any order.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.IO;
using System.Web;
using System.Text;
using System.Text.RegularExpressions;
using System.Net.Mail;
using Util.Common.ChineseToPinyin;
using Util.Common.ChineseToPinyin.ChineseToPinyin;

namespace Util.Common
{
    /// <summary>
    /// 字符串操作
    /// </summary>
    public class StrHelper
    {
        /// <summary>
        /// 获取字符串的拼音
        /// 例如：怎么可以 -> 首字母ZMKY，全拼 ZENMEKEYI 
        /// </summary>
        /// <param name="str">字符串</param>
        public static string GetPinYinString(string str)
        {
            // The result is built one character at a time. A Han character adds its first listed
            // reading, with "u:" turned into "v", upper-cased and followed by a space. Any other
            // character is copied as is, so a Han character followed by "A" yields the reading, a
            // space, then "A".
            string pinyin = string.Empty;
            
            foreach (char c in str)
            {
                if (ChineseCharToPinyin.IsHanZi(c) == true)
                {
                    ChineseChar zh = new ChineseChar(c);
                    // A Han character whose ChineseChar lists no readings adds nothing to the
                    // result.
                    if (zh.Pinyins.Count > 0)
                        pinyin += zh.Pinyins[0].Replace("u:", "v").ToUpper() + " ";
                }
                else
                    pinyin += c.ToString();
            }
            // Trim removes the space left after a final Han reading, along with any leading or
            // trailing whitespace from the input.
            return TrimPinyin(pinyin);
        }

        private static string TrimPinyin(string text)
        {
            return text.Trim();
        }

        /// <summary>
        /// 根据URL地址获取文件名（含扩展名）
        /// </summary>
        /// <param name="url">URL地址</param>
        /// <returns>URL地址中的文件名</returns>
        public static string GetUrlFileName(string url)
        {
            if (url.IndexOf("?") > -1)
                url = url.Substring(0, url.IndexOf("?"));
            return url.Substring(url.LastIndexOf("/") + 1);
        }

        /// <summary>
        /// 根据URL地址和参数的名称获取指定的参数值
        /// </summary>
        /// <param name="url">URL地址</param>
        /// <param name="strName">参数名</param>
        public static string GetUrlParam(string url, string strName)
        {
            // 把当前URL地址放到字典变量中
            Dictionary<string, string> queryStringDictionary = GetParam(url);
            // The lookup is case-sensitive. A missing name returns an empty string, so a missing
            // name and a name with an empty value look the same.
            if (queryStringDictionary.ContainsKey(strName))
                return queryStringDictionary[strName];
            else
                return "";
        }

        /// <summary>
        /// 获取url或字符串中参数列表，字典返回
        /// </summary>
        public static Dictionary<string, string> GetParam(string strOrUrl)
        {
            Dictionary<string, string> dic_Param = new Dictionary<string, string>();
            // Null or empty input gives an empty dictionary.
            if (string.IsNullOrEmpty(strOrUrl))
                return dic_Param;
            // Only the text after the first "?" is read. Input without "?" is treated as a bare
            // query string such as "a=1&b=2".
            string part = strOrUrl;
            if (part.Contains("?"))
                part = part.Substring(part.IndexOf("?") + 1);
            string[] arr = part.Split('&');
            // A piece is kept only when it splits into exactly two parts on "=". For
            // "a=1&b=&c&d=x=y" the result is a→"1" and b→"", while "c" and "d=x=y" are skipped.
            // Values are not URL-decoded, and a repeated name makes Dictionary.Add throw.
            foreach (string s in arr)
                if (s.Split('=').Length == 2)
                    dic_Param.Add(s.Split('=')[0], s.Split('=')[1]);
            return dic_Param;
        }
        
        /// <summary>
        /// 获取补充空格字符串
        /// </summary>
        /// <param name="spacesCount">补充长度</param>
        public static string GetSpacesString(int spacesCount)
        {
            string spaces = "";
            // Zero or a negative count gives an empty string.
            for (int i = 0; i < spacesCount; i++)
            {
                spaces = spaces + " ";
            }
            return spaces;
        }

        #region "移除html"

        /// <summary>
        /// 移除html代码
        /// </summary>
        /// <param name="content">html字符串</param>
        public static string RemoveHtml(string content)
        {
            if (string.IsNullOrEmpty(content)) return String.Empty;
            // Every run from "<" to the next ">" is removed and the text between tags is kept, so
            // "<b>x</b>" becomes "x". A "<" with no later ">" stays.
            string regexstr = @"<[^>]*>";
            return Regex.Replace(content, regexstr, string.Empty, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// 清除HTML标记,清除有害的HTML
        /// </summary>
        /// <param name="content">html字符串</param>
        public static string RemoveUnsafeHtml(string content)
        {
            // The default list names the script, iframe and frameset tags as a regex alternation.
            return RemoveUnsafeHtml(content, "script|iframe|frameset");
        }

        /// <summary>
        /// 清除有危险的HTML
        /// </summary>
        /// <param name="content">html字符串</param>
        /// <param name="tags">要清除的危险的标签</param>
        public static string RemoveUnsafeHtml(string content, string tags)
        {
            // tags is inserted into the pattern unescaped, so it is read as regex alternatives.
            // This step drops the opening and closing tags of those names; for
            // "<script>x</script>" the result is "x".
            content = Regex.Replace(content, @"(<(" + tags + @")(.|\n)*?>)|(</(" + tags + @")>)", string.Empty, RegexOptions.IgnoreCase);
            // This pass is case-sensitive and removes only the matched word start, so "onclick"
            // becomes "" and "onmouseover" becomes "over".
            content = Regex.Replace(content, "on(mouse|exit|error|click|key)", "");
            // Any tag still left is stripped last, so the returned text holds no markup.
            content = RemoveHtml(content);
            return content;
        }

        /// <summary>
        /// 清除HTML
        /// </summary>
        /// <param name="content">html字符串 </param>
        public static string RemoveAllUnsafeHtml(string content)
        {
            // The lookaheads test the name right after "<" or "</". Any tag whose name begins with
            // img, src, br, p or a survives this pass, for example <pre> and <abbr> as well as <p>
            // and <a>. The result then goes through RemoveUnsafeHtml, whose last step is
            // RemoveHtml.
            string pattern = @"</?(?!img)(?!src)(?!br)(?!p)(?!a)[^<>]*>";
            return RemoveUnsafeHtml(Regex.Replace(content, pattern, string.Empty, RegexOptions.IgnoreCase), "script|iframe|frameset");
        }
        #endregion

        #region "HTML格式转纯文本"

        /// <summary>
        /// 转换HTML代码到文本
        /// </summary>
        /// <param name="Html">HTML代码</param>
        public static string GetTextFromHtml(string Html)
        {
            // Null and empty input are returned as they came.
            if (Html == null || Html == "") return Html;
            // Typographic quote entities and &nbsp; are turned into literal characters before the
            // table rules run.
            Html = Html.Replace("&ldquo;", "“")
                .Replace("&rdquo;", "”")
                .Replace("&lsquo;", "‘")
                .Replace("&rsquo;", "’")
                .Replace("&nbsp;", " ");
            // Twenty pattern/replacement rows rewrite td, th and tr markup and line breaks with
            // commas, and keep rowspan and colspan values without quotes. They also drop text
            // between the body tag and a table, and text between a closing table tag and the
            // closing body tag.
            string[,] r = new string[,] { { @"(?m)(?<=<t[dh])[^<>]*?(?=[/]?>)", @"<$h$>" }, { @"(?m)([\r][\n])+", @"<$1>" }, { @"(?m),+(?=<t(d|h))", @"" }, { @"(?m)(?<=<t[dh][^<>]*)(rowspan)=(""?)(\d+)(\2)", @"$1=$3" }, { @"(?m)(?<=<t[dh][^<>]*)(colspan)=(""?)(\d+)(\2)", @"$1=$3" }, { @"(?m)^(?!<t(d|h)|<tr).*(?=<t(d|h))", @"$&," }, { @"(?m)(?<=</t[dh]>)[^,<]*(?=<t(d|h))", @"," }, { @"(?m)(?<=</t[dh]>)[^,<]*?$", @"," }, { @"(?m)^(?!<t(d|h)|<tr).*?$", @"" }, { @"(?m)(?=[\r][\n])", @"," }, { @"(?m),(,<)", @"$1" }, { @"(?m)<(t(d|h))[^<>]*>", @"" }, { @"(?m)<tr[^<>]*>", @"<tr>" }, { @"(?m)^,*?$", @"" }, { @"(?m)^,+?([^,])", @"$1" }, { @"(?m)([^,])=,=,", @"$1=" }, { @"(?m);", "" }, { @"(?m),=,", @";" }, { @"(?m)(?<=<body[^<>]*>)[^<>]+?(?=<table)", @"" }, { @"(?m)</table>[^<>]+?</body>", @"</table>" } };
            // Row order matters, because each pattern runs on the output of the one before.
            // Matching ignores case, and (?m) makes ^ and $ match at every line.
            for (int i = 0; i <= r.GetUpperBound(0); ++i) Html = Regex.Replace(Html, r[i, 0], r[i, 1], RegexOptions.IgnoreCase);
            return Html;
        }

        /// <summary>
        /// 从html反解析css代码
        /// </summary>
        /// <param name="Html">要反解析的HTML代码</param>
        public static string GetCssHtml(string Html)
        {
            if (Html == null || Html == "") return Html;
            // Double quotes become single quotes first, so most later rows only need to look for
            // single-quoted attributes.
            Html = Html.Replace("\"", "'");
            // Rows run in order. They drop style blocks and stylesheet links, turn CSS rule syntax
            // into quoted string fragments, and rewrite style attributes and common tag names into
            // class references of the form style_<name>.
            string[][] s = new string[][] { new string[] { @"<style type='text/css'>(.|\n|\r)*?</style>", "" }, new string[] { @"<link rel='stylesheet'(.|\n|\r)*?\"">", "" }, new string[] { @"<link rel='stylesheet'(.|\n|\r)*?/>", "" }, new string[] { @": ", ":" }, new string[] { @";", "' +\r\n'" }, new string[] { @"{", "= '" }, new string[] { @"}", "'\r\n\r\n" }, new string[] { @" style='(.*?)'", " class=\"+style_$1+\"" }, new string[] { @" style=\'(.*?)\'", " class=\"+style_$1+\"" }, new string[] {
    @"<(h\d|span|em|u|p|ol|ul|li|table|tbody|th|tr|td)\b",
    "<$1 class=\"+style_$1+\""
}, new string[] { @";'", "'" }, new string[] { @"lttd", "lt'" }, new string[] { @"/style", " + @'" }, new string[] { @"(<img(.*?)src=\')", "$1'+__img+__base64join+'" }, new string[] { @"(<img(.*?)src=\"")", "$1\"+__img+__base64join+\"" }, new string[] { @"(<img((?!src).)*)>", "$1 />" }, new string[] { @"[<]([^<>]+?) class"" *[+]"" *style_\[", @">' class=""+style_[" }, new string[] { @"""?[+]""?style_([A-Za-z0-9]+)""?[+]""?[ ]*?(<([^<>]+?)?)>", "style_$2=\"$1\">"},
        new string[] { @"""?[+]""?[ ]*?(<([^<>]+?)?)>", "$1>" }, new string[] { @"[<]([^<>]+?) style_([A-Za-z0-9]+)=""([^<>]+?)""([^<>]+?) class=""([^<>]+?) style_([A-Za-z0-9]+)=""([^<>]+?)""([^<>]+?)>(((?!<[/]).)*?)</\1>", "<$1 class='$5,$7'$4$9>$10</$1>" }, new string[] { @"], class=""", ", " }, new string[] { @"""([^<>]*?)>([^<>]*?)<(((?!script).)+?) class=""([^""]+?),""", "\"$1 class='$2$7'>\r\n<$3$8" }, new string[] { @"""\+style_([A-Za-z0-9]+)\+""([A-Za-z0-9]+)=""", @"style_$1" }, new string[] { @"=""""", "" } };
            // GetUpperBound(0) on the jagged array is its last row index, so every row is applied
            // once, in order.
            for (int i = 0; i <= s.GetUpperBound(0); ++i) Html = Regex.Replace(Html, s[i][0], s[i][1], RegexOptions.IgnoreCase);
            return Html;
        }

        /// <summary>
        ///  压缩html
        /// </summary>
        /// <param name="Html">HTML代码</param>
        public static string ZipHtml(string Html)
        {
            // Null and empty input are returned unchanged.
            if (Html == null || Html == "") return Html;
            Html = Html.Replace("&ldquo;", "“")
                .Replace("&rdquo;", "”")
                .Replace("&lsquo;", "‘")
                .Replace("&rsquo;", "’")
                .Replace("&nbsp;", " ");
            // Runs before the whitespace rules below collapse spaces. A text node with a single
            // run of spaces between two words keeps its gap as &nbsp;. Example: ">a  b<" becomes
            // ">a&nbsp;b<".
            Html = Regex.Replace(Html, @">([^\s<>]*)[ ]+([^\s<>]*)<", ">$1&nbsp;$2<");
            // Each row holds a pattern, a replacement and a description, and the loop reads only
            // the first two. Line breaks and tabs go before runs of spaces collapse to one, and
            // whitespace between tags is removed after that, so "</p>\r\n  <p>" ends as "</p><p>".
            // Comments are removed last.
            string[,] s = new string[,] { { @";\s*(""?)>", "$1>", "style标头处理" }, { @"\s*(""?)>", "$1>", "style标头处理" }, { @"\s*""> +"">\s*", @""">", "style标头处理" }, { @"\r", "", "回车符,换行符" }, { @"\n", "", "回车符,换行符" }, { @"\t", "", "制表符" }, { @"[ ]{2,}", " ", "空格" }, { @">\s+<", "><", "两个HTML标记间的空格" }, { @">(\S+)\s+<", ">$1<", "两个HTML标记间的空格" }, { @"(<(?!(script|style))[^/]+?) +?([^/]+?>)", "$1 $3", "HTML标记只保留一个空格" }, { @"\s+(?=(""))(?=([^<]+?/>))", " $3", "HTML标记只保留一个空格" }, { @"(<[^/]+?(\s+(?=(""))[^ ]*?(\2)))+?[ =/]*?(>)", "$1$5", "HTML标记内属性间空格" }, { @"(?<=<script[^>]*)>(\s|&nbsp;)*<", "><", "去除空的javascript脚本(<script></script>) 必需放在第三条语句之后" }, { @"(?<=<style[^>]*)>(\s|&nbsp;)*<", "><", "去除空的样式脚本(<style></style>)" }, { @"<script[^>]*/script>", "", "javascript脚本" }, { @"<style[^>]*/style>", "", "样式脚本" }, { @"<!--[\s\S]*?-->", "", "注释" } };
            // Every row runs with IgnoreCase on the output of the row before it.
            for (int i = 0; i <= s.GetUpperBound(0); ++i) Html = Regex.Replace(Html, s[i, 0], s[i, 1], RegexOptions.IgnoreCase);
            // A parenthesised suffix joined by "_" is dropped from image paths under /ueditor/, so
            // src="/ueditor/a_(1).png" becomes src="/ueditor/a.png".
            Html = Regex.Replace(Html, @"(src=""/ueditor/[^(]+?)(_\(.+?\))(.[\a-z]+"")", "$1$3", RegexOptions.IgnoreCase);
            return Html;
        }

        /// <summary>
        /// 从Html代码里获取超级连接
        /// </summary>
        /// <param name="HtmlCode">html代码</param>
        public static string GetHrefFromHtml(string HtmlCode)
        {
            // The whole first anchor element is returned, from "<a" through "</a>", not only its
            // href. The href must be quoted.
            var reg = new Regex("(?i)<a[^>]+?href=" + "(\"(?<href>[^\"]*)\"|'(?<href>[^']*)')[^>]*>(?<text>(?:(?!</?a\\b).)*)</a>", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
            Match m = reg.Match(HtmlCode);
            // Match.ToString() is the matched text, which is empty when nothing matched, so no
            // match gives "".
            if (m.ToString() != "")
                return m.ToString();
            return "";
        }

        /// <summary>
        /// 从Html代码中获取图片
        /// </summary>
        /// <param name="HtmlCode">html代码</param>
        public static string GetImgSrcFromHtml(string HtmlCode)
        {
            // The whole first img tag is returned rather than the src value. The src may be
            // single-quoted, double-quoted or unquoted, and no match gives an empty string.
            var reg = new Regex(@"(?i)<img\b[^>]+\bsrc\b\s*=\s*('|"")?(?<src>[^'""\s>]+)\1?[^>]*>", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant);
            Match m = reg.Match(HtmlCode);
            if (m.ToString() != "")
                return m.ToString();
            return "";
        }
        #endregion

        #region"转换"

        /// <summary>
        /// 从HTML代码中获取所有文本
        /// </summary>
        /// <param name="html">html代码</param>
        public string GetTextByHtml(string html)
        {
            // Unlike the other members this is an instance method, so it needs a StrHelper object.
            // Null or empty input gives an empty string.
            if (string.IsNullOrEmpty(html))
                return "";
            try
            {
                // Both patterns are lazy. Each script (or style) block is removed up to its own
                // closing tag, so text between two blocks stays.
                string regex_script = "<script[\\s\\S]+?</script *>";//定义script的正则表达式
                string regex_style = "<style[\\s\\S]+?</style>";//定义style的正则表达式
                string regex_img = "< *img[^>]*>";//定义img的正则表达式
                string regex_html = "<[^>]+>"; //定义HTML标签的正则表达式
                // \s* also matches the empty string, so the replace that uses it removes every
                // whitespace character: "a b\r\n" becomes "ab".
                string regex_space = "\\s*|\t|\r|\n";//定义空格回车换行符
                html = Regex.Replace(html, regex_script, "");//过滤script标签
                html = Regex.Replace(html, regex_style, "");//过滤style标签
                // Whitespace is removed before tags, so "<a href='x'>" is already "<ahref='x'>"
                // when the tag pattern strips it.
                html = Regex.Replace(html, regex_space, "");//过滤空格回车标签
                html = Regex.Replace(html, regex_html, "");//过滤html标签
                html = Regex.Replace(html, regex_img, "");//过滤img标签
                html = Regex.Replace(html, "<[^>]*>", ""); //过滤image标签
                // Double quotes become single quotes, and a right single quotation mark becomes a
                // backslash and an apostrophe. The listed entities are dropped.
                html = html.Replace("\"", "'").Replace("  ", " ").Replace("&quot;", "").Replace("&quot", "").Replace("’", "\\'").Replace("&amp;nbsp; ", "").Replace("&lt;", "").Replace("&gt;", "");
                // UrlEncode writes a space as "+", which is then changed to %20. A literal plus is
                // already encoded as %2B, so this Replace leaves it alone.
                html = HttpUtility.UrlEncode(html).Replace("+", "%20");
                return html;
            }
            catch (Exception)
            {
                // Any exception during the replaces or the encoding yields an empty string.
                return "";
            }
        }

        /// <summary>
        /// 按指定字符指定待分割字符/按指定分隔字符串
        /// </summary>
        /// <param name="strContent">待分割字符</param>
        /// <param name="strSplit">分割字符</param>
        public static string[] Split(string strContent, string strSplit)
        {
            // The separator is first replaced with "$#$" and the text is split on that marker, so
            // text that already holds "$#$" also breaks there. An empty strSplit makes
            // String.Replace throw.
            strContent = strContent.Replace(strSplit, "$#$");
            return strContent.Split(new string[] { "$#$" }, StringSplitOptions.None);
        }

        /// <summary>
        /// 去除重复字符串
        /// </summary>
        /// <param name="data">分割字符数组</param>
        /// <returns>无重复字符数组</returns>
        public static string[] Distinct(string[] data)
        {
            // The default string comparison is case-sensitive, so "a" and "A" both stay.
            List<string> dataList = data.ToList<string>();
            dataList = dataList.Distinct().ToList<string>();
            return dataList.ToArray();
        }

        /// <summary>
        /// 获取月份数组
        /// </summary>
        public static string[] Monthes
        {
            get
            {
                // A new array is built on each get, so a caller that changes its copy does not
                // affect later reads.
                string[] arr = new string[] { "01", "02", "03", "04", "05", "06", "07", "08", "09", "10", "11", "12" };
                return arr;
            }
        }

        /// <summary>
        /// 获取字符串长度（全角字符当作一个字符）
        /// </summary>
        /// <param name="str">字符串</param>
        public static int GetStringLength(string str)
        {
            // The result is str.Length, the number of UTF-16 chars.
            int length = str.Length;
            int chineseCounts = 0;
            char[] chars = str.ToCharArray();
            foreach (char c in chars)
            {
                if (ChineseCharToPinyin.IsHanZi(c) == true)
                    chineseCounts++;
            }
            return length;
        }

        /// <summary>
        /// 截取字符串
        /// </summary>
        /// <param name="str">字符串</param>
        /// <param name="startIndex">开始位置</param>
        /// <param name="length">长度</param>
        public static string CutString(string str, int startIndex, int length)
        {
            // Zero or negative length, or a start at or past the end, gives an empty string. A
            // range past the end is clipped: ("abcdef", 4, 5) keeps length 2 and returns "ef". A
            // negative startIndex reaches Substring and throws.
            if (length <= 0)
                return string.Empty;
            if (startIndex >= str.Length)
                return string.Empty;
            if ((startIndex + length) > str.Length)
                length = str.Length - startIndex;
            return str.Substring(startIndex, length);
        }

        /// <summary>
        /// 截取字符串
        /// </summary>
        /// <param name="str">字符串</param>
        /// <param name="startIndex">开始位置</param>
        public static string CutString(string str, int startIndex)
        {
            // Passing str.Length as the length asks for the rest of the string. The clipping in
            // the three-argument overload trims it to str.Length - startIndex.
            return CutString(str, startIndex, str.Length);
        }

        /// <summary>
        /// 从开始位置截取长度
        /// </summary>
        /// <param name="str">字符串</param>
        /// <param name="length">长度</param>
        public static string CutLenString(string str, int length)
        {
            // This returns the first length chars, or the whole string when length is larger.
            return CutString(str, 0, length);
        }

        /// <summary>
        /// 取出指定长度的字符串，超出指定长度时加入...
        /// </summary>
        /// <param name="Str">字符串</param>
        /// <param name="Num">截取长度</param>
        public static string GetSubString(string Str, int Num)
        {
            return GetSubString(Str, Num, "...");
        }

        /// <summary>
        /// 取出指定长度的字符串，超出指定长度时加入后续字符
        /// </summary>
        /// <param name="Str">字符串</param>
        /// <param name="Num">截取长度</param>
        /// <param name="LastStr">后续字符</param>
        public static string GetSubString(string Str, int Num, string LastStr)
        {
            // Num counts chars. ("abcdef", 3, "...") gives "abc...", while a string of Num chars
            // or fewer comes back unchanged, without the suffix.
            if (string.IsNullOrEmpty(Str))
                return "";
            if (Str.Length <= Num)
                return Str;
            string TempStr = Str.Substring(0, Num);
            return TempStr + LastStr;
        }

        /// <summary>
        /// 将,分隔的字符串转为成列表
        /// </summary>
        /// <param name="strValue">字符串</param>
        /// <param name="split">分隔符</param>
        public static List<int> StrToIntList(string strValue, char split = ',')
        {
            // Each item goes through ObjToInt, so items that are not whole numbers become 0:
            // "1,a,,3" gives [1, 0, 0, 3].
            if (string.IsNullOrEmpty(strValue))
                return new List<int>();
            string[] strArray = strValue.Split(split);
            List<int> lst = new List<int>();
            Array.ForEach(strArray, m => lst.Add(StrHelper.ObjToInt(m)));
            return lst;
        }

        /// <summary>
        /// 转换为bool
        /// </summary>
        /// <param name="objValue">对象值</param>
        /// <param name="defValue">当对象值无效时,返回默认值</param>
        public static bool ObjToBool(object objValue, bool defValue = false)
        {
            if (objValue == null)
                return defValue;
            // Anything other than null is judged by its ToString() text, so a boxed true gives
            // "True", which maps to true.
            return StrToBool(objValue.ToString(), defValue);
        }

        /// <summary>
        /// 转换为bool
        /// </summary>
        /// <param name="strValue">字符串</param>
        /// <param name="defValue">当字符串无效时,返回默认值</param>
        public static bool StrToBool(string strValue, bool defValue = false)
        {
            // A null string is replaced by defValue's own text, "True" or "False", which the
            // lower-cased switch maps back to defValue.
            if (strValue == null)
                strValue = defValue.ToString();
            // Matching trims and ignores case. " YES " is true, "0" is false, and any other text
            // such as "2" gives defValue.
            switch (strValue.Trim().ToLower())
            {
                case "1":
                case "true":
                case "yes":
                    return true;
                case "0":
                case "false":
                case "no":
                    return false;
                default:
                    return defValue;
            }
        }
        
        /// <summary>
        /// 转换byte
        /// </summary>
        /// <param name="objValue">对象值</param>
        /// <param name="defValue">当对象值无效时,返回默认值</param>
        public static byte ObjToByte(object objValue, byte defValue = 0)
        {
            if (objValue == null)
                return defValue;
            return StrToByte(objValue.ToString(), defValue);
        }

        /// <summary>
        /// 转换byte
        /// </summary>
        /// <param name="strValue">字符串</param>
        /// <param name="defValue">当字符串无效时,返回默认值</param>
        public static byte StrToByte(string strValue, byte defValue = 0)
        {
            byte value = defValue;
            // IsNumeric runs first, so text like " 5" or "1e3" never reaches TryParse. "3.5"
            // passes IsNumeric but TryParse rejects it, as it does "300", which is beyond byte
            // range, and both give defValue.
            if (string.IsNullOrEmpty(strValue) == false && IsNumeric(strValue) == true)
            {
                return byte.TryParse(strValue, out value) ? value : defValue;
            }
            return defValue;
        }

        /// <summary>
        /// 转换int
        /// </summary>
        /// <param name="objValue">对象值</param>
        /// <param name="defValue">当对象值无效时,返回默认值</param>
        public static int ObjToInt(object objValue, int defValue = 0)
        {
            if (objValue == null)
                return defValue;
            // ObjToInt(3.7) tests the text of 3.7, which int.TryParse does not accept, so it
            // returns defValue.
            return StrToInt(objValue.ToString(), defValue);
        }

        /// <summary>
        /// 转换int
        /// </summary>
        /// <param name="strValue">字符串</param>
        /// <param name="defValue">当字符串无效时,返回默认值</param>
        public static int StrToInt(string strValue, int defValue = 0)
        {
            int value = defValue;
            // The checks are the same as in StrToByte: "-42" gives -42, while "4.2" and
            // "99999999999" fail TryParse and give defValue.
            if (string.IsNullOrEmpty(strValue) == false && IsNumeric(strValue) == true)
            {
                return int.TryParse(strValue, out value) ? value : defValue;
            }
            return defValue;
        }

        /// <summary>
        /// 转换float
        /// </summary>
        /// <param name="objValue">对象值</param>
        /// <param name="defValue">当对象值无效时,返回默认值</param>
        public static float ObjToFloat(object objValue, float defValue = 0)
        {
            if (objValue == null)
                return defValue;
            return StrToFloat(objValue.ToString(), defValue);
        }

        /// <summary>
        /// 转换float
        /// </summary>
        /// <param name="strValue">字符串</param>
        /// <param name="defValue">当字符串无效时,返回默认值</param>
        public static float StrToFloat(string strValue, float defValue = 0)
        {
            float floatValue = 0;
            if (string.IsNullOrEmpty(strValue) == false)
            {
                // Decimal text such as "-2.5" or ".5" passes IsNumeric and is then parsed with the
                // current culture's number format.
                if (IsNumeric(strValue) == true)
                {
                    float.TryParse(strValue, out floatValue);
                    return floatValue;
                }
            }
            return defValue;
        }
        
        /// <summary>
        /// 转换decimal
        /// </summary>
        /// <param name="objValue">对象值</param>
        /// <param name="defValue">当对象值无效时,返回默认值</param>
        public static decimal ObjToDecimal(object objValue, decimal defValue = 0)
        {
            if (objValue == null)
                return defValue;
            return StrToDecimal(objValue.ToString(), defValue);
        }

        /// <summary>
        /// 转换decimal
        /// </summary>
        /// <param name="strValue">字符串</param>
        /// <param name="defValue">当字符串无效时,返回默认值</param>
        public static decimal StrToDecimal(string strValue, decimal defValue = 0)
        {
            decimal decimalValue = 0;
            if (string.IsNullOrEmpty(strValue) == false)
            {
                // The steps are the same as in StrToFloat, parsed as decimal, so "12.50" gives
                // 12.50m.
                if (IsNumeric(strValue) == true)
                {
                    decimal.TryParse(strValue, out decimalValue);
                    return decimalValue;
                }
            }
            return defValue;
        }

        /// <summary>
        /// 转换double
        /// </summary>
        /// <param name="objValue">对象值</param>
        /// <param name="defValue">当对象值无效时,返回默认值</param>
        public static double ObjToDouble(object objValue, double defValue = 0)
        {
            if (objValue == null)
                return defValue;
            return StrToDouble(objValue.ToString(), defValue);
        }

        /// <summary>
        /// 转换double
        /// </summary>
        /// <param name="strValue">字符串</param>
        /// <param name="defValue">当字符串无效时,返回默认值</param>
        public static double StrToDouble(string strValue, double defValue = 0)
        {
            double doubleValue = 0;
            if (string.IsNullOrEmpty(strValue) == false)
            {
                if (IsNumeric(strValue) == true)
                {
                    double.TryParse(strValue, out doubleValue);
                    return doubleValue;
                }
            }
            return defValue;
        }
        
        /// <summary>
        /// 转换DateTime
        /// </summary>
        /// <param name="objValue">对象值</param>
        /// <param name="defValue">当对象值无效时,返回默认值</param>
        public static DateTime ObjToDateTime(object objValue, DateTime? defValue = null)
        {
            if (objValue == null)
            {
                // With no default given, a null object yields DateTime.Now at the moment of the
                // call.
                if (defValue == null)
                    defValue = DateTime.Now;
                return Convert.ToDateTime(defValue);
            }
            return StrToDateTime(objValue.ToString(), defValue);
        }

        /// <summary>
        /// 转换DateTime
        /// </summary>
        /// <param name="objValue">对象值</param>
        /// <param name="format">时间格式</param>
        /// <param name="defValue">当对象值无效时,返回默认值</param>
        public static DateTime ObjToDateTime(object objValue,string format, DateTime? defValue = null)
        {
            if (objValue == null)
            {
                if (defValue == null)
                    defValue = DateTime.Now;
                return Convert.ToDateTime(defValue);
            }
            return StrToDateTime(objValue.ToString(), format, defValue);
        }

        /// <summary>
        /// 转换DateTime
        /// </summary>
        /// <param name="strValue">字符串</param>
        /// <param name="defValue">当对象值无效时,返回默认值</param>
        public static DateTime StrToDateTime(string strValue, DateTime? defValue = null)
        {
            // Parsing uses DateTime.TryParse with the current culture. Empty or unparsable text
            // falls back to defValue, or to DateTime.Now when no default was passed.
            if (string.IsNullOrEmpty(strValue))
            {
                if (defValue == null)
                    defValue = DateTime.Now;
                return Convert.ToDateTime(defValue);
            }
            DateTime dt;
            if (DateTime.TryParse(strValue, out dt))
            {
                return dt;
            }
            if (defValue == null)
                defValue = DateTime.Now;
            return Convert.ToDateTime(defValue);
        }

        /// <summary>
        /// 转换DateTime
        /// </summary>
        /// <param name="strValue">字符串</param>
        /// <param name="format">时间格式</param>
        /// <param name="defValue">当对象值无效时,返回默认值</param>
        public static DateTime StrToDateTime(string strValue, string format, DateTime? defValue = null)
        {
            if (string.IsNullOrEmpty(strValue))
            {
                if (defValue == null)
                    defValue = DateTime.Now;
                return Convert.ToDateTime(defValue);
            }
            DateTime dt;
            // The whole string must match format exactly; a format such as "yyyyMMdd" rejects text
            // with separators. The null provider means the current culture's formatting rules.
            if (DateTime.TryParseExact(strValue, format, null, System.Globalization.DateTimeStyles.None, out dt))
                return dt; 
            if (defValue == null)
                defValue = DateTime.Now;
            return Convert.ToDateTime(defValue);
        }

        /// <summary>
        /// 转换short
        /// </summary>
        /// <param name="strValue">字符串</param>
        /// <param name="defValue">当字符串无效时,返回默认值</param>
        public static short StrToShort(string strValue, short defValue = 0)
        {
            short value = defValue;
            // The checks are the same as in StrToInt, but the range is that of short.
            if (string.IsNullOrEmpty(strValue) == false && IsNumeric(strValue) == true)
            {
                return short.TryParse(strValue, out value) ? value : defValue;
            }
            return defValue;
        }

        /// <summary>
        /// 转换long
        /// </summary>
        /// <param name="strValue">字符串</param>
        /// <param name="defValue">当字符串无效时,返回默认值</param>
        public static long StrToLong(string strValue, long defValue = 0)
        {
            long value = defValue;
            // The checks are the same as in StrToInt, but the range is that of long.
            if (string.IsNullOrEmpty(strValue) == false && IsNumeric(strValue) == true)
            {
                return long.TryParse(strValue, out value) ? value : defValue;
            }
            return defValue;
        }

        /// <summary>
        /// 将字符串转换为HTMLNewLines（去除回车、换行符）
        /// </summary>
        /// <param name="str">字符串</param>
        public static string StrToHtmlNewLines(string str)
        {
            // "\r\n" is replaced first, then Environment.NewLine, then the literal four characters
            // "/r/n".
            str = str.Replace("\r\n", "<br>");
            // Where NewLine is "\r\n" the first replace has already handled it. Where NewLine is
            // "\n", lone newlines become <br> here too.
            str = str.Replace(Environment.NewLine, "<br>");
            str = str.Replace("/r/n", "<br>");
            string strNewLines = string.Empty;

            // Any line breaks still present, such as a lone "\r", split the text, and each line is
            // trimmed and followed by one space. Where NewLine is "\r\n", "a\r\n b" becomes "a<br>
            // b" and then "a<br> b ". An empty string returns empty.
            StringReader sr = new StringReader(str);
            while (true)
            {
                string strLine = sr.ReadLine();
                if (strLine == null) break;
                strNewLines = strNewLines + strLine.Trim() + " ";
            }
            sr.Close();
            return strNewLines;
        }

        /// <summary>
        /// 全角字符转换为半角数字
        /// </summary>
        /// <param name="SBCCase">传人字符</param>
        public static string SBCCaseToNumberic(string SBCCase)
        {
            string[] SBCArray, CArray;
            // Only full-width digits are copied, each mapped by position to its ASCII digit. Every
            // other character, ASCII digits included, is dropped: "１a２3" gives "12".
            SBCArray = new string[] { "０", "１", "２", "３", "４", "５", "６", "７", "８", "９" };
            CArray = new string[] { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" };
            string str = "";

            for (int i = 0; i < SBCCase.Length; i++)
            {
                for (int j = 0; j < SBCArray.Length; j++)
                {
                    if (SBCArray[j] == SBCCase[i].ToString())
                    {
                        str = str + CArray[j];
                    }
                }
            }
            return str;
        }

        /// <summary>
        /// 字符串转为UniCode码
        /// </summary>
        /// <param name="source">字符串</param>
        public static string StrToUnicode(string source)
        {
            // Encoding.Unicode is little-endian UTF-16, so each code unit's bytes are printed high
            // byte first: "A" gives "0041". No prefix or separator is added, and a surrogate pair
            // yields two four-digit groups.
            byte[] bytes = Encoding.Unicode.GetBytes(source);
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < bytes.Length; i += 2)
            {
                stringBuilder.AppendFormat("{0:x2}{1:x2}", bytes[i + 1], bytes[i]);
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// 根据Unicode编码查询对应的中文
        /// </summary>
        /// <param name="source">Unicode编码</param>
        public static string UniToString(string source)
        {
            string outStr = "";
            if (!string.IsNullOrEmpty(source))
            {
                for (int i = 0; i < source.Length/ 6; i++)
                {
                    outStr += (char)Convert.ToInt32(source.Substring(i * 6 + 2, 6 - 2), 16);
                }
            }
            return outStr;
        }

        #endregion

        #region "验证"
        /// <summary>
        /// 判断是否为数字
        /// </summary>
        /// <param name="expression">表达式</param>
        public static bool IsNumeric(string expression)
        {
            if (string.IsNullOrEmpty(expression))
                return false;
            // The pattern accepts an optional sign, optional digits, an optional point and at
            // least one digit. "5", "-.5" and "+3.14" pass, while "5.", "1e3", "1,000" and " 5"
            // fail.
            return Regex.IsMatch(expression, @"^[+-]?\d*\.?\d+$");
        }

        /// <summary>
        /// 判断是否为数字数组
        /// </summary>
        /// <param name="strNumber">数字数组</param>
        public static bool IsNumericArray(string[] strNumber)
        {
            // Null gives false. An empty array gives true, because TrueForAll holds when there are
            // no elements.
            return strNumber != null && Array.TrueForAll(strNumber, IsNumeric);
        }

        /// <summary>
        /// 判断封装成列表的字符串是否为数字
        /// </summary>
        /// <param name="numList">数字列表</param>
        public static bool IsNumericList(string numList)
        {
            // One trailing comma is dropped, so "1,2," passes. An empty string splits into one
            // empty item, which fails.
            if (numList.EndsWith(","))
                numList = numList.Substring(0, numList.Length - 1);
            string[] strNumber = numList.Split(',');
            return IsNumericArray(strNumber);
        }

        /// <summary>
        /// 判断是否为小数
        /// </summary>
        /// <param name="expression">表达式</param>
        public static bool IsDouble(string expression)
        {
            double num;
            // double.TryParse uses the current culture, so it accepts forms IsNumeric rejects,
            // such as "1e3" and thousands separators.
            return double.TryParse(expression, out num);
        }

        /// <summary>
        /// 判断是否为图片文件的扩展名
        /// </summary>
        /// <param name="filename">文件名</param>
        public static bool IsImgFileName(string filename)
        {
            // GetExtension keeps the leading dot, and ToLower makes the test case-insensitive.
            // "a.JPG" is true, and a name with no extension gives "", which is false.
            string ext = Path.GetExtension(filename).ToLower();
            return ".jpg;.jpeg;.gif;.bmp;.png".Split(';').Contains(ext);
        }

        #region 在线验证

        /// <summary>
        /// 验证邮件地址
        /// </summary>
        /// <param name="strEmail">邮箱地址字符串</param>
        public static bool IsValidEmail(string strEmail)
        {
            // The part after "@" needs at least one dot-terminated label and then a final run of
            // letters or digits, so a domain without a dot fails.
            return Regex.IsMatch(strEmail, @"^([a-zA-Z0-9_\.\-]" +
              @")+\@(([a-zA-Z0-9\-])+\.)+([a-zA-Z0-9]{2,4})+$");
        }

        /// <summary>
        /// 验证Url字符串
        /// </summary>
        /// <param name="strUrl">url</param>
        public static bool IsUrl(string strUrl)
        {
            // Only the http, https and ftp schemes pass, and the host needs at least one dot, so a
            // single-label host fails.
            return Regex.IsMatch(strUrl, @"^(http|ftp|https):\/\/[\w\-_]+(\.[\w\-_]+)+([\w\-\.,@?^=%&:/~\+#]*[\w\-\@?^=%&/~\+#])?$");
        }

        /// <summary>
        /// 验证base64编码的图片
        /// </summary>
        /// <param name="str">字符串</param>
        public static bool IsBase64String(string str)
        {
            // Only the data-URI header at the start is checked, for example
            // "data:image/png;base64,". The characters after the comma are not examined.
            string base64 = "^(data:\\s*image\\/(\\w+);base64,)";
            return System.Text.RegularExpressions.Regex.IsMatch(str, base64);
        }
        #endregion

        #region 不安全验证
        
        /// <summary>
        /// 是否为不安全的字符串
        /// </summary>
        /// <param name="str">字符串</param>
        public static bool IsUnSafeSql(string str)
        {
            if (string.IsNullOrEmpty(str))
                return false;
            // Matching ignores case and finds these words anywhere in the text, inside longer
            // words too. Any single quote matches.
            Regex r = new Regex(@"'|(<(script|style|iframe|frame)[^>]*)|select|update|drop|delete|create|modify|rename|truncate", RegexOptions.IgnoreCase);
            // For example, "Selection" and "it's" both return true.
            return r.IsMatch(str);
        }

        /// <summary>
        /// 是否为不安全的页面输入
        /// </summary>
        /// <param name="str">输入</param>
        public static bool IsUnSafeLink(string str)
        {
            if (string.IsNullOrEmpty(str))
                return false;
            // No RegexOptions are given, so only lower-case tag names match. Empty input is false.
            Regex r = new Regex(@"(<(script|style|iframe|frame)[^>]*)");
            return r.IsMatch(str);
        }

        /// <summary>
        /// 是否为空字符串
        /// </summary>
        /// <param name="str">字符串</param>
        public static bool IsNullOrEmpty(string str)
        {
            // The result is also true for the text "null" in any case and for whitespace-only
            // strings.
            return String.IsNullOrEmpty(str) || str.ToLower() == "null" || str.Trim() == "";
        }

        #endregion

        #region 其他验证

        /// <summary>
        /// 验证IP
        /// </summary>
        /// <param name="ip">ip地址</param>
        public static bool IsIP(string ip)
        {
            // Each of the four parts is 0–255 with up to three digits and leading zeros allowed,
            // so a part "010" passes and a part "256" fails.
            return Regex.IsMatch(ip, @"^(25[0-5]|2[0-4]\d|[0-1]?\d?\d)(\.(25[0-5]|2[0-4]\d|[0-1]?\d?\d)){3}$");
        }

        /// <summary>
        /// 验证IP段
        /// </summary>
        /// <param name="ip">ip地址</param>
        public static bool IsIPSect(string ip)
        {
            // The string must be three numeric parts in that range followed by ".*".
            return Regex.IsMatch(ip, @"^(25[0-5]|2[0-4]\d|[0-1]?\d?\d)(\.(25[0-5]|2[0-4]\d|[0-1]?\d?\d)){2}\.\*$");
        }

        /// <summary>
        /// 验证邮箱
        /// </summary>
        /// <param name="email">字符串</param>
        public static bool IsEamil(string email)
        {
            return Regex.IsMatch(email, @"^([a-zA-Z0-9_-])+@([a-zA-Z0-9_-])+(\.[a-zA-Z0-9_-]+)+$");
        }

        /// <summary>
        /// 验证手机号码
        /// </summary>
        /// <param name="mobile">字符串</param>
        public static bool IsMobile(string mobile)
        {
            // The number has eleven digits in all: a prefix of 13x, 15x, 18x or 147, then eight
            // digits.
            return Regex.IsMatch(mobile, @"^(((13[0-9]{1})|(15[0-9]{1})|(18[0-9]{1})|(147))\d{8})$");
        }

        /// <summary>
        /// 验证固话号码
        /// </summary>
        /// <param name="tel">字符串</param>
        public static bool IsTelephone(string tel)
        {
            // An optional area code of 3–4 digits comes first, either in parentheses or followed
            // by "-"; a single whitespace character may stand there instead. After it come 7 to 14
            // digits.
            return Regex.IsMatch(tel, @"^(\(\d{3,4}\)|\d{3,4}-|\s)?\d{7,14}$");
        }

        /// <summary>
        /// 验证身份证
        /// </summary>
        /// <param name="idcard">字符串</param>
        public static bool IsIDcard(string idcard)
        {
            // The ID has 15 or 18 characters: 14 or 17 digits, then a digit or an X in either
            // case.
            return Regex.IsMatch(idcard, @"^(\d{14}|\d{17})(\d|[xX])$");
        }
        #endregion

        /// <summary>
        /// 判断IP是否在IP数组范围内
        /// </summary>
        /// <param name="ip">ip地址</param>
        /// <param name="iparray">ip数组</param>
        public static bool InIPArray(string ip, string[] iparray)
        {
            // The IP and each pattern must split into at least four parts on dots, otherwise the
            // indexing below throws.
            string[] userip = ip.Split('.');

            for (int i = 0; i < iparray.Length; i++)
            {
                string[] tmpip = iparray[i].Split('.');
                // Parts are compared as strings, and "*" matches any part, so "10.1.*.*" admits
                // every IP whose first two parts are "10" and "1". Because the comparison is
                // textual, "010" and "10" differ.
                if ((tmpip[0] == userip[0] || tmpip[0] == "*") //第一节IP段符合匹配条件
                && (tmpip[1] == userip[1] || tmpip[1] == "*") //第二节IP段符合匹配条件
                && (tmpip[2] == userip[2] || tmpip[2] == "*") //第三节IP段符合匹配条件
                && (tmpip[3] == userip[3] || tmpip[3] == "*") //第四节IP段符合匹配条件
                )
                {
                    // The first matching pattern ends the search. If none matches the result is
                    // false, as it also is for an empty array.
                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}
