using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using Common.Logging.Classes;
using Common.Logging.Interfaces;

namespace MailSender.Classes
{
    /// <summary>
    /// Derives from MarshalByRefObject so that IPC remoting calls reach this instance in the
    /// running process by reference, carrying new arguments into it.
    /// </summary>
    public class ArgumentReceiver : MarshalByRefObject
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        public void setNewArgs(String[] sArgs, Boolean inProcess)
        {
            log.Info("ArgumentReceiver: Recieve arguments");
            // Remoting calls arrive on a pool thread; the add runs on the UI thread, so its worker
            // reports completion there.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => App.setNewArgs(sArgs, inProcess)));
        }

    }
}
