/*
 * Maps each Chinese character to a single toneless pinyin reading. The readings are loaded once
 * from an embedded resource into a static dictionary. A ChineseChar instance exposes its
 * character's reading as a list of zero or one items.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;

namespace Util.Common.ChineseToPinyin.ChineseToPinyin
{
    /// <summary>
    /// 汉字，读音取自嵌入资源 pinyin.txt（每行一个读音，后接该读音的汉字）
    /// </summary>
    public class ChineseChar
    {
        /// <summary>
        /// This runs on the type's first use. If the resource is absent, GetManifestResourceStream
        /// returns null and the StreamReader throws, which surfaces as a
        /// TypeInitializationException.
        /// </summary>
        private static readonly Dictionary<char, string> _readings = LoadReadings();

        /// <summary>
        /// 汉字的拼音（无声调，ü 写作 u:），不在数据中的字没有读音
        /// </summary>
        public ReadOnlyCollection<string> Pinyins { get; private set; }

        /// <summary>
        /// 根据汉字创建
        /// </summary>
        public ChineseChar(char ch)
        {
            string reading;
            List<string> pinyins = new List<string>();
            if (_readings.TryGetValue(ch, out reading))
                pinyins.Add(reading);
            Pinyins = pinyins.AsReadOnly();
        }

        private static Dictionary<char, string> LoadReadings()
        {
            Dictionary<char, string> readings = new Dictionary<char, string>();
            using (Stream stream = typeof(ChineseChar).Assembly.GetManifestResourceStream("Util.Common.pinyin.txt"))
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int space = line.IndexOf(' ');
                    // Lines with no space, or starting with one, are skipped.
                    if (space <= 0) continue;
                    // Every character after the first space gets the reading before it; for "zhong
                    // 中钟", both 中 and 钟 map to "zhong". A character on several lines keeps only
                    // the reading from its last line.
                    foreach (char ch in line.Substring(space + 1))
                        readings[ch] = line.Substring(0, space);
                }
            }
            return readings;
        }
    }
}
