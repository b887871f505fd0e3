using System;

namespace game.net
{
	/// <summary>
	/// The server's clock: milliseconds since 1970-01-01 UTC. The server runs on this machine, so
	/// this is the machine's clock.
	/// </summary>
	public static class ServerTime
	{
		private static readonly long kEpochTicks = new DateTime(1970, 1, 1).Ticks;

		public static long current {
			get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }
		}

		/// <summary>
		/// Server milliseconds as DateTime ticks (UTC); callers add 9 hours for the server's day.
		/// </summary>
		public static long convertSecondToDotNet(long time)
		{
			return kEpochTicks + time * TimeSpan.TicksPerMillisecond;
		}

		/// <summary>
		/// Day of the week on the server's day (UTC+9), as the master data's weekday: 1 Sunday to
		/// 7 Saturday.
		/// </summary>
		public static int week {
			get { return (int)new DateTime(convertSecondToDotNet(current)).AddHours(9).DayOfWeek + 1; }
		}
	}
}
