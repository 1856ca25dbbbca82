/*
 * Collects unrelated static helpers: random numbers, enum and JSON or object conversion, GUID and
 * ID generation, exception and HTTP log text, colour parsing, date and time arithmetic, size
 * formatting, MIME lookup, port listing and reflection over assemblies. Most methods stand alone.
 * The reflection group forms one path: GetAssemblyForHexdll writes a DLL read from the database to
 * disk, ExecAssemblyMethodByHexdll passes that path to ExecAssemblyMethod, and that method uses
 * GetAssemblyInstance to load the type and invoke a method by name. The time-difference helpers
 * share GetStandardDateTime, whose MinValue result for bad input makes them return 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Drawing;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security;
using System.Web;
using Newtonsoft.Json;

namespace Util.Common
{
    /// <summary>
    /// 公共操作类
    /// </summary>
    public sealed class UtilityHelper
    {
        #region 随机数

        /// <summary>
        /// 获取随机数（不重复）
        /// </summary>
        /// <param name="maxNumber">最大随机数（随机数0~maxNumber）</param>
        public static List<int> CreateRandomNumbers(int maxNumber)
        {
            int minValue = 0;
            string str = string.Empty;
            // Builds a long digit string by concatenating 20 random non-negative integers, each
            // Random seeded from the bitwise complement of the current clock ticks.
            for (int i = 0; i < 20; i++)
            {
                Random ran = new Random(~unchecked((int)DateTime.Now.Ticks));
                str += ran.Next(minValue, int.MaxValue - 1).ToString();
            }
            int[] source = new int[13];
            for (int i = 0; i < 13; i++)
            {
                // The digit string is cut into 13 three-character pieces, each taken modulo
                // maxNumber + 1 so values fall in 0..maxNumber; for maxNumber 5 the piece "123"
                // gives 123 % 6 = 3. The long cast keeps maxNumber = int.MaxValue from
                // overflowing, while maxNumber = -1 divides by zero and throws.
                source[i] = unchecked((int)(Convert.ToInt64(str.Substring(i * 3, 3)) % ((long)maxNumber + 1)));
            }
            // Two pieces can give the same number; a repeated value would keep the loop below from ever
            // filling the list, so each value is kept once.
            source = source.Distinct().ToArray();
            // From here maxNumber holds the count of distinct values, between 1 and 13, and is the
            // exclusive upper bound for indexes into source.
            maxNumber = source.Length;
            Random random2 = new Random(((int)DateTime.Now.Ticks) + 2);
            List<int> list = new List<int>();
            // Draws random indexes until every distinct value has been added once, so the result
            // is a shuffle of those at most 13 values, not every number up to maxNumber.
            do
            {
                int index = random2.Next(minValue, maxNumber);
                if (!list.Contains(source[index]))
                {
                    list.Add(source[index]);
                }
            }
            while (list.Count < maxNumber);
            return list;
        }

        #endregion

        #region 枚举
        /// <summary>
        /// 获取枚举的名称列表
        /// </summary>
        public static List<string> GetEnumNames<T>() {
            // T carries no enum constraint, so Enum.GetNames throws ArgumentException at run time
            // when T is not an enum type.
            return Enum.GetNames(typeof(T))
                 .ToList();
        }
   /// <summary>
        /// 获取枚举的值列表
        /// </summary>
        public static List<T> GetEnumValues<T>()
        {
            // Each name is parsed back to its value, so two names that share one value produce
            // that value twice.
            return Enum.GetNames(typeof(T))
                 .Select(name => (T)Enum.Parse(typeof(T), name))
                 .ToList();
        }


        #endregion

        #region 序列化

       

        /// <summary>
        /// 序列化为文本
        /// </summary>
        /// <param name="obj"></param>
        public static string SerializeText<T>(T obj)
        {
            // Uses Json.NET's default settings, with no type names or custom converters, so
            // DeserializeText reads back only what the default contract writes.
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// 文本反序列化
        /// </summary>
        /// <param name="str"></param>
        public static T DeserializeText<T>(string str)
        {
            // Malformed JSON makes Json.NET throw, and the text "null" gives null or the default
            // of T.
            return JsonConvert.DeserializeObject<T>(str);
        }
        #endregion 

        #region SystemID
        ///<summary>   
        ///获取当前服务器的GUID 
        ///</summary>   
        public static string GetGuid()
        {
            // The default GUID format has 36 lower-case characters with dashes; removing them
            // leaves 32 hex characters.
            return Guid.NewGuid().ToString().Replace("-", "");
        }

        /// <summary>   
        ///获取当前服务器的64位GUID   
        ///</summary>   
        public static long GetGuidForLong()
        {
            // Takes the first 8 of the GUID's 16 bytes and reads them as a signed long, so the
            // result can be negative and its uniqueness rests on those 8 bytes only.
            byte[] buffer = Guid.NewGuid().ToByteArray();
            return BitConverter.ToInt64(buffer, 0);
        }

        /// <summary>   
        ///获取订单ID   
        ///</summary>   
        public static long GetOrderID()
        {
            return SnowflakeID.Instance.NextID();
        }

        #endregion

        #region 转换

        /// <summary>
        /// 转换为目标类型
        /// </summary>
        /// <param name="model"></param>
        public static T MapTo<T>(object model) where T : class, new()
        {
            // A null model yields a freshly constructed T with its default values rather than
            // null.
            T target = new T();
            if (model == null) return target;

            MapTo(model, target);
            return target;
        }

        /// <summary>
        /// 转换为目标
        /// </summary>
        /// <param name="model"></param>
        public static void MapTo(object model, object target)
        {
            // Copies by name between types that may differ. Every public target property is
            // matched to a public source property of exactly the same name. Properties missing on
            // either side, read-only targets and write-only sources are skipped and keep their
            // current values.
            Type sourceType = model.GetType();
            Type targetType = target.GetType();
            var targetProperties = targetType.GetProperties();
            foreach (PropertyInfo tarInfo in targetProperties)
            {
                // The source property list is fetched again for each target property, so the cost
                // grows with the product of the two property counts.
                PropertyInfo sourceInfo = sourceType.GetProperties().FirstOrDefault(m => m.Name == tarInfo.Name);
                if (sourceInfo == null || !sourceInfo.CanRead || !tarInfo.CanWrite) continue;
                try
                {
                    // When reading or assigning fails, for example on a type mismatch such as
                    // string to int, the target is set to null instead. If that second assignment
                    // fails too, the exception leaves the method and later properties are not
                    // copied.
                    tarInfo.SetValue(target, sourceInfo.GetValue(model, null), null);
                }
                catch
                {
                    tarInfo.SetValue(target, null, null);
                }
            }
        }
        #endregion

        #region 获取异常信息
        /// <summary>
        /// 获取异常信息(获取Exception异常信息)
        /// </summary>
        /// <param name="exArg">异常参数</param>
        /// <param name="args">其它参数（此参数为数组）</param>
        public static string GetErrorLogInfo(Exception exArg, params object[] args)
        {
            // Builds a multi-line log entry, and exArg must not be null. The Source, TargetSite
            // and StackTrace lines appear only when set, so an exception object that was never
            // thrown has no stack line.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("\r\n异常日志");
            sb.AppendLine("【记录时间】 " + DateTime.Now.ToString());
            sb.AppendLine("【异常类型】 " + exArg.GetType().Name);
            sb.AppendLine("【异常信息】 " + exArg.Message);
            if (exArg.Source != null) { sb.AppendLine("【异常来源】 " + exArg.Source); }
            if (exArg.TargetSite != null) { sb.AppendLine("【异常方法】 " + exArg.TargetSite); }
            if (exArg.StackTrace != null) { sb.AppendLine("【堆栈信息】 " + exArg.StackTrace); }
            //大于二个参数后为其它
            if (args != null)
            {
                // Extra arguments are numbered from 0 in their labels and written via string
                // concatenation, so a null argument prints as an empty value.
                for (int i = 0; i < args.Length; i++)
                {
                    sb.AppendLine("【其它" + i + "】 " + args[i]);
                }
            }
            return sb.ToString();
        }



        /// <summary>
        /// 获取异常信息(获取HTTP请求和响应)
        /// </summary>
        /// <param name="request">请求内容</param>
        /// <param name="response">响应内容</param>
        public static string GetHttpLogInfo(string request, string response)
        {
            // Frames request and response between a timestamped header line and a closing rule, so
            // consecutive entries stay apart in one log.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("\r\n---------------------HTTP" + DateTime.Now.ToString() + "---------------------");
            sb.AppendLine(request);
            sb.AppendLine("--------------------------------------");
            sb.AppendLine(response);
            sb.AppendLine("==============================================================");
            return sb.ToString();
        }
        #endregion

        #region 获取样式
        /// <summary>
        /// 转换为颜色
        /// </summary>
        /// <param name="color"></param>
        public static Color ToColor(string color)
        {
            // ColorTranslator.FromHtml accepts "#RRGGBB" hex as well as named colours; text it
            // can't read throws.
            Color cor = System.Drawing.ColorTranslator.FromHtml(color);
            return cor;
        }

        /// <summary>
        /// 检查是否为颜色设定
        /// </summary>
        /// <param name="color"></param>
        public static bool CheckColorValue(string color)
        {
            // Checks the length only: "#FF0000" and any other 7-character string pass, "red"
            // fails, and null throws.
            if (color.Length == 7)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion

        #region 时间相关

        /// <summary>
        /// 获取标准时间戳，形如：2010-09-13 10:07:46
        /// </summary>
        public static string GetStandardTimeStamp()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// 获取标准DateTime，形如2010-10-20 10:19:42
        /// </summary>
        public static DateTime GetStandardDateTime(string timeStamp)
        {
            // Null or empty input returns DateTime.MinValue. Text that TryParse can't read also
            // ends as MinValue, because a failed TryParse leaves its out value at default. Parsing
            // follows the current culture.
            if (string.IsNullOrEmpty(timeStamp))
            {
                return DateTime.MinValue;
            }
            DateTime time;
            DateTime.TryParse(timeStamp, out time);
            return time;
        }

        public static string GetFullDateTime(DateTime? time = null) {
            
              // Eighteen digits from the year down to ten-thousandths of a second, so 2011-05-13
              // 10:51:04.1234 gives 201105131051041234; a null argument means the current local
              // time.
              return  (time !=null ?(DateTime)time :DateTime.Now).ToString("yyyyMMddHHmmssffff");
            
        }

        public static string GetInvariantDateTime(string time, string format = "yyyyddMMM")
        {
            DateTime d;
            string newTime;
            // A midnight time is appended so that a date-only string parses; a string that already
            // holds a time then fails to parse and is returned as given, like any other unreadable
            // text. With the default format "2020-03-05" becomes year, day and abbreviated month
            // name, "202005Mar" under an English culture.
            if (DateTime.TryParse(time + " 00:00:00", out d))
            {
                newTime = d.ToString(format);
            }
            else
            {
                newTime = time;
            }
            return newTime;
        }

        public static bool IsTime(string timeval)
        {
            // Expects HHmmss in the first six characters: hours 00–23, then minutes and seconds
            // 00–59 from the next two pairs, so "235960" returns false. A string shorter than six
            // characters or holding non-digits makes Substring or int.Parse throw instead of
            // returning false, while a pair such as "-1" parses as negative and is rejected.
            int hval = int.Parse(timeval.Substring(0, 2));
            if (hval < 0 || hval > 23)
                return false;

            int iSecond = int.Parse(timeval.Substring(2, 2));
            if (iSecond < 0 || iSecond > 59)
                return false;

            int seconds = int.Parse(timeval.Substring(4, 2));
            if (seconds < 0 || seconds > 59)
                return false;

            return true;
        }

        /// <summary>
        /// 是否是有效的时间格式
        /// </summary>
        /// <param name="str"></param>
        public static bool IsDateString(string str)
        {
            // Blank or whitespace-only text returns false; null throws on Trim.
            if (str.Trim() == "")
            {
                return false;
            }
            else
            {
                DateTime time;
                return DateTime.TryParse(str.Trim(), out time);
            }
        }

        /// <summary>
        /// 获取时间戳互差多少秒
        /// </summary>
        /// <param name="time"></param>
        public static int StrDateDiffSeconds(string time)
        {
            // Returns 0 unless the parsed time plus 7 days is still later than now, which covers
            // times within the last week and any future time; unreadable input parses to MinValue
            // and so also gives 0. Otherwise the DateDiff.DateDiffValue result is divided by 1000,
            // treating it as milliseconds, and its sign is dropped.
            int second = 0;
            DateTime dtOld = GetStandardDateTime(time);
            if (dtOld.AddDays(+7) > DateTime.Now)
            {
                second = Math.Abs(DateDiff.DateDiffValue(dtOld) / 1000);
            }
            return second;
        }
        /// <summary>
        /// 获取时间戳互差多少分
        /// </summary>
        /// <param name="time"></param>
        public static int StrDateDiffMinutes(string time)
        {
            // Same 7-day rule as StrDateDiffSeconds, dividing by 60000 so whole minutes are
            // returned, truncated toward zero.
            int minute = 0;
            DateTime dtOld = GetStandardDateTime(time);
            if (dtOld.AddDays(+7) > DateTime.Now)
            {
                minute = Math.Abs(DateDiff.DateDiffValue(dtOld) / 60000);
            }
            return minute;
        }

        /// <summary>
        /// 获取时间戳互差多少小时
        /// </summary>
        /// <param name="time"></param>
        public static int StrDateDiffHours(string time)
        {
            // Same rule again with a divisor of 3600000, so 5400000 milliseconds give 1 hour.
            int hour = 0;
            DateTime dtOld = GetStandardDateTime(time);
            if (dtOld.AddDays(+7) > DateTime.Now)
            {
                hour = Math.Abs(DateDiff.DateDiffValue(dtOld) / 3600000);
            }
            return hour;
        }

        /// <summary>
        /// 获取Js时间字符串，形如new Date("2010,11,11,11:11:11");
        /// </summary>
        public static string GetJsDateTimeString()
        {
            // Wraps the standard timestamp in a JavaScript Date constructor call, such as new
            // Date("2011-05-13 10:51:04").
            return string.Format("new Date(\"{0}\")", GetStandardTimeStamp());
        }

        /// <summary>
        /// 获取标准时间
        /// </summary>
        /// <param name="jsDateString">格式：Fri May 13 2011 10:51:04 GMT+0800(中国标准时间)</param>
        public static DateTime GetDateTime(string jsDateString)
        {
            // Null or empty input returns MinValue, the same result as text that fails to parse
            // below.
            if (string.IsNullOrEmpty(jsDateString))
            {
                return DateTime.MinValue;
            }
            string resultStr = string.Empty;
            // Splits on single spaces and rebuilds the text: exact day abbreviations become full
            // day names, a token containing GMT keeps only what precedes it, and every other token
            // is kept. "Fri May 13 2011 10:51:04 GMT+0800(...)" becomes Friday May 13 2011
            // 10:51:04. The offset is dropped, so the time is taken as written without any zone
            // conversion.
            string[] strArr = jsDateString.Split(' ');
            foreach (string str in strArr)
            {
                if (str.Equals("Mon"))
                {
                    resultStr += "Monday";
                    continue;
                }
                if (str.Equals("Tues"))
                {
                    resultStr += "Tuesday";
                    continue;
                }
                if (str.Equals("Wed"))
                {
                    resultStr += "Wednesday";
                    continue;
                }
                if (str.Equals("Thur"))
                {
                    resultStr += "Thusday";
                    continue;
                }
                if (str.Equals("Fri"))
                {
                    resultStr += "Friday";
                    continue;
                }
                if (str.Equals("Sat"))
                {
                    resultStr += "Saturday";
                    continue;
                }
                if (str.Equals("Sun"))
                {
                    resultStr += "Sunday";
                    continue;
                }
                if (str.Contains("GMT"))
                {
                    string tempStr = str.Substring(0, str.IndexOf("GMT"));
                    resultStr += " " + tempStr + " ";
                }
                else
                {
                    resultStr += " " + str + " ";
                }
            }
            DateTime time;
            // A failed parse leaves time at DateTime.MinValue, and that is what is returned.
            DateTime.TryParse(resultStr.Trim(), out time);
            return time;
        }
        /// <summary>
        /// 将DateTime转换Unix时间
        /// </summary>
        /// <param name="time"></param>
        public static long ConvertDateTime(DateTime time)
        {
            // Counts milliseconds from 1970-01-01 using the clock value of time whatever its Kind,
            // so a local time is not shifted to UTC; 1970-01-01 00:00:01 gives 1000. The round
            // trip through a string returns the same number.
            string st = Convert.ToInt64(time.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds).ToString();
            return Convert.ToInt64(st);

        }
        /// <summary>
        /// 将时间戳转Unix时间
        /// </summary>
        public static DateTime ConvertUnixTime(long time)
        {
            // Inverse of ConvertDateTime: 1000 gives 1970-01-01 00:00:01 with an unspecified Kind,
            // and negative values fall before 1970.
            TimeSpan toNow = TimeSpan.FromMilliseconds(time);
            DateTime dtResult = GetUnixTime().Add(toNow);
            return dtResult;
        }

        /// <summary>
        /// 获取Unix时间
        /// </summary>
        public static DateTime GetUnixTime()
        {
            DateTime time = new DateTime(1970, 1, 1);
            return time;
        }

        //缓存Util.Common.UtilityHelper的一个私有字段锁
        private static readonly object _syncRootObject = new object();

        private static DateTime _lastGenerateTime = DateTime.MinValue;   //上一次的调用时间

        private static long _seedValue = 0;   //做种子用的随机数

        /// <summary>
        /// 获取系统默认最小时间
        ///</summary>
        public static DateTime GetDefaultTime()
        {
            // Any present-day clock is past 1900-07-01 13:00:02, so that fixed time is what
            // callers get. The later branches return 1900-01-01 (MinValue plus 1899 years) or
            // 1899-01-01 13:00:04, and they apply only to a clock set earlier than that.
            DateTime time1 = new DateTime(1900, 7, 1, 13, 0, 2);
            DateTime dtBase = DateTime.MinValue.AddYears(1899);
            if (DateTime.Now > time1)
            {
                return time1;
            }
            DateTime time3 = new DateTime(1899, 12, 31, 13, 0, 3);
            if (DateTime.Now > time3)
            {
                return dtBase;
            }
            return new DateTime(1899, 1, 1, 13, 0, 4);
        }
        /// <summary>
        /// 获得两个日期之间的月份数
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        public static int GetMonthsBySubtract(DateTime startTime, DateTime endTime)
        {
            // Counts calendar-month steps and ignores days: 2020-11-30 to 2021-02-01 gives 12 + (2
            // - 11) = 3, and an end before the start gives a negative number.
            int year = endTime.Year - startTime.Year;
            int month = endTime.Month - startTime.Month;
            int totalMonth = year * 12 + month; ;
            return totalMonth;
        }
        /// <summary>
        /// 返回日期格式字符窜
        /// </summary>
        /// <param name="dt">时间</param>
        /// <returns>字符串</returns>
        public static String FormatDate(DateTime dt)
        {
            String strDate;
            if (dt == null)
            {
                strDate = " ";
                return strDate;
            }
            else
            {
                // Zero-pads month and day, so 3 May 2011 becomes "2011-05-03".
                strDate = String.Format("{0}-{1:00}-{2:00}", dt.Year, dt.Month, dt.Day);
                return strDate;
            }
        }
        /// <summary> 
        /// 获取两个日期相差的年、月、天 
        /// </summary> 
        /// <param name="dt">时间差</param> 
        /// <returns>年、月、天</returns> 

        public static Tuple<int,int,int> GetTotalYearsMonthsDays(DateTime dt)
        {
            int years, months, days;
            years = 0; months = 0; days = 0;
            // Steps forward from dt in whole years, then months, then days, each while the next
            // step does not pass now, so every count is what remains after the larger units. From
            // 2019-01-15 10:00 to 2020-03-20 12:00 this gives 1, 2 and 5. AddMonths clamps to the
            // month end, so a start on the 31st can shift the day base. A dt later than now gives
            // three zeros.
            DateTime begintime = dt;
            DateTime nowtime = DateTime.Now;
            while (begintime.AddYears(1) <= nowtime)
            {
                begintime = begintime.AddYears(1);
                years += 1;
            }
            while (begintime.AddMonths(1) <= nowtime)
            {
                begintime=begintime.AddMonths(1);
                months += 1;
            }
            while (begintime.AddDays(1) <= nowtime)
            {
                begintime=begintime.AddDays(1);
                days += 1;
            }
            return new Tuple<int, int, int>(years, months, days);
        }
        /// <summary>
        /// 计算天数
        /// </summary>
        /// <param name="year">指定年份</param>
        public static int GetTotalDays(int year)
        {
            int days;
            // Gregorian leap rule: divisible by 4 and not by 100, unless divisible by 400, so 2000
            // has 366 days and 1900 has 365.
            switch (year % 4 == 0 && (year % 100 != 0 || year % 400 == 0) ? 0 : 1)
            {
                case 0:
                    days = 366; //闰年
                    break;
                default:
                    days = 365; //非闰年
                    break;
            }
            return days;
        }
        /// <summary>
        /// 计算天数
        /// </summary>
        /// <param name="year">指定年份</param>
        /// <param name="month">指定月份</param>
        public static int GetTotalDays(int year, int month)
        {
            int days;
            // Months outside 1–12 fall to the 30-day default, so month 13 gives 30; February uses
            // the same leap rule as GetTotalDays(year).
            switch (month)
            {
                case 2:
                    switch (year % 4 == 0 && (year % 100 != 0 || year % 400 == 0) ? 0 : 1)
                    {
                        case 0:
                            days = 29; //闰年 
                            break;
                        default:
                            days = 28; //非闰年 
                            break;
                    }
                    break;
                case 1: case 3: case 5: case 7: case 8: case 10: case 12:
                    days = 31; //大月 
                    break;
                default:
                    days = 30; //小月 
                    break;
            }
            return days;
        }
        /// <summary>
        /// 计算百分比
        /// </summary>
        /// <param name="num"></param>
        /// <param name="count"></param>
        public static int GetPercent(int num, int count)
        {
            // Integer arithmetic truncates, so 1 of 3 gives 33. A count of 0 throws
            // DivideByZeroException, and a num above 21474836 overflows num * 100 and wraps in the
            // default unchecked context.
            return (num * 100 / count);
        }
        /// <summary>
        /// 字节大小格式化
        /// </summary>
        /// <param name="bytes">字节大小</param>
        public static string FormatBytesStr(int bytes)
        {
            // Picks the largest unit in which the size is at least 1. Because bytes is an int, at
            // most about 2 GB, the PB and TB tiers always fall through. Values under 1024 end in
            // KB with a fraction, so 500 gives "0.49 KB", 1536 gives "1.5 KB", and negative values
            // also end in KB.
            if (bytes == 0) { return "0"; }
            const int KB = 1024;
            const int MB = KB * KB;
            const int GB = MB * KB;
            const long TB = (long)GB * KB;
            const long PB = (long)TB * KB;

            string type = "PB";
            decimal size = (decimal)bytes / PB;
            if (size < 1)
            {
                type = "TB";
                size = (decimal)bytes / TB;
            }
            if (size < 1)
            {
                type = "GB";
                size = (decimal)bytes / GB;
            }
            if (size < 1)
            {
                type = "MB";
                size = (decimal)bytes / MB;
            }
            if (size < 1)
            {
                type = "KB";
                size = (decimal)bytes / KB;
            }

            // The format rounds to two decimals, drops trailing zeros and already carries the
            // space that separates the number from the unit.
            string formated = size.ToString("0.## ");
            string output = formated + type;
            return (output);
        }
        /// <summary>
        /// 获取当前程序占用内存数
        /// </summary>
        public static double GetProcessMemorySize()
        {
            // Private bytes of the current process, widened to double.
            return System.Diagnostics.Process.GetCurrentProcess().PrivateMemorySize64;
        }
        #endregion

        #region 获取ContentType
        /// <summary>
        /// 根据文件扩展名获取对应的ContentType。
        /// </summary>
        /// <param name="fileextension">文件扩展名(不带“.”)</param>
        public static string GetContentTypeByExtname(string fileextension)
        {
            string result;
            // Matches the extension exactly and case-sensitively without the leading dot, so "PNG"
            // or ".png" fall to application/octet-stream, as does any unlisted extension.
            switch (fileextension)
            {
                case "jpeg":
                    result = "image/jpeg";
                    break;
                case "avi":
                    result = "video/avi";
                    break;
                case "mpeg4":
                    result = "video/mpeg4";
                    break;
                case "mp3":
                    result = "audio/mpeg";
                    break;
                case "wav":
                    result = "audio/x-wav";
                    break;
                case "gif":
                    result = "image/gif";
                    break;
                case "png":
                    result = "image/png";
                    break;
                case "bmp":
                    result = "application/x-bmp";
                    break;
                case "tiff":
                    result = "image/tiff";
                    break;
                case "cpt":
                    result = "application/mac-compactpro";
                    break;
                case "sea":
                    result = "application/octet-stream";
                    break;
                case "doc":
                    result = "application/msword";
                    break;
                case "ogg":
                    result = "application/ogg";
                    break;
                case "ogv":
                    result = "Video/ogg";
                    break;
                case "oga":
                    result = "Audio/ogg";
                    break;
                case "ogx":
                    result = "application/ogg";
                    break;
                case "webm":
                    result = "Video/webm";
                    break;
                case "dir":
                    result = "application/x-director";
                    break;
                case "dxr":
                    result = "application/x-director";
                    break;
                case "dcr":
                    result = "application/octet-stream";
                    break;
                case "dll":
                    result = "application/octet-stream";
                    break;
                case "dms":
                    result = "application/octet-stream";
                    break;
                case "exe":
                    result = "application/octet-stream";
                    break;
                case "dvi":
                    result = "application/x-dvi";
                    break;
                case "rtf":
                    result = "text/rtf";
                    break;
                case "mif":
                    result = "application/x-mif";
                    break;
                case "hdf":
                    result = "application/x-hdf";
                    break;
                case "hqx":
                    result = "application/mac-binhex40";
                    break;
                case "latex":
                    result = "application/x-latex";
                    break;
                case "faif":
                    result = "audio/x-aiff";
                    break;
                case "aifc":
                    result = "audio/x-aiff";
                    break;
                case "aiff":
                    result = "audio/x-aiff";
                    break;
                case "au":
                    result = "audio/basic";
                    break;
                case "snd":
                    result = "audio/basic";
                    break;
                case "midi":
                    result = "audio/midi";
                    break;
                case "mid":
                    result = "audio/x-midi";
                    break;
                case "mpga":
                    result = "audio/mpeg";
                    break;
                case "ra":
                    result = "audio/x-realaudio";
                    break;
                case "ram":
                    result = "audio/x-pn-realaudio";
                    break;
                case "rm":
                    result = "audio/x-pn-realaudio";
                    break;
                case "rpm":
                    result = "audio/x-pn-realaudio-plugin";
                    break;
                case "vox":
                    result = "audio/voxware";
                    break;
                case "wmv":
                    result = "video/x-ms-wmv";
                    break;
                case "wma":
                    result = "audio/x-ms-wma";
                    break;
                case "asx":
                    result = "video/x-ms-asf-plugin";
                    break;
                case "asf":
                    result = "video/x-ms-asf";
                    break;
                case "mpg":
                    result = "video/mpeg";
                    break;
                case "mov":
                    result = "video/quicktime";
                    break;
                case "qt":
                    result = "video/quicktime";
                    break;
                case "flv":
                    result = "video/x-flv";
                    break;
                case "swf":
                    result = "application/x-shockwave-flash";
                    break;
                case "movie":
                    result = "video/x-sgi-movie";
                    break;
                case "docx":
                    result = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
                    break;
                case "xlsx":
                    result = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                    break;
                case "pptx":
                    result = "application/vnd.openxmlformats-officedocument.presentationml.presentation";
                    break;
                case "potx":
                    result = "application/vnd.openxmlformats-officedocument.presentationml.template";
                    break;
                case "ppsx":
                    result = "application/vnd.openxmlformats-officedocument.presentationml.slideshow";
                    break;
                case "ppam":
                    result = "application/vnd.ms-powerpoint.addin.macroEnabled.12";
                    break;
                case "pptm":
                    result = "application/vnd.ms-powerpoint.presentation.macroEnabled.12";
                    break;
                case "potm":
                    result = "application/vnd.ms-powerpoint.template.macroEnabled.12";
                    break;
                case "ppsm":
                    result = "application/vnd.ms-powerpoint.slideshow.macroEnabled.12";
                    break;
                case "css":
                    result = "text/css";
                    break;
                case "ics":
                    result = "text/calendar";
                    break;
                case "html":
                    result = "text/html";
                    break;
                case "htm":
                    result = "text/html";
                    break;
                case "odt":
                    result = "application/vnd.oasis.opendocument.text";
                    break;
                case "otb":
                    result = "application/vnd.oasis.opendocument.database";
                    break;
                case "iso":
                    result = "application/x-iso9660-image";
                    break;
                case "js":
                    result = "application/x-javascript";
                    break;
                case "json":
                    result = "application/json";
                    break;
                default:
                    result = "application/octet-stream";
                    break;
            }
            return result;
        }
        #endregion

        #region 获取端口列表
        /// <summary>
        /// 获取端口列表
        /// </summary>
        public static List<int> GetUsedPorts()
        {
            // Lists TCP listeners first, then UDP listeners, so a port used by both, or bound on
            // several addresses, appears more than once. A SecurityException gives null rather
            // than an empty list, so callers must check for null.
            List<int> list = new List<int>();
            try
            {
                IPGlobalProperties iPGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
                IPEndPoint[] tcpConnInfoArray = iPGlobalProperties.GetActiveTcpListeners();
                IPEndPoint[] udpConnInfoArray = iPGlobalProperties.GetActiveUdpListeners();
                foreach (IPEndPoint endPoint in tcpConnInfoArray)
                {
                    list.Add(endPoint.Port);
                }
                foreach (IPEndPoint endPoint in udpConnInfoArray)
                {
                    list.Add(endPoint.Port);
                }
            }
            catch (SecurityException ex)
            {
                list = null;
            }
            return list;
        }
        #endregion

        #region 反射调用

        /// <summary>
        /// 获取程序集的版本号
        /// </summary>
        public static string GetAssemblyVersion(string assemblyPath)
        {
            // LoadFile needs an absolute path and loads the file into the current application
            // domain, where it stays after the call.
            var assembly = System.Reflection.Assembly.LoadFile(assemblyPath);
            return assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// 获取程序集的版本号
        /// </summary>
        public static string GetAssemblyVersion(string assemblyPath, int count)
        {
            var assembly = System.Reflection.Assembly.LoadFile(assemblyPath);
            // count chooses how many version parts are printed, so 2 gives something like "1.0"; a
            // count above the number of defined parts throws.
            return assembly.GetName().Version.ToString(count);
        }

        /// <summary>
        /// 获取程序集的产品名称
        /// </summary>
        public static string GetAssemblyProductName(string assemblyPath)
        {
            var assembly = System.Reflection.Assembly.LoadFile(assemblyPath);
            // GetCustomAttribute returns null when the assembly has no product attribute, and
            // reading Product then throws.
            return assembly.GetCustomAttribute<AssemblyProductAttribute>().Product;
        }

        /// <summary>
        /// 获取程序集的版权
        /// </summary>
        public static string GetAssemblyCopyright(string assemblyPath)
        {
            var assembly = System.Reflection.Assembly.LoadFile(assemblyPath);
            return assembly.GetCustomAttribute<AssemblyCopyrightAttribute>().Copyright;
        }

        /// <summary>
        /// 获取程序集实例
        /// </summary>
        /// <param name="assemblyName">类库名（带上.dll）</param>
        /// <param name="className">实例名</param>
        public static object GetAssemblyInstance(string assemblyName, string className)
        {
            try
            {
                // assemblyName is combined with the application base directory, and Path.Combine
                // returns the second part unchanged when it is already absolute; that is how the
                // full path from ExecAssemblyMethodByHexdll passes through here.
                Assembly assembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assemblyName));//动态加载程序集 
                // className must be the namespace-qualified name; an unknown name gives a null
                // type, CreateInstance then throws, and the catch turns that and every other
                // failure into null.
                Type stype = assembly.GetType(className); //创建类的实例对象
                // The true argument lets a non-public parameterless constructor be used.
                object instance = Activator.CreateInstance(stype, true);
                return instance;
            }
            catch (Exception exp) { return null; }
        }

        /// <summary>
        /// 通过程序集类库调用方法
        /// </summary>
        /// <param name="assemblyName">类库名（带上.dll）</param>
        /// <param name="className">实例名</param>
        /// <param name="methodName">方法名</param>
        /// <param name="objParas">方法参数</param>
        public static object ExecAssemblyMethod(string assemblyName, string className, string methodName, params object[] objParas)
        {
            try
            {
                // A new instance is created on every call, so no instance state carries over
                // between invocations.
                object instance = GetAssemblyInstance(assemblyName, className);
                if (instance == null) return null;

                //定义方法的类型(因方法可以有多个,找到名和传入参数相同的方法)
                Type[] types = objParas
                    .Select(m => m.GetType())
                    .ToArray();

                //调用方法，实际上是调用编译后的函数，
                Type tmptype = instance.GetType();//获得动态加载类的类型
                // The method is found by name and by the runtime types of the arguments. A null
                // argument throws while the type list is built, and an overload whose parameters
                // don't match gives a null method. Both cases, like any exception from the invoked
                // method, end in a null return that looks the same as the result of a void method.
                MethodInfo method = tmptype.GetMethod(methodName, types);//或得动态加载类中的方法  
                object retobj = method.Invoke(instance, objParas);//调用方法

                return retobj;
            }
            catch (Exception exp)
            {
                return null;
            }
        }




        /// <summary>
        /// 获取程序集
        /// </summary>
        /// <param name="dllName">dll名称</param>
        public static string GetAssemblyForHexdll(string dllName)
        {
            // The cache path's folder is created first because the FileStream below does not
            // create missing directories.
            var full = CachePathHelper.GetCachePath(dllName);
            var path = System.IO.Path.GetDirectoryName(full);
            //根据路径创建这个目录，如果存在就不创建  
            if (Directory.Exists(path) == false) Directory.CreateDirectory(path);

            //保存自增程序集文件
            var result = Encrypter.DesDecrypt(SqlHelper.ExecuteScalar(XmlHelper.DeserializeText(HttpRuntime.Cache["DbFilePath"].ToString(), typeof(Dict)).ToString(), string.Format("select dictvalue from bcp_dict where dictid='SystemHex' and dictname ='{0}'", (dllName ?? "").Replace("'", "''"))).ToString(), "DES_KEY1");
            // result comes from the SystemHex dictionary row named after the DLL, with single
            // quotes doubled, DES-decrypted with a fixed key. The decrypted text is itself hex,
            // two characters per byte of the DLL file, so it must have an even length or Substring
            // throws on the last pair.
            var bytes = new byte[result.Length / 2];
            for (var i = 0; i < result.Length; i += 2)
                bytes[i / 2] = Convert.ToByte(result.Substring(i, 2), 16);
            // FileMode.Create overwrites any earlier copy, and the finally block closes the writer
            // even when the write fails.
            var writer = new System.IO.BinaryWriter(new System.IO.FileStream(full, System.IO.FileMode.Create));
            try { writer.Write(bytes); }
            finally { writer.Close(); }
            return full;
        }


        /// <summary>
        /// 执行自增程序集的方法
        /// </summary>
        /// <param name="className">类名</param>
        /// <param name="method">方法</param>
        /// <param name="parameter">参数JSON对象</param>
        /// <param name="dllName">自增程序集DLL</param>
        public static string ExecAssemblyMethodByHexdll(string sNamespace, string className, string method, string parameter,string dllName="CustomAssembly.dll",string hexDll=null)
        {
            
            try
            {
                // Without a hexDll path the DLL is read from the database and rewritten on every
                // call; passing the path returned by an earlier call skips that step.
                if(hexDll==null)hexDll = UtilityHelper.GetAssemblyForHexdll(dllName);//程序集文件全路径
                var objects = new List<object>() {  parameter };//参数
                // The parameter is the only argument, so the target must be a public method taking
                // one string. A failure inside ExecAssemblyMethod returns null, ToString on that
                // null throws, and the catch rethrows it.
                var result = UtilityHelper.ExecAssemblyMethod(hexDll, sNamespace + "." + className, method, objects.ToArray()).ToString();
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        ///<summary>
        /// 获取实体类对应属性的值
        /// </summary>
        public static string GetPropertyValue(Type tmptype,string proname)
        {
            //使用GetProperties获取指定类型的属性值集合，返回的是PropertyInfo[]类型
            System.Reflection.PropertyInfo info = tmptype.GetProperties()
                .Where(m => m.Name == proname)
                .FirstOrDefault();
            // Reads the property from a new instance made with the parameterless constructor, so
            // it returns that type's initial value, not the value on any existing object. An
            // unknown property name or a null value throws.
            return info.GetValue(Activator.CreateInstance(tmptype), null).ToString();

        }

        
        /// <summary>
        /// 获取实体类对应字段
        /// </summary>
        public static string GetFieldValue(Type tmptype,string fiename)
        {
            //使用GetProperties获取指定类型的属性值集合，返回的是PropertyInfo[]类型
            System.Reflection.PropertyInfo info = tmptype.GetProperties()
                .Where(m => m.Name == fiename)
                .FirstOrDefault();
            // Works like GetPropertyValue: it looks up properties, not fields, on a new instance.
            return info.GetValue(Activator.CreateInstance(tmptype), null).ToString();

        }

        #endregion

    }
}
