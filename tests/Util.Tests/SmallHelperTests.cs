/*
 * Checks small helpers from Util.Common: hex parsing, formatting and byte replacement in
 * ByteHelper, along with its UTF-8 detection. It also covers the non-waiting Locker and per-key
 * rate checks in FrequencyHelper. The MD5Helper hashes are compared against the framework's MD5,
 * including from parallel threads.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Util.Common;
using Xunit;

namespace Util.Tests
{
    public class SmallHelperTests
    {
        [Fact]
        public void HexTextBytesAndUtf8()
        {
            byte[] expected = { 0x00, 0x01, 0x0A, 0xFF };
            Assert.Equal(expected, ByteHelper.GetBytesByHexString("00 01 0A FF"));
            // Spaces are optional, and a 0x prefix before each pair is accepted.
            Assert.Equal(expected, ByteHelper.GetBytesByHexString("0001 0AFF"));
            Assert.Equal(expected, ByteHelper.GetBytesByHexString("0x000x010x0A0xFF"));
            // Output is uppercase pairs separated by single spaces.
            Assert.Equal("00 01 0A FF", ByteHelper.BytesToHexString(expected));
            // Each 0A 0B run becomes AA BB CC, so the result grows by one byte per match; the
            // final lone 0A has no 0B after it and stays.
            Assert.Equal(new byte[] { 1, 0xAA, 0xBB, 0xCC, 2, 0xAA, 0xBB, 0xCC, 0x0A }, ByteHelper.BytesReplace(new byte[] { 1, 0x0A, 0x0B, 2, 0x0A, 0x0B, 0x0A }, "0A 0B", "0xAA0xBB0xCC"));
            Assert.True(ByteHelper.IsUtf8Bytes(Encoding.UTF8.GetBytes("中文 abc")));
            // A lead byte whose continuation byte is missing is rejected.
            Assert.False(ByteHelper.IsUtf8Bytes(new byte[] { 0x61, 0xC3 }));
            // C0 is never a valid UTF-8 lead byte, so this pair is rejected.
            Assert.False(ByteHelper.IsUtf8Bytes(new byte[] { 0xC0, 0xAF }));
            // GBK bytes for the same characters do not pass as UTF-8.
            Assert.False(ByteHelper.IsUtf8Bytes(Encoding.GetEncoding("GBK").GetBytes("中文")));
        }

        [Fact]
        public void LockerDoesNotWait()
        {
            Locker locker = new Locker();
            Assert.False(locker.IsLocked);
            Assert.True(locker.Locked());
            // A second Locked call returns false at once instead of waiting.
            Assert.False(locker.Locked());
            Assert.True(locker.IsLocked);
            locker.UnLock();
            Assert.False(locker.IsLocked);
            // After UnLock, the lock can be taken again.
            Assert.True(locker.Locked());
        }

        [Fact]
        public void FrequencyIsControlledPerAccount()
        {
            string a = Guid.NewGuid().ToString(), b = Guid.NewGuid().ToString();
            Assert.True(FrequencyHelper.IsValid(a, 300));
            // Within 300 ms the same key is refused, while a different key is still accepted.
            Assert.False(FrequencyHelper.IsValid(a, 300));
            Assert.True(FrequencyHelper.IsValid(b, 300));
            Task.Delay(350).Wait();
            // After 350 ms the 300 ms window for a has passed.
            Assert.True(FrequencyHelper.IsValid(a, 300));
            Assert.True(FrequencyHelper.IsValid(b));
            // With the default interval, an immediate repeat is refused.
            Assert.False(FrequencyHelper.IsValid(b));
        }

        private static string Hex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "").ToLower();
        }

        [Fact]
        public void Md5MatchesTheFrameworkAlsoFromManyThreads()
        {
            using (MD5 md5 = MD5.Create())
            {
                // Lengths around 55, 56 and 64 bytes reach MD5's padding boundaries, where the
                // length field stops fitting in the last block.
                foreach (int length in new[] { 0, 3, 55, 56, 63, 64, 65, 1000 })
                {
                    // Builds n−1 letters plus one character of three UTF-8 bytes, so 56 gives 58
                    // bytes, and 0 gives the empty string.
                    string text = new string('a', length - Math.Min(length, 1)) + (length > 0 ? "中" : "");
                    string hex = Hex(md5.ComputeHash(Encoding.UTF8.GetBytes(text)));
                    Assert.Equal(hex, MD5Helper.ToMD5Code(text));
                    // The custom variant is the same hash in uppercase.
                    Assert.Equal(hex.ToUpper(), MD5Helper.ToCustomMD5Code(text));
                    Assert.Equal(Hex(md5.ComputeHash(Encoding.Unicode.GetBytes(text))), MD5Helper.ToMD5Code(text, Encoding.Unicode));
                }
                // The password hash is the MD5 of the lowercase hex MD5 string.
                Assert.Equal(Hex(md5.ComputeHash(Encoding.UTF8.GetBytes(Hex(md5.ComputeHash(Encoding.UTF8.GetBytes("pw")))))), MD5Helper.ToMD5PassWord("pw"));
                Assert.Equal(Convert.ToBase64String(md5.ComputeHash(Encoding.UTF8.GetBytes("b64"))), MD5Helper.ToMD5For64Code("b64"));
                string file = Path.GetTempFileName();
                // 3000 bytes counting 0 to 255 over and over, spanning many blocks.
                File.WriteAllBytes(file, Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray());
                Assert.Equal(Hex(md5.ComputeHash(File.ReadAllBytes(file))), MD5Helper.ToMD5File(file));
            }
            // 400 parallel calls each compare against a private MD5 instance, so any shared state
            // inside MD5Helper would show up as wrong hashes.
            Parallel.For(0, 400, i =>
            {
                using (MD5 md5 = MD5.Create())
                    Assert.Equal(Hex(md5.ComputeHash(Encoding.UTF8.GetBytes("t" + i))), MD5Helper.ToMD5Code("t" + i));
            });
        }
    }
}
