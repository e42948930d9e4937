/*
 * Works on a TreeViewControlViewModel held as DataContext, and both handlers do nothing when it is
 * another type. Selection changes are copied into the view model's SelectedItem and the item's
 * IsSelected flag. ExpandAll sets IsExpanded on each root in TreeItems and recursively on all its
 * Children.
 */
using System.Windows;
using System.Windows.Controls;
using TorroTia.ViewModels;

namespace TorroTia.Views
{
    public partial class TreeViewControl : UserControl
    {
        public TreeViewControl()
        {
            InitializeComponent();
        }

        public TreeViewControl(TreeViewControlViewModel vm) : this()
        {
            DataContext = vm;
        }

        private void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!(DataContext is TreeViewControlViewModel vm)) return;
            // A null NewValue, as when selection clears, fails this test, so SelectedItem keeps
            // its last item.
            if (!(e.NewValue is TreeItem item)) return;

            vm.SelectedItem = item;
            item.IsSelected = true;
        }

        private void ExpandAll(object sender, RoutedEventArgs e)
        {
            if (DataContext is TreeViewControlViewModel vm)
            {
                foreach (TreeItem item in vm.TreeItems)
                {
                    Expand(item);
                }
            }
        }

        private void Expand(TreeItem parent)
        {
            parent.IsExpanded = true;

            foreach (TreeItem item in parent.Children)
            {
                Expand(item);
            }
        }
    }
}
