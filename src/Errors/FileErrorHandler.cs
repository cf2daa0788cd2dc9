/*
 * Appends timestamped lines to ErrorLog.txt in a folder that the factory method creates up front.
 */
using System;
using System.IO;

namespace Errors
{
    /// <summary>
    /// Appends each message, with its time, to ErrorLog.txt in one folder.
    /// </summary>
    public class FileErrorHandler : IErrorHandler
    {
        /// <summary>
        /// The lock is static, so every instance, whatever its folder, shares it and appends are
        /// serialized within the process.
        /// </summary>
        private static readonly object locker = new object();
        private readonly string logFile;

        private FileErrorHandler(string folder)
        {
            Directory.CreateDirectory(folder);
            this.logFile = Path.Combine(folder, "ErrorLog.txt");
        }

        public static IErrorHandler GetErrorHandler(string folder)
        {
            return new FileErrorHandler(folder);
        }

        public void HandleError(string message)
        {
            lock (locker)
            {
                // Each line is the local time, four spaces, then the message.
                File.AppendAllText(this.logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "    " + message + Environment.NewLine);
            }
        }
    }
}
