// 替身（stand-in）：原程序在此解出被隐藏的字符串，此处不解码任何内容。
// GetString 一律返回 null，因此 FrequencyHelper 不读取任何设置，保持默认间隔。
namespace Bootstrap2
{
	/// <summary>
	/// 隐藏字符串的替身，不解码，始终返回 null。
	/// </summary>
	internal static class RuntimeStartup
	{
		/// <summary>
		/// 获取隐藏字符串（替身：返回 null）
		/// </summary>
		internal static string GetString(int index)
		{
			return null;
		}
	}
}
