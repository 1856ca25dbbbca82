using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Util.Common
{
	/// <summary>
	/// Dto类建造者，表示一个类的Dto类，只保留公共属性的类，用于在webapi序列化时用于解决循环依赖问题
	/// </summary>
	public class DtoBuilder
	{
		private Dictionary<string, int> _nameCounts;

		private Dictionary<Type, TypeMapping> _typeMappings;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public DtoBuilder()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ResolveNested(Type type, Type ownerType)
		{
		}

		/// <summary>
		/// 解析类型，并临时保存
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ResolveType(Type type)
		{
		}

		/// <summary>
		/// 获取Dto类名
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetDtoName(Type type)
		{
			return null;
		}

		/// <summary>
		/// 获取Dto类代码
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string ToString()
		{
			return null;
		}

		private class TypeMapping
		{
			private string _sourceName;

			private string _targetName;

			public string SourceName
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return null;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
				}
			}

			public string TargetName
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return null;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
				}
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public TypeMapping()
			{
			}
		}
	}
}
