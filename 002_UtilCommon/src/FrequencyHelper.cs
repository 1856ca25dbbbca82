/*
 * Throttles calls per account key: IsValid accepts a call only once the interval since that key's
 * last accepted call has elapsed, and rejects the calls in between. The default interval is 10 ms
 * unless the app setting read at startup parses as an integer, and it is stored in ticks; a
 * positive milliseconds argument overrides it for that call.
 */
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Runtime.CompilerServices;
using Bootstrap2;

namespace Util.Common
{
	/// <summary>
	/// 频率控制助手类。
	/// </summary>
	public static class FrequencyHelper
	{
		private static int _interval;

		private static ConcurrentDictionary<string, RateWindow> _windows;

		[MethodImpl(MethodImplOptions.NoInlining)]
		static FrequencyHelper()
		{
			_interval = 10;
			_windows = new ConcurrentDictionary<string, RateWindow>();
			int f = 0;
			if (int.TryParse(ConfigurationManager.AppSettings[RuntimeStartup.GetString(1142)], out f))
			{
				_interval = f;
			}
			// Converted to ticks once, so 10 ms becomes 100000 ticks.
			_interval *= (int)TimeSpan.TicksPerMillisecond;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool IsValid(string account = null, int milliseconds = 0)
		{
			long interval = milliseconds > 0 ? milliseconds * TimeSpan.TicksPerMillisecond : _interval;
			long now = DateTime.Now.Ticks;
			bool valid = false;
			_windows.AddOrUpdate(account ?? string.Empty, key =>
			{
				valid = true;
				return new RateWindow { StartTicks = now, Hits = 1 };
			}, (key, window) =>
			{
				// Rejected calls leave StartTicks unchanged, so with 10 ms a call at 0 passes, one
				// at 5 ms fails, and one at 12 ms passes and restarts the window.
				valid = now - window.StartTicks >= interval;
				if (valid)
					return new RateWindow { StartTicks = now, Hits = 1 };
				window.Hits++;
				return window;
			});
			return valid;
		}

		private struct RateWindow
		{
			private long _startTicks;

			private long _hits;

			public long StartTicks
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return _startTicks;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					_startTicks = value;
				}
			}

			public long Hits
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return _hits;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					_hits = value;
				}
			}
		}
	}
}
