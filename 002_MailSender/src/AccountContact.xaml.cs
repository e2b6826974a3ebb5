/*
 * Code-behind for a user control whose content and layout come entirely from its XAML; the
 * constructor only loads that markup.
 */
using System.Windows;
using System.Windows.Controls;

using System.Windows.Ink;
using Common;
using MailSender.Interfaces;
using MailSender.Classes;
using System.Windows.Threading;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

namespace MailSender
{
    public partial class AccountContact : UserControl
    {
        public AccountContact()
        {
            InitializeComponent();
        }
    }
}
