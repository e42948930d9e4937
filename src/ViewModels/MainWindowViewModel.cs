/*
 * Drives a four-step export wizard. In step 1 the user adds files, in step 2 they pick which to
 * keep from a tree, and in step 3 they choose output settings and, optionally, output passwords.
 * In step 4 they watch the export, where they can cancel it or open the output folder. The Next
 * and Back commands funnel into NextStep and BackStep, which switch on _navStep (and, inside step
 * 3, on IsOnPasswordScreen) and then swap CurrentView and the button texts. DataGridVM.FileList is
 * the working list every step reads and rewrites, while _originalFileList holds copies taken when
 * leaving step 1 so selection and Back can rebuild it. License state drives the title and activate
 * button, and the help, support and about links open through the shell.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using TorroTia.Views;
using TorroTia.Services;
using System.IO;
using System.ComponentModel;
using System.Threading;

namespace TorroTia.ViewModels
{
    /// <summary>
    /// Raises PropertyChanged from its bound setters so the view refreshes; TreeVM, PasswordVM and
    /// OutputSettingsVM only store their field and raise nothing.
    /// </summary>
    public class MainWindowViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The running wizard, set by the constructor, so the export can report its state.
        /// </summary>
        public static MainWindowViewModel Instance { get; private set; }

        const string BackText = "Wstecz";
        /// <summary>
        /// CancelExportText and NewExportText also act as state markers: in step 4 BackStep
        /// compares BackButtonText against them to decide whether Back cancels a running export or
        /// starts over, so a label change here changes that decision too.
        /// </summary>
        const string CancelExportText = "Anuluj";
        const string NewExportText = "Nowy eksport";
        const string OpenFolderText = "Otwórz folder";

        public ObservableCollection<FileEntry> FileList { get; }

        /// <summary>
        /// The control shown in the wizard's content area; each step change creates a new control
        /// rather than reusing one.
        /// </summary>
        object _currentView;
        /// <summary>
        /// Current wizard step, 1 to 4. The password screen does not advance it, so it stays 3
        /// there and IsOnPasswordScreen tells the two step-3 screens apart.
        /// </summary>
        int _navStep = 1;

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        public object CurrentView
        {
            get => _currentView;
            set
            {
                _currentView = value;
                OnPropertyChanged(nameof(CurrentView));
                // IsDefaultView is derived from CurrentView, so its change is announced here; no
                // other setter raises it.
                OnPropertyChanged(nameof(IsDefaultView));
            }
        }
        public string NextButtonText
        {
            get => _nextText;
            set { _nextText = value; OnPropertyChanged(nameof(NextButtonText)); }
        }

        public string BackButtonText
        {
            get => _backText;
            set { _backText = value; OnPropertyChanged(nameof(BackButtonText)); }
        }
        public void UpdateNextButton(string text)
        {
            NextButtonText = text;
        }
        public bool IsOnPasswordScreen
        {
            get => _isOnPasswordScreen;
            set { _isOnPasswordScreen = value; OnPropertyChanged(nameof(IsOnPasswordScreen)); }
        }
        public bool IsDefaultView => CurrentView == null;

        private readonly IMessageBoxService _messageBoxService;


        public ICommand NextCommand => _nextCommand;
        public ICommand BackCommand => _backCommand;
        public ICommand HelpCommand => _helpCommand;
        public ICommand SupportCommand => _supportCommand;
        public ICommand AboutUsCommand => _aboutUsCommand;
        public ICommand BuyCommand => _buyCommand;
        public ICommand ActivateCommand => _activateCommand;



        public bool IsBackVisible
        {
            get => _isBackVisible;
            set { _isBackVisible = value; OnPropertyChanged(nameof(IsBackVisible)); }
        }

       

        public bool IsNextEnabled { get { return _nextStepEnabled; } set { _nextStepEnabled = value; OnPropertyChanged(nameof(IsNextEnabled)); } }
        public bool IsBackEnabled { get { return _backStepEnabled; } set { _backStepEnabled = value; OnPropertyChanged(nameof(IsBackEnabled)); } }



        public string FooterInfoText
        {
            get => _footerInfoText;
            set
            {
                _footerInfoText = value;
                OnPropertyChanged(nameof(FooterInfoText));
            }

        }
        public string OutputStatusMessage
        {
            get => _outputStatusMessage;
            set { _outputStatusMessage = value; OnPropertyChanged(nameof(OutputStatusMessage)); }
        }
        public string WindowTitle
        {
            get =>_windowTitle;
            set { _windowTitle = value; OnPropertyChanged(nameof(WindowTitle)); }
        }
        public string ActivateButtonText
        {
            get => _activateButtonText;
            set { _activateButtonText = value; OnPropertyChanged(nameof(ActivateButtonText)); }
        }
        public bool IsActivateButtonVisible
        {
            get =>_isActivateButtonVisible;
            set { _isActivateButtonVisible = value; OnPropertyChanged(nameof(IsActivateButtonVisible)); }
        }


        /// <summary>
        /// Created once with the view model and never replaced; every step edits its FileList in
        /// place, so views bound to that collection stay attached across steps.
        /// </summary>
        public DataGridControlViewModel DataGridVM { get; } = new DataGridControlViewModel();

        public TreeViewControlViewModel TreeVM
        {
            get => _treeVM;
            set
            {
                _treeVM = value;
            }       
        }
        public PasswordControlViewModel PasswordVM { get => _passwordVM; set { _passwordVM = value; } }
        public OutputSettingsControlViewModel OutputSettingsVM
        {
            get =>_outputSettingsVM;
            set
            {
                _outputSettingsVM = value;
            }
        }




        /// <summary>
        /// Starts the wizard at step 1 with the file grid shown and Back hidden. Instance is
        /// assigned before anything else, and UpdateFooterInfo runs last while _navStep is still 1.
        /// </summary>
        public MainWindowViewModel(IMessageBoxService messageBoxService, IWindowService windowService)
        {
            Instance = this;
            NextButtonText = AppInfo.NextText;
            BackButtonText = AppInfo.NextText;
            IsNextEnabled = true;

            _messageBoxService = messageBoxService;
            _windowService = windowService;
            WindowTitle = AppInfo.WindowTitle;
            ActivateButtonText = AppInfo.ActivateButtonText;
            IsActivateButtonVisible = !AppInfo.IsActivated;
            IsBackVisible = false;
            // The grid gets DataGridVM as its DataContext and the same FileList collection;
            // BackStep rebuilds the step-1 view the same way.
            CurrentView = new DataGridControl { DataContext = DataGridVM, FileList = DataGridVM.FileList };
            _nextCommand = new RelayCommand(OnNextClicked, null);
            _backCommand = new RelayCommand(OnBackClicked, null);
            _helpCommand = new RelayCommand(OnHelpClicked, null);
            _supportCommand = new RelayCommand(OnSupportClicked, null);
            _aboutUsCommand = new RelayCommand(OnAboutUsClicked, null);
            _buyCommand = new RelayCommand(OnBuyClicked, null);
            _activateCommand = new RelayCommand(OnActivateClicked, null);
            UpdateFooterInfo();
        }
        /// <summary>
        /// Rebuilds the title and activate button from AppInfo's license type. Trial and
        /// Subscription keep the button with the activate label, while Full hides it and clears its
        /// text. Any other value, including null, falls through to the expired-license title with a
        /// buy label. The match is exact and case-sensitive, so "trial" would land in the expired
        /// branch.
        /// </summary>
        public void ApplyLicenseToUI()
        {
            var dt = AppInfo.UpdatedDataAsText(AppInfo.LicenseValidTo, 0, 3);
            var licenseType = AppInfo.LicenseType;

            if (licenseType == "Trial")
            {
                WindowTitle = AppInfo.ProductName + " - " + dt + " (wersja próbna)";
                ActivateButtonText = "Aktywuj";
                IsActivateButtonVisible = true;
                return;
            }

            if (licenseType == "Subscription")
            {
                WindowTitle = AppInfo.ProductName + " - " + dt + " (subskrypcja)";
                ActivateButtonText = "Aktywuj";
                IsActivateButtonVisible = true;
                return;
            }

            if (licenseType == "Full")
            {
                WindowTitle = AppInfo.ProductName + " - " + dt + " (wersja pełna)";
                ActivateButtonText = "";
                IsActivateButtonVisible = false;
                return;
            }

            WindowTitle = AppInfo.ProductName + " - " + dt + " (licencja wygasła)";
            ActivateButtonText = "Kup licencję";
            IsActivateButtonVisible = true;
        }


        /// <summary>
        /// Picks the footer hint from _navStep; a value outside 1 to 4 leaves the previous text.
        /// The password screen sets its footer directly in NextStep, since _navStep stays 3 there.
        /// </summary>
        void UpdateFooterInfo()
        {
            switch (_navStep)
            {
                case 1:
                    FooterInfoText = "Dodaj pliki do eksportu i podaj hasła do plików zaszyfrowanych.";
                    break;
                case 2:
                    FooterInfoText = "Zaznacz pliki, które mają zostać wyeksportowane.";
                    break;
                case 3:
                    FooterInfoText = "Wybierz format wyjściowy, folder docelowy i ustawienia eksportu.";
                    break;
                case 4:
                    FooterInfoText = "Eksport plików. Po zakończeniu możesz otworzyć folder docelowy.";
                    break;
            }
        }

        /// <summary>
        /// License state is reapplied only when the dialog returns true; a cancelled dialog leaves
        /// the title and button as they were.
        /// </summary>
        void ActivateLicense()
        {
            if (_windowService.ShowActivateDialog())
            {
                ApplyLicenseToUI();
            }
        }

        /// <summary>
        /// Opens the configured address through the shell; any exception from Process.Start is
        /// swallowed, so a failure leaves the UI unchanged with no message.
        /// </summary>
        void OpenAboutUs()
        {
            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = AppInfo.AboutUsUrl,
                    UseShellExecute = true
                };
                Process.Start(psi);
            }
            catch
            {
                
            }
        }

        void OpenBuyWindow()
        {
            _windowService.ShowAboutDialog();
        }

        /// <summary>
        /// Same shell-open pattern as OpenAboutUs, using the help address.
        /// </summary>
        void OpenHelp()
        {
            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = AppInfo.HelpUrl,
                    UseShellExecute = true
                };
                Process.Start(psi);
            }
            catch
            {
               
            }
        }

        /// <summary>
        /// Same shell-open pattern as OpenAboutUs, using the support address.
        /// </summary>
        void OpenSupport()
        {
            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = AppInfo.SupportUrl,
                    UseShellExecute = true
                };
                Process.Start(psi);
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Pyta, czy pominąć zaszyfrowane pliki bez podanego hasła, i usuwa je z listy.
        /// </summary>
        bool ConfirmFilesWithoutPassword()
        {
            // A file counts as lacking a password only when IsPasswordRequired is set and
            // PasswordRaw is null or empty. ToList materialises the matches first, so the removal
            // loop below does not enumerate FileList while changing it.
            var filesWithoutPassword = DataGridVM.FileList
                .Where(f => f.IsPasswordRequired && string.IsNullOrEmpty(f.PasswordRaw))
                .ToList();

            if (!filesWithoutPassword.Any())
            {
                return true;
            }

            var message = "Niektóre zaszyfrowane pliki nie mają podanego hasła. Pominąć te pliki?";
            // Any answer other than SkipFiles keeps the user on step 1 with the list untouched.
            if (_messageBoxService.Show("Brak haseł", message, MessageBoxButtons.SkipEnterPassword) != MessageBoxResultEx.SkipFiles)
            {
                return false;
            }

            foreach (var file in filesWithoutPassword)
            {
                DataGridVM.FileList.Remove(file);
            }
            return true;
        }


        /// <summary>
        /// Advances one screen per call by switching on _navStep. Every early return leaves
        /// _navStep, the view and the button texts unchanged, so after a warning the user stays on
        /// the current screen.
        /// </summary>
        void NextStep()
        {

            switch (_navStep)
            {
                case 1:
                    if (DataGridVM.FileList.Count == 0)
                    {
                        _messageBoxService.Show("Brak plików", "Brak plików do przetworzenia.", MessageBoxButtons.Ok);
                        return;
                    }
                    if (!ConfirmFilesWithoutPassword())
                    {
                        return;
                    }

                    // Copies the entries that remain after skipped files are removed. Only the
                    // listed properties are copied, so OutputPasswordRaw is not carried over. Step
                    // 2 puts these copies, not the grid's own objects, back into FileList, and
                    // Back from step 2 restores them.
                    _originalFileList = DataGridVM.FileList.Select(f => new FileEntry
                    {
                        FilePath = f.FilePath,
                        FileName = f.FileName,
                        IsPasswordRequired = f.IsPasswordRequired,
                        PasswordRaw = f.PasswordRaw,
                        Size = f.Size,
                        Status = f.Status
                    }).ToList();

                    // A throwaway tree view model builds the items, which then move into
                    // _selectionTreeVM. That instance is kept, so returning from step 3 shows the
                    // same tree with its check marks.
                    var treeItems = new TreeViewControlViewModel().BuildTreeModel(DataGridVM.FileList.ToList());
                    _selectionTreeVM = new TreeViewControlViewModel();
                    foreach (var item in treeItems)
                    {
                        _selectionTreeVM.TreeItems.Add(item);
                    }

                    CurrentView = new TreeViewControl(_selectionTreeVM);
                    _navStep = 2;
                    IsBackVisible = true;
                    NextButtonText = AppInfo.NextText;
                    BackButtonText = BackText;
                    UpdateFooterInfo();
                    break;
                case 2:
                    // If the current view is not the tree, or its DataContext is not a tree view
                    // model, selection is skipped and FileList goes to step 3 unchanged.
                    var treeView = CurrentView as TreeViewControl;
                    if (treeView != null)
                    {
                        var treeVM = treeView.DataContext as TreeViewControlViewModel;
                        if (treeVM != null)
                        {
                            // Flattens every root, drops folders and keeps checked files. Example:
                            // a root folder with checked files a and b and unchecked c gives [a,
                            // b].
                            var checkedItems = treeVM.TreeItems
                                .SelectMany(FlattenTree)
                                .Where(x => !x.IsFolder && x.IsChecked)
                                .ToList();

                            if (checkedItems.Count == 0)
                            {
                                _messageBoxService.Show("Brak zaznaczenia", "Nie zaznaczono żadnych plików do eksportu.", MessageBoxButtons.Ok);
                                return;
                            }

                            // FileList is rebuilt from _originalFileList by matching path. A
                            // checked path with no copy is dropped, and where two copies share a
                            // path only the first is found.
                            DataGridVM.FileList.Clear();
                            foreach (var item in checkedItems)
                            {
                                var entry = _originalFileList.FirstOrDefault(x => x.FilePath == item.Path);
                                if (entry != null)
                                {
                                    DataGridVM.FileList.Add(entry);
                                }
                            }
                        }
                    }

                    // The settings view model is created once and reused on later visits, keeping
                    // earlier choices; the null check also stops the handler from being attached
                    // twice.
                    if (OutputSettingsVM == null)
                    {
                        OutputSettingsVM = new OutputSettingsControlViewModel();
                        OutputSettingsVM.PropertyChanged += OnOutputSettingsPropertyChanged;
                    }

                    CurrentView = new OutputSettingsControl { DataContext = OutputSettingsVM };
                    _navStep = 3;
                    // Step 3's Next label comes from the settings view model, and
                    // OnOutputSettingsPropertyChanged keeps it in step afterward.
                    NextButtonText = OutputSettingsVM.NextButtonText;
                    BackButtonText = BackText;
                    UpdateFooterInfo();
                    break;
                case 3:
                    // Step 3 has two screens: output settings, then the password screen, reached
                    // only when AddPasswordOnOutput is set. _navStep stays 3 on both, so this flag
                    // selects the branch.
                    if (IsOnPasswordScreen)
                    {
                        // A common password overwrites OutputPasswordRaw on every file, but only
                        // after it passes validation.
                        if (PasswordVM.ApplySamePassword)
                        {
                            if (!PasswordVM.IsGlobalValid)
                            {
                                _messageBoxService.Show("Uwaga", "Podane hasło jest nieprawidłowe.", MessageBoxButtons.Ok);
                                return;
                            }
                            foreach (var file in DataGridVM.FileList)
                            {
                                file.OutputPasswordRaw = PasswordVM.GlobalOutputPasswordRaw;
                            }
                            StartExport();
                            return;
                        }

                        // Per-file passwords: the export starts only when PasswordVM.AreFilesValid
                        // is true.
                        if (!PasswordVM.AreFilesValid)
                        {
                            _messageBoxService.Show("Uwaga", "Nadaj pierw hasła do plików.", MessageBoxButtons.Ok);
                            return;
                        }
                        StartExport();
                        return;
                    }

                    // Without output passwords, Next starts the export straight from the settings
                    // screen.
                    if (!OutputSettingsVM.AddPasswordOnOutput)
                    {
                        StartExport();
                        return;
                    }

                    // A new password view model is built on each entry to this screen, over the
                    // same FileList collection the export will read.
                    PasswordVM = new PasswordControlViewModel(DataGridVM.FileList, _messageBoxService);
                    CurrentView = new PasswordControl(PasswordVM) { DataContext = PasswordVM };
                    IsOnPasswordScreen = true;
                    NextButtonText = AppInfo.NextText;
                    BackButtonText = BackText;
                    FooterInfoText = "Podaj hasła, które mają zostać nadane eksportowanym plikom.";
                    break;
                case 4:
                    // In step 4, Next opens the output folder through the shell. It is enabled
                    // only once the export reports completion, or after a cancel. When every file
                    // failed before it was written, the folder was never made; as in the other
                    // Open methods, a failure to open is swallowed rather than ending the program.
                    try
                    {
                        Process.Start(new ProcessStartInfo { FileName = OutputSettingsVM.OutputPath, UseShellExecute = true });
                    }
                    catch
                    {
                    }
                    // Step 4 stays current after opening the folder; only the footer is refreshed.
                    UpdateFooterInfo();
                    break;
            }
        }
        /// <summary>
        /// Steps one screen back by _navStep; step 1 has no case, so Back there does nothing. In
        /// step 4 the Back button's label, not _navStep, decides what happens.
        /// </summary>
        void BackStep()
        {


            switch (_navStep)
            {
                case 2:
                    // Restores the copies taken when leaving step 1, so files unchecked in step 2
                    // come back; the next advance builds a fresh tree.
                    DataGridVM.FileList.Clear();
                    foreach (var file in _originalFileList)
                    {
                        DataGridVM.FileList.Add(file);
                    }
                    CurrentView = new DataGridControl { DataContext = DataGridVM, FileList = DataGridVM.FileList };
                    _navStep = 1;
                    IsBackVisible = false;
                    NextButtonText = AppInfo.NextText;
                    BackButtonText = "";
                    UpdateFooterInfo();
                    break;
                case 3:
                    if (IsOnPasswordScreen)
                    {
                        // Any answer but Yes keeps the password screen and the entered passwords.
                        if (_messageBoxService.Show("Uwaga",
                            "Powrót spowoduje usunięcie wprowadzonych haseł. Czy kontynuować?",
                            MessageBoxButtons.YesNo) != MessageBoxResultEx.Yes)
                        {
                            UpdateFooterInfo();
                            return;
                        }

                        // Clears status and output passwords on the shared FileEntry objects, so a
                        // common password applied earlier does not carry into a later export
                        // without passwords.
                        foreach (var file in DataGridVM.FileList)
                        {
                            file.Status = "";
                            file.OutputPasswordRaw = null;
                        }
                        IsOnPasswordScreen = false;
                        CurrentView = new OutputSettingsControl { DataContext = OutputSettingsVM };
                        // Restores the label the settings screen would give: Next when a password
                        // screen follows, otherwise the start-export label.
                        NextButtonText = OutputSettingsVM.AddPasswordOnOutput ? AppInfo.NextText : AppInfo.StartExportText;
                        BackButtonText = BackText;
                        UpdateFooterInfo();
                        return;
                    }

                    // Reshows the step-2 tree with its check marks; if none is kept, the settings
                    // view stays on screen while _navStep still moves to 2.
                    if (_selectionTreeVM != null)
                    {
                        CurrentView = new TreeViewControl(_selectionTreeVM);
                    }
                    _navStep = 2;
                    NextButtonText = AppInfo.NextText;
                    BackButtonText = BackText;
                    UpdateFooterInfo();
                    break;
                case 4:
                    // While an export runs, Back acts as cancel; after confirmation the token is
                    // cancelled and the labels switch to new-export and open-folder.
                    if (BackButtonText == CancelExportText)
                    {
                        if (_messageBoxService.Show("Przerwać eksport?",
                            "Czy na pewno chcesz przerwać eksport plików?",
                            MessageBoxButtons.YesNo) != MessageBoxResultEx.Yes)
                        {
                            UpdateFooterInfo();
                            return;
                        }

                        // Cancellation reaches the export through the token handed over in
                        // StartExport; the null-conditional covers a Back before any export has
                        // started.
                        _cts?.Cancel();

                        if (_exportProgressVm != null)
                        {
                            // Items whose Status still equals one of the two listed strings get
                            // the cancelled status, and the progress bar is set to 100.
                            foreach (var item in _exportProgressVm.ExportList.Where(x => x.Status == "正在进行转换..." || x.Status == "正在处理..."))
                            {
                                item.Status = "Anulowano";
                            }
                            _exportProgressVm.ProgressValue = 100d;
                        }
                        BackButtonText = NewExportText;
                        NextButtonText = OpenFolderText;
                        return;
                    }

                    // Starts over. FileList is cleared, and the settings view model is replaced by
                    // a fresh one wired to the same handler. The tree, the step-1 copies and the
                    // password flag are reset. DataGridVM itself is kept, so the new grid binds to
                    // the same collection.
                    if (BackButtonText == NewExportText)
                    {
                        DataGridVM.FileList.Clear();
                        OutputSettingsVM = new OutputSettingsControlViewModel();
                        OutputSettingsVM.PropertyChanged += OnOutputSettingsPropertyChanged;
                        TreeVM = null;
                        _selectionTreeVM = null;
                        _originalFileList = null;
                        IsOnPasswordScreen = false;
                        CurrentView = new DataGridControl { DataContext = DataGridVM, FileList = DataGridVM.FileList };
                        _navStep = 1;
                        IsBackVisible = false;
                        NextButtonText = AppInfo.NextText;
                        BackButtonText = "";
                        UpdateFooterInfo();
                    }
                    break;
            }
        }

        /// <summary>
        /// Relays the settings view model's Next label to the window. The match uses this class's
        /// property name, so it works only while both view models name the property NextButtonText.
        /// </summary>
        void OnOutputSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(NextButtonText))
            {
                NextButtonText = OutputSettingsVM.NextButtonText;
            }
        }

        /// <summary>
        /// Pre-order walk: yields a node, then each child's subtree in order. A folder F holding
        /// file x and a folder G with file y yields F, x, G, y. Recursion goes as deep as the tree.
        /// </summary>
        IEnumerable<TreeItem> FlattenTree(TreeItem node)
        {
            yield return node;
            foreach (var child in node.Children)
            {
                foreach (var descendant in FlattenTree(child))
                {
                    yield return descendant;
                }
            }
        }

        #region Start export
        /// <summary>
        /// Source of the running export's token; each StartExport replaces it and BackStep cancels
        /// it.
        /// </summary>
        CancellationTokenSource _cts;
        /// <summary>
        /// Copies of the step-1 entries: set when leaving step 1, read by step 2's rebuild and by
        /// Back from step 2, and cleared on a new export.
        /// </summary>
        List<FileEntry> _originalFileList;
        /// <summary>
        /// Kept so a cancel can relabel the export's pending items and finish its progress bar.
        /// </summary>
        private ExportProgressControlViewModel _exportProgressVm;

        /// <summary>
        /// The trial notice is informational only, and the export proceeds either way. The export
        /// view model receives a List copy of FileList, so later changes to the collection do not
        /// change which files are exported, though the FileEntry objects are shared.
        /// </summary>
        void StartExport()
        {
            if (!AppInfo.IsActivated)
            {
                _messageBoxService.Show("Informacja",
                    "Program działa w wersji próbnej z ograniczeniami. Aby je usunąć, aktywuj licencję.",
                    MessageBoxButtons.Ok);
            }

            _cts = new CancellationTokenSource();

            var exportVM = new ExportProgressControlViewModel(DataGridVM.FileList.ToList(), OutputSettingsVM, _cts.Token, _messageBoxService);
            _exportProgressVm = exportVM;

            CurrentView = new ExportProgressControl(exportVM);
            _navStep = 4;
            NextButtonText = OpenFolderText;
            // Next stays disabled until the export reports completion; Back acts as a cancel
            // button from the start.
            IsNextEnabled = false;
            BackButtonText = CancelExportText;
            IsBackVisible = true;
            UpdateFooterInfo();

            // Runs on every property change of the export view model. Once IsNextEnabled is true,
            // any further notification sets Back to the new-export label, which BackStep then
            // treats as start over rather than cancel.
            exportVM.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(exportVM.IsExportCompleted))
                {
                    IsNextEnabled = exportVM.IsExportCompleted;
                }
                if (IsNextEnabled)
                {
                    BackButtonText = NewExportText;
                }
            };
        }
        #endregion
        //================================Sekcja Event PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Announces a change for the named property; with no subscribers nothing happens.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #region 🔁 Obsługa przycisków: Next, Back, Help, Support
        /// <summary>
        /// Created once in the constructor and exposed only through the getter-only command
        /// properties.
        /// </summary>
        ICommand _nextCommand;
        ICommand _backCommand;

        ICommand _helpCommand;
        ICommand _supportCommand;

        ICommand _aboutUsCommand;

        ICommand _buyCommand;

        ICommand _activateCommand;
        #endregion

        bool _isLoading;
        bool _isBackVisible;
        
        bool _backStepEnabled;
        bool _nextStepEnabled;

        string _footerInfoText;

        /// <summary>
        /// Start as empty strings so bindings read a string before the constructor assigns the
        /// labels.
        /// </summary>
        string _nextText = "", _backText = "";

        bool _isOnPasswordScreen;
        bool _isActivateButtonVisible;
        TreeViewControlViewModel _treeVM;
        /// <summary>
        /// The step-2 tree kept for returning from step 3; TreeVM is a separate slot that the shown
        /// code only clears on a new export.
        /// </summary>
        TreeViewControlViewModel _selectionTreeVM;
        PasswordControlViewModel _passwordVM;
        OutputSettingsControlViewModel _outputSettingsVM;

        string _windowTitle, _activateButtonText, _outputStatusMessage;

        readonly IWindowService _windowService;




        /// <summary>
        /// Command handlers ignore their parameter and forward to the matching action.
        /// </summary>
        void OnNextClicked(object c)
        {
            NextStep();
        }

        void OnBackClicked(object c)
        {
            BackStep();
        }

        void OnHelpClicked(object c)
        {
            OpenHelp();
        }

        void OnSupportClicked(object c)
        {
            OpenSupport();
        }

        void OnAboutUsClicked(object c)
        {
            OpenAboutUs();
        }

        void OnBuyClicked(object c)
        {
            OpenBuyWindow();
        }

        void OnActivateClicked(object c)
        {
            ActivateLicense();
        }
    }
}
