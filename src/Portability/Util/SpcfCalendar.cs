/*
 * Wraps a point in time cut down to whole milliseconds, so that ordering, equality, hashing and
 * the millisecond count all agree on one value. Instances come only from Now.
 */
namespace Intuit.Jalrato.Foundations.Portability.Util {
    using System;

    /// <summary>
    /// A point in time, to the millisecond, ordered by time.
    /// </summary>
    public sealed class SpcfCalendar : IComparable<SpcfCalendar> {

        private readonly DateTimeOffset mTime;

        private SpcfCalendar(DateTimeOffset time)
        {
            // The round trip through Unix milliseconds drops sub-millisecond ticks and sets the
            // offset to zero, so 12:00:00.1234567 is stored as 12:00:00.123.
            mTime = DateTimeOffset.FromUnixTimeMilliseconds(time.ToUnixTimeMilliseconds());
        }

        /// <summary>
        /// The current time.
        /// </summary>
        public static SpcfCalendar Now {
            get { return new SpcfCalendar(DateTimeOffset.UtcNow); }
        }

        /// <summary>
        /// Milliseconds since 1970-01-01T00:00:00Z.
        /// </summary>
        public long TimeInMilliseconds {
            get { return mTime.ToUnixTimeMilliseconds(); }
        }

        public int CompareTo(SpcfCalendar other)
        {
            // A null other counts as earlier than this one.
            return other == null ? 1 : mTime.CompareTo(other.mTime);
        }

        public override bool Equals(Object obj)
        {
            SpcfCalendar other = obj as SpcfCalendar;
            // DateTimeOffset equality compares the UTC instant, not the offset.
            return other != null && mTime == other.mTime;
        }

        public override int GetHashCode()
        {
            return mTime.GetHashCode();
        }

        public override String ToString()
        {
            return mTime.ToString("o");
        }
    }
}
