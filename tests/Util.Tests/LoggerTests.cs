/*
 * Checks that Logger writes each entry to a file named after today's date in the given folder,
 * keeps entries from concurrent writers whole, and honours an encoding name.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Util.Common;
using Xunit;

namespace Util.Tests
{
    public class LoggerTests
    {
        private static string DayFile(string folder)
        {
            // Today's local date plus .log, the file name these tests expect.
            return Path.Combine(folder, DateTime.Now.ToString("yyyy-MM-dd") + ".log");
        }

        [Fact]
        public void EntriesFromManyThreadsLandWholeInTheDayFile()
        {
            Assert.True(Logger.IsUseedLogger);
            // The two trailing folders do not exist yet, so the logger must create them.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "not", "yet");
            // Odd entries name the same folder with a trailing dot segment, so both forms must
            // lead to one file; 300 filler characters make torn or interleaved writes easy to
            // spot.
            Parallel.For(0, 200, i => Logger.WriteLine("entry-" + i + "-" + new string('x', 300), "T" + i, i % 2 == 0 ? folder : Path.Combine(folder, ".")));
            string text = File.ReadAllText(DayFile(folder));
            for (int i = 0; i < 200; i++)
                Assert.Contains(" T" + i + Environment.NewLine + "entry-" + i + "-" + new string('x', 300) + Environment.NewLine, text);
        }

        [Fact]
        public void InfoAndLineDifferOnlyByTheNewLineAndEncodingsAreKept()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Logger.WriteInfo("一", null, folder);
            Logger.WriteLine("二", null, folder);
            string[] lines = File.ReadAllLines(DayFile(folder), Encoding.UTF8);
            // The info call puts today's date on the same line as its message, while WriteLine
            // gives the message a line to itself.
            Assert.Equal(3, lines.Length);
            Assert.StartsWith("一" + DateTime.Now.ToString("yyyy-MM-dd"), lines[1]);
            Assert.Equal("二", lines[2]);

            string gbkFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Logger.WriteLine("中文日志", "标题", gbkFolder, "GBK");
            string gbk = File.ReadAllText(DayFile(gbkFolder), Encoding.GetEncoding("GBK"));
            Assert.Contains(" 标题" + Environment.NewLine + "中文日志" + Environment.NewLine, gbk);
            // The file length equals the GBK byte count of its text, so no byte-order mark or
            // bytes from another encoding were written.
            Assert.Equal(Encoding.GetEncoding("GBK").GetByteCount(gbk), new FileInfo(DayFile(gbkFolder)).Length);
        }
    }
}
