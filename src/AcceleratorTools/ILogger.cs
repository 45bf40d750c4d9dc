using System;

namespace SELVANO.SELVANOSuite.AcceleratorTools
{
    /// <summary>
    /// Interface for a log. The physical implementation of the log can vary depending on execution context
    /// and configuration settings.
    /// </summary>
    public interface ILogger : IDisposable
    {
        /// <summary>
        /// Writes a line to log.
        /// </summary>
        /// <param name="logLine">Line to be written</param>
        void writeLog(String logLine, LogLevel logLevel);
     
    }
}
