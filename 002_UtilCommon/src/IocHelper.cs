/*
 * Keeps a static, lock-guarded map from service type to a ServiceEntry that holds either a factory
 * delegate or a chosen constructor, and builds instances by reflection. Resolve uses a registered
 * factory when there is one. Otherwise it takes the registered constructor, or the public
 * constructor with the most parameters, and fills each argument from the caller's objects or by
 * resolving that parameter type the same way. Registering again replaces a type's entry outright.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Registrations;

namespace Registrations
{
	internal class ServiceEntry
	{
		/// <summary>
		/// Null when Register&lt;InModel, OutModel&gt; found no matching constructor; Resolve then
		/// falls back to the greediest constructor.
		/// </summary>
		public Descriptors.ConstructorDescriptor Descriptor;

		public object Instance;

		/// <summary>
		/// Holds a Func&lt;object&gt;, which Resolve casts back before calling it.
		/// </summary>
		public object Factory;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ServiceEntry()
		{
		}
	}
}

namespace Util.Common
{
	/// <summary>
	/// IOC帮助类，存储服务类型的构造默认参数实例，如大量使用某一类型，可使用此类。如服务实现类除了数据上下文参数外的参数均可以注册后使用。
	/// </summary>
	public sealed class IocHelper
	{
		private static Dictionary<Type, ServiceEntry> _registrations;

		private static readonly object _syncRoot;

		/// <summary>
		/// 注册类型构造函数除了上下文外的默认参数对象
		/// </summary>
		/// <typeparam name="InModel">输入模型类型-如数据访问层数据<br />
		/// 注：ORM框架一般情况下为数据上下文类型<br />
		/// 服务类型构造函数中已经注入ORM上下文，为避免实例自动创建，此处需该类参数类型进行注册，否则在后续构建类型实例时将忽略指定的构造参数实例
		/// </typeparam>
		/// <typeparam name="OutModel">输出模型类型-如服务实现类</typeparam>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void Register<InModel, OutModel>()
		{
			// Picks the first public constructor with a parameter that an InModel can be passed
			// to.
			ConstructorInfo constructor = typeof(OutModel).GetConstructors().FirstOrDefault(c => c.GetParameters().Any(p => p.ParameterType.IsAssignableFrom(typeof(InModel))));
			lock (_syncRoot)
			{
				_registrations[typeof(OutModel)] = new ServiceEntry { Descriptor = constructor == null ? null : new Descriptors.ConstructorDescriptor(constructor) };
			}
		}

		/// <summary>
		/// 注册类型构造函数
		/// </summary>
		/// <typeparam name="OutModel">输出模型类型-如服务实现类</typeparam>
		/// <param name="func">构造函数回调-如ISql orm = DbFactory.Sql</param>
		/// <param name="isSingleton">是否是单例</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void Register<OutModel>(Func<OutModel> func, bool isSingleton = false)
		{
			ServiceEntry entry = new ServiceEntry();
			if (isSingleton)
				entry.Factory = new Func<object>(() => entry.Instance ?? (entry.Instance = func()));
			else
				entry.Factory = new Func<object>(() => func());
			lock (_syncRoot)
			{
				_registrations[typeof(OutModel)] = entry;
			}
		}

		/// <summary>
		/// 是否已注册
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool IsRegister<OutModel>()
		{
			lock (_syncRoot)
			{
				return _registrations.ContainsKey(typeof(OutModel));
			}
		}

		/// <summary>
		/// 解析构造函数，将实例化构造参数类型后调用构造函数传入参数
		/// </summary>
		/// <param name="prameters">指定的构造参数，将忽略已注册的构造参数</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static OutModel Resolve<OutModel>(params object[] prameters)
		{
			return (OutModel)Resolve(typeof(OutModel), prameters ?? new object[0]);
		}

		/// <summary>
		/// 解析类型：优先用注册的工厂或构造函数，未注册时取参数最多的公共构造函数
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static object Resolve(Type type, object[] prameters)
		{
			ServiceEntry entry;
			lock (_syncRoot)
			{
				_registrations.TryGetValue(type, out entry);
			}
			// A factory ignores any objects passed to Resolve.
			if (entry != null && entry.Factory != null)
				return ((Func<object>)entry.Factory)();
			// 未注册构造函数的类型取参数最多的公共构造函数
			Descriptors.ConstructorDescriptor descriptor = entry != null ? entry.Descriptor : null;
			// Without public constructors, as for an unregistered interface,
			// Activator.CreateInstance is tried instead and throws for types it cannot create.
			ConstructorInfo greediest = descriptor == null ? type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault() : null;
			if (descriptor == null && greediest == null)
				return Activator.CreateInstance(type);
			descriptor = descriptor ?? new Descriptors.ConstructorDescriptor(greediest);
			object[] args = new object[descriptor.Parameters.Length];
			for (int i = 0; i < args.Length; i++)
			{
				Type parameterType = descriptor.Parameters[i].ParameterType;
				// 指定的参数优先，其次是已注册的类型，否则新建参数类型的实例（同样解析其构造函数）
				args[i] = prameters.FirstOrDefault(p => parameterType.IsInstanceOfType(p)) ?? Resolve(parameterType, prameters);
			}
			return descriptor.Constructor.Invoke(args);
		}

		/// <summary>
		/// 移除构造参数
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void Remove<OutModel>()
		{
			lock (_syncRoot)
			{
				_registrations.Remove(typeof(OutModel));
			}
		}

		/// <summary>
		/// 清空所有根构造函数
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void Clear()
		{
			lock (_syncRoot)
			{
				_registrations.Clear();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public IocHelper()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static IocHelper()
		{
			_registrations = new Dictionary<Type, ServiceEntry>();
			_syncRoot = new object();
		}
	}
}
