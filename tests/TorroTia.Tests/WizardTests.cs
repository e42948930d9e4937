/*
 * Checks the logic of the selection, password and output settings view models without opening any
 * window. BuildTreeModel turns a flat FileEntry list into a folder tree. PasswordControlViewModel
 * validates a common password pair and each file's pair. OutputSettingsControlViewModel changes
 * its next caption when the output password option is set and raises PropertyChanged for it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TorroTia.ViewModels;
using Xunit;

namespace TorroTia.Tests
{
    public class WizardTests
    {
        [Fact]
        public void TheSelectionTreeHoldsEachFileWithItsPasswordAndFollowsItsFolder()
        {
            var files = new List<FileEntry>
            {
                new FileEntry { FileName = "a.pdf", FilePath = "/docs/a.pdf", PasswordRaw = "pw", IsPasswordRequired = true },
                new FileEntry { FileName = "b.docx", FilePath = "/docs/b.docx", IsPasswordRequired = false }
            };

            // Both files share /docs, so the tree has a single folder root, and a null PasswordRaw
            // shows up as an empty Password.
            TreeItem root = new TreeViewControlViewModel().BuildTreeModel(files).Single();

            Assert.True(root.IsFolder);
            Assert.Equal(new[] { ("a.pdf", "/docs/a.pdf", "pw", true), ("b.docx", "/docs/b.docx", "", false) },
                root.Children.Select(c => (c.Name, c.Path, c.Password, c.PasswordProtected)));
            Assert.All(root.Children, c => Assert.False(c.IsFolder));
            // Children start checked, and unchecking the folder unchecks each child.
            Assert.All(root.Children, c => Assert.True(c.IsChecked));
            root.IsChecked = false;
            Assert.All(root.Children, c => Assert.False(c.IsChecked));
        }

        [Fact]
        public void ThePasswordScreenChecksTheCommonPairAndEachFilesPair()
        {
            var file = new FileEntry { OutputPasswordRaw = "one", OutputConfirmPasswordRaw = "one" };
            // The second entry has no passwords at all and still counts as valid.
            var vm = new PasswordControlViewModel(new ObservableCollection<FileEntry> { file, new FileEntry() }, null);
            vm.GlobalOutputPasswordRaw = "common";
            vm.GlobalOutputConfirmPasswordRaw = "common";
            Assert.True(vm.IsGlobalValid);
            Assert.True(vm.AreFilesValid);

            // The comparison is case-sensitive: "common" against "Common" fails, and so does a
            // mismatched pair on one file.
            vm.GlobalOutputConfirmPasswordRaw = "Common";
            file.OutputConfirmPasswordRaw = "other";
            Assert.False(vm.IsGlobalValid);
            Assert.False(vm.AreFilesValid);
        }

        [Fact]
        public void ThePasswordOptionSetsTheNextCaptionAndSaysSo()
        {
            var settings = new OutputSettingsControlViewModel();
            var notices = new List<string>();
            settings.PropertyChanged += (s, e) => notices.Add(e.PropertyName);
            Assert.Equal("Skip", settings.NextButtonText);

            settings.AddPasswordOnOutput = true;

            Assert.Equal("Next", settings.NextButtonText);
            Assert.Contains(nameof(settings.NextButtonText), notices);
        }
    }
}
