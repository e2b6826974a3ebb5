/*
 * User control whose constructor only loads its XAML layout. It holds integer bounds of 50 to 100,
 * a threshold of 70 and a current value starting at 0, plus label, image and RegistryManager
 * fields.
 */
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MailSender.Classes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MailSender {
    /// <summary>
    /// Interaction logic for QualitySliderControl.xaml
    /// </summary>
    public partial class QualitySliderControl : UserControl {
        int maximum = 100;
        int minimum = 50;
        int warning = 70;
        int currentValue = 0;

        Label headerValue;
        Image warnImage;

        RegistryManager registryManager = new RegistryManager();

        public QualitySliderControl() {
            InitializeComponent();
        }
    }
}
