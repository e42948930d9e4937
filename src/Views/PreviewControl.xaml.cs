/*
 * Shows one pane at a time: a text editor filled from a file, a browser rendering an HTML string,
 * or an error message. Each Load method collapses all three through HideAll, then fills and shows
 * its own.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace TorroTia.Views
{
    public partial class PreviewControl : UserControl
    {
        public PreviewControl()
        {
            InitializeComponent();
        }

        public void LoadText(string path)
        {
            HideAll();

            // If reading the file throws, HideAll has already run, so every pane stays collapsed.
            TextEditor.Text = File.ReadAllText(path);
            TextEditor.Visibility = Visibility.Visible;
        }

        public void LoadHtml(string html)
        {
            HideAll();

            // A null html becomes an empty string here.
            Browser.NavigateToString(html ?? "");
            Browser.Visibility = Visibility.Visible;
        }

        public void LoadError(string message)
        {
            HideAll();

            ErrorText.Text = message;
            ErrorText.Visibility = Visibility.Visible;
        }

        private void HideAll()
        {
            Browser.Visibility = Visibility.Collapsed;
            TextEditor.Visibility = Visibility.Collapsed;
            ErrorText.Visibility = Visibility.Collapsed;
        }
    }
}
