/*
 * Issues 64-bit IDs from one shared instance. Each ID packs milliseconds since Epoch shifted left
 * 22 bits, the fixed WorkerId in bits 12 to 21, and a 12-bit sequence, all built under a lock.
 */
using System;

namespace Util.Common
{
    /// <summary>
    /// 雪花ID：时间（毫秒）、机器号与序列号组成的64位递增ID
    /// </summary>
    public sealed class SnowflakeID
    {
        private const long Epoch = 1577836800000L;

        private const long WorkerId = 1;

        private const long SequenceMask = 4095;

        private readonly object _syncRoot = new object();

        private long _lastTimestamp = -1;

        private long _sequence;

        /// <summary>
        /// 单例
        /// </summary>
        public static readonly SnowflakeID Instance = new SnowflakeID();

        private SnowflakeID()
        {
        }

        /// <summary>
        /// 获取下一个ID（线程安全，唯一且递增）
        /// </summary>
        public long NextID()
        {
            lock (_syncRoot)
            {
                // Math.Max stops the timestamp from going back if the clock does, so IDs keep
                // increasing.
                long timestamp = Math.Max(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), _lastTimestamp);
                if (timestamp == _lastTimestamp)
                {
                    // After 4096 IDs in one millisecond the sequence wraps to 0 and the next
                    // millisecond is borrowed. Later calls continue from that stored timestamp.
                    _sequence = (_sequence + 1) & SequenceMask;
                    // 同一毫秒内序列号用尽时，借用下一毫秒
                    if (_sequence == 0)
                        timestamp++;
                }
                else
                    _sequence = 0;
                _lastTimestamp = timestamp;
                return ((timestamp - Epoch) << 22) | (WorkerId << 12) | _sequence;
            }
        }
    }
}
