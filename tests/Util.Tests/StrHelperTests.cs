/*
 * Tests that fix the exact output of the static string helpers in StrHelper: pinyin, URL parsing,
 * HTML stripping and rewriting, splitting and cutting, typed conversion with fallbacks, and format
 * checks. Each test feeds literal input straight into a helper and compares the whole result, so
 * the expected strings also record details like trailing spaces, percent-encoding and default
 * values. Only GetTextByHtml is called on an instance; no test shares state with another.
 */
using System;
using System.Collections.Generic;
using Util.Common;
using Xunit;

namespace Util.Tests
{
    public class StrHelperTests
    {
        [Fact]
        public void PinyinOfHanziAndLengthCountingHanziOnce()
        {
            // Each hanzi becomes an uppercase pinyin syllable, and syllables are separated by
            // single spaces: four characters give four syllables.
            Assert.Equal("ZEN ME KE YI", StrHelper.GetPinYinString("怎么可以"));
            // The ü vowel is written as V, so the single syllable expected is LV.
            Assert.Equal("LV", StrHelper.GetPinYinString("绿"));
            // Latin letters pass through as they are, with no space before the first syllable;
            // only the hanzi are converted and spaced.
            Assert.Equal("abZHONG WEN", StrHelper.GetPinYinString("ab中文"));
            // The first character yields nothing and is dropped, not kept as is, so only the
            // second character's syllable remains.
            Assert.Equal("A", StrHelper.GetPinYinString("丂阿"));
            // Two hanzi plus two ASCII letters count as 4, each hanzi counting once.
            Assert.Equal(4, StrHelper.GetStringLength("中文ab"));
        }

        [Fact]
        public void UrlFileNameAndParameters()
        {
            // The query holds four parameter shapes: a value, an empty value, a bare name with no
            // '=', and a value that itself contains '='.
            const string url = "http://a.cn/d/f.aspx?x=1&y=&z&w=a=b";
            // The file name is the last path segment with the query string cut off.
            Assert.Equal("f.aspx", StrHelper.GetUrlFileName(url));
            Assert.Equal("1", StrHelper.GetUrlParam(url, "x"));
            // An empty value and an absent name both give an empty string, so the result alone
            // does not tell them apart.
            Assert.Equal("", StrHelper.GetUrlParam(url, "y"));
            Assert.Equal("", StrHelper.GetUrlParam(url, "q"));
            // Only x and y are expected as keys, in query order: the bare z and the w whose value
            // holds a second '=' do not appear.
            Assert.Equal(new[] { "x", "y" }, StrHelper.GetParam(url).Keys);
            // A null URL gives an empty collection, not null and not an exception.
            Assert.Empty(StrHelper.GetParam(null));
        }

        [Fact]
        public void HtmlRemovalAndUnsafeCleaning()
        {
            Assert.Equal("xy", StrHelper.RemoveHtml("<b>x</b>y"));
            // A lone '<' with no closing '>' is not taken as a tag and stays in the output.
            Assert.Equal("a<", StrHelper.RemoveHtml("a<"));
            // Script tags go but their inner text stays; the p tag carrying an event attribute is
            // removed while its text t is kept.
            Assert.Equal("alert(1)t", StrHelper.RemoveUnsafeHtml("<script>alert(1)</script><p onclick=\"f()\">t</p>"));
            // RemoveAllUnsafeHtml also strips ordinary tags such as div, leaving only the text.
            Assert.Equal("x", StrHelper.RemoveAllUnsafeHtml("<iframe src=a></iframe><div>x</div>"));
        }

        [Fact]
        public void HtmlToTextCssAndCompression()
        {
            // Quote entities are decoded to curly quotes, and a comma is put between adjacent td
            // cells while the td markup stays.
            Assert.Contains("“a”</td>,<td", StrHelper.GetTextFromHtml("<td>&ldquo;a&rdquo;</td><td>b</td>"));
            Assert.Null(StrHelper.GetTextFromHtml(null));
            // The style block is consumed: its rules become classes, so the style tag disappears
            // and a class named after the p selector appears.
            string css = StrHelper.GetCssHtml("<style type=\"text/css\">p{color:red}</style><p style=\"color:red\">x</p>");
            Assert.DoesNotContain("<style", css);
            Assert.Contains("style_p", css);
            Assert.Contains("<ul class=\"+style_ul+\">", StrHelper.GetCssHtml("<ul><li>a</li></ul>"));
            Assert.Equal("<pre>x</pre>", StrHelper.GetCssHtml("<pre>x</pre>"));
            // Line breaks and indentation between tags are removed, and the double space inside
            // the text becomes one &nbsp;.
            Assert.Equal("<div><p>a&nbsp;b</p></div>", StrHelper.ZipHtml("<div>\r\n  <p>a  b</p>\r\n</div>"));
            Assert.Equal("<b>x</b><i class=\"k\">y</i>", StrHelper.ZipHtml("<b>x</b><i class=\"k\">y</i>"));
            // Script text keeps its inner spaces, while a style block holding only whitespace is
            // emptied.
            Assert.Equal("<script>var a = 1;</script><style></style>", StrHelper.ZipHtml("<script>var a = 1;</script><style> </style>"));
            // CRLF becomes <br>, and a trailing space is added to the end of the result.
            Assert.Equal("x<br>y ", StrHelper.StrToHtmlNewLines("x\r\ny"));
        }

        [Fact]
        public void LinkAndImageFromHtml()
        {
            // The anchor with a double-quoted href is returned as its whole tag; the single-quoted
            // anchor and the surrounding text are not.
            Assert.Equal("<a href=\"/x\">go</a>", StrHelper.GetHrefFromHtml("t <a href=\"/x\">go</a> <a href='/y'>no</a>"));
            Assert.Equal("", StrHelper.GetHrefFromHtml("<a href=x>bare</a>"));
            // For images the unquoted src matches and the single-quoted one does not, the reverse
            // of the anchor case.
            Assert.Equal("<img src=a.png />", StrHelper.GetImgSrcFromHtml("<p><img src=a.png /><img src='b.png'></p>"));
            Assert.Equal("", StrHelper.GetImgSrcFromHtml("<p>none</p>"));
        }

        [Fact]
        public void TextByHtmlKeepsTextBetweenScriptBlocks()
        {
            StrHelper helper = new StrHelper();
            // Script and style blocks go with their contents, other tags are stripped, the space
            // after keep is lost, and the plus sign comes out as %2b.
            Assert.Equal("keepTx%2b", helper.GetTextByHtml("<script>a</script>keep <script>b</script><style>s</style>T<style>u</style><b>x</b>+"));
            Assert.Equal("", helper.GetTextByHtml(null));
        }

        [Fact]
        public void SplitDistinctCutAndSubString()
        {
            // Split uses the whole two-character separator: four pipes are two separators back to
            // back, leaving one empty element between a and b.
            Assert.Equal(new[] { "a", "", "b" }, StrHelper.Split("a||||b", "||"));
            // Comparison is case-sensitive and first-seen order is kept.
            Assert.Equal(new[] { "a", "A" }, StrHelper.Distinct(new[] { "a", "A", "a" }));
            // A length past the end is clipped: from index 4 of six characters only two remain.
            Assert.Equal("ef", StrHelper.CutString("abcdef", 4, 10));
            // A start equal to the length gives an empty string rather than an exception.
            Assert.Equal("", StrHelper.CutString("abcdef", 6, 1));
            Assert.Equal("cdef", StrHelper.CutString("abcdef", 2));
            Assert.Equal("ab", StrHelper.CutLenString("abcdef", 2));
            // The default suffix ... is added when the text is shortened; text that already fits
            // gets no suffix, even a custom one.
            Assert.Equal("abc...", StrHelper.GetSubString("abcdef", 3));
            Assert.Equal("ab", StrHelper.GetSubString("ab", 3, "~"));
        }

        [Fact]
        public void ConversionsFallBackToTheirDefaults()
        {
            // Empty and non-numeric items become 0 instead of being skipped, so four items give
            // four ints.
            Assert.Equal(new List<int> { 1, 0, 0, 3 }, StrHelper.StrToIntList("1,,x,3"));
            Assert.True(StrHelper.StrToBool(" Yes "));
            Assert.True(StrHelper.ObjToBool(null, true));
            Assert.False(StrHelper.StrToBool("maybe"));
            Assert.Equal(12, StrHelper.ObjToInt("12"));
            // Unlike StrToBool, the leading space is not trimmed, so the parse fails and the
            // default 7 comes back instead of 12.
            Assert.Equal(7, StrHelper.StrToInt(" 12", 7));
            Assert.Equal((byte)3, StrHelper.StrToByte("x", 3));
            // 300 is above the byte maximum of 255, so the default is used.
            Assert.Equal((byte)7, StrHelper.ObjToByte("300", 7));
            // Eleven digits overflow int and twenty overflow long; 40000 is above short.MaxValue
            // 32767. Each case returns its default.
            Assert.Equal(5, StrHelper.StrToInt("99999999999", 5));
            Assert.Equal(4L, StrHelper.StrToLong("99999999999999999999", 4));
            Assert.Equal((short)2, StrHelper.StrToShort("40000", 2));
            Assert.Equal(5L, StrHelper.StrToLong("5"));
            Assert.Equal((short)-2, StrHelper.StrToShort("-2"));
            Assert.Equal(1.5f, StrHelper.ObjToFloat("1.5"));
            Assert.Equal(2.5m, StrHelper.ObjToDecimal("2.5"));
            // ObjToDouble does not accept exponent form and falls back to 9, though IsDouble below
            // accepts 1e3.
            Assert.Equal(9d, StrHelper.ObjToDouble("1e5", 9));
            DateTime fallback = new DateTime(2000, 1, 2);
            Assert.Equal(new DateTime(2021, 3, 4), StrHelper.ObjToDateTime("20210304", "yyyyMMdd", fallback));
            Assert.Equal(fallback, StrHelper.StrToDateTime("not a date", fallback));
            Assert.Equal(fallback, StrHelper.ObjToDateTime(null, fallback));
        }

        [Fact]
        public void FullWidthDigitsAndUnicode()
        {
            // Only the two full-width digits survive; the letter and the plain ASCII 3 are absent
            // from the result.
            Assert.Equal("12", StrHelper.SBCCaseToNumberic("１２a3"));
            // Each character becomes four lowercase hex digits of its UTF-16 code, with no prefix
            // or separator, so two characters give eight digits.
            Assert.Equal("0041", StrHelper.StrToUnicode("A"));
            Assert.Equal("4e2d6587", StrHelper.StrToUnicode("中文"));
            Assert.Equal("A中", StrHelper.UniToString("\\u0041\\u4e2d"));
        }

        [Fact]
        public void ChecksAndIpRanges()
        {
            // A sign and a missing integer part are allowed, but a trailing dot is not.
            Assert.True(StrHelper.IsNumeric("-.5"));
            Assert.False(StrHelper.IsNumeric("1."));
            // A trailing comma is tolerated in the list.
            Assert.True(StrHelper.IsNumericList("1,2,"));
            Assert.False(StrHelper.IsNumericArray(null));
            Assert.True(StrHelper.IsDouble("1e3"));
            Assert.True(StrHelper.IsImgFileName("a.JPG"));
            Assert.False(StrHelper.IsImgFileName("a.txt"));
            Assert.True(StrHelper.IsValidEmail("a.b@c.cn"));
            // An address whose domain has no dot fails.
            Assert.False(StrHelper.IsValidEmail("a@b"));
            Assert.True(StrHelper.IsEamil("a_b-c@mail.example.cn"));
            Assert.False(StrHelper.IsEamil("abc@qqcom"));
            Assert.True(StrHelper.IsUrl("https://a.cn/x?y=1"));
            Assert.False(StrHelper.IsUrl("a.cn"));
            Assert.True(StrHelper.IsBase64String("data:image/png;base64,AAA"));
            // A single quote is enough to flag the input, and so is the DROP keyword; a plain word
            // passes.
            Assert.True(StrHelper.IsUnSafeSql("1' or 1=1"));
            Assert.False(StrHelper.IsUnSafeSql("hello"));
            Assert.True(StrHelper.IsUnSafeSql("DROP TABLE t"));
            Assert.True(StrHelper.IsUnSafeLink("<iframe src=x>"));
            // The word NULL itself counts as empty.
            Assert.True(StrHelper.IsNullOrEmpty(" NULL".Trim()));
            // Octets with leading zeros are accepted; 256 is out of range.
            Assert.True(StrHelper.IsIP("192.168.001.1"));
            Assert.False(StrHelper.IsIP("256.1.1.1"));
            Assert.True(StrHelper.IsIPSect("10.0.1.*"));
            // An eleven-digit number starting 13 passes; a 12 prefix fails, and so does a
            // fourteen-digit string.
            Assert.True(StrHelper.IsMobile("13812345678"));
            Assert.False(StrHelper.IsMobile("12812345678"));
            Assert.False(StrHelper.IsMobile("13113112345678"));
            // An area code in parentheses followed by eight digits passes; letters around the
            // digits fail.
            Assert.True(StrHelper.IsTelephone("(010)12345678"));
            Assert.False(StrHelper.IsTelephone("x1234567y"));
            Assert.True(StrHelper.IsIDcard("11010519491231002X"));
            // A wildcard octet in an entry matches any value in that position; an entry without
            // one must match exactly.
            Assert.True(StrHelper.InIPArray("10.0.3.4", new[] { "192.168.1.1", "10.0.*.4" }));
            Assert.False(StrHelper.InIPArray("10.0.3.4", new[] { "10.0.3.5" }));
            Assert.Equal(12, StrHelper.Monthes.Length);
            Assert.Equal("  ", StrHelper.GetSpacesString(2));
        }
    }
}
