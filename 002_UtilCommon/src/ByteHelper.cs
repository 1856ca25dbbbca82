/*
 * Converts byte arrays to and from spaced hex text, replaces hex-described byte patterns in
 * arrays, and tests for strict UTF-8. BytesReplace parses its patterns with GetBytesByHexString,
 * whose input format BytesToHexString produces.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.CompilerServices;

namespace Util.Common
{
	/// <summary>
	/// 字节帮助类。
	/// </summary>
	public sealed class ByteHelper
	{
		/// <summary>
		/// 根据C#的十六制进制字符串获取一个byte数组。格式必须为<br />
		/// 00 01 0A FF 或者 000001 0AFF 或者0x010x0A0xFF
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static byte[] GetBytesByHexString(string hexString)
		{
			// Stripping prefixes and spaces turns "0x010x0A" or "01 0A" into "010A", which gives
			// {0x01, 0x0A}; an odd trailing digit is dropped by the division, and a non-hex pair
			// makes Convert.ToByte throw.
			string hex = hexString.Replace("0x", "").Replace("0X", "").Replace(" ", "");
			byte[] bytes = new byte[hex.Length / 2];
			for (int i = 0; i < bytes.Length; i++)
				bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
			return bytes;
		}

		/// <summary>
		/// 将字节数组转换为以空格区分的C16进制字符串
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string BytesToHexString(byte[] bytes)
		{
			// BitConverter yields "01-0A-FF", so this returns "01 0A FF".
			return BitConverter.ToString(bytes).Replace("-", " ");
		}

		/// <summary>
		/// 替换字节数组的指定字符串
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static byte[] BytesReplace(byte[] bytes, string oldStr, string newStr)
		{
			byte[] oldBytes = GetBytesByHexString(oldStr);
			byte[] newBytes = GetBytesByHexString(newStr);
			List<byte> result = new List<byte>(bytes.Length);
			int i = 0;
			while (i < bytes.Length)
			{
				int j = 0;
				// Matches are found left to right without overlap, so 01 01 01 with old "01 01"
				// and new "FF" gives FF 01; an empty pattern never matches.
				while (j < oldBytes.Length && i + j < bytes.Length && bytes[i + j] == oldBytes[j])
					j++;
				if (oldBytes.Length > 0 && j == oldBytes.Length)
				{
					result.AddRange(newBytes);
					i += oldBytes.Length;
				}
				else
					result.Add(bytes[i++]);
			}
			return result.ToArray();
		}

		/// <summary>
		/// 是否是UTF8编码
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool IsUtf8Bytes(byte[] buff)
		{
			try
			{
				// Throwing on invalid bytes makes malformed input raise DecoderFallbackException,
				// hence false; an empty array counts as valid.
				new UTF8Encoding(false, true).GetCharCount(buff);
				return true;
			}
			catch (DecoderFallbackException)
			{
				return false;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ByteHelper()
		{
		}
	}
}
