/*
 * Code-behind for a window that sets its icon, opens clicked hyperlinks through the operating
 * system and closes on a button click.
 */
namespace TorroTia
{
    /// <summary>
    ///     About.xaml etkileşim mantığı
    /// </summary>
    public partial class About
    {
        public About()
        {
            InitializeComponent();
            Icon = Strings.Icon();
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Shell execution lets the operating system open the address with its registered
            // handler, such as a browser, instead of running it as a program.
            var psi = new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri)
            {
                UseShellExecute = true
            };
            _ = System.Diagnostics.Process.Start(psi);
        }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }
    }
}
