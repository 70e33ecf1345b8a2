// Stand-in for the Emoji.Wpf RichTextBox (the real library is served by no registry here):
// a WPF RichTextBox whose Text property gets and sets the whole document as plain text.
using System;
using System.Windows;
using System.Windows.Documents;

namespace Emoji.Wpf
{
    public class RichTextBox : System.Windows.Controls.RichTextBox
    {
        public string Text
        {
            get
            {
                string text = new TextRange(Document.ContentStart, Document.ContentEnd).Text;
                return text.Replace("\r\n", "\n");
            }
            set
            {
                Document.Blocks.Clear();
                foreach (string line in (value ?? string.Empty).Replace("\r\n", "\n").Split('\n'))
                {
                    Document.Blocks.Add(new Paragraph(new Run(line)) { Margin = new Thickness(0) });
                }
                CaretPosition = Document.ContentEnd;
            }
        }
    }
}
