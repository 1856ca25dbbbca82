/*
 * Generates C# source for flat DTO classes that mirror the readable public properties of a type
 * and of every class it reaches in the same assembly. ResolveType must run first: it records each
 * type under a unique DTO name and follows property types through arrays and generic arguments.
 * ToString then writes one class per recorded type, using GetTypeName so that references to
 * recorded types become their DTO names while other types keep their full names. GetDtoName looks
 * up a single recorded name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Runtime.CompilerServices;

namespace Util.Common
{
	/// <summary>
	/// Dto类建造者，表示一个类的Dto类，只保留公共属性的类，用于在webapi序列化时用于解决循环依赖问题
	/// </summary>
	public class DtoBuilder
	{
		/// <summary>
		/// Counts the distinct types seen under each short name, so duplicate DTO names can be
		/// numbered.
		/// </summary>
		private Dictionary<string, int> _nameCounts;

		private Dictionary<Type, TypeMapping> _typeMappings;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public DtoBuilder()
		{
			_nameCounts = new Dictionary<string, int>();
			_typeMappings = new Dictionary<Type, TypeMapping>();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ResolveNested(Type type, Type ownerType)
		{
			// Arrays and generics are unwrapped so that List<Order> or Order[] still reaches
			// Order; only classes from the owner's assembly, excluding string, are resolved, and
			// framework types are left as they are.
			if (type.IsArray)
				ResolveNested(type.GetElementType(), ownerType);
			else if (type.IsGenericType)
				foreach (Type argument in type.GetGenericArguments())
					ResolveNested(argument, ownerType);
			else if (type.IsClass && type != typeof(string) && type.Assembly == ownerType.Assembly)
				ResolveType(type);
		}

		/// <summary>
		/// 解析类型，并临时保存
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ResolveType(Type type)
		{
			// Registering a type before walking its properties stops the recursion on cycles, such
			// as A referencing B and B referencing A.
			if (_typeMappings.ContainsKey(type))
				return;
			int count;
			_nameCounts.TryGetValue(type.Name, out count);
			_nameCounts[type.Name] = count + 1;
			// The first Order type becomes OrderDto; a different type also named Order becomes
			// Order1Dto.
			_typeMappings[type] = new TypeMapping { SourceName = type.FullName, TargetName = type.Name + (count > 0 ? count.ToString() : "") + "Dto" };
			foreach (PropertyInfo property in GetProperties(type))
				ResolveNested(property.PropertyType, type);
		}

		/// <summary>
		/// 获取类型的公共可读实例属性（不含索引器）
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static IEnumerable<PropertyInfo> GetProperties(Type type)
		{
			return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0);
		}

		/// <summary>
		/// 获取类型在Dto代码中的类型名
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private string GetTypeName(Type type)
		{
			TypeMapping mapping;
			if (_typeMappings.TryGetValue(type, out mapping))
				return mapping.TargetName;
			if (type.IsArray)
				return GetTypeName(type.GetElementType()) + "[]";
			if (type.IsGenericType)
			{
				string name = type.GetGenericTypeDefinition().FullName;
				// Drops the arity suffix and turns nested '+' into '.', so List<Order> with Order
				// recorded becomes System.Collections.Generic.List<OrderDto>.
				return name.Substring(0, name.IndexOf('`')).Replace('+', '.') + "<" + string.Join(", ", type.GetGenericArguments().Select(GetTypeName)) + ">";
			}
			return type.FullName.Replace('+', '.');
		}

		/// <summary>
		/// 获取Dto类名
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetDtoName(Type type)
		{
			TypeMapping mapping;
			// Returns null for any type not yet recorded.
			return _typeMappings.TryGetValue(type, out mapping) ? mapping.TargetName : null;
		}

		/// <summary>
		/// 获取Dto类代码
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string ToString()
		{
			StringBuilder code = new StringBuilder();
			foreach (KeyValuePair<Type, TypeMapping> item in _typeMappings)
			{
				code.AppendLine("/// <summary>");
				code.AppendLine("/// " + item.Value.SourceName);
				code.AppendLine("/// </summary>");
				code.AppendLine("public class " + item.Value.TargetName);
				code.AppendLine("{");
				foreach (PropertyInfo property in GetProperties(item.Key))
					code.AppendLine("\tpublic " + GetTypeName(property.PropertyType) + " " + property.Name + " { get; set; }");
				code.AppendLine("}");
			}
			return code.ToString();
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
					return _sourceName;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					_sourceName = value;
				}
			}

			public string TargetName
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return _targetName;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					_targetName = value;
				}
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public TypeMapping()
			{
			}
		}
	}
}
