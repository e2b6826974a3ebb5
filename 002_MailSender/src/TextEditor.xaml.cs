using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace MailSender
{
    /// <summary>
    /// The editor for the text of the mail, with a panel above it.
    /// </summary>
    public partial class TextEditor : UserControl
    {
        public TextEditor()
        {
            InitializeComponent();
        }

        public void SetTextEditorPanelVisibility(Visibility visibility)
        {
            textEditorPanel.Visibility = visibility;
        }

        /// <summary>
        /// The written text; the document's closing paragraph break is left off.
        /// </summary>
        public string GetRichText()
        {
            return new TextRange(editor.Document.ContentStart, editor.Document.ContentEnd).Text.TrimEnd('\r', '\n');
        }
    }
}
