// Stand-in for WK.Libraries.BetterFolderBrowser (not served by the registries here): it hands on to
// the WinForms folder dialog.
using System.Windows.Forms;

namespace WK.Libraries.BetterFolderBrowserNS
{
    public class BetterFolderBrowser
    {
        public string Title { get; set; }
        public bool Multiselect { get; set; }
        public string SelectedPath { get; set; }

        public DialogResult ShowDialog()
        {
            using (var dialog = new FolderBrowserDialog { Description = Title, UseDescriptionForTitle = true, Multiselect = Multiselect })
            {
                DialogResult result = dialog.ShowDialog();
                SelectedPath = dialog.SelectedPath;
                return result;
            }
        }
    }
}
