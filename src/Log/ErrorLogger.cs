using System;
using System.Diagnostics;

namespace Gartetix.GartetixX.Log
{
    /// <summary>
    /// Levels of the error log; a higher number is more severe.
    /// </summary>
    public enum ErrorLogLevel
    {
        Info = 1,
        Warning = 2,
        Error = 4,
        ERROR = Error
    }

    /// <summary>
    /// Writes log entries to the trace listeners that the host has set up.
    /// </summary>
    public class ErrorLogger
    {
        public static ErrorLogger StaticLogger { get; } = new ErrorLogger();

        public void Log(ErrorLogLevel aLevel, string aSource, object aMessage, Exception aException = null)
        {
            Trace.WriteLine($"{aLevel} | {aSource} | {aMessage}" + (aException == null ? "" : " | " + aException));
        }

        public void Log(ErrorLogLevel aLevel, string aMessage, Exception aException)
        {
            Log(aLevel, null, aMessage, aException);
        }
    }
}
