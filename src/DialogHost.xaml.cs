/*
 * Window that shows a caller-supplied element as its content.
 */
using System.Windows;
using System.Windows.Controls;

namespace TorroTia
{
    /// <summary>
    /// Interaction logic for DialogHost.xaml
    /// </summary>
    public partial class DialogHost : Window
    {
        public DialogHost(UIElement content)
        {
            InitializeComponent();
            // Root is created by InitializeComponent, so this assignment must come after it.
            Root.Content = content;
        }

        /// <summary>
        /// Closes the window once its content is unloaded.
        /// </summary>
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
