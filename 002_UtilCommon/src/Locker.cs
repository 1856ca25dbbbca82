/*
 * Provides a non-blocking try-lock flag: Locked claims it only if it is free, UnLock clears it and
 * reports whether it was set, and every access goes through _syncRoot.
 */
using System.Runtime.CompilerServices;

namespace Util.Common
{
	/// <summary>
	/// 锁帮助类。
	/// </summary>
	public class Locker
	{
		private object _syncRoot;

		private bool _isLocked;

		/// <summary>
		/// 是否已锁定。
		/// </summary>
		public bool IsLocked
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				lock (_syncRoot)
				{
					return _isLocked;
				}
			}
		}

		/// <summary>
		/// 锁定。
		/// </summary>
		/// <returns>是否锁定成功。</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Locked()
		{
			lock (_syncRoot)
			{
				if (_isLocked)
					return false;
				_isLocked = true;
				return true;
			}
		}

		/// <summary>
		/// 解除锁定。
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool UnLock()
		{
			lock (_syncRoot)
			{
				// Any caller may release the flag, not only the one whose Locked succeeded;
				// unlocking twice returns false the second time.
				bool wasLocked = _isLocked;
				_isLocked = false;
				return wasLocked;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Locker()
		{
			_syncRoot = new object();
		}
	}
}
