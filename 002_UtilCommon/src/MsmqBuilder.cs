using System;
using System.Collections.Concurrent;
using System.Messaging;
using System.Runtime.CompilerServices;

namespace Util.Common
{
	/// <summary>
	/// Msmq队列帮助类构造器。
	/// </summary>
	public class MsmqBuilder : IDisposable
	{
		private readonly string _path;

		private MessageQueue _queue;

		private int _messageCount;

		private object _syncRoot;

		/// <summary>
		/// 消息数量
		/// </summary>
		public int MessageCount
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return 0;
			}
		}

		/// <summary>
		/// 初始化Msmq队列帮助类。
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public MsmqBuilder(string path = null)
		{
		}

		/// <summary>
		/// 释放资源
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Dispose()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void Dispose(bool disposing)
		{
		}

		/// <summary>
		/// 在队列中发送消息
		/// </summary>
		/// <param name="message">消息</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool SendMessage(object message)
		{
			return true;
		}

		/// <summary>
		/// 从队列接收消息
		/// </summary>
		/// <returns>消息</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public object ReceiveMessage()
		{
			return null;
		}
	}
}
