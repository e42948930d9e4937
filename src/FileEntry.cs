/*
 * Holds one file's row data for a bindable list: its name, path, size in megabytes and status,
 * plus three password slots (input, output and output confirmation). Each slot keeps a raw string,
 * a masked display string and a show toggle. Setting a raw value or a toggle raises
 * PropertyChanged for every property derived from it, because the derived getters raise nothing
 * themselves. FileName, FilePath, Size, SizeFormatted, HasEnteredPassword and IsPasswordMatch
 * announce no changes, so a binding sees only the value present when it reads them.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TorroTia
{
    public class FileEntry : INotifyPropertyChanged
    {
        private string _fileName;
        public string FileName
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => _fileName;
            // No change notification is raised here, and SizeFormatted is not re-announced either,
            // so a view bound before this is set keeps showing the old value.
            [MethodImpl(MethodImplOptions.NoInlining)] set { _fileName = value; }
        }
        private string _filePath;
        public string FilePath
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => _filePath;
            [MethodImpl(MethodImplOptions.NoInlining)] set { _filePath = value; }
        }
        private double _size;
        public double Size
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => _size;
            [MethodImpl(MethodImplOptions.NoInlining)] set { _size = value; }
        }
        public string SizeFormatted
        {
            // Size is shown as megabytes with two decimals in the current culture, so a Size of
            // 3.456 reads "3.46 MB" and 0 reads "0.00 MB".
            [MethodImpl(MethodImplOptions.NoInlining)] get => string.Format("{0:0.00} MB", Size);
        }
        private string _status;
        public string Status
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => _status;
            [MethodImpl(MethodImplOptions.NoInlining)] set { _status = value; OnPropertyChanged(nameof(Status)); }
        }
        /// <summary>
        /// New entries start out requiring a password until something clears this flag.
        /// </summary>
        private bool _isPasswordRequired = true;
        public bool IsPasswordRequired
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => _isPasswordRequired;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _isPasswordRequired = value;
                OnPropertyChanged(nameof(IsPasswordRequired));
            }
        }
        /// <summary>
        /// Starts as "" and the setter maps null to "", so the masked getter always has a length to
        /// work with.
        /// </summary>
        private string _passwordRaw = "";
        public string PasswordRaw
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => _passwordRaw;
            // Password and HasPassword are both computed from this field, so all three names are
            // announced; leaving one out would leave that binding stale.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _passwordRaw = value ?? ""; OnPropertyChanged(nameof(PasswordRaw)); OnPropertyChanged(nameof(Password)); OnPropertyChanged(nameof(HasPassword)); }
        }
        public string Password
        {
            // When hidden, the getter returns one ● per character, so "abc" displays as "●●●" and
            // an empty value displays as "".
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => ShowPassword ? _passwordRaw : new string('●', _passwordRaw?.Length ?? 0);
        }
        private bool _showPassword;
        public bool ShowPassword
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => _showPassword;
            // Toggling the flag changes only the text Password returns, so Password is
            // re-announced alongside the flag.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _showPassword = value; OnPropertyChanged(nameof(ShowPassword)); OnPropertyChanged(nameof(Password)); }
        }
        public bool HasPassword
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => !string.IsNullOrEmpty(_passwordRaw);
        }

        // Output password
        private string _outputPasswordRaw = "";
        public bool HasOutputPassword
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => !string.IsNullOrEmpty(_outputPasswordRaw);
        }
        public string OutputPasswordRaw
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => _outputPasswordRaw;
            // This setter follows the same pattern as PasswordRaw: it normalizes null to "" and
            // announces the raw value, the masked view and the Has flag.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _outputPasswordRaw = value ?? ""; OnPropertyChanged(nameof(OutputPasswordRaw)); OnPropertyChanged(nameof(OutputPassword)); OnPropertyChanged(nameof(HasOutputPassword)); }
        }
        public string OutputPassword
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => ShowOutputPassword ? _outputPasswordRaw : new string('●', _outputPasswordRaw?.Length ?? 0);
        }
        private bool _showOutputPassword;
        public bool ShowOutputPassword
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => _showOutputPassword;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _showOutputPassword = value; OnPropertyChanged(nameof(ShowOutputPassword)); OnPropertyChanged(nameof(OutputPassword)); }
        }

        // Confirm output password
        private string _outputConfirmPasswordRaw = "";
        public bool HasOutputConfirmPassword
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => !string.IsNullOrEmpty(_outputConfirmPasswordRaw);
        }
        public string OutputConfirmPasswordRaw
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => _outputConfirmPasswordRaw;
            // This setter follows the same pattern as PasswordRaw for the confirmation slot.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _outputConfirmPasswordRaw = value ?? ""; OnPropertyChanged(nameof(OutputConfirmPasswordRaw)); OnPropertyChanged(nameof(OutputConfirmPassword)); OnPropertyChanged(nameof(HasOutputConfirmPassword)); }
        }
        public string OutputConfirmPassword
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => ShowOutputConfirmPassword ? _outputConfirmPasswordRaw : new string('●', _outputConfirmPasswordRaw?.Length ?? 0);
        }
        private bool _showOutputConfirmPassword;
        public bool ShowOutputConfirmPassword
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => _showOutputConfirmPassword;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _showOutputConfirmPassword = value; OnPropertyChanged(nameof(ShowOutputConfirmPassword)); OnPropertyChanged(nameof(OutputConfirmPassword)); }
        }

        public bool HasEnteredPassword
        {
            // This is true when either the input or the output password has text. It is computed
            // on each read and never announced.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => !string.IsNullOrEmpty(PasswordRaw) || !string.IsNullOrEmpty(OutputPasswordRaw);
        }

        public bool IsPasswordMatch
        {
            // The comparison is ordinal, so it is case-sensitive and ignores culture: "Abc" vs
            // "abc" is false. Two empty values match, so this is true when nothing has been
            // entered. It compares the input password with the output password, not with the
            // confirmation field.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => string.Equals(PasswordRaw, OutputPasswordRaw, System.StringComparison.Ordinal);
        }

        private string _finalOutputPassword;
        public string FinalOutputPassword
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => _finalOutputPassword;
            // Unlike the raw fields, this one starts as null and is stored as given, with no
            // null-to-"" mapping.
            [MethodImpl(MethodImplOptions.NoInlining)] set { _finalOutputPassword = value; OnPropertyChanged(nameof(FinalOutputPassword)); }
        }

        private bool _isRootExpanded;
        public bool IsRootExpanded
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => _isRootExpanded;
            [MethodImpl(MethodImplOptions.NoInlining)] set { _isRootExpanded = value; OnPropertyChanged(nameof(IsRootExpanded)); }
        }

        /// <summary>
        /// The text encoding of the source; unset means it is detected.
        /// </summary>
        public System.Text.Encoding Encoding { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Invoking through ?. makes this a no-op when nothing is subscribed. Because the method is
        /// public, a caller can raise a notification for any name, including properties that no
        /// setter announces.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
