/*
 * Keeps WPF PasswordBox contents in step with a view model and with per-file entries, because
 * PasswordBox.Password cannot be data-bound. Each box's Loaded handler copies the stored value
 * into the box, and its PasswordChanged handler copies every edit back. Boxes for a single file
 * find their FileEntry through their Tag, while the overall boxes reach the
 * PasswordControlViewModel through DataContext. Icon clicks flip the show flags that the XAML
 * reads. LostFocus handlers compare a password with its confirmation and show a message when they
 * differ.
 */
using TorroTia.ViewModels;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MahApps.Metro.IconPacks;

namespace TorroTia.Views
{
    public partial class PasswordControl : UserControl
    {
        public ObservableCollection<FileEntry> Files { get; set; }
        /// <summary>
        /// Every handler below casts DataContext back to PasswordControlViewModel, so if
        /// DataContext is replaced with another type those handlers quietly do nothing.
        /// </summary>
        public PasswordControl(PasswordControlViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
        }
        /// <summary>
        /// Copies the typed text into the FileEntry held in the box's Tag. A box whose Tag is not a
        /// FileEntry is ignored.
        /// </summary>
        private void Secret_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var pb = sender as PasswordBox;
            var entry = pb?.Tag as FileEntry;

            if (entry != null)
            {
                entry.OutputPasswordRaw = pb.Password;
            }
        }
        private void FileEntry_ToggleVisibility(object sender, MouseButtonEventArgs e)
        {
            var icon = sender as PackIconFontAwesome;
            var entry = icon?.Tag as FileEntry;
            if (entry != null)
            {
                // Only the per-entry flag is flipped. The XAML bindings on ShowOutputPassword
                // decide what is shown.
                entry.ShowOutputPassword = !entry.ShowOutputPassword;
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        /// <summary>
        /// Pushes the stored text into the box when it loads. Setting Password raises
        /// Secret_PasswordChanged, which writes the same value back to the entry, so the load
        /// round-trips without changing it.
        /// </summary>
        private void Secret_Loaded(object sender, RoutedEventArgs e)
        {
            var tb = sender as PasswordBox;
            var entry = tb?.Tag as FileEntry;

            if (entry != null)
            {
                tb.Password = entry.OutputPasswordRaw;
            }
        }
        private void ConfirmSecret_Loaded(object sender, RoutedEventArgs e)
        {
            var tb = sender as PasswordBox;
            var entry = tb?.Tag as FileEntry;

            if (entry != null)
            {
                // Same copy as above, but for the confirmation. The
                // ConfirmSecret_PasswordChanged handler then writes that same value back.
                tb.Password = entry.OutputConfirmPasswordRaw;
            }
        }

        /// <summary>
        /// Same toggle as FileEntry_ToggleVisibility, but for the confirmation flag of the entry in
        /// the icon's Tag.
        /// </summary>
        private void FileEntry_ToggleConfirmVisibility(object sender, MouseButtonEventArgs e)
        {
            var icon = sender as PackIconFontAwesome;
            var entry = icon?.Tag as FileEntry;
            if (entry != null)
            {
                entry.ShowOutputConfirmPassword = !entry.ShowOutputConfirmPassword;
            }
        }
        private void ConfirmSecret_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var pb = sender as PasswordBox;
            var entry = pb?.Tag as FileEntry;

            if (entry != null)
            {
                entry.OutputConfirmPasswordRaw = pb.Password;
            }
        }

        private void InputPassword_Loaded(object sender, RoutedEventArgs e)
        {
            var tb = sender as PasswordBox;
            if (tb == null)
            {
                return;
            }
            var vm = this.DataContext as PasswordControlViewModel;

            if (vm != null)
            {
                // Fills the overall input box from the view model, since Password has no binding.
                // Setting it raises InputPassword_PasswordChanged, which stores the same value
                // back.
                tb.Password = vm.GlobalOutputPasswordRaw;
            }
        }

        private void InputPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var pb = sender as PasswordBox;
            if (pb == null)
            {
                return;
            }
            var vm = this.DataContext as PasswordControlViewModel;
            if (vm != null)
            {
                vm.GlobalOutputPasswordRaw = pb.Password;
            }
        }

        /// <summary>
        /// Flips the show flag for the overall password box. A click from anything other than the
        /// icon type is ignored.
        /// </summary>
        private void InputPasswordEye_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is PackIconFontAwesome))
            {
                return;
            }
            var vm = this.DataContext as PasswordControlViewModel;

            if (vm != null)
            {
                vm.ShowGlobalOutputPassword = !vm.ShowGlobalOutputPassword;
            }
        }
        /// <summary>
        /// Flips the confirmation show flag, which pairs with the OutputPassword box that holds
        /// GlobalOutputConfirmPasswordRaw.
        /// </summary>
        private void OutputPasswordEye_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is PackIconFontAwesome))
            {
                return;
            }
            var vm = this.DataContext as PasswordControlViewModel;

            if (vm != null)
            {
                vm.ShowGlobalOutputConfirmPassword = !vm.ShowGlobalOutputConfirmPassword;
            }
        }

        /// <summary>
        /// Loads the stored confirmation into the box. The PasswordChanged event this raises stores
        /// the same value back.
        /// </summary>
        private void OutputPassword_Loaded(object sender, RoutedEventArgs e)
        {
            var tb = sender as PasswordBox;
            if (tb == null)
            {
                return;
            }
            var vm = this.DataContext as PasswordControlViewModel;

            if (vm != null)
            {
                tb.Password = vm.GlobalOutputConfirmPasswordRaw;
            }
        }

        private void OutputPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var pb = sender as PasswordBox;
            if (pb == null)
            {
                return;
            }
            var vm = this.DataContext as PasswordControlViewModel;

            if (vm != null)
            {
                vm.GlobalOutputConfirmPasswordRaw = pb.Password;
            }
        }

        /// <summary>
        /// Shows the message in a styled box owned by the containing window, titled with the
        /// E05002_not_support text. If the control is not yet inside a window, GetWindow returns
        /// null and nothing is shown.
        /// </summary>
        private void ShowMessage(string message)
        {
            var parentWindow = Window.GetWindow(this);
            if (parentWindow == null)
            {
                return;
            }

            StyledMessageBox.Show(parentWindow, GlobalViewResource.Message.GetMessage(MessageKey.E05002_not_support), message,
                    MessageBoxButtons.Ok);
        }

        /// <summary>
        /// Compares only once a confirmation has been typed. For example, password "abc" with an
        /// empty confirmation returns early. With confirmation "abd" the message appears. The !=
        /// test is an ordinal, case-sensitive string comparison.
        /// </summary>
        private void InputPassword_LostFocus(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as PasswordControlViewModel;

            if (vm == null || string.IsNullOrEmpty(vm.GlobalOutputConfirmPasswordRaw))
            {
                return;
            }

            if (vm.GlobalOutputPasswordRaw != vm.GlobalOutputConfirmPasswordRaw)
            {
                ShowMessage("Password not found");
            }
        }

        /// <summary>
        /// Same check as InputPassword_LostFocus, applied to one file's values. The sender may be
        /// any FrameworkElement whose Tag is the FileEntry, so either of that entry's boxes can use
        /// this handler.
        /// </summary>
        private void FileEntryPassword_LostFocus(object sender, RoutedEventArgs e)
        {
            var element = sender as FrameworkElement;
            var entry = element?.Tag as FileEntry;

            if (entry == null || string.IsNullOrEmpty(entry.OutputConfirmPasswordRaw))
            {
                return;
            }

            if (entry.OutputPasswordRaw != entry.OutputConfirmPasswordRaw)
            {
                ShowMessage("Password not found");
            }
        }
    }
}
