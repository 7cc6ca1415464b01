using System;

namespace UdpKit {
	/// <summary>
	/// The level at which raising an event of the marked class is logged; unmarked events log at Debug.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	sealed class EventLogLevelAttribute : Attribute {
		public readonly UdpLog.LevelFlags Level;

		public EventLogLevelAttribute(UdpLog.LevelFlags level) {
			Level = level;
		}

		public static UdpLog.LevelFlags GetLogLevel(Type eventType) {
			var attribute = (EventLogLevelAttribute)GetCustomAttribute(eventType, typeof(EventLogLevelAttribute));
			return attribute == null ? UdpLog.LevelFlags.Debug : attribute.Level;
		}
	}
}
