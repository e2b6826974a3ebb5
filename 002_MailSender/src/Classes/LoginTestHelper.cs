/*
 * Checks whether an account can log in to its SMTP server and, when it cannot, tries the
 * provider's other outgoing servers in turn. Execute copies the account's settings into a
 * LoginTestParameters object through setSmtpClient, runs its LoginTest, and on failure looks up
 * the provider by the account's address. A server that works stays assigned to the account; if
 * none works, the original server is put back. The loop also stops early when
 * AppInfo.Mail.LoginTestAbort is set.
 */
using MailSender.Interfaces;
using MailSender.Interop.Classes;

namespace MailSender.Classes
{
    public class LoginTestHelper
    {
        private static Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
        private IServer curServer;

        public bool Execute(IAccount account)
        {
            log.Info("LoginTest - Start");
            bool loginTestOk = false;

            // Kept so the account can be restored when every attempt fails.
            curServer = account.Server;

            LoginTestParameters loginTest = new LoginTestParameters();
            setSmtpClient(loginTest, account);
            // The address is set once; for each retry, setSmtpClient rewrites only the
            // credentials, host, port and encryption.
            loginTest.Email = account.Address;

            loginTestOk = loginTest.LoginTest();

            if (!loginTestOk)
            {
                IProvider MyProvider = Classes.EmailProvider.ServerFactory.FindProvider(account.Address);
                // Providers with a single outgoing server are not retried. The list is walked from
                // its start, so it may repeat the server just tried.
                if (MyProvider != null && MyProvider.OutgoingServers.Count > 1)
                {
                    foreach (IServer OtherServer in MyProvider.OutgoingServers)
                    {
                        if (AppInfo.Mail.LoginTestAbort)
                        {
                            log.Info("LoginTest - LoginTestAbort");
                            break;
                        }

                        account.Server = OtherServer;
                        setSmtpClient(loginTest, account);
                        loginTestOk = loginTest.LoginTest();

                        if (loginTestOk)
                        {
                            log.Info("LoginTest - OK");
                            break;
                        }
                        else
                        {
                            log.Info("LoginTest - Failed");
                        }
                    }
                }
            }


            if (!loginTestOk) account.Server = curServer;

            loginTest.Dispose();
            loginTest = null;

            log.Info("LoginTest - End");
            return loginTestOk;
        }

        private void setSmtpClient(LoginTestParameters loginTest, IAccount account)
        {
            log.Info("LoginTest - Setting");

            log.Info("LoginTest - Username: " + account.Username);
            loginTest.Username = account.Username;
            loginTest.Password = account.Password;

            log.Info("LoginTest - Hostname: " + account.Server.Hostname);
            loginTest.Hostname = account.Server.Hostname;

            log.Info("LoginTest - Port: " + account.Server.Port.ToString());
            loginTest.Port = account.Server.Port;

            // Any encryption value other than SslTls or STARTTLS is sent as no encryption.
            if (account.Server.IsSSL == Enumerations.Encryptions.Encryption.SslTls)
            {
                loginTest.EncryptionType = MailSender.Interop.Types.EncryptionType.SSLTSL;
                log.Info("LoginTest - Encryption: SSLTSL");
            }
            else if (account.Server.IsSSL == Enumerations.Encryptions.Encryption.STARTTLS)
            {
                loginTest.EncryptionType = MailSender.Interop.Types.EncryptionType.StartTSL;
                log.Info("LoginTest - Encryption: STARTTLS");
            }
            else
            {
                loginTest.EncryptionType = MailSender.Interop.Types.EncryptionType.None;
                log.Info("LoginTest - Encryption: None");
            }

        }
    }
}
