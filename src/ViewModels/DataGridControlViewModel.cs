/*
 * Keeps a list of document files for a grid and lets the user fill it from a multi-file dialog or
 * a recursive folder scan, then remove one selected entry or clear all. Each added path becomes a
 * FileEntry with its name, size in megabytes and a password status, which
 * GetPasswordProtectionStatus picks by extension and gets from an Aspose format check. Both
 * loaders set IsLoading while they work off the UI thread and add entries through the application
 * dispatcher. A CollectionChanged handler and the SelectedFile setter re-evaluate the remove
 * commands and HasFiles whenever the list or selection changes.
 */
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace TorroTia.ViewModels
{
    public class DataGridControlViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Created once in the constructor, which also attaches the CollectionChanged handler that
        /// keeps HasFiles and the remove commands current.
        /// </summary>
        private ObservableCollection<FileEntry> _fileList;
        /// <summary>
        /// The four commands are built once in the constructor and exposed read-only, so bindings
        /// always see the same instances.
        /// </summary>
        private readonly ICommand _removeCommand;
        private readonly ICommand _addFileCommand;
        private readonly ICommand _addFolderCommand;
        private readonly ICommand _removeAllCommand;
        private bool _isLoading;
        private FileEntry _selectedFile;

        public ObservableCollection<FileEntry> FileList
        {
            get => _fileList;
            // Assigning here raises no PropertyChanged, and the constructor's CollectionChanged
            // handler stays attached to the collection that was there before.
            set => _fileList = value;
        }

        public ICommand RemoveCommand => _removeCommand;
        public ICommand AddFileCommand => _addFileCommand;
        public ICommand AddFolderCommand => _addFolderCommand;
        public ICommand RemoveAllCommand => _removeAllCommand;

        /// <summary>
        /// Evaluates to false both for an empty list and for a null FileList, since a lifted
        /// comparison with null is false.
        /// </summary>
        public bool HasFiles => FileList?.Count > 0;

        public bool IsLoading
        {
            get => _isLoading;
            // Raises PropertyChanged on every assignment, even when the value is unchanged.
            set { _isLoading = value; OnPropertyChanged(nameof(IsLoading)); }
        }

        public FileEntry SelectedFile
        {
            get => _selectedFile;
            set
            {
                // Skipping equal values avoids redundant notifications and CanExecute re-queries
                // when the grid re-selects the same row.
                if (_selectedFile != value)
                {
                    _selectedFile = value;
                    OnPropertyChanged(nameof(SelectedFile));
                    (_removeCommand as RelayCommand)?.RaiseCanExecuteChanged();
                    (_removeAllCommand as RelayCommand)?.RaiseCanExecuteChanged();
                }
            }
        }
        public DataGridControlViewModel()
        {
            _fileList = new ObservableCollection<FileEntry>();

            _addFileCommand = new RelayCommand(AddFile);
            _addFolderCommand = new RelayCommand(AddFolder);
            _removeCommand = new RelayCommand(Remove, CanRemove);
            // Remove All is enabled only while the list has entries; this lambda is re-queried
            // through the CollectionChanged handler below.
            _removeAllCommand = new RelayCommand(RemoveAll, _ => HasFiles);
            // Fires for Add, Remove and Clear alike, so every change to the list updates HasFiles
            // and both commands' enabled state.
            _fileList.CollectionChanged += (s, e) =>
            {
                OnPropertyChanged(nameof(HasFiles));
                (_removeCommand as RelayCommand)?.RaiseCanExecuteChanged();
                (_removeAllCommand as RelayCommand)?.RaiseCanExecuteChanged();
            };
        }

        private void Remove(object param)
        {
            // The Contains check skips a selection that is no longer in the list.
            if (SelectedFile != null && FileList.Contains(SelectedFile))
            {
                FileList.Remove(SelectedFile);
                // Clearing the selection runs the setter, which re-queries CanRemove and so
                // disables Remove until another row is chosen.
                SelectedFile = null;
            }
        }

        private bool CanRemove(object param)
        {
            return SelectedFile != null;
        }

        private void RemoveAll(object param)
        {
            // Clear raises a Reset change, so the handler turns HasFiles false and disables Remove
            // All.
            FileList.Clear();
        }

        private void AddFile(object parameter)
        {
            // SelectFiles is async void and is not awaited; it catches load failures itself, so
            // none reach the command.
            SelectFiles();
        }

        private async void AddFolder(object parameter)
        {
            await SelectFolderAsync();
        }

        /// <summary>
        /// Lets the user pick several files, then builds their entries on a worker thread and adds
        /// each one to the list as soon as it is ready.
        /// </summary>
        private async void SelectFiles()
        {
            // The filter is description|pattern pairs joined by '|'; the first, combined pair is
            // the one shown when the dialog opens.
            var dialog = new OpenFileDialog
            {
                Multiselect = true,
                Filter = "MS-Office, Writer, OpenOffice, Portable, Html file |*.doc;*.docx;*.odt;*.docm;*.dotx;*.xls;*.xlsx;*.xlsm;*.xlsb;*.xltx;*.ods;*.ppt;*.pptx;*.pptm;*.odp;*.pdf;*.htm;*.html|" +
                  "MS-Word |*.doc;*.docx;*.docm;*.dotx|" +
                  "Writer |*.odt|" +
                  "Excel |*.xls;*.xlsx;*.xlsm;*.xlsb;*.xltx|" +
                  "OpenOffice Workbook |*.ods|" +
                  "MS-Powerpoint |*.ppt;*.pptx;*.pptm;*.ppsx;*.potx;*.potm|" +
                  "OpenOffice Presentation |*.odp|" +
                  "Portable Document Format |*.pdf|" +
                  "Html file |*.htm;*.html"
            };

            // ShowDialog returns a nullable bool, so comparing with true treats both cancel and
            // null as no selection.
            if (dialog.ShowDialog() == true)
            {
                var filePaths = dialog.FileNames;

                IsLoading = true;

                // Dispatcher.Invoke blocks the worker until each entry is added on the UI thread,
                // so entries show up one at a time in selection order.
                var task = Task.Run(() =>
                {
                    foreach (var path in filePaths)
                    {
                        PasswordStatus isProtectedPassword = GetPasswordProtectionStatus(path);

                        FileEntry entry = new FileEntry();
                        entry.FileName = Path.GetFileName(path);
                        entry.FilePath = path;
                        // Bytes to megabytes: 3,145,728 bytes / 1024 / 1024 gives 3.0, and
                        // 1,572,864 bytes gives 1.5.
                        entry.Size = (new FileInfo(path).Length) / 1024.0f / 1024.0f;
                        entry.Status = isProtectedPassword.ToString();
                        entry.IsPasswordRequired = isProtectedPassword == PasswordStatus.PasswordProtected;

                        Application.Current.Dispatcher.Invoke(() => FileList.Add(entry));
                    }
                });

                // A selected file that vanished or cannot be read stops the batch; the files
                // before it stay listed.
                try
                {
                    await task;
                }
                catch (Exception ex)
                {
                    StyledMessageBox.Show(Application.Current.MainWindow, "Błąd", ex.Message, MessageBoxButtons.Ok);
                }
                finally
                {
                    IsLoading = false;
                }
            }
        }

        /// <summary>
        /// Scans the chosen folder and all subfolders for files whose extension is in the list
        /// below, then adds an entry for each.
        /// </summary>
        private async Task SelectFolderAsync()
        {
            try
            {
                var dialog = new WK.Libraries.BetterFolderBrowserNS.BetterFolderBrowser
                {
                    Title = "Folder selection"
                    ,
                    Multiselect = false
                };

                // This folder dialog returns a Windows Forms DialogResult, so success is tested
                // against DialogResult.OK.
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    var selectedPath = dialog.SelectedPath;

                    // This list is wider than the set GetPasswordProtectionStatus checks;
                    // extensions such as .odt or .txt fall to its default case and are marked
                    // NotProtected.
                    var allowedExtensions = new[] {
                         ".doc", ".docx", ".docm",".docb", ".dotx", ".dotm", ".dot", ".wps"
                        , ".odt", ".ott", ".fodt", ".oth", ".psw"
                        , ".xls", ".xlsx", ".xlsm", ".xlsb", ".xltx", ".xltm", ".xlt", ".xlx", ".wks"
                        , ".ods", ".ots", ".fods", ".uos", ".stc", ".psw"
                        , ".ppt", ".pptx", ".pptm", ".ppsx", ".ppsm", ".pps", ".potx", ".potm", ".pot", ".dps"
                        , ".odp", ".otp", ".fodp", ".uop", ".sti", ".psw"
                        , ".pdf"
                        , ".txt", ".rtf", ".wpd"
                        , ".htm", ".html"
                        , ".ps", ".vdx"
                    };

                    IsLoading = true;

                    await Task.Run(() =>
                    {
                        // The extension is lowercased before matching, so "Report.PDF" is
                        // accepted; a file with no extension yields an empty string and is left
                        // out.
                        var filePaths = Directory.GetFiles(selectedPath, "*.*", SearchOption.AllDirectories)
                        .Where(f => allowedExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                        .ToList();

                        // The directory walk runs on the worker thread, while the detection, size
                        // reads and adds for the whole batch run together in one dispatcher call.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            foreach (var path in filePaths)
                            {
                                PasswordStatus isProtectedPassword = GetPasswordProtectionStatus(path);

                                FileEntry entry = new FileEntry();
                                entry.FileName = Path.GetFileName(path);
                                entry.FilePath = path;
                                entry.Size = (new FileInfo(path).Length) / 1024.0f / 1024.0f;
                                entry.Status = isProtectedPassword.ToString();
                                entry.IsPasswordRequired = isProtectedPassword == PasswordStatus.PasswordProtected;
                                FileList.Add(entry);
                            }
                        });
                    });
                }
            }
            catch (Exception ex)
            {
                // An unreadable folder in the subtree or a file that vanished stops the scan.
                StyledMessageBox.Show(Application.Current.MainWindow, "Błąd", ex.Message, MessageBoxButtons.Ok);
            }
            finally
            {
                // Runs on every exit path, including a cancelled dialog and an exception shown
                // above, so the loading state is always cleared.
                IsLoading = false;
            }
        }

        /// <summary>
        /// Any exception from format detection yields false, so an unreadable file is reported as
        /// not protected.
        /// </summary>
        private bool IsWordFileProtected(string fullpath)
        {
            try
            {
                return Aspose.Words.FileFormatUtil.DetectFileFormat(fullpath).IsEncrypted;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool IsExcelFileProtected(string fullpath)
        {
            try
            {
                return Aspose.Cells.FileFormatUtil.DetectFileFormat(fullpath).IsEncrypted;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool IsPdfFileProtected(string fullpath)
        {
            try
            {
                // Detection here opens the whole document through the Aspose.Pdf constructor; any
                // exception while opening yields false.
                return new Aspose.Pdf.Document(fullpath).IsEncrypted;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// HTML goes through the same Aspose.Words format detection as Word files.
        /// </summary>
        private bool IsHtmlFileProtected(string fullpath)
        {
            try
            {
                return Aspose.Words.FileFormatUtil.DetectFileFormat(fullpath).IsEncrypted;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Maps a path to a PasswordStatus by its lowercased extension, so "Budget.XLSX" takes the
        /// Excel branch and ".odt" takes the default case.
        /// </summary>
        private PasswordStatus GetPasswordProtectionStatus(string fullpath)
        {
            PasswordStatus isProtected = PasswordStatus.NotProtected;
            var extension = System.IO.Path.GetExtension(fullpath).ToLower();

            try
            {
                // Each helper already turns its own exceptions into false, so the surrounding
                // catch only sees failures raised outside them.
                switch (extension)
                {
                    case ".doc":
                    case ".docx":
                    case ".docm":
                    case ".dotx":
                        isProtected = IsWordFileProtected(fullpath) ? PasswordStatus.PasswordProtected : PasswordStatus.NotProtected;
                        break;
                    case ".xls":
                    case ".xlsx":
                    case ".xlsm":
                    case ".xlsb":
                    case ".xltx":
                        isProtected = IsExcelFileProtected(fullpath) ? PasswordStatus.PasswordProtected : PasswordStatus.NotProtected;
                        break;
                    case ".pdf":
                        isProtected = IsPdfFileProtected(fullpath) ? PasswordStatus.PasswordProtected : PasswordStatus.NotProtected;
                        break;
                    case ".htm":
                    case ".html":
                        isProtected = IsHtmlFileProtected(fullpath) ? PasswordStatus.PasswordProtected : PasswordStatus.NotProtected;
                        break;
                    default:
                        isProtected = PasswordStatus.NotProtected;
                        break;
                }
            }
            catch (Exception)
            {
                // CannotDetermine is returned only from this catch; every branch of the switch
                // yields PasswordProtected or NotProtected.
                isProtected = PasswordStatus.CannotDetermine;
            }
            return isProtected;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string prop)
        {
            // The null-conditional call makes raising safe before any view has subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }
    }
}
