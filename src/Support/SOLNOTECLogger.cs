/*
 * Writes each message as one line, prefixed with local time to the millisecond, to the module's
 * .log file in the directory SOLNOTECFile.getSOLNOTECLogger names.
 */
using System;
using System.IO;
namespace SOLNOTEC.Support
{
    /// <summary>
    /// Appends time-stamped messages to the module's log file in the SOLNOTEC logs directory.
    /// </summary>
    public class SOLNOTECLogger
    {
        #region Private members
        private readonly object _lock = new object();
        private readonly string _path;
        #endregion
        #region Constructors
        public SOLNOTECLogger(string module)
        {
            _path = Path.Combine(SOLNOTECFile.getSOLNOTECLogger, module + ".log");
        }
        #endregion
        #region Methods
        public void Log(string message)
        {
            // The lock is per instance, so it orders only the appends made through this logger.
            lock (_lock)
            {
                // The directory is ensured before every append.
                SOLNOTECFile.EnsureDirectory(SOLNOTECFile.getSOLNOTECLogger);
                File.AppendAllText(_path, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}\n");
            }
        }
        #endregion
    }
}
