using System.Reflection;

namespace Descriptors
{
	/// <summary>
	/// 构造函数描述：类型选定的构造函数及其参数
	/// </summary>
	internal class ConstructorDescriptor
	{
		/// <summary>
		/// 构造函数
		/// </summary>
		public ConstructorInfo Constructor;

		/// <summary>
		/// 构造参数
		/// </summary>
		public ParameterInfo[] Parameters;

		public ConstructorDescriptor(ConstructorInfo constructor)
		{
			Constructor = constructor;
			Parameters = constructor.GetParameters();
		}
	}
}
