/*
 * Combines the base directory, "Cache" and the given name into a path without checking or creating
 * anything; a rooted name is returned as is by Path.Combine.
 */
using System;
using System.IO;

namespace Util.Common
{
    /// <summary>
    /// 缓存路径帮助类
    /// </summary>
    public static class CachePathHelper
    {
        /// <summary>
        /// 获取应用程序缓存目录（程序根目录下的 Cache）中文件的完整路径
        /// </summary>
        public static string GetCachePath(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Cache", name);
        }
    }
}
