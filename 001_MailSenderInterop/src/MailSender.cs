/*
 * Gives static entry points to mailsender.dll's global setup: start-up and shutdown, the crash
 * handler, GUI initialisation, a log manager, and the notice that the main window has been shown.
 * Each public method forwards its arguments to one native function, converting only where the
 * types differ: a WPF Window becomes its native handle and a bool becomes 0 or 1. Return codes are
 * passed back unchanged, so checking them is left to the caller. The only state kept is the last
 * window helper.
 */
using System;

namespace MailSender.Interop
{
    /// <summary>
    /// The class itself is not static, but every member is, so it is used without creating
    /// instances.
    /// </summary>
    public class MailSender
    {
        #region dll

        protected const String MailSenderDll = "mailsender.dll";

        /// <summary>
        /// Must be called on start up of app.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(MailSenderDll, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private extern static int MAILSENDER_InitStartup();

        /// <summary>
        /// Must be called on shutdown of app.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(MailSenderDll, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private extern static int MAILSENDER_ShutDown();

        /// <summary>
        /// Must be called when the main window is shown.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(MailSenderDll)]
        protected extern static bool MAILSENDER_OnWindowShown(IntPtr mainWindowHandle);

        /// <summary>
        /// Like the OnWindowShown and InitGui imports, this one names no calling convention, so the
        /// DllImport default, Winapi, applies, which is stdcall on Windows.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(MailSenderDll)]
        private extern static void MAILSENDER_AddProxyLogManager(IntPtr pLogManagerPtr);

        [System.Runtime.InteropServices.DllImport(MailSenderDll, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private extern static void MAILSENDER_Init_Crashhandler(
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] String sTargetCrashfilePath,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] String sApplicationName,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] String sApplicationVersion
        );

        /// <summary> 
        /// Must be called on Application_Startup.
        /// </summary> 
        [System.Runtime.InteropServices.DllImport(MailSenderDll)]
        private extern static Int32 MAILSENDER_InitGui(
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] String sApplicationName,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] String sProductNumber,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] String sUpdateVersionShort,
                Int32                                                                                                   nIsBeta,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] String sWindowsRegistryKey,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] String sCurrentLanguageId
        );
        #endregion


        /// <summary>
        /// Holds the helper created by the latest OnWindowShown call. Each call replaces it, and no
        /// other member of this class reads it.
        /// </summary>
        private static System.Windows.Interop.WindowInteropHelper m_ixveNoWindowInteropHelper = null;

        public static int InitStartup()
        {
            return MAILSENDER_InitStartup();
        }

        public static void ShutDown() 
        {
            MAILSENDER_ShutDown();
        } 

        public static bool OnWindowShown(System.Windows.Window window)
        {
            m_ixveNoWindowInteropHelper = new System.Windows.Interop.WindowInteropHelper(window);
            // EnsureHandle creates the window's Win32 handle if it does not exist yet and returns
            // it, so a real handle is passed even if this runs before the window first appears.
            // The native bool result is returned to the caller.
            IntPtr helper_ptr = m_ixveNoWindowInteropHelper.EnsureHandle();
            return MAILSENDER_OnWindowShown(helper_ptr);
        }

        public static void InitCrashhandler(
                String sTargetCrashfilePath,
                String sApplicationName,
                String sApplicationVersion
        )
        {
            MAILSENDER_Init_Crashhandler(sTargetCrashfilePath, sApplicationName, sApplicationVersion);
        }

        public static void AddProxyLogManager(IntPtr pLogManagerPtr)
        {
            // The pointer is passed through untouched, and this class does not manage the
            // ownership or lifetime of what it points to.
            MAILSENDER_AddProxyLogManager(pLogManagerPtr);
        }

        public static int Init_GUI(
                String sApplicationName,
                String sProductNumber,
                String sUpdateVersionShort,
                bool bIsBeta,
                String sWindowsRegistryKey,
                String sCurrentLanguageId
        )
        {
            // The native function takes this flag as an Int32, so true becomes 1 and false becomes
            // 0.
            int nIsBeta = (bIsBeta ? 1 : 0);
            int nResult = MAILSENDER_InitGui(
                    sApplicationName,
                    sProductNumber,
                    sUpdateVersionShort,
                    nIsBeta,
                    sWindowsRegistryKey,
                    sCurrentLanguageId
            );

            // Returned unchanged, since this wrapper does not interpret the code.
            return nResult;
        }
    }
}
