/*
 * Progress display whose label shows a whole-number percentage, and which switches to a minimized
 * style on request. Each style is applied only when it is found in the application resources.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MailSender
{
    public partial class ProgressInfo : UserControl
    {

        public ProgressInfo()
        {
            InitializeComponent();

            Style s = (Style)Application.Current.Resources["MailSender.Style.ProgressBar.Info"];
            if (s != null)
            {
                info.Style = s;
            }
        }

        public void MinimizedStyle()
        {
            Style s = (Style)Application.Current.Resources["MailSender.Style.ProgressBar.InfoMinimized"];
            if (s != null)
            {
                info.Style = s;
            }
        }

        public int ProcentValue
        {
            get { return System.Convert.ToInt32(((string)procentValue.Content).TrimEnd('%')); }
            // The setter runs through the application dispatcher so other threads can update the
            // label. For example, 42 becomes "42%", and the getter strips the '%' to read back 42.
            set { Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Action(() =>
                {
                    procentValue.Content = value + "%";
                } 
                )); }
        }

    }
}
