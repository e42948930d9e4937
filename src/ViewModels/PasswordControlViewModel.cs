/*
 * Keeps the password inputs for a set of files and one shared global password, giving a bound view
 * both the raw text and a masked display form. Raw setters store the text, with null turned into
 * empty, and raise change notices for the raw value, its masked display and its has-value flag.
 * The show toggles re-raise only the masked value. Validity properties compare each password with
 * its confirmation, both globally and per file, and are worked out afresh on every read.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using TorroTia.Services;

namespace TorroTia.ViewModels
{
    public class PasswordControlViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<FileEntry> _files;
        private bool _applySamePassword;
        private string _globalOutputPassword;
        private bool _showGlobalOutputPassword;
        private string _globalOutputConfirmPassword;
        private bool _showGlobalOutputConfirmPassword;
        private readonly IMessageBoxService _messageBoxService;

        public ObservableCollection<FileEntry> Files
        {
            get
            {
                return _files;
            }
            set
            {
                // No change notice is raised here, so a view bound to Files only sees a new
                // collection when it reads the property again.
                _files = value;
            }
        }

        public bool ApplySamePassword
        {
            get
            {
                return _applySamePassword;
            }
            set
            {
                _applySamePassword = value;
                OnPropertyChanged(nameof(ApplySamePassword));
            }
        }

        public bool HasGlobalOutputPassword
        {
            get
            {
                // Whitespace counts as a value; only null or "" make this false.
                return !string.IsNullOrEmpty(_globalOutputPassword);
            }
        }

        public string GlobalOutputPasswordRaw
        {
            get
            {
                return _globalOutputPassword;
            }
            set
            {
                _globalOutputPassword = value ?? "";
                // Both the has-value flag and the masked display are derived from this field, so
                // each must be re-raised or the view keeps stale text.
                OnPropertyChanged(nameof(HasGlobalOutputPassword));
                OnPropertyChanged(nameof(GlobalOutputPassword));
                OnPropertyChanged(nameof(GlobalOutputPasswordRaw));
            }
        }

        public string GlobalOutputPassword
        {
            get
            {
                if (ShowGlobalOutputPassword)
                    return _globalOutputPassword;
                // Hidden mode shows one bullet per character, so "abc" gives three bullets and the
                // length stays visible; a null field gives an empty string.
                return new string('●', _globalOutputPassword?.Length ?? 0);
            }
        }

        public bool ShowGlobalOutputPassword
        {
            get
            {
                return _showGlobalOutputPassword;
            }
            set
            {
                _showGlobalOutputPassword = value;
                OnPropertyChanged(nameof(ShowGlobalOutputPassword));
                // Toggling visibility changes only what GlobalOutputPassword returns, so that
                // property is re-raised along with the flag.
                OnPropertyChanged(nameof(GlobalOutputPassword));
            }
        }

        public bool HasGlobalOutputConfirmPassword
        {
            get
            {
                return !string.IsNullOrEmpty(_globalOutputConfirmPassword);
            }
        }

        public string GlobalOutputConfirmPasswordRaw
        {
            get
            {
                return _globalOutputConfirmPassword;
            }
            set
            {
                _globalOutputConfirmPassword = value ?? "";
                OnPropertyChanged(nameof(HasGlobalOutputConfirmPassword));
                OnPropertyChanged(nameof(GlobalOutputConfirmPassword));
                OnPropertyChanged(nameof(GlobalOutputConfirmPasswordRaw));
            }
        }

        public string GlobalOutputConfirmPassword
        {
            get
            {
                if (ShowGlobalOutputConfirmPassword)
                    return _globalOutputConfirmPassword;
                // Same masking as the main password, so both boxes show equal lengths when their
                // texts match.
                return new string('●', _globalOutputConfirmPassword?.Length ?? 0);
            }
        }

        public bool ShowGlobalOutputConfirmPassword
        {
            get
            {
                return _showGlobalOutputConfirmPassword;
            }
            set
            {
                _showGlobalOutputConfirmPassword = value;
                OnPropertyChanged(nameof(ShowGlobalOutputConfirmPassword));
                OnPropertyChanged(nameof(GlobalOutputConfirmPassword));
            }
        }

        public bool IsGlobalValid
        {
            get
            {
                // String equality here is ordinal and case-sensitive, and two empty fields count
                // as valid, so leaving both blank passes.
                return GlobalOutputPasswordRaw == GlobalOutputConfirmPasswordRaw;
            }
        }

        public bool AreFilesValid
        {
            get
            {
                // All returns true for an empty collection, so having no files counts as valid.
                return Files.All((FileEntry f) =>
                {
                    // A file with no output password passes whatever its confirmation holds;
                    // otherwise the confirmation must match exactly.
                    if (!string.IsNullOrEmpty(f.OutputPasswordRaw))
                        return f.OutputPasswordRaw == f.OutputConfirmPasswordRaw;
                    return true;
                });
            }
        }

        public PasswordControlViewModel(ObservableCollection<FileEntry> files, IMessageBoxService messageBoxService)
        {
            // Fields start as "" rather than null, so IsGlobalValid and the Has flags see empty
            // strings before any input.
            _globalOutputPassword = "";
            _globalOutputConfirmPassword = "";
            _messageBoxService = messageBoxService;
            Files = files;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string n)
        {
            // The null-conditional call means raising a change with no subscribers does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
        }
    }
}
