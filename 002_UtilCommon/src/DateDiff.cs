/*
 * Returns the local time elapsed since the given moment in whole milliseconds, truncated; a moment
 * in the future gives a negative number.
 */
using System;

namespace Util.Common
{
    /// <summary>
    /// 时间差
    /// </summary>
    public static class DateDiff
    {
        /// <summary>
        /// 从指定时间到现在的整毫秒数
        /// </summary>
        public static int DateDiffValue(DateTime time)
        {
            return (int)(DateTime.Now - time).TotalMilliseconds;
        }
    }
}
