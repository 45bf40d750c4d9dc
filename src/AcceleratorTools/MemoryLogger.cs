/*
 * Keeps each log line that passes the base level filter in a list in memory, in arrival order.
 */
using System;
using System.Collections.Generic;

namespace SELVANO.SELVANOSuite.AcceleratorTools
{
	public class MemoryLogger : LoggerBase
	{
		List<String> logLines = new List<string>();
		
		public MemoryLogger(IContextManager context)
			: base(context)
		{
		}

		public override void writeLog(String logLine, LogLevel logLevel)
		{
			if (doWriteLine(logLevel))
			{
				logLines.Add(logLine);
			}
		}
	}
}
