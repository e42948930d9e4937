/*
 * Shows export progress, binding all its XAML against the view model passed to its constructor.
 */
using System.Windows.Controls;
using TorroTia.ViewModels;

namespace TorroTia.Views
{
    public partial class ExportProgressControl : UserControl
    {
        public ExportProgressControl(ExportProgressControlViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
        }
    }
}
