namespace Util.Database
{
    /// <summary>
    /// SQL条件类型
    /// </summary>
    public enum SqlWhereType
    {
        /// <summary>
        /// 并且
        /// </summary>
        And,

        /// <summary>
        /// 或者
        /// </summary>
        Or
    }
}
