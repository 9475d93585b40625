using System;
using System.IO;

namespace Wave.Preboot
{
    /// <summary>
    /// The library's error log: each WriteError appends one timestamped line to PrebootManager.log
    /// in the temporary folder.
    /// </summary>
    class PrebootLog
    {
        private static readonly PrebootLog log = new PrebootLog();
        private readonly string fileName = Path.Combine(Path.GetTempPath(), "PrebootManager.log");

        public static PrebootLog GetLog()
        {
            return log;
        }

        public void WriteError(string text)
        {
            lock (this)
            {
                File.AppendAllText(fileName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " ERROR " + text + Environment.NewLine);
            }
        }
    }
}
