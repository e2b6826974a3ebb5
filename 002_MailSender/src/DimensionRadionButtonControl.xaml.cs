/*
 * User control whose constructor only loads its XAML layout; each instance also creates its own
 * ModifyImageAttachment.
 */
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MailSender.Classes;
using System.Windows.Controls;

namespace MailSender {
    /// <summary>
    /// Interaction logic for DimensionRadionButtonControl.xaml
    /// </summary>
    public partial class DimensionRadionButtonControl : UserControl {
        private ModifyImageAttachment modfiyImage = new ModifyImageAttachment();

        public DimensionRadionButtonControl() {
            InitializeComponent();
        }
    }
}
