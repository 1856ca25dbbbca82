/*
 * Wraps one MSMQ queue for sending and receiving objects with binary formatting, and keeps a local
 * count of messages sent minus messages received through this instance. The constructor opens or
 * creates the queue, and Dispose closes it.
 */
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

		/// <summary>
		/// Counts only this instance's traffic, so messages already in an existing queue that was
		/// opened are not included, and the value can go below zero.
		/// </summary>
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
				lock (_syncRoot)
				{
					return _messageCount;
				}
			}
		}

		/// <summary>
		/// 初始化Msmq队列帮助类。
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public MsmqBuilder(string path = null)
		{
			// Without a path, each instance gets its own private local queue named with a fresh
			// GUID.
			_path = path ?? @".\private$\msmqbuilder_" + Guid.NewGuid().ToString("N");
			_syncRoot = new object();
			_queue = MessageQueue.Exists(_path) ? new MessageQueue(_path) : MessageQueue.Create(_path);
			_queue.Formatter = new BinaryMessageFormatter();
		}

		/// <summary>
		/// 释放资源
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void Dispose(bool disposing)
		{
			if (disposing && _queue != null)
			{
				// Closes the handle only; the queue itself, including one the constructor created,
				// remains.
				_queue.Close();
				_queue = null;
			}
		}

		/// <summary>
		/// 在队列中发送消息
		/// </summary>
		/// <param name="message">消息</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool SendMessage(object message)
		{
			try
			{
				lock (_syncRoot)
				{
					_queue.Send(message);
					// Incremented only after Send returns, so a failed send leaves the count
					// unchanged.
					_messageCount++;
				}
				return true;
			}
			catch (MessageQueueException)
			{
				return false;
			}
		}

		/// <summary>
		/// 从队列接收消息
		/// </summary>
		/// <returns>消息</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public object ReceiveMessage()
		{
			try
			{
				// Blocks for at most one second before the timeout handling below applies.
				Message message = _queue.Receive(TimeSpan.FromSeconds(1));
				lock (_syncRoot)
				{
					_messageCount--;
				}
				return message.Body;
			}
			catch (MessageQueueException ex)
			{
				// 等待超时：MSMQ 报 IOTimeout，Mono 的 RabbitMQ 提供程序报 Generic（No Message Available）
				if (ex.MessageQueueErrorCode == MessageQueueErrorCode.IOTimeout || ex.MessageQueueErrorCode == MessageQueueErrorCode.Generic)
					return null;
				throw;
			}
		}
	}
}
