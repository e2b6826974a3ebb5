/*
 * Wraps a native login-test object from mailsender.dll. The constructor has the library create the
 * object, the write-only properties forward each connection setting to it, and LoginTest runs the
 * check and turns the native result code into a bool. No setting is kept on the managed side, so
 * values cannot be read back, and each assignment reaches the native object the moment it is made.
 * A failed test is logged at Info level with its code rather than thrown.
 */
using Common.Logging.Interfaces;
using System;

namespace MailSender.Interop.Classes
{
    public class LoginTestParameters : Peru.BaseObject
    {
        private static readonly ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        #region dll
        /// <summary>
        /// These numbers are compared with the int that the native login test returns, and only OK,
        /// which is 0, counts as success.
        /// </summary>
        private enum ErrorCode : int
        {
            OK = 0,
            LOGIN_FAILED = 1,
            SEND_FAILED = 2,
            ABORTED_BY_CALLBACK = 3,
            UNKNOWN = 4,
        }

        protected const String MailSenderDll = "mailsender.dll";

        /// <summary>
        /// The handle returned here goes to the base constructor, and every later import in this
        /// class takes Instance as its first argument.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(MailSenderDll, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected extern static IntPtr LOGINTESTER_createLoginTestParameters();

        /// <summary>
        /// Strings in these imports are marshalled as null-terminated UTF-16, as LPWStr specifies.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(MailSenderDll, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected extern static void LOGINTESTER_CLoginTestParameters_setUsername(
                IntPtr pInstance,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] String sUsername    
        );

        [System.Runtime.InteropServices.DllImport(MailSenderDll, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected extern static void LOGINTESTER_CLoginTestParameters_setPassword(
                IntPtr pInstance,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] String sPassword
        );

        [System.Runtime.InteropServices.DllImport(MailSenderDll, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected extern static void LOGINTESTER_CLoginTestParameters_setHostname(
                IntPtr pInstance,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] String sHostname
        );

        [System.Runtime.InteropServices.DllImport(MailSenderDll, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected extern static void LOGINTESTER_CLoginTestParameters_setEmail(
                IntPtr pInstance,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] String sEmail
        );
        [System.Runtime.InteropServices.DllImport(MailSenderDll, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected extern static void LOGINTESTER_CLoginTestParameters_setPort(
                IntPtr pInstance,
                int nPort
        );

        /// <summary>
        /// Receives the EncryptionType enum as its underlying int: 0 for None, 1 for StartTSL and 2
        /// for SSLTSL.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(MailSenderDll, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected extern static void LOGINTESTER_CLoginTestParameters_setEncryption(
                IntPtr pInstance,
                int nEncryptionType
        );

        [System.Runtime.InteropServices.DllImport(MailSenderDll, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected extern static int LOGINTESTER_CLoginTestParameters_loginTest(
                IntPtr pInstance
        );

        #endregion

        public LoginTestParameters()
            : base(LOGINTESTER_createLoginTestParameters())
        {

        }

        public bool LoginTest()
        {
            // The int is cast without a range check, so an undefined value such as 7 stays 7,
            // fails the comparison with OK, and is logged as "7".
            ErrorCode nErrorCode = (ErrorCode)LOGINTESTER_CLoginTestParameters_loginTest(Instance);
            if (nErrorCode != ErrorCode.OK)
            {
                log.Info("LoginTest is failed: " + nErrorCode);
                return false;
            }
            return true;
        }

        public String Username
        {
            set { LOGINTESTER_CLoginTestParameters_setUsername(Instance, value); }
        }

        public String Password
        {
            set { LOGINTESTER_CLoginTestParameters_setPassword(Instance, value); }
        }

        public String Hostname
        {
            set { LOGINTESTER_CLoginTestParameters_setHostname(Instance, value); }
        }

        public String Email
        {
            set { LOGINTESTER_CLoginTestParameters_setEmail(Instance, value); }
        }

        /// <summary>
        /// The number is passed on as given, with no range check in this class.
        /// </summary>
        public int Port
        {
            set { LOGINTESTER_CLoginTestParameters_setPort(Instance, value); }
        }

        /// <summary>
        /// The cast sends the enum's int value, so StartTSL arrives at native code as 1.
        /// </summary>
        public Types.EncryptionType EncryptionType
        {
            set { LOGINTESTER_CLoginTestParameters_setEncryption(Instance, (int)value); }
        }
    }
}
