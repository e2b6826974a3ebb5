// Stand-in for the vendor's online service (menus, problem reports, browser targets,
// registration). There is no service here: the menus come from a small table, a problem report
// goes into the program's log, and the program is never a full version.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Common.Logging.Classes;
using Common.Logging.Interfaces;

namespace Ash_Inet
{
    public static class AshInetManager
    {
        private const string VendorSite = "https://www.vendor.example/";

        /// <summary>Opens the vendor's page for the target in the default browser.</summary>
        public static void OpenWebTargetInBrowser2(string target, string parameters)
        {
            Process.Start(VendorSite + Uri.EscapeDataString(target) + "?" + parameters);
        }

        public static void SetProductLang(string fullLanguageId)
        {
        }
    }

    public static class Ash_Inet2
    {
        public enum AinetMenuType
        {
            AM_PROGRAM,
            AM_SETTINGS,
            AM_HELP,
        }

        public enum AinetMenuID
        {
            AM_ITEM_SEPARATOR = 0,
            AM_ITEM_SEND_PROBLEM_REPORT = 1,
            kMenu_Main_Help_MoreDownloads = 21,
            kMenu_Main_Help_Marketplace = 22,
        }

        public enum AinetResult
        {
            AR_OK,
            AR_RELAUNCH_REQUESTED,
        }

        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        private static readonly Dictionary<AinetMenuType, AinetMenuID[]> menus = new Dictionary<AinetMenuType, AinetMenuID[]>
        {
            { AinetMenuType.AM_PROGRAM, new AinetMenuID[0] },
            { AinetMenuType.AM_SETTINGS, new[] { AinetMenuID.AM_ITEM_SEPARATOR } },
            { AinetMenuType.AM_HELP, new[] { AinetMenuID.AM_ITEM_SEND_PROBLEM_REPORT } },
        };

        private static readonly Dictionary<AinetMenuID, string> texts = new Dictionary<AinetMenuID, string>
        {
            { AinetMenuID.AM_ITEM_SEND_PROBLEM_REPORT, "Send problem report" },
            { AinetMenuID.kMenu_Main_Help_MoreDownloads, "More downloads" },
            { AinetMenuID.kMenu_Main_Help_Marketplace, "Marketplace" },
        };

        private static readonly List<string> problemReportFiles = new List<string>();

        public static int ainet_GetMenuItemsCount(AinetMenuType menu)
        {
            return menus[menu].Length;
        }

        public static AinetMenuID ainet_GetMenuItemsID(AinetMenuType menu, int index)
        {
            return menus[menu][index];
        }

        /// <summary>A UTF-16 string that the caller frees with ainet_FreeWideString.</summary>
        public static IntPtr ainet_GetMenuItemsText(AinetMenuType menu, int index)
        {
            return ainet_GetMenuItemsTextByMenuID((int)menus[menu][index]);
        }

        /// <summary>The items have no icon.</summary>
        public static IntPtr ainet_GetMenuItemsImagePNG(AinetMenuType menu, int index)
        {
            return IntPtr.Zero;
        }

        public static IntPtr ainet_GetMenuItemsTextByMenuID(int menuId)
        {
            string text;
            return texts.TryGetValue((AinetMenuID)menuId, out text) ? Marshal.StringToHGlobalUni(text) : IntPtr.Zero;
        }

        public static void ainet_FreeWideString(IntPtr text)
        {
            Marshal.FreeHGlobal(text);
        }

        /// <summary>The registration check stays in force: never a full version.</summary>
        public static int ainet_RegistrationManagerIsFullVersion()
        {
            return 0;
        }

        public static void ainet_ProblemReportClearFiles()
        {
            problemReportFiles.Clear();
        }

        public static void ainet_ProblemReportAddFile(string path)
        {
            problemReportFiles.Add(path);
        }

        /// <summary>Writes the list of collected files into the program's log.</summary>
        public static void ainet_ProblemReportSend(IntPtr ownerWindow)
        {
            log.Info("Problem report with " + problemReportFiles.Count + " files: " + string.Join("; ", problemReportFiles));
            problemReportFiles.Clear();
        }

        public static AinetResult ainet_ProcessMenuItem(IntPtr ownerWindow, int menuId)
        {
            if ((AinetMenuID)menuId == AinetMenuID.AM_ITEM_SEND_PROBLEM_REPORT)
                ainet_ProblemReportSend(ownerWindow);
            return AinetResult.AR_OK;
        }

        public static void ainet_SetProductLang(string fullLanguageId)
        {
            AshInetManager.SetProductLang(fullLanguageId);
        }
    }
}
