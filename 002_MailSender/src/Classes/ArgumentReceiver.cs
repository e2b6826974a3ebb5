using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using Common.Logging.Classes;
using Common.Logging.Interfaces;

namespace MailSender.Classes
{
    public class ArgumentReceiver : MarshalByRefObject
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        public void setNewArgs(String[] sArgs, Boolean inProcess)
        {
            log.Info("ArgumentReceiver: Recieve arguments");
            App.setNewArgs(sArgs, inProcess);
        }

    }
}
