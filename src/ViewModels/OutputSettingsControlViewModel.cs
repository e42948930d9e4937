/*
 * Holds the layout and stamping choices for a merged output document (header, footer, font,
 * margins, orientation, page size, Bates numbering, date stamp, password option and output path)
 * and reports edits through INotifyPropertyChanged. Every setter stores its value and then raises
 * PropertyChanged under the single name "RealtimeChange" rather than its own name. A listener
 * therefore gets one signal for any edit and must re-read whatever it needs. Only
 * AddPasswordOnOutput compares before storing, and it also raises a second event for the derived
 * NextButtonText. Values assigned in the constructor raise nothing, because no handler can be
 * attached yet.
 */
using System;
using System.ComponentModel;

namespace TorroTia.ViewModels
{
    public partial class OutputSettingsControlViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Seeds the numeric defaults and the output path. Every string setting not assigned here
        /// starts as null and every bool as false, so HeaderText, FontName, Orientation, PageSize
        /// and the position and format fields read as null until something sets them.
        /// </summary>
        public OutputSettingsControlViewModel()
        {
            // All four margins start at 2. They are doubles with no range check, so zero or
            // negative values are stored as given.
            MarginTop = 2;
            MarginBottom = 2;
            MarginLeft = 2;
            MarginRight = 2;
            BatesStart = 1;
            BatesIncrement = 1;
            // FontSize is an int, so a fractional size cannot be held. It defaults to 8 even
            // though UseFontSettings starts false.
            FontSize = 8;
            // Built by plain concatenation: the Desktop folder, the platform separator,
            // "MergedDraft_", then the local time as year_month_day_hour-minute-second on a
            // 24-hour clock. No extension is appended. Two instances created within the same
            // second get identical paths, and the timestamp is not refreshed later.
            OutputPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + System.IO.Path.DirectorySeparatorChar + "MergedDraft_" + DateTime.Now.ToString("yyyy_MM_dd_HH-mm-ss");
        }

        private bool _UseHeader;
        public bool UseHeader
        {
            get { return _UseHeader; }
            set
            {
                _UseHeader = value;
                // Raises the shared "RealtimeChange" name rather than "UseHeader", so a binding
                // that watches this property by name is not told of the change; the same holds for
                // each setter that follows. There is no equality check, so assigning the current
                // value still raises the event.
                NotifyPropertyChange("RealtimeChange");
            }
        }

        private string _HeaderText;
        public string HeaderText
        {
            get { return _HeaderText; }
            set
            {
                _HeaderText = value;
                NotifyPropertyChange("RealtimeChange");
            }
        }

        private string _HeaderPosition;
        public string HeaderPosition
        {
            get { return _HeaderPosition; }
            set
            {
                _HeaderPosition = value;
                NotifyPropertyChange("RealtimeChange");
            }
        }

        private bool _UseFooter;
        public bool UseFooter
        {
            get { return _UseFooter; }
            set
            {
                _UseFooter = value;
                NotifyPropertyChange("RealtimeChange");
            }
        }

        private string _FooterText;
        public string FooterText
        {
            get { return _FooterText; }
            set
            {
                _FooterText = value;
                NotifyPropertyChange("RealtimeChange");
            }
        }

        private string _FooterPosition;
        public string FooterPosition
        {
            get { return _FooterPosition; }
            set
            {
                _FooterPosition = value;
                NotifyPropertyChange("RealtimeChange");
            }
        }

        private bool _UseFontSettings;
        public bool UseFontSettings
        {
            get { return _UseFontSettings; }
            set
            {
                _UseFontSettings = value;
                NotifyPropertyChange("RealtimeChange");
            }
        }

        private string _FontName;
        public string FontName
        {
            get { return _FontName; }
            set
            {
                _FontName = value;
                NotifyPropertyChange("RealtimeChange");
            }
        }

        private int _FontSize;
        public int FontSize
        {
            get { return _FontSize; }
            set
            {
                _FontSize = value;
                NotifyPropertyChange("RealtimeChange");
            }
        }

        private string _FontColor;
        public string FontColor
        {
            get { return _FontColor; }
            set
            {
                _FontColor = value;
                NotifyPropertyChange("RealtimeChange");
            }
        }

        private double _MarginTop;
        public double MarginTop
        {
            get { return _MarginTop; }
            set
            {
                _MarginTop = value;
                NotifyPropertyChange("RealtimeChange");
            }
        }
        private double _MarginBottom;
        public double MarginBottom
        {
            get { return _MarginBottom; }
            set
            {
                _MarginBottom = value;
                NotifyPropertyChange("RealtimeChange");
            }
        }

        private double _MarginLeft;
        public double MarginLeft
        {
            get { return _MarginLeft; }
            set
            {
                _MarginLeft = value;
                NotifyPropertyChange("RealtimeChange");
            }
        }

        private double _MarginRight;
        public double MarginRight
        {
            get { return _MarginRight; }
            set
            {
                _MarginRight = value;
                NotifyPropertyChange("RealtimeChange");
            }
        }

        private string _Orientation;
        public string Orientation
        {
            get { return _Orientation; }
            set
            {
                _Orientation = value;
                NotifyPropertyChange("RealtimeChange");
            }
        }

        private string _PageSize;
        public string PageSize
        {
            get { return _PageSize; }
            set
            {
                _PageSize = value;
                NotifyPropertyChange("RealtimeChange");
            }
        }

        private bool _AddPasswordOnOutput;
        public bool AddPasswordOnOutput
        {
            get { return _AddPasswordOnOutput; }
            set
            {
                // Unlike the other setters, this one skips notification when the value is
                // unchanged, so reassigning the same flag raises neither event.
                if(_AddPasswordOnOutput != value)
                {
                    _AddPasswordOnOutput = value;
                    NotifyPropertyChange("RealtimeChange");
                    // NextButtonText has no setter, so this is the only point at which listeners
                    // learn its label may differ. Without it, a bound button would keep showing
                    // the old text.
                    NotifyPropertyChange(nameof(NextButtonText));
                }
            }
        }

        /// <summary>
        /// This is computed with no backing field. Its text follows AddPasswordOnOutput at the
        /// moment it is read, and that setter raises its notification.
        /// </summary>
        public string NextButtonText
        {
            get
            {
                if ( AddPasswordOnOutput )
                    return "Next";
                return "Skip";
            }
        }

        private bool _UseBates;
        public bool UseBates
        {
            get { return _UseBates; }
            set
            {
                _UseBates = value;
                NotifyPropertyChange("RealtimeChange");
            }
        }

        /// <summary>
        /// Stored without validation, so zero, negative or very large numbers are kept as given.
        /// BatesIncrement behaves the same way, and the constructor sets both to 1.
        /// </summary>
        private int _BatesStart;
        public int BatesStart
        {
            get { return _BatesStart; }
            set
            {
                _BatesStart = value;
                NotifyPropertyChange("RealtimeChange");
            }
        }

        private int _BatesIncrement;
        public int BatesIncrement
        {
            get { return _BatesIncrement; }
            set
            {
                _BatesIncrement = value;
                NotifyPropertyChange("RealtimeChange");
            }
        }

        private string _BatesPosition;
        public string BatesPosition
        {
            get { return _BatesPosition; }
            set
            {
                _BatesPosition = value;
                NotifyPropertyChange("RealtimeChange");
            }
        }

        private bool _UseDateStamp;
        public bool UseDateStamp
        {
            get { return _UseDateStamp; }
            set
            {
                _UseDateStamp = value;
                NotifyPropertyChange("RealtimeChange");
            }
        }

        private string _DatePosition;
        public string DatePosition
        {
            get { return _DatePosition; }
            set
            {
                _DatePosition = value;
                NotifyPropertyChange("RealtimeChange");
            }
        }

        private string _DateFormat;
        public string DateFormat
        {
            get { return _DateFormat; }
            set
            {
                _DateFormat = value;
                NotifyPropertyChange("RealtimeChange");
            }
        }

        /// <summary>
        /// Replaces the timestamped default built in the constructor. The text is stored exactly as
        /// given, with no check that the folder exists or that it forms a valid path.
        /// </summary>
        private string _OutputPath;
        public string OutputPath
        {
            get { return _OutputPath; }
            set
            {
                _OutputPath = value;
                NotifyPropertyChange("RealtimeChange");
            }
        }

        #region Property Notifier
        /// <summary>
        /// Handlers receive this view model as sender. The setters here raise either
        /// "RealtimeChange" or "NextButtonText" as the property name.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscribers this does nothing, which is what happens to every setter call made
        /// from the constructor.
        /// </summary>
        private void NotifyPropertyChange( string name )
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion
    }
}
