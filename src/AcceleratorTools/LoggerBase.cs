/*
 * Reads the log level once, from the optional "loglevel" setting, and then filters messages
 * against it; subclasses implement writeLog and call doWriteLine to decide whether a line is kept.
 */
using System;

namespace SELVANO.SELVANOSuite.AcceleratorTools
{
	public abstract class LoggerBase : ILogger, IDisposable
	{
		private IContextManager context;
		private LogLevel logLevel;

		public LoggerBase(IContextManager context)
		{
			this.context = context;

			String logLevelSetting = this.context.getOptionalApplicationSetting("loglevel");
			if (String.IsNullOrEmpty(logLevelSetting))
				logLevelSetting = "information";

			// Matching ignores case. An empty setting means information, and any text that is not
			// recognised falls back to error.
			switch (logLevelSetting.ToLower())
			{
				case "verbose":
					logLevel = LogLevel.verbose;
					break;
				case "information":
					logLevel = LogLevel.information;
					break;
				case "none":
					logLevel = LogLevel.none;
					break;
				default:
					logLevel = LogLevel.error;
					break;
			}
		}

		public Boolean doWriteLine(LogLevel logLevel)
		{
			// At error level, information and verbose lines are dropped; at none, nothing passes.
			return (this.logLevel == LogLevel.verbose
				|| (this.logLevel == LogLevel.information && logLevel != LogLevel.verbose)
				|| (this.logLevel == LogLevel.error && logLevel != LogLevel.information && logLevel != LogLevel.verbose));
		}

		public abstract void writeLog(String logLine, LogLevel loglevel);

		public void Dispose()
		{
			
		}
	}
}
