// Stand-in for CommonX, the outside logging library that CommonLib's LogCollection writes to when
// Common.LogTypeIsCommonLib is false. It holds only the members that CommonLib calls.
using System;
using System.IO;

namespace CommonX
{
    public enum MsgType
    {
        Information,
        Warning,
        Error
    }

    public static class Log
    {
        /// <summary>
        /// The file that WriteLog appends to, under the working folder.
        /// </summary>
        public static readonly string LogFile = Path.Combine("Log", "CommonX.log");

        private static readonly object fileLock = new object();

        public static void WriteLog(MsgType type, string message, bool writeToFile)
        {
            if (!writeToFile)
            {
                return;
            }
            lock (fileLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                File.AppendAllText(LogFile, string.Format("{0:yyyy/MM/dd HH:mm:ss.fff},{1},{2}{3}", DateTime.Now, type, message, Environment.NewLine));
            }
        }
    }
}
