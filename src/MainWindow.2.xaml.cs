using TorroTia.Services;
using TorroTia.ViewModels;
using System.Collections.Concurrent;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;

namespace TorroTia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();


           
            // The view model gets services bound to this window, so the message boxes and the
            // activation and buy windows it opens belong to this window.
            DataContext = new MainWindowViewModel(new MessageBoxService(this), new WindowService(this));


        }
    }
}
