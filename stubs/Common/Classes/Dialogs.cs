// Stand-in for the vendor's Common library: the language and about dialogs.
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ash_Lang2;
using LangID2.Interop;

namespace Common.Classes
{
    /// <summary>Lists en-us and the languages that have tables in LanguagePath; the one picked becomes the current language.</summary>
    public class LanguageDialog : ChromelessWindow
    {
        private readonly ListBox languages = new ListBox { Margin = new Thickness(10), MinHeight = 120 };

        public LanguageDialog(string objectName, string title, string text)
        {
            Frame(this, 260, languages);
            string folder = ((AshApplication)Application.Current).LanguagePath;
            languages.ItemsSource = new[] { "en-us" }.Concat(AshLangManager.Languages(folder)).Distinct().ToList();
            languages.SelectedItem = AshLangManager.CurrentLanguage == null ? "en-us" : AshLangManager.CurrentLanguage.FullID;
        }

        /// <summary>A movable dialog of the given width showing the content above an OK button.</summary>
        internal static void Frame(ChromelessWindow dialog, double width, params UIElement[] content)
        {
            dialog.Init();
            dialog.Moveable = true;
            dialog.Resizable = false;
            dialog.Width = width;
            dialog.SizeToContent = SizeToContent.Height;
            var ok = new Button { Content = "OK", IsDefault = true, Margin = new Thickness(10), HorizontalAlignment = HorizontalAlignment.Right, MinWidth = 70 };
            ok.Click += (sender, e) => dialog.DialogResult = true;
            var panel = new StackPanel();
            foreach (UIElement element in content)
                panel.Children.Add(element);
            panel.Children.Add(ok);
            dialog.Content = panel;
        }

        public Brush BackgroundBrush
        {
            set { Background = value; }
        }

        public void HandleShowModal()
        {
            if (ShowDialog() == true && languages.SelectedItem != null)
                AshLangManager.CurrentLanguage = new LanguageID((string)languages.SelectedItem);
        }
    }

    /// <summary>Shows the product text, its copyright and the beta mark.</summary>
    public class AboutDialog : ChromelessWindow
    {
        private readonly TextBlock product = new TextBlock { FontWeight = FontWeights.Bold, Margin = new Thickness(10) };
        private readonly TextBlock copyright = new TextBlock { Margin = new Thickness(10, 0, 10, 10) };

        public AboutDialog(bool isBeta)
        {
            var beta = new TextBlock { Text = "Beta", Foreground = Brushes.Red, Margin = new Thickness(10, 0, 10, 10), Visibility = isBeta ? Visibility.Visible : Visibility.Collapsed };
            LanguageDialog.Frame(this, 320, product, beta, copyright);
        }

        public Brush BackgroundBrush
        {
            set { Background = value; }
        }

        public string ProductText
        {
            get { return product.Text; }
            set { product.Text = value; }
        }

        public string ProductCopyright
        {
            get { return copyright.Text; }
            set { copyright.Text = value; }
        }
    }
}
