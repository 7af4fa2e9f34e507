/*
 * Appends each message as one line, stamped to the millisecond and tagged with the calling
 * thread's managed id, to up to three copies of the same log. The copies go to a fixed folder, to
 * the user's temp folder and to the folder of the assembly that holds this class. The lock keeps
 * lines from different threads from interleaving, and each copy fails on its own without stopping
 * the others.
 */
using System;
using System.IO;
using System.Text;

namespace DaldaDor
{
    static class PrintLog
    {
        private const string LogDirectory = @"C:\Temp";
        private const string LogFile = @"C:\Temp\DaldaDor_Print.log";
        private static readonly object Sync = new object();

        internal static void Write(string message)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") +
                " [T" + System.Threading.Thread.CurrentThread.ManagedThreadId + "] " +
                message + Environment.NewLine;

            lock (Sync)
            {
                TryWrite(LogDirectory, LogFile, line);

                string tempDir = Path.GetTempPath();
                TryWrite(tempDir, Path.Combine(tempDir, "DaldaDor_Print.log"), line);

                string exeDir = "";
                // The assembly location can throw or come back empty, and in either case the third
                // copy is skipped.
                try { exeDir = Path.GetDirectoryName(typeof(PrintLog).Assembly.Location); }
                catch { }

                if (!string.IsNullOrEmpty(exeDir))
                    TryWrite(exeDir, Path.Combine(exeDir, "DaldaDor_Print.log"), line);
            }
        }

        /// <summary>
        /// Creates the folder if needed and appends the line as UTF-8. Any failure is swallowed, so
        /// logging never throws into the caller.
        /// </summary>
        private static void TryWrite(string directory, string fileName, string line)
        {
            try
            {
                Directory.CreateDirectory(directory);
                File.AppendAllText(fileName, line, Encoding.UTF8);
            }
            catch
            {
                // No bloquear la impresión si el log no se puede escribir.
            }
        }
    }
}
