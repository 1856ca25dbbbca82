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
        /// These four words are static, so every hash call shares them; one computation must finish
        /// before another uses them.
        /// </summary>
        private static uint stateA;

        private static uint stateB;

        private static uint stateC;

        private static uint stateD;

        /// <summary>
        /// All arithmetic here is on uint, and C# is unchecked by default, so sums wrap modulo 2^32
        /// as MD5 requires.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static uint F(uint x, uint y, uint z)
        {

            return 0u;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static uint G(uint x, uint y, uint z)
        {

            return 0u;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static uint H(uint x, uint y, uint z)
        {

            return 0u;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static uint I(uint x, uint y, uint z)
        {

            return 0u;
        }

        /// <summary>
        /// FF, GG, HH and II are the four MD5 round steps; only a is passed by ref, so each step
        /// changes just that word.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void FF(ref uint a, uint b, uint c, uint d, uint x, int s, uint t)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void GG(ref uint a, uint b, uint c, uint d, uint x, int s, uint t)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void HH(ref uint a, uint b, uint c, uint d, uint x, int s, uint t)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void II(ref uint a, uint b, uint c, uint d, uint x, int s, uint t)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InitializeState()
        {
        }

        /// <summary>
        /// MD5 pads to 56 bytes mod 64 and then appends the 64-bit length. A 3-byte input becomes
        /// one 64-byte block, or 16 uints; a 56-byte input needs 128 bytes, because the length no
        /// longer fits.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static uint[] AppendPadding(byte[] input)
        {

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static uint[] Transform(uint[] blocks)
        {

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static byte[] ComputeHash(byte[] input)
        {

            return null;
        }

        /// <summary>
        /// A 16-byte digest gives 32 hex characters. The uppercase flag changes the text, so stored
        /// digests compare equal only when written in the same case.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ToHexString(byte[] array, bool uppercase)
        {

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ToCustomMD5Code(string str)
        {

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ToMD5Code(string str)
        {

            return null;
        }

        /// <summary>
        /// The same text hashes differently under different encodings once it holds non-ASCII
        /// characters, so writer and checker must agree on the encoding.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ToMD5Code(string str, Encoding encoding)
        {

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ToMD5PassWord(string str)
        {

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ToMD5For64Code(string hashText)
        {

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ToMD5File(string fileName)
        {

            return null;
        }

}
}
