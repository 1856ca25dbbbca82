namespace Util.Common.ChineseToPinyin
{
    /// <summary>
    /// 汉字拼音转换
    /// </summary>
    public static class ChineseCharToPinyin
    {
        /// <summary>
        /// 是否是汉字（CJK 统一汉字 U+4E00 至 U+9FA5）
        /// </summary>
        public static bool IsHanZi(char c)
        {
            return c >= '\u4e00' && c <= '\u9fa5';
        }
    }
}
