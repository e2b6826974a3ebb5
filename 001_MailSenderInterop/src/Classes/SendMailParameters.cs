/*
 * Wraps a native send-mail object from mailsender.dll. The constructor has the library create the
 * object, and properties and methods then forward server, sender, content, recipients, attachments
 * and an optional progress callback to it, one native call at a time. SendMail runs the native
 * send and turns its result code into a bool, logging a failure at Info level instead of throwing.
 * The only state held in managed code is the progress delegate, which must stay reachable while
 * native code may call it; all other values live only on the native side and cannot be read back.
 */
using Common.Logging.Interfaces;
using System;

namespace MailSender.Interop.Classes
{
    public class SendMailParameters : Peru.BaseObject
    {
        /// <summary>
        /// Marshalled to a stdcall function pointer. Both counts are C# long, which is 64-bit, and
        /// the Boolean return goes back as a 4-byte Win32 BOOL, the default for delegate returns.
        /// </summary>
        [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
        public delegate Boolean ProgressCallback(long totalBytes, long currentBytes);

        private static readonly ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Held so that the callback handed to native code lives as long as these parameters.
        /// </summary>
        private ProgressCallback progressCallback;

        #region dll

        /// <summary>
        /// Uses the same numbers as the login-test codes, and only OK, which is 0, counts as
        /// success.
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

        [System.Runtime.InteropServices.DllImport(MailSenderDll, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected extern static IntPtr MAILSENDER_createSendMailParameters();

        [System.Runtime.InteropServices.DllImport(MailSenderDll, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected extern static void MAILSENDER_CSendMailParameters_setUsername(
                IntPtr pInstance,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] String sUsername    
        );

        [System.Runtime.InteropServices.DllImport(MailSenderDll, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected extern static void MAILSENDER_CSendMailParameters_setPassword(
                IntPtr pInstance,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] String sPassword
        );

        [System.Runtime.InteropServices.DllImport(MailSenderDll, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected extern static void MAILSENDER_CSendMailParameters_setHostname(
                IntPtr pInstance,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] String sHostname
        );

        [System.Runtime.InteropServices.DllImport(MailSenderDll, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected extern static void MAILSENDER_CSendMailParameters_setPort(
                IntPtr pInstance,
                int nPort
        );

        [System.Runtime.InteropServices.DllImport(MailSenderDll, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected extern static void MAILSENDER_CSendMailParameters_setEncryption(
                IntPtr pInstance,
                int nEncryptionType
        );

        [System.Runtime.InteropServices.DllImport(MailSenderDll, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected extern static void MAILSENDER_CSendMailParameters_setFrom(
                IntPtr pInstance,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] String sFrom,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] String sDisplayname
        );

        [System.Runtime.InteropServices.DllImport(MailSenderDll, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected extern static void MAILSENDER_CSendMailParameters_setSubject(
                IntPtr pInstance,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] String sSubject
        );

        [System.Runtime.InteropServices.DllImport(MailSenderDll, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected extern static void MAILSENDER_CSendMailParameters_setBody(
                IntPtr pInstance,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] String sBody
        );
        /// <summary>
        /// The marshaller turns the delegate into a native function pointer. That pointer becomes
        /// invalid once the delegate is garbage collected, and marshalling alone does not keep the
        /// delegate alive.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(MailSenderDll, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected extern static void MAILSENDER_CSendMailParameters_setProgressCallback(
                IntPtr pInstance,
                ProgressCallback callback
        );

        /// <summary>
        /// AddRecipient calls this once for each recipient, passing the address and the display
        /// name as separate UTF-16 strings.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(MailSenderDll, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected extern static void MAILSENDER_CSendMailParameters_addRecipient(
                IntPtr pInstance,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] String sFrom,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] String sDisplayname
        );

        [System.Runtime.InteropServices.DllImport(MailSenderDll, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected extern static void MAILSENDER_CSendMailParameters_addAttachment(
                IntPtr pInstance,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] String sUri,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] String sFilename
        );

        [System.Runtime.InteropServices.DllImport(MailSenderDll, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected extern static int MAILSENDER_CSendMailParameters_sendMail(
                IntPtr pInstance
        );

        #endregion

        public SendMailParameters()
            : base(MAILSENDER_createSendMailParameters())
        {

        }

        public bool SendMail()
        {
            // The int is cast without a range check, so an undefined value such as 9 stays unequal
            // to OK and is logged by its number.
            ErrorCode nErrorCode = (ErrorCode)MAILSENDER_CSendMailParameters_sendMail(Instance);
            // Reading the field after the native call keeps this object, and with it the delegate,
            // reachable until sendMail has returned. Without this read, the JIT may treat this
            // object as dead once Instance has been read, and the collector could then free the
            // delegate while native code could still call it. If no callback was set, the field is
            // null and the call does nothing.
            GC.KeepAlive(progressCallback);
            if (nErrorCode != ErrorCode.OK)
            {
                log.Info("SendMail is failed: " + nErrorCode);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Write-only, like the other setters: each assignment goes straight to the native object,
        /// and nothing is stored in this class.
        /// </summary>
        public String Username {
            set { MAILSENDER_CSendMailParameters_setUsername(Instance, value); }
        }

        public String Password {
            set { MAILSENDER_CSendMailParameters_setPassword(Instance, value); }
        }

        public String Hostname {
            set { MAILSENDER_CSendMailParameters_setHostname(Instance, value); }
        }

        public int Port {
            set { MAILSENDER_CSendMailParameters_setPort(Instance, value); }
        }

        /// <summary>
        /// Sent as the enum's int value, so SSLTSL arrives at native code as 2.
        /// </summary>
        public Types.EncryptionType EncryptionType {
            set { MAILSENDER_CSendMailParameters_setEncryption(Instance, (int)value); }
        }

        /// <summary>
        /// The address and the display name go to native code together in a single call.
        /// </summary>
        public void SetFrom(String form, String displayname) {
            MAILSENDER_CSendMailParameters_setFrom(Instance, form, displayname);
        }

        public String Subject {
            set { MAILSENDER_CSendMailParameters_setSubject(Instance, value); }
        }

        public String Body {
            set { MAILSENDER_CSendMailParameters_setBody(Instance, value); }
        }

        /// <summary>
        /// Each call makes its own native add call, so several recipients need several calls to
        /// this method.
        /// </summary>
        public void AddRecipient(String form, String displayname) {
             MAILSENDER_CSendMailParameters_addRecipient(Instance, form, displayname);
        }

        /// <summary>
        /// Both strings are passed on unchanged, and this class does not check whether the URI or
        /// the file exists.
        /// </summary>
        public void AddAttachment(String uri, String filename) {
            MAILSENDER_CSendMailParameters_addAttachment(Instance, uri, filename);
        }

        /// <summary>
        /// The delegate is kept with these parameters, so native code can call it until SendMail
        /// returns.
        /// </summary>
        public void SetProgressCallback(ProgressCallback callback) {
            // The field is set before native code receives the pointer, so the delegate is already
            // held when the native side could first use it. A later call overwrites the field,
            // after which this object holds only the new delegate.
            progressCallback = callback;
            MAILSENDER_CSendMailParameters_setProgressCallback(Instance, callback);
        }
    }
}
