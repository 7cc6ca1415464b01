using System;

namespace UdpKit {
	/// <summary>
	/// The library's log: every part writes through it, and a program hands it one writer
	/// (SetWriter) that takes the level and the formatted line. With no writer, lines are dropped.
	/// A line with no arguments is written as it is, so braces in it need no escaping.
	/// </summary>
	public static class UdpLog {
		public enum LevelFlags {
			Trace,
			Debug,
			Info,
			Warning,
			Error
		}

		static volatile Action<LevelFlags, string> writer;

		public static void SetWriter(Action<LevelFlags, string> newWriter) {
			writer = newWriter;
		}

		public static void Write(LevelFlags level, string format, params object[] args) {
			var w = writer;
			if (w == null) {
				return;
			}
			w(level, args == null || args.Length == 0 ? format : string.Format(format, args));
		}

		public static void Trace(string format, params object[] args) {
			Write(LevelFlags.Trace, format, args);
		}

		public static void Debug(string format, params object[] args) {
			Write(LevelFlags.Debug, format, args);
		}

		public static void Info(string format, params object[] args) {
			Write(LevelFlags.Info, format, args);
		}

		public static void Warn(string format, params object[] args) {
			Write(LevelFlags.Warning, format, args);
		}

		public static void Error(string format, params object[] args) {
			Write(LevelFlags.Error, format, args);
		}
	}
}
