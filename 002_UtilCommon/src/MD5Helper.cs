/*
 * Computes MD5 digests of strings or files and formats them as lowercase hex, uppercase hex or
 * Base64. ComputeHash resets the shared chaining words, pads the input and reads it as 32-bit
 * words, runs the 64-step compression over each 64-byte block, and writes the four words back out
 * as 16 bytes. The public methods differ only in how they get the input bytes and how they format
 * the digest.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.CompilerServices;

namespace Util.Common
{
    ///<summary>
    ///计算消息摘要的类(md5加密类)   Message Digest  
    ///<summary>
    public sealed class MD5Helper
    {
        /// <summary>
        /// These four words are static, so every hash call shares them; ComputeHash holds syncRoot
        /// for a whole computation, so calls from several threads at once each get their own result.
        /// </summary>
        private static uint stateA;

        private static uint stateB;

        private static uint stateC;

        private static uint stateD;

        private static readonly object syncRoot = new object();

        /// <summary>
        /// Rotation amounts, four per round: step i of round r uses shifts[r * 4 + i % 4].
        /// </summary>
        private static readonly int[] shifts = { 7, 12, 17, 22, 5, 9, 14, 20, 4, 11, 16, 23, 6, 10, 15, 21 };

        /// <summary>
        /// Per-step additive constants: entry i - 1 is the integer part of |sin(i)| times 2^32, for
        /// i from 1 to 64.
        /// </summary>
        private static readonly uint[] sines = Enumerable.Range(1, 64).Select(i => (uint)Math.Floor(Math.Abs(Math.Sin(i)) * 4294967296.0)).ToArray();

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static uint F(uint x, uint y, uint z)
        {
            return (x & y) | (~x & z);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static uint G(uint x, uint y, uint z)
        {
            return (x & z) | (y & ~z);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static uint H(uint x, uint y, uint z)
        {
            return x ^ y ^ z;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static uint I(uint x, uint y, uint z)
        {
            return y ^ (x | ~z);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void FF(ref uint a, uint b, uint c, uint d, uint x, int s, uint t)
        {
            a += F(b, c, d) + x + t;
            // Rotates left by s, then adds b; uint arithmetic wraps modulo 2^32. GG, HH and II use
            // the same step shape and differ only in the mixing function.
            a = ((a << s) | (a >> (32 - s))) + b;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void GG(ref uint a, uint b, uint c, uint d, uint x, int s, uint t)
        {
            a += G(b, c, d) + x + t;
            a = ((a << s) | (a >> (32 - s))) + b;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void HH(ref uint a, uint b, uint c, uint d, uint x, int s, uint t)
        {
            a += H(b, c, d) + x + t;
            a = ((a << s) | (a >> (32 - s))) + b;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void II(ref uint a, uint b, uint c, uint d, uint x, int s, uint t)
        {
            a += I(b, c, d) + x + t;
            a = ((a << s) | (a >> (32 - s))) + b;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InitializeState()
        {
            stateA = 0x67452301;
            stateB = 0xefcdab89;
            stateC = 0x98badcfe;
            stateD = 0x10325476;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static uint[] AppendPadding(byte[] input)
        {
            // Leaves room for the data, the 0x80 marker byte and an 8-byte length, rounded up to
            // whole 64-byte blocks: 55 bytes fit in one block, 56 bytes need two, and empty input
            // still gets one.
            int blockCount = (input.Length + 8) / 64 + 1;
            byte[] padded = new byte[blockCount * 64];
            Buffer.BlockCopy(input, 0, padded, 0, input.Length);
            padded[input.Length] = 0x80;
            // The length is stored in bits, not bytes, in the final 8 bytes of the last block; a
            // 3-byte input stores 24.
            byte[] length = BitConverter.GetBytes((ulong)input.Length * 8);
            Buffer.BlockCopy(length, 0, padded, padded.Length - 8, 8);
            uint[] blocks = new uint[blockCount * 16];
            for (int i = 0; i < blocks.Length; i++)
                blocks[i] = BitConverter.ToUInt32(padded, i * 4);
            return blocks;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static uint[] Transform(uint[] blocks)
        {
            for (int offset = 0; offset < blocks.Length; offset += 16)
            {
                // Works on copies so that the chaining words are added to only after all 64 steps
                // of this block.
                uint a = stateA, b = stateB, c = stateC, d = stateD;
                for (int i = 0; i < 64; i++)
                {
                    int round = i / 16;
                    // Order of message words per round: round 0 takes them in order, round 1 steps
                    // by 5 from 1, round 2 by 3 from 5, round 3 by 7 from 0; for example step 17
                    // reads word (5*17+1) % 16 = 6.
                    int k = round == 0 ? i : round == 1 ? (5 * i + 1) % 16 : round == 2 ? (3 * i + 5) % 16 : (7 * i) % 16;
                    int s = shifts[round * 4 + i % 4];
                    if (round == 0) FF(ref a, b, c, d, blocks[offset + k], s, sines[i]);
                    else if (round == 1) GG(ref a, b, c, d, blocks[offset + k], s, sines[i]);
                    else if (round == 2) HH(ref a, b, c, d, blocks[offset + k], s, sines[i]);
                    else II(ref a, b, c, d, blocks[offset + k], s, sines[i]);
                    // Rotates the roles after each step: the new a is the old d, and the a just
                    // updated becomes b.
                    uint temp = d;
                    d = c;
                    c = b;
                    b = a;
                    a = temp;
                }
                // Feed-forward: adds this block's result into the running state that the next
                // block starts from.
                stateA += a;
                stateB += b;
                stateC += c;
                stateD += d;
            }
            return new uint[] { stateA, stateB, stateC, stateD };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static byte[] ComputeHash(byte[] input)
        {
            uint[] state;
            lock (syncRoot)
            {
                // InitializeState must run before Transform, because Transform continues from
                // whatever chaining words it finds.
                InitializeState();
                state = Transform(AppendPadding(input));
            }
            byte[] digest = new byte[16];
            // Each state word is written low byte first, A through D, giving the 16-byte digest.
            for (int i = 0; i < 4; i++)
                Buffer.BlockCopy(BitConverter.GetBytes(state[i]), 0, digest, i * 4, 4);
            return digest;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ToHexString(byte[] array, bool uppercase)
        {
            StringBuilder hex = new StringBuilder(array.Length * 2);
            foreach (byte b in array)
                hex.Append(b.ToString(uppercase ? "X2" : "x2"));
            return hex.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ToCustomMD5Code(string str)
        {
            return ToHexString(ComputeHash(Encoding.UTF8.GetBytes(str)), true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ToMD5Code(string str)
        {
            return ToMD5Code(str, Encoding.UTF8);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ToMD5Code(string str, Encoding encoding)
        {
            return ToHexString(ComputeHash(encoding.GetBytes(str)), false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ToMD5PassWord(string str)
        {
            // Two rounds: the 32-character lowercase hex of the first digest is itself hashed as
            // UTF-8 text.
            return ToMD5Code(ToMD5Code(str));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ToMD5For64Code(string hashText)
        {
            // The 16-byte digest in Base64 is always 24 characters ending in ==.
            return Convert.ToBase64String(ComputeHash(Encoding.UTF8.GetBytes(hashText)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ToMD5File(string fileName)
        {
            // The whole file is read into memory before hashing.
            return ToHexString(ComputeHash(File.ReadAllBytes(fileName)), false);
        }

}
}
