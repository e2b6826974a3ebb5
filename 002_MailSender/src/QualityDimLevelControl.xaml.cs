using System.Windows;
using System.Windows.Controls;
using MailSender.Classes;

namespace MailSender
{
    /// <summary>
    /// Slider over the five AppInfo.QualitySteps, the smallest photos at the left and the best
    /// quality at the right. A new step is kept and the preview page recompresses the photos.
    /// </summary>
    public partial class QualityDimLevelControl : UserControl
    {
        public QualityDimLevelControl()
        {
            InitializeComponent();
            qualitySlider.Value = AppInfo.QualityDimValue;
            qualitySlider.ValueChanged += qualitySlider_ValueChanged;
        }

        void qualitySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int step = (int)qualitySlider.Value;
            if (step == AppInfo.QualityDimValue)
                return;

            AppInfo.QualityDimValue = step;
            AppInfo.Mail.QualityStep = AppInfo.QualitySteps[step];
            RegistryManager.SetQualityDimValue(step);

            MailPreview preview = AppInfo.Wizard.CurrentPage as MailPreview;
            if (preview != null)
                preview.ImagesModify();
        }
    }
}
