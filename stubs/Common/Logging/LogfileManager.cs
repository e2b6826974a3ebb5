// Stand-in for the vendor's Common library: writes the program's log file (time, class, level,
// text) into a log folder under the user's local application data.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Common.Logging.Interfaces;

namespace Common.Logging.Classes
{
    public class LogfileManager
    {
        private static readonly object fileLock = new object();

        public static LogfileManager Instance { get; } = new LogfileManager();

        /// <summary>The folder of the log files; crash logs go to its Crashes folder.</summary>
        internal string LogFolder { get; }

        /// <summary>The log file of this run.</summary>
        internal string LogFile { get; }

        private LogfileManager()
        {
            string program = (Assembly.GetEntryAssembly() ?? typeof(LogfileManager).Assembly).GetName().Name;
            LogFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), program, "Logs");
            LogFile = Path.Combine(LogFolder, DateTime.Now.ToString("yyyyMMdd-HHmmss") + "-" + Process.GetCurrentProcess().Id + ".log");
        }

        public ILog GetCurrentClassLogger()
        {
            Type caller = new StackFrame(1).GetMethod().DeclaringType;
            return new Logger(this, caller == null ? "?" : caller.FullName);
        }

        public void LogException(Exception exception)
        {
            Write("Global", "EXCEPTION", exception.ToString());
        }

        public void LogException(string message)
        {
            Write("Global", "EXCEPTION", message);
        }

        internal void Write(string className, string level, string text)
        {
            lock (fileLock)
            {
                Directory.CreateDirectory(LogFolder);
                File.AppendAllText(LogFile, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} [{2}] {3}{4}", DateTime.Now, className, level, text, Environment.NewLine));
            }
        }

        private class Logger : ILog
        {
            private readonly LogfileManager manager;
            private readonly string className;

            public Logger(LogfileManager manager, string className)
            {
                this.manager = manager;
                this.className = className;
            }

            public void Info(string message) { manager.Write(className, "INFO", message); }

            public void Error(string message) { manager.Write(className, "ERROR", message); }

            public void Exception(Exception exception) { manager.Write(className, "EXCEPTION", exception.ToString()); }
        }
    }
}
