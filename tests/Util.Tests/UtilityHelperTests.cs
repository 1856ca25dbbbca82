/*
 * Tests for UtilityHelper: order ids, date arithmetic, loading and running plugin assemblies,
 * random numbers, enums, JSON and mapping, log text, colours, content types and ports. The plugin
 * test does the most. It compiles PluginSource with LocalServer.Compile and stores the DLL as
 * encrypted hex in a PostgreSQL table. It then points HttpRuntime.Cache["DbFilePath"] at that
 * connection and expects UtilityHelper to fetch, write and run the DLL. That test needs the
 * PgConnection app setting and a reachable database. Several date tests read the clock, so their
 * expected values are built relative to DateTime.Now.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Web;
using Npgsql;
using Util.Common;
using Xunit;

namespace Util.Tests
{
    public class UtilityHelperTests
    {
        /// <summary>
        /// The values are not contiguous (1 and 4), so the enum helpers are checked against the
        /// declared names and values, not positions.
        /// </summary>
        public enum Tint { Red = 1, Blue = 4 }

        /// <summary>
        /// Source and Target share Id and Name, and each has one property the other lacks, so
        /// mapping can be checked for copying only the names that match.
        /// </summary>
        public class Source { public int Id { get; set; } public string Name { get; set; } public string Extra { get; set; } }

        public class Target { public int Id { get; set; } public string Name { get; set; } public string Note { get; set; } }

        /// <summary>
        /// The initial values are what GetPropertyValue and GetFieldValue are expected to read back
        /// from the type alone.
        /// </summary>
        public class Sample { public string Title { get; set; } = "t1"; public int Size { get; set; } = 7; }

        private const string PluginSource = @"
[assembly: System.Reflection.AssemblyVersion(""1.2.3.4"")]
[assembly: System.Reflection.AssemblyProduct(""PluginProduct"")]
[assembly: System.Reflection.AssemblyCopyright(""(c) Plugin"")]
namespace Plugin
{
    public class Calc
    {
        public string Run(string json)
        {
            var o = Newtonsoft.Json.Linq.JObject.Parse(json);
            return ((int)o[""a""] + (int)o[""b""]).ToString();
        }
    }
}";

        [Fact]
        public void OrderIdsAreUniqueAndIncreasingOnTwoThreads()
        {
            // Ids from both threads go into a thread-safe bag so that uniqueness can be checked
            // across threads afterwards.
            ConcurrentBag<long> all = new ConcurrentBag<long>();
            Parallel.For(0, 2, _ =>
            {
                // last is per thread, so ids must strictly increase within each thread; no order
                // across threads is required.
                long last = 0;
                for (int i = 0; i < 20000; i++)
                {
                    long id = UtilityHelper.GetOrderID();
                    Assert.True(id > last);
                    last = id;
                    all.Add(id);
                }
            });
            // 2 threads × 20000 calls = 40000; any duplicate would lower the distinct count.
            Assert.Equal(40000, all.Distinct().Count());
        }

        [Fact]
        public void DateDifferencesInSecondsMinutesAndHours()
        {
            // The text keeps whole seconds only, so the elapsed time can run a few seconds over
            // 5400 from the dropped fraction and the test's own runtime.
            string time = DateTime.Now.AddMinutes(-90).ToString("yyyy-MM-dd HH:mm:ss");
            Assert.InRange(UtilityHelper.StrDateDiffSeconds(time), 5400, 5405);
            // 90 minutes is 90 whole minutes but only 1 whole hour, since the part hour is
            // dropped.
            Assert.Equal(90, UtilityHelper.StrDateDiffMinutes(time));
            Assert.Equal(1, UtilityHelper.StrDateDiffHours(time));
            // A time eight days back is expected to give 0 rather than its elapsed seconds.
            Assert.Equal(0, UtilityHelper.StrDateDiffSeconds(DateTime.Now.AddDays(-8).ToString("yyyy-MM-dd HH:mm:ss")));
        }

        [Fact]
        public void DllKeptInTheDatabaseIsWrittenAndRun()
        {
            // A unique temp name keeps repeated runs from colliding on an existing file; the
            // Newtonsoft location is the reference Calc.Run needs.
            string dll = LocalServer.Compile(PluginSource, Path.Combine(Path.GetTempPath(), "HexPlugin" + Guid.NewGuid().ToString("N") + ".dll"), typeof(Newtonsoft.Json.JsonConvert).Assembly.Location);
            // BitConverter.ToString puts dashes between bytes, so removing them leaves plain
            // uppercase hex.
            string hex = BitConverter.ToString(File.ReadAllBytes(dll)).Replace("-", "");
            string conn = ConfigurationManager.AppSettings["PgConnection"];
            // The row for SystemHex is deleted before the insert, so each run leaves exactly one
            // row for that key, and the table is created on first use.
            using (NpgsqlConnection connection = new NpgsqlConnection(conn))
            using (NpgsqlCommand command = new NpgsqlCommand("CREATE TABLE IF NOT EXISTS bcp_dict (dictid text, dictname text, dictvalue text); DELETE FROM bcp_dict WHERE dictid = 'SystemHex';"
                + "INSERT INTO bcp_dict VALUES ('SystemHex', 'CustomAssembly.dll', @value)", connection))
            {
                command.Parameters.AddWithValue("value", Encrypter.DesEncrypt(hex, "DES_KEY1"));
                connection.Open();
                command.ExecuteNonQuery();
            }
            // The cache entry tells UtilityHelper which database to read: a Dict serialised to XML
            // whose DictValue holds the connection string.
            HttpRuntime.Cache["DbFilePath"] = XmlHelper.SerialiazeText(new Dict { DictId = "db", DictValue = conn }, typeof(Dict));

            // The path must be the cache path for the stored name and its bytes must equal the
            // compiled DLL, so the encrypted hex has to round-trip exactly.
            string path = UtilityHelper.GetAssemblyForHexdll("CustomAssembly.dll");
            Assert.Equal(CachePathHelper.GetCachePath("CustomAssembly.dll"), path);
            Assert.Equal(File.ReadAllBytes(dll), File.ReadAllBytes(path));
            // Namespace, class and method are given separately; 2 + 3 gives "5".
            Assert.Equal("5", UtilityHelper.ExecAssemblyMethodByHexdll("Plugin", "Calc", "Run", "{\"a\":2,\"b\":3}"));

            // ExecAssemblyMethod is given only a file name, so the DLL is copied into the
            // application base directory, overwriting any copy from an earlier run.
            File.Copy(dll, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FilePlugin.dll"), true);
            Assert.Equal("9", UtilityHelper.ExecAssemblyMethod("FilePlugin.dll", "Plugin.Calc", "Run", "{\"a\":4,\"b\":5}"));
            // A type that does not exist gives null rather than an exception.
            Assert.Null(UtilityHelper.ExecAssemblyMethod("FilePlugin.dll", "Plugin.Missing", "Run", "{}"));
            Assert.Equal("1.2.3.4", UtilityHelper.GetAssemblyVersion(dll));
            // With a count of 2 only the first two version fields are returned.
            Assert.Equal("1.2", UtilityHelper.GetAssemblyVersion(dll, 2));
            Assert.Equal("PluginProduct", UtilityHelper.GetAssemblyProductName(dll));
            Assert.Equal("(c) Plugin", UtilityHelper.GetAssemblyCopyright(dll));
        }

        [Fact]
        public void RandomNumbersAreDistinct()
        {
            for (int i = 0; i < 60; i++)
            {
                // Each call runs on a task with a 5-second wait, so a call that never returns
                // fails the test instead of hanging it.
                Task<List<int>> call = Task.Run(() => UtilityHelper.CreateRandomNumbers(5));
                Assert.True(call.Wait(5000), "CreateRandomNumbers did not return");
                // For an argument of 5 the list must have no repeats, hold 2 to 6 numbers, and
                // keep each number within 0 to 5.
                Assert.Equal(call.Result.Count, call.Result.Distinct().Count());
                Assert.InRange(call.Result.Count, 2, 6);
                Assert.All(call.Result, n => Assert.InRange(n, 0, 5));
            }
        }

        [Fact]
        public void EnumsSerializationGuidsAndMapping()
        {
            Assert.Equal(new[] { "Red", "Blue" }, UtilityHelper.GetEnumNames<Tint>());
            Assert.Equal(new[] { Tint.Red, Tint.Blue }, UtilityHelper.GetEnumValues<Tint>().ToArray());
            string json = UtilityHelper.SerializeText(new Source { Id = 3, Name = "n" });
            Assert.Equal("n", UtilityHelper.DeserializeText<Source>(json).Name);
            // 32 lowercase hex digits, with no hyphens or braces.
            Assert.Matches("^[0-9a-f]{32}$", UtilityHelper.GetGuid());
            Assert.NotEqual(UtilityHelper.GetGuidForLong(), UtilityHelper.GetGuidForLong());
            Target target = UtilityHelper.MapTo<Target>(new Source { Id = 5, Name = "m", Extra = "x" });
            Assert.Equal(5, target.Id);
            Assert.Equal("m", target.Name);
            // Note has no counterpart in Source and stays null; Extra is ignored.
            Assert.Null(target.Note);
            // A null source still yields a new Target, not null.
            Assert.NotNull(UtilityHelper.MapTo<Target>(null));
            Assert.Equal("t1", UtilityHelper.GetPropertyValue(typeof(Sample), "Title"));
            // Size is an int, yet its value comes back as the string 7.
            Assert.Equal("7", UtilityHelper.GetFieldValue(typeof(Sample), "Size"));
        }

        [Fact]
        public void LogTextColorsAndContentTypes()
        {
            string error;
            // The exception is thrown and caught so that it carries a real stack trace when
            // formatted.
            try { throw new InvalidOperationException("boom"); }
            catch (Exception ex) { error = UtilityHelper.GetErrorLogInfo(ex, "arg0", 42); }
            Assert.Contains("【异常类型】 InvalidOperationException", error);
            Assert.Contains("【异常信息】 boom", error);
            // 42 is the second extra argument and appears under the heading numbered 1, so the
            // numbering of extra values starts at 0.
            Assert.Contains("【其它1】 42", error);
            string http = UtilityHelper.GetHttpLogInfo("REQ", "RESP");
            Assert.True(http.IndexOf("REQ") < http.IndexOf("RESP"));
            // The #RRGGBB hex pairs give red 255, green 0 and blue 16.
            Assert.Equal(Color.FromArgb(255, 0, 16), UtilityHelper.ToColor("#FF0010"));
            Assert.True(UtilityHelper.CheckColorValue("#FF0010"));
            Assert.False(UtilityHelper.CheckColorValue("red"));
            Assert.Equal("image/png", UtilityHelper.GetContentTypeByExtname("png"));
            Assert.Equal("application/json", UtilityHelper.GetContentTypeByExtname("json"));
            // The extension is passed without a dot; unknown ones fall back to
            // application/octet-stream.
            Assert.Equal("application/octet-stream", UtilityHelper.GetContentTypeByExtname("unknown"));
        }

        [Fact]
        public void DateAndTimeCalls()
        {
            Assert.Equal(new DateTime(2010, 9, 13, 10, 7, 46), UtilityHelper.GetStandardDateTime("2010-09-13 10:07:46"));
            Assert.Equal(DateTime.MinValue, UtilityHelper.GetStandardDateTime(""));
            Assert.Matches(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}$", UtilityHelper.GetStandardTimeStamp());
            // The string holds a four-digit year, then two digits each for month, day, hour,
            // minute and second, then four fractional digits, 18 digits in all.
            Assert.Equal("202103040506070000", UtilityHelper.GetFullDateTime(new DateTime(2021, 3, 4, 5, 6, 7)));
            Assert.Equal("2021-03-04", UtilityHelper.GetInvariantDateTime("2021-03-04", "yyyy-MM-dd"));
            // Text that cannot be parsed is returned unchanged.
            Assert.Equal("bad", UtilityHelper.GetInvariantDateTime("bad"));
            Assert.True(UtilityHelper.IsTime("235959"));
            // Hour 24 is rejected.
            Assert.False(UtilityHelper.IsTime("245959"));
            Assert.True(UtilityHelper.IsDateString("2021-03-04"));
            Assert.False(UtilityHelper.IsDateString(" "));
            Assert.StartsWith("new Date(\"", UtilityHelper.GetJsDateTimeString());
            // The JavaScript Date text form, with weekday and GMT offset, is expected to give the
            // clock time written in it.
            Assert.Equal(new DateTime(2011, 5, 13, 10, 51, 4), UtilityHelper.GetDateTime("Fri May 13 2011 10:51:04 GMT+0800"));
            // Milliseconds since the Unix epoch: one day is 86 400 000.
            Assert.Equal(86400000L, UtilityHelper.ConvertDateTime(new DateTime(1970, 1, 2)));
            Assert.Equal(new DateTime(1970, 1, 1), UtilityHelper.GetUnixTime());
            DateTime moment = new DateTime(2021, 3, 4, 5, 6, 7, 89);
            // The round trip keeps the 89 milliseconds, so neither conversion may truncate to
            // whole seconds.
            Assert.Equal(moment, UtilityHelper.ConvertUnixTime(UtilityHelper.ConvertDateTime(moment)));
            Assert.Equal(new DateTime(1900, 7, 1, 13, 0, 2), UtilityHelper.GetDefaultTime());
            // Whole months ignoring the day: 2 years × 12 + (1 − 11) = 14, not 13, even though the
            // later day of the month is smaller.
            Assert.Equal(14, UtilityHelper.GetMonthsBySubtract(new DateTime(2020, 11, 5), new DateTime(2022, 1, 1)));
            Assert.Equal("2021-03-04", UtilityHelper.FormatDate(new DateTime(2021, 3, 4)));
            // A year or two months stepped forward from a month end can leave a day or more over (a
            // year back from 29 February gives (1, 0, 1)), so those two cases check years and months.
            Assert.Equal(Tuple.Create(0, 0, 10), UtilityHelper.GetTotalYearsMonthsDays(DateTime.Now.AddDays(-10).AddMinutes(-1)));
            // The extra minute keeps the span just past the whole-year mark, despite the time the
            // test itself takes.
            Tuple<int, int, int> yearBack = UtilityHelper.GetTotalYearsMonthsDays(DateTime.Now.AddYears(-1).AddMinutes(-1));
            Assert.Equal(Tuple.Create(1, 0), Tuple.Create(yearBack.Item1, yearBack.Item2));
            Tuple<int, int, int> monthsBack = UtilityHelper.GetTotalYearsMonthsDays(DateTime.Now.AddMonths(-2).AddMinutes(-1));
            Assert.Equal(Tuple.Create(0, 2), Tuple.Create(monthsBack.Item1, monthsBack.Item2));
            // A leap year has 366 days; the month overload gives 28 for February of a common year
            // and 30 for April.
            Assert.Equal(366, UtilityHelper.GetTotalDays(2024));
            Assert.Equal(28, UtilityHelper.GetTotalDays(2023, 2));
            Assert.Equal(30, UtilityHelper.GetTotalDays(2023, 4));
            Assert.Equal(25, UtilityHelper.GetPercent(1, 4));
            // Sizes are shown in KB: 1536 / 1024 = 1.5 and 512 gives 0.5. A single byte comes out
            // as 0 KB, while zero gives the bare string 0.
            Assert.Equal("1.5 KB", UtilityHelper.FormatBytesStr(1536));
            Assert.Equal("0.5 KB", UtilityHelper.FormatBytesStr(512));
            Assert.Equal("0 KB", UtilityHelper.FormatBytesStr(1));
            Assert.Equal("0", UtilityHelper.FormatBytesStr(0));
            Assert.True(UtilityHelper.GetProcessMemorySize() > 0);
        }

        [Fact]
        public void UsedPortsShowAnOpenListener()
        {
            // Port 0 lets the OS pick a free port, and the real port is read back from
            // LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                Assert.Contains(((IPEndPoint)listener.LocalEndpoint).Port, UtilityHelper.GetUsedPorts());
            }
            finally
            {
                // Stopping in finally frees the port even when the assertion fails.
                listener.Stop();
            }
        }
    }
}
