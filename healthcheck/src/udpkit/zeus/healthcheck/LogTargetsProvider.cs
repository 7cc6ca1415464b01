/*
 * Builds NLog targets from a comma-separated environment variable. "stdout" becomes a console
 * target and "file" becomes a timestamped file target, and both share the layout given to the
 * constructor. Any other name yields null and is dropped, so an unset variable or one with only
 * unknown names produces no targets.
 */
using System;
using System.Linq;

using NLog;
using NLog.Layouts;
using NLog.Targets;

using static System.Text.Encoding;

namespace udpkit.zeus.healthcheck {
	class LogTargetsProvider {

		public LogTargetsProvider(Layout logMessageLayout) {
			this.logMessageLayout = logMessageLayout ?? throw new ArgumentNullException(nameof(logMessageLayout));
		}

		public Target[] BuildNLogTargets(string targetsConfigEnvVariable) {
			if (targetsConfigEnvVariable == null)  {  throw new ArgumentNullException(nameof(targetsConfigEnvVariable));  }
			// Duplicate names are removed before mapping, so "stdout,stdout" gives one console
			// target. The Except step then drops the nulls that unknown names produce.
			return ConfiguredTargetNames(targetsConfigEnvVariable)
				.Distinct()
				.Select(ConfigureTarget)
				.Except(new Target[] { 
					null 
				})
				.ToArray();
		}

		private string[] ConfiguredTargetNames(string targetsConfigEnvVariable) {
			string targetsConfig = Environment.GetEnvironmentVariable(targetsConfigEnvVariable, EnvironmentVariableTarget.Process);
			// Parts are not trimmed, so "stdout, file" gives " file", which matches nothing and is
			// ignored.
			return targetsConfig != null ? targetsConfig.Split(',') : (new string[0]); 
		}

		private Target ConfigureTarget(string targetName) {
			if (targetName == stdoutTargetName) {
				return new ConsoleTarget("console target") {
					Layout = logMessageLayout
				};
			} else if (targetName == fileTargetName) {
				// Round-trip UTC format with colons replaced, because colons are not allowed in
				// Windows file names. Each run writes to its own file.
				string startTime = DateTime.UtcNow.ToString("o").Replace(':', '_');
				string filename = "${basedir}/" + $"healthcheck_{startTime}.log";
				return new FileTarget("file target") {
					FileName = filename,
					Layout = logMessageLayout
				};
			} else return null;
		}

		private readonly Layout logMessageLayout;

		#region constants

		private const string stdoutTargetName = "stdout";
		private const string fileTargetName   = "file";

		#endregion
	}
}
