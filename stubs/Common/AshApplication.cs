// Stand-in for the vendor's Common library: the application class of the vendor's programs.
using System;
using System.IO;
using System.Linq;
using System.Windows;
using Common.Logging.Classes;

namespace Common
{
    public delegate bool AshStartupEventHandler(object sender, StartupEventArgs e);

    public class AshApplication : Application
    {
        private string skinPath;

        /// <summary>Raised first in OnStartup; a handler that answers false shuts the program down.</summary>
        public event AshStartupEventHandler BeforeStartup;

        protected override void OnStartup(StartupEventArgs e)
        {
            if (BeforeStartup != null && !BeforeStartup(this, e))
                Shutdown();
            base.OnStartup(e);
        }

        /// <summary>The program folder, with a trailing separator.</summary>
        public string ApplicationPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        public string LanguagePath
        {
            get { return Path.Combine(ApplicationPath, "Languages"); }
        }

        /// <summary>A skin ResourceDictionary, as a path under ApplicationPath, merged into Resources.</summary>
        public string SkinPath
        {
            get { return skinPath; }
            set
            {
                skinPath = value;
                Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri(Path.Combine(ApplicationPath, value), UriKind.Absolute) });
            }
        }

        private static string CrashFolder
        {
            get { return Path.Combine(LogfileManager.Instance.LogFolder, "Crashes"); }
        }

        private static string[] CrashLogs()
        {
            return Directory.Exists(CrashFolder) ? Directory.GetFiles(CrashFolder) : new string[0];
        }

        public string CreateCrashlogFilenameForLibrary(string libraryName)
        {
            Directory.CreateDirectory(CrashFolder);
            return Path.Combine(CrashFolder, Path.GetFileNameWithoutExtension(libraryName) + "-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".dmp");
        }

        public bool HasCrashLogs()
        {
            return CrashLogs().Length > 0;
        }

        public string[] GetLogFileList_AllLogsAndAllCrashes()
        {
            string folder = LogfileManager.Instance.LogFolder;
            string[] logs = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.log") : new string[0];
            return logs.Concat(CrashLogs()).ToArray();
        }

        public string[] GetLogFileList_ActualLogAndAllCrashes()
        {
            string log = LogfileManager.Instance.LogFile;
            return (File.Exists(log) ? new[] { log } : new string[0]).Concat(CrashLogs()).ToArray();
        }

        public void CleanupLastCrashes()
        {
            foreach (string file in CrashLogs())
                File.Delete(file);
        }
    }
}
