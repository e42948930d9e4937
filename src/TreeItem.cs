/*
 * A bindable tree node with a name, path, folder flag, password fields and a list of children.
 * Selection, expansion and check state raise PropertyChanged so bound views refresh. Checking or
 * unchecking a node pushes that state down through every descendant. New nodes start expanded and
 * checked with an empty child list.
 */
using MahApps.Metro.IconPacks;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TorroTia
{
    public class TreeItem : INotifyPropertyChanged
    {
        private bool isSelected;
        private bool isExpanded;
        private bool isChecked;

        public string Name { get; set; }
        public string Path { get; set; }
        public bool IsFolder { get; set; }
        public bool PasswordProtected { get; set; }
        public string Password { get; set; }
        public bool IsSelected
        {
            get => isSelected;
            set { isSelected = value; OnPropertyChanged(nameof(IsSelected)); }
        }
        public bool IsExpanded
        {
            get => isExpanded;
            set { isExpanded = value; OnPropertyChanged(nameof(IsExpanded)); }
        }
        public bool IsChecked
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => isChecked;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { if (isChecked == value) return; isChecked = value; OnPropertyChanged(nameof(IsChecked)); foreach (TreeItem child in Children) child.IsChecked = value; }
        }
        /// <summary>
        /// IsFolder raises no change event, so a bound icon does not refresh if IsFolder changes
        /// after binding.
        /// </summary>
        public PackIconFontAwesomeKind Icon => IsFolder ? PackIconFontAwesomeKind.FolderOpenRegular : PackIconFontAwesomeKind.FileRegular;
        public ObservableCollection<TreeItem> Children { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        public TreeItem()
        {
            isExpanded = true;
            // Set on the field, so no notification is raised and nothing cascades; the child list
            // is still empty at this point anyway.
            isChecked = true;
            Children = new ObservableCollection<TreeItem>();
        }
    }
}
