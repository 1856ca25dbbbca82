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
			return null;
		}

		/// <summary>
		/// 将字节数组转换为以空格区分的C16进制字符串
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string BytesToHexString(byte[] bytes)
		{
			return null;
		}

		/// <summary>
		/// 替换字节数组的指定字符串
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static byte[] BytesReplace(byte[] bytes, string oldStr, string newStr)
		{
			return null;
		}

		/// <summary>
		/// 是否是UTF8编码
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool IsUtf8Bytes(byte[] buff)
		{
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ByteHelper()
		{
		}
	}
}
