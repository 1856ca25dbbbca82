/*
 * Appends timestamped entries to one log file per day, in a folder given per call or a Log folder
 * under the application's base directory. Logging can be switched off once, when the type loads,
 * through the IsWriteLog app setting. Each write looks up or creates a LogFileWriter for its exact
 * file under a shared lock, then writes outside that lock, so different files proceed in parallel
 * while entries for one file stay ordered.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Text;
using System.Runtime.CompilerServices;
using LogWriters;

namespace Util.Common
{
    ///<summary>
    /// 写文本日志类
    ///<summary>
    public sealed class Logger
    {
        private static string currentLogPath = string.Empty;

        private static bool isWriteLog = true;

        [Serializable]
        private sealed class SingletonHolder
        {
            public static readonly SingletonHolder Instance;

            [MethodImpl(MethodImplOptions.NoInlining)]
            static SingletonHolder()
            {

                Instance = new SingletonHolder();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public SingletonHolder()
            {
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal string ResolveName()
            {
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
            }

    }
        
        private static Dictionary<string, LogFileWriter> writers = new Dictionary<string, LogFileWriter>();

        private static object syncRoot = new object();

        /// <summary>
        /// Computed once, on first use, even under concurrent calls.
        /// </summary>
        private static Lazy<string> defaultLogPath = new Lazy<string>(SingletonHolder.Instance.ResolveName, true);

        public static bool IsUseedLogger
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return isWriteLog;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static Logger()
        {

            string setting = ConfigurationManager.AppSettings["IsWriteLog"];

            if(setting != null)
            {
                string value = setting.Trim().ToLower();

                // The value is trimmed and lower-cased, so " TRUE " and "1" keep logging on; any
                // other value turns it off, and a missing key leaves it on.
                if(value != "true" && value != "1")
                {
                    isWriteLog = false;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Write(string info, string title = null, string logpath = null, string encoding = null, bool newLine = true)
        {
            if (!isWriteLog)
                return;
            DateTime now = DateTime.Now;
            // One file per calendar day: the folder plus the local date as yyyy-MM-dd and .log,
            // resolved to a full path so that different spellings of the same file share one
            // writer.
            string path = Path.GetFullPath(Path.Combine(string.IsNullOrEmpty(logpath) ? defaultLogPath.Value : logpath, now.ToString("yyyy-MM-dd") + ".log"));
            // Entry layout is the timestamp with milliseconds, a space and the title if one is
            // given, a line break, then info; WriteInfo omits the final break, so the next entry's
            // timestamp follows on the same line.
            string text = now.ToString("yyyy-MM-dd HH:mm:ss.fff") + (string.IsNullOrEmpty(title) ? "" : " " + title) + Environment.NewLine + info + (newLine ? Environment.NewLine : "");
            LogFileWriter writer;
            lock (syncRoot)
            {
                if (!writers.TryGetValue(path, out writer))
                {
                    writer = new LogFileWriter();
                    writers[path] = writer;
                }
            }
            writer.WriteText(path, text, string.IsNullOrEmpty(encoding) ? Encoding.UTF8 : Encoding.GetEncoding(encoding));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteInfo(string info, string title = null, string logpath = null, string encoding = null)
        {
            Write(info, title, logpath, encoding, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteLine(string info, string title = null, string logpath = null, string encoding = null)
        {
            Write(info, title, logpath, encoding, true);
        }

}
}
