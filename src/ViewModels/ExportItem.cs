/*
 * Holds one export entry's source path and status for a WPF view, and maps each status string to
 * an icon and brush that bindings read. UpdateStatus sets Status first and then the matching icon
 * and colour, and PropertyChanged carries each change to the UI.
 */
using System.ComponentModel;
using MahApps.Metro.IconPacks;
using System.Windows.Media;

namespace TorroTia.ViewModels
{
    public class ExportItem : INotifyPropertyChanged
    {
        private string _sourcePath;
        public string SourcePath { get => _sourcePath; set { _sourcePath = value; } }

        private string _status = "Pending";
        /// <summary>
        /// Also raises StatusIcon and StatusColor notifications so bound views re-read them.
        /// Assigning Status directly leaves the icon and brush unchanged.
        /// </summary>
        public string Status { get => _status; set { _status = value; OnPropertyChanged(nameof(Status)); OnPropertyChanged(nameof(StatusIcon)); OnPropertyChanged(nameof(StatusColor)); } }

        /// <summary>
        /// Until UpdateStatus runs, this holds the enum's default value while Status already reads
        /// "Pending", and StatusColor is null.
        /// </summary>
        private PackIconFontAwesomeKind _statusIcon;
        public PackIconFontAwesomeKind StatusIcon { get => _statusIcon; set { _statusIcon = value; OnPropertyChanged(nameof(StatusIcon)); } }

        private Brush _statusColor;
        public Brush StatusColor { get => _statusColor; set { _statusColor = value; OnPropertyChanged(nameof(StatusColor)); } }

        /// <summary>
        /// Comparisons are exact and case-sensitive. Any unmatched string, e.g. "Cancelled", falls
        /// to the last branch and gets the same clock icon and brush as "Pending".
        /// </summary>
        public void UpdateStatus(string newStatus)
        {
            Status = newStatus;
            if (newStatus == "Converting...")
            {
                StatusIcon = PackIconFontAwesomeKind.SyncAltSolid;
                StatusColor = new SolidColorBrush(Color.FromRgb(64, 158, 255));
            }
            else if (newStatus == "Success")
            {
                StatusIcon = PackIconFontAwesomeKind.CheckCircleSolid;
                StatusColor = new SolidColorBrush(Color.FromRgb(103, 194, 58));
            }
            else if (newStatus == "Failed")
            {
                StatusIcon = PackIconFontAwesomeKind.TimesCircleSolid;
                StatusColor = new SolidColorBrush(Color.FromRgb(245, 108, 108));
            }
            else if (newStatus == "Pending")
            {
                StatusIcon = PackIconFontAwesomeKind.ClockSolid;
                StatusColor = new SolidColorBrush(Color.FromRgb(144, 147, 153));
            }
            else
            {
                StatusIcon = PackIconFontAwesomeKind.ClockSolid;
                StatusColor = new SolidColorBrush(Color.FromRgb(144, 147, 153));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // The null-conditional invoke skips raising when nothing has subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
